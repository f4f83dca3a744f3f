using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J38: the DIF trigger muxes, levels and modes an acquisition trigger sets up.</summary>
    public class P15TriggerTests
    {
        [Fact]
        public void T2DifTriggerRoutesExternalAndRFBurstTriggersToTheSweepTrigger()
        {
            HardwareManager hwMgr = Rig.Start("j38");
            T2DifTrigger dif = (T2DifTrigger)hwMgr.GetHardware("DifTrigger");
            SacqTriggerConfig ext = new SacqTriggerConfig();
            ext.TriggerType = TriggerSource.EXTERNAL;
            ext.TriggerLevel = 2.5;
            ext.UseSettled = true;
            ext.CurrentSyncRoute = SyncConfig.OneSync;
            ext.IntSweepSource = SacqTriggerConfig.IntSweepSourceSelect.ExtSync;

            Assert.True(dif.SetupTrigger(ext));
            Assert.Equal(2ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // ExtTrig2
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepTrigInv"));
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
            Assert.Equal(2048ul, Latch(hwMgr, "DifRFBurstTrigLevel"));  // -30 dB on the -50..-10 dB DAC
            Assert.Equal(0ul, Latch(hwMgr, "DifExtSweepArmMode"));
        }

        [Fact]
        public void T2DifTriggerRouteSettlingCardCageLinesAndGateModesFollowTheirRules()
        {
            HardwareManager hwMgr = Rig.Start("j38");
            T2DifTrigger dif = (T2DifTrigger)hwMgr.GetHardware("DifTrigger");

            // On a Tx route settling switches the trigger mode and the arm stays off.
            SacqTriggerConfig tx = new SacqTriggerConfig();
            tx.TriggerType = TriggerSource.CW;
            tx.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
            tx.UseSettled = true;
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
            Assert.Equal(4ul, Latch(hwMgr, "DifExtSweepTrigMux"));      // CardTrig2

            // Video on the card-cage route drives card-cage trigger 1, not the sweep trigger.
            SacqTriggerConfig video = new SacqTriggerConfig();
            video.TriggerType = TriggerSource.VIDEO;
            video.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1;
            dif.SetupTrigger(video);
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
            HardwareManager hwMgr = Rig.Start("j38");
            DifTriggerLite lite = (DifTriggerLite)hwMgr.GetHardware("DifTriggerLite");

            SacqTriggerConfig burst = new SacqTriggerConfig();
            burst.TriggerType = TriggerSource.RfBurst;
            burst.UseSettled = true;
            burst.TriggerLevel = -10.0;
            Assert.True(lite.SetupTrigger(burst));
            Assert.Equal(new ulong[] { 3, 1, 8, 4095 }, new[] {            // CardTrig1 outside the CXI family
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"),
                Latch(hwMgr, "LiteExtSweepArmMux"), Latch(hwMgr, "LiteRFBurstTrigLevel") });

            SacqTriggerConfig card = new SacqTriggerConfig();
            card.TriggerType = TriggerSource.CardCageTrigger1;
            card.TriggerSlopeInvert = true;
            lite.SetupTrigger(card);
            Assert.Equal(new ulong[] { 6, 1, 0 }, new[] {
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"), Latch(hwMgr, "LiteExtSweepArmMux") });

            SacqTriggerConfig ext = new SacqTriggerConfig();
            ext.TriggerType = TriggerSource.ExtTrig1;
            ext.TriggerLevel = -7.0;                                        // clipped to -5 V
            lite.SetupTrigger(ext);
            Assert.Equal(new ulong[] { 1, 0, 0 }, new[] {
                Latch(hwMgr, "LiteExtSweepTrigMux"), Latch(hwMgr, "LiteExtSweepTrigInv"), Latch(hwMgr, "LiteExtTrig1Level") });
        }

        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name + "_0").Value;
        }
    }
}
