using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J14: the YIG filter assemblies that the preselector tuning programs.</summary>
    public class P05YigFilterTests
    {
        [Fact]
        public void BiasBoardConfigRowsProgramTheHeaterRegisters()
        {
            HardwareManager hwMgr = Rig.Start("j14");
            BasicCalFile config = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("CobaltBiasBoardConfig");

            // The alignment library hands every row of the file on, as it does when it loads one.
            foreach (int index in config.Indices)
                config[index] = config[index];

            // Max coil power 0.25 A x 0.25 A x 40 ohm = 2.5 W; heater on power 10 V x 10 V / 50 ohm = 2 W.
            Assert.Equal(1ul, hwMgr.GetLatch("YtfBiasBoardSelect_0").Value);
            Assert.Equal(3ul, hwMgr.GetLatch("YtfHeaterEnable_0").Value);
            Assert.Equal(9ul, hwMgr.GetLatch("YtfHeaterPulseWidth_0").Value);
            Assert.Equal(4ul, hwMgr.GetLatch("YtfHeaterDitherLevel_0").Value);
            Assert.Equal(52429ul, hwMgr.GetLatch("YtfHeaterOnPowerRatio_0").Value);
            Assert.Equal(32768ul, hwMgr.GetLatch("YtfHeaterTargetPower_0").Value);
            ulong coefficient = (ulong)(Math.Pow(2, 17) * (2.0 / (0.25 * 0.25)) * (1.0 / 40 - 1.0 / (40 * (1 + 0.0039 * 32))));
            Assert.Equal(coefficient, hwMgr.GetLatch("YtfHeaterTempCoefficient_0").Value);
            // -0.5 MHz/degC x 1.08 / 250 mA / 82 x 2^27 = -3535, kept as 16 bits.
            Assert.Equal(65536ul - 3535, hwMgr.GetLatch("YtfTempCompSlope_0").Value);
        }

        [Fact]
        public void DriftAndSettlingRamsAreLoadedWordByWord()
        {
            HardwareManager hwMgr = Rig.Start("j14");
            BasicYigFilterAssy yig = (BasicYigFilterAssy)hwMgr.GetHardware("BasicYigFilter");
            ManagedLatch driftAddress = hwMgr.GetLatch("ByfaDriftRamAddress_0");
            ManagedLatch driftData = hwMgr.GetLatch("ByfaDriftRamWriteData_0");

            // Init loaded the drift files: key 2 (2.25, 0.5) is the last word, at address 1, with
            // the frequency drift in bits 0-11 and the temperature drift from bit 12, in 1/16 units.
            Assert.Equal(1ul, driftAddress.Value);
            Assert.Equal((ulong)(36 | (8 << 12)), driftData.Value);

            yig.FillSettlingRam(new double[] { 1e6, -1e6 });
            Assert.Equal(1ul, hwMgr.GetLatch("ByfaSettlingRamAddr_0").Value);
            Assert.Equal(0x7FF6ul, hwMgr.GetLatch("ByfaSettlingRamWrite_0").Value);

            // A table without its last key (512) is not loaded at all.
            BasicCalFile partial = new BasicCalFile();
            partial.SetValue(1, 3.0, false);
            partial.SetValue(2, 3.0, false);
            partial.SetValue(3, 3.0, false);
            yig.LoadDriftRam(partial, partial);
            Assert.Equal(1ul, driftAddress.Value);
            Assert.Equal((ulong)(36 | (8 << 12)), driftData.Value);
        }

        [Fact]
        public void TuningCoefficientsRoundTripThroughTheEepromAndAFailedChecksumThrows()
        {
            HardwareManager hwMgr = Rig.Start("j14");
            CobaltYigFilterAssyRev1 yig = (CobaltYigFilterAssyRev1)hwMgr.GetHardware("CobaltYigFilter");
            BasicCalFile written = new BasicCalFile();
            BasicCalFile read = new BasicCalFile();
            written.SetValue(0, 25.37, false);          // temperature, kept in hundredths
            written.SetValue(1, 45000.25, false);       // date
            written.SetValue(2, 3.0e9, false);          // slope, unsigned 32 bits
            written.SetValue(3, -1234, false);          // offset, signed 16 bits
            for (int i = 4; i <= 131; i++)
                written.SetValue(i, 1000 + i, false);
            foreach (int i in written.Indices)
                read.SetValue(i, 0, false);

            yig.WriteCalFile(254, written);
            yig.ReadCalFile(254, read);

            Assert.Equal(written.GetTable(), read.GetTable());

            byte[] image = new byte[274];
            yig.YtfTuningCoefficientsLatch.Get(274, image);
            image[20] ^= 0xFF;
            yig.YtfTuningCoefficientsLatch.Set(274, image);
            Exception e = Assert.Throws<Exception>(() => yig.ReadCalFile(254, read));
            Assert.Contains("Checksum failure", e.Message);

            read.SetValue(132, 0, false);
            e = Assert.Throws<Exception>(() => yig.WriteCalFile(254, read));
            Assert.Contains("count error", e.Message);
        }
    }
}
