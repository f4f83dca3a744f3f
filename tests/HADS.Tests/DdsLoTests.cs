using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The DDS first LO plans its sweep from the X-band tables of Config/AlignData (band 0 is
    /// the LO-nulling row, merged away), and its main-coil ADC reads the loop integrator; the Rev2
    /// board (Config/hardware.ddsrev2.xml) programs the DDS sweep state machine.
    /// </summary>
    public class DdsLoTests
    {
        private const double IF = 322.5e6;

        private static DDSSynthLODataAcqSegment Plan(DDSSynthesizer synth, double start, double stop, double sweepTime, LOMode mode)
        {
            int band = -1;
            for (int i = 0; i < synth.BandBreaks.Count && band < 0; i++)
            {
                BandBreakInfo bb = (BandBreakInfo)synth.BandBreaks[i.ToString()];
                if (bb.Start <= start && bb.Stop >= start)
                    band = i;
            }
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            segment.SweepTime = sweepTime;
            segment.NBuckets = 1001;
            segment.LOMode = mode;
            segment.BandBreakIndex = band;
            ArrayList segments = new ArrayList();
            segments.Add(segment);
            synth.PreviewFullSweep(segments);
            return (DDSSynthLODataAcqSegment)Assert.Single(segment.LOSegments);
        }

        private static double Dds(LOFreqInfo freq)
        {
            return (double)((DDSSynthLOFreqInfo)freq).DDSFreq;
        }

        [Fact]
        public void SweepIsPlannedOnTheBandBreaksWithTheDdsDividerInsideThePllWindow()
        {
            HardwareManager hwMgr = Rig.Start("dds");
            try
            {
                DDSSynthesizer synth = (DDSSynthesizer)hwMgr.GetHardware("DDSSynthesizer");
                double[] breaks = synth.CalculateCapability(LOMode.XOnly, PreAmpMode.Off);
                // The nulling row is merged into the low band; the top gets 0.7 GHz of reach.
                Assert.Equal(new double[] { 9e3, 3.6e9, 8.4e9, 13.6e9, 17.8e9 }, breaks);

                // 4-5 GHz in band 1 (fundamental): LO = RF + IF, overswept by one bucket period.
                DDSSynthLODataAcqSegment seg = Plan(synth, 4e9, 5e9, 10e-3, LOMode.WideBand);
                Assert.Equal(LOSweepMode.Swept, seg.SweepMode);
                Assert.Equal(4e9 + IF, seg.Start.LOFreq, 0);
                Assert.Equal(5.001e9 + IF, seg.Stop.LOFreq, 0);
                Assert.Equal(10.01e-3, seg.SweepTime, 12);
                Assert.Equal(1e11, seg.SweepRate);
                Assert.Equal(ResolutionStatus.OK, seg.ResolutionStatus);
                // The wideband PLL divides by 4(1 - 1/R) or 4(1 + 1/R), its reference
                // (DDS / R) staying in 50..150 MHz across the sweep.
                Assert.True(seg.ESOT == 4 * (seg.Divider - 1) || seg.ESOT == 4 * (seg.Divider + 1));
                Assert.Equal(seg.Start.LOFreq * seg.Divider / seg.ESOT, Dds(seg.Start), 0);
                Assert.InRange(Dds(seg.Start) / seg.Divider, 50e6, 150e6);
                Assert.InRange(Dds(seg.Stop) / seg.Divider, 50e6, 150e6);

                // 10 GHz tunes band 2 on the second harmonic.
                DDSSynthLODataAcqSegment tune = Plan(synth, 10e9, 10e9, 1e-3, LOMode.MB);
                Assert.Equal(LOSweepMode.ZeroSpan, tune.SweepMode);
                Assert.Equal((10e9 + IF) / 2, tune.Start.LOFreq, 0);
                Assert.Equal(2, tune.LOBand);
                Assert.Equal(16, tune.Divider);
                Assert.Equal(68, tune.ESOT);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void XOnlyTuneOnAClockHarmonicOrAListedSpurFallsBackToTheLowNoisePll()
        {
            HardwareManager hwMgr = Rig.Start("dds");
            try
            {
                DDSSynthesizer synth = (DDSSynthesizer)hwMgr.GetHardware("DDSSynthesizer");
                synth.CalculateCapability(LOMode.XOnly, PreAmpMode.Off);

                // Clear of low clock harmonics: the DDS runs at LO / 4 (LO / 2 in band 0), no PLL.
                DDSSynthLODataAcqSegment clear = Plan(synth, 5e9, 5e9, 1e-3, LOMode.FastScalarBandwidth);
                Assert.Equal(LOMode.FastScalarBandwidth, clear.LOMode);
                Assert.Equal((5e9 + IF) / 4, Dds(clear.Start), 0);
                Assert.Equal(0, clear.Divider);
                DDSSynthLODataAcqSegment low = Plan(synth, 1e9, 1e9, 1e-3, LOMode.FastScalarBandwidth);
                Assert.Equal(LOMode.FastScalarBandwidth, low.LOMode);
                Assert.Equal((1e9 + IF + Synthesizer.SecondLOFreq) / 2, Dds(low.Start), 0);

                // 5.1 GHz is the 17th harmonic of the 300 MHz update clock: 4 x DDS lands on the
                // IF, so the segment is planned again on the low-noise PLL (N = 4R +/- 1).
                DDSSynthLODataAcqSegment spur = Plan(synth, 5.1e9, 5.1e9, 1e-3, LOMode.FastScalarBandwidth);
                Assert.Equal(LOMode.FastScalarLowPhaseNoise, spur.LOMode);
                Assert.True(spur.ESOT == 4 * spur.Divider + 1 || spur.ESOT == 4 * spur.Divider - 1);
                Assert.InRange(Dds(spur.Start) / spur.Divider, 50e6, 150e6);

                // 5.0783 GHz puts the DDS at 1.3502 GHz, inside a listed X-only spur.
                DDSSynthLODataAcqSegment listed = Plan(synth, 5.0783e9, 5.0783e9, 1e-3, LOMode.FastScalarBandwidth);
                Assert.Equal(LOMode.FastScalarLowPhaseNoise, listed.LOMode);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PreSweepCrossingTheLowestLoIsSlowedUntilItFitsAndAnUnknownBandThrows()
        {
            HardwareManager hwMgr = Rig.Start("dds");
            try
            {
                DDSSynthesizer synth = (DDSSynthesizer)hwMgr.GetHardware("DDSSynthesizer");
                synth.CalculateCapability(LOMode.XOnly, PreAmpMode.Off);

                // 3.61-8.4 GHz in 0.5 ms with the 75 us wideband pre-sweep would start the LO
                // below 3.5 GHz: the rate drops by 10 % steps until the pre-sweep stays above it.
                DDSSynthLODataAcqSegment seg = Plan(synth, 3.61e9, 8.4e9, 0.5e-3, LOMode.WBPLLW);
                Assert.InRange(seg.Start.LOFreq, DDSSynthesizer.MinLOFreq, 3.61e9 + IF);
                Assert.True(seg.DataAcqSweepTime > 0.5e-3);
                Assert.Equal(4.79e9 / seg.DataAcqSweepTime, seg.SweepRate, 0);
                Assert.Equal(2e12, seg.MaximumSweepRate);  // the wideband maximum, still lower
                double faster = seg.SweepRate / 0.9;      // one step less was still too fast
                Assert.True(3.61e9 + IF - faster * 75e-6 < DDSSynthesizer.MinLOFreq);

                SweepSegmentInfo lost = new SweepSegmentInfo();
                lost.StartFreq = lost.StopFreq = 20e9;
                lost.BandBreakIndex = 7;
                ArrayList segments = new ArrayList();
                segments.Add(lost);
                Exception e = Assert.Throws<Exception>(() => synth.PreviewFullSweep(segments));
                Assert.Contains("no LO band for band break 7", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ListedSpursAreAvoidedAndCustomerSpursOnlyWhenSelected()
        {
            HardwareManager hwMgr = Rig.Start("dds");
            try
            {
                // Standard rows: 1.35 GHz is marked for the X-only path, 1.2 GHz is not.
                Assert.True(DDSSynthesizer.DDSSpurToAvoid(1e6, new DDSStandardSpurDataCalRow(1.3480e9, 1.3490e9, 0, 0, 0)));
                Assert.False(DDSSynthesizer.DDSSpurToAvoid(1e6, new DDSStandardSpurDataCalRow(1.3470e9, 1.3480e9, 0, 0, 0)));
                Assert.False(DDSSynthesizer.DDSSpurToAvoid(1e6, new DDSStandardSpurDataCalRow(1.2e9, 1.2e9, 0, 0, 0)));
                // The 1.2 GHz row still counts for the PLL, on its DDS or clock harmonic only.
                Assert.True(DDSSynthesizer.PLLSpurToAvoid(0, new DDSStandardSpurDataCalRow(1.2e9, 1.2e9, 5, 4, 0)));
                Assert.False(DDSSynthesizer.PLLSpurToAvoid(0, new DDSStandardSpurDataCalRow(1.2e9, 1.2e9, 5, 5, 0)));

                // The customer row at 1.1 GHz counts once entry 0 selects it (row 1), and no
                // longer after Init puts the selection back to none.
                DDSStandardSpurDataCalRow customer = new DDSStandardSpurDataCalRow(1.1e9, 1.1e9, 0, 0, 0);
                Assert.False(DDSSynthesizer.DDSSpurToAvoid(0, customer));
                BasicCalFile customerSpurs = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("DDSCustomerSpurData");
                customerSpurs[0] = 1;
                Assert.True(DDSSynthesizer.DDSSpurToAvoid(0, customer));
                customerSpurs[0] = 2;                       // no second row
                Assert.False(DDSSynthesizer.DDSSpurToAvoid(0, customer));
                customerSpurs[0] = -1;
                Assert.True(DDSSynthesizer.DDSSpurToAvoid(0, customer));
                hwMgr.GetHardware("DDSSynthesizer").Init();
                Assert.Equal(0.0, customerSpurs[0]);
                Assert.False(DDSSynthesizer.DDSSpurToAvoid(0, customer));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SweepWritesTheDdsSegmentRegistersAndAutoLocks()
        {
            HardwareManager hwMgr = Rig.Start("ddsrev2");
            try
            {
                DDSSynthesizerRev2 synth = (DDSSynthesizerRev2)hwMgr.GetHardware("DDSSynthesizer");
                synth.CalculateCapability(LOMode.XOnly, PreAmpMode.Off);
                SweepSegmentInfo segment = new SweepSegmentInfo();
                segment.StartFreq = 4e9;
                segment.StopFreq = 5e9;
                segment.SweepTime = 10e-3;
                segment.NBuckets = 1001;
                segment.LOMode = LOMode.WideBand;
                segment.BandBreakIndex = 1;
                SweepSegmentInfo[] segments = { segment };
                synth.PreviewFullSweep(new ArrayList(segments));
                synth.PostPreviewFullSweep(segments);
                synth.InitializeFullSweep(segments);

                // The segment's DDS start and stop go to the state machine as 48-bit fractions
                // of the 7.2 GHz DDS clock, with the increment per 50 MHz state-machine clock.
                DDSSynthLODataAcqSegment seg = (DDSSynthLODataAcqSegment)Assert.Single(synth.LOSegments);
                decimal start = ((DDSSynthLOFreqInfo)seg.Start).DDSFreq;
                decimal stop = ((DDSSynthLOFreqInfo)seg.Stop).DDSFreq;
                Func<decimal, ulong> word = f => (ulong)(long)Math.Round(f / 7.2e9m * DDSFrequency.TwoRaisedTo48D);
                Assert.Equal(word(start), hwMgr.GetLatch("DDSSegStartFreq_0050").Value);
                Assert.Equal(word(stop), hwMgr.GetLatch("DDSSegStopFreq_0050").Value);
                Assert.Equal(word((stop - start) / (decimal)(seg.SweepTime * DDSSynthesizer.SsmClockFreq)), hwMgr.GetLatch("DDSSegIncrFreq_0050").Value);

                // The one-shot auto-lock trigger is back low and the LO locked.
                Assert.Equal(0ul, hwMgr.GetLatch("MB_CTRL_AUTOLOCK_TRIG_0050").Value);
                Assert.False(StatusReporter.Instance.GetLOUnlock());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void MainAdcReadsTheLoopIntegratorWithTheMeasuredOffset()
        {
            HardwareManager hwMgr = Rig.Start("dds");
            try
            {
                DDSSynthMainADC adc = (DDSSynthMainADC)hwMgr.GetHardware("DDSSynthMainADC");
                adc.ReadDelay = 1e-6;
                const double count = 0.0006103515625;       // volts per ADC count
                Func<double, double> integrator = offset => (2000 * count / 909.090909090909 - offset / 11e3) * 10e3;

                hwMgr.GetLatch("DDSAdcLoopIntgOut_0").Set((UInt16)2000);
                Assert.Equal(integrator(14.75), adc.ReadLoopIntegratorOutputVoltage(), 9);

                // 2000 counts read 1.2207 V: an offset of 12.1 x that, inside 14.5..15.1 V.
                adc.ADCVoffsetAlignment();
                double measured = 2000 * count * (1 + 11e3 * 1.0090909090909091e-3);
                Assert.Equal(integrator(measured), adc.ReadLoopIntegratorOutputVoltage(), 9);
                Assert.Equal(0ul, hwMgr.GetLatch("DDSMBCtrlPdPfdOpen_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("DDSMBCtrlPLLShort_0").Value);

                // A reading off the expected range keeps the default offset.
                hwMgr.GetLatch("DDSAdcLoopIntgOut_0").Set((UInt16)1000);
                adc.ADCVoffsetAlignment();
                hwMgr.GetLatch("DDSAdcLoopIntgOut_0").Set((UInt16)2000);
                Assert.Equal(integrator(14.75), adc.ReadLoopIntegratorOutputVoltage(), 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
