using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The YIG preselector, the filter assemblies it programs and its flatness correction.</summary>
    public class YigFilterTests
    {
        /// <summary>Frequency register count of the microwave YIG filter: 2^18 counts over 27 GHz.</summary>
        internal static ulong Count(double freq)
        {
            return (ulong)Math.Round(freq / 2.7e10 * 262144);
        }

        [Fact]
        public void PreselectorSweepsEachPlannedSegmentThroughItsRegisters()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            try
            {
                Synthesizer synth = (Synthesizer)hwMgr.GetHardware("Synthesizer");
                Ytf ytf = (Ytf)hwMgr.GetHardware("Preselector");
                SweepSegmentInfo[] segments = SweepPlanTests.Plan(synth, 10e9, 15e9, 1251, 25e-3, LOMode.SingleLoopWide);
                ytf.UserStartFrequency = 10e9;
                ytf.UserStopFrequency = 15e9;
                ytf.UserCenterFrequencyInHz = 12.5e9;
                ytf.UserSpanInHz = 5e9;
                ytf.PreviewFullSweep(segments);
                ytf.InitializeFullSweep(segments);

                // 200 GHz/s: the filter backs up 0.1 x 200 = 20 MHz ahead of each segment (100 us).
                // The first segment gets the 2 ms dehysteresis pulse (1250 x 1.6 us) and the low
                // band's 4 ms scan-up settling (2500 x 1.6 us).
                ytf.SetupSweep(segments[0]);
                Assert.Equal(1ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                Assert.Equal(Count(9.98e9), hwMgr.GetLatch("YtfStartFreq_0").Value);
                Assert.Equal(Count(13.6e9), hwMgr.GetLatch("YtfStopFreq_0").Value);
                Assert.Equal((ulong)Math.Round(200 / 2.3981e-7), hwMgr.GetLatch("YtfSweepRate_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfDelay_0").Value);
                Assert.Equal(1250ul, hwMgr.GetLatch("YtfDehysteresisPulsePeriod_0").Value);
                Assert.Equal(2500ul, hwMgr.GetLatch("YtfScanUpSettleTime_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("YtfResetSweepStrobe_0").Value);

                // The next segment stays under the dehysteresis thresholds: no pulse, but the data
                // waits out the LO pre-sweep the filter does not cover (140 - 100 us, in 100 ns
                // counts), with the high band's 10 ms settling.
                ytf.SetupSweep(segments[1]);
                Assert.Equal(Count(13.58e9), hwMgr.GetLatch("YtfStartFreq_0").Value);
                Assert.Equal(Count(15e9), hwMgr.GetLatch("YtfStopFreq_0").Value);
                Assert.Equal(400ul, hwMgr.GetLatch("YtfDelay_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfDehysteresisPulsePeriod_0").Value);
                Assert.Equal(6250ul, hwMgr.GetLatch("YtfScanUpSettleTime_0").Value);

                Assert.Equal(1.0299683e+12, ytf.MaximumSweepRate(segments));
                // The calibrated limits (GHz/s by band, accuracy and gating); a bypassed filter does not limit.
                Assert.Equal(1000e9, ytf.GetMaximumSweepRate(1, false, false, 15e9, true));
                Assert.Equal(500e9, ytf.GetMaximumSweepRate(1, true, false, 15e9, true));
                Assert.Equal(double.MaxValue, ytf.GetMaximumSweepRate(1, true, false, 15e9, false));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelPreselectorTuneParksTheFilterOffUnlessItsBandIsLocked()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                Ytf ytf = (Ytf)hwMgr.GetHardware("Preselector_0");
                // The tune gives the YTO LO a zero-span segment with no band: band break 0, the
                // low band, where the filter is not used and waits at its off frequency.
                ytf.Tune(12e9);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                Assert.Equal(Count(1.5e9), hwMgr.GetLatch("YtfBand0ParkFrequency_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfFrequency_0").Value);

                // With its band locked the filter holds the tuned frequency.
                ytf.BandLock = 1;
                ytf.Tune(12e9);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                Assert.Equal(Count(12e9), hwMgr.GetLatch("YtfFrequency_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CalibrationRowsLoadTheTuningRegistersAndRamsWithinTheirRanges()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            try
            {
                Ytf ytf = (Ytf)hwMgr.GetHardware("Preselector");
                Assert.Equal(104000ul, hwMgr.GetLatch("YtfTuningSlope_0").Value);
                Assert.Equal(65536ul - 120, hwMgr.GetLatch("YtfTuningOffset_0").Value);
                // Rows 4 to 7 go to tuning-offset entries 0 to 3.
                Assert.Equal(3ul, hwMgr.GetLatch("YtfTableOffsetAddress_0").Value);
                Assert.Equal(7ul, hwMgr.GetLatch("YtfTableOffsetWriteData_0").Value);
                // Row 3: 200 MHz x slope 104000 x 9.6154e-6 is held at the 8-bit limit 127.
                Assert.Equal(2ul, hwMgr.GetLatch("YtfTemperatureCompensationAddress_0").Value);
                Assert.Equal(127ul, hwMgr.GetLatch("YtfTemperatureCompensationWriteData_0").Value);
                // Row 3: 200 ms settling is held at 104.86 ms, in 1.6 us counts.
                Assert.Equal(2ul, hwMgr.GetLatch("YtfPostDehysteresisSettlingAddress_0").Value);
                Assert.Equal((ulong)(int)(104.86 / 0.0016), hwMgr.GetLatch("YtfPostDehysteresisSettlingWriteData_0").Value);
                // The filter is routed through, not bypassed.
                Assert.Equal(1ul, hwMgr.GetLatch("YtfBypassSwitch_0").Value);

                // The LO-power adjust moves the offset by adjust x slope / 4 / 27 GHz, at most 500 MHz.
                ytf.PreselectorAdjustInHz = 1e8;
                Assert.Equal(65536ul - 24, hwMgr.GetLatch("YtfTuningOffset_0").Value);
                ytf.PreselectorAdjustInHz = 2e9;
                Assert.Equal(5e8, ytf.PreselectorAdjustInHz);
                Assert.Equal(361ul, hwMgr.GetLatch("YtfTuningOffset_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void NarrowDualLoopSpansParkTheFilterAtEachSegmentCenterAndTheLowBandParksItOff()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            try
            {
                Synthesizer synth = (Synthesizer)hwMgr.GetHardware("Synthesizer");
                Ytf ytf = (Ytf)hwMgr.GetHardware("Preselector");
                ytf.UserCenterFrequencyInHz = 12e9;
                ytf.UserSpanInHz = 5e6;
                ytf.UserStartFrequency = 11.9975e9;
                ytf.UserStopFrequency = 12.0025e9;
                // The dual-loop LO cuts 5 MHz in two.
                SweepSegmentInfo[] segments = SweepPlanTests.Plan(synth, 11.9975e9, 12.0025e9, 1001, 10e-3, LOMode.DualLoopNarrow);
                Assert.Equal(2, segments.Length);
                ytf.PreviewFullSweep(segments);
                ytf.InitializeFullSweep(segments);

                ytf.SetupSweep(segments[0]);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                Assert.Equal(Count(11.99875e9), hwMgr.GetLatch("YtfFrequency_0").Value);
                ytf.SetupSweep(segments[1]);
                Assert.Equal(Count(12.00125e9), hwMgr.GetLatch("YtfFrequency_0").Value);
                // RF preselector steps move the parked filter on from there (10 counts a step).
                ytf.RFPreselFreqStep = 2.7e10 / 262144 * 10;
                Assert.Equal(Count(12.00125e9) + 10, hwMgr.GetLatch("YtfFrequency_0").Value);
                Assert.Equal(-1.0, ytf.MaximumSweepRate(segments));

                // Band break 0 is mixed on the low-band route: the filter is not used and waits
                // at its off frequency.
                ytf.UserCenterFrequencyInHz = 7e9;
                ytf.UserSpanInHz = 2e9;
                segments = SweepPlanTests.Plan(synth, 6e9, 8e9, 501, 10e-3, LOMode.SingleLoopWide);
                Assert.Equal(MixFreqBandRouteSelectEnum.RFBand0, Assert.Single(segments).MixFreqBandRoute);
                ytf.PreviewFullSweep(segments);
                ytf.InitializeFullSweep(segments);
                ytf.SetupSweep(segments[0]);
                Assert.Equal(0ul, hwMgr.GetLatch("YtfSweepEnable_0").Value);
                Assert.Equal(Count(1.5e9), hwMgr.GetLatch("YtfBand0ParkFrequency_0").Value);
                Assert.Equal(-1.0, ytf.MaximumSweepRate(segments));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DoublyRowsCoverTheSpanWithTheSearchRangeAndAreNullWhenCorrectionIsOff()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            try
            {
                DoublyCompensator doubly = (DoublyCompensator)hwMgr.GetHardware("DoublyCompensator");
                // 5.00 to 5.02 GHz widened by the 20 MHz search range on each side.
                DoublyFlatnessCalRow[] rows = doubly.GetDoublyCorrections(5.0e9, 5.02e9, true);
                Assert.Equal(new[] { 4.98e9, 4.99e9, 5.0e9, 5.01e9, 5.02e9, 5.03e9, 5.04e9 },
                    Array.ConvertAll(rows, row => row.CenterFreq));
                Assert.Equal(0.7, doubly.GetDoublyCorrectionForPoint(5.013e9, true, true, rows, 1));
                Assert.Equal(-0.35, doubly.GetDoublyCorrectionForPoint(5.013e9, false, true, rows, 1));
                Assert.Equal(0.0, doubly.GetDoublyCorrectionForPoint(5.013e9, true, false, rows, 1));

                Assert.Null(doubly.GetDoublyCorrections(5.0e9, 5.02e9, false));
                doubly.CompensationState = false;
                Assert.Null(doubly.GetDoublyCorrections(5.0e9, 5.02e9, true));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PeakedCorrectionIsReusedUntilItExpiresAndWideSpansAreCentered()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            try
            {
                DoublyCompensator doubly = (DoublyCompensator)hwMgr.GetHardware("DoublyCompensator");
                PeakAndPreselAdjust peaked = doubly.UseDoublyPeak(5.0e9, 1e6, (PeakAndPreselAdjust)null);
                Assert.True(peaked.UsePeak);
                Assert.Equal(0.06, peaked.PeakAdjust);
                Assert.Equal(-0.12, peaked.CenterAdjust);
                // It expires when the alignment reaches the age limit (3.2e9 s).
                Assert.Equal(DateTime.FromOADate(45000.5).AddSeconds(3.2e9), peaked.LatestPeakTime);
                Assert.Same(peaked, doubly.UseDoublyPeak(5.0e9, 1e6, peaked));

                peaked.LatestPeakTime = DateTime.Now.AddSeconds(-1);
                PeakAndPreselAdjust renewed = doubly.UseDoublyPeak(5.0e9, 1e6, peaked);
                Assert.NotSame(peaked, renewed);
                Assert.True(renewed.UsePeak);

                // Over the 5 MHz span limit neither adjust applies.
                PeakAndPreselAdjust wide = doubly.UseDoublyPeak(5.0e9, 10e6, renewed);
                Assert.False(wide.UsePeak);
                Assert.Equal(0.0, wide.PeakAdjust);
                Assert.Equal(0.0, wide.CenterAdjust);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BiasBoardConfigRowsProgramTheHeaterRegisters()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            BasicCalFile config = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("CobaltBiasBoardConfig");

            // The alignment library hands every row of the file on, as it does when it loads one.
            foreach (int index in config.Indices)
                config[index] = config[index];

            // Max coil power 0.25 A x 0.25 A x 40 ohm = 2.5 W; heater on power 10 V x 10 V / 50 ohm = 2 W.
            Assert.Equal(1ul, hwMgr.GetLatch("YtfBiasBoardSelect_0").Value);
            Assert.Equal(3ul, hwMgr.GetLatch("YtfHeaterEnable_0").Value);
            Assert.Equal(9ul, hwMgr.GetLatch("YtfHeaterPulseWidth_0").Value);
            Assert.Equal(4ul, hwMgr.GetLatch("YtfHeaterDitherLevel_0").Value);
            Assert.Equal(52429ul, hwMgr.GetLatch("YtfHeaterOnPowerRatio_0").Value);
            Assert.Equal(32768ul, hwMgr.GetLatch("YtfHeaterTargetPower_0").Value);
            ulong coefficient = (ulong)(Math.Pow(2, 17) * (2.0 / (0.25 * 0.25)) * (1.0 / 40 - 1.0 / (40 * (1 + 0.0039 * 32))));
            Assert.Equal(coefficient, hwMgr.GetLatch("YtfHeaterTempCoefficient_0").Value);
            // -0.5 MHz/degC x 1.08 / 250 mA / 82 x 2^27 = -3535, kept as 16 bits.
            Assert.Equal(65536ul - 3535, hwMgr.GetLatch("YtfTempCompSlope_0").Value);
        }

        [Fact]
        public void DriftAndSettlingRamsAreLoadedWordByWord()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            BasicYigFilterAssy yig = (BasicYigFilterAssy)hwMgr.GetHardware("BasicYigFilter");
            ManagedLatch driftAddress = hwMgr.GetLatch("ByfaDriftRamAddress_0");
            ManagedLatch driftData = hwMgr.GetLatch("ByfaDriftRamWriteData_0");

            // Init loaded the drift files: key 2 (2.25, 0.5) is the last word, with the frequency
            // drift in bits 0-11 and the temperature drift from bit 12, in 1/16 units. The load
            // stopped at key 3, which the files lack, after it had set address 2.
            Assert.Equal(2ul, driftAddress.Value);
            Assert.Equal((ulong)(36 | (8 << 12)), driftData.Value);

            yig.FillSettlingRam(new double[] { 1e6, -1e6 });
            Assert.Equal(1ul, hwMgr.GetLatch("ByfaSettlingRamAddr_0").Value);
            Assert.Equal(0x7FF6ul, hwMgr.GetLatch("ByfaSettlingRamWrite_0").Value);

            // A table without its last key (512) is not loaded at all.
            BasicCalFile partial = new BasicCalFile();
            partial.SetValue(1, 3.0, false);
            partial.SetValue(2, 3.0, false);
            partial.SetValue(3, 3.0, false);
            yig.LoadDriftRam(partial, partial);
            Assert.Equal(2ul, driftAddress.Value);
            Assert.Equal((ulong)(36 | (8 << 12)), driftData.Value);

            // A full table, keys 1-512, is loaded up to its last word, key 512 at address 511.
            BasicCalFile full = new BasicCalFile();
            for (int n = 1; n <= 512; n++)
                full.SetValue(n, n == 512 ? 1.5 : 3.0, false);
            yig.LoadDriftRam(full, full);
            Assert.Equal(511ul, driftAddress.Value);
            Assert.Equal((ulong)(24 | (24 << 12)), driftData.Value);
        }

        [Fact]
        public void TuningCoefficientsRoundTripThroughTheEepromAndAFailedChecksumThrows()
        {
            HardwareManager hwMgr = Rig.Start("yigfilter");
            CobaltYigFilterAssyRev1 yig = (CobaltYigFilterAssyRev1)hwMgr.GetHardware("CobaltYigFilter");
            BasicCalFile written = new BasicCalFile();
            BasicCalFile read = new BasicCalFile();
            written.SetValue(0, 25.37, false);          // temperature, kept in hundredths
            written.SetValue(1, 45000.25, false);       // date
            written.SetValue(2, 3.0e9, false);          // slope, unsigned 32 bits
            written.SetValue(3, -1234, false);          // offset, signed 16 bits
            for (int i = 4; i <= 131; i++)
                written.SetValue(i, 1000 + i, false);
            foreach (int i in written.Indices)
                read.SetValue(i, 0, false);

            yig.WriteCalFile(254, written);
            yig.ReadCalFile(254, read);

            Assert.Equal(written.GetTable(), read.GetTable());

            byte[] image = new byte[274];
            yig.YtfTuningCoefficientsLatch.Get(274, image);
            image[20] ^= 0xFF;
            yig.YtfTuningCoefficientsLatch.Set(274, image);
            Exception e = Assert.Throws<Exception>(() => yig.ReadCalFile(254, read));
            Assert.Contains("Checksum failure", e.Message);
            BasicCalFile delay = new BasicCalFile();                // the delay-compensation block alike
            for (int i = 0; i <= 49; i++)
                delay.SetValue(i, 0, false);
            yig.YtfDelayCompCoefficientsLatch.Get(78, image);
            image[20] ^= 0xFF;
            yig.YtfDelayCompCoefficientsLatch.Set(78, image);
            e = Assert.Throws<Exception>(() => yig.ReadCalFile(194, delay));
            Assert.Contains("Checksum failure", e.Message);

            read.SetValue(132, 0, false);
            e = Assert.Throws<Exception>(() => yig.WriteCalFile(254, read));
            Assert.Contains("count error", e.Message);
        }
    }
}
