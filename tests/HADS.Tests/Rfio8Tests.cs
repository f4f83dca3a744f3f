/*
 * Tests that drive the simulated RFIO8 unit through the hardware manager and check the latches it
 * writes: port switches, transmit attenuators, LEDs and the preamp for routed paths; packed
 * transmit hop steps; power and temperature ticks; EEPROM cal records with their checksum and size
 * checks; FPGA version gating of init; and the compensator's receive loss, source compensation and
 * transmit amp-correction limits. Each test builds a rig, starts or inits the parts it needs, and
 * always shuts the hardware down in a finally block so the shared singletons are left clear for
 * the next test.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The RFIO8 unit's port switches, attenuators, LEDs, power detector and cal data.</summary>
    public class Rfio8Tests
    {
        /// <summary>
        /// Reads a latch's current value by name, so the asserts can compare whole register words.
        /// </summary>
        private static ulong Latch(HardwareManager hwMgr, string name)
        {
            return hwMgr.GetLatch(name).Value;
        }

        [Fact]
        public void StartModelCalibratorTakesTheSwitchboxLossFromTheRfio8Compensator()
        {
            // Runs in a fresh copy of the start's config, so the cal files and device state this
            // test writes reach no other test.
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                RFIO8Compensator rfio8 = (RFIO8Compensator)hwMgr.GetHardware("RFIO8Compensator");
                CRFSCalibrator calibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
                // The unit's flash holds every data set its Init loads, as the disk copies do.
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                // Set 5111 is port 0's receive path loss as loaded by Init; reading it back from
                // the EEPROM into the same object shows the flash copy matches the disk copy at
                // these points.
                BasicCalFile port0 = rfio8.GetCalData().GetCalFile(5111);
                ((RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess")).ReadCalFile(5111, port0);
                Assert.Equal(new[] { 3000.0, 7000.0, 1000.0 }, new[] { port0[0], port0[3], port0[240] });
                // With the switchbox temperature correction off, only the path and cable losses
                // enter the figures below.
                calibrator.SetExternalSwitchboxTempCorOn(false);
                // Port 0 at 1.5 GHz, halfway between the 1 and 2 GHz points: 4500 mdB of path
                // with the unit's preamp off, and 343.6 mdB of cable (200 to 600 mdB over 0.1 to 4 GHz).
                Assert.Equal((4500 + 200 + 400 * 1.4 / 3.9) / 1000, rfio8.GetRxLoss(1.5e9, (ExternalSignalInput)0, false, false, false), 9);

                CWSourceSegmentInfo state = new CWSourceSegmentInfo();
                state.RequestedSourceStep.Frequency = 1.5e9;
                state.RequestedSourceStep.Amplitude = -10;
                state.UseExternalSwitchBox = true;
                // Only transmit port 0 is on, with zero amp correction, so just its step and the
                // cable loss shape the result.
                state.ExternalTxOutOn = new bool[] { true, false, false, false, false, false, false, false };
                state.ExternalTxAmpCorrection = new double[8];
                CRFSCalibrationResult result = calibrator.GetCalibrationResult(state);
                // The port takes the unit's normal power bias step (set 5209), and the source makes
                // up for the 343 mdB of cable the compensator gives for it (the attenuator tables
                // are flat).
                Assert.Equal(8, result.ExternalTxAttenStep[0]);
                // Equal to 9 places, so the cable loss enters the amplitude as a whole 343 mdB,
                // not the 343.6 mdB used by GetRxLoss above.
                Assert.Equal(-10 + 0.343, result.CompensatedAmplitude, 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RoutesTransmitAndReceivePortsAndGivesTheirLoss()
        {
            HardwareManager hwMgr = Rig.Start("rfio8");
            try
            {
                RFIO8Control control = (RFIO8Control)hwMgr.GetHardware("RFIO8Control");
                control.DoOrderedInit();
                // The power-up states that DoOrderedInit writes, checked before any path is set
                // up.
                Assert.Equal(0x01BBBBul, Latch(hwMgr, "Rfio8PortSwitches0123_0"));
                Assert.Equal(0x7F7F7F7Ful, Latch(hwMgr, "RFIO8TXATTEN.RFIO8TXATTEN4567"));
                Assert.Equal(0x3FAAul, Latch(hwMgr, "RFIO8OVERPOWER.RFIO8OVERPOWERADJDACALL"));

                bool[] on = { false, true, false, false, false, false, true, false };
                // Ports 1 and 6 are on with attenuations 10 and 300; the other entries are ignored
                // because their ports are off.
                control.SetupTxPathOut(on, new uint[] { 0, 10, 0, 0, 0, 0, 300, 0 }, false);
                control.SetupAnaRfPathIn((ExternalSignalInput)2, true);

                // Port 1's value 10 (0x0A) lands in byte 1 of the ports 0–3 attenuator word.
                Assert.Equal(0x0A00ul, Latch(hwMgr, "RFIO8TXATTEN.RFIO8TXATTEN0123"));
                // 300 is 0x12C; its low 8 bits, 0x2C, land in byte 2 (port 6 − 4) of the ports 4–7
                // word.
                Assert.Equal(0x2C0000ul, Latch(hwMgr, "RFIO8TXATTEN.RFIO8TXATTEN4567"));   // 300 cut to 8 bits
                // Bits 1 and 6 set, one LED for each port turned on.
                Assert.Equal(0x42ul, Latch(hwMgr, "Rfio8XmtLeds_0"));
                Assert.Equal(0x2A32ul, Latch(hwMgr, "Rfio8PortSwitches0123_0"));          // tx 1 on, rx 2 on
                Assert.Equal(0x2322ul, Latch(hwMgr, "Rfio8PortSwitches4567_0"));          // tx 6 on
                // Bit 2 lights the LED of receive port 2.
                Assert.Equal(4ul, Latch(hwMgr, "Rfio8RcvLedsAll_0"));
                // The preamp bit follows the true passed to SetupAnaRfPathIn.
                Assert.Equal(1ul, Latch(hwMgr, "Rfio8RxPreamp_0"));

                // All transmit ports off: the low-power bit and every port's off bit are set, the
                // receive bits stay.
                control.SetupTxAllOff();
                Assert.Equal(0x013B33ul, Latch(hwMgr, "Rfio8PortSwitches0123_0"));
                Assert.Equal(0x013333ul, Latch(hwMgr, "Rfio8PortSwitches4567_0"));

                RFIO8CalData cal = ((RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess")).GetCalData();
                // A fractional index of 1.5, halfway between frequency points 1 and 2, used to
                // interpolate the loss tables.
                double index = cal.GetRxFreqTargetIndex(1500000);
                Assert.Equal(1.5, index, 9);
                // Port 2's loss at that index is 1950 mdB with the preamp on and 4700 mdB with it
                // off.
                Assert.Equal(1950.0, cal.GetRxPathLossmDb(index, (ExternalSignalInput)2, true), 9);
                Assert.Equal(4700.0, cal.GetRxPathLossmDb(index, (ExternalSignalInput)2, false), 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReadsDetectorTicksAndRestoresThePortSwitches()
        {
            HardwareManager hwMgr = Rig.Start("rfio8");
            try
            {
                RFIO8AnalogIOControl analog = (RFIO8AnalogIOControl)hwMgr.GetHardware("RFIO8AnalogIOControl");
                RFIO8PwrDetector detector = (RFIO8PwrDetector)hwMgr.GetHardware("RFIO8PwrDetector");
                analog.DoOrderedInit();
                // Each port gets a distinct count (100 + port), so a swapped or skipped port shows
                // up in the array.
                for (int port = 0; port < 8; port++)
                    hwMgr.GetLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDPOWERPORT" + port).Set((UInt16)(100 + port));
                hwMgr.GetLatch("RFIO8PWRDETECTOR.RFIO8DETECTEDTEMPPORT0").Set((UInt16)1800);

                int[] ticks = new int[8];
                // Switches in the detector coupling, reads one tick per port into the array, then
                // restores the port switches.
                analog.ReadPowerLevel(ticks);

                Assert.Equal(new[] { 100, 101, 102, 103, 104, 105, 106, 107 }, ticks);
                Assert.Equal(0x01BBBBul, Latch(hwMgr, "Rfio8PortSwitches0123_0"));       // coupling taken off again
                // 1800 ticks × 3.3 / 4096 gives 1.4502 V; minus 1.275 and divided by 0.005, about
                // 35.04.
                Assert.Equal((1800 * 3.3 / 4096.0 - 1.275) / 0.005, detector.TemperatureReading, 9);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void UnloadedFpgaStopsInitBeforeTheChildControls()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("rfio8");
            try
            {
                // Only the base init runs against this version register.
                hwMgr.GetLatch("Rfio8FpgaVersion_0").Set(0u);      // revision 0: not loaded after any reset
                ((RFIO8Control)hwMgr.GetHardware("RFIO8Control")).DoOrderedInit();

                Assert.Contains(HadsErrorBuilder.Instance.ConstructionReports,
                    r => r.Key == ReportEnumType.WARNING && r.Value == "RFIO8Control: FPGA uninitialized");
                // Both latches stay zero because init stopped before the child controls that write
                // them.
                Assert.Equal(0ul, Latch(hwMgr, "RFIO8TXATTEN.RFIO8TXATTEN0123"));
                Assert.Equal(0ul, Latch(hwMgr, "Rfio8PortSwitches0123_0"));
                Assert.Equal(1ul, Latch(hwMgr, "Rfio8EnableMkDownlink_0"));        // written after the base init all the same
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PacksTransmitSequenceStepsFromTheSecondStepOn()
        {
            HardwareManager hwMgr = Rig.Start("rfio8");
            try
            {
                RFIO8Control control = (RFIO8Control)hwMgr.GetHardware("RFIO8Control");
                control.DoOrderedInit();                            // sets the step size of the hop memory
                CRFSCalibrationResult normal = new CRFSCalibrationResult();
                normal.ExternalTxOutOn[0] = true;
                normal.ExternalTxOutOn[5] = true;
                normal.ExternalTxAttenStep[0] = 4;
                normal.ExternalTxAttenStep[5] = 9;
                CRFSCalibrationResult lowPower = new CRFSCalibrationResult();
                lowPower.ExternalTxOutOn[3] = true;
                lowPower.ExternalTxLowPowerPath = true;

                control.SetTxSequenceBegin();
                control.LoadTxSequenceSteps(new[] { lowPower, normal, lowPower });
                // Ends the sequence at count 2, which appears below as the hop RAM stop count.
                control.SetTxSequenceEnd(2);

                UInt32[] words = new UInt32[8];
                // Reads eight words from offset 0 of the hop RAM; the trailing zeros show nothing
                // was written past the packed steps.
                Assert.True(hwMgr.GetLatch("Rfio8TxHopRamData_0").Get(8, words, 0));
                Assert.Equal(new UInt32[] { 0xB, 0xB0, 4, 0x900, 0x01A111, 0x011111, 0, 0 }, words);
                Assert.Equal(2ul, Latch(hwMgr, "Rfio8TxHopRamCntStop_0"));
                // The sequence control word as left by SetTxSequenceEnd.
                Assert.Equal(0x302ul, Latch(hwMgr, "Rfio8TxHopRamSeqCtrl_0"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelRxFrequencyIndexGoesToItsEepromAndBackAndACorruptCopyIsRefused()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                RFIO8EepromAccess eeprom = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
                BasicCalFile written = new BasicCalFile();
                // Index i holds 1000 × i, so any shifted or dropped value breaks the comparison
                // after reading back.
                for (int i = 0; i < 240; i++)
                    written.SetValue(i, 1000 * i, false);

                eeprom.WriteCalFile(5110, written);
                BasicCalFile read = new BasicCalFile();
                eeprom.ReadCalFile(5110, read);
                Assert.Equal(Enumerable.Range(0, 240).Select(i => 1000.0 * i), read.Indices.Select(i => read.GetValue(i)));

                // Overwrites one data byte while leaving the header alone, so the size check
                // passes and the checksum check fails.
                eeprom.m_Rfio8EeRxFreqIndex.Set(1, new byte[] { 0xFF }, 0x100 + 4 * 17);   // one data byte
                Exception e = Assert.Throws<Exception>(() => eeprom.ReadCalFile(5110, new BasicCalFile()));
                Assert.Equal("RFIO8EepromAccess::ReadDataSetFromFlash checksum error", e.Message);

                // Zeroing the 8-byte header makes the stored size 0, which fails before any
                // checksum is computed.
                eeprom.m_Rfio8EeRxFreqIndex.Set(8, new byte[8], 0);                           // stored size 0
                e = Assert.Throws<Exception>(() => eeprom.ReadCalFile(5110, new BasicCalFile()));
                Assert.Equal("RFIO8EepromAccess::ReadCalFile cal file unexpected size", e.Message);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void TooOldFpgaIsReportedAndHotPlugStopsBeforeTheHeader()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("rfio8");
            try
            {
                RFIO8EepromAccess eeprom = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
                // 0x101 is older than the 0x405 the EEPROM access expects.
                hwMgr.GetLatch("Rfio8FpgaVersion_0").Set(0x101u);

                eeprom.DoOrderedInit();

                Assert.False(eeprom.FpgaVersionOk);
                // The model stays empty because hot-plug handling stops before reading the EEPROM
                // header.
                Assert.Equal("", eeprom.ConnectedModel);
                Assert.Contains(HadsErrorBuilder.Instance.ConstructionReports, r => r.Key == ReportEnumType.RFIO8_SW_ERROR_TASK
                    && r.Value == "RFIO8EepromAccess: Found unexpected FPGA version: 0x101, expected version: 0x405");
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    

        [Fact]
        public void OptionsWidenOrNarrowTheTransmitAmpCorrectionLimits()
        {
            bool[] on = { true, true, true, false };
            string[][] options = { new string[0], new[] { "PB1" }, new[] { "PB2" } };
            double[][] expected =
            {
                new[] { 20.0, 5, 0, 50 },       // 20 dB at most, none below 0, off ports untouched
                new[] { 20.0, 12, 12, 50 },     // PB1: within 8 dB of the biggest
                new[] { 25.0, 5, 5, 50 },       // PB2: up to 100 dB, still within 20 dB of the biggest
            };
            // Each option set gets its own rig, because the limits come from the options that are
            // built and bound.
            for (int i = 0; i < options.Length; i++)
            {
                HardwareManager hwMgr = Rig.Build("rfio8comp", options[i]);
                try
                {
                    hwMgr.BindHardware();
                    // Port 3 is off, so its 50 is never changed; the −1 and 25 fall outside at
                    // least one rule set.
                    double[] corrections = { 25, 5, -1, 50 };
                    // Returns false here because every option set changes at least one value.
                    Assert.False(RFIO8Compensator.LimitExternalTxAmpCorrection(on, corrections));
                    Assert.Equal(expected[i], corrections);
                }
                finally
                {
                    hwMgr.ShutdownHardware();
                }
            }
            // 20, 18 and 12 already fit every rule set above (at most 20, none below 0, within 8
            // dB of the biggest), so nothing changes and the method returns true.
            Assert.True(RFIO8Compensator.LimitExternalTxAmpCorrection(on, new double[] { 20, 18, 12, 0 }));
        }
    }
}
