using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>YTO first LO (band breaks, LO segment planning, dual loop, spur avoidance, tune, phase-noise licence).</summary>
    public class YtoSynthesizerTests
    {
        private const double IF = 322.5e6;

        /// <summary>One sweep segment in band break 0 (3.5 to 8.4 GHz, LO harmonic 1), planned by the LO.</summary>
        private static YTOSynthLODataAcqSegment Plan(YTOSynthesizer synth, double start, double stop, double sweepTime, LOMode mode)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            segment.SweepTime = sweepTime;
            segment.NBuckets = 1001;
            segment.BandBreakIndex = 0;
            segment.LOMode = mode;
            synth.PreviewFullSweep(new ArrayList { segment });
            return (YTOSynthLODataAcqSegment)Assert.Single(segment.LOSegments);
        }

        /// <summary>The phase-noise capability the LO publishes and its FM coil noise bits.</summary>
        private static string PhaseNoise(HardwareManager hwMgr, out ulong noiseBits)
        {
            noiseBits = hwMgr.GetLatch("YTOControlNoiseEnable_0").Value;
            HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hwMgr.GetHardware("HWCapabilitiesContainer");
            return ((string[])capabilities.GetLOCapabilities()["Synthesizer_0"])[0];
        }

        /// <summary>An FM coil noise row of the EP1 level, as an alignment writes it.</summary>
        private static void RequestEP1()
        {
            ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust")).SetValue(1, 0, true);
        }

        [Fact]
        public void StartModelTunesTheYtoLoAtEP3AndRunsTheOffsetLoopAndTheSrdBiasSearch()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                YTOSynthesizerRev6 synth = (YTOSynthesizerRev6)hwMgr.GetHardware("Synthesizer_0");
                synth.Tune(5e9);
                // One zero-span segment on the fundamental, loaded straight into the FracN and
                // the pretune DAC (90 counts per 50 MHz, YTOLOPretuneDACDefaults).
                YTOSynthLODataAcqSegment lo = (YTOSynthLODataAcqSegment)Assert.Single(synth.LOSegments);
                Assert.Equal(LOSweepMode.ZeroSpan, lo.SweepMode);
                Assert.Equal(5e9 + IF, lo.Start.LOFreq, 1);
                Assert.Equal(new NFFreqInfo(50e6) { Freq = lo.Start.FracNFreq }.Bits, hwMgr.GetLatch("PrestoStartFreqLatch_0").Value);
                Assert.Equal((ulong)(int)(lo.Start.LOFreq / 50e6 * 90 + 0.5), hwMgr.GetLatch("YTOPretuneOffset_0").Value);

                // No EP option: EP3, both noise bits set; an EP1 row is refused.
                ulong noiseBits;
                Assert.Equal("YTO_EP3", PhaseNoise(hwMgr, out noiseBits));
                Assert.Equal(3ul, noiseBits);
                RequestEP1();
                Assert.Equal("YTO_EP3", PhaseNoise(hwMgr, out noiseBits));
                Assert.Equal(3ul, noiseBits);

                // The offset loop locks dual loop wide; this revision keeps the SRD bias at
                // mid-scale whatever is forced. The peak search walks 98..102 and, on a device
                // that reads one level throughout, takes the middle of that plateau.
                YTOSynthLODataAcqSegment offsetLoop = synth.OffsetLoopTuneAndLock(5e9, 100);
                Assert.Equal(LOMode.DualLoopWide, offsetLoop.LOMode);
                Assert.Equal(128ul, hwMgr.GetLatch("YTOSrdBiasDac_0").Value);
                double volts = 0;
                Assert.Equal(100, synth.PeakSRDBiasDAC(100, 2, ref volts));
                Assert.Equal(102ul, hwMgr.GetLatch("YTOSrdBiasDac_0").Value);
                synth.OffsetLoopRestore();
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Theory]
        [InlineData("EP1", "YTO_EP1", 0ul)]
        [InlineData("EP2", "YTO_EP2", 1ul)]
        public void StartModelTakesThePhaseNoiseLevelItsOptionLicensesAndNoBetter(string option, string capability, ulong noiseBits)
        {
            HardwareManager hwMgr = Rig.StartModel(option);
            try
            {
                ulong bits;
                Assert.Equal(capability, PhaseNoise(hwMgr, out bits));
                Assert.Equal(noiseBits, bits);
                // An EP1 row holds under EP1 and is refused under EP2.
                RequestEP1();
                Assert.Equal(capability, PhaseNoise(hwMgr, out bits));
                Assert.Equal(noiseBits, bits);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void YtoSynthesizerReturnsItsBandBreaksAndPlansASweptSegment()
        {
            HardwareManager hwMgr = Rig.Start("yto");
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer");
                // Band 0 and 1 of the table merge (no LO nulling); the last stop reaches 700 MHz
                // further.
                Assert.Equal(new double[] { 3.5e9, 8.4e9, 13.6e9, 17.1e9, 27.2e9 },
                    synth.CalculateCapability(LOMode.SingleLoopWide, PreAmpMode.Normal));

                YTOSynthLODataAcqSegment lo = Plan(synth, 4.0e9, 5.0e9, 1e-3, LOMode.SingleLoopWide);
                Assert.Equal(SegmentType.DataAcq, lo.SegmentType);
                Assert.Equal(LOSweepMode.Swept, lo.SweepMode);
                Assert.Equal(4.0e9 + IF, lo.DataAcqStart.LOFreq, 1);
                // 1e12 Hz/s backed off by the 140 us pre-sweep, and carried one bucket (1 us)
                // past the stop.
                Assert.Equal(140e-6, lo.PreSweepTime);
                Assert.Equal(3.86e9, lo.Start.Freq, 1);
                Assert.Equal(5.001e9, lo.Stop.Freq, 1);
                Assert.Equal(1e12, lo.SweepRate, 1);
                Assert.Equal(1.141e-3, lo.SweepTime, 12);
                // Single loop: reference 100 MHz / 2, increment 1e12 / (5e7)^2 N per clock squared.
                Assert.Equal(2, lo.RefSelect);
                Assert.Equal(50e6, lo.RefFreq);
                Assert.Equal(4e-4, (double)lo.NFIncrement, 12);
                Assert.Equal(lo.SweepTime, lo.ActualSweepTime, 12);
                Assert.Equal(2e12, lo.MaximumSweepRate);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SegmentSlowsItsSweepUntilThePreSweepNoLongerCrossesTheLowestLOFrequency()
        {
            HardwareManager hwMgr = Rig.Start("yto");
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer");
                // Data starts 1 MHz above the lowest LO (3.5 GHz); at 1e12 Hz/s the 140 us
                // pre-sweep would start 140 MHz lower.
                double start = 3.501e9 - IF;
                YTOSynthLODataAcqSegment lo = Plan(synth, start, start + 100e6, 100e-6, LOMode.SingleLoopWide);

                Assert.True(lo.Start.LOFreq >= YTOSynthesizer.MinLOFreq);
                // Each pass slows by 0.9: the first rate that fits is the one just under 1 MHz / 140 us.
                Assert.InRange(lo.SweepRate, 0.9 * 1e6 / 140e-6, 1e6 / 140e-6);
                Assert.Equal(1e12 * Math.Pow(0.9, Math.Round(Math.Log(lo.SweepRate / 1e12) / Math.Log(0.9))), lo.SweepRate, 1);
                Assert.Equal(100e6 / lo.SweepRate, lo.DataAcqSweepTime, 12);
                Assert.Equal(lo.SweepRate, lo.MaximumSweepRate, 1);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DualLoopSegmentLocksTheOffsetLoopOnTheCombWithTheMainLoopIFInsideItsLimits()
        {
            HardwareManager hwMgr = Rig.Start("yto");
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer");
                // LO 6.3225 to 6.3235 GHz.
                YTOSynthLODataAcqSegment lo = Plan(synth, 6.0e9, 6.001e9, 10e-3, LOMode.DualLoopNarrow);

                Assert.Equal(20e-6, lo.PreSweepTime);
                Assert.False(lo.ApplyDelayCompensation);
                // Candidates are 100 MHz comb lines -/+ 100 MHz / 3. The first whose main-loop IF
                // stays within 30..53 MHz over the sweep is 6.4 GHz - 33.3 MHz (MLIF 43.7 MHz).
                Assert.Equal(3, lo.RefSelect);
                Assert.Equal(6.4e9 - 1e8 / 3, lo.OffsetFreq, 1);
                Assert.Equal(16, lo.CombHarmonic);
                Assert.Equal(2, lo.LoopControlBandWidth);
                Assert.Equal(lo.OffsetFreq / 4, lo.OffsetLoopVCOFreq);
                Assert.Null(lo.SpurData);
                // The fractional-N divides 4.8 GHz by the main-loop IF.
                double stopMlif = lo.OffsetFreq - lo.Stop.LOFreq;
                Assert.InRange(stopMlif, 30e6, 53e6);
                Assert.Equal(4.8e9 / stopMlif, (double)lo.DualLoopNFStopFreq, 6);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void LOSpurNarrowsTheMainLoopIFWindowSoTheOffsetMovesToTheSecondaryDivider()
        {
            HardwareManager hwMgr = Rig.Start("yto");
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer");
                // LO 7.0725 GHz lies in the 7.0..7.1 GHz spur record: MLIF 40..50 MHz, main-loop
                // lock angle 9. The primary divider only offers 39.7 MHz there, so the secondary
                // one (100 MHz / 6) is used: 7.1 GHz + 16.7 MHz.
                YTOSynthLODataAcqSegment lo = Plan(synth, 6.75e9, 6.751e9, 10e-3, LOMode.DualLoopNarrow);
                Assert.Equal(6, lo.RefSelect);
                Assert.Equal(7.1e9 + 1e8 / 6, lo.OffsetFreq, 1);
                Assert.NotNull(lo.SpurData);
                Assert.Equal(9, lo.SpurData.MLLockAngle);
                Assert.Equal(-1, lo.SpurData.OLLockAngle);

                // Outside the spur the default window (30..53 MHz) takes the primary divider.
                YTOSynthLODataAcqSegment clear = Plan(synth, 6.65e9, 6.651e9, 10e-3, LOMode.DualLoopNarrow);
                Assert.Equal(3, clear.RefSelect);
                Assert.Null(clear.SpurData);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DualLoopCapabilitySplitsASpanIntoSegmentsAndMapsTheirBreaksBackToTheBand()
        {
            HardwareManager hwMgr = Rig.Start("yto");
            try
            {
                YTOSynthesizer synth = (YTOSynthesizer)hwMgr.GetHardware("Synthesizer");
                synth.UserStartCenterFreq = 4.0e9;
                synth.UserStopCenterFreq = 4.01e9;
                // 10 MHz (over 7, up to 13 MHz) is cut in three.
                double[] breaks = synth.CalculateCapability(LOMode.DualLoopNarrow, PreAmpMode.Normal);
                Assert.Equal(7, breaks.Length);
                Assert.Equal(4.0e9 + 10e6 / 3, breaks[1], 1);
                Assert.Equal(4.0e9 + 20e6 / 3, breaks[2], 1);
                Assert.Equal(8.4e9, breaks[3]);
                SweepSegmentInfo segment = new SweepSegmentInfo();
                segment.LOMode = LOMode.DualLoopNarrow;
                Assert.Equal(0, synth.GetBandBreakIndex(segment, 2));
                Assert.Equal(1, synth.GetBandBreakIndex(segment, 3));

                // Single loop and spans up to 2.5 MHz keep the band breaks as they are.
                Assert.Equal(5, synth.CalculateCapability(LOMode.SingleLoopNarrow, PreAmpMode.Normal).Length);
                synth.UserStopCenterFreq = 4.0025e9;
                Assert.Equal(5, synth.CalculateCapability(LOMode.DualLoopNarrow, PreAmpMode.Normal).Length);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
