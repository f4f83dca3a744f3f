/*
 * Checks how each trigger class turns an SacqTriggerConfig or SacqGateConfig into latch writes.
 * T2DifTrigger and DifTriggerLite are tested for their DIF sweep, arm, gate and card-cage muxes.
 * ToronadoTrigger is taken through setup, arm, verify and shutdown and through TV line selection,
 * ToronadoGate through frame sync and card-cage line use, and SystemDelayCompensator through its
 * summed delays. Each test starts a rig, fetches hardware by name, applies configs one after
 * another and reads raw latch values back. Several later assertions rely on latch state left by
 * earlier steps, so steps within a test cannot be reordered freely.
 */
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The DIF trigger muxes, levels and modes an acquisition trigger sets up.</summary>
    public class TriggerTests
    {
        [Fact]
        public void T2DifTriggerRoutesExternalAndRFBurstTriggersToTheSweepTrigger()
        {
            // The "triggers" rig supplies every trigger class used in this file except the gate,
            // which needs the full model rig.
            HardwareManager hwMgr = Rig.Start("triggers");
            T2DifTrigger dif = (T2DifTrigger)hwMgr.GetHardware("DifTrigger");
            SacqTriggerConfig ext = new SacqTriggerConfig();
            ext.TriggerType = TriggerSource.EXTERNAL;
            ext.TriggerLevel = 2.5;
            ext.UseSettled = true;
            ext.CurrentSyncRoute = SyncConfig.OneSync;
            ext.IntSweepSource = SacqTriggerConfig.IntSweepSourceSelect.ExtSync;

            // SetupTrigger returns true when the config was applied.
            Assert.True(dif.SetupTrigger(ext));
            Assert.Equal(2ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // ExtTrig2
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepTrigInv"));
            // Worked: (2.5 + 5) / 10 of a 4095 full scale is 3071.25, which reads back as 3071.
            Assert.Equal(3071ul, Latch(hwMgr, "DifExtTrig2Level"));     // 2.5 V on the -5..5 V DAC
            Assert.Equal(1ul, Latch(hwMgr, "DifExtSweepTrigMode"));     // Polarized
            Assert.Equal(3ul, Latch(hwMgr, "DifExtSweepArmMode"));      // settled qualifies the arm
            Assert.Equal(new ulong[] { 1, 1, 1, 2, 1 }, new[] {
                Latch(hwMgr, "DifSyncClockSource"), Latch(hwMgr, "DifSyncSource"), Latch(hwMgr, "DifSyncExtDriveEnable"),
                Latch(hwMgr, "DifIntSweepOutputMux"), Latch(hwMgr, "DifIntSweepSourceSelect") });

            SacqTriggerConfig burst = new SacqTriggerConfig();
            burst.TriggerType = TriggerSource.RF_BURST;
            burst.TriggerLevel = -30.0;
            Assert.True(dif.SetupTrigger(burst));
            Assert.Equal(6ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // AnalogIfTrig
            Assert.Equal(1ul, Latch(hwMgr, "DifExtSweepTrigInv"));      // burst runs at the opposite polarity
            // Worked: (-30 + 50) / 40 of 4095 is 2047.5, which reads back as 2048.
            Assert.Equal(2048ul, Latch(hwMgr, "DifRFBurstTrigLevel"));  // -30 dB on the -50..-10 dB DAC
            // Without UseSettled the arm mode goes back to 0, so the burst setup rewrites the 3
            // left by the external setup rather than keeping it.
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepArmMode"));
        }

        [Fact]
        public void T2DifTriggerRouteSettlingCardCageLinesAndGateModesFollowTheirRules()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            T2DifTrigger dif = (T2DifTrigger)hwMgr.GetHardware("DifTrigger");

            // On a Tx route settling switches the trigger mode and the arm stays off.
            SacqTriggerConfig tx = new SacqTriggerConfig();
            tx.TriggerType = TriggerSource.CW;
            tx.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
            tx.UseSettled = true;
            // The Tx route is chosen through TriggerControlRoute, while CW itself is read back as
            // the line trigger mux code.
            dif.SetupTrigger(tx);
            Assert.Equal(5ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // LineTrig
            Assert.Equal(2ul, Latch(hwMgr, "DifExtSweepTrigMode"));     // SettledTrigger
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepArmMode"));

            // A period trigger synced to the card cage takes the line it was given.
            SacqTriggerConfig period = new SacqTriggerConfig();
            period.TriggerType = TriggerSource.PERIOD;
            period.FrameSyncMode = PeriodTrigSyncSource.CardCageTrig;
            period.CurrentCardCageTrigger = SharedCardCageTrigger.TRIG_2;
            dif.SetupTrigger(period);
            // CurrentCardCageTrigger TRIG_2 maps to mux code 4, so the line handed to the config
            // decides the mux.
            Assert.Equal(4ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // CardTrig2

            // Video on the card-cage route drives card-cage trigger 1, not the sweep trigger.
            SacqTriggerConfig video = new SacqTriggerConfig();
            video.TriggerType = TriggerSource.VIDEO;
            video.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1;
            dif.SetupTrigger(video);
            // On this route the sweep mux is written to 0, replacing the 4 left by the period
            // setup.
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepTrigMux"));
            Assert.Equal(1ul, Latch(hwMgr, "DifCardCageTrig1Mux"));     // ExtTrig1
            Assert.Equal(1ul, Latch(hwMgr, "DifCardCageTrig1Enable"));

            // The gate modes follow the mux code: 0 off, 8 qualified-settled, anything else polarized.
            dif.SetupGateArmSignal(8, 0, 0, 0);
            Assert.Equal(3ul, Latch(hwMgr, "DifExtGateArmMode"));
            dif.SetupGateTrigSignal(3, 0, 0, 0);
            Assert.Equal(1ul, Latch(hwMgr, "DifExtGateTrigMode"));
            dif.SetupGateTrigSignal(0, 0, 0, 0);
            Assert.Equal(0ul, Latch(hwMgr, "DifExtGateTrigMode"));

            // A DIF output signal writes only its own output; the source-sweep route writes nothing.
            SacqTriggerConfig burst = new SacqTriggerConfig();
            burst.TriggerType = TriggerSource.RF_BURST;
            dif.SetupDifOutputSignal(burst, DifTrigger.DifOutputSignal.GateTrig);
            // The GateTrig output gets burst mux 6 with mode 1 and inversion, as the sweep trigger
            // did, while the sweep mux still holds the 0 from the video step.
            Assert.Equal(new ulong[] { 6, 1, 1, 0 }, new[] {
                Latch(hwMgr, "DifExtGateTrigMux"), Latch(hwMgr, "DifExtGateTrigMode"),
                Latch(hwMgr, "DifExtGateTrigInv"), Latch(hwMgr, "DifExtSweepTrigMux") });
            burst.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToSourceFreqSweepTriggerOut;
            dif.SetupDifOutputSignal(burst, DifTrigger.DifOutputSignal.SweepArm);
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepArmMux"));
        }

        [Fact]
        public void DifTriggerLiteTakesBurstAndCardCageTriggersAndLeavesTheRestToTheBase()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            DifTriggerLite lite = (DifTriggerLite)hwMgr.GetHardware("DifTriggerLite");

            SacqTriggerConfig burst = new SacqTriggerConfig();
            burst.TriggerType = TriggerSource.RfBurst;
            burst.UseSettled = true;
            burst.TriggerLevel = -10.0;
            // The lite takes RfBurst itself: a level of -10 is the top of the range, so it reads
            // back as the full code 4095, and UseSettled sets the arm mux to 8.
            Assert.True(lite.SetupTrigger(burst));
            Assert.Equal(new ulong[] { 3, 1, 8, 4095 }, new[] {            // CardTrig1 outside the CXI family
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"),
                Latch(hwMgr, "LiteExtSweepArmMux"), Latch(hwMgr, "LiteRFBurstTrigLevel") });

            SacqTriggerConfig card = new SacqTriggerConfig();
            card.TriggerType = TriggerSource.CardCageTrigger1;
            card.TriggerSlopeInvert = true;
            // On the lite, CardCageTrigger1 reads back as mux 6, TriggerSlopeInvert sets the
            // invert latch, and without UseSettled the arm mux returns to 0.
            lite.SetupTrigger(card);
            Assert.Equal(new ulong[] { 6, 1, 0 }, new[] {
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"), Latch(hwMgr, "LiteExtSweepArmMux") });

            SacqTriggerConfig ext = new SacqTriggerConfig();
            ext.TriggerType = TriggerSource.ExtTrig1;
            ext.TriggerLevel = -7.0;                                        // clipped to -5 V
            lite.SetupTrigger(ext);
            // -7 V is below the range, so it is held at -5 V, the bottom of the DAC, and the level
            // code is 0. Invert is 0 because slope invert is not set.
            Assert.Equal(new ulong[] { 1, 0, 0 }, new[] {
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"), Latch(hwMgr, "LiteExtTrig1Level") });
        }

        [Fact]
        public void ToronadoTriggerSetsUpArmsVerifiesAndShutsDownASweepTrigger()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            ToronadoTrigger trig = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            SacqTriggerConfig burst = new SacqTriggerConfig();
            burst.TriggerType = TriggerSource.RF_BURST_TRIGGER;
            burst.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
            burst.UseSettled = true;
            burst.TriggerHoldoff = 0.001;
            burst.BucketLength = 4;

            // The second argument is passed as null in every call in this test.
            Assert.True(trig.SetupTrigger(burst, null));
            Assert.Equal(new ulong[] { 1, 3, 0, 3, 1, 30000 }, new[] {        // aux comparator, log mag, no invert,
                Latch(hwMgr, "TrigSweepTrigMux"), Latch(hwMgr, "TrigPreVbwTrigMode"),   // settled arm, 1 ms at 30 MHz
                Latch(hwMgr, "TrigSweepTrigInvert"), Latch(hwMgr, "TrigSweepArmMux"),
                Latch(hwMgr, "TrigTriggerEnableQualified"), Latch(hwMgr, "TrigTriggerHoldoff") });

            // Arming packs several fields into one control latch: bit 9, bit 25 and the two-bit
            // field at bits 4–5 are checked. The bucket length is written one less, so 4 becomes
            // 3.
            Assert.True(trig.ArmTrigger(burst, null));
            ulong control = Latch(hwMgr, "TrigSweepControl");
            Assert.Equal(1ul, (control >> 9) & 1);                           // trigger enabled
            Assert.Equal(1ul, (control >> 25) & 1);                          // new sweep started
            Assert.Equal(1ul, (control >> 4) & 3);                           // edge trigger
            Assert.Equal(3ul, Latch(hwMgr, "TrigBucketLength"));             // length - 1
            Assert.Equal(1ul, Latch(hwMgr, "TrigTriggerEnableDelayEnable"));
            // StatusReporter is a process-wide singleton. Arming sets its waiting-for-trigger
            // flag, and ShutdownTrigger below clears it again.
            Assert.True(StatusReporter.Instance.GetWaitingForTrigger());

            Assert.Equal(SacqReturnCODE.sacqReturnOK, trig.VerifyTrigger(burst, null));

            Assert.True(trig.ShutdownTrigger(burst));
            control = Latch(hwMgr, "TrigSweepControl");
            // Shutdown clears bit 9 and sets bit 10 in the same control latch.
            Assert.Equal(new ulong[] { 0, 1 }, new[] { (control >> 9) & 1, (control >> 10) & 1 });
            Assert.False(StatusReporter.Instance.GetWaitingForTrigger());

            // A glitch mask moves the burst trigger to the magnitude comparator and counts the
            // mask in sample clocks; a line trigger drives the sweep from the ASG without holdoff.
            burst.GlitchMaskLow = 1.05e-6;                                    // 28.5 clocks, rounded up
            trig.SetupTrigger(burst, null);
            // With the glitch mask set, the burst mux moves from 1 to 0 and the glitch counter is
            // written as 29 with its enable on.
            Assert.Equal(new ulong[] { 0, 29, 1 }, new[] { Latch(hwMgr, "TrigSweepTrigMux"),
                Latch(hwMgr, "TrigTriggerGlitchLoCounter"), Latch(hwMgr, "TrigTriggerGlitchLoCounterEnable") });
            SacqTriggerConfig line = new SacqTriggerConfig();
            line.TriggerType = TriggerSource.LineTrigger0;
            line.TriggerHoldoff = 0.001;
            trig.SetupTrigger(line, null);
            // A line trigger writes holdoff 0 and turns qualification off even though 0.001 s was
            // requested.
            Assert.Equal(new ulong[] { 4, 0, 0 }, new[] { Latch(hwMgr, "TrigSweepTrigMux"),
                Latch(hwMgr, "TrigTriggerHoldoff"), Latch(hwMgr, "TrigTriggerEnableQualified") });
        }

        [Fact]
        public void ToronadoTriggerTvLineFollowsTheStandardAndFieldAndIsWrittenOnlyOnChange()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            ToronadoTrigger trig = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            SacqTriggerConfig tv = new SacqTriggerConfig();
            tv.TriggerType = TriggerSource.LineTriggerPhase;
            tv.TvTrigStandard = TVTriggerStandard.NTSC;
            tv.TvTrigField = TVTriggerField.EVEN;
            tv.TvTrigLine = 10;
            trig.SetupTrigger(tv, null);
            Assert.Equal(new ulong[] { 7, 0, 273 }, new[] {                  // even field: line + 263 of 525
                Latch(hwMgr, "TrigSweepTrigMux"), Latch(hwMgr, "TrigTvStandard"), Latch(hwMgr, "TrigTvLine") });

            tv.TvTrigField = TVTriggerField.ODD;
            tv.TvTrigLine = 600;                                              // NTSC has 525 lines
            // The odd field adds nothing, and 600 is above the 525 NTSC lines, so the line is held
            // at 525.
            trig.SetupTrigger(tv, null);
            Assert.Equal(525ul, Latch(hwMgr, "TrigTvLine"));

            tv.TvTrigStandard = TVTriggerStandard.PAL;                        // 625 lines
            trig.SetupTrigger(tv, null);
            // PAL reads back as standard code 5, and 600 fits within its 625 lines, so it is kept
            // as given.
            Assert.Equal(new ulong[] { 5, 600 }, new[] { Latch(hwMgr, "TrigTvStandard"), Latch(hwMgr, "TrigTvLine") });

            // The latch is zeroed outside the class, and repeating the same config leaves it at 0.
            // The class compares against a value it keeps itself, not against the latch, and skips
            // the write when nothing changed.
            hwMgr.GetLatch("TrigTvLine_0").Set(0u);                           // same line and field: not rewritten
            trig.SetupTrigger(tv, null);
            Assert.Equal(0ul, Latch(hwMgr, "TrigTvLine"));
        }

        [Fact]
        public void GateFrameSyncedToTheWidebandBurstEnablesFrameSyncAndAnotherSourceFreesItsCardCageLine()
        {
            // The gate test uses the full model rig and shuts it down in finally.
            HardwareManager hwMgr = Rig.StartModel();
            ToronadoGate gate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
            SharedTriggerManager lines = SharedTriggerManager.Instance;
            try
            {
                // A frame gate synced to the wideband RF burst takes a card-cage line and turns frame sync on.
                SacqGateConfig frame = new SacqGateConfig();
                frame.GateMethod = GateMethod.gateMethodEdge;
                frame.GateSource = GateSource.GateSourceFrame;
                frame.FrameSyncMode = PeriodTrigSyncSource.FRAME_SYNC_WBRFBURST;
                frame.FramePeriod = 1e-3;
                frame.GateDuration = 1e-4;
                Assert.True(gate.SetupGate(frame));
                Assert.True(gate.EnableGate(frame, new AbortHandler()));
                Assert.Equal(1ul, Latch(hwMgr, "GateFrameSyncEnable"));
                // Only "not UNKNOWN" is checked, because which line the gate gets depends on what
                // the shared pool has free.
                Assert.NotEqual(SharedCardCageTrigger.UNKNOWN, lines.GetSCCTByUserName(gate.Name));

                // Gating from the timer instead hands the card-cage line back.
                SacqGateConfig timer = new SacqGateConfig();
                timer.GateMethod = GateMethod.gateMethodEdge;
                timer.GateSource = GateSource.GateSourceTimer;
                timer.GateDuration = 1e-4;
                Assert.True(gate.SetupGate(timer));
                // Setting up a timer-sourced gate releases the line with no separate call.
                Assert.Equal(SharedCardCageTrigger.UNKNOWN, lines.GetSCCTByUserName(gate.Name));
            }
            finally
            {
                // Both lines are released under the gate's name because either could be held, and
                // a release by a non-owner changes nothing.
                lines.ReleaseSharedCardCageTriggerLine(gate.Name, SharedCardCageTrigger.TRIG_1);
                lines.ReleaseSharedCardCageTriggerLine(gate.Name, SharedCardCageTrigger.TRIG_2);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SystemDelayCompensatorSumsTheTriggerAndPathDelaysOfEachIFType()
        {
            HardwareManager hwMgr = Rig.Start("triggers");
            SystemDelayCompensator comp = (SystemDelayCompensator)hwMgr.GetHardware("SystemDelayCompensator");

            // System delay slot 0, the trigger's own RF burst delay and the analog IF path.
            Assert.Equal(1.5e-6 + 85e-9 + 2e-7, comp.GetSystemDelay(TriggerSource.RF_BURST_TRIGGER), 15);
            // IQ latency: IF10MHz takes slot 2 and skips the analog IF, Video slot 1; other IF
            // types slot 0 plus the analog IF; external and no trigger have no latency.
            Assert.Equal(3.5e-6 + 85e-9, comp.GetIQTriggerLatency(IFTypes.IF10MHz, TriggerSource.RF_BURST_TRIGGER), 15);
            // Video uses slot 1 with the level video trigger's 40 ns and no analog IF term.
            Assert.Equal(2.5e-6 + 40e-9, comp.GetIQTriggerLatency(IFTypes.Video, TriggerSource.LEVEL_VIDEO_TRIGGER), 15);
            // DIF25 falls under the other IF types: slot 0 plus 12 ns for the line trigger plus
            // the analog IF's 200 ns. The sums are compared to 15 decimal places because they are
            // floating-point sums.
            Assert.Equal(1.5e-6 + 12e-9 + 2e-7, comp.GetIQTriggerLatency(IFTypes.DIF25, TriggerSource.LineTrigger0), 15);
            // External and no trigger return exactly 0.0, so these two compare without a precision
            // argument.
            Assert.Equal(0.0, comp.GetIQTriggerLatency(IFTypes.DIF25, TriggerSource.TriggerSourceExternal));
            Assert.Equal(0.0, comp.GetIQTriggerLatency(IFTypes.DIF25, TriggerSource.TriggerSourceNone));
        }

        /// <summary>
        /// Every latch read in this file is instance "_0". The raw value comes back as ulong so
        /// several latches can be compared in one array.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name + "_0").Value;
        }
    }
}
