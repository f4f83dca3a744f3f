/*
 * Exercises calibration storage in simulated board EEPROM and flash through
 * EEPROMCalFileReaderWriter, checking both the decoded cal-file values and the raw bytes behind
 * them. Each test starts a named rig, fills a cal file, writes it for an assembly, then changes
 * the file or the memory, reads it back and compares. Raw access goes through ManagedEepromLatch
 * objects bound to the same HardwareManager, so they see the bytes the writer stored.
 * HadsErrorBuilder.Instance holds one shared report list, so each test clears it just before the
 * calls whose reports it counts.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Calibration data stored in and restored from board EEPROM blocks.</summary>
    public class CalDataTests
    {
        /// <summary>
        /// Cal file number under which the mixer-bias rows are written and read back on the front
        /// end; write and read use the same number.
        /// </summary>
        private const int MixerBiasFileNum = 200;

        /// <summary>The raw EEPROM block, to check the stored checksum against the data.</summary>
        private class RawBlock : EepromCalData
        {
            public RawBlock(ManagedEepromLatch latch, int byteCount) : base(latch, byteCount) { }
            /// <summary>
            /// Synchronize does nothing, so the block holds only what Read fetched and nothing is
            /// copied to or from a cal file.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction) { }
        }

        /// <summary>
        /// Binds a new latch by name to the rig's hardware manager before reading byteCount bytes
        /// into a fresh block, so the block reads this rig's memory.
        /// </summary>
        private static RawBlock ReadBlock(HardwareManager hwMgr, string latchName, int byteCount)
        {
            ManagedEepromLatch latch = new ManagedEepromLatch(latchName);
            latch.Bind(hwMgr);
            RawBlock block = new RawBlock(latch, byteCount);
            block.Read();
            return block;
        }

        /// <summary>
        /// Fills rows 1 to 7 of the EepromMixerBias table with 11, 22, ... 77, values small enough
        /// to be matched one byte per row against the raw EEPROM block.
        /// </summary>
        private static BasicCalFile MixerBiasFile()
        {
            BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("EepromMixerBias");
            for (int i = 1; i <= 7; i++)
                file.SetValue(i, 11 * i, false);
            return file;
        }

        [Fact]
        public void CalFileRowsAreStoredInTheBoardEepromWithChecksumAndReadBack()
        {
            HardwareManager hwMgr = Rig.Start("caleeprom");
            LogicalMeasHW frontEnd = hwMgr.GetHardware("FrontEnd", "0");
            BasicCalFile file = MixerBiasFile();
            HadsErrorBuilder.Instance.Clear();

            // Zeroing rows 1 to 7 between write and read means any value found afterwards came
            // back from EEPROM, not from the file left in memory.
            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(frontEnd, MixerBiasFileNum, file);
            for (int i = 1; i <= 7; i++)
                file.SetValue(i, 0, false);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(frontEnd, MixerBiasFileNum, file);

            // The 10-byte block holds the seven rows at bytes 2 to 8, one byte per row; the range
            // 2..9 stops before byte 9.
            RawBlock block = ReadBlock(hwMgr, "SafeMixerBias_0", 10);
            Assert.Equal(new byte[] { 11, 22, 33, 44, 55, 66, 77 }, block.EepromData[2..9]);
            // The stored checksum is in network byte order, so it is swapped to host order before
            // comparing it with the sum computed over the block.
            Assert.Equal(block.ComputeCheckSum(), IPAddress.NetworkToHostOrder(block.CheckSum));
            for (int i = 1; i <= 7; i++)
                Assert.Equal(11 * i, file[i]);
            Assert.Empty(HadsErrorBuilder.Instance.Reports);
        }

        [Fact]
        public void EepromFaultsAreReportedNotThrownAndLeaveTheFileAsItWas()
        {
            HardwareManager hwMgr = Rig.Start("caleeprom");
            LogicalMeasHW frontEnd = hwMgr.GetHardware("FrontEnd", "0");
            BasicCalFile file = MixerBiasFile();
            // The block is first written good; one byte at address 4, inside the row data at bytes
            // 2 to 8, is then overwritten with 99 so the stored checksum no longer matches.
            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(frontEnd, MixerBiasFileNum, file);
            ManagedEepromLatch eeprom = new ManagedEepromLatch("SafeMixerBias_0");
            eeprom.Bind(hwMgr);
            eeprom.Set(1, new byte[] { 99 }, 4);
            // Row 3 gets a marker value so the last assertion can show the failed read left the
            // file as it was.
            file.SetValue(3, 5, false);
            // Cleared after the setup write so that only reports from the two reads are counted.
            HadsErrorBuilder.Instance.Clear();

            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(frontEnd, MixerBiasFileNum, file);
            // A null assembly is passed too; the single report below shows this read neither
            // throws nor adds a report.
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(null, MixerBiasFileNum, file);

            KeyValuePair<ReportEnumType, string> report = Assert.Single(HadsErrorBuilder.Instance.Reports);
            Assert.Equal(ReportEnumType.HAD_COM_REPORT, report.Key);
            Assert.Equal("SAFrontEnd::ReadMixerBiasData: SafeMixerBias_0 Checksum failure", report.Value);
            Assert.Equal(5, file[3]);
        }

        [Fact]
        public void CalFileCountsAsPresentOnlyWithEveryRequestedIndex()
        {
            Rig.Start("caleeprom");
            Dictionary<int, double> values;

            // The two-index request {0, 7} succeeds and fills eight values, while {1, 8} fails.
            Assert.True(AlignDataUtility.CheckCalFilePresentAndHasData("EepromMixerBias", new[] { 0, 7 }, out values));
            Assert.Equal(8, values.Count);
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("EepromMixerBias", new[] { 1, 8 }, out values));
            // Nine indices with 7 repeated fail, yet the out dictionary is still filled; an
            // unknown table name fails and leaves it null.
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("EepromMixerBias", new[] { 0, 1, 2, 3, 4, 5, 6, 7, 7 }, out values));
            Assert.NotNull(values);
            Assert.False(AlignDataUtility.CheckCalFilePresentAndHasData("NoSuchTable", new[] { 0 }, out values));
            Assert.Null(values);
        }

        private const int FlashFileNum = 0;
        /// <summary>
        /// Byte addresses in the front-end flash: the two-character flag text is read at 180 and
        /// the 16-character checksum text at 164.
        /// </summary>
        private const int FlashFlagAdr = 180;
        private const int FlashChecksumAdr = 164;
        /// <summary>Reference piece, band 0, mechanical attenuator at 6 dB: the entity of FrontEndFlashFlatness.xml.</summary>
        private const int SmallEntity = 140006;
        /// <summary>Relative piece, band 2, preselector on, mechanical attenuator at 10 dB.</summary>
        private const int BigEntity = 147510;

        /// <summary>
        /// Looks up the entity's flatness values by its number and returns them as a plain array,
        /// so whole sequences can be compared.
        /// </summary>
        private static double[] Values(FlatnessCalFile file, int number)
        {
            return file.FlatnessEntityQuery(FlatnessCalFile.GetParametersForNumber(number)).ConvertAll(v => v.Value).ToArray();
        }

        /// <summary>
        /// Reads count raw bytes from the flatness flash at address and decodes them as ASCII,
        /// giving the flag and checksum text the writer stores.
        /// </summary>
        private static string FlashText(HardwareManager hwMgr, int count, int address)
        {
            ManagedEepromLatch flash = new ManagedEepromLatch("FEFlatnessFlash_0");
            flash.Bind(hwMgr);
            byte[] buffer = new byte[count];
            flash.Get(count, buffer, address);
            return Encoding.ASCII.GetString(buffer);
        }

        [Fact]
        public void FlatnessIsPackedIntoTheFrontEndFlashAndRestoredOnlyForANewSerialAndChecksum()
        {
            HardwareManager hwMgr = Rig.Start("flatnessflash");
            LogicalMeasHW flash = hwMgr.GetHardware("RFFlatnessFlashAccess", "0");
            FlatnessCalFile file = (FlatnessCalFile)AlignDataFactory.Instance.GetCalFile("FrontEndFlashFlatness");
            StringCalFile serials = (StringCalFile)AlignDataFactory.Instance.GetCalFile("FE_SerialNumber");
            double[] small = { 10e6, 0.12, 3.6e9 };
            double[] big = new double[200];
            // The big entity's 200 values run from -7 in steps of 0.5; index 199 gives 0.5 × 199 -
            // 7 = 92.5.
            for (int i = 0; i < big.Length; i++)
                big[i] = 0.5 * i - 7;
            file.SetFlatnessValueRange(SmallEntity, 0, 2, small);
            file.SetFlatnessValueRange(BigEntity, 0, 199, big);
            // The serial table starts empty; the write below adds exactly one entry to it.
            serials.CopyFrom(new Dictionary<string, string>());
            HadsErrorBuilder.Instance.Clear();

            // A blank flash (no "OK" flag) loads nothing.
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(flash, FlashFileNum, file);
            // The big values set above are still in the file after reading blank flash.
            Assert.Equal(big, Values(file, BigEntity));

            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(flash, FlashFileNum, file);
            Assert.Equal("OK", FlashText(hwMgr, 2, FlashFlagAdr));
            KeyValuePair<string, string> pair = Assert.Single(serials.GetTable());
            Assert.Equal("14800012345", pair.Key);
            // The serial table's one entry maps the front end's serial to the checksum text stored
            // at address 164.
            Assert.Equal(pair.Value, FlashText(hwMgr, 16, FlashChecksumAdr));

            // Another front end's record: the values are read back, the small file's three values
            // and the big one's across the page boundary right after them.
            serials.CopyFrom(new Dictionary<string, string>());
            // Both entities are zeroed so that the next read must fill them from flash.
            file.SetFlatnessValueRange(SmallEntity, 0, 2, new double[3]);
            file.SetFlatnessValueRange(BigEntity, 0, 199, new double[200]);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(flash, FlashFileNum, file);
            Assert.Equal(small, Values(file, SmallEntity));
            Assert.Equal(big, Values(file, BigEntity));
            Assert.StartsWith("14800012345", Assert.Single(serials.GetTable()).Key);

            // The same serial and checksum again: the flash is not read a second time.
            file.SetFlatnessValueRange(SmallEntity, 0, 2, new double[3]);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(flash, FlashFileNum, file);
            // The small entity stays zero, showing that the matching serial and checksum made the
            // reader skip the flash.
            Assert.Equal(new double[3], Values(file, SmallEntity));
            // Joining the reports into one string makes a failing assertion print all of them.
            Assert.Equal("", string.Join("\n", HadsErrorBuilder.Instance.Reports));
        }

        [Fact]
        public void TemperatureTableAndAcCornerComeBackFromTheFlashUnlessASlotIsErased()
        {
            HardwareManager hwMgr = Rig.Start("flatnessflash");
            LogicalMeasHW flash = hwMgr.GetHardware("RFFlatnessFlashAccess", "0");
            BasicCalFile temps = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("FrontEndFlashTempAtFlatness");
            BasicCalFile corner = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ACCouplingCorner");
            // Temperature rows 1 to 44 run from 20.25 to 31 in steps of 0.25.
            for (int i = 1; i <= 44; i++)
                temps.SetValue(i, 20 + 0.25 * i, false);
            corner.SetValue(1, 9e6, false);
            // Only the temperature file is passed, yet the corner zeroed below comes back on read,
            // so this write and read also carry row 1 of ACCouplingCorner.
            EEPROMCalFileReaderWriter.Instance.WriteFileForAssy(flash, FlashFileNum, temps);

            for (int i = 1; i <= 44; i++)
                temps.SetValue(i, 0, false);
            corner.SetValue(1, 0, false);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(flash, FlashFileNum, temps);
            for (int i = 1; i <= 44; i++)
                Assert.Equal(20 + 0.25 * i, temps[i]);
            Assert.Equal(9e6, corner[1]);

            // Slot 10 erased: no temperature is taken, the corner still is.
            ManagedEepromLatch eeprom = new ManagedEepromLatch("FEFlatnessFlash_0");
            eeprom.Bind(hwMgr);
            // Eight 0xFF bytes at 244 + 8 × 10 = 324, slot 10 of a table of 8-byte slots starting
            // at address 244.
            eeprom.Set(8, new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 }, 244 + 8 * 10);
            for (int i = 1; i <= 44; i++)
                temps.SetValue(i, 0, false);
            corner.SetValue(1, 0, false);
            EEPROMCalFileReaderWriter.Instance.ReadFileForAssy(flash, FlashFileNum, temps);
            // Rows 1 and 44, away from the erased slot, stay 0 as well, while the corner is still
            // restored.
            Assert.Equal(0, temps[1]);
            Assert.Equal(0, temps[44]);
            Assert.Equal(9e6, corner[1]);
        }
    }
}
