/*
 * Checks the trigger-out side of the rig. TriggerOutManager setups are checked by reading back the
 * latches they write. SharedTriggerManager is driven directly to check that card-cage lines and
 * external trigger-out gates go to the first caller. The digital bus out and the Toronado router
 * are toggled and read back. Each hardware test builds its own HardwareManager with Rig.Start, but
 * SharedTriggerManager.Instance is one shared object, so the tests here that request lines or
 * gates release them in finally blocks to leave the pool free for later tests.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Trigger-out connectors, shared card-cage lines and gates, digital bus out.</summary>
    public class TriggerOutTests
    {
        [Fact]
        public void TriggerOutManagerDrivesTheToronadoConnectorAndLinesGoToTheirOwner()
        {
            // The "triggerout" rig supplies the manager, bus and router looked up below by name,
            // and each lookup is cast to its concrete type before use.
            HardwareManager hwMgr = Rig.Start("triggerout");
            TriggerOutManager mgr = (TriggerOutManager)hwMgr.GetHardware("TriggerOutManager");
            TriggerOutConfig video = new TriggerOutConfig();
            video.TriggerOutDataSetting = TriggerOutConfig.TriggerOutDataType.SweptBuckets;
            video.TriggerOutSetting = TriggerOutType.VideoTrigOut;
            video.TriggerOutPolaritySetting = TriggerOutPolarity.Inverted;

            // Setup writes three connector-1 latches, read back as one array so a mismatch shows
            // all three at once, and the manager also keeps the passed object as its current
            // connector-1 config.
            mgr.SetupTrigger1Out(video);
            Assert.Equal(new ulong[] { 13, 1, 1 }, new[] {                  // MagnitudeTrig, enabled, inverted
                Latch(hwMgr, "TriggerOneOutMux"), Latch(hwMgr, "TriggerOneOutEnable"), Latch(hwMgr, "TriggerOneOutPolarity") });
            Assert.Equal(video, mgr.CurrentTrigger1OutConfig);

            SharedTriggerManager lines = SharedTriggerManager.Instance;
            try
            {
                // With the pool free, the first requester gets TRIG_1, and looking up the same
                // user name afterwards maps back to that line.
                Assert.Equal(SharedCardCageTrigger.TRIG_1, lines.RequestSharedCardCageTriggerLine("ListSeqTrigger"));
                Assert.Equal(SharedCardCageTrigger.TRIG_1, lines.GetSCCTByUserName("ListSeqTrigger"));
            }
            finally
            {
                // Released in finally so a failed assertion cannot leave TRIG_1 held in the shared
                // singleton for the other tests.
                lines.ReleaseSharedCardCageTriggerLine("ListSeqTrigger", SharedCardCageTrigger.TRIG_1);
            }

            DigitalBusOut bus = (DigitalBusOut)hwMgr.GetHardware("DigitalBusOut");
            bus.Enabled = true;
            Assert.True(bus.Enabled);
            Assert.Equal(1ul, Latch(hwMgr, "DigitalBusOutSelect"));         // receiver stream 0
            // Disabling writes the select latch back to 0, so the latch follows the property in
            // both directions.
            bus.Enabled = false;
            Assert.Equal(0ul, Latch(hwMgr, "DigitalBusOutSelect"));
        }

        [Fact]
        public void TriggerOutRoutingFallsBackSwitchesOffAndRecordsWhatNoRouterTook()
        {
            HardwareManager hwMgr = Rig.Start("triggerout");
            TriggerOutManager mgr = (TriggerOutManager)hwMgr.GetHardware("TriggerOutManager");

            // IQ pairs without a T2 router go to the Toronado router.
            TriggerOutConfig cpu = new TriggerOutConfig();
            cpu.TriggerOutSetting = TriggerOutType.CpuOut;
            mgr.SetupTrigger2Out(cpu);
            // CpuOut on connector 2 reads back as mux code 18 with the output enabled.
            Assert.Equal(new ulong[] { 18, 1 }, new[] { Latch(hwMgr, "TriggerTwoOutMux"), Latch(hwMgr, "TriggerTwoOutEnable") });

            // Disabled switches the output off and parks the mux on the sweep trigger input.
            mgr.SetupTrigger2Out(new TriggerOutConfig());
            // A default-constructed config counts as disabled here, and the mux is parked at 1
            // rather than left at 18.
            Assert.Equal(new ulong[] { 1, 0 }, new[] { Latch(hwMgr, "TriggerTwoOutMux"), Latch(hwMgr, "TriggerTwoOutEnable") });

            // No B2 router: nothing is written, but the config is still the current one.
            TriggerOutConfig bbiq = new TriggerOutConfig();
            bbiq.TriggerOutDataSetting = TriggerOutConfig.TriggerOutDataType.BBIQ;
            bbiq.TriggerOutSetting = TriggerOutType.CpuOut;
            mgr.SetupTrigger2Out(bbiq);
            // Enable still reads 0 from the disable step just above, and that is what shows the
            // BBIQ setup wrote nothing, so the order of these setups matters.
            Assert.Equal(0ul, Latch(hwMgr, "TriggerTwoOutEnable"));
            Assert.Equal(bbiq, mgr.CurrentTrigger2OutConfig);

            ToronadoTriggerOutRouter router = (ToronadoTriggerOutRouter)hwMgr.GetHardware("ToronadoTriggerOutRouter");
            // MeasuringStarted sets both CPU-out latches to 1 and MeasuringStopped clears both to
            // 0, so the two outputs are high only between the two calls.
            router.MeasuringStarted();
            Assert.Equal(new ulong[] { 1, 1 }, new[] { Latch(hwMgr, "TriggerOneCpuOut"), Latch(hwMgr, "TriggerTwoCpuOut") });
            router.MeasuringStopped();
            Assert.Equal(new ulong[] { 0, 0 }, new[] { Latch(hwMgr, "TriggerOneCpuOut"), Latch(hwMgr, "TriggerTwoCpuOut") });
        }

        [Fact]
        public void SharedLinesAndGatesGoFirstComeAndOnlyTheirOwnerFreesThem()
        {
            SharedTriggerManager mgr = SharedTriggerManager.Instance;
            try
            {
                // A takes TRIG_1, B takes TRIG_2, and C then gets UNKNOWN because both lines are
                // held. B asking again gets back the line it already holds rather than a refusal.
                Assert.Equal(SharedCardCageTrigger.TRIG_1, mgr.RequestSharedCardCageTriggerLine("A"));
                Assert.Equal(SharedCardCageTrigger.TRIG_2, mgr.RequestSharedCardCageTriggerLine("B"));
                Assert.Equal(SharedCardCageTrigger.UNKNOWN, mgr.RequestSharedCardCageTriggerLine("C"));
                Assert.Equal(SharedCardCageTrigger.TRIG_2, mgr.RequestSharedCardCageTriggerLine("B"));
                // B does not own TRIG_1, so this release changes nothing and C still gets UNKNOWN.
                mgr.ReleaseSharedCardCageTriggerLine("B", SharedCardCageTrigger.TRIG_1);
                Assert.Equal(SharedCardCageTrigger.UNKNOWN, mgr.RequestSharedCardCageTriggerLine("C"));
                mgr.ReleaseSharedCardCageTriggerLine("A", SharedCardCageTrigger.TRIG_1);
                // Asking again after another line was freed keeps the line already held.
                Assert.Equal(SharedCardCageTrigger.TRIG_2, mgr.RequestSharedCardCageTriggerLine("B"));
                // A's release freed TRIG_1, so C now gets it.
                Assert.Equal(SharedCardCageTrigger.TRIG_1, mgr.RequestSharedCardCageTriggerLine("C"));

                // Gates follow the same rule: GATE_ARM goes to the first caller, GATE_TRIG to the
                // second, and UNKNOWN is returned once both are held.
                Assert.Equal(ExtTrigOutGate.GATE_ARM, mgr.RequestExtTrigOutGate("A"));
                Assert.Equal(ExtTrigOutGate.GATE_TRIG, mgr.RequestExtTrigOutGate("B"));
                Assert.Equal(ExtTrigOutGate.UNKNOWN, mgr.RequestExtTrigOutGate("C"));
                // A holds GATE_ARM, not GATE_TRIG, so this release is ignored.
                mgr.ReleaseExtTrigOutGate("A", ExtTrigOutGate.GATE_TRIG);
                Assert.Equal(ExtTrigOutGate.UNKNOWN, mgr.RequestExtTrigOutGate("C"));
                mgr.ReleaseExtTrigOutGate("A", ExtTrigOutGate.GATE_ARM);
                // Freeing GATE_ARM does not move B off GATE_TRIG.
                Assert.Equal(ExtTrigOutGate.GATE_TRIG, mgr.RequestExtTrigOutGate("B"));
            }
            finally
            {
                // Which owner holds which line depends on how far the try block ran, so every
                // pairing that might hold something is released. Releases by a non-owner were
                // shown above to change nothing.
                mgr.ReleaseSharedCardCageTriggerLine("B", SharedCardCageTrigger.TRIG_1);
                mgr.ReleaseSharedCardCageTriggerLine("B", SharedCardCageTrigger.TRIG_2);
                mgr.ReleaseSharedCardCageTriggerLine("C", SharedCardCageTrigger.TRIG_1);
                mgr.ReleaseExtTrigOutGate("A", ExtTrigOutGate.GATE_ARM);
                mgr.ReleaseExtTrigOutGate("B", ExtTrigOutGate.GATE_ARM);
                mgr.ReleaseExtTrigOutGate("B", ExtTrigOutGate.GATE_TRIG);
            }
        }

        [Fact]
        public void T2RouterDrivesMeasurementEventsThroughTheReceiverTriggerOutputs()
        {
            // The "rxtriggerout" rig adds the receiver API wrapper, and this test shuts its
            // hardware down in finally.
            HardwareManager hwMgr = Rig.Start("rxtriggerout");
            try
            {
                TriggerOutManager mgr = (TriggerOutManager)hwMgr.GetHardware("TriggerOutManager");
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper");
                // TriggerOutput[0] is the receiver register that connector 1 is routed through.
                // Its Mask, Level and Stretch are read straight from the register rather than
                // through latches.
                ReceiverTriggerRegister out1 = wrapper.ReceiverApi.TriggerOutput[0];
                TriggerOutConfig meas = new TriggerOutConfig();
                meas.TriggerOutDataSetting = TriggerOutConfig.TriggerOutDataType.IQPairs;
                meas.TriggerOutSetting = TriggerOutType.MeasStart;

                // IQ pairs go to the T2 router: the receiver's output 0 follows Run0 as a level, its
                // BNC selector picks that output and the connector mux takes the receiver BNC.
                mgr.SetupTrigger1Out(meas);
                Assert.Equal(new[] { 1, 1 }, new[] { out1.Mask, out1.MaskField.Run0 });
                Assert.True(out1.Level);
                // Receiver BNC selector 1, connector mux 6 and enable are read back together to
                // check the whole path.
                Assert.Equal(new ulong[] { 1, 6, 1 }, new[] {
                    Latch(hwMgr, "RxBnc1Sel"), Latch(hwMgr, "TriggerOneOutMux"), Latch(hwMgr, "TriggerOneOutEnable") });

                // The sync event is a stretched pulse, not a level.
                meas.TriggerOutSetting = TriggerOutType.MeasSync;
                mgr.SetupTrigger1Out(meas);
                // MeasSync replaces the start setup on the same register: a new mask value, a
                // stretch and Level cleared.
                Assert.Equal(new[] { 0x40, 0x1E }, new[] { out1.Mask, out1.Stretch });
                Assert.False(out1.Level);

                // Another type quiets the receiver output (pulse mode, long stretch) and falls back to
                // the shared-line routing: sweep start comes straight from the CPU output.
                meas.TriggerOutSetting = TriggerOutType.SweepStart;
                mgr.SetupTrigger1Out(meas);
                Assert.Equal(new[] { 1, 0x1000 }, new[] { out1.MaskField.Pulse, out1.Stretch });
                // Once routing leaves the receiver, connector 1 reads back mux 18 with the output
                // enabled, the same code CpuOut gave connector 2 in the routing test.
                Assert.Equal(new ulong[] { 18, 1 }, new[] { Latch(hwMgr, "TriggerOneOutMux"), Latch(hwMgr, "TriggerOneOutEnable") });
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// Every latch read in these tests is instance "_0". The raw value comes back as ulong so
        /// several latches can be compared in one array.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name + "_0").Value;
        }
    }
}
