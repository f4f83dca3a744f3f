/*
 * Tests the Manzanita ADC register map built by Rig.Start. Register field objects stage values in
 * a buffer, and Synchronize pushes them to their byte latches or, with nothing staged, reads the
 * latch back. Image, test-point, compensator and ADC objects write their latches as their members
 * are set. LatchBytes checks byte layouts, and the HadsErrorBuilder singleton collects reports,
 * which tests clear first and then expect empty or to hold given messages. Compensators take their
 * values from shared cal files, so tests that edit those files restore the rows with SetValue in
 * finally blocks, where they also call ShutdownHardware.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using HADS.Manzanita;
using Xunit;

namespace HADS.Tests
{
    /// <summary>The Manzanita register map and image API.</summary>
    public class ManzanitaTests
    {
        /// <summary>
        /// Reads count bytes of a latch, asserting that Get succeeded so a failed read stops the
        /// test instead of comparing an untouched zero array.
        /// </summary>
        private static byte[] LatchBytes(HardwareManager hwMgr, string name, int count)
        {
            byte[] bytes = new byte[count];
            Assert.True(hwMgr.GetLatch(name).Get(bytes));
            return bytes;
        }

        [Fact]
        public void ImageLoadsAndRegisterFieldsReachTheLatchOnSynchronize()
        {
            // Cleared first so the empty-report checks at the end see only this test's reports.
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanita");
            ManzanitaImageApi image = (ManzanitaImageApi)hwMgr.GetHardware("ManzanitaImageApi");
            DisturbanceGenerationRegister distGen = (DisturbanceGenerationRegister)hwMgr.GetHardware("ManzanitaDisturbanceGenerationRegister");

            Assert.True(image.LoadImageFromEeprom());
            Assert.Equal(ManzanitaImageApi.ManzanitaImageApiStates.Idle, image.CurrentState);
            // After the load, the image command latch is expected to hold 6.
            Assert.Equal(6ul, hwMgr.GetLatch("ManzImageCmd_0").Value);

            distGen.DitherEnable.Assert = Enable.On;                  // bit 0
            distGen.ChopCode.Value = 0xB;                             // bits 2..5
            distGen.DdacCode.Items[0].Value = 0xABC;                  // bits 32..43
            distGen.CmosThreshDitherCode.Items[1].Value = 0xF;        // bits 62..65, across two bytes
            distGen.CmosThreshDitherEn.Items[1].Assert = Enable.On;   // bit 57, beside the code
            // The field setters only staged their values: all 16 latch bytes are still zero before
            // Synchronize.
            Assert.Equal(new byte[16], LatchBytes(hwMgr, "ManzDistGen_0", 16));

            distGen.Synchronize();

            // Byte 15 holds bits 0 to 7, so each earlier byte holds the next eight bits. Byte 15 =
            // 0xB << 2 | 1 = 0x2D. DdacCode 0xABC puts 0xBC in byte 11 and 0x0A in byte 10. The
            // dither code's bits 62 and 63 give 0xC0 in byte 8, and with bit 57 (0x02) that byte
            // is 0xC2. Its bits 64 and 65 give 0x03 in byte 7.
            byte[] expected = { 0, 0, 0, 0, 0, 0, 0, 0x03, 0xC2, 0, 0x0A, 0xBC, 0, 0, 0, 0x2D };
            Assert.Equal(expected, LatchBytes(hwMgr, "ManzDistGen_0", 16));
            // The shadow latch receives the same bytes as the register latch.
            Assert.Equal(expected, LatchBytes(hwMgr, "ManzDistGenShadow_0", 16));
            // Reading the code back joins its four bits across bytes 7 and 8 into 0xF.
            Assert.Equal(0xFu, distGen.CmosThreshDitherCode.Items[1].Value);
            Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);
        }

        [Fact]
        public void FieldsReadBackHardwareSignedValuesAndSplitLatches()
        {
            HardwareManager hwMgr = Rig.Start("manzanita");
            DisturbanceGenerationRegister distGen = (DisturbanceGenerationRegister)hwMgr.GetHardware("ManzanitaDisturbanceGenerationRegister");
            CmosPipelineCoefficientsArr pipeline = (CmosPipelineCoefficientsArr)hwMgr.GetHardware("ManzanitaCmosPipelineCoefficientsArr");
            FrontEndRegister frontEnd = (FrontEndRegister)hwMgr.GetHardware("ManzanitaFrontEndRegister");

            // With nothing pending, Synchronize takes the hardware's value into the buffer.
            distGen.ChopCode.Value = 0xB;
            // This first Synchronize pushes the staged chop code, so the buffer has nothing
            // pending afterwards.
            distGen.Synchronize();
            // The latch is changed directly so that byte 15 holds 0x01: bit 0 is set and chop bits
            // 2 to 5 are clear.
            hwMgr.GetLatch("ManzDistGen_0").Set(1, new byte[] { 0x01 }, 15);
            distGen.Synchronize();
            // The second Synchronize pulled byte 15 into the buffer, replacing the 0xB written
            // earlier.
            Assert.Equal(0u, distGen.ChopCode.Value);
            Assert.Equal(Enable.On, distGen.DitherEnable.Assert);

            // Signed fixed point: two's complement in the field's bits, scaled by 2^FractionalBits.
            CmosPipelineCoefficients coefficients = pipeline.Items[0];
            coefficients.Gain.FloatValue = -1.25;
            coefficients.Offset.FloatValue = -3.25;
            coefficients.Coeffs.Items[1].FloatValue = 0.5;
            pipeline.Synchronize();
            // Gain: −1.25 × 2^4 = −20, which is 0xEC in the last byte. Offset: −3.25 × 4 = −13,
            // which is 0xF3. Coeffs[1] = 0.5 shows up as 0x20 in byte 0.
            Assert.Equal(new byte[] { 0x20, 0, 0xF3, 0xEC }, LatchBytes(hwMgr, "ManzCmosPipeline0_0", 4));
            Assert.Equal(-1.25, coefficients.Gain.FloatValue);
            Assert.Equal(-3.25, coefficients.Offset.FloatValue);
            // The range −8 to 7.9375 is −128/16 to 127/16: an 8-bit two's-complement field with 4
            // fractional bits.
            Assert.Equal(7.9375, coefficients.Gain.Max);
            Assert.Equal(-8.0, coefficients.Gain.Min);

            // Coarse/fine pair: the fine latch takes the low FineBits, the coarse latch the rest.
            frontEnd.ChargeCompAdj.Value = 0x2A7;
            // Worked example: 0x2A7 >> 4 = 0x2A goes to the coarse latch, and 0x2A7 & 0xF = 0x7
            // goes to the fine latch, so FineBits is 4 here.
            Assert.Equal(0x2Aul, hwMgr.GetLatch("ManzChargeCompCoarse_0").Value);
            Assert.Equal(0x7ul, hwMgr.GetLatch("ManzChargeCompFine_0").Value);
            Assert.Equal(0x2A7u, frontEnd.ChargeCompAdj.Value);
            // The pair spans 10 bits, so the maximum is 2^10 − 1 = 1023.
            Assert.Equal(1023u, frontEnd.ChargeCompAdj.Max);
            frontEnd.ChargeCompAdj.Value = 0x7A7;                    // bit 10 is past the pair
            // 0x7A7 & 0x3FF = 0x3A7, so bit 10 is dropped and not carried into either latch.
            Assert.Equal(0x3A7u, frontEnd.ChargeCompAdj.Value);
        }

        /// <summary>
        /// The float field stores a mantissa and a power-of-two exponent in two latches, taking the
        /// smallest exponent whose mantissa fits. A value too large for the top exponent is clamped
        /// and reported.
        /// </summary>
        [Fact]
        public void FloatFieldTakesTheSmallestExponentThatFitsAndClampsBeyondRange()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanita");
            RadixConverterControlRegister radix = ((RadixConverterControlRegisterArr)hwMgr.GetHardware("ManzanitaRadixConverterControlRegisterArr")).Items[0];
            FloatLatchHelper ditherMult = radix.DitherMultCoeffFloat;

            ditherMult.FloatValue = 3.3;                 // fits at exponent 0: 3.3 * 16 rounds to 53
            // The gain-scale latch holds the exponent, and the dither-multiplier latch holds the
            // mantissa in sixteenths.
            Assert.Equal(0ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            Assert.Equal(53ul, hwMgr.GetLatch("ManzRadixDitherMult0_0").Value);
            // 53 / 16 = 3.3125: reading back returns the rounded value, not 3.3.
            Assert.Equal(3.3125, ditherMult.FloatValue);

            ditherMult.FloatValue = 100;                 // 12.5 * 2^3
            Assert.Equal(3ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            // 100 / 2^2 = 25 does not fit, but 100 / 2^3 = 12.5 does. Then 12.5 × 16 = 200 is
            // stored exactly.
            Assert.Equal(200ul, hwMgr.GetLatch("ManzRadixDitherMult0_0").Value);
            Assert.Equal(100.0, ditherMult.FloatValue);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);

            ditherMult.FloatValue = 5000;                // 39.06 * 2^7 does not fit: clamped to 15 * 2^7
            Assert.Equal(7ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            Assert.Equal(1920.0, ditherMult.FloatValue);
            // The clamped value 15 × 2^7 = 1920 equals the field's Max.
            Assert.Equal(ditherMult.Max, ditherMult.FloatValue);
            // The report quotes 5000 / 2^7 = 39.0625, the mantissa that did not fit.
            Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Key == ManzanitaErrorEnums.ErrorType &&
                r.Value == "FloatLatchHelper::set_FloatValue - value out of range at 39.0625, coercing to 15");
        }

        [Fact]
        public void ImageLoadFailsOnABoardErrorAndWhenTheStateMachineStaysBusy()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanita");
            ManzanitaImageApi image = (ManzanitaImageApi)hwMgr.GetHardware("ManzanitaImageApi");

            // Setting the error latch before the load makes the load return false with a single
            // report naming the code.
            hwMgr.GetLatch("ManzImageError_0").Set((byte)PSoCStandardErrorCodes.SPC_Command_Failed);
            Assert.False(image.LoadImageFromEeprom());
            Assert.Equal("ManzanitaImageApi.LoadImageFromEeprom() - Load operation did not complete successfully. The following error was reported: SPC_Command_Failed",
                HadsErrorBuilder.Instance.Reports.Single().Value);

            // A busy state machine gets an abort; when it never goes idle the load is not issued.
            hwMgr.GetLatch("ManzImageCmd_0").Set((byte)0xFF);
            // The command latch was set to 0xFF before this. The state latch is then left at
            // Read_Write, so the image never reads as idle.
            hwMgr.GetLatch("ManzImageState_0").Set((byte)ManzanitaImageApi.ManzanitaImageApiStates.Read_Write);
            Assert.False(image.LoadImageFromEeprom());
            // Abort is the last command written, which shows the load command itself was never
            // issued.
            Assert.Equal((ulong)ManzanitaImageApi.ManzanitaImageApiCommands.Abort, hwMgr.GetLatch("ManzImageCmd_0").Value);
            Assert.EndsWith("failed to reach idle state. Cannot execute load operation", HadsErrorBuilder.Instance.Reports.Last().Value);
        }

        [Fact]
        public void TestPointSelectsBusSliceAndMuxAndReadsTheVoltmeterLessItsZero()
        {
            HardwareManager hwMgr = Rig.Start("manzanita");
            ManzanitaTestPoint testPoint = (ManzanitaTestPoint)hwMgr.GetHardware("ManzanitaTestPoint");
            // At 1 mV per count as asserted below, 1200 counts read as 1.2 V.
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)1200);
            // 0xFE0C as a signed 16-bit value is −500, which reads as −0.5 V.
            hwMgr.GetLatch("Aif255VmNegative_0").Set((UInt16)0xFE0C);          // -500 counts

            double positive, negative;
            testPoint.Read(ManzanitaVoltageTestSelectA1.DDAC_BJT_Bias, 16, out positive, out negative);
            Assert.Equal((ulong)Aif255DualVoltmeterMux.vTestA1, hwMgr.GetLatch("Aif255VmMux_0").Value);
            Assert.Equal(16ul, hwMgr.GetLatch("Aif255VmAverages_0").Value);
            Assert.Equal(0x80ul, hwMgr.GetLatch("ManzTestSlice_0").Value);    // the A buses use slice 8
            // Selecting DDAC_BJT_Bias is expected to leave 4 in the A1 select latch.
            Assert.Equal(4ul, hwMgr.GetLatch("ManzTestA1_0").Value);
            Assert.Equal(1.2, positive, 12);
            Assert.Equal(-0.5, negative, 12);

            // Another mux input first clears every bus; X selects are one-hot and slice 3 is bit 2.
            testPoint.Read(ManzanitaVoltageTestSelectX1.VDD12_Stage01to02Bias, 4, 3, out positive, out negative);
            // Switching to the X1 input cleared the A1 select left by the previous read.
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestA1_0").Value);
            Assert.Equal(0x4ul, hwMgr.GetLatch("ManzTestX1_0").Value);
            Assert.Equal(0x4ul, hwMgr.GetLatch("ManzTestSlice_0").Value);
            Assert.Equal((ulong)Aif255DualVoltmeterMux.vTestX1, hwMgr.GetLatch("Aif255VmMux_0").Value);

            // Aligned with every bus open, the voltmeter takes that reading as its zero.
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)10);
            // 0xFFFE is −2 counts: this zero reading is 10 counts on the positive side and −2 on
            // the negative.
            hwMgr.GetLatch("Aif255VmNegative_0").Set((UInt16)0xFFFE);
            // Aligning opens every bus before reading, which is why the X1 and slice latches read
            // 0 afterwards.
            testPoint.AlignDualVoltMeter(8);
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestX1_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestSlice_0").Value);
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)510);
            testPoint.Read(ManzanitaVoltageTestSelectX1.VDD12_Stage01to02Bias, 4, 3, out positive, out negative);
            // The zero is subtracted: (510 − 10) / 1000 = 0.5 V, and (−2 − (−2)) / 1000 = 0 V.
            Assert.Equal(0.5, positive, 12);
            Assert.Equal(0.0, negative, 12);
        }

        [Fact]
        public void CoefficientsCompensatorWritesTheCalibratedOrTheDefaultSlotOfEachGroup()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanitacoef");
            try
            {
                ManzanitaCoefficientsCompensator compensator = (ManzanitaCoefficientsCompensator)hwMgr.GetHardware("ManzanitaCoefficientsCompensator");
                LCAndSHFControlRegisterArr lcShfArr = (LCAndSHFControlRegisterArr)hwMgr.GetHardware("ManzanitaLCAndSHFControlRegisterArr");
                LCAndSHFControlRegister lcShf = lcShfArr.Items[0];
                CmosPipelineCoefficients pipeline = ((CmosPipelineCoefficientsArr)hwMgr.GetHardware("ManzanitaCmosPipelineCoefficientsArr")).Items[0];
                FlashAdcStageCoefficients flash = ((FlashAdcStageCoefficientsArr)hwMgr.GetHardware("ManzanitaFlashAdcStageCoefficientsArr")).Items[0];
                RadixConverterStaticCoefficients radix = ((RadixConverterStaticCoefficientsArr)hwMgr.GetHardware("ManzanitaRadixConverterStaticCoefficientsArr")).Items[0];
                BasicCalFile coefficients = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcCoefficients");
                // The bytes are captured before Synchronize so the next assert can show that
                // Synchronize changed them.
                byte[] before = LatchBytes(hwMgr, "ManzLcShf0_0", 9);

                // Synchronize writes the calibrated slot of every group. The expected floats below
                // are the calibrated values the test expects from the cal file.
                compensator.Synchronize();
                Assert.NotEqual(before, LatchBytes(hwMgr, "ManzLcShf0_0", 9));
                Assert.Equal(2.5, lcShf.LcHd2Float.Items[0].FloatValue);
                Assert.Equal(-1.25, lcShf.LcHd3Float.Items[0].FloatValue);
                Assert.Equal(0.75, pipeline.Offset.FloatValue);
                Assert.Equal(new[] { 1.5, 1.5 }, flash.Coeffs.Items.Select(c => c.FloatValue));
                Assert.Equal(-0.5, radix.StOffset.FloatValue);
                Assert.Equal(3.0, lcShf.ShfDitherFloat.FloatValue);
                Assert.Equal(1.25, lcShf.ShfGainFloat.FloatValue);
                Assert.Equal(-2.25, lcShf.ShfOffsetCorr.FloatValue);

                // Off takes the group's default slot and leaves the other groups; on brings the
                // calibrated value back.
                compensator.ShfGainCompensationState = false;
                compensator.RCCompensationState = false;
                Assert.Equal(1.0, lcShf.ShfGainFloat.FloatValue);
                Assert.Equal(new[] { 1.0, 1.0 }, flash.Coeffs.Items.Select(c => c.FloatValue));
                Assert.Equal(3.0, lcShf.ShfDitherFloat.FloatValue);
                compensator.ShfGainCompensationState = true;
                Assert.Equal(1.25, lcShf.ShfGainFloat.FloatValue);

                // A cal edit reaches the hardware only when its slot is the live one.
                coefficients[8] = 0.25;                  // static RC calibrated: live
                coefficients[7] = 2.0;                   // RC default: live while RC is off
                coefficients[6] = 0.125;                 // RC calibrated: kept for later
                Assert.Equal(0.25, radix.StOffset.FloatValue);
                Assert.Equal(new[] { 2.0, 2.0 }, flash.Coeffs.Items.Select(c => c.FloatValue));
                compensator.RCCompensationState = true;
                // Turning RC back on picks up the 0.125 that was kept while RC was off.
                Assert.Equal(new[] { 0.125, 0.125 }, flash.Coeffs.Items.Select(c => c.FloatValue));
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                // Shutdown is needed even when an assert fails, because the compensator stays
                // subscribed to the shared cal file.
                hwMgr.ShutdownHardware();      // takes the handler off the shared cal file
            }
        }

        /// <summary>
        /// Initialize resets the chip, checks its revision and pushes staged register values. A
        /// powerup Synchronize then writes the calibrated powerup set, whose gear drives the
        /// background calibration.
        /// </summary>
        [Fact]
        public void AdcInitializesAndThePowerupCalibrationReachesItsRegisters()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            try
            {
                ManzanitaAdc adc = (ManzanitaAdc)hwMgr.GetHardware("ManzanitaAdc");
                ManzanitaPowerupCompensator powerup = (ManzanitaPowerupCompensator)hwMgr.GetHardware("ManzanitaPowerupCompensator");
                ManzanitaBackgroundCalibrationCompensator background = (ManzanitaBackgroundCalibrationCompensator)hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator");
                adc.DisturbanceGenerationRegister.ChopCode.Value = 0xB;   // staged in the register buffer

                adc.Initialize();
                Assert.True(adc.Initialized);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzResetN_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzXReset_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzTHLeakageDisable_0").Value);
                Assert.Equal(0x01ul, hwMgr.GetLatch("Aif255ClockPhaseAlignmentControl_0").Value);  // phase sync back on
                Assert.Equal((ulong)ManzanitaRevision.RevisionB, hwMgr.GetLatch("ManzV6ChipId_0").Value);
                // 0x2C = 0xB << 2: the staged chop code reached byte 15 during Initialize, with
                // bit 0 (dither enable) clear.
                Assert.Equal(0x2C, LatchBytes(hwMgr, "ManzDistGen_0", 16)[15]);

                // As the board's power-up does next: the calibrated set of the powerup table, whose
                // gear (track) moves the background calibration to its gear-3 slot.
                powerup.Synchronize();
                // Both dither latches take the powerup table's calibrated 5, the same row the next
                // test restores to 5.
                Assert.Equal(5ul, hwMgr.GetLatch("ManzDacFlIDither0_0").Value);
                Assert.Equal(5ul, hwMgr.GetLatch("ManzDacFlIDither1_0").Value);
                Assert.Equal(0x2Aul, hwMgr.GetLatch("ManzChargeCompCoarse_0").Value);      // 679 = 0x2A7
                Assert.Equal(0x7ul, hwMgr.GetLatch("ManzChargeCompFine_0").Value);
                Assert.Equal(6ul, hwMgr.GetLatch("ManzSpare2NBiasBusControl_0").Value);
                Assert.Equal(ManzanitaGear.track, background.Gear);
                // These are the gear-track (slot 0) values, the same 193 that the next test
                // restores to table row 0.
                Assert.Equal(193ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                Assert.Equal(248ul, hwMgr.GetLatch("ManzBgB0LatBEStgRadix9_0").Value);
                Assert.Equal(24ul, hwMgr.GetLatch("ManzRadixDitherMult0_0").Value);        // 1.5 * 2^4
                Assert.True(adc.BackgroundCalibrationEnable);
                // All seven calibration controller bytes are expected at 0xFF once background
                // calibration is enabled.
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 7), LatchBytes(hwMgr, "ManzCalController_0", 7));
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void BackgroundCalibrationTakesTheApparentGearsSlotAndDefaultsShareSlotThree()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            // Fetched before try so the finally block can restore rows 0 and 3, the IntMaxGain
            // calibrated and default rows edited below.
            BasicCalFile table = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcBackgroundCalibration");
            try
            {
                ManzanitaAdc adc = (ManzanitaAdc)hwMgr.GetHardware("ManzanitaAdc");
                ManzanitaBackgroundCalibrationCompensator background = (ManzanitaBackgroundCalibrationCompensator)hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator");

                background.Synchronize();                           // gear off: slot 3, the defaults
                Assert.Equal(1ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
                Assert.Equal(33ul, hwMgr.GetLatch("ManzBgB0AddSubStgRadix6_0").Value);   // stage 7 (field 32)
                // The slot-3 dither multiplier reads back as 4.5, which is 9 × 2^−4 × 2^3 with the
                // exponent 3 asserted above.
                Assert.Equal(4.5, adc.RadixConverterControlRegisterArr.Items[0].DitherMultCoeff.FloatValue);
                Assert.False(adc.BackgroundCalibrationEnable);

                background.Gear = ManzanitaGear.startup;            // slot 2, every stage and slice
                Assert.Equal(65ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                Assert.True(adc.BackgroundCalibrationEnable);
                // Byte 7 = 0x7F sets its low seven bits.
                Assert.Equal(0x7F, LatchBytes(hwMgr, "ManzDistGen_0", 16)[7]);   // CMOS dither enables 8..14
                background.Gear = ManzanitaGear.track;              // slot 0
                Assert.Equal(193ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);

                // Gears above track clamp to it: no new slot, nothing rewritten.
                hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Set((byte)0);
                background.Gear = ManzanitaGear.size;
                // The 0 written straight to the latch survives, which shows that setting a clamped
                // gear writes nothing.
                Assert.Equal(0ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);

                // Off reads slot 3 whatever the gear; a default edit is then live, a calibrated one waits.
                background.CompensationState = false;
                Assert.Equal(1ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                // With compensation off, slot 3 is live, so the default setter both updates table
                // row 3 and writes the latch.
                background.IntMaxGainDefault = 7;
                Assert.Equal(7ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                Assert.Equal(7u, background.IntMaxGain);
                // Row 0 is the calibrated IntMaxGain slot. Here it changes only the table, because
                // slot 3 is live.
                table[0] = 250;
                Assert.Equal(7ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                background.CompensationState = true;
                Assert.Equal(250ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                background.IntMaxGainDefault = 9;                   // kept in the table only
                Assert.Equal(250ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);
                // The getter keeps the requested gear, size, even though it behaves as track.
                Assert.Equal(ManzanitaGear.size, background.Gear);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                table.SetValue(0, 193, false);
                table.SetValue(3, 1, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void PowerupDefaultsAndTheCoefficientGroupsSwitchWithTheirCompensators()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            BasicCalFile powerupTable = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcPowerup");
            BasicCalFile coefficients = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcCoefficients");
            try
            {
                ManzanitaPowerupCompensator powerup = (ManzanitaPowerupCompensator)hwMgr.GetHardware("ManzanitaPowerupCompensator");
                ManzanitaBackgroundCalibrationCompensator background = (ManzanitaBackgroundCalibrationCompensator)hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator");
                // Writes the calibrated powerup set first, so turning compensation off below has
                // something to switch away from.
                powerup.Synchronize();

                powerup.CompensationState = false;                  // the default of every pair
                Assert.Equal(3ul, hwMgr.GetLatch("ManzDacFlIDither0_0").Value);
                // 512 = 0x200, and 0x200 >> 4 = 0x20 with fine bits 0.
                Assert.Equal(0x20ul, hwMgr.GetLatch("ManzChargeCompCoarse_0").Value);      // 512
                Assert.Equal(0ul, hwMgr.GetLatch("ManzChargeCompFine_0").Value);
                Assert.Equal(4ul, hwMgr.GetLatch("ManzSpare2NBiasBusControl_0").Value);
                // Turning powerup compensation off also sets the background gear to off, which
                // brings slot 3's IntMaxGain of 1.
                Assert.Equal(ManzanitaGear.off, background.Gear);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzBgA0IntMaxGain_0").Value);

                powerup.FlDither = 9;                               // inactive slot: table only
                Assert.Equal(3ul, hwMgr.GetLatch("ManzDacFlIDither0_0").Value);
                powerup.NBiasBusControlDefault = 5;                 // active slot: written
                // Row 7 holds this default, which the finally block restores to 4.
                Assert.Equal(5ul, hwMgr.GetLatch("ManzSpare2NBiasBusControl_0").Value);

                // The SHF timing compensator switches the shared coefficients compensator's group,
                // which only the revision-2 LC/SHF register carries.
                ManzanitaShfTimingCompensator timing = (ManzanitaShfTimingCompensator)hwMgr.GetHardware("ManzanitaShfTimingCompensator");
                // Items2 gives the revision-2 registers, which carry ShfTimingFloat.
                LCAndSHFControlRegisterRev2 lcShf = ((LCAndSHFControlRegisterRev2Arr)hwMgr.GetHardware("ManzanitaLCAndSHFControlRegisterArr")).Items2[0];
                coefficients[17] = -0.75;                           // timing default, not live yet
                Assert.Equal(0.0, lcShf.ShfTimingFloat.FloatValue);
                timing.CompensationState = false;
                // Switching the timing compensator off turns off the coefficients compensator's
                // timing group, which makes row 17's −0.75 default live.
                Assert.False(((ManzanitaCoefficientsCompensator)hwMgr.GetHardware("ManzanitaCoefficientsCompensator")).ShfTimingCompensationState);
                Assert.Equal(-0.75, lcShf.ShfTimingFloat.FloatValue);
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                // Rows 2 and 7 go back to 5 and 4, the FlDither calibrated value and the NBias
                // default read at the start of this test.
                powerupTable.SetValue(2, 5, false);
                powerupTable.SetValue(7, 4, false);
                coefficients.SetValue(17, 0, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void InitializeChecksTheChipRevisionAndTheRevBBypassFollowsItsCalFile()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            // Fetched before try so row 0 can be cleared in finally. Row 1 is already back to 0
            // inside the test.
            BasicCalFile bypass = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255ADCBypassAlignments");
            try
            {
                ManzanitaAdc adc = (ManzanitaAdc)hwMgr.GetHardware("ManzanitaAdc");

                hwMgr.GetLatch("ManzChipId_0").Set((byte)ManzanitaRevision.RevisionA);
                adc.Initialize();
                // RevisionA fails initialization. The V6 chip ID latch stays 0, which shows it is
                // written only on success.
                Assert.False(adc.Initialized);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzV6ChipId_0").Value);
                Assert.Equal(new[] {
                    "ManzanitaAdc.Initialize() - Initialization failed. RevisionA Manzanita version detected, but expected RevisionB. Ensure AIF255 assembly hardware ID is correct",
                    "ManzanitaAdc.Initialize() - Initialization failed. One or more components failed to initialize" },
                    HadsErrorBuilder.Instance.Reports.Select(r => r.Value));

                HadsErrorBuilder.Instance.Clear();
                // Chip ID 3 matches no known revision and gets the version-not-supported message
                // first.
                hwMgr.GetLatch("ManzChipId_0").Set((byte)3);
                adc.Initialize();
                Assert.False(adc.Initialized);
                Assert.Equal("ManzanitaAdc.Initialize() - Initialization failed. Manzanita version not supported.", HadsErrorBuilder.Instance.Reports.First().Value);

                // Only a nonzero item 1 of the cal file turns the alignments off.
                Assert.False(adc.BypassAdcAlignments);
                bypass[0] = 1;
                // Row 0 alone, even when nonzero, does not set the bypass.
                Assert.False(adc.BypassAdcAlignments);
                bypass[1] = 2;
                Assert.True(adc.BypassAdcAlignments);
                bypass[1] = 0;
                Assert.False(adc.BypassAdcAlignments);
            }
            finally
            {
                bypass.SetValue(0, 0, false);
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void CorrelatorModeAndTheBypassesSaveAndRestoreTheirBits()
        {
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            try
            {
                ManzanitaAdcRevB adc = (ManzanitaAdcRevB)hwMgr.GetHardware("ManzanitaAdc");
                // Known bypass values are set before correlator mode, so restoring them afterwards
                // can be checked.
                adc.LcBypass = false;
                adc.ShfBypass = true;

                adc.CorrelatorMode = true;
                // Correlator mode forces the LC bypass on and rewrites the leak, track and
                // chop-flip latches.
                Assert.True(adc.LcBypass);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzTHLeakageDisable_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzFrontEndTh2DisableLeak_0").Value);
                Assert.Equal(3ul, hwMgr.GetLatch("ManzSpare0Th1ForceTrack_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzLfsrChopFlipEn_0").Value);
                Assert.Equal(0x3, LatchBytes(hwMgr, "ManzDistGen_0", 16)[15] & 0x3);   // dither and chop on

                adc.CorrelatorMode = false;                         // the saved bypasses come back
                Assert.False(adc.LcBypass);
                Assert.True(adc.ShfBypass);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzTHLeakageDisable_0").Value);
                Assert.Equal(0ul, hwMgr.GetLatch("ManzSpare0Th1ForceTrack_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzLfsrChopFlipEn_0").Value);

                // Chop filter bypass: every bypass bit, pushed to the latches together.
                adc.ChopFilterBypass = true;
                Assert.True(adc.ChopFilterBypass);
                Assert.Equal(0x01, LatchBytes(hwMgr, "ManzChopFilterUnshared_0", 3)[0]);   // bit 16
                // Clearing one slice's bypass bit is enough to make the getter false, so it
                // reports true only when every bit is set.
                adc.ChopFilterControlRegisterArr.Items[0].SliceRateBypass.Assert = Enable.Off;
                Assert.False(adc.ChopFilterBypass);

                // Glitch-free mode needs both bits; unfreezing alone leaves the filter on.
                adc.GlitchFreeMode = true;
                Assert.Equal(1ul, hwMgr.GetLatch("ManzSpare4FreezeDivider_0").Value);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzSpare4GlitchFilterEn_0").Value);
                adc.FreezeClockDividerStateMachine(false);
                // Unfreezing the divider clears GlitchFreeMode but leaves the glitch filter enable
                // at 1.
                Assert.False(adc.GlitchFreeMode);
                Assert.Equal(1ul, hwMgr.GetLatch("ManzSpare4GlitchFilterEn_0").Value);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }

        [Fact]
        public void DitherAndChopComeFromTheSlicesTapsWithoutSteppingTheLfsr()
        {
            HardwareManager hwMgr = Rig.Start("manzanitaadc");
            try
            {
                ManzanitaAdc adc = (ManzanitaAdc)hwMgr.GetHardware("ManzanitaAdc");
                // The first 20 bits read ahead are the state itself, lowest bit first; 0xF0F0F reads
                // the same both ways round.
                adc.LFSR = new Lfsr(20, 0x90000, 0xF0F0F);
                // Dither and chop are computed from the current state's taps for the given slice
                // and polarity.
                int dither, chop;

                adc.GenerateDitherChop(true, 3, out dither, out chop);
                Assert.Equal(-1075, dither);
                Assert.Equal(0, chop);
                adc.GenerateDitherChop(false, 3, out dither, out chop);
                Assert.Equal(1059, dither);
                adc.GenerateDitherChop(false, 0, out dither, out chop);
                Assert.Equal(-1847, dither);
                // After three calls the state is unchanged, so GenerateDitherChop only reads ahead
                // and never steps the register.
                Assert.Equal(0xF0F0F, adc.LFSR.Current);

                adc.LFSR.Current = 0xFFFFF;                         // every bit set: odd parities
                adc.GenerateDitherChop(true, 3, out dither, out chop);
                Assert.Equal(-7, dither);
                // With every state bit set, chop comes out 1 and dither −7 for slice 3.
                Assert.Equal(1, chop);
            }
            finally
            {
                hwMgr.ShutdownHardware();
            }
        }
    }
}
