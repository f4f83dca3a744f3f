using System;
using System.Collections;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The double-VCO lite first LO (Config/hardware.doublevco.xml): its bands mix up through
    /// the 3.625 GHz second LO, it picks the VCO and loop gain of each segment, moves the second LO
    /// off the LO spurs, and programs the LO controller and the FracN.
    /// </summary>
    public class DoubleVcoLoTests
    {
        private const double IF = 322.5e6;
        private const double SecondLO = 3.625e9;

        [Fact]
        public void SweepRunsOnTheLowEndVcoWithItsLoopGainAndARetraceInItsLoopMode()
        {
            HardwareManager hwMgr = Rig.Start("doublevco");
            try
            {
                DoubleVCOLiteSynthesizerRev2 synth = (DoubleVCOLiteSynthesizerRev2)hwMgr.GetHardware("Synthesizer");
                synth.UserStartCenterFreq = 1.0e9;
                synth.UserStopCenterFreq = 1.6e9;
                double[] breaks = synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off);
                Assert.Equal(14, breaks.Length);
                Assert.Equal(3.8e9, breaks[5]);

                SweepSegmentInfo segment = new SweepSegmentInfo();
                segment.StartFreq = 1.0e9;
                segment.StopFreq = 1.6e9;
                segment.SweepTime = 10e-3;
                segment.NBuckets = 601;
                segment.LOMode = LOMode.Normal;
                segment.BandBreakIndex = 1;
                SweepSegmentInfo[] segments = { segment };
                synth.PreviewFullSweep(new ArrayList(segments));
                synth.PostPreviewFullSweep(segments);
                synth.InitializeFullSweep(segments);

                // RF band 0 mixes up through the whole second LO; the VCO runs at half the LO.
                LODataAcqSegment data = (LODataAcqSegment)segment.LOSegments[0];
                Assert.Equal(SecondLO, segment.VariableSecondLOFreq);
                Assert.Equal(IF + SecondLO, data.IFFreq);
                Assert.Equal((1.0e9 + IF + SecondLO) / 2, data.DataAcqStart.VCOFreq, 0);
                Assert.Equal(0, data.VCOBand);
                Assert.Equal(1, data.LOBand);

                // The swept data segment is followed by a retrace back to its start, in the same
                // loop mode; both are in the controller and the FracN hop RAM.
                LODataAcqSegment retrace = (LODataAcqSegment)segment.LOSegments[1];
                Assert.Equal(SegmentType.Retrace, retrace.SegmentType);
                Assert.Equal(LOMode.Normal, retrace.LOMode);
                Assert.Equal(data.Stop.LOFreq, retrace.Start.LOFreq, 0);
                Assert.Equal(data.Start.LOFreq, retrace.Stop.LOFreq, 0);
                Assert.Equal(new LODataAcqSegment[] { data, retrace }, synth.LOSegments);
                ulong[] hop = new ulong[10];
                hwMgr.GetLatch("PrestoHopRamLatch_0040").Get(hop.Length, hop, 0);
                Assert.Equal(new NFFreqInfo(100e6) { Freq = data.Start.FracNFreq }.Bits, hop[1]);
                Assert.Equal(new NFFreqInfo(100e6) { Freq = retrace.Stop.FracNFreq }.Bits, hop[8]);

                // The last segment written is the retrace: low-end VCO, a VCO centre of 2.62 GHz
                // gives loop gain 5, the normal loop mode a 1 ms cycle slip time (100 ns ticks).
                Assert.Equal(0ul, hwMgr.GetLatch("LO_VcoBandsFilterSwitchCSC").Value);
                Assert.Equal(5ul, hwMgr.GetLatch("LO_LoopGainControlCSC").Value);
                Assert.Equal(10000ul, hwMgr.GetLatch("IO_CycleSlipTimerCountCSC").Value);
                Assert.False(StatusReporter.Instance.GetLOUnlock());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        private static LODataAcqSegment TuneAt(DoubleVCOLiteSynthesizerRev2 synth, double freq, LOMode mode)
        {
            synth.UserStartCenterFreq = freq;
            synth.UserStopCenterFreq = freq;
            synth.CalculateCapability(mode, PreAmpMode.Off);
            synth.Tune(freq, mode);
            return Assert.Single(synth.LOSegments);
        }

        [Fact]
        public void ATunedSpurMovesTheSecondLOAndEachVcoBandLocksWithItsOwnModeAndGain()
        {
            HardwareManager hwMgr = Rig.Start("doublevco");
            try
            {
                DoubleVCOLiteSynthesizerRev2 synth = (DoubleVCOLiteSynthesizerRev2)hwMgr.GetHardware("Synthesizer");

                // 1 GHz is clear of the LO spurs: the second LO stays at 3.625 GHz.
                LODataAcqSegment clear = TuneAt(synth, 1.0e9, LOMode.Normal);
                Assert.Equal(1.0e9 + IF + SecondLO, clear.Start.LOFreq, 0);

                // 1052.5 MHz is on the 200 MHz LO spur grid of band 1: the band breaks get a
                // 2.5 MHz wide region around each spur and the second LO moves 5 MHz down.
                synth.UserStartCenterFreq = synth.UserStopCenterFreq = 1.0525e9;
                double[] breaks = synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off);
                Assert.Contains(1.05125e9, breaks);
                Assert.Contains(1.05375e9, breaks);
                LODataAcqSegment spur = TuneAt(synth, 1.0525e9, LOMode.Normal);
                Assert.Equal(SecondLO - 5e6, synth.m_SegmentsInfo[0].VariableSecondLOFreq);
                Assert.Equal(1.0525e9 + IF + SecondLO - 5e6, spur.Start.LOFreq, 0);

                // 5 GHz mixes through a quarter of the second LO and runs the high-end VCO at
                // 3.11 GHz: VCO band 1, loop gain 1. The double VCO's fast step mode (numbered
                // after the last LOMode) gives a 1/30000 s cycle slip time.
                LOMode stepFast = (LOMode)((int)LOMode.ZeroSpan + 1);
                LODataAcqSegment high = TuneAt(synth, 5.0e9, stepFast);
                Assert.Equal(IF + SecondLO / 4, high.IFFreq);
                Assert.Equal(1, high.VCOBand);
                Assert.Equal(1ul, hwMgr.GetLatch("LO_VcoBandsFilterSwitchCSC").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("LO_LoopGainControlCSC").Value);
                Assert.Equal(333ul, hwMgr.GetLatch("IO_CycleSlipTimerCountCSC").Value);

                // A loop mode the double VCO has no loop for fails every attempt to program it.
                Exception e = Assert.Throws<Exception>(() => TuneAt(synth, 5.0e9, LOMode.Wide));
                Assert.Equal("LO Unlock", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
