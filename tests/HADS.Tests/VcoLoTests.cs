using System;
using System.Collections;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The Crusher VCO first LO (Config/hardware.crushervco.xml) plans a sweep on its band
    /// breaks, puts its transitions in front, and programs the LO controller and the Presto FracN.
    /// </summary>
    public class VcoLoTests
    {
        private const double IF = 322.5e6;

        private static SweepSegmentInfo Segment(CrusherVCOSynthesizer synth, double start, double stop, double sweepTime, int index)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            segment.SweepTime = sweepTime;
            segment.NBuckets = 1001;
            segment.LOMode = LOMode.Normal;
            segment.Index = index;
            for (int i = 0; i < synth.BandBreaks.Count; i++)
            {
                BandBreakInfo bb = (BandBreakInfo)synth.BandBreaks[i.ToString()];
                if (bb.Start <= start && bb.Stop >= stop)
                {
                    segment.BandBreakIndex = i;
                    return segment;
                }
            }
            throw new Exception("no band for the segment");
        }

        private static SweepSegmentInfo[] Program(CrusherVCOSynthesizer synth, params SweepSegmentInfo[] segments)
        {
            synth.PreviewFullSweep(new ArrayList(segments));
            synth.PostPreviewFullSweep(segments);
            synth.InitializeFullSweep(segments);
            return segments;
        }

        [Fact]
        public void StartModelCrusherTakesItsBandBreaksWithoutAFrequencyOption()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // config/AlignData/VCONarrowIFBandBreaks: with no frequency option the whole table.
                CrusherVCOSynthesizer synth = (CrusherVCOSynthesizer)hwMgr.GetHardware("VCOSynthesizer_0030");
                Assert.Equal(new double[] { 9e3, 3.6e9, 5.2775e9, 6.8775e9, 8.4e9, 10.8775e9, 14.3e9 },
                    synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SweptSegmentIsProgrammedIntoTheControllerAndTheFracNHopRam()
        {
            HardwareManager hwMgr = Rig.Start("crushervco", "526");
            try
            {
                CrusherVCOSynthesizer synth = (CrusherVCOSynthesizer)hwMgr.GetHardware("Synthesizer");
                double[] breaks = synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off);
                Assert.Equal(new double[] { 9e3, 3.6e9, 5.2775e9, 6.8775e9, 8.4e9, 10.8775e9, 14.3e9 }, breaks);

                SweepSegmentInfo segment = Program(synth, Segment(synth, 6.0e9, 6.5e9, 10e-3, 0))[0];
                LODataAcqSegment[] programmed = synth.LOSegments;
                CrusherVCOSynthLODataAcqSegment data = (CrusherVCOSynthLODataAcqSegment)segment.LOSegments[segment.LOSegments.Count - 2];
                Assert.Equal(SegmentType.DataAcq, data.SegmentType);
                Assert.Equal(2, data.LOBand);
                Assert.Equal(1, data.ModulusSelect);
                Assert.Equal(6.0e9 + IF, data.DataAcqStart.LOFreq, 0);
                Assert.Equal(LOSweepMode.Swept, data.SweepMode);
                Assert.Equal(5e10, data.SweepRate);
                Assert.Equal(6.0e9 - 5e10 * 20e-6, data.Start.Freq, 0);

                // The final retrace runs from the sweep's stop back to its start.
                LODataAcqSegment retrace = (LODataAcqSegment)segment.LOSegments[segment.LOSegments.Count - 1];
                Assert.Equal(SegmentType.Transition, retrace.SegmentType);
                Assert.Equal(data.Stop.LOFreq, retrace.Start.LOFreq, 0);
                Assert.Equal(data.Start.LOFreq, retrace.Stop.LOFreq, 0);
                Assert.Same(segment.LOSegments[segment.LOSegments.Count - 1], programmed[programmed.Length - 1]);

                // Five hop RAM words per segment; the data segment sweeps from its start to its
                // data stop at the quantized increment and ends at its over-swept stop.
                int dataIndex = Array.IndexOf(programmed, data);
                ulong[] hop = new ulong[programmed.Length * Presto.WordsPerSegment];
                hwMgr.GetLatch("PrestoHopRamLatch_0030").Get(hop.Length, hop, 0);
                NFFreqInfo start = new NFFreqInfo(data.RefFreq) { Freq = data.Start.FracNFreq };
                NFFreqInfo dataStop = new NFFreqInfo(data.RefFreq) { Freq = data.DataAcqStop.FracNFreq };
                NFFreqInfo stop = new NFFreqInfo(data.RefFreq) { Freq = data.Stop.FracNFreq };
                Assert.Equal(start.Bits, hop[dataIndex * 5 + 1]);
                Assert.Equal(dataStop.Bits, hop[dataIndex * 5 + 3]);
                Assert.Equal(stop.Bits, hop[dataIndex * 5 + 4]);

                // In front of the data: a tune to 7.2 GHz, a retrace to the data start, then
                // settling there in PFD and in XOR mode. The FracN hops from the PFD settling
                // segment, so a later pass skips the tune; the LO locked and reports no unlock.
                Assert.Equal(7.2e9, programmed[0].Start.LOFreq, 0);
                Assert.Equal(7.2e9, programmed[1].Start.LOFreq, 0);
                Assert.Equal(data.Start.LOFreq, programmed[1].Stop.LOFreq, 0);
                Assert.Equal(new PLLMode[] { PLLMode.PFD, PLLMode.XOR, PLLMode.XOR },
                    new PLLMode[] { programmed[2].PLLMode, programmed[3].PLLMode, programmed[4].PLLMode });
                Assert.Equal(LOMode.TransitionHighSpeed, programmed[2].LOMode);
                Assert.Equal(5, dataIndex);
                Assert.Equal(10ul, hwMgr.GetLatch("PrestoHopStartLatch_0030").Value);
                Assert.False(StatusReporter.Instance.GetLOUnlock());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
        [Fact]
        public void AChangeOfVcoBandDwellsAtTheBandChangePointWithCycleSlipsIgnored()
        {
            HardwareManager hwMgr = Rig.Start("crushervco", "526");
            try
            {
                CrusherVCOSynthesizer synth = (CrusherVCOSynthesizer)hwMgr.GetHardware("Synthesizer");
                synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off);
                // 5.0-5.2775 GHz ends the LO at 5.6 GHz in VCO band 1; the next segment starts
                // next to it in band 2.
                Program(synth, Segment(synth, 5.0e9, 5.2775e9, 5e-3, 0), Segment(synth, 5.2775e9, 5.5e9, 5e-3, 1));
                LODataAcqSegment[] programmed = synth.LOSegments;
                int first = Array.FindIndex(programmed, s => s.SegmentType == SegmentType.DataAcq);
                int second = Array.FindLastIndex(programmed, s => s.SegmentType == SegmentType.DataAcq);
                Assert.Equal(1, programmed[first].LOBand);
                Assert.Equal(2, programmed[second].LOBand);

                // Between them: a step to the next start, a dwell at the 1-to-2 band change
                // point with cycle slips ignored (PFD, wide loop), then three settling segments.
                Assert.Equal(first + 6, second);
                CrusherVCOSynthLODataAcqSegment step = (CrusherVCOSynthLODataAcqSegment)programmed[first + 1];
                CrusherVCOSynthLODataAcqSegment dwell = (CrusherVCOSynthLODataAcqSegment)programmed[first + 2];
                Assert.Equal(programmed[first].Stop.LOFreq, step.Start.LOFreq, 0);
                Assert.Equal(programmed[second].Start.LOFreq, step.Stop.LOFreq, 0);
                Assert.Equal(0, step.IgnoreCycleSlip);
                Assert.Equal(12.2e9, dwell.Start.LOFreq, 0);
                Assert.Equal(12.2e9, dwell.Stop.LOFreq, 0);
                Assert.Equal(1, dwell.IgnoreCycleSlip);
                Assert.Equal(2, dwell.LOBand);
                Assert.Equal(PLLMode.PFD, dwell.PLLMode);
                Assert.Equal(LOMode.Wide, dwell.LOMode);

                // Only the band-change dwells (into band 1 before the sweep and on its final
                // retrace, and this one) ignore cycle slips; the rest of the list locks normally.
                int ignoring = 0;
                foreach (LODataAcqSegment loSegment in synth.LOSegments)
                    ignoring += ((CrusherVCOSynthLODataAcqSegment)loSegment).IgnoreCycleSlip;
                Assert.Equal(3, ignoring);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AnOldLoFpgaOrAPretuneCoefficientOutOfRangeIsRefused()
        {
            HardwareManager hwMgr = Rig.Start("crushervco", "526");
            Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile coefficients = (Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile)
                Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("VCOPretuneCalCrusher3Point");
            double slope = coefficients.GetValue(5);
            try
            {
                CrusherVCOSynthesizer synth = (CrusherVCOSynthesizer)hwMgr.GetHardware("Synthesizer");

                // The LO needs FPGA code 0x228 or later.
                hwMgr.GetLatch("VCOSynthesizerFpgaCodeRev_0030").Set((UInt16)0x227);
                Exception e = Assert.Throws<Exception>(() => synth.Init());
                Assert.Equal("Incorrect LO FPGA version, required version = 0x 228 current version = 0x 227", e.Message);
                hwMgr.GetLatch("VCOSynthesizerFpgaCodeRev_0030").Set((UInt16)0x228);
                synth.Init();

                // A band 2 slope of 10000 codes per N scales past the 18-bit coefficient field:
                // no retry, the error is passed on at once.
                coefficients[5] = 10000;
                synth.CalculateCapability(LOMode.Normal, PreAmpMode.Off);
                e = Assert.Throws<Exception>(() => Program(synth, Segment(synth, 6.0e9, 6.5e9, 10e-3, 0)));
                Assert.StartsWith("Error in the LO Pretune DAC coefficients:Index i = 1, 160000", e.Message);
            }
            finally
            {
                coefficients[5] = slope;
                hwMgr.ShutdownHardware();
            }
        }
    }
}
