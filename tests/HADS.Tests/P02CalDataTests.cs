using System.Collections.Generic;
using System.Net;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>J07: calibration data stored in and restored from board EEPROM blocks.</summary>
    public class P02CalDataTests
    {
        private const int MixerBiasFileNum = 200;

        /// <summary>The raw EEPROM block, to check the stored checksum against the data.</summary>
        private class RawBlock : EepromCalData
        {
            public RawBlock(ManagedEepromLatch latch, int byteCount) : base(latch, byteCount) { }
            public override void Synchronize(EepromCalDataSyncOptions direction) { }
        }

        private static RawBlock ReadBlock(HardwareManager hwMgr, string latchName, int byteCount)
        {
            ManagedEepromLatch latch = new ManagedEepromLatch(latchName);
            latch.Bind(hwMgr);
            RawBlock block = new RawBlock(latch, byteCount);
            block.Read();
            return block;
        }

        private static BasicCalFile MixerBiasFile()
        {
            BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("P02MixerBias");
            for (int i = 1; i <= 7; i++)
                file.SetValue(i, 11 * i, false);
            return file;
        }

        [Fact]
        public void CalFileRowsAreStoredInTheBoardEepromWithChecksumAndReadBack()
        {
            HardwareManager hwMgr = Rig.Start("j07");
            LogicalMeasHW frontEnd = hwMgr.GetHardware("FrontEnd", "0");
            BasicCalFile file = MixerBiasFile();
            HadsErrorBuilder.Instance.Clear();

            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(frontEnd, MixerBiasFileNum, file);
            for (int i = 1; i <= 7; i++)
                file.SetValue(i, 0, false);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(frontEnd, MixerBiasFileNum, file);

            RawBlock block = ReadBlock(hwMgr, "SafeMixerBias_0", 10);
            Assert.Equal(new byte[] { 11, 22, 33, 44, 55, 66, 77 }, block.EepromData[2..9]);
            Assert.Equal(block.ComputeCheckSum(), IPAddress.NetworkToHostOrder(block.CheckSum));
            for (int i = 1; i <= 7; i++)
                Assert.Equal(11 * i, file[i]);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);
        }

        [Fact]
        public void EepromFaultsAreReportedNotThrownAndLeaveTheFileAsItWas()
        {
            HardwareManager hwMgr = Rig.Start("j07");
            LogicalMeasHW frontEnd = hwMgr.GetHardware("FrontEnd", "0");
            BasicCalFile file = MixerBiasFile();
            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(frontEnd, MixerBiasFileNum, file);
            ManagedEepromLatch eeprom = new ManagedEepromLatch("SafeMixerBias_0");
            eeprom.Bind(hwMgr);
            eeprom.Set(1, new byte[] { 99 }, 4);
            file.SetValue(3, 5, false);
            HadsErrorBuilder.Instance.Clear();

            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(frontEnd, MixerBiasFileNum, file);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(null, MixerBiasFileNum, file);

            KeyValuePair<ReportEnumType, string> report = Assert.Single(HadsErrorBuilder.Instance.Reports);
            Assert.Equal(ReportEnumType.HAD_COM_REPORT, report.Key);
            Assert.Equal("SAFrontEnd::ReadMixerBiasData: SafeMixerBias_0 Checksum failure", report.Value);
            Assert.Equal(5, file[3]);
        }

        [Fact]
        public void CalFileCountsAsPresentOnlyWithEveryRequestedIndex()
        {
            Rig.Start("j07");
            Dictionary<int, double> values;

            Assert.True(AlignDataUtility.CheckCalFilePresentAndHasData("P02MixerBias", new[] { 0, 7 }, out values));
            Assert.Equal(8, values.Count);
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("P02MixerBias", new[] { 1, 8 }, out values));
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("P02MixerBias", new[] { 0, 1, 2, 3, 4, 5, 6, 7, 7 }, out values));
            Assert.NotNull(values);
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("P02NoSuchTable", new[] { 0 }, out values));
            Assert.Null(values);
        }
    }
}
