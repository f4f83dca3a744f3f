using System;
using System.Linq;
using Agilent.Physics;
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
    }
}
