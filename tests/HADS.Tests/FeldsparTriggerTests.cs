/*
 * These tests drive the Feldspar trigger classes on a rig started from the "triggers"
 * configuration or from the full model. Each test fills a SacqTriggerConfig and calls the
 * trigger's setup method, and some go on to arm, verify and shut down in that order. Afterwards
 * they read the Receiver and ReceiverChannel state back from the receiver API that the matching
 * wrapper holds. The asserts therefore see the same channel objects the trigger configured. Delays
 * are set as fractions of a sample period, so the split into whole samples and a remainder can be
 * checked exactly.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.FrequencyMaskTrigger;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The Feldspar receiver triggers: receiver channel set-up, arming, verifying, delays.</summary>
    public class FeldsparTriggerTests
    {
        // A power of two keeps the delay arithmetic exact.
        private const double Rate = 1 << 21;

        // The receiver API the receiver made at Init: the wideband board's (400 MHz ADC clock) or the T2's.
        private static Receiver Receiver(HardwareManager hwMgr, string wrapper = "FeldsparWBDIFReceiverApiWrapper")
        {
            // The cast has to match the wrapper type the rig built. The wideband board's wrapper
            // is the default, and the T2 tests pass "T2ReceiverApiWrapper" instead.
            return ((ReceiverApiWrapper)hwMgr.GetHardware(wrapper)).ReceiverApi;
        }

        [Fact]
        public void WBDIFTriggerFreeRunsTheReceiverChannelArmsItAndKeepsTheDelayRemainder()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            Receiver rx = Receiver(hwMgr);
            // The channel's sample rate is set before setup because the delay in samples is
            // computed from it: 2.5 / Rate seconds times Rate gives 2.5 samples.
            rx.Channels[0].SampleRate = Rate;
            FeldsparWBDIFTrigger trig = (FeldsparWBDIFTrigger)hwMgr.GetHardware("FeldsparWBDIFTrigger");
            AbortHandler abort = new AbortHandler();
            SacqTriggerConfig cfg = new SacqTriggerConfig();
            cfg.TriggerType = TriggerSource.None;
            cfg.InternalFreeRun = true;
            cfg.UseSettled = true;
            // A free-running trigger with no source still goes through the receiver route, and the
            // delay is chosen to fall between samples.
            cfg.TriggerDelaySec = 2.5 / Rate;

            Assert.True(trig.ValidHardware);
            Assert.True(trig.SetupTrigger(cfg, 0, abort));
            Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver, cfg.TriggerControlRoute);
            ReceiverChannel chan = rx.Channels[0];
            Assert.Equal(ReceiverChannel.TriggerSources.free_run, chan.TriggerSource);
            Assert.True(chan.TriggerArmRequired);                             // first acquisition
            Assert.Equal(ReceiverChannel.TriggerModes.First, chan.TriggerMode);
            Assert.Equal(2, chan.TriggerDelay);                               // 2.5 samples, truncated

            Assert.True(trig.ArmTrigger(cfg, 0, abort));
            Assert.False(cfg.WaitingToArmTrigger);
            Assert.Equal(SacqReturnCODE.sacqReturnOK, trig.VerifyTrigger(cfg, 0, abort));
            // The half sample that the channel's whole-sample delay cannot hold is kept in seconds
            // per channel. With a power-of-two rate, 0.5 / Rate compares exactly.
            Assert.Equal(0.5 / Rate, trig.GetTriggerDelayRemainderInSecs(0));

            // Shutting the trigger down also stops the receiver, which is what the last assert
            // checks.
            Assert.True(trig.ShutdownTrigger(cfg));
            Assert.False(rx.Running);
        }

        [Fact]
        public void InternalTriggerCompensatesAndClampsTheLevelAndFoldsTheGlitchMaskIntoTheDelay()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            Receiver rx = Receiver(hwMgr);
            rx.Channels[0].SampleRate = Rate;
            FeldsparReceiverTrigger trig = (FeldsparReceiverTrigger)hwMgr.GetHardware("FeldsparReceiverTrigger");
            AbortHandler abort = new AbortHandler();
            ReceiverChannel chan = rx.Channels[0];

            SacqTriggerConfig a = new SacqTriggerConfig();
            a.TriggerType = TriggerSource.InternalA;
            a.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
            a.TriggerLevel = 0.6;
            a.Input1LevelCompensation = 0.5;                                  // 1.2 V, clamped to 1 V
            a.TriggerHoldoff = 1e-3;
            a.TriggerDelaySec = 2.5 / Rate;
            a.GlitchMaskHigh = 2 / Rate;
            // Level 0.6 divided by the 0.5 compensation is 1.2 V, which is held to 1 V. The
            // holdoff, delay and high glitch mask are all converted to channel settings in this
            // one call.
            trig.SetupInternalTrigger(a, 0, abort);
            Assert.Equal(ReceiverChannel.TriggerSources.channel1_magnitude, chan.TriggerSource);
            Assert.Equal(1.0, chan.TriggerLevel);
            Assert.Equal(0.020625, chan.TriggerHysteresis);
            // The holdoff is counted in ADC clock periods, not at the 2^21 channel rate: 1e-3 s ×
            // 400e6 = 400000.
            Assert.Equal(400000u, chan.TriggerHoldoff);                       // 1 ms of 400 MHz ADC samples
            Assert.Equal(SyncScopes.LocalMultiChannel, rx.SyncScope);         // a holdoff syncs the channels
            Assert.True(chan.TriggerArmRequired);
            Assert.Equal(TriggerSlopes.Rise, chan.TriggerSlope);
            Assert.Equal(2, chan.TriggerLevelStable);                         // high mask: stable count and
            // The 2 / Rate mask is 2 samples. On a rising slope it becomes a stable count of 2 and
            // is also added to the 2 whole delay samples, which gives 4. The half-sample remainder
            // is unchanged.
            Assert.Equal(4, chan.TriggerDelay);                               // the same delay added
            Assert.Equal(0.5 / Rate, trig.GetTriggerDelayRemainderInSecs(0));

            // On a falling slope the high mask is a glitch mask (negative) and the delay stays.
            a.TriggerSlopeInvert = true;
            a.TriggerHoldoff = 0;
            // Inverting the slope and dropping the holdoff to 0 changes three results together.
            // The stable count turns to -2, the delay goes back to the bare 2 samples, and the
            // sync scope falls back to Local.
            trig.SetupInternalTrigger(a, 0, abort);
            Assert.Equal(new[] { -2, 2 }, new[] { chan.TriggerLevelStable, chan.TriggerDelay });
            Assert.Equal(TriggerSlopes.Fall, chan.TriggerSlope);
            Assert.Equal(SyncScopes.Local, rx.SyncScope);

            // IF channel A level belongs to channel 0 only: channel 1 gets no source and then arms
            // only when forced; the level is divided by receiver A's gain and held to 0..1 V.
            SacqTriggerConfig level = new SacqTriggerConfig();
            level.TriggerType = TriggerSource.IFChan1ALevel;
            level.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
            level.TriggerLevel = 0.3;
            level.ReceiverALevelCompensation = 0.5;
            level.TimeQualifyCriterion = TriggerTimeQualificationCriteria.OutSync;
            trig.SetupInternalTrigger(level, 0, abort);
            // The same IF level config is applied to channel 0 and to channel 1. This shows that
            // only channel 0 takes the source, the level and the out-of-sync qualification.
            trig.SetupInternalTrigger(level, 1, abort);
            Assert.Equal(ReceiverChannel.TriggerSources.SoftwareTrigger, chan.TriggerSource);
            // 0.3 divided by the 0.5 gain compensation gives 0.6. The check is made to 12 places
            // because the value comes from a floating-point division.
            Assert.Equal(0.6, chan.TriggerLevel, 12);
            Assert.True(chan.TriggerArmRequired);
            Assert.Equal(ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationOutOfTime, chan.TimeQualifiedTriggerMode);
            ReceiverChannel chan1 = rx.Channels[1];
            Assert.Equal(ReceiverChannel.TriggerSources.None, chan1.TriggerSource);
            Assert.False(chan1.TriggerArmRequired);
            Assert.Equal(ReceiverChannel.TimeQualifiedTriggerModes.Off, chan1.TimeQualifiedTriggerMode);

            // An external analog trigger always counts every trigger.
            SacqTriggerConfig analog = new SacqTriggerConfig();
            analog.TriggerType = TriggerSource.ExtAnalog;
            // The trigger mode is written back into the caller's config as well as into the
            // channel, so both are asserted.
            trig.SetupInternalTrigger(analog, 0, abort);
            Assert.Equal(TriggerModeEnum.All, analog.TriggerMode);
            Assert.Equal(ReceiverChannel.TriggerModes.All, chan.TriggerMode);
        }

        [Fact]
        public void StartModelArmsTheRearExternalTriggerThroughTheT2TriggerAndTimesOutOrIsForcedAfterTheAutoTime()
        {
            // The full model builds its own hardware set, so the try/finally makes sure it is shut
            // down even when an assert fails.
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                Assert.IsType<T2Trigger>(hwMgr.GetHardware("ToronadoTrigger"));
                Receiver rx = ((ReceiverApiWrapper)hwMgr.GetHardware("T2ReceiverApiWrapper")).ReceiverApi;
                ReceiverChannel chan = rx.Channels[0];
                // The channel's input selection is set before setup so the external trigger is
                // configured on a combined data path.
                chan.InputDataSelect = ReceiverChannel.DataSelection.Combined;
                FeldsparT2Trigger trig = (FeldsparT2Trigger)hwMgr.GetHardware("FeldsparT2Trigger");
                AbortHandler abort = new AbortHandler();
                SacqTriggerConfig cfg = new SacqTriggerConfig();
                cfg.TriggerType = TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3;
                cfg.UseSettled = true;
                cfg.TriggerLatencyAdjust = 1e-7;
                cfg.RxExtTrigSelect = ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_2;

                Assert.True(trig.SetupTrigger(cfg, 0, abort));
                // A rear external source is routed through the Toronado with no sync, which is why
                // the channel itself is not left needing an arm.
                Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync, cfg.TriggerControlRoute);
                Assert.Equal(ReceiverChannel.TriggerSources.External, chan.TriggerSource);
                Assert.Equal(ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_2, rx.ExternalTriggerSelect);
                Assert.Equal(10.0, ((IFCalibration)rx.Calibration).DelayAdjust, 9); // 100 ns at 100 MHz
                Assert.False(chan.TriggerArmRequired);                            // the Toronado arms the path

                // Arming succeeds even though nothing will drive the external input. The outcome
                // shows only in the two verify calls that follow.
                Assert.True(trig.ArmTrigger(cfg, 0, abort));
                // No signal reaches the external input: without an auto time the wait times out.
                Assert.Equal(SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT, trig.VerifyTrigger(cfg, 0, abort));
                // With one the channel is forced to free run and the trigger counts as auto-triggered.
                cfg.AutoTrigger = 0.05;
                // The same armed trigger is verified again after AutoTrigger is set to 0.05 s.
                // This time the wait ends in a forced free run instead of a timeout.
                Assert.Equal(SacqReturnCODE.sacqReturnAUTOTRIGGERED, trig.VerifyTrigger(cfg, 0, abort));
                Assert.Equal(ReceiverChannel.TriggerSources.free_run, chan.TriggerSource);
                // The channel was switched to free run by the auto trigger, and shutdown is called
                // before the model hardware goes down.
                trig.ShutdownTrigger(cfg);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void MaskTriggerDrawsTheMaskOnTheDisplayBinsAndCountsTheFFTsItNeeds()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            Receiver rx = Receiver(hwMgr);
            ReceiverChannel chan = rx.Channels[0];
            // 102.4e6 / 1024 bins gives 100 kHz per bin, so the 1 GHz centre falls on bin 512.
            chan.SampleRate = 102.4e6;
            chan.DisplayedFrequencyBins = 1024;                               // 100 kHz per bin
            rx.RTSA.FMTCenterFrequency = 1e9;
            rx.RTSA.FMTDisplayedBinsStop = 1023;
            FeldsparReceiverTrigger trig = (FeldsparReceiverTrigger)hwMgr.GetHardware("FeldsparReceiverTrigger");
            FrequencyMaskTriggerSetup mask = new FrequencyMaskTriggerSetup();
            // Each point is 10.05 MHz, or 100.5 bins, from the centre. The mask therefore spans
            // bins 412 to 612, and bins 411 and 613 lie just outside it.
            mask.UpperFrequencyPoints = new[] { 989.95e6, 1010.05e6 };
            // The amplitude runs linearly from -60 to -40 dBm across the span, so it is -50 dBm at
            // the centre bin.
            mask.UpperAmplitudePoints = new[] { -60.0, -40.0 };
            mask.TriggerCriteria = TriggerCriteriaEnum.IsOutside;
            mask.TriggerMask = TriggerMaskEnum.Both;                          // no lower points: upper only
            SacqTriggerConfig cfg = new SacqTriggerConfig();
            cfg.TriggerType = TriggerSource.FrequencyMaskTrigger;
            cfg.FrequencyMaskTriggerSpecification = mask;
            cfg.TimeQualifyCriterion = TriggerTimeQualificationCriteria.InSync;
            cfg.CurrentCardCageTrigger = SharedCardCageTrigger.Destination;

            trig.SetupInternalTrigger(cfg, 0, new AbortHandler());
            Assert.Equal(ReceiverChannel.TriggerConditionsForFMT.OGamAny, chan.TriggerFMTCondition);
            // 0 dBm at the top of 225 bins, 10 dB/div: -50 dBm at the centre is bin 112.
            Assert.Equal(112, chan.TrigFMTUpperMaskValues[512]);
            Assert.Equal(int.MinValue, chan.TrigFMTUpperMaskValues[411]);     // outside the mask points
            Assert.Equal(int.MinValue, chan.TrigFMTUpperMaskValues[613]);
            Assert.Equal(int.MinValue, chan.TrigFMTLowerMaskValues[512]);
            Assert.True(chan.TrigFMTMaskChange);
            Assert.Equal(2, chan.TrigFMTMinFFTCount);                         // 15 us = 1536 samples of 1024-point FFTs
            Assert.Equal((int)SharedCardCageTrigger.Destination, chan.TrigFMTCardRoute);
            Assert.Equal(ReceiverChannel.TimeQualifiedTriggerModes.TriggerQualificationInTime, chan.TimeQualifiedTriggerMode);

            // Setting up an identical mask again clears the change flag, so the receiver is only
            // told to reload when the mask values differ.
            trig.SetupInternalTrigger(cfg, 0, new AbortHandler());
            Assert.False(chan.TrigFMTMaskChange);                             // same mask again
            cfg.AmplitudeScale = 5.0;                                         // 5 dB/div: -50 dBm is off the bottom
            trig.SetupInternalTrigger(cfg, 0, new AbortHandler());
            Assert.True(chan.TrigFMTMaskChange);
            Assert.Equal(0, chan.TrigFMTUpperMaskValues[512]);
        }

        [Fact]
        public void T2TriggerPicksTheRoutePerSourceAndPredictsTheCalibratedDelay()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            // The T2 tests use the T2 receiver API, because the route and external trigger select
            // are set on that receiver.
            Receiver rx = Receiver(hwMgr, "T2ReceiverApiWrapper");
            FeldsparT2Trigger trig = (FeldsparT2Trigger)hwMgr.GetHardware("FeldsparT2Trigger");
            AbortHandler abort = new AbortHandler();

            // The card IF level comes in dB and goes to the receiver as a linear level re 10 dB;
            // the source seen by the caller stays the same.
            SacqTriggerConfig cardIf = new SacqTriggerConfig();
            cardIf.TriggerType = TriggerSource.CARD_IF;
            cardIf.TriggerLevel = 30;
            // For a CARD_IF source, setup rewrites the config's level in place (30 becomes 10) but
            // keeps its trigger type.
            Assert.True(trig.SetupTrigger(cardIf, 0, abort));
            Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver, cardIf.TriggerControlRoute);
            Assert.Equal(10.0, cardIf.TriggerLevel, 12);
            Assert.Equal(TriggerSource.CARD_IF, cardIf.TriggerType);

            // The forwarded trigger enters the receiver on internal line 1.
            SacqTriggerConfig clink = new SacqTriggerConfig();
            clink.TriggerType = TriggerSource.CLINK_FORWARD;
            trig.SetupTrigger(clink, 0, abort);
            Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig, clink.TriggerControlRoute);
            // Besides the route, the forwarded trigger sets the receiver's external select and
            // switches channel 0 to an external source.
            Assert.Equal(ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_1, rx.ExternalTriggerSelect);
            Assert.Equal(ReceiverChannel.TriggerSources.External, rx.Channels[0].TriggerSource);

            // Rows 1 and 2 of the cal file: the rear external input and the internal trigger.
            SacqTriggerConfig ext = new SacqTriggerConfig();
            ext.TriggerType = TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3;
            Assert.Equal(3.2e-7, trig.PredictedTriggerDelay(ext));
            ext.TriggerType = TriggerSource.TRIG_SOURCE_INTERNAL;
            Assert.Equal(1.1e-7, trig.PredictedTriggerDelay(ext));
            ext.TriggerType = TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2;
            // The second rear external input has no calibrated delay here, so the prediction is 0.
            Assert.Equal(0.0, trig.PredictedTriggerDelay(ext));
        }
    }
}
