/*
 * Checks the preamp gain objects against their latches and cal records. Setting a gain in dB
 * writes latch bits, and the capabilities container publishes each preamp's minimum, maximum and
 * step. The economy microwave preamp drives a high and a low switch, and its P2 variant writes the
 * inverse codes. The microwave preamp's EEPROM records round-trip with rounding to two decimals
 * and a checksum. Table builds the cal files these records are written from and read into.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>RF and microwave preamps.</summary>
    public class PreampTests
    {
        [Fact]
        public void RFPreampSwitchesOnAndOffAndThePreampsPublishTheirLimits()
        {
            HardwareManager hwMgr = Rig.Start("preamps");
            Gain rf = (Gain)hwMgr.GetHardware("RFPreampGain");
            FECapabilitiesContainer caps = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");

            // 20 dB sets latch RFPreamp_0 to 1; 0 dB clears it again.
            rf.CurrentValueInDB = 20;
            Assert.Equal(1ul, hwMgr.GetLatch("RFPreamp_0").Value);
            Assert.Equal(20.0, rf.CurrentValueInDB);
            rf.CurrentValueInDB = 0;
            Assert.Equal(0ul, hwMgr.GetLatch("RFPreamp_0").Value);

            // The order is minimum, maximum and step, first for the RF preamp and then for the
            // microwave preamp; each step equals its maximum.
            Assert.Equal(new[] { 0.0, 20.0, 20.0, 0.0, 35.0, 35.0 }, new[] {
                caps.RFPreampMinInDB, caps.RFPreampMaxInDB, caps.RFPreampStepInDB,
                caps.UWPreampMinInDB, caps.UWPreampMaxInDB, caps.UWPreampStepInDB });
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
        }

        [Fact]
        public void EconomyMicrowavePreampDrivesBothSwitchesAndTheP2BoardInverts()
        {
            HardwareManager hwMgr = Rig.Start("preamps");
            DoubleSwitchPreampGain econ = (DoubleSwitchPreampGain)hwMgr.GetHardware("EconUWPreamp");
            DoubleSwitchPreampGain p2 = (DoubleSwitchPreampGain)hwMgr.GetHardware("EconUWPreampP2");
            Assert.Equal(3, p2.GetLatchValue());                          // Init: off, which is 0x3 on P2

            econ.CurrentValueInDB = 20;
            p2.CurrentValueInDB = 20;
            // At 20 dB the economy preamp sets both its switches to 1, while P2 sets both to 0.
            Assert.Equal(new ulong[] { 1, 1, 0, 0 }, new[] {
                hwMgr.GetLatch("EconUWPreampHigh_0").Value, hwMgr.GetLatch("EconUWPreampLow_0").Value,
                hwMgr.GetLatch("EconUWPreampP2High_0").Value, hwMgr.GetLatch("EconUWPreampP2Low_0").Value });
            Assert.Equal(20.0, econ.CurrentValueInDB);
            Assert.Equal(20.0, p2.CurrentValueInDB);

            econ.CurrentValueInDB = 0;
            // At 0 dB the economy preamp's latch code reads back as 0.
            Assert.Equal(0, econ.GetLatchValue());
            econ.SetLatchValue(2, false);                                  // not a code of the map: ignored
            Assert.Equal(0, econ.GetLatchValue());
        }

        [Fact]
        public void MicrowaveInputSwitchRecordsComeBackFromEepromAndABadChecksumIsRefused()
        {
            HardwareManager hwMgr = Rig.Start("preamps");
            UWPreampGain uw = (UWPreampGain)hwMgr.GetHardware("UWPreampGain");

            // Record 206 holds two values, 233 holds four and 234 holds 121, with index 0 left at
            // 0 and index i set to i*0.25-3 (i=1 gives -2.75, i=120 gives 27).
            uw.WriteCalFile(206, Table(0.0, 1.234));
            uw.WriteCalFile(233, Table(0.0, 25.5, -1.236, 2.0));
            double[] generic = new double[121];
            for (int i = 1; i <= 120; i++)
                generic[i] = i * 0.25 - 3;
            uw.WriteCalFile(234, Table(generic));

            // Index 0 is prefilled with 9.0 so the read must overwrite it for the 0.0 assert to
            // pass.
            BasicCalFile offset = Table(9.0, 0.0);
            BasicCalFile pretest = Table(9.0, 0.0, 0.0, 0.0);
            BasicCalFile genericBack = Table(new double[121]);
            uw.ReadCalFile(206, offset);
            uw.ReadCalFile(233, pretest);
            uw.ReadCalFile(234, genericBack);
            // Values come back rounded to two decimals: 1.234 becomes 1.23 and -1.236 becomes
            // -1.24. The quarter steps in record 234 round to themselves.
            Assert.Equal(new[] { 0.0, 1.23 }, new[] { offset.GetValue(0), offset.GetValue(1) });
            Assert.Equal(new[] { 0.0, 25.5, -1.24, 2.0 }, new[] { pretest.GetValue(0), pretest.GetValue(1), pretest.GetValue(2), pretest.GetValue(3) });
            Assert.Equal(generic[1], genericBack.GetValue(1));
            Assert.Equal(generic[120], genericBack.GetValue(120));

            // The four bytes behind record 206 are read, the low bit of the last byte is flipped
            // and the bytes are written back, so the next read fails its checksum.
            byte[] raw = new byte[4];
            uw.InputSwitchDetectorOffsetAdjustLatch.Get(4, raw);
            raw[3] ^= 1;
            uw.InputSwitchDetectorOffsetAdjustLatch.Set(4, raw);
            Exception e = Assert.Throws<Exception>(() => uw.ReadCalFile(206, offset));
            Assert.Contains("Checksum failure", e.Message);
            // Three values do not fit the two that record 206 holds, so the write is refused with
            // a count error.
            e = Assert.Throws<Exception>(() => uw.WriteCalFile(206, Table(0.0, 1.0, 2.0)));
            Assert.Contains("count error", e.Message);
        }

        /// <summary>
        /// Puts each argument at the index of its position, so Table(a, b) holds a at 0 and b at 1.
        /// </summary>
        private static BasicCalFile Table(params double[] values)
        {
            BasicCalFile file = new BasicCalFile();
            for (int i = 0; i < values.Length; i++)
                file.SetValue(i, values[i], false);
            return file;
        }
    }
}
