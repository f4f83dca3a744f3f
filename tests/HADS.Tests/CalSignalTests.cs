/*
 * Drives the calibration-signal hardware objects of several rigs and checks the resulting latch
 * values, cal-file rows and status text. Each hardware test starts a rig, gets objects from the
 * HardwareManager by name, sets properties or calls programming methods, then reads latches back
 * through GetLatch. A finally block puts back any changed cal row, waits for settling and shuts
 * the hardware down before the next test. StepCalValidationHelper and CALSourceRev1 are tested on
 * their own without a rig.
 */
using System;
using Agilent.CommonBaseband.DspLib;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Internal calibration signals.</summary>
    public class CalSignalTests
    {
        [Fact]
        public void CalSignalsSwitchesTheSelectedCalibratorAndAppliesItsCalLevel()
        {
            HardwareManager hwMgr = Rig.Start("calsignals");
            BasicCalFile level50 = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz");
            // The 50 MHz level row is shared cal data, so its value is saved here and put back in
            // finally.
            double oldLevel = level50[1];
            try
            {
                CalSignals cal = (CalSignals)hwMgr.GetHardware("CalSignals");
                AlignmentSequenceGenerator sequence = (AlignmentSequenceGenerator)hwMgr.GetHardware("SequenceGenerator");
                // Settles anything queued during start-up so the time read after switching comes
                // only from this switch.
                HadsHardwareSettling.Instance.WaitForSettling(false, false);

                cal.CalSignalSelection = CalSignals.CalSignalTypes.Cal50MHzCw;
                cal.CalSignalState = true;
                // queued is the settling time the switch just added, checked below to lie between
                // 0.1 ms and 8 ms.
                double queued = HadsHardwareSettling.Instance.CurrentSettlingTimeSec(false, false);
                // The row changes after the tone is on, yet the drive latch below reads 700, so a
                // cal-row change reaches the latch at once, with 700.6 cut down to 700 rather than
                // rounded to 701.
                level50[1] = 700.6;

                Assert.Equal(1ul, hwMgr.GetLatch("Cal50Output_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("Cal50or22pt5Switch_0").Value);
                Assert.Equal(700ul, hwMgr.GetLatch("Cal50ALCDriveLevel_0").Value);
                Assert.Equal(700, cal.Cal50ALCDriveLevelTarget);
                Assert.InRange(queued, 0.0001, 0.008);

                // A new selection while on switches the 50 MHz tone off and the comb on.
                sequence.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
                cal.CalSignalSelection = CalSignals.CalSignalTypes.Cal22pt5MHzComb;

                Assert.Equal(0ul, hwMgr.GetLatch("Cal50Output_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("Cal50or22pt5Switch_0").Value);
                // With the CW22pt5MHzSignal sequence and the comb selected, the sequence latch
                // reads 0 and its enable 1.
                Assert.Equal(0ul, hwMgr.GetLatch("AlignmentSequence_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("AlignmentSequenceEnable_0").Value);

                // Turning the signal off opens the 50/22.5 switch and disables the alignment
                // sequence; the detector voltage and diagnostic mux values are what the rig gives
                // in this state.
                cal.CalSignalState = false;

                Assert.Equal(0ul, hwMgr.GetLatch("Cal50or22pt5Switch_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("AlignmentSequenceEnable_0").Value);
                Assert.Equal(2048 * 0.00122073, cal.Cal50DetVoltage, 6);
                Assert.Equal(27ul, hwMgr.GetLatch("CalDiagMux_0").Value);
            }
            finally
            {
                // Puts the level row back, waits for settling and only then shuts the rig down.
                level50.SetValue(1, oldLevel, false);
                HadsHardwareSettling.Instance.WaitForSettling(false, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AifCalGeneratorsLoadTheirWaveforms()
        {
            HardwareManager hwMgr = Rig.Start("calsignals");
            try
            {
                CalSignalGenerator step = (CalSignalGenerator)hwMgr.GetHardware("Aif140CalSignalGenerator");
                Aif255SimpleArb arb = (Aif255SimpleArb)hwMgr.GetHardware("Aif255SimpleArb");

                // Loading three samples leaves them in sample memory with a zero in the fourth
                // word, sets the max address to 2 (count minus one) and drops program enable back
                // to 0.
                step.ProgramStepGenerator(3, new ushort[] { 0x100, 0x200, 0x300 });
                step.EnableStepGeneratorOutput(true);

                UInt16[] samples = new UInt16[4];
                Assert.True(hwMgr.GetLatch("CalData_0").Get(4, samples, 0));
                Assert.Equal(new UInt16[] { 0x100, 0x200, 0x300, 0 }, samples);
                Assert.Equal(2ul, hwMgr.GetLatch("CalMaxAddress_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("CalProgramEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("CalOutputEnable_0").Value);
                Assert.Equal(0x23201ul, hwMgr.GetLatch("Aif140ClkGenCtrl_0").Value);

                Assert.True(arb.ValidHardware);
                // Selecting the ramp ROM sets the ROM arb type with ROM on, PRBS off and the reset
                // latch at 0.
                arb.SetupSimpleArbRom(SimpleArbRomType.Ramp);
                Assert.Equal(SimpleArbType.Rom, arb.ArbType);
                Assert.True(arb.RomEnable);
                Assert.False(arb.PrbsEnable);
                Assert.Equal(0ul, hwMgr.GetLatch("SimpleArbReset_0").Value);

                // Disable turns the ROM off but keeps the ramp selection in RomControl.
                arb.Disable();
                Assert.False(arb.RomEnable);
                Assert.Equal(SimpleArbRomType.Ramp, arb.RomControl);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StartModelT2StepGeneratorLoadsItsSamplesAndSwitchesItsOutput()
        {
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                T2CalSignalGenerator step = (T2CalSignalGenerator)hwMgr.GetHardware("T2CalSignalGenerator");
                Assert.Empty(HadsErrorBuilder.Instance.Reports);             // Init found all five latches
                // Loading leaves output enable at 0 until EnableStepGeneratorOutput(true) sets it
                // to 1 below.
                step.ProgramStepGenerator(3, new ushort[] { 0x100, 0x200, 0x300 });
                UInt16[] samples = new UInt16[4];
                Assert.True(hwMgr.GetLatch("T2CalData_0").Get(4, samples, 0));
                Assert.Equal(new UInt16[] { 0x100, 0x200, 0x300, 0 }, samples);
                // Max address 2 for three samples, program enable back at 0 after loading, output
                // still off.
                Assert.Equal(new ulong[] { 2, 0, 0 }, new[] { hwMgr.GetLatch("T2CalMaxAddress_0").Value,
                    hwMgr.GetLatch("T2CalProgramEnable_0").Value, hwMgr.GetLatch("T2CalOutputEnable_0").Value });
                step.EnableStepGeneratorOutput(true);
                Assert.Equal(1ul, hwMgr.GetLatch("T2CalOutputEnable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void StepCalValidationMeasuresStepLoAndJitter()
        {
            Complex c = new Complex(1, 0);
            // The helper starts as stepCalOkay; from the complex samples fed below it derives step
            // magnitude 2, LO magnitude √2 and jitter ratio 0.1.
            StepCalValidationHelper helper = new StepCalValidationHelper(StepCalValidationResult.stepCalOkay);

            helper.SetStepCalMagnitudeData(new Complex[] { c, c, new Complex(1, 2), new Complex(1, 2), c, new Complex(1, 2) });
            helper.SetStepCalJitterData(new Complex[] { c, new Complex(1, 0.2), c, new Complex(1, 0.2) });

            Assert.Equal(2.0, helper.StepMagnitude, 9);
            Assert.Equal(Math.Sqrt(2.0), helper.LOMagnitude, 9);
            Assert.Equal(0.1, helper.JitterRatio, 9);
            Assert.False(helper.IsStepCalError);
            // The valid-result text gives magnitude and LO to four decimals and the jitter ratio
            // to two.
            Assert.Equal(string.Format("Step Cal Signal is valid.  Magnitude - {0:F4}, LO - {1:F4}, Jitter Ratio - {2:F2}", 2.0, Math.Sqrt(2.0), 0.1),
                helper.GenerateInfoString());

            // Setting Result to stepCalTooLow marks an error, and the text then drops the jitter
            // ratio.
            helper.Result = StepCalValidationResult.stepCalTooLow;
            Assert.True(helper.IsStepCalError);
            Assert.Equal(string.Format("Step Cal Signal too low.  Magnitude - {0:F4}, LO - {1:F4}", 2.0, Math.Sqrt(2.0)),
                helper.GenerateInfoString());
        }

        [Fact]
        public void EconomyCalibratorRoutesTheCombThroughTheFrontEndAndKeepsThe50MHzRecordInEeprom()
        {
            HardwareManager hwMgr = Rig.Start("econcal");
            BasicCalFile record = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Cal50MHzRecord");
            try
            {
                CalSignalsLiteP2 cal = (CalSignalsLiteP2)hwMgr.GetHardware("CalSignals");
                EconomyUWaveSAFrontEndRev3 frontEnd = (EconomyUWaveSAFrontEndRev3)hwMgr.GetHardware("FrontEnd");
                HadsHardwareSettling.Instance.WaitForSettling(false, false);

                // Without a 22.5 MHz reading board the comb drive is the fixed 150 on the
                // front-end supply control; the 50 MHz drive comes from its cal row.
                Assert.Equal(150ul, hwMgr.GetLatch("FecPSControl_0").Value);
                // The 50 MHz drive reads 512 both in the latch and in the target property.
                Assert.Equal(512ul, hwMgr.GetLatch("Cal50ALCDriveLevel_0").Value);
                Assert.Equal(512, cal.Cal50ALCDriveLevelTarget);

                // The comb for alignment routes the front end's cal input, enables the alignment
                // sequence and keeps the 50 MHz output off.
                cal.CalSignalSelection = CalSignals.CalSignalTypes.Cal322MHzCombForAlign;
                cal.CalSignalState = true;
                Assert.Equal(SAFrontEndLite.FETGCalSelectEnum.CalInput, frontEnd.CalInputRoute);
                Assert.Equal(1ul, hwMgr.GetLatch("AlignmentSequenceEnable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("Cal50Output_0").Value);

                // Another selection while on gives the RF input back and turns the tone on.
                cal.CalSignalSelection = CalSignals.CalSignalTypes.Cal50MHzCw;
                Assert.Equal(SAFrontEndLite.FETGCalSelectEnum.RFInput, frontEnd.CalInputRoute);
                Assert.Equal(0ul, hwMgr.GetLatch("AlignmentSequenceEnable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("Cal50Output_0").Value);
                cal.CalSignalState = false;
                Assert.Equal(0ul, hwMgr.GetLatch("Cal50Output_0").Value);

                // Record 601: amplitude kept to thousandths, temperature to hundredths, under a
                // checksum that a changed byte breaks.
                cal.WriteCalFile(601, record);
                // Row 1 is zeroed so the read must bring 40000 back from EEPROM.
                record.SetValue(1, 0.0, false);
                cal.ReadCalFile(601, record);
                Assert.Equal(40000.0, record[1]);
                // -12.3456 comes back as -12.346 and 25.376 as 25.38, matching the thousandths and
                // hundredths kept in the record.
                Assert.Equal(-12.346, record[2], 6);
                Assert.Equal(25.38, record[3], 6);

                ManagedEepromLatch eeprom = new ManagedEepromLatch("Ref50MHzFreqDACAdjust_0");
                eeprom.Bind(hwMgr);
                // One byte at address 12 of the record's EEPROM is set to 0x55; unlike
                // EEPROMCalFileReaderWriter, which reports a checksum failure, ReadCalFile throws
                // an Exception naming it.
                eeprom.Set(1, new byte[] { 0x55 }, 12);
                Exception e = Assert.Throws<Exception>(() => cal.ReadCalFile(601, record));
                Assert.Contains("Checksum failure", e.Message);
            }
            finally
            {
                // Restores the full-precision row values that the round trip replaced with rounded
                // ones.
                record.SetValue(1, 40000.0, false);
                record.SetValue(2, -12.3456, false);
                record.SetValue(3, 25.376, false);
                HadsHardwareSettling.Instance.WaitForSettling(false, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CalSourceVcoFrequencyPutsTheIntegerDividerWhereTheFullSynthesizerSetupDoes()
        {
            // No test model holds the CAL source board; its divider words are kept by the object.
            CALSourceRev1 source = new CALSourceRev1();
            // The divider latches are created by name and never bound to a rig.
            source.PLLDivider0Latch = new ManagedLatch("PLLDivider0_0");
            source.PLLDivider1Latch = new ManagedLatch("PLLDivider1_0");
            source.PLLDivider2Latch = new ManagedLatch("PLLDivider2_0");
            // R2 as the 4 GHz of Init leaves it: 100 MHz reference over R = 6.
            source.R2 = source.GetPllRegisterData(0, 4e9).R2 >> 3;

            // 10.1 GHz: N = 151 in the bits from 12 up, as the full setup writes after its shift.
            source.VCOFrequency = 10.1e9;
            // The setter yields the same R0 word that GetPllRegisterData gives for 10.1 GHz once
            // its low three bits are shifted out; the 0xFFF mask keeps the 12-bit field.
            Assert.Equal(source.GetPllRegisterData(0, 10.1e9).R0 >> 3, source.R0);
            Assert.Equal(151u, (source.R0 >> 12) & 0xFFF);
        }
    }
}
