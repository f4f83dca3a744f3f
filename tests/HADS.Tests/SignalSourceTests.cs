/*
 * Exercises the source calibrator, the source flash copy of its tables and the signal generator's
 * trigger routing, on a simulated rig that HardwareManager starts either from the model or from
 * the "source" set. Each test looks up hardware objects by name, and calls ShutdownHardware in a
 * finally block so that a failed assert still releases the rig. Calibration tests reload the Src_*
 * tables through LoadedCalibrator and then ask for a result for a state built by Request. The
 * error reports and the cal-file tables are shared singletons. Tests that assert no reports clear
 * them first, and tests that edit entry 1 of Src_Mod_Bias_Dac put its shipped 2000 back, either in
 * finally or by reading the flash.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using HADS.SigGen;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The source calibrator's result for a requested state from the Src_* tables, the source
    /// flash copy of those tables, and the signal generator's trigger routing.
    /// </summary>
    public class SignalSourceTests
    {
        /// <summary>550 MHz sits halfway between the first two of the three Src_Frequency_Index points.</summary>
        private static CWSourceSegmentInfo Request(double amplitude, int attenuation)
        {
            // Each call builds a new state, so an assert that reads ActualOpStageAttenuation back
            // sees only what that one calibration wrote into it.
            CWSourceSegmentInfo state = new CWSourceSegmentInfo();
            state.RequestedSourceStep.Frequency = 550e6;
            state.RequestedSourceStep.Amplitude = amplitude;
            // Every request in this file goes through the RFOVar path, so the expected numbers all
            // come from the same rows of the tables.
            state.RFPath = CRFSourceRFIO.RFOVar;
            // The calibrator writes the attenuation it really uses back into
            // ActualOpStageAttenuation. A value of -2 here makes it take the attenuation from the
            // Src_Atten_Latch table, as the latch test shows.
            state.TargetOpStageAttenuation = attenuation;
            return state;
        }

        private static CRFSCalibrator LoadedCalibrator(HardwareManager hwMgr)
        {
            CRFSCalibrator calibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
            // Reloading on every call makes the result come from the tables as they stand now.
            // Tests that edited a table entry in an earlier step therefore still see the shipped
            // data after a reload.
            calibrator.ReloadSourceCalibrationDatafromDatabase();
            return calibrator;
        }

        [Fact]
        public void StartModelSourceComputesALevelFromTheShippedTablesAndKeepsThemInItsFlash()
        {
            // HadsErrorBuilder is a singleton shared by every test, so it is cleared here.
            // Otherwise Assert.Empty would also see reports left by earlier tests.
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.StartModel();
            try
            {
                CRFSCalibrator calibrator = LoadedCalibrator(hwMgr);
                // The result matches the one from the "source" rig (2905 and 1500), which shows
                // that the model also starts from the shipped tables.
                CRFSCalibrationResult result = calibrator.GetCalibrationResult(Request(-3, 10));
                Assert.True(result.IsValid);
                Assert.Equal(2905, result.ALCRefDac);
                Assert.Equal(1500, result.ALCModBiasDac);

                // The tables go to the source flash as a binary DataSet and come back from it.
                CRFSEepromAccess eeprom = (CRFSEepromAccess)hwMgr.GetHardware("CRFSEepromAccess");
                // The flash has to hold the tables before the in-memory entry is changed.
                // Otherwise the read-back below would have nothing to restore.
                eeprom.WriteEepromData();
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
                IntegerCalFile biasTable = (IntegerCalFile)AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac");
                // Entry 1 is changed only in memory, so that getting 2000 back afterwards proves
                // the value came from the flash.
                biasTable[1] = 2400;
                eeprom.GetCalDataFromFlashToAlignDataSet();
                Assert.Equal(2000, biasTable[1]);
                // The recomputed value equals the first one, so the restored table, not the edited
                // 2400, feeds the calculation.
                Assert.Equal(1500, calibrator.GetCalibrationResult(Request(-3, 10)).ALCModBiasDac);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                // Runs even when an assert fails, so the next test can start a fresh rig.
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ComputesDacCodesAndAttenuatorsForACwState()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                CWSourceSegmentInfo state = Request(-3, 10);
                CRFSCalibrationResult result = LoadedCalibrator(hwMgr).GetCalibrationResult(state);

                Assert.True(result.IsValid);
                // The requested 10 dB is available, so ActualOpStageAttenuation below comes back
                // unchanged at 10.
                Assert.Equal(1913, result.OutputAttenuator);                  // the 10 dB latch word
                Assert.Equal(10, state.ActualOpStageAttenuation);
                Assert.Equal(1500, result.ALCModBiasDac);
                Assert.Equal(2, result.ALCDetBW);
                Assert.Equal(6001, result.ALCTempCompDac);                    // attenuation row 6
                // lookup power -3000 + 10000 + 605 flatness + 300 system + -50 match - 5000 base
                Assert.Equal(2905, result.ALCRefDac);
                Assert.Equal(73, result.AT3Attenuator);                       // entry 7 plus 3 quarter-dB steps
                Assert.Equal(new[] { 3, 4, 1, 3 }, new[] { result.AT1Attenuator, result.AT2Attenuator,
                    result.TOPSInputAttenuator, result.TOPSOutputAttenuator });
                Assert.Equal(new[] { 116, 155, 16, -16 }, new[] { result.VBLODac, result.QuadDac, result.iqIOffset, result.iqQOffset });
                Assert.Equal(new[] { 72, 63 }, new[] { result.iqIGain, result.iqQGain });
                Assert.Empty(HadsErrorBuilder.Instance.Reports);

                // Above the last table point (3 GHz) the row's last entry is taken, not the next row's first.
                CWSourceSegmentInfo above = Request(-3, 10);
                // Only the frequency differs from the request above. The row stays the same, and
                // its last entry, 6004, is used in place of the 6001 that 550 MHz yields.
                above.RequestedSourceStep.Frequency = 3.2e9;
                Assert.Equal(6004, LoadedCalibrator(hwMgr).GetCalibrationResult(above).ALCTempCompDac);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CachesResultsUntilATableRowChanges()
        {
            HardwareManager hwMgr = Rig.Start("source");
            // The table is fetched before try so that finally can still restore entry 1 if setup
            // or an assert fails.
            IntegerCalFile biasTable = (IntegerCalFile)AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac");
            try
            {
                CRFSCalibrator calibrator = LoadedCalibrator(hwMgr);
                CRFSCalibrationResult first = calibrator.GetCalibrationResult(Request(-3, 10));
                // An identical request returns the very same result object, which shows the result
                // is cached.
                Assert.Same(first, calibrator.GetCalibrationResult(Request(-3, 10)));

                // Editing a row drops the cached result. The new 1600, like 1700 for 2400 in the
                // flash test, fits the midpoint at 550 MHz of entry 0 and entry 1 with entry 0 at
                // 1000: (1000 + 2200) / 2 = 1600.
                biasTable[1] = 2200;
                CRFSCalibrationResult second = calibrator.GetCalibrationResult(Request(-3, 10));
                Assert.NotSame(first, second);
                Assert.Equal(1600, second.ALCModBiasDac);
            }
            finally
            {
                // Puts back the shipped entry, because the table singleton outlives this test.
                biasTable[1] = 2000;
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ChoosesTheAttenuationFromTheLatchTableOrBacksOffAndRefusesWhatNoTableHolds()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                CRFSCalibrator calibrator = LoadedCalibrator(hwMgr);

                // -2: the Src_Atten_Latch row of -3 dBm (17 rows over the -20 dBm base) holds the 12 dB word
                CWSourceSegmentInfo fromLatch = Request(-3, -2);
                CRFSCalibrationResult latched = calibrator.GetCalibrationResult(fromLatch);
                Assert.True(latched.IsValid);
                Assert.Equal(0x7F3, latched.OutputAttenuator);
                Assert.Equal(12, fromLatch.ActualOpStageAttenuation);
                // so do -3.6 dBm with its 300 mdB of system flatness, and -2 dBm less the 1000 mdB low-noise delta
                Assert.Equal(0x7F3, calibrator.GetCalibrationResult(Request(-3.6, -2)).OutputAttenuator);
                CWSourceSegmentInfo lowNoise = Request(-2, -2);
                // Low-noise mode moves the lookup by the 1000 mdB delta, so -2 dBm lands on the
                // same latch row as -3 dBm.
                lowNoise.LowNoiseMode = true;
                Assert.Equal(0x7F3, calibrator.GetCalibrationResult(lowNoise).OutputAttenuator);
                Assert.Equal(12, lowNoise.ActualOpStageAttenuation);

                // 8 dBm through 30 dB asks for more than the 30 dBm lookup range: backed off to 14 dB
                CWSourceSegmentInfo tooHigh = Request(8, 30);
                CRFSCalibrationResult backedOff = calibrator.GetCalibrationResult(tooHigh);
                Assert.True(backedOff.IsValid);
                // The calibrator does not fail here. It lowers the attenuation until the level
                // fits and reports the 14 dB it chose through the state.
                Assert.Equal(14, tooHigh.ActualOpStageAttenuation);
                Assert.Equal(2033, backedOff.OutputAttenuator);
                Assert.Equal(18085, backedOff.ALCRefDac);
                // The back-off above raises no report. This check has to come before the refused
                // request, which does add one.
                Assert.Empty(HadsErrorBuilder.Instance.Reports);

                // 200 dB is more than any table holds. The result is marked invalid and a CALIFAIL
                // report names the cal tables.
                CRFSCalibrationResult refused = calibrator.GetCalibrationResult(Request(-3, 200));
                Assert.False(refused.IsValid);
                Assert.Contains(HadsErrorBuilder.Instance.Reports,
                    r => r.Key == ReportEnumType.CALIFAIL && r.Value.Contains("Invalid CRFS Cal Tables, using defaults"));
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void SourceFlashKeepsTheTablesAndACorruptCopyIsRefused()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("source");
            IntegerCalFile biasTable = (IntegerCalFile)AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac");
            try
            {
                CRFSCalibrator calibrator = LoadedCalibrator(hwMgr);
                CRFSEepromAccess eeprom = (CRFSEepromAccess)hwMgr.GetHardware("CRFSEepromAccess");
                // Writes the shipped tables to flash first, so the later read-back has a known
                // copy to restore.
                eeprom.WriteEepromData();
                Assert.Empty(HadsErrorBuilder.Instance.Reports);

                biasTable[1] = 2400;
                // Without a reload, the edited 2400 already changes the result to 1700, so the
                // calibrator follows the live table.
                Assert.Equal(1700, calibrator.GetCalibrationResult(Request(-3, 10)).ALCModBiasDac);

                eeprom.GetCalDataFromFlashToAlignDataSet();
                Assert.Equal(2000, biasTable[1]);
                Assert.Equal(1500, calibrator.GetCalibrationResult(Request(-3, 10)).ALCModBiasDac);

                SourceApiWrapper source = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
                // Overwrites a single byte of the stored flash data with 0x5A. The stored copy
                // then no longer matches its checksum, and ReadEepromData reports a checksum
                // error.
                source.SourceApi.FlashMemory.Write(new ArraySegment<byte>(new byte[] { 0x5A }), 0x100 + 40);
                eeprom.ReadEepromData();
                Assert.Contains(HadsErrorBuilder.Instance.Reports,
                    r => r.Key == ReportEnumType.UnableToWriteSrcHWFile && r.Value.Contains("checksum error"));
            }
            finally
            {
                biasTable[1] = 2000;
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReservesTriggerLinesForTheSourceAndReleasesThem()
        {
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                SigGenTrigger trigger = (SigGenTrigger)hwMgr.GetHardware("SigGenTrigger");
                SourceApiWrapper source = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
                SigGenBaseConfig config = new SigGenBaseConfig();
                // External trigger in with negative polarity. The polarity later shows up as
                // TrigEdge 1 on the TX FPGA.
                config.ExtTrigInUsed = true;
                config.TrigInPolarity = TriggerSlope.Negative;
                CWSourceSegmentInfo segment = Request(-3, 10);
                segment.RequestedSourceStep.TriggerSource = CRFSTriggerSource.External;
                // Both outputs are requested, so a shared card-cage line must also be reserved for
                // the trigger out.
                segment.RequestedSourceStep.TriggerOut = CRFSTriggerOutput.Both;
                config.SourceSegmentInfoList.Add(segment);

                // The order matters here: Init reserves the lines, Setup routes the source's
                // input, and SetTriggerOut then sets the output muxes on the reserved out line.
                trigger.InitTrigInTrigOut(config);
                trigger.SetupTrigger(config);
                trigger.SetTriggerOut();

                SharedTriggerManager manager = SharedTriggerManager.Instance;
                // The input is taken by user name from the shared manager, and the output line is
                // kept on the trigger object itself.
                Assert.Equal(SharedCardCageTrigger.TRIG_1, manager.GetSCCTByUserName(SigGenTrigger.SigGenTrigIn));
                Assert.Equal(SharedCardCageTrigger.TRIG_2, trigger.SharedCCTrigOutLine);
                Assert.Equal(2ul, hwMgr.GetLatch("DifCardCageTrig1Mux_0").Value);       // external trigger 2 in
                Assert.Equal(1ul, hwMgr.GetLatch("DifCardCageTrig1Enable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("DifCardCageTrig2Enable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("SrccTrig2OutMux_0").Value);
                Assert.Equal(4ul, hwMgr.GetLatch("DifRearPanelTriggerOutput2_0").Value);  // card cage trigger 2 out
                Assert.Equal(2ul, hwMgr.GetLatch("FeMPAAuxIn1TriggerSource_0").Value);
                Assert.Equal(Agilent.CommonBaseband.HWControl.Source.ExternalTrigger.CardCageTrigger1, source.SourceApi.ExternalTriggerSelect);
                Assert.Equal(1, source.SourceApi.TxFpga.SyncControl.TrigEdge);
                Assert.Equal(1, source.SourceApi.TriggerGenerator[0].Mask.TrigMark);

                // Shutdown hands both user names back to the manager as UNKNOWN and clears the two
                // card-cage enables.
                trigger.ShutdownTrigger();
                Assert.Equal(SharedCardCageTrigger.UNKNOWN, manager.GetSCCTByUserName(SigGenTrigger.SigGenTrigIn));
                Assert.Equal(SharedCardCageTrigger.UNKNOWN, manager.GetSCCTByUserName(SigGenTrigger.SigGenTrigOut));
                Assert.Equal(0ul, hwMgr.GetLatch("DifCardCageTrig1Enable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("DifCardCageTrig2Enable_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void RoutesAUserDataMarkWithItsPolarityAndSendsASoftwareTriggerOnlyInKeyMode()
        {
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                SigGenTrigger trigger = (SigGenTrigger)hwMgr.GetHardware("SigGenTrigger");
                var api = ((SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper")).SourceApi;
                SigGenBaseConfig config = new SigGenBaseConfig();
                CWSourceSegmentInfo segment = Request(-3, 10);
                segment.RequestedSourceStep.TriggerOut = CRFSTriggerOutput.Sync;
                // A user-defined selection routes the data mark chosen by
                // UserDefinedDataMarkRouting to the Sync output.
                segment.RequestedSourceStep.TriggerOutSelection = CRFSTriggerOutSelection.UserDefined;
                segment.RequestedSourceStep.UserDefinedDataMarkRouting = 3;
                segment.RequestedSourceStep.MarkerPolarity = 0x4;             // data mark 3 active low
                config.SourceSegmentInfoList.Add(segment);

                trigger.InitTrigInTrigOut(config);
                trigger.SetupTrigger(config);                                    // free run sets the output at once

                // The mask value 4 and the Invert flag below carry the chosen mark and its
                // active-low polarity.
                Assert.Equal(4, api.TriggerGenerator[0].Mask.DataMark);
                Assert.True(api.TriggerGenerator[0].Level);
                Assert.Equal(0, api.TriggerGenerator[0].Stretch);
                Assert.True(api.TriggerGenerator[0].Invert);
                // SetupTrigger with the default free-run source writes this control register at
                // once, with no separate SetTriggerOut call.
                Assert.Equal(2, api.ReadUserRegister((int)SigGenDspReg.TriggerCtlReg));

                trigger.SwTrigger();                                             // free run: nothing is sent
                Assert.Equal(0, api.TxFpga.Command.Read());

                trigger.SetupTrigger(CRFSTriggerSource.Key);
                // The status register is set to FreeTrigAccept before the software trigger. In key
                // mode the Start command then appears in the TX command register.
                api.TxFpga.Status.Write((int)SourceState.FreeTrigAccept);
                trigger.SwTrigger();
                Assert.Equal((int)Agilent.CommonBaseband.HWControl.Source.SourceCmd.Start, api.TxFpga.Command.Read());
                trigger.ShutdownTrigger();
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void ReadsSourceStatusOnlyWhileTheControlStreamIsOff()
        {
            HardwareManager hwMgr = Rig.Start("source");
            try
            {
                SourceApiWrapper source = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
                // Run is set on the simulated status register so that a status read has something
                // to show.
                source.SourceApi.TxFpga.Status.Run = true;

                // While the control stream is on, StatusString returns an empty string and does
                // not read the registers.
                source.SetControlStreamMode(true);
                Assert.Equal("", source.StatusString());
                source.SetControlStreamMode(false);
                // Once the stream is off, the same status appears as a "name : value" line.
                Assert.Contains("Run : True\n", source.StatusString());
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
