using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Keeps all Src_ cal tables as one serialized DataSet in source flash, with an MD5 checksum
    /// stored beside it. Flash is accessed while the interrupt monitor's thread is blocked.
    /// </summary>
    public class CRFSEepromAccess : LogicalMeasHW
    {
        private DataSet m_DataSet;
        private SourceApiWrapper m_SourceApi;
        private CRFSInterruptMonitor m_CRFSInterruptMonitor;

        /// <summary>
        /// Instantiates the CRFSEepromAccess class.
        /// </summary>
        public CRFSEepromAccess()
        {
            m_DataSet = null;
        }

        /// <summary>
        /// Gets the hardware objects to be used by the CRFSEepromAccess.
        /// </summary>
        /// <param name="hwMgr">The instance of the HardwareManager that
        /// the instance of CRFSEepromAccess will work with</param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_CRFSInterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }

        /// <summary>
        /// Write cal data from the physics driver cal file cache to OMAP flash
        /// </summary>
        public void WriteEepromData()
        {
            // Errors are reported through insertError rather than thrown; WriteCalFile below lets
            // them propagate. The finally releases the interrupt thread on every path.
            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                WriteDataSetToFlash();
            }
            catch (Exception exc)
            {
                insertError(ReportEnumType.UnableToWriteSrcHWFile, exc.Message);
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
        }

        /// <summary>
        /// Read cal data from OMAP flash into the physics driver cal file cache
        /// </summary>
        public void ReadEepromData()
        {
            try
            {
                // A read failure throws before the disk write, so tables on disk are only
                // rewritten after a good read.
                GetCalDataFromFlashToAlignDataSet();
                AlignDataFactory.Instance.writeAllTablesToDisk();
            }
            catch (Exception exc)
            {
                insertError(ReportEnumType.UnableToWriteSrcHWFile, exc.Message);
            }
        }

        /// <summary>
        /// For the CRFS Muon, CalFile operations are synonymous with EEPROM
        /// operations. Here we offer an interface consistent with that of the 
        /// conventional source
        /// </summary>
        public void WriteCalFile()
        {
            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                WriteDataSetToFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
        }

        /// <summary>
        /// For the CRFS Muon, CalFile operations are synonymous with EEPROM
        /// operations. Here we offer an interface consistent with that of the 
        /// conventional source
        /// </summary>
        /// <param name="fileN"></param>
        /// <param name="file"></param>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Both overloads ignore fileN and file and rewrite the whole cal data set.
            WriteCalFile();
        }

        public override void WriteCalFile(int fileN, IntegerCalFile file)
        {
            WriteCalFile();
        }

        /// <summary>
        /// For the CRFS Muon, CalFile operations are synonymous with EEPROM
        /// operations. The cal data is read from flash and the table matching
        /// the cal file number is copied into the cal file.
        /// </summary>
        /// <param name="calFileNumber"></param>
        /// <param name="file"></param>
        public override void ReadCalFile(int calFileNumber, BasicCalFile file)
        {
            if (this.m_SourceApi == null) return;

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
                // Returning here still runs the finally, which releases the interrupt thread.
                if (m_DataSet == null) return;
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
            
            string tableName = AlignDataFactory.Instance.CalFileMap[calFileNumber].ToString();
            // A name with no table in the flash data leaves file unchanged.
            DataTable dataTable = m_DataSet.Tables[tableName];
           
            if (dataTable != null)
            {
                System.Collections.Generic.Dictionary<int, double> dictionary = new System.Collections.Generic.Dictionary<int, double>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow row = dataTable.Rows[i];
                    // Unboxing requires the stored types to be exactly int and double, else
                    // InvalidCastException. A repeated Index throws ArgumentException from
                    // Dictionary.Add.
                    dictionary.Add((int)row["Index"], (double)row["Value"]);
                }
                file.CopyFrom(dictionary);
            }
        }

        public override void ReadCalFile(int calFileNumber, IntegerCalFile file)
        {
            if (this.m_SourceApi == null) return;

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
                if (m_DataSet == null) return;
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            string tableName = AlignDataFactory.Instance.CalFileMap[calFileNumber].ToString();
            DataTable dataTable = m_DataSet.Tables[tableName];

            if (dataTable != null)
            {
                System.Collections.Generic.Dictionary<int, int> dictionary = new System.Collections.Generic.Dictionary<int, int>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow row = dataTable.Rows[i];
                    // Both columns must unbox as int here.
                    dictionary.Add((int)row["Index"], (int)row["Value"]);
                }
                file.CopyFrom(dictionary);
            }
        }

        /// <summary>
        /// Compares cal data checksum to the checksum stored for the config file and updates the config file checksum if needed.
        /// </summary>
        /// <returns>True if the cal data checksum does not equal the checksum stored for the config file</returns>
        public bool CalDataChecksumChanged()
        {
            // Unlike the read paths, a missing SourceApi throws here.
            if (this.m_SourceApi.SourceApi == null)
                throw new Exception("CRFSEepromAccess::CalDataChecksumChanged error:  SourceApi does not exist\r\n");

            byte[] chksums;
            long numChksumBytes;

            try
            {

                m_CRFSInterruptMonitor.BlockInterruptThread();
                this.m_SourceApi.SourceApi.FlashMemory.Reset();

                // read checksum size
                byte[] numChksumBytesStorage = new byte[8];
                this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(numChksumBytesStorage), EepromConsts.CHECKSUM_SIZE_ADDRESS);
                numChksumBytes = BitConverter.ToInt64(numChksumBytesStorage, 0);
                // A zero checksum length means nothing has been written.
                if (numChksumBytes == 0)
                    throw new Exception("CRFSEepromAccess::ReadDataSetFromFlash error:  cal data is empty\r\n");

                // read checksum
                chksums = new byte[numChksumBytes];
                this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(chksums), EepromConsts.CHECKSUM_DATA_ADDRESS);

            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            int initVer = AlignDataFactory.Instance.InitialVersionNumber;

            // Config files older than version 650 are always reported as changed, and their
            // checksum entry is left untouched.
            if (initVer < 650)
                return true;

            StringCalFile file = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;
            // An empty file gets a new "Starter" index holding the flash checksum, and counts as
            // changed.
            if (file.Indices.Count == 0)
            {
                // If the config file was empty we need to create the index.
                file.SetValue("Starter", BitConverter.ToString(chksums), true);
                return true;
            }

            // The checksum is kept as the hyphenated hex string from BitConverter.ToString in the
            // first entry of Src_SerialNumber. WriteDataSetToFlash stores the same form, so equal
            // strings mean the flash data matches the config file.
            string configDataChksum = file[file.Indices[0]];
            string eepromDataChksum = BitConverter.ToString(chksums);

            // compare cal data checksum to the checksum stored for the config file and update the config file if needed
            if (String.Equals(eepromDataChksum, configDataChksum))
                return false;

            // The config file is updated, so the next call with the same flash data returns false.
            file[file.Indices[0]] = eepromDataChksum;
            return true;
        }

        /// <summary>
        /// Read cal data from flash into the physics driver cal file cache without writing to EEPROM
        /// </summary>
        public void GetCalDataFromFlashToAlignDataSet()
        {
            //Skip everything if the SourceApi is not open (Prototype source)
            if (this.m_SourceApi.SourceApi == null) return;

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            if (m_DataSet == null) return;
                    
            for (int i = 0; i < m_DataSet.Tables.Count; i++)
            {
                DataTable dataTable = m_DataSet.Tables[i];
                BaseCalFile file = AlignDataFactory.Instance.GetCalFile(dataTable.TableName);
                // Src_SerialNumber holds the checksum string, not flash data, so it is never
                // overwritten here. Tables without a matching cal file, and cal files of other
                // types, are skipped.
                if (file != null && !file.FileName.Equals("DatabaseVersion")
                                 && !file.FileName.Equals("VersionInformation")
                                 && !file.FileName.Equals("Src_SerialNumber"))
                {
                    if (file is BasicCalFile)
                    {
                        BasicCalFile basicCalFile = file as BasicCalFile;
                        System.Collections.Generic.Dictionary<int, double> dictionary = new System.Collections.Generic.Dictionary<int,double>();

                        for (int j = 0; j < dataTable.Rows.Count; j++)
                        {
                            DataRow row = dataTable.Rows[j];
                            dictionary.Add((int)row["Index"], (double)row["Value"]);
                        }
                        basicCalFile.CopyFrom(dictionary);
                    }
                    else if (file is IntegerCalFile)
                    {
                        IntegerCalFile basicCalFile = file as IntegerCalFile;
                        System.Collections.Generic.Dictionary<int, int> dictionary = new System.Collections.Generic.Dictionary<int, int>();

                        for (int j = 0; j < dataTable.Rows.Count; j++)
                        {
                            DataRow row = dataTable.Rows[j];
                            dictionary.Add((int)row["Index"], (int)row["Value"]);
                        }
                        basicCalFile.CopyFrom(dictionary);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a dataset from the physics driver cal files read from the source flash.
        /// </summary>
        private void GetDataSetFromFlash()
        {
            //Skip everything if the SourceApi is not open (Prototype source)
            if (this.m_SourceApi.SourceApi == null) return;

            this.m_SourceApi.SourceApi.FlashMemory.Reset();

            // read size
            byte[] sizeStorage = new byte[8];
            ArraySegment<byte> size = new ArraySegment<byte>(sizeStorage);
            this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(size, EepromConsts.DATASET_SIZE_ADDRESS);
            long numBytes = BitConverter.ToInt64(sizeStorage, 0);

            // read checksum size
            byte[] numChksumBytesStorage = new byte[8];
            this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(numChksumBytesStorage), EepromConsts.CHECKSUM_SIZE_ADDRESS);
            long numChksumBytes = BitConverter.ToInt64(numChksumBytesStorage, 0);

            // Eight 0xFF bytes read as -1. That value, or a zero checksum length, counts as no
            // stored data.
            if (numBytes == -1 || numChksumBytes == 0)
                throw new Exception("CRFSEepromAccess::ReadDataSetFromFlash error:  cal data is empty\r\n");

            // read checksum
            byte[] chksums = new byte[numChksumBytes];
            this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(chksums), EepromConsts.CHECKSUM_DATA_ADDRESS);

            // read DataSet
            byte[] dataSetBytes = new byte[numBytes];
            // numBytes is the padded length stored by WriteDataSetToFlash, so the hash below
            // covers the same bytes, zero padding included.
            this.m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(dataSetBytes), EepromConsts.DATASET_DATA_ADDRESS);

            // checksum comparison
            MemoryStream temp = new MemoryStream(dataSetBytes);
            BinaryFormatter formatter = new BinaryFormatter();

            // compare md5 checksum
            bool ok = true;
            if (chksums != null)
            {
                // ComputeHash reads the stream from its current position, so the position is reset
                // to hash the whole buffer.
                temp.Position = 0;
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] chksums2 = md5.ComputeHash(temp);

                // double-check length
                if (chksums2.Length != chksums.Length)
                    ok = false;

                // compare cal data checksum to the checksum stored in the cal EEPROM
                for (int i = 0; i < chksums2.Length && ok != false; i++)
                    ok = chksums2[i] == chksums[i];
            }

            if (!ok || chksums == null)
                throw new Exception("CRFSEepromAccess::ReadDataSetFromFlash error: checksum error\r\n");

            // Hashing left the stream at its end, so it is rewound before deserializing.
            temp.Position = 0;
            // m_DataSet is replaced only after the checksum matched. Any earlier throw leaves the
            // previous DataSet in place.
            m_DataSet = (DataSet)formatter.Deserialize(temp);
            temp.Close();
        }
 
        /// <summary>
        /// Writes an Align Dataset loaded with calfiles to the source flash
        /// </summary>
        private void WriteDataSetToFlash()
        {
            // Some of the calfiles whose values are keyed by enums need to be updated explicitly
            // so that the value is an integer instead of the enum name string
            System.Collections.Generic.List<string> list;
            list = AlignDataFactory.Instance.GetCalFileNames();
            for (int i = 0; i < list.Count; i++)
            {
                string name = list[i];
                if (name.StartsWith("Src_") && !name.Equals("Src_SerialNumber"))
                    AlignDataFactory.Instance.GetCalFile(name).Update();
            }

            // Load the calfiles into the src dataset and create a dataset to be stored in flash
            AlignDataSet alignSrcDataSet = AlignDataFactory.Instance.SrcAlignDataSet; 
            // Clearing first means that after FillDataSet the set holds only the current cal
            // files.
            alignSrcDataSet.Clear();      
            AlignDataFactory.Instance.FillDataSet(alignSrcDataSet, true, false, false);
            
            DataTableCollection srcTables = alignSrcDataSet.Tables;
            DataSet dataSet = new DataSet();
            DataTableCollection destTables = dataSet.Tables;

            bool cancel = false;
            for (int i = 0; i < srcTables.Count && !cancel; i++)
            {
                DataTable dataTable = srcTables[i];

                string tableName = dataTable.TableName;

                // omit the version information and the serial number tables
                if (tableName.StartsWith("Src_") && !tableName.Equals("Src_SerialNumber"))
                {
                    // A DataTable can belong to only one DataSet, so a copy is added rather than
                    // the source table.
                    DataTable dataTable2 = dataTable.Copy();
                    destTables.Add(dataTable2);
                }
            }

            // Serializes the DataSet's contents in binary form rather than as XML.
            dataSet.RemotingFormat = SerializationFormat.Binary;

            // write the data set, with headers, to a stream
            MemoryStream temp = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(temp, dataSet);
            byte[] tempBytes = temp.ToArray();

            //This must be aligned so that we don't write past the flash limits
            int datasetWriteSize = (int)((tempBytes.Length & 0xfffffff8) + 8);
            // Padding always adds 8 to the lower multiple of 8: 13 bytes become 16 and 16 become
            // 24. Readers use this padded length.
            byte[] writeBuffer = new byte[datasetWriteSize];

            //Initialize array to 0 to remove the need to explicitly initialize the memory space
            for (int i = tempBytes.Length; i < datasetWriteSize; i++)
            {
                writeBuffer[i] = 0;
            }
            tempBytes.CopyTo(writeBuffer, 0);

            //write cal data to flash
            bool retVal = this.m_SourceApi.SourceApi.FlashMemory.Write<byte>(new ArraySegment<byte>(writeBuffer), EepromConsts.DATASET_DATA_ADDRESS);
            // Writes go in the order data, size, checksum, checksum size. A failure throws and
            // leaves the regions already written in their new state.
            if (!retVal) throw new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet error\r\n");

            // write data set size to flash
            Int64 size = writeBuffer.Length;
            byte[] sizeStorage = BitConverter.GetBytes(size);
            // The recorded size is the padded length, which GetDataSetFromFlash reads back and
            // hashes.
            retVal = this.m_SourceApi.SourceApi.FlashMemory.Write<byte>(new ArraySegment<byte>(sizeStorage), EepromConsts.DATASET_SIZE_ADDRESS);
            if (!retVal) throw new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet size error\r\n");

            // create, convert, and write out checksums
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(writeBuffer);

            // A 16-byte MD5 hash becomes a 24-byte buffer, which ends at 0x98, below
            // DATASET_DATA_ADDRESS.
            int chkBytes = (int)((hash.Length & 0xfffffff8) + 8);
            byte[] hashEEpromOut = new byte[chkBytes];

            //Initialize array to 0 to remove the need to explicitly initialize the memory space.
            for (int i = 0; i < chkBytes; i++)
            {
                hashEEpromOut[i] = 0;
            }
            hash.CopyTo(hashEEpromOut, 0);

            retVal = this.m_SourceApi.SourceApi.FlashMemory.Write<byte>(new ArraySegment<byte>(hashEEpromOut), EepromConsts.CHECKSUM_DATA_ADDRESS);
            if (!retVal) throw new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet checksum error\r\n");

            // write checksum size to flash
            Int64 chkSize = hash.Length;
            byte[] chkSizeStorage = BitConverter.GetBytes(chkSize);
            // The recorded checksum length is the unpadded 16, so readers compare only the hash
            // bytes.
            retVal = this.m_SourceApi.SourceApi.FlashMemory.Write<byte>(new ArraySegment<byte>(chkSizeStorage), EepromConsts.CHECKSUM_SIZE_ADDRESS);
            if (!retVal) throw new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet checksum size error\r\n");

            temp.Close();

            // Write the string cal file SerialNumber with the computed hash to allow
            // validation between the cal data and merged config file below
            StringCalFile file = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;
            // Requires Src_SerialNumber to have at least one index; CalDataChecksumChanged creates
            // one when it is empty. The reload that follows re-verifies the written bytes against
            // the checksum and refreshes m_DataSet, and a mismatch throws.
            file[file.Indices[0]] = BitConverter.ToString(hash);

            // Reload the DataSet back from flash
            GetDataSetFromFlash();
        }

        /// <summary>
        /// Constants for addressing the flash 
        /// </summary>
        private static class EepromConsts
        {
            public const int FAULTDETBYTELEN = 118;
            public const int STARTINDEX = 0;
            public const int ASSYBYTELEN = 80;
            public const int MODELBYTELEN = 12;
            public const int SNUMBYTELEN = 12;
            /// <summary>
            /// Flash layout: an 8-byte data set size at 0x00, an 8-byte checksum length at 0x40,
            /// the checksum at 0x80, and the data set from 0x100. Both size fields go through
            /// BitConverter, so reader and writer share the machine's byte order.
            /// </summary>
            public const int DATASET_SIZE_ADDRESS = 0x00000000;
            public const int CHECKSUM_SIZE_ADDRESS = 0x00000040;
            public const int CHECKSUM_DATA_ADDRESS = 0x00000080;
            public const int DATASET_DATA_ADDRESS = 0x00000100;
            public const double SRC_DATASET_VERSION = 1.0;
            public const int SRC_DATASET_INFO_ADDRESS = 0x07FF000;
        }
    }
}
