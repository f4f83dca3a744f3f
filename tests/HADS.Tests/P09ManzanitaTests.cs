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
    /// <summary>J22: the Manzanita register map and image API.</summary>
    public class P09ManzanitaTests
    {
        private static byte[] LatchBytes(HardwareManager hwMgr, string name, int count)
        {
            byte[] bytes = new byte[count];
            Assert.True(hwMgr.GetLatch(name).Get(bytes));
            return bytes;
        }

        [Fact]
        public void ImageLoadsAndRegisterFieldsReachTheLatchOnSynchronize()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("j22");
            ManzanitaImageApi image = (ManzanitaImageApi)hwMgr.GetHardware("ManzanitaImageApi");
            DisturbanceGenerationRegister distGen = (DisturbanceGenerationRegister)hwMgr.GetHardware("ManzanitaDisturbanceGenerationRegister");

            Assert.True(image.LoadImageFromEeprom());
            Assert.Equal(ManzanitaImageApi.ManzanitaImageApiStates.Idle, image.CurrentState);
            Assert.Equal(6ul, hwMgr.GetLatch("ManzImageCmd_0").Value);

            distGen.DitherEnable.Assert = Enable.On;                  // bit 0
            distGen.ChopCode.Value = 0xB;                             // bits 2..5
            distGen.DdacCode.Items[0].Value = 0xABC;                  // bits 32..43
            distGen.CmosThreshDitherCode.Items[1].Value = 0xF;        // bits 62..65, across two bytes
            distGen.CmosThreshDitherEn.Items[1].Assert = Enable.On;   // bit 57, beside the code
            Assert.Equal(new byte[16], LatchBytes(hwMgr, "ManzDistGen_0", 16));

            distGen.Synchronize();

            byte[] expected = { 0, 0, 0, 0, 0, 0, 0, 0x03, 0xC2, 0, 0x0A, 0xBC, 0, 0, 0, 0x2D };
            Assert.Equal(expected, LatchBytes(hwMgr, "ManzDistGen_0", 16));
            Assert.Equal(expected, LatchBytes(hwMgr, "ManzDistGenShadow_0", 16));
            Assert.Equal(0xFu, distGen.CmosThreshDitherCode.Items[1].Value);
            Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);
        }

        [Fact]
        public void FieldsReadBackHardwareSignedValuesAndSplitLatches()
        {
            HardwareManager hwMgr = Rig.Start("j22");
            DisturbanceGenerationRegister distGen = (DisturbanceGenerationRegister)hwMgr.GetHardware("ManzanitaDisturbanceGenerationRegister");
            CmosPipelineCoefficientsArr pipeline = (CmosPipelineCoefficientsArr)hwMgr.GetHardware("ManzanitaCmosPipelineCoefficientsArr");
            FrontEndRegister frontEnd = (FrontEndRegister)hwMgr.GetHardware("ManzanitaFrontEndRegister");

            // With nothing pending, Synchronize takes the hardware's value into the buffer.
            distGen.ChopCode.Value = 0xB;
            distGen.Synchronize();
            hwMgr.GetLatch("ManzDistGen_0").Set(1, new byte[] { 0x01 }, 15);
            distGen.Synchronize();
            Assert.Equal(0u, distGen.ChopCode.Value);
            Assert.Equal(Enable.On, distGen.DitherEnable.Assert);

            // Signed fixed point: two's complement in the field's bits, scaled by 2^FractionalBits.
            CmosPipelineCoefficients coefficients = pipeline.Items[0];
            coefficients.Gain.FloatValue = -1.25;
            coefficients.Offset.FloatValue = -3.25;
            coefficients.Coeffs.Items[1].FloatValue = 0.5;
            pipeline.Synchronize();
            Assert.Equal(new byte[] { 0x20, 0, 0xF3, 0xEC }, LatchBytes(hwMgr, "ManzCmosPipeline0_0", 4));
            Assert.Equal(-1.25, coefficients.Gain.FloatValue);
            Assert.Equal(-3.25, coefficients.Offset.FloatValue);
            Assert.Equal(7.9375, coefficients.Gain.Max);
            Assert.Equal(-8.0, coefficients.Gain.Min);

            // Coarse/fine pair: the fine latch takes the low FineBits, the coarse latch the rest.
            frontEnd.ChargeCompAdj.Value = 0x2A7;
            Assert.Equal(0x2Aul, hwMgr.GetLatch("ManzChargeCompCoarse_0").Value);
            Assert.Equal(0x7ul, hwMgr.GetLatch("ManzChargeCompFine_0").Value);
            Assert.Equal(0x2A7u, frontEnd.ChargeCompAdj.Value);
            Assert.Equal(1023u, frontEnd.ChargeCompAdj.Max);
            frontEnd.ChargeCompAdj.Value = 0x7A7;                    // bit 10 is past the pair
            Assert.Equal(0x3A7u, frontEnd.ChargeCompAdj.Value);
        }

        [Fact]
        public void FloatFieldTakesTheSmallestExponentThatFitsAndClampsBeyondRange()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("j22");
            RadixConverterControlRegister radix = ((RadixConverterControlRegisterArr)hwMgr.GetHardware("ManzanitaRadixConverterControlRegisterArr")).Items[0];
            FloatLatchHelper ditherMult = radix.DitherMultCoeffFloat;

            ditherMult.FloatValue = 3.3;                 // fits at exponent 0: 3.3 * 16 rounds to 53
            Assert.Equal(0ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            Assert.Equal(53ul, hwMgr.GetLatch("ManzRadixDitherMult0_0").Value);
            Assert.Equal(3.3125, ditherMult.FloatValue);

            ditherMult.FloatValue = 100;                 // 12.5 * 2^3
            Assert.Equal(3ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            Assert.Equal(200ul, hwMgr.GetLatch("ManzRadixDitherMult0_0").Value);
            Assert.Equal(100.0, ditherMult.FloatValue);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);

            ditherMult.FloatValue = 5000;                // 39.06 * 2^7 does not fit: clamped to 15 * 2^7
            Assert.Equal(7ul, hwMgr.GetLatch("ManzRadixGainScale0_0").Value);
            Assert.Equal(1920.0, ditherMult.FloatValue);
            Assert.Equal(ditherMult.Max, ditherMult.FloatValue);
            Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Key == ManzanitaErrorEnums.ErrorType &&
                r.Value == "FloatLatchHelper::set_FloatValue - value out of range at 39.0625, coercing to 15");
        }

        [Fact]
        public void ImageLoadFailsOnABoardErrorAndWhenTheStateMachineStaysBusy()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("j22");
            ManzanitaImageApi image = (ManzanitaImageApi)hwMgr.GetHardware("ManzanitaImageApi");

            hwMgr.GetLatch("ManzImageError_0").Set((byte)PSoCStandardErrorCodes.SPC_Command_Failed);
            Assert.False(image.LoadImageFromEeprom());
            Assert.Equal("ManzanitaImageApi.LoadImageFromEeprom() - Load operation did not complete successfully. The following error was reported: SPC_Command_Failed",
                HadsErrorBuilder.Instance.Reports.Single().Value);

            // A busy state machine gets an abort; when it never goes idle the load is not issued.
            hwMgr.GetLatch("ManzImageCmd_0").Set((byte)0xFF);
            hwMgr.GetLatch("ManzImageState_0").Set((byte)ManzanitaImageApi.ManzanitaImageApiStates.Read_Write);
            Assert.False(image.LoadImageFromEeprom());
            Assert.Equal((ulong)ManzanitaImageApi.ManzanitaImageApiCommands.Abort, hwMgr.GetLatch("ManzImageCmd_0").Value);
            Assert.EndsWith("failed to reach idle state. Cannot execute load operation", HadsErrorBuilder.Instance.Reports.Last().Value);
        }

        [Fact]
        public void TestPointSelectsBusSliceAndMuxAndReadsTheVoltmeterLessItsZero()
        {
            HardwareManager hwMgr = Rig.Start("j22");
            ManzanitaTestPoint testPoint = (ManzanitaTestPoint)hwMgr.GetHardware("ManzanitaTestPoint");
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)1200);
            hwMgr.GetLatch("Aif255VmNegative_0").Set((UInt16)0xFE0C);          // -500 counts

            double positive, negative;
            testPoint.Read(ManzanitaVoltageTestSelectA1.DDAC_BJT_Bias, 16, out positive, out negative);
            Assert.Equal((ulong)Aif255DualVoltmeterMux.vTestA1, hwMgr.GetLatch("Aif255VmMux_0").Value);
            Assert.Equal(16ul, hwMgr.GetLatch("Aif255VmAverages_0").Value);
            Assert.Equal(0x80ul, hwMgr.GetLatch("ManzTestSlice_0").Value);    // the A buses use slice 8
            Assert.Equal(4ul, hwMgr.GetLatch("ManzTestA1_0").Value);
            Assert.Equal(1.2, positive, 12);
            Assert.Equal(-0.5, negative, 12);

            // Another mux input first clears every bus; X selects are one-hot and slice 3 is bit 2.
            testPoint.Read(ManzanitaVoltageTestSelectX1.VDD12_Stage01to02Bias, 4, 3, out positive, out negative);
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestA1_0").Value);
            Assert.Equal(0x4ul, hwMgr.GetLatch("ManzTestX1_0").Value);
            Assert.Equal(0x4ul, hwMgr.GetLatch("ManzTestSlice_0").Value);
            Assert.Equal((ulong)Aif255DualVoltmeterMux.vTestX1, hwMgr.GetLatch("Aif255VmMux_0").Value);

            // Aligned with every bus open, the voltmeter takes that reading as its zero.
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)10);
            hwMgr.GetLatch("Aif255VmNegative_0").Set((UInt16)0xFFFE);
            testPoint.AlignDualVoltMeter(8);
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestX1_0").Value);
            Assert.Equal(0ul, hwMgr.GetLatch("ManzTestSlice_0").Value);
            hwMgr.GetLatch("Aif255VmPositive_0").Set((UInt16)510);
            testPoint.Read(ManzanitaVoltageTestSelectX1.VDD12_Stage01to02Bias, 4, 3, out positive, out negative);
            Assert.Equal(0.5, positive, 12);
            Assert.Equal(0.0, negative, 12);
        }

        [Fact]
        public void CoefficientsCompensatorWritesTheCalibratedOrTheDefaultSlotOfEachGroup()
        {
            HadsErrorBuilder.Instance.Clear();
            HardwareManager hwMgr = Rig.Start("j22c");
            try
            {
                ManzanitaCoefficientsCompensator compensator = (ManzanitaCoefficientsCompensator)hwMgr.GetHardware("ManzanitaCoefficientsCompensator");
                LCAndSHFControlRegisterArr lcShfArr = (LCAndSHFControlRegisterArr)hwMgr.GetHardware("ManzanitaLCAndSHFControlRegisterArr");
                LCAndSHFControlRegister lcShf = lcShfArr.Items[0];
                CmosPipelineCoefficients pipeline = ((CmosPipelineCoefficientsArr)hwMgr.GetHardware("ManzanitaCmosPipelineCoefficientsArr")).Items[0];
                FlashAdcStageCoefficients flash = ((FlashAdcStageCoefficientsArr)hwMgr.GetHardware("ManzanitaFlashAdcStageCoefficientsArr")).Items[0];
                RadixConverterStaticCoefficients radix = ((RadixConverterStaticCoefficientsArr)hwMgr.GetHardware("ManzanitaRadixConverterStaticCoefficientsArr")).Items[0];
                BasicCalFile coefficients = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcCoefficients");
                byte[] before = LatchBytes(hwMgr, "ManzLcShf0_0", 9);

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
                Assert.Equal(new[] { 0.125, 0.125 }, flash.Coeffs.Items.Select(c => c.FloatValue));
                Assert.Empty(HadsErrorBuilder.Instance.Reports);
            }
            finally
            {
                hwMgr.ShutdownHardware();      // takes the handler off the shared cal file
            }
        }
    }
}
