using System;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J34: the swept digital IF (RBW decimation, the analog demodulator it drives, the
    /// chirp filter path), its input filter taps and hardware overload masking.</summary>
    public class P13SweptTests
    {
        /// <summary>The bucket generator the demodulator binds; no swept generator is in the build
        /// yet, and the demodulator only needs one to exist.</summary>
        private class IdleBucketGenerator : SacqBucketGenerator
        {
        }

        /// <summary>Starts model j34 as Rig.Start does, with the bucket generator added.</summary>
        private static HardwareManager Start()
        {
            HardwareManager hwMgr = Rig.Build("j34");
            IdleBucketGenerator generator = new IdleBucketGenerator();
            generator.Name = "SacqBucketGenerator_0";
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(new LogicalMeasHW[] { generator }, errors);
            Assert.Equal("", errors.ToString());
            PathModelOptions.Instance.Bind(hwMgr);
            PathModelOptions.Instance.Init();
            hwMgr.BindHardware();
            foreach (string calFile in AlignDataFactory.Instance.GetCalFileNames())
                AlignDataFactory.Instance.GetCalFile(calFile).DoNotify();
            hwMgr.PreInitHardware();
            hwMgr.InitHardware();
            return hwMgr;
        }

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
                Assert.Equal(15ul, Latch(hwMgr, "A_DecFine"));
                Assert.Equal(130ul, Latch(hwMgr, "A_DecCoarse"));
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
                Assert.Equal(2ul, Latch(hwMgr, "A_PreVbwGain1"));
                Assert.Equal(1ul, Latch(hwMgr, "A_DacSource"));       // reconstructed IF to the DAC

                // A new RBW changes the decimation to 16, and the demodulator follows: 2^9.
                Assert.Equal(100.0e3, dif.SetIfBandwidth(100.0e3, IfBwTypeSELECT.ifbwGAUSSIAN, SacqReqTypes.SAAcq));
                Assert.Equal(0ul, Latch(hwMgr, "A_DecCoarse"));
                Assert.Equal(9ul, Latch(hwMgr, "A_PreVbwGain1"));

                demod.StopDemod();
                Assert.False(demod.GetDemodStatus());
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
                dif.SetIfBandwidth(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqReqTypes.SAAcq);

                // PM with the hardware high pass: a 20 Hz phase loop on the 7.2 kHz word rate.
                demod.AnalogDemodType = AnalogDemod.DemodType.PM;
                demod.HPF = AnalogDemod.HPF.HPF_HDW;
                demod.StartDemod();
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
                T2DigitalIf dif = (T2DigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
                ChirpSweepConfig chirp = (ChirpSweepConfig)hwMgr.GetHardware("ChirpSweepConfig");
                double swept = dif.PreviewIfBwNoiseFactor(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN);
                Assert.Equal(0.0, dif.PreviewTriggerDelayDueToChirpInSec(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqCaptureSELECT.sacqIQcapture, 1.0e6));

                chirp.UseChirpFilter = true;
                Assert.Equal(1.06, dif.PreviewIfBwNoiseFactor(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN));
                Assert.NotEqual(0.0, dif.PreviewTriggerDelayDueToChirpInSec(1000.0, IfBwTypeSELECT.ifbwGAUSSIAN, SacqCaptureSELECT.sacqIQcapture, 1.0e6));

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
                Assert.Equal(taps.Taps[0], taps.Taps[126]);

                // Any later revision takes the 512-tap table with delay 128, whose taps mirror
                // with opposite sign.
                hwMgr.GetLatch("FeldsparFpgaRevision_0").Set((UInt16)3);
                taps.Init();
                Assert.Equal(512, taps.Taps.Length);
                Assert.Equal(128, taps.FilterDelay);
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
                Assert.IsType<ToronadoOverloadDetector>(detector);

                detector.OverloadMaskDelay = 1250;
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
                Assert.Equal(300000ul, Latch(hwMgr, "GateLength"));           // 10 ms at 30 MHz
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.SetupTrigger(abort));
                Assert.Equal(1ul, Latch(hwMgr, "A_FreqCountEnable"));
                Assert.Equal(0ul, Latch(hwMgr, "A_FreqCountClear"));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, counter.VerifyTrigger(abort));
                Assert.Equal(1ul, Latch(hwMgr, "GateTrigEnable"));           // the timed gate ran

                // 100 zero crossings and half a crossing of phase over 1000 count periods.
                hwMgr.GetLatch("A_ZeroCrossCount_0").Set(100u);
                hwMgr.GetLatch("A_DeltaPhase_0").Set(0x8000u);
                hwMgr.GetLatch("A_CountPeriod_0").Set(1000u);
                Assert.True(counter.AutoRetrieval(abort));
                Assert.Equal(30.0e6 * 100.5 / 1000.0, result.IFFreqCount, 6);

                Assert.True(counter.PostAcquire());
                Assert.False(result.ADCOverRange);
                Assert.True(counter.DoneWithHw());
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
                Assert.Equal(150.0e-6, config.GateConfig.GateDuration, 12);
                Assert.Equal(4500ul, Latch(hwMgr, "GateLength"));

                // Longer than the hardware can time: cut to 0.559 s.
                config = TimedCount(2.0);
                counter.EarlyConfigure(config, new SacqFreqCountResult());
                Assert.True(counter.LateConfigure(abort));
                Assert.Equal(0.559, config.GateConfig.GateDuration);
                Assert.Equal((ulong)Math.Ceiling(0.559 * 30.0e6), Latch(hwMgr, "GateLength"));

                // A count that is not timed by the gate is refused once the trigger is seen.
                config = TimedCount(0.01);
                config.GateConfig.GateSource = GateSource.GateSourceExt1;
                counter.EarlyConfigure(config, new SacqFreqCountResult());
                counter.LateConfigure(abort);
                Assert.Equal(SacqReturnCODE.sacqReturnSPEC_INVALID, counter.VerifyTrigger(abort));
                Assert.False(counter.SupportedAcquisition(new SacqADCConfig()));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
