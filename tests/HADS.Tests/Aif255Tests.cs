/*
 * Brings up the AIF-25.5 board from the "aif255" and "aif255bringup" rig sets or from the full
 * model. It checks what each controller writes to named latches and what reaches HadsErrorBuilder.
 * Tests that change state reached through Instance singletons put it back in finally before
 * ShutdownHardware. That state includes PSoC error latches, cal-file entries fetched from
 * AlignDataFactory.Instance, and the error builder's reports. Several tests preset a latch to a
 * value the code under test would not write and assert it afterwards, which shows that a step was
 * skipped rather than run.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>AIF-25.5 board bring-up: PSoC run states, NCO mixers, ADC power detector.</summary>
    public class Aif255Tests
    {
        [Fact]
        public void StartModelBringsTheBoardUpToHighPowerWithThePSoCsAtAdcPowerOn()
        {
            // The model start is used rather than a named rig set. The asserts below then check
            // each stage's end state together.
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                Aif255Initialization board = (Aif255Initialization)hwMgr.GetHardware("Aif255Initialization");
                Aif255PSoCControl psoc = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");

                Assert.True(board.Initialized);
                // With no stage failing, the PSoCs are left at ADC_Power_On with Error_Okay.
                Assert.Equal(PSoCRunStates.ADC_Power_On, psoc.CurrentPSoCRunState);
                Assert.Equal(PSoCRunStateErrorCodes.Error_Okay, psoc.PSoCRunStateErrorStatus);
                Assert.True(((Aif255ClockDistribution)hwMgr.GetHardware("Aif255ClockDistribution")).Initialized);
                Assert.True(((ManzanitaAdc)hwMgr.GetHardware("ManzanitaAdc")).Initialized);
                Assert.True(((Aif255DataReceiver)hwMgr.GetHardware("Aif255DataReceiver")).Initialized);
                Assert.Equal(1ul, hwMgr.GetLatch("Aif255DataBusControl_0").Value);          // bus from the data receiver
                // The board's IF attenuator at the route's maximum, 30 dB: the middle byte of its write.
                byte[] atten = new byte[3];
                // Get fills the three-byte write and returns true when it has a value to give.
                Assert.True(hwMgr.GetLatch("IFAttenuationWrite_0").Get(atten));
                Assert.Equal(new byte[] { 0, 120, 255 }, atten);
                // No report at all: a failed bring-up stage adds one, as the bring-up failure test
                // below shows.
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void NcoSetFrequencyPhasesTheEightChannelsOfAHealthyBoard()
        {
            HardwareManager hwMgr = Rig.Start("aif255");
            try
            {
                Aif255PSoCControl psoc = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");
                Aif255NCOControl nco = (Aif255NCOControl)hwMgr.GetHardware("Aif255NCOControl");

                Assert.Equal(PSoCRunStateErrorCodes.Error_Okay, psoc.PSoCRunStateErrorStatus);
                // PSoC A's code revision is read back after Init.
                Assert.Equal(0x0102, psoc.PSoCACodeRevision);

                Assert.True(nco.SetFrequency(150e6));

                // 150 MHz of 2.4 GHz is 1/16 turn per clock: 2^28 per channel step, 2^31 for eight.
                Assert.Equal(1ul << 31, hwMgr.GetLatch("NCOPhaseIncrement_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("NCOChannel0Offset_0").Value);
                // Channel k starts k steps of 2^28 on, so channel 7 is 7·2^28. Between them the
                // eight channels fill the 8-step increment of 2^31.
                Assert.Equal(1ul << 28, hwMgr.GetLatch("NCOChannel1Offset_0").Value);
                Assert.Equal(7ul << 28, hwMgr.GetLatch("NCOChannel7Offset_0").Value);
                // Both load and reset read 1 after a new frequency is written.
                Assert.Equal(1ul, hwMgr.GetLatch("NCOLoad_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("NCOReset_0").Value);
                Assert.Equal(150e6, nco.CurrentFrequency);

                // 300 MHz is 1/8 turn per clock: eight channels step a whole turn, which wraps to 0.
                Assert.True(nco.SetFrequency(300e6));
                // 8·2^29 = 2^32 overflows the 32-bit increment to 0, while the channel offsets
                // still step by 2^29.
                Assert.Equal(0ul, hwMgr.GetLatch("NCOPhaseIncrement_0").Value);
                Assert.Equal(1ul << 29, hwMgr.GetLatch("NCOChannel1Offset_0").Value);
                Assert.Equal(7ul << 29, hwMgr.GetLatch("NCOChannel7Offset_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void NcoWritesNothingBeforeInitAndSkipsARepeatedFrequency()
        {
            // Build only creates the objects. Binding, pre-init and init are run by hand below, so
            // the NCO can be called between them.
            HardwareManager hwMgr = Rig.Build("aif255");
            try
            {
                // Fetched with instance name "0", the suffix the latch names carry.
                Aif255NCOControl nco = (Aif255NCOControl)hwMgr.GetHardware("Aif255NCOControl", "0");
                hwMgr.BindHardware();

                // Before Init the call returns false and channel 0 keeps its preset 5, where a
                // write at 150 MHz would have put 0.
                Assert.False(nco.SetFrequency(150e6));
                Assert.Equal(5ul, hwMgr.GetLatch("NCOChannel0Offset_0").Value);

                hwMgr.PreInitHardware();
                hwMgr.InitHardware();
                Assert.True(nco.SetFrequency(150e6));
                // The test clears reset, so any second write would show up as 1 again.
                hwMgr.GetLatch("NCOReset_0").Set(0);

                Assert.True(nco.SetFrequency(150e6));
                // Still 0: a frequency equal to the current one returns true without writing the
                // latches.
                Assert.Equal(0ul, hwMgr.GetLatch("NCOReset_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PSoCRunStateChangeStopsAtAPSoCErrorAndSkipsTheCurrentState()
        {
            HardwareManager hwMgr = Rig.Start("aif255");
            try
            {
                Aif255PSoCControl psoc = (Aif255PSoCControl)hwMgr.GetHardware("Aif255PSoCControl");
                // Cleared so that the single report asserted below is the one this request makes.
                HadsErrorBuilder.Instance.Clear();

                Assert.True(psoc.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked));
                // Returns true while the target latch keeps 0, so nothing is written for this
                // request.
                Assert.Equal(0ul, hwMgr.GetLatch("PSoCATargetRunState_0").Value);

                // The error status latch now reads Bias_Supply_Error. The next request sees it
                // after writing its target, which is why the target latch holds ADC_Power_On
                // below.
                hwMgr.GetLatch("PSoCARunStateErrorStatus_0").Set((byte)PSoCRunStateErrorCodes.Bias_Supply_Error);
                Assert.False(psoc.SetPSoCARunState(PSoCRunStates.ADC_Power_On));

                Assert.Equal((ulong)PSoCRunStates.ADC_Power_On, hwMgr.GetLatch("PSoCATargetRunState_0").Value);
                List<KeyValuePair<ReportEnumType, string>> reports = HadsErrorBuilder.Instance.Reports;
                Assert.Single(reports);
                Assert.Equal(ReportEnumType.MustRestartAnalyzer, reports[0].Key);
                // The report text carries the error as value and name, here 4 and
                // Bias_Supply_Error.
                Assert.Contains("4 - Bias_Supply_Error", reports[0].Value);
            }
            finally
            {
                // Cleared in finally as well, so the report this test causes does not carry into
                // later tests.
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void AdcPowerDetectorKeepsTheSizeOffsetAndSignExtendsItsResult()
        {
            HardwareManager hwMgr = Rig.Start("aif255");
            try
            {
                Aif255AdcPowerDetector detector = (Aif255AdcPowerDetector)hwMgr.GetHardware("Aif255AdcPowerDetector");

                detector.SampleSizeExponent = 10;
                // The latch takes the exponent less 3: 10 is written as 7.
                Assert.Equal(7ul, hwMgr.GetLatch("RmsMeanSize_0").Value);
                Assert.Equal(10, detector.SampleSizeExponent);
                // Exponent 2 is rejected with the detector's own exception, and the property keeps
                // 10.
                Assert.Throws<Aif255AdcPowerDetectorException>(() => detector.SampleSizeExponent = 2);
                Assert.Equal(10, detector.SampleSizeExponent);

                hwMgr.GetLatch("RmsMeanResult_0").Set(0x3FFE0u);
                // Taken as 18-bit two's complement, 0x3FFE0 is 0x3FFE0 − 0x40000 = −32. The 0x20
                // below is +32 and reads as +2.0, so both use the same scale of 1/16.
                Assert.Equal(-2.0, detector.ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect.Slice3));
                // Reading the mean leaves mean mode and slice 3 in the control latches.
                Assert.Equal((ulong)Aif255AdcPowerDetectorMode.Mean, hwMgr.GetLatch("RmsMeanControlMode_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("RmsMeanControlSelectSlice_0").Value);

                hwMgr.GetLatch("RmsMeanResult_0").Set(0x20u);
                Assert.Equal(2.0, detector.ReadRmsVoltage());
                // The RMS read selects all slices, whatever slice the mean read used.
                Assert.Equal((ulong)Aif255AdcPowerDetectorSliceSelect.AllSlices, hwMgr.GetLatch("RmsMeanControlSelectSlice_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
        [Fact]
        public void BoardBroughtUpByTheStartHasItsCompensatedClockDelaysAndAlignedDataReceiver()
        {
            // Cleared before the start, since the construction reports asserted empty below come
            // from the start itself.
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("aif255bringup");     // the tuning curve of the reference is valid: high power
            try
            {
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                Assert.True(((Aif255Initialization)hwMgr.GetHardware("Aif255Initialization")).Initialized);
                Assert.Equal(5ul, hwMgr.GetLatch("ManzDacFlIDither0_0").Value);          // powerup compensator
                Assert.Equal(5ul, hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Value);      // clock compensator, calibrated slots
                Assert.Equal(70ul, hwMgr.GetLatch("ManzTimingCk2gTH1CmDel_0").Value);
                Assert.Equal(0xFAul, hwMgr.GetLatch("ManzTimingCk3mTH2Delay0_0").Value);  // -6
                Assert.Equal(90ul, hwMgr.GetLatch("ManzTimingCkPhaseRefDelay_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("DataRxControl_0").Value);              // alignment done and cleared
                Assert.Equal((ulong)Aif255IfSignalRoutes.MaxIsolationToAdc, hwMgr.GetLatch("SignalPathModeWrite_0").Value);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BringUpStopsAtTheFirstFailedStepWithAMustRestartReport()
        {
            HardwareManager hwMgr = Rig.Start("aif255bringup");
            // Fetched before try, so finally can restore entry 1 whatever the asserts do.
            BasicCalFile tuningCurve = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients");
            try
            {
                Aif255Initialization board = (Aif255Initialization)hwMgr.GetHardware("Aif255Initialization");
                HadsErrorBuilder.Instance.Clear();
                Assert.True(board.Initialized);

                // PSoCs that fail stop the bring-up before the clocks.
                hwMgr.GetLatch("Aif255V6ClockSelection_0").Set((byte)0);
                // Clock selection was preset to 0 on the line before, so a clock stage that ran
                // would change it. The PSoC error makes the bring-up stop first.
                hwMgr.GetLatch("PSoCARunStateErrorStatus_0").Set((byte)PSoCRunStateErrorCodes.Bias_Supply_Error);
                board.Initialize();
                Assert.False(board.Initialized);
                // PSoC A's state latch is left at FPGA_Networked, the state the board's report
                // names.
                Assert.Equal((ulong)PSoCRunStates.FPGA_Networked, hwMgr.GetLatch("PSoCARunState_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("Aif255V6ClockSelection_0").Value);
                Assert.Equal(2, HadsErrorBuilder.Instance.Reports.Count);          // the PSoC's and the board's
                Assert.Contains("failed to reach 'FPGA_Networked'", HadsErrorBuilder.Instance.Reports[1].Value);

                // Without valid tuning-curve coefficients it stays at medium power: cold clock
                // (external path), no report.
                hwMgr.GetLatch("PSoCARunStateErrorStatus_0").Set((byte)PSoCRunStateErrorCodes.Error_Okay);
                // Entry 1 at 0 is enough for the coefficients to count as invalid.
                tuningCurve[1] = 0;
                HadsErrorBuilder.Instance.Clear();
                board.Initialize();
                // Initialized is false with no report: staying at medium power is not treated as
                // an error.
                Assert.False(board.Initialized);
                Assert.Equal(1ul, hwMgr.GetLatch("Aif255V6ClockSelection_0").Value);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                // 1 is the value under which the other aif255bringup tests reach high power.
                tuningCurve[1] = 1;
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ClockDelaysFollowTheCompensationStateAndBypassRunsTheAdcFromItsEepromImage()
        {
            HardwareManager hwMgr = Rig.Start("aif255bringup");
            // Both cal files come from the factory instance. The entries written here are reset in
            // finally to 0 and 5.
            BasicCalFile bypass = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255ADCBypassAlignments");
            BasicCalFile clockCal = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcClock");
            try
            {
                Aif255Initialization board = (Aif255Initialization)hwMgr.GetHardware("Aif255Initialization");
                ManzanitaClockCompensator clock = (ManzanitaClockCompensator)hwMgr.GetHardware("ManzanitaClockCompensator");
                ManzanitaBackupStateCompensator backup = (ManzanitaBackupStateCompensator)hwMgr.GetHardware("ManzanitaBackupStateCompensator");
                HadsErrorBuilder.Instance.Clear();

                clock.CompensationState = false;                 // defaults go live
                // With compensation off, the defaults 8 and 0 replace the 5 and 0xFA that the
                // aif255bringup start leaves.
                Assert.Equal(8ul, hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzTimingCk3mTH2Delay0_0").Value);
                clockCal[0] = 3;                                 // the calibrated slot is not live
                Assert.Equal(8ul, hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Value);
                clock.CompensationState = true;
                // Turning compensation on makes the new calibrated slot value, 3, live.
                Assert.Equal(3ul, hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Value);

                // Bypassed alignments: the EEPROM image takes the place of the compensators.
                hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Set(0);
                // Entry 1 of the bypass file at 1 selects the EEPROM image. The delay latch was
                // zeroed on the line before, so a compensator write would show.
                bypass[1] = 1;
                board.Initialize();
                Assert.True(board.Initialized);
                Assert.True(backup.CompensationState);
                Assert.Equal((ulong)ManzanitaImageApi.ManzanitaImageApiCommands.LoadImageFromEeprom, hwMgr.GetLatch("ManzImageCmd_0").Value);
                // Still 0: the clock compensator did not write its slot value 3 during this
                // bypassed init.
                Assert.Equal(0ul, hwMgr.GetLatch("ManzTimingRefDelayAdj_0").Value);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);

                // An image that fails to load leaves the backup state off.
                backup.CompensationState = false;
                // The backup state was turned off on the line before. An image error is now preset
                // so that turning it on again fails.
                hwMgr.GetLatch("ManzImageError_0").Set((byte)PSoCStandardErrorCodes.Manz_Not_Powered);
                backup.CompensationState = true;
                Assert.False(backup.CompensationState);
                // Exactly one report is added, and it names the image error code.
                Assert.Contains("Manz_Not_Powered", Assert.Single(HadsErrorBuilder.Instance.Reports).Value);
            }
            finally
            {
                // These are the values the rig starts from; 5 is the calibrated delay asserted
                // after the start.
                bypass[1] = 0;
                clockCal[0] = 5;
                HadsErrorBuilder.Instance.Clear();
                hwMgr.ShutdownHardware();
            }
        }
    }
}
