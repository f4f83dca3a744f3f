/*
 * Tests the swept digital IF, its analog demodulator, chirp previews, input filter taps, overload
 * masking and the frequency counters against a rig started anew by each test. Hardware is fetched
 * by registered name and driven through its public calls. Results are read back as latch values,
 * and every test shuts the rig down in finally. The acquisition generators all run the same order
 * of calls: EarlyConfigure, LateConfigure, SetupTrigger, ArmTrigger, VerifyTrigger, AutoRetrieval,
 * PostAcquire, DoneWithHw. Bucket tests first size the capture memory, write detector words into
 * it before retrieval, and compare the trace with words converted to dBm.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The swept digital IF (RBW decimation, the analog demodulator it drives, the
    /// chirp filter path), its input filter taps, hardware overload masking, the T2 swept bucket
    /// acquisition and the frequency counters.</summary>
    public class SweptTests
    {
        /// <summary>
        /// Every test calls this for the "swept" rig and must pair it with ShutdownHardware in a
        /// finally block.
        /// </summary>
        private static HardwareManager Start()
        {
            return Rig.Start("swept");
        }

        /// <summary>
        /// Latch names in this rig carry a "_0" instance suffix; this returns the raw latch value.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name + "_0").Value;
        }

        [Fact]
        public void IfBandwidthSetsDecimationAndRetunesTheRunningDemodulator()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ToronadoDigitalIf dif = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
                ToronadoAnalogDemodControl demod = (ToronadoAnalogDemodControl)hwMgr.GetHardware("ToronadoAnalogDemodControl");

                // 1 kHz Gaussian: 30 MHz decimated by 16 x 131.
                Assert.Equal(1000.0, dif.SetIfBandwidth(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqReqTypes.SAAcq));
                // The decimation latches hold each factor less one: 16 and 131 are written as 15
                // and 130.
                Assert.Equal(15ul, Latch(hwMgr, "A_DecFine"));
                Assert.Equal(130ul, Latch(hwMgr, "A_DecCoarse"));
                // 16 squared is 256.
                Assert.Equal(256ul, Latch(hwMgr, "A_DecSquared"));
                Assert.Equal(8ul, Latch(hwMgr, "A_InterpScale"));

                // FM: the gain 15 MHz / 2096 / 1 kHz = 7.2 goes as 2^2 to the pre-VBW stage.
                demod.AnalogDemodType = AnalogDemod.DemodType.FM;
                demod.IfBW = 1000.0;
                demod.ScaleFactor = 1.0;
                demod.StartDemod();
                Assert.True(demod.GetDemodStatus());
                Assert.Equal(1ul, Latch(hwMgr, "A_PreDist1"));
                Assert.Equal(2ul, Latch(hwMgr, "A_SelPreVbw1"));
                // The latch holds the power of two: the 7.2 gain lies between 2^2 and 2^3, and the
                // lower exponent 2 is written.
                Assert.Equal(2ul, Latch(hwMgr, "A_PreVbwGain1"));
                Assert.Equal(1ul, Latch(hwMgr, "A_DacSource"));       // reconstructed IF to the DAC

                // A new RBW changes the decimation to 16, and the demodulator follows: 2^9.
                Assert.Equal(100.0e3, dif.SetIfBandwidth(100.0e3, IfBwTypeSELECT.ifbwGAUSSIAN, SacqReqTypes.SAAcq));
                // A coarse factor of 1 is written as 0, by the same less-one rule.
                Assert.Equal(0ul, Latch(hwMgr, "A_DecCoarse"));
                Assert.Equal(9ul, Latch(hwMgr, "A_PreVbwGain1"));

                demod.StopDemod();
                Assert.False(demod.GetDemodStatus());
                // StopDemod clears the gain, the DAC source and the reconstructed-IF enable, so
                // nothing is left routed to the DAC.
                Assert.Equal(0ul, Latch(hwMgr, "A_PreVbwGain1"));
                Assert.Equal(0ul, Latch(hwMgr, "A_DacSource"));
                Assert.Equal(0ul, Latch(hwMgr, "A_ReconIfEnable"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OnlyPhaseDemodulationLocksTheCarrier()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ToronadoDigitalIf dif = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
                ToronadoAnalogDemodControl demod = (ToronadoAnalogDemodControl)hwMgr.GetHardware("ToronadoAnalogDemodControl");
                // The 1 kHz bandwidth gives the same decimation as the first test, on which the PM
                // loop settings below depend.
                dif.SetIfBandwidth(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqReqTypes.SAAcq);

                // PM with the hardware high pass: a 20 Hz phase loop on the 7.2 kHz word rate.
                demod.AnalogDemodType = AnalogDemod.DemodType.PM;
                demod.HPF = AnalogDemod.HPF.HPF_HDW;
                demod.StartDemod();
                // Only PM sets the phase-lock enable and carrier tracking; its predistortion code
                // is 0, against 1 for FM and 2 for AM.
                Assert.Equal(1ul, Latch(hwMgr, "A_PhaseLockEn"));
                Assert.Equal(3ul, Latch(hwMgr, "A_PhaseLockBw"));
                Assert.Equal(1ul, Latch(hwMgr, "A_CarrTrack"));
                Assert.Equal(0ul, Latch(hwMgr, "A_PreDist1"));

                // AM goes to the high-pass filter and does not track the carrier.
                demod.StopDemod();
                demod.AnalogDemodType = AnalogDemod.DemodType.AM;
                demod.StartDemod();
                Assert.Equal(2ul, Latch(hwMgr, "A_PreDist1"));
                Assert.Equal(0ul, Latch(hwMgr, "A_CarrTrack"));
                Assert.Equal(0ul, Latch(hwMgr, "A_SelPreVbw1"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ChirpFilterChangesTheT2PreviewsUnlessSuspended()
        {
            HardwareManager hwMgr = Start();
            try
            {
                // The same registered digital IF is cast to T2DigitalIf here, which the chirp
                // previews need.
                T2DigitalIf dif = (T2DigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
                ChirpSweepConfig chirp = (ChirpSweepConfig)hwMgr.GetHardware("ChirpSweepConfig");
                // The noise factor without the chirp filter is kept so it can be compared inside
                // the suspension below.
                double swept = dif.PreviewIfBwNoiseFactor(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN);
                Assert.Equal(0.0, dif.PreviewTriggerDelayDueToChirpInSec(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqCaptureSELECT.sacqIQcapture, 1.0e6));

                chirp.UseChirpFilter = true;
                Assert.Equal(1.06, dif.PreviewIfBwNoiseFactor(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN));
                Assert.NotEqual(0.0, dif.PreviewTriggerDelayDueToChirpInSec(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqCaptureSELECT.sacqIQcapture, 1.0e6));

                // Disposing the suspension restores the filter, as the check after the using block
                // shows.
                using (chirp.SuspendChirpFiltering())
                {
                    Assert.False(chirp.UseChirpFilter);
                    Assert.Equal(swept, dif.PreviewIfBwNoiseFactor(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN));
                }
                Assert.True(chirp.UseChirpFilter);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void InputFilterTapsFollowTheFpgaRevision()
        {
            HardwareManager hwMgr = Start();
            try
            {
                FeldsparInputFilterTaps taps = (FeldsparInputFilterTaps)hwMgr.GetHardware("FeldsparInputFilterTaps");

                // Revision 0: the 128-tap table, delay 64, a symmetric filter.
                Assert.Equal(128, taps.Taps.Length);
                Assert.Equal(64, taps.FilterDelay);
                // For revision 0 the symmetry is checked by pairing tap 0 with tap 126.
                Assert.Equal(taps.Taps[0], taps.Taps[126]);

                // Any later revision takes the 512-tap table with delay 128, whose taps mirror
                // with opposite sign.
                hwMgr.GetLatch("FeldsparFpgaRevision_0").Set((UInt16)3);
                taps.Init();
                Assert.Equal(512, taps.Taps.Length);
                Assert.Equal(128, taps.FilterDelay);
                // In the 512-tap table tap 0 pairs with tap 510, with opposite sign.
                Assert.Equal(-taps.Taps[0], taps.Taps[510]);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadMaskDelaysGoToTheHardware()
        {
            HardwareManager hwMgr = Start();
            try
            {
                OverloadDetector detector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
                // The rig registers the subclass under the base name, so the base type's
                // properties reach the subclass's latches.
                Assert.IsType<ToronadoOverloadDetector>(detector);

                detector.OverloadMaskDelay = 1250;
                // 5e9 does not fit in 32 bits, so this checks that the remask delay round-trips
                // through a 64-bit latch and property unchanged.
                detector.OverloadRemaskDelay = 5000000000ul;
                Assert.Equal(1250ul, hwMgr.GetLatch("OverloadMaskDelay_0").Value);
                Assert.Equal(5000000000ul, hwMgr.GetLatch("OverloadRemaskDelay_0").Value);
                Assert.Equal(1250, detector.OverloadMaskDelay);
                Assert.Equal(5000000000ul, detector.OverloadRemaskDelay);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// Builds a frequency count whose gate is timed by the hardware gate timer for gateDuration
        /// seconds. A timer source is required, as the last counter test shows.
        /// </summary>
        private static SacqFreqCountConfig TimedCount(double gateDuration)
        {
            SacqFreqCountConfig config = new SacqFreqCountConfig();
            config.IfBw = 1000.0;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.TriggerConfig.TriggerType = TriggerSource.LineTrigger0;    // the sweep generator
            config.GateConfig.GateMethod = GateMethod.GateMethodOn;
            config.GateConfig.GateSource = GateSource.GateSourceTimer;
            config.GateConfig.GateDuration = gateDuration;
            return config;
        }

        [Fact]
        public void FrequencyCountRunsAGatedCountAndBlendsTheCounters()
        {
            HardwareManager hwMgr = Start();
            try
            {
                SacqGenerator counter = (SacqGenerator)hwMgr.GetHardware("SacqToronadoFreqCountGenerator");
                AbortHandler abort = new AbortHandler();
                SacqFreqCountConfig config = TimedCount(0.01);
                SacqFreqCountResult result = new SacqFreqCountResult();
                Assert.True(counter.SupportedAcquisition(config));
                Assert.True(counter.PreviewSetupData(config, result));
                Assert.Equal(1000.0, result.ActualIFBW);

                Assert.True(counter.EarlyConfigure(config, result));
                Assert.True(counter.LateConfigure(abort));
                // 0.01 s times 30 MHz gives 300000 gate clocks.
                Assert.Equal(300000ul, Latch(hwMgr, "GateLength"));           // 10 ms at 30 MHz
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.SetupTrigger(abort));
                Assert.Equal(1ul, Latch(hwMgr, "A_FreqCountEnable"));
                // The clear latch is released after setup, so counting can start.
                Assert.Equal(0ul, Latch(hwMgr, "A_FreqCountClear"));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.VerifyTrigger(abort));
                Assert.Equal(1ul, Latch(hwMgr, "GateTrigEnable"));           // the timed gate ran

                // 100 zero crossings and half a crossing of phase over 1000 count periods.
                hwMgr.GetLatch("A_ZeroCrossCount_0").Set(100u);
                hwMgr.GetLatch("A_DeltaPhase_0").Set(0x8000u);
                hwMgr.GetLatch("A_CountPeriod_0").Set(1000u);
                // The count is 30 MHz times (100 crossings + 0.5) divided by 1000 periods, which
                // gives 3.015 MHz.
                Assert.True(counter.AutoRetrieval(abort));
                Assert.Equal(30.0e6 * 100.5 / 1000.0, result.IFFreqCount, 6);

                Assert.True(counter.PostAcquire());
                Assert.False(result.ADCOverRange);
                Assert.True(counter.DoneWithHw());
                // DoneWithHw turns counting off again.
                Assert.Equal(0ul, Latch(hwMgr, "A_FreqCountEnable"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void FrequencyCountGateIsClampedAndNeedsTheTimer()
        {
            HardwareManager hwMgr = Start();
            try
            {
                SacqGenerator counter = (SacqGenerator)hwMgr.GetHardware("SacqToronadoFreqCountGenerator");
                AbortHandler abort = new AbortHandler();

                // Too short for a 1 kHz IF to settle: stretched to 0.15 / 1 kHz.
                SacqFreqCountConfig config = TimedCount(1.0e-6);
                counter.EarlyConfigure(config, new SacqFreqCountResult());
                Assert.True(counter.LateConfigure(abort));
                // LateConfigure writes the clamped duration back into the caller's config.
                Assert.Equal(150.0e-6, config.GateConfig.GateDuration, 12);
                Assert.Equal(4500ul, Latch(hwMgr, "GateLength"));

                // Longer than the hardware can time: cut to 0.559 s.
                config = TimedCount(2.0);
                counter.EarlyConfigure(config, new SacqFreqCountResult());
                Assert.True(counter.LateConfigure(abort));
                // The gate length is rounded up: ceil(0.559 x 30e6) clocks.
                Assert.Equal(0.559, config.GateConfig.GateDuration);
                Assert.Equal((ulong)Math.Ceiling(0.559 * 30.0e6), Latch(hwMgr, "GateLength"));

                // A count that is not timed by the gate is refused once the trigger is seen.
                config = TimedCount(0.01);
                config.GateConfig.GateSource = GateSource.GateSourceExt1;
                counter.EarlyConfigure(config, new SacqFreqCountResult());
                // An external gate source passes configuration; only VerifyTrigger refuses it.
                counter.LateConfigure(abort);
                Assert.Equal(SacqReturnCODE.sacqReturnSPEC_INVALID, counter.VerifyTrigger(abort));
                // This counter accepts only frequency-count configs, not ADC captures.
                Assert.False(counter.SupportedAcquisition(new SacqADCConfig()));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// Builds the 64-byte table that the memory controller sizes the capture memory from.
        /// </summary>
        private static byte[] Spd()
        {
            byte[] spd = new byte[64];
            spd[3] = 13; spd[4] = 10; spd[5] = 1; spd[12] = 0x82; spd[17] = 8; spd[31] = 0x80;
            spd[27] = 0x3C; spd[28] = 0x28; spd[29] = 0x3D; spd[30] = 40; spd[41] = 55; spd[42] = 127;
            byte sum = 0;
            for (int i = 0; i < 63; i++)
                sum += spd[i];
            // The last byte is the byte-wrapping sum of the first 63 bytes, kept as the table's
            // checksum.
            spd[63] = sum;
            return spd;
        }

        /// <summary>The capture memory sized from its SPD table and the DMA reset, as the host readies them.</summary>
        private static void ReadyTheReceiverAndMemory(HardwareManager hwMgr)
        {
            ToronadoMemoryController memory = (ToronadoMemoryController)hwMgr.GetHardware("ToronadoMemoryController");
            memory.mel_SpdTable.Set(64, Spd());
            // The table must be loaded before SetupMemoryController, which reads it.
            memory.SetupMemoryController();
            ((T2DmaDriver)hwMgr.GetHardware("ToronadoDmaDriver")).InitHardware();
        }

        /// <summary>
        /// An ungated bucket sweep of 300 clocks per point. For 8 points the sweep is 2400 clocks,
        /// which is 2400 / 30 MHz = 80 us.
        /// </summary>
        private static SacqBucketConfig Sweep(int points, DetectorMode detector)
        {
            SacqBucketConfig config = new SacqBucketConfig();
            config.IfBw = 1.0e5;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.VideoBandwidth = 1.0e5;
            config.DetectionMode = detector;
            config.NumDetectors = 1;
            config.AcquisitionPoints = points;
            config.BucketLengthCount = 300;
            config.SweepLength = (ulong)(300 * points);
            config.SweepRate = 1.0e9;
            config.SweepTime = 300.0 * points / 30.0e6;
            config.SegSweeptime = config.SweepTime;
            config.FeGain = 0.0;
            config.TriggerConfig.TriggerType = TriggerSource.LineTrigger0;    // the sweep generator
            config.GateConfig.GateMethod = GateMethod.GateMethodFree;            // ungated
            return config;
        }

        /// <summary>dBm of a detector word: the digital IF's log-magnitude slope and its offset for
        /// the IQ net gain, the 192.659 dB full scale, the default Tos and the gain before the IF.</summary>
        private static double Dbm(HardwareManager hwMgr, uint word, double gainBeforeIf)
        {
            ToronadoDigitalIf dif = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            // For example, the word 0x80000000 (2147483648) times the slope gives about 96.33 dB,
            // before the offsets are subtracted.
            return word * 4.485696479678154e-08 - dif.IQNetGainInDecibels - 192.659 - gainBeforeIf - 9.9513;
        }

        /// <summary>
        /// Runs one whole acquisition and returns the VerifyTrigger code so the caller can assert
        /// it. Every other step must succeed.
        /// </summary>
        private static SacqReturnCODE Acquire(SacqGenerator generator, SacqBucketConfig config, SacqBucketResult result, uint[] words)
        {
            AbortHandler abort = new AbortHandler();
            Assert.True(generator.EarlyConfigure(config, result));
            Assert.True(generator.LateConfigure(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
            SacqReturnCODE code = generator.VerifyTrigger(abort);
            // The words are written into capture memory after the trigger and before
            // AutoRetrieval, at byte offsets 4 x i, so retrieval reads them as the captured
            // buckets.
            CrfsSerialDeviceInfo captureMemory = new CrfsSerialDeviceInfo("ToronadoDma", "0");
            for (uint i = 0; i < words.Length; i++)
                captureMemory.WriteRegister(4 * i, words[i]);
            Assert.True(generator.AutoRetrieval(abort));
            Assert.True(generator.PostAcquire());
            Assert.True(generator.DoneWithHw());
            return code;
        }

        [Fact]
        public void SweptBucketsAreReadAndScaledToDbm()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ReadyTheReceiverAndMemory(hwMgr);
                SacqGenerator generator = (SacqGenerator)hwMgr.GetHardware("SacqBucketGenerator");
                SacqBucketConfig config = Sweep(8, DetectorMode.Positive);
                config.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;       // no over-sweep correction
                config.FeGain = 3.0;
                SacqBucketResult result = new SacqBucketResult();
                // The result signal must be allocated with one point per bucket before the
                // acquisition fills it.
                result.Signals[0] = new BucketSignal(8, null);
                uint[] words = new uint[16];
                // Only the first 8 of the 16 words become trace points, since one positive
                // detector gives one word per bucket.
                for (uint i = 0; i < words.Length; i++)
                    words[i] = 0x80000000u + i * 0x01000000u;

                Assert.Equal(SacqReturnCODE.sacqReturnOK, Acquire(generator, config, result, words));

                // Each bucket word is a dBm value; the T2 path adds 11.12 dB to the front-end gain.
                double[] trace = (double[])result.Signals[0].Data.Buffer;
                for (int i = 0; i < 8; i++)
                    Assert.Equal(Dbm(hwMgr, words[i], 3.0 + 11.12), trace[i], 9);
                // The spacing between trace points is the segment sweep time spread over 8 points.
                Assert.Equal(config.SegSweeptime / 8, result.Signals[0].Xincrement);
                Assert.False(result.ADCOverRange);

                // The receiver takes the ADC IF on its second channel, at the bucket IF, through the
                // digital IF's detector route.
                T2Receiver rx = (T2Receiver)hwMgr.GetHardware("T2Receiver");
                Assert.Equal(1.5e7, rx.ReceiverApi.ReceiverApi.Channels[1].CenterFrequency);
                // Fixes the route latches and the unused video output that the bucket path leaves
                // set.
                Assert.Equal(new ulong[] { 0, 2, 3, 0 }, new[] { Latch(hwMgr, "AdcSelect"), Latch(hwMgr, "DifSourceSelect"),
                    Latch(hwMgr, "ReconSourceSelect"), Latch(hwMgr, "A_DetSource") });
                Assert.Equal((ulong)AnalogOutType.None, Latch(hwMgr, "VideoOutSelect"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AverageDetectorPairsAreDividedByTheirCount()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ReadyTheReceiverAndMemory(hwMgr);
                SacqGenerator generator = (SacqGenerator)hwMgr.GetHardware("SacqBucketGenerator");
                ToronadoDigitalIf dif = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
                SacqBucketConfig config = Sweep(4, DetectorMode.VIDEO_POS);
                config.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
                SacqBucketResult result = new SacqBucketResult();
                result.Signals[0] = new BucketSignal(4, null);

                // Sum and count words alternate: the pair's second detector (bitfield 6) only
                // carries the count and makes no trace of its own.
                uint[] words = new uint[16];
                for (uint i = 0; i < 8; i++)
                {
                    // Each sum is 3 times its value and each count is 3, so the division gives
                    // back the value used for the expected dBm.
                    words[2 * i] = 3u * (0x10000000u + i * 0x00100000u);
                    words[2 * i + 1] = 3u;
                }
                Acquire(generator, config, result, words);
                // The average detector takes a pair of channels, marked by bitfields 5 and 6.
                Assert.Equal(2, dif.ChannelsUsed);
                Assert.Equal(new[] { 5, 6 }, new[] { dif.DetectorInfo[0].bitfield, dif.DetectorInfo[1].bitfield });
                double[] trace = (double[])result.Signals[0].Data.Buffer;
                for (uint i = 0; i < 4; i++)
                    Assert.Equal(Dbm(hwMgr, 0x10000000u + i * 0x00100000u, 11.12), trace[i], 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadMaskFollowsTheRbwTable()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ReadyTheReceiverAndMemory(hwMgr);
                SacqGenerator generator = (SacqGenerator)hwMgr.GetHardware("SacqBucketGenerator");
                T2Receiver rx = (T2Receiver)hwMgr.GetHardware("T2Receiver");
                AbortHandler abort = new AbortHandler();

                // 1.05 MHz is no table RBW: it takes the 1.1 MHz row, 660 clocks, scaled down by
                // 1e9 / 8.428666667e-3 / SweepRate at this fast sweep.
                SacqBucketConfig config = Sweep(8, DetectorMode.Positive);
                config.IfBw = 1.05e6;
                config.SweepRate = 2.0e10;
                config.DiscardBuckets = 2;
                config.CompLeadDelay = 7;
                config.DiscardBucketsAtEndOfSweepCount = 3;
                generator.EarlyConfigure(config, new SacqBucketResult());
                Assert.True(generator.LateConfigure(abort));
                // 1e9 / 8.428666667e-3 / 2e10 is about 5.932. Times 660 that is about 3915,
                // truncated to an integer.
                int delay = (int)(660 * (1e9 / 8.428666667e-3 / 2.0e10));
                Receiver api = rx.ReceiverApi.ReceiverApi;
                // The receiver's transit-delay estimate is added, and the total is converted from
                // channel samples to seconds and then to 30 MHz clocks.
                int mask = (int)((delay + api.EstimateTransitDelay(1)) / api.Channels[1].SampleRate * 30.0e6);
                // The mask is 2 discarded buckets of 300 clocks, plus the 7-clock lead delay, plus
                // the filter mask.
                Assert.Equal((ulong)(300 * 2 + 7 + mask), Latch(hwMgr, "OverloadMaskDelay"));
                // Remasking starts 3 end-of-sweep buckets (3 x 300 clocks) before the end.
                Assert.Equal(900ul, Latch(hwMgr, "OverloadRemaskDelay"));

                // Below 30 kHz only the discarded buckets and the lead delay are masked.
                config = Sweep(8, DetectorMode.Positive);
                config.IfBw = 10.0e3;
                config.DiscardBuckets = 2;
                config.CompLeadDelay = 7;
                generator.EarlyConfigure(config, new SacqBucketResult());
                Assert.True(generator.LateConfigure(abort));
                // 600 clocks of discarded buckets plus the 7-clock lead: no filter term is added
                // at 10 kHz.
                Assert.Equal(607ul, Latch(hwMgr, "OverloadMaskDelay"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2FrequencyCountSetsUpTheBucketReceiverAndFlipsTheSignWithTheChirpFilter()
        {
            HardwareManager hwMgr = Start();
            try
            {
                ReadyTheReceiverAndMemory(hwMgr);
                SacqGenerator counter = (SacqGenerator)hwMgr.GetHardware("SacqT2FreqCountGenerator");
                ChirpSweepConfig chirp = (ChirpSweepConfig)hwMgr.GetHardware("ChirpSweepConfig");
                T2Receiver rx = (T2Receiver)hwMgr.GetHardware("T2Receiver");
                AbortHandler abort = new AbortHandler();
                chirp.UseChirpFilter = true;

                SacqFreqCountConfig config = TimedCount(0.01);
                SacqFreqCountResult result = new SacqFreqCountResult();
                Assert.True(counter.EarlyConfigure(config, result));
                Assert.True(counter.LateConfigure(abort));
                Assert.Equal(1ul, Latch(hwMgr, "A_DetSource"));                // the DIF write output
                // The frequency count tunes the receiver's second channel to 22.5 MHz, not the 15
                // MHz used for bucket sweeps.
                Assert.Equal(2.25e7, rx.ReceiverApi.ReceiverApi.Channels[1].CenterFrequency);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.VerifyTrigger(abort));

                hwMgr.GetLatch("A_ZeroCrossCount_0").Set(100u);
                hwMgr.GetLatch("A_DeltaPhase_0").Set(0x8000u);
                hwMgr.GetLatch("A_CountPeriod_0").Set(1000u);
                Assert.True(counter.AutoRetrieval(abort));
                // The magnitude is the same 3.015 MHz as the plain counter; the chirp filter turns
                // its sign negative.
                Assert.Equal(-30.0e6 * 100.5 / 1000.0, result.IFFreqCount, 6);
                Assert.True(counter.DoneWithHw());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
