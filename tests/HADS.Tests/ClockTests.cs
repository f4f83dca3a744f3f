/*
 * Tests the clock and frequency-reference hardware: clock outputs and DCM lock of the baseband
 * receiver, T2 and Aif255 clock distribution, and the Plus and Lite frequency references with
 * their interrupts, external-input leveling and EEPROM cal files. Each test starts a rig, gets
 * devices through GetHardware and checks latch values along with the lock states in
 * StatusReporter. StatusReporter, AlignDataFactory cal files and HadsErrorBuilder are shared
 * instances that outlive a test. For this reason, tests reset their status first and restore any
 * cal values they change in a finally block, next to ShutdownHardware.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Frequency reference and clock distribution.</summary>
    public class ClockTests
    {
        [Fact]
        public void StartModelBasebandReceiverPowersItsClockOutputsAndLocksTheDcmAgainAfterShutdown()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                // At Init the baseband receiver powered outputs 0-1 (LVPECL) and 4-7 (LVDS), left
                // 2-3 down, and locked the DCM on the 100 MHz reference it switched on.
                ulong[] power = new ulong[8];
                for (int i = 0; i < 8; i++)
                    power[i] = hwMgr.GetLatch("BBIQClockOutput" + i + "PowerControl_0").Value;
                // The expected power codes are 8 for the LVPECL outputs 0-1, 11 for the
                // powered-down 2-3 and 2 for the LVDS outputs 4-7.
                Assert.Equal(new ulong[] { 8, 8, 11, 11, 2, 2, 2, 2 }, power);
                Assert.Equal(1ul, hwMgr.GetLatch("Ref100MHzBBIQ_0").Value);

                SigAcq.B2Receiver rx = (SigAcq.B2Receiver)hwMgr.GetHardware("B2Receiver");
                // Shutting the receiver down turns its 100 MHz reference off and holds the DCM in
                // reset; InitHardware undoes both, so the DCM relocks after a restart.
                rx.ShutDownHardware();
                Assert.Equal(new ulong[] { 0, 1 }, new[] { hwMgr.GetLatch("Ref100MHzBBIQ_0").Value, hwMgr.GetLatch("BBIQClockDcmReset_0").Value });
                rx.InitHardware();
                Assert.Equal(new ulong[] { 1, 0 }, new[] { hwMgr.GetLatch("Ref100MHzBBIQ_0").Value, hwMgr.GetLatch("BBIQClockDcmReset_0").Value });
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2ClockDistributionLocksTheReferenceAndRoutesTenMHz()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            try
            {
                T2ClockDistribution clocks = (T2ClockDistribution)hwMgr.GetHardware("T2ClockDistribution");
                // Start-up: distribution on, card-cage outputs re-enabled, diagnostics turned on.
                Assert.Equal(0ul, hwMgr.GetLatch("ClocksRefPowerDown_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("TenMHzCardCageDistribution_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("FecDiagEnable_0").Value);

                // Initialize runs before Route10MHzToCardCage, and the routing leaves the
                // card-cage latch at 0.
                clocks.Initialize();
                clocks.Route10MHzToCardCage();

                Assert.True(clocks.Initialized);
                Assert.Equal(1ul, hwMgr.GetLatch("Ref100MHzSweptDIF_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("TenMHzShape_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SoftReset_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("Clocks10MHzCardCage_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void T2ClockDistributionWithoutReferenceLockStaysUninitializedAndLeavesTheShapeOff()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            try
            {
                T2ClockDistribution clocks = (T2ClockDistribution)hwMgr.GetHardware("T2ClockDistribution");
                // Clearing the lock latch before Initialize makes the reference lock check fail.
                hwMgr.GetLatch("Ref100Locked_0").Set(0);

                clocks.Initialize();

                Assert.False(clocks.Initialized);
                Assert.Equal(0ul, hwMgr.GetLatch("TenMHzShape_0").Value);
                // The soft reset is given whether or not the lock check passed.
                Assert.Equal(1ul, hwMgr.GetLatch("SoftReset_0").Value);
                // Without the lock the distribution also reports that it is not in sync.
                Assert.False(clocks.Sync);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        /// <summary>
        /// StatusReporter keeps lock states between tests, so they are reset to unlocked and no
        /// timebase. The Locked results checked afterwards can then only come from the rig started
        /// next.
        /// </summary>
        private static void ForgetReferenceStatus()
        {
            StatusReporter.Instance.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            StatusReporter.Instance.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            StatusReporter.Instance.SetTimebaseState(FrequencyReferenceType.FREQ_REF_NONE);
        }

        [Fact]
        public void FrequencyReferenceLocksToTheInternalTimebaseWithTheCalibratedDacCode()
        {
            ForgetReferenceStatus();
            HardwareManager hwMgr = Rig.Start("clocks");
            BasicCalFile timebase = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ReferencePlusMainTimebase10MHz");
            // The shared cal file's DAC code is saved here so the finally block can put it back
            // for later tests.
            double oldDac = timebase[1];
            try
            {
                GenovaFrequencyReferencePlusP2 reference = (GenovaFrequencyReferencePlusP2)hwMgr.GetHardware("FrequencyReference");
                StatusReporter status = StatusReporter.Instance;

                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.GetFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceType.InternalFreqRef, status.GetTimebaseState());
                Assert.Equal(GenovaFrequencyReference.TimebaseSource.InternalReference, reference.TimebaseSelection);
                Assert.True(reference.TuningCurveCoefficientsValid);
                // The tune DAC holds the calibrated code from the timebase cal file.
                Assert.Equal(33500ul, hwMgr.GetLatch("Ref10MHZTuneDac_0").Value);
                // Internal path, no divider, divide-by-6 PLL; loop gain from the tuning curve
                // (slope 150 + 4 * 12 V at the read tune voltage, narrow loop).
                Assert.Equal(2ul, hwMgr.GetLatch("RefTimebaseRfPath_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RefDividerPathEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RefPllDiv6Mode_0").Value);
                Assert.Equal(5ul, hwMgr.GetLatch("RefVcxo100MHzPLLLoopGainAlign_0").Value);
                // Armed for the opposite edges: VCXO unlock, external reference found, valid.
                Assert.Equal(0x08001003ul, hwMgr.GetLatch("RefInterruptsEnable_0").Value);

                // Changing the cal entry reaches the tune DAC latch at once, with no further call.
                timebase[1] = 40000;
                Assert.Equal(40000ul, hwMgr.GetLatch("Ref10MHZTuneDac_0").Value);
            }
            finally
            {
                // The saved DAC code is restored before shutdown even if an assertion failed.
                timebase.SetValue(1, oldDac, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReferenceInterruptsReportOneLoopPerRequestAndArmTheOppositeEdge()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            try
            {
                GenovaFrequencyReferencePlusP2 reference = (GenovaFrequencyReferencePlusP2)hwMgr.GetHardware("FrequencyReference");
                StatusReporter status = StatusReporter.Instance;
                // Each step below writes a value to the interrupt status latch and then calls the
                // handler directly, as a hardware interrupt would.
                ManagedLatch request = hwMgr.GetLatch("RefInterruptsStatus_0");

                // VCXO unlock: reported, both bits cleared, the relock edge armed instead.
                request.Set(0x1001u);
                // The VCXO unlock is reported on both the 100 MHz and the overall lock status.
                reference.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.GetFreqRefLockStatus());
                // The enable mask changes from the start-up value to one that arms the relock edge
                // in place of the unlock edge.
                Assert.Equal(0x1800ul, hwMgr.GetLatch("RefInterruptsClear_0").Value);
                Assert.Equal(0x08000803ul, hwMgr.GetLatch("RefInterruptsEnable_0").Value);

                // Without the request bit the status is not handled.
                request.Set(0x0800u);
                // The 100 MHz status stays unlocked because the handler ignores the status bit
                // without its request bit.
                reference.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.Get100MHzFreqRefLockStatus());

                // The relock is reported as locked, and the enable mask returns to its start-up
                // value.
                request.Set(0x0801u);
                reference.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.GetFreqRefLockStatus());
                Assert.Equal(0x08001003ul, hwMgr.GetLatch("RefInterruptsEnable_0").Value);

                // Detection goes first: the armed VCXO unlock in the same request waits.
                request.Set(0x1003u);
                // External reference detection is handled in this pass while the VCXO unlock also
                // present stays pending, so the 100 MHz loop still reads locked.
                reference.StatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceType.ExternalFreqRef, status.GetFreqRefSource());
                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(0x08001005ul, hwMgr.GetLatch("RefInterruptsEnable_0").Value);

                // The second LO on the daughter board unlocks: the reference is unlocked overall.
                hwMgr.GetLatch("RefDbInterruptsStatus_0").Set(0x40001u);
                // The daughter-board handler reports the 4800 MHz second LO unlock, which also
                // makes the overall reference unlocked.
                reference.DaughterBoardStatusInterrupt(null, EventArgs.Empty);
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.Get4800MHzSecondLOLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.GetFreqRefLockStatus());
                Assert.Equal(0x60000ul, hwMgr.GetLatch("RefDbInterruptsClear_0").Value);
                Assert.Equal(0x20001ul, hwMgr.GetLatch("RefDbInterruptsEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ExternalTenMHzReferenceIsLeveledByItsMeasuredInputPower()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            try
            {
                GenovaFrequencyReferencePlusP2 reference = (GenovaFrequencyReferencePlusP2)hwMgr.GetHardware("FrequencyReference");

                // Strong input (about 4.6 dBm from the detector): no attenuation, no amplifier.
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.ExternalReference;
                // Selecting the external reference levels the input at once and updates the
                // timebase state in StatusReporter.
                Assert.Equal(FrequencyReferenceType.ExternalFreqRef, StatusReporter.Instance.GetTimebaseState());
                Assert.Equal(1ul, hwMgr.GetLatch("RefTimebaseRfPath_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RefDisableExtRefPath_0").Value);
                Assert.Equal(2ul, hwMgr.GetLatch("RefIntPathEnable_0").Value);
                Assert.Equal(2ul, hwMgr.GetLatch("RefTimebaseMultEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RefDividerPathEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RefTimebaseAttenuator_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RefTimebaseMultGain_0").Value);

                // Weak input (about 0.5 dBm): the front-panel amplifier goes on and the attenuator
                // is stepped from 3 toward the target by the doubler reading (-1.9 dBm at 0.35 V).
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.InternalReference;
                // The detector reading is changed while the internal reference is selected;
                // switching back to external then runs the leveling again with the new value.
                hwMgr.GetLatch("RefDiagADCChan0_0").Set(1000u);
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.ExternalReference;
                Assert.Equal(1ul, hwMgr.GetLatch("RefTimebaseMultGain_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("RefTimebaseAttenuator_0").Value);

                // A doubler already in its window (0.47 V, 0.4 dBm) keeps the starting setting.
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.InternalReference;
                // Only the doubler reading changes from the previous step, so the amplifier stays
                // on and the attenuator keeps its starting value of 3.
                hwMgr.GetLatch("RefTimebase20MHzDoublerAdc_0").Set(385u);
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.ExternalReference;
                Assert.Equal(1ul, hwMgr.GetLatch("RefTimebaseMultGain_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("RefTimebaseAttenuator_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void TuningCurveEepromKeepsTheCoefficientsUnderItsChecksum()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            // This cal file is shared through AlignDataFactory, so the changes below are undone in
            // the finally block.
            BasicCalFile curve = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients");
            try
            {
                GenovaFrequencyReferencePlusP2 reference = (GenovaFrequencyReferencePlusP2)hwMgr.GetHardware("FrequencyReference");
                // The coefficients are written to EEPROM file 626 first, and then spoiled in
                // memory, so the read-back can only get them from the EEPROM.
                reference.WriteCalFile(626, curve);
                curve.SetValue(3, 999.0, false);
                curve.SetValue(1, 0.0, false);

                // The read restores 150 at index 3 from the EEPROM image and marks the tuning
                // curve coefficients valid.
                reference.ReadCalFile(626, curve);
                Assert.Equal(150.0, curve[3]);
                Assert.Equal(2.0, curve[4]);
                Assert.True(reference.TuningCurveCoefficientsValid);

                ManagedEepromLatch eeprom = new ManagedEepromLatch("RefTuningCurveEeprom_0");
                eeprom.Bind(hwMgr);
                // Writing 0xFF over a byte of the EEPROM image breaks its checksum.
                eeprom.Set(1, new byte[] { 0xFF }, 20);
                // The failed read throws, the message names file 626, and the curve is left as it
                // was.
                Exception e = Assert.Throws<Exception>(() => reference.ReadCalFile(626, curve));
                Assert.Contains("Checksum failure - 626", e.Message);
                Assert.Equal(150.0, curve[3]);
            }
            finally
            {
                // The finally block puts the two values changed above back in the shared cal file.
                curve.SetValue(1, 1.0, false);
                curve.SetValue(3, 150.0, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void Aif255ClockLocksToTheFrequencyReferenceAndReportsItsStatus()
        {
            HardwareManager hwMgr = Rig.Start("clocks");
            try
            {
                Aif255ClockDistribution clocks = (Aif255ClockDistribution)hwMgr.GetHardware("Aif255ClockDistribution");
                // The shared error reports are cleared so the empty check below counts only this
                // Initialize.
                HadsErrorBuilder.Instance.Clear();

                clocks.Initialize(Aif255ClockSources.FrequencyReference);

                Assert.True(clocks.Initialized);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
                // The reference's 2.4 GHz output on the daughter board feeds the clock path.
                Assert.Equal(1ul, hwMgr.GetLatch("RefDb2400MLoAmpOn_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("RefDb2400MLoSwOn_0").Value);
                // These latch values are the clock path setup that Initialize writes for the
                // frequency reference source.
                Assert.Equal(0x06ul, hwMgr.GetLatch("Aif255ClockCalibratorSignalControl_0").Value);
                Assert.Equal(0x80ul, hwMgr.GetLatch("Aif255AD5160_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("Aif255V6SoftReset_0").Value);
                ClockStatus status = clocks.ReadClockStatus();
                Assert.True(status.V6Locked);
                Assert.True(status.S6Locked);
                Assert.Equal(0x1A, status.AD9510ClockControl);
                Assert.Equal(new byte[] { 0x08, 0x0A, 0x0A, 0x0A, 0x02, 0x02, 0x02, 0x03 }, status.AD9510ClockOutputLevels);
                Assert.Equal(new byte[] { 0x00, 0x55, 0x55, 0x55, 0x55, 0x11, 0x11, 0x11 }, status.AD9510ClockDividerValues);

                // The S6 locked to the onboard clock does not count for the reference path.
                hwMgr.GetLatch("Aif255S6RealTimeStatus_0").Set((UInt16)0x80);
                clocks.Initialize(Aif255ClockSources.FrequencyReference);
                Assert.False(clocks.Initialized);
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Value.Contains("S6 FPGA did not successfully lock"));
                Assert.True(clocks.ReadClockStatus().S6Locked);
            }
            finally
            {
                // Errors recorded here are cleared so later tests do not see them.
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void LiteReferenceTakesItsDacFromTimebase10MHzAndKeepsOnlyFile600()
        {
            // Lock states are reset before the Lite rig starts, so the Locked result below comes
            // from its own start-up.
            ForgetReferenceStatus();
            HardwareManager hwMgr = Rig.Start("freqreflite");
            BasicCalFile timebase = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Timebase10MHz");
            try
            {
                GenovaFrequencyReferenceLiteP5 reference = (GenovaFrequencyReferenceLiteP5)hwMgr.GetHardware("FrequencyReference");

                // Both loops show locked in the status register: locked, and their unlock edges armed.
                Assert.Equal(FrequencyReferenceLockStatus.Locked, StatusReporter.Instance.GetFreqRefLockStatus());
                Assert.Equal(0x41003ul, hwMgr.GetLatch("RefInterruptsEnable_0").Value);
                // The tune DAC takes 21000 from the Timebase10MHz cal file.
                Assert.Equal(21000ul, hwMgr.GetLatch("Ref10MHZTuneDac_0").Value);
                // Internal 10 MHz divided by 2 ahead of the loop (the divider holds ratio - 1).
                Assert.Equal(1ul, hwMgr.GetLatch("RefDivider_0").Value);

                // The diagnostics are read on ADC channel 3.
                Assert.Equal(2000 * 0.00122073 * 0.3175, reference.InternalTimebaseDetVoltage, 9);
                // Reading the detector voltage leaves the diagnostic mux latch at 1.
                Assert.Equal(1ul, hwMgr.GetLatch("RefDiagMux_0").Value);

                reference.SetTBControl(true);
                // Enabling TB control sets the timebase regulator latch.
                Assert.Equal(1ul, hwMgr.GetLatch("RefTBVreg_0").Value);

                reference.WriteCalFile(600, timebase);
                timebase.SetValue(1, 0.0, false);
                // File 600 is written, cleared in memory and read back, so 21000 can only come
                // from the board.
                reference.ReadCalFile(600, timebase);
                Assert.Equal(21000.0, timebase[1]);
                // The pots file of the other references is not kept on this board.
                reference.ReadCalFile(612, timebase);
                Assert.Equal(21000.0, timebase[1]);
            }
            finally
            {
                // The shared Timebase10MHz entry is set back to 21000 so later tests see the same
                // DAC code.
                timebase.SetValue(1, 21000.0, false);
                hwMgr.ShutdownHardware();
            }
        }
    }
}
