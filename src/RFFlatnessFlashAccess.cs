using Agilent.Physics;
using Agilent.PhysicsServices;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Moves front-end flatness data between cal files and three EEPROM latch regions. The info
    /// region holds the serial number, the checksum string, the "OK" flag, the temperature table
    /// and the AC coupling value. The cal-file-information region holds (number, count) pairs, and
    /// the value region holds packed doubles. Each write is read back and compared before the next
    /// step.
    /// </summary>
    public class RFFlatnessFlashAccess : FrontEnd
    {
        /// <summary>
        /// Byte addresses and sizes of the layout. Each region starts where the previous one ends:
        /// 100 + 64 puts the checksum at 164, 164 + 16 puts the flag/date slot at 180, 180 + 64
        /// puts the temperature table at 244, and 244 + 376 puts the AC coupling value at 620.
        /// </summary>
        public class FlatnessInfor
        {
            public const int SerialNumberAdr = 100;//[100,164) 64 bytes for serialnumber
            public const int SerialNumberLen = 64;//maximum lenth
            public const int CheckSumAdr = (SerialNumberAdr + SerialNumberLen);//[164,180)16bytes for md5
            public const int CheckSumLen = 16;
            public const int DateAdr = (CheckSumAdr + CheckSumLen);//[180,244) 64bytes for collate date 
            public const int DateLen = 64;
            public const int TempAtFlatnessAdr = (DateAdr + DateLen);//[244,620) 376 bytes for temperature at flatness
            public const int TempAtFlatLen = 376;
            public const int ACCouplerCorAdr = (TempAtFlatnessAdr + TempAtFlatLen);  //[620,628)  8bytes for actouplecorner
            public const int ACCouplerCorLen = 8;
            /// <summary>
            /// One page is 1024 bytes. That is 128 doubles in the value region or 512 two-byte
            /// words in the information region.
            /// </summary>
            public const int PageLen = 1024;
            /// <summary>
            /// Four pages from 1024 hold the pairs, and ReadCalFile reads all four in a single Get.
            /// </summary>
            public const int CalFileInforStartAdr = 1024; //[1024,6144) for calfileinformartion
            /// <summary>
            /// Values of all cal files are stored back to back from here, with no gap or page
            /// alignment between one file and the next.
            /// </summary>
            public const int InflexValueStartAdr = 6144; // start address for each calfile inflexvalue
            public const int CalFileInforPageCnt = 4;
            /// <summary>
            /// Numbers from 140000 up to but not including 160000 are scanned. Each is stored as a
            /// ushort after subtracting filebasenum, so 145000 is stored as 45000 and restored by
            /// adding 100000 back.
            /// </summary>
            public const int filestartnum = 140000;
            public const int filestopnum = 160000;
            public const int filebasenum = 100000;
            /// <summary>
            /// Count of doubles in the temperature table. 44 × 8 = 352 bytes, so 24 of the 376
            /// reserved bytes stay unused.
            /// </summary>
            public const int TempCnt = 44;
        };
        /// <summary>
        /// Latch for the serial number, checksum, flag, temperature table and AC coupling value.
        /// </summary>
        public ManagedEepromLatch FEFlatnessInfoLatch;
        /// <summary>
        /// Latch for the (number, count) pairs and their end marker.
        /// </summary>
        public ManagedEepromLatch FEFlatnessCalFileInforLatch;
        /// <summary>
        /// Latch for the packed flatness values.
        /// </summary>
        public ManagedEepromLatch FEFlatnessValueLatch;
        /// <summary>
        /// Set by ReadAndVerifyChecksumAndSerialnumber from flash.
        /// UpdateSerialNumberTableWithSerialNumberInFlash later stores them as a pair in the serial
        /// table.
        /// </summary>
        public string Checksumstr;
        public string Serialnumberstr;

        /// <summary>
        /// Binds each of the three latches to the hardware manager; every Get and Set below goes
        /// through these latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr) 
        {
            FEFlatnessInfoLatch.Bind(hwMgr); 
            FEFlatnessCalFileInforLatch.Bind(hwMgr);
            FEFlatnessValueLatch.Bind(hwMgr);
        }
         public override void Init() { }

        #region FlatnessCalFile//Small numbers
         /// <summary>
         /// Scans every number in the range and records a (number, count) pair for each file that
         /// has values. It packs those values into 128-double pages; consecutive files share pages,
         /// because writeCal resets only when a page fills. Each page is written, read back and its
         /// MD5 compared, and a mismatch throws IndexOutOfRangeException. The pair list, checksum
         /// and serial number go out only after all values, and nothing is written when no file has
         /// values.
         /// </summary>
         public override void WriteCalFile(int calFileNumber, FlatnessCalFile calFile)
         {
             int writeCal = 0; // for pagebuffer index
             int writePageCnt = 0;// for pagecnt
             byte[] pageBuffer = new byte[FlatnessInfor.PageLen];//for small page makeup
             byte[] checkPageBuf = new byte[FlatnessInfor.PageLen];//for check write data
             ArrayList rfinflex = new ArrayList(); // for arraylist to keep each calfile inflex value
             ArrayList calfilenumberlength = new ArrayList();// for arraylist to keep the whole calfileinformation
             // One MD5 instance is reused for every page hash and for the final hash over all page
             // hashes.
             MD5 md5 = new MD5CryptoServiceProvider();//for MD5 check of each calfile
             // Holds the raw 16-byte MD5 of each value page at offset page × 16; 20480 bytes leave
             // room for 1280 page hashes. The MD5 of this whole buffer, unused zero tail included,
             // becomes the stored checksum.
             byte[] rfinflexBuffer = new byte[FlatnessInfor.PageLen * 20];//for full calfile inflex value md5 keep
             byte[] mymd5;//for write inflex value md5 calculate
             byte[] checkmd5;// for read inflex value md5 calculate
             // Becomes 1 when any file has values, and gates writing the information region and
             // the checksum.
             int rfflag = 0; // check there are really need write cal file in
             for (int keepdate = FlatnessInfor.filestartnum; keepdate < FlatnessInfor.filestopnum; keepdate++)
             {
                 FlatnessParameters keepkey = FlatnessCalFile.GetParametersForNumber(keepdate);
                 List<RFFlatnessValue> keepflatness = calFile.FlatnessEntityQuery(keepkey);
                 if (keepflatness.Count > 0)
                 {                    
                     rfflag = 1;
                     // Number and count go in as two separate two-byte arrays, number first, which
                     // is the order ReadCalFile reads them back in.
                     calfilenumberlength.Add(BitConverter.GetBytes((ushort)(keepdate - FlatnessInfor.filebasenum)));//get calfile number
                     calfilenumberlength.Add(BitConverter.GetBytes((ushort)keepflatness.Count));// get inflex values count
                     for (int startadr = 0; startadr < keepflatness.Count; startadr++)
                     {
                         writeCal = writeCal + 1;
                         rfinflex.Add(BitConverter.GetBytes(keepflatness[startadr].Value));//keep inflex value into arraylist
                         // Example: a single file of 300 values fills page 0 at the 128th value
                         // and page 1 at the 256th. The remaining 44 values go to the partial-page
                         // write after the loop.
                         if (writeCal == 128) // every page to have 128 inflex values,store at one page
                         {
                             ConvertArrayListintoByteArray(rfinflex, sizeof(double), pageBuffer);
                             rfinflex.Clear();
                             // Page n goes to 6144 + 1024 × n, so page 1 lands at 7168.
                             FEFlatnessValueLatch.Set(FlatnessInfor.PageLen, pageBuffer, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * writePageCnt);
                             // use the md5 method to calculate out md5 code
                             mymd5 = md5.ComputeHash(pageBuffer);
                             // The raw hash is copied here before CalculateCheckSum, which
                             // overwrites its argument in place with letters and digits.
                             Array.Copy(mymd5, 0, rfinflexBuffer, writePageCnt * FlatnessInfor.CheckSumLen, FlatnessInfor.CheckSumLen);
                             // The page just written is read back into a separate buffer so the
                             // comparison sees what flash actually holds.
                             FEFlatnessValueLatch.Get(FlatnessInfor.PageLen, checkPageBuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * writePageCnt);
                             // also calculate the actual md5 code
                             checkmd5 = md5.ComputeHash(checkPageBuf);
                             string mymd5str = CalculateCheckSum(mymd5);
                             string checkmd5str = CalculateCheckSum(checkmd5);
                             // Both hashes pass through the same mapping, so identical pages give
                             // identical strings.
                             if (!mymd5str.Equals(checkmd5str))
                             {
                                 string exceptionStr = "RF flatness data checksum not match and pagecnt is : " + writePageCnt.ToString();
                                 throw new System.IndexOutOfRangeException(exceptionStr);
                             }
                             writePageCnt = writePageCnt + 1;
                             // pageBuffer needs no clearing here, because the next 128 values
                             // overwrite all 1024 bytes.
                             writeCal = 0;
                         }
                     }

                 }
             }
             // Leftover values fewer than 128 form the final page. Continuing the example, 44
             // values write 352 bytes at 6144 + 2048 = 8192.
             if (rfinflex.Count > 0)
             {
                 rfflag = 1;
                 // The buffer is cleared so its hash covers the leftover values followed by zeros.
                 // The read-back buffer is cleared for the same reason, so both hashes cover 1024
                 // bytes even though only rfinflex.Count × 8 bytes are transferred.
                 Array.Clear(pageBuffer, 0, FlatnessInfor.PageLen);
                 ConvertArrayListintoByteArray(rfinflex, 8, pageBuffer);
                 FEFlatnessValueLatch.Set(rfinflex.Count * 8, pageBuffer, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * writePageCnt);
                 mymd5 = md5.ComputeHash(pageBuffer);
                 Array.Copy(mymd5, 0, rfinflexBuffer, writePageCnt * FlatnessInfor.CheckSumLen, FlatnessInfor.CheckSumLen);
                 Array.Clear(checkPageBuf, 0, FlatnessInfor.PageLen);
                 FEFlatnessValueLatch.Get(rfinflex.Count * 8, checkPageBuf, FlatnessInfor.InflexValueStartAdr + FlatnessInfor.PageLen * writePageCnt);
                 checkmd5 = md5.ComputeHash(checkPageBuf);
                 string mymd5str = CalculateCheckSum(mymd5);
                 string checkmd5str = CalculateCheckSum(checkmd5);
                 if (!mymd5str.Equals(checkmd5str))
                 {
                     string exceptionStr = "RF flatness data checksum not match and pagecnt is : " + writePageCnt.ToString();
                     throw new System.IndexOutOfRangeException(exceptionStr);
                 }
             }
             if (rfflag == 1)
             {
                 rfinflex.Clear();
                 WriteCalFileInforIntoFlash(calfilenumberlength);
                 // The checksum is derived from all page hashes, so a change in any stored value
                 // changes it. ReadAndVerifyChecksumAndSerialnumber compares it against the serial
                 // table to decide whether to reload.
                 WriteChecksumAndSerialNumber(CalculateCheckSum(md5.ComputeHash(rfinflexBuffer)));
             }
         }
         /// <summary>
         /// Loads values from flash only when ReadAndVerifyChecksumAndSerialnumber returns 1. It
         /// walks the pair list, reads enough whole pages for each file's count from that file's
         /// first value, and writes the first count doubles into the cal file at indices 0 to count
         /// − 1. Afterwards the cal file is updated and the serial and checksum are recorded. The
         /// recorded pair keeps the same flash content from loading again. Exceptions are logged,
         /// not rethrown.
         /// </summary>
         public override void ReadCalFile(int calFileNumber, FlatnessCalFile calFile)
         {
             try
             {
                 if (ReadAndVerifyChecksumAndSerialnumber() == 1)
                 {
                     int rfcalFileValueStartAddr = FlatnessInfor.InflexValueStartAdr;
                     int indexcnt = 0;
                     int rfcalfilenum;
                     int rfcalplen = 0;
                     // All four information pages are read at once; each pair occupies four bytes.
                     byte[] numallBuffer = new byte[FlatnessInfor.PageLen * FlatnessInfor.CalFileInforPageCnt];
                     // Stages up to 10 pages, which is 1280 values per cal file.
                     byte[] plinflexBuffer = new byte[FlatnessInfor.PageLen * 10];
                     double[] get_plvalue = new double[FlatnessInfor.PageLen * 10];
                     byte[] rfpelBuffer = new byte[FlatnessInfor.PageLen];
                     FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen * FlatnessInfor.CalFileInforPageCnt, numallBuffer, FlatnessInfor.CalFileInforStartAdr);
                     // Only the number slot of each pair is tested. Stored numbers are 40000 to
                     // 59999, which read as Int16 are negative (40000 gives −25536), so only the
                     // 0x3f 0x00 end marker reads as 63.
                     while (BitConverter.ToInt16(numallBuffer, indexcnt * 2) != 63) // 0x3f marks the end of the cal number area
                     {
                         rfcalfilenum = BitConverter.ToUInt16(numallBuffer, indexcnt * 2);
                         rfcalplen = BitConverter.ToUInt16(numallBuffer, (indexcnt + 1) * 2);
                         int pagecnt = 0; // all inflex use space,not pagesize
                         // Rounds up to whole pages: 300 values give 300 / 128 = 2 with remainder
                         // 44, so 3 pages.
                         if (rfcalplen % 128 == 0)
                             pagecnt = rfcalplen / 128;
                         else
                             pagecnt = rfcalplen / 128 + 1; // to calculate out all pagecnt
                         int ecxi = 0;
                         while (pagecnt > 0)
                         {
                             // Reads start from the running address, which may fall mid-page.
                             // Bytes past the file's last value are read but never converted.
                             FEFlatnessValueLatch.Get(FlatnessInfor.PageLen, rfpelBuffer, rfcalFileValueStartAddr + ecxi * FlatnessInfor.PageLen);
                             Array.Copy(rfpelBuffer, 0, plinflexBuffer, ecxi * FlatnessInfor.PageLen , FlatnessInfor.PageLen);
                             pagecnt -= 1;
                             ecxi += 1;
                         }
                         // Advances by the exact byte size, 300 × 8 = 2400 in the example. This
                         // matches WriteCalFile placing the next file's values right after this
                         // file's.
                         rfcalFileValueStartAddr += rfcalplen * sizeof(double);// for next time use
                         // Moves past the number and count slots to the next pair.
                         indexcnt = indexcnt + 2;
                         for (int next = 0; next < rfcalplen; next++)
                         {
                             get_plvalue[next] = BitConverter.ToDouble(plinflexBuffer, next * sizeof(double));
                         }
                         // Adding 100000 restores the full cal file number, and the range 0 to
                         // rfcalplen − 1 selects this file's values from get_plvalue.
                         calFile.SetFlatnessValueRange(rfcalfilenum + FlatnessInfor.filebasenum, 0, rfcalplen - 1, get_plvalue);
                     }
                     calFile.Update();
                     UpdateSerialNumberTableWithSerialNumberInFlash();
                 }
             }
             catch (Exception e)
             {
                 m_HadsErrorBuilder.insertReport(ReportEnumType.RF, "RFFlatnessFlashAccess->ReadCalFile() - Exception thrown for cal file number " + calFile + ": " + e);
             }
         }
         /// <summary>
         /// Returns 1 when flash holds data that should be loaded, and 0 otherwise. A 1 needs the
         /// serial table to exist, the "OK" flag at DateAdr, and a serial and checksum whose first
         /// bytes are not 0xFF. The serial must start with "148", and the checksum bytes must lie
         /// in 48 to 122, which covers the digits and capitals CalculateCheckSum produces. A table
         /// entry with the same serial and checksum gives 0, so unchanged content is not reloaded.
         /// It also sets both public string fields.
         /// </summary>
         private int ReadAndVerifyChecksumAndSerialnumber()
         {
             StringCalFile checkFlatSerialnum =
            AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;

             if (checkFlatSerialnum == null)
             {
                 return 0;
             }
             try
             {
                 byte[] flagcheckBuffer = new byte[2];
                 // The flag occupies the first two bytes at DateAdr. WriteChecksumAndSerialNumber
                 // writes it last, after the serial and checksum verify.
                 FEFlatnessInfoLatch.Get(2, flagcheckBuffer, FlatnessInfor.DateAdr); // start read serialnumber flag
                 if (!Encoding.Default.GetString(flagcheckBuffer).Equals("OK"))
                 {
                     return 0;
                 }
                 Dictionary<string, string> CheckSerialnum = new Dictionary<string, string>();// for compare
                 // The table is read once and compared in the loop further down.
                 CheckSerialnum = checkFlatSerialnum.GetTable(); // for compare
                 byte[] checksumBuffer = new byte[FlatnessInfor.CheckSumLen];
                 FEFlatnessInfoLatch.Get(FlatnessInfor.CheckSumLen, checksumBuffer, FlatnessInfor.CheckSumAdr);
                 Checksumstr = Encoding.Default.GetString(checksumBuffer);// flatness checksum
                 byte[] serialnumBuffer = new byte[FlatnessInfor.SerialNumberLen];
                 FEFlatnessInfoLatch.Get(FlatnessInfor.SerialNumberLen, serialnumBuffer, FlatnessInfor.SerialNumberAdr);
                 Serialnumberstr = Encoding.Default.GetString(serialnumBuffer); // flatness serialnumber
                 // A first byte of 0xFF is taken as an unwritten region.
                 if (serialnumBuffer[0] == 255 || checksumBuffer[0] == 255) // not have the first value
                 {
                     return 0;
                 }
                 // Only the first three characters are compared, case-sensitively.
                 if (string.Compare(Serialnumberstr, 0, "148", 0, 3, false) != 0)// check the first three letters
                 {
                     return 0;
                 }
                 for (int i = 0; i < Checksumstr.Length; i++)//check 0-9 and A-Z
                 {
                     if (checksumBuffer[i] < 48 || checksumBuffer[i] > 122)
                     {
                         return 0;
                     }
                 }
                 // Each key and value is compared over its own length only. A key without trailing
                 // padding therefore still matches the 64-character space-padded serial read from
                 // flash.
                 foreach (KeyValuePair<string, string> pair in CheckSerialnum)//check serialnumber,checksum not the same as before
                 {
                     if (string.Compare(pair.Key, 0, Serialnumberstr, 0, pair.Key.Length, false) == 0
                         && string.Compare(pair.Value, 0, Checksumstr, 0, pair.Value.Length, false) == 0)
                     {
                         return 0;
                     }
                 }
             }
             catch (Exception e)
             {
                 m_HadsErrorBuilder.insertReport(ReportEnumType.RF, "RFFlatnessFlashAccess->ReadAndVerifyChecksumAndSerialnumber() - Exception thrown for cal file number " + Serialnumberstr + ": " + e);
             }
             return 1;//successfully read out and need not write
         }
         /// <summary>
         /// Copies a dictionary holding only the serial and checksum read from flash into the
         /// serial table and saves it. That entry makes the next
         /// ReadAndVerifyChecksumAndSerialnumber return 0 while flash is unchanged. Failures are
         /// logged, not rethrown.
         /// </summary>
         private void UpdateSerialNumberTableWithSerialNumberInFlash()
         {
             StringCalFile checkFlatSerialnum =
             AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;

             if (checkFlatSerialnum == null)
             {
                 return;
             }
             try
             {
                 Dictionary<string, string> Serialdic = new Dictionary<string, string>();
                 Serialdic.Clear();
                 Serialdic.Add(Serialnumberstr, Checksumstr);
                 checkFlatSerialnum.CopyFrom(Serialdic);
                 checkFlatSerialnum.Update();
             }
             catch (Exception e)
             {
                 m_HadsErrorBuilder.insertReport(ReportEnumType.RF, "RFFlatnessFlashAccess->UpdateSerialNumberTableWithSerialNumberInFlash() - Exception thrown for cal file number " + Serialnumberstr + ": " + e);
             }
         }
         /// <summary>
         /// Appends the first Bytescnt bytes of each array in Source to DestArray from index 0. Two
         /// doubles with Bytescnt 8 fill bytes 0 to 15, and the return value is always 1.
         /// </summary>
         private int ConvertArrayListintoByteArray(ArrayList Source, int Bytescnt, byte[] DestArray)
         {
             int index = 0;
             foreach (byte[] realvalue in Source)
             {
                 for (int datacnt = 0; datacnt < Bytescnt; datacnt++)
                     DestArray.SetValue(realvalue[datacnt], index++);
             }
             return 1;
         }
         /// <summary>
         /// Packs the two-byte entries into 1024-byte pages, writing and verifying each full page.
         /// It then appends the 0x3f 0x00 end marker and writes the final page. If the entries end
         /// exactly on a page boundary, the marker starts a new page. An empty list writes nothing,
         /// not even the marker.
         /// </summary>
         private int WriteCalFileInforIntoFlash(ArrayList CalFileInfor)
         {
             byte[] ContainCalFileFlag = new byte[2] { 0x3f, 0x00 };// end marker of the cal file information
             byte[] pageBuffer = new byte[FlatnessInfor.PageLen];
             byte[] checkPageBuf = new byte[FlatnessInfor.PageLen];
             MD5 md5 = new MD5CryptoServiceProvider();  // md5 checksum
             int PageCnt = 0;
             if (CalFileInfor.Count > 0)
             {
                 int checkpelIndex = 0;
                 foreach (byte[] realvalue in CalFileInfor)
                 {
                     for (int datacnt = 0; datacnt < 2; datacnt++)
                     {
                         pageBuffer.SetValue(realvalue[datacnt], checkpelIndex++);
                         // 512 entries fill a page. For example, 128 files give 256 entries, or
                         // 512 bytes, all in page 0, with the marker at bytes 512 and 513.
                         if (checkpelIndex % FlatnessInfor.PageLen == 0)
                         {
                             FEFlatnessCalFileInforLatch.Set(FlatnessInfor.PageLen, pageBuffer, FlatnessInfor.CalFileInforStartAdr + PageCnt * FlatnessInfor.PageLen);
                             byte[] mymd5 = md5.ComputeHash(pageBuffer);
                             FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen, checkPageBuf, FlatnessInfor.CalFileInforStartAdr + PageCnt * FlatnessInfor.PageLen);
                             byte[] checkmd5 = md5.ComputeHash(checkPageBuf);
                             string mymd5str = CalculateCheckSum(mymd5);
                             string checkmd5str = CalculateCheckSum(checkmd5);
                             if (!mymd5str.Equals(checkmd5str))
                             {
                                 string exceptionStr = "CAL file information checksum not match and pagecnt is : " + PageCnt.ToString();
                                 throw new System.IndexOutOfRangeException(exceptionStr);
                             }
                             PageCnt = PageCnt + 1;
                             checkpelIndex = 0;
                         }
                     }
                 }
                 //after for,may not have write full 1024 page
                 pageBuffer.SetValue(ContainCalFileFlag[0], checkpelIndex++);
                 pageBuffer.SetValue(ContainCalFileFlag[1], checkpelIndex++);
                 // write 0x3f 0x00 two bytes
                 FEFlatnessCalFileInforLatch.Set(FlatnessInfor.PageLen, pageBuffer, FlatnessInfor.CalFileInforStartAdr + PageCnt * FlatnessInfor.PageLen);
                 byte[] mymd51 = md5.ComputeHash(pageBuffer);
                 FEFlatnessCalFileInforLatch.Get(FlatnessInfor.PageLen, checkPageBuf, FlatnessInfor.CalFileInforStartAdr + PageCnt * FlatnessInfor.PageLen);
                 byte[] checkmd51 = md5.ComputeHash(checkPageBuf);
                 string mymd5str1 = CalculateCheckSum(mymd51);
                 string checkmd5str1 = CalculateCheckSum(checkmd51);
                 if (!mymd5str1.Equals(checkmd5str1))
                 {
                     string exceptionStr = "CAL file information checksum not match and pagecnt is : " + PageCnt.ToString();
                     throw new System.IndexOutOfRangeException(exceptionStr);
                 }
             }
             return 1;
         }
         /// <summary>
         /// Writes the board serial padded with spaces to 64 bytes, then the 16-character checksum,
         /// then the "OK" flag. Each is read back, and a byte mismatch throws
         /// IndexOutOfRangeException. The flag goes last, after both fields verify. The pair is
         /// also copied into the serial table, which is saved only after every check passes.
         /// </summary>
         private int WriteChecksumAndSerialNumber(string Checksum)
         {
             StringCalFile checkFlatSerialnum =
             AlignDataFactory.Instance.GetCalFile("FE_SerialNumber") as StringCalFile;

             Dictionary<string, string> Serialdic = new Dictionary<string, string>();
             // An empty string comes back when no EEPROM header matches, and it is written and
             // stored like any other serial.
             string serialnumberstr = ReadFEboardHeader(); // read out the serialnumber
             byte[] Serialnumberbuffer = new byte[FlatnessInfor.SerialNumberLen];
             byte[] Serialnumberbuffer1 = new byte[FlatnessInfor.SerialNumberLen];
             byte[] Flatcheckbuffer = new byte[FlatnessInfor.CheckSumLen];
             byte[] Flatcheckbuffer1 = new byte[FlatnessInfor.CheckSumLen];
             byte[] flagbuffer = new byte[2];
             Serialdic.Add(serialnumberstr, Checksum);
             checkFlatSerialnum.CopyFrom(Serialdic);
             Serialnumberbuffer1 = Encoding.Default.GetBytes(serialnumberstr);
             // Padding fixes the byte count at 64. Only the first serialnumberstr.Length bytes are
             // compared after the read-back.
             FEFlatnessInfoLatch.Set(FlatnessInfor.SerialNumberLen, Encoding.Default.GetBytes(serialnumberstr.PadRight(FlatnessInfor.SerialNumberLen)), FlatnessInfor.SerialNumberAdr);
             FEFlatnessInfoLatch.Get(FlatnessInfor.SerialNumberLen, Serialnumberbuffer, FlatnessInfor.SerialNumberAdr);
             for (int i = 0; i < serialnumberstr.Length; i++)
             {
                 if (Serialnumberbuffer[i] != Serialnumberbuffer1[i])
                 {
                     string exceptionStr = "Serialnumber checksum not match ! ";
                     throw new System.IndexOutOfRangeException(exceptionStr);
                 }
             }
             Flatcheckbuffer1 = Encoding.Default.GetBytes(Checksum);
             // The checksum string from CalculateCheckSum is 16 characters, filling CheckSumLen
             // exactly.
             FEFlatnessInfoLatch.Set(FlatnessInfor.CheckSumLen, Encoding.Default.GetBytes(Checksum), FlatnessInfor.CheckSumAdr);
             FEFlatnessInfoLatch.Get(FlatnessInfor.CheckSumLen, Flatcheckbuffer, FlatnessInfor.CheckSumAdr);
             for (int i = 0; i < Checksum.Length; i++)
             {
                 if (Flatcheckbuffer1[i] != Flatcheckbuffer[i])
                 {
                     string exceptionStr = "Checksum checksum not match ";
                     throw new System.IndexOutOfRangeException(exceptionStr);
                 }
             }
             // 0x4f and 0x4b are the ASCII codes of 'O' and 'K', the value
             // ReadAndVerifyChecksumAndSerialnumber looks for.
             FEFlatnessInfoLatch.Set(2, Encoding.Default.GetBytes("OK"), FlatnessInfor.DateAdr);
             FEFlatnessInfoLatch.Get(2, flagbuffer, FlatnessInfor.DateAdr); // start read serialnumber flag
             for (int j = 0; j < 2; j++)
             {
                 if (flagbuffer[0] != 0x4f || flagbuffer[1] != 0x4b)
                 {
                     string exceptionStr = "Flag checksum not match  ";
                     throw new System.IndexOutOfRangeException(exceptionStr);
                 }
             }
             checkFlatSerialnum.Update();// the serialnumber listview will be updated after read serialnumber in dll
             return 1;
         }
         /// <summary>
         /// Returns the header string of the first EEPROM whose hardware ID matches "0148" over
         /// four characters, or an empty string when none matches.
         /// </summary>
         public string ReadFEboardHeader() // specal for fe board header
         {
             ArrayList Headers = HardwareManagerWrapper.GetEepromHeaders();
             ManagedEepromHeader Header;
             string HeaderStr;
             string Headerstr = "";
             for (int i = 0; i < Headers.Count; i++)
             {
                 Header = (ManagedEepromHeader)Headers[i];
                 HeaderStr = Header.HardwareIdString;
                 if (string.Compare(HeaderStr, 0, "0148.00", 0, 4, false) == 0)
                 {
                     Headerstr = Header.HeaderString;
                     break; // jump out for
                 }
             }
             return Headerstr;
         }
         /// <summary>
         /// Maps each of the 16 hash bytes to a digit or capital letter by taking it modulo 36: 0
         /// to 9 become '0' to '9', and 10 to 35 become 'A' to 'Z'. For example, 200 % 36 = 20, and
         /// 20 − 10 + 0x41 = 0x4B, which is 'K'. The mapped bytes overwrite CheckHash in place
         /// before being decoded, so callers must copy the raw hash first if they need it.
         /// </summary>
         public string CalculateCheckSum(byte[] CheckHash) // added A-Z before 0-9,wanna to get  capital letters and numbers
         {
             string checkSumStr = "";
             int[] trans = new int[16];
             for (int i = 0; i < 16; i++)
             {
                 trans[i] = CheckHash[i] % 36;
                 if (trans[i] < 10)
                 {
                     trans[i] = trans[i] + 0x30;
                 }
                 else
                 {
                     trans[i] = trans[i] - 10;// to start from 0x41 to form the alphabet
                     trans[i] = trans[i] + 0x41;
                 }
                 CheckHash[i] = (byte)trans[i];
             }
             checkSumStr = Encoding.Default.GetString(CheckHash);
             return checkSumStr;
         }
        #endregion
        #region FlatnessCalFile//3 bytes skip
         /// <summary>
         /// These overloads handle the temperature-at-flatness table and the AC coupling corner in
         /// the info region, not the value region.
         /// </summary>
         public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
         {
             WriteTempAtFlatnessTable(calFileNumber, calFile);
         }
         public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
         {
             ReadTempAtFlatnessTable(calFileNumber, calFile);

         }
         /// <summary>
         /// Copies calFile entries 1 to 44 as doubles into bytes 0 to 351, writes the 376-byte
         /// region, reads it back and compares MD5 strings. It then does the same for entry 1 of
         /// the ACCouplingCorner cal file at address 620. A mismatch throws
         /// IndexOutOfRangeException; otherwise it returns 1.
         /// </summary>
         public int WriteTempAtFlatnessTable(int calFileNumber, BasicCalFile calFile) // 44 values
         {
             double[] valuebuffer = new double[FlatnessInfor.TempCnt];
             byte[] tempatfltBuff = new byte[FlatnessInfor.TempAtFlatLen];
             byte[] checktempBuffer = new byte[FlatnessInfor.TempAtFlatLen];
             ArrayList TempAtFltArr = new ArrayList();
             MD5 md5 = new MD5CryptoServiceProvider();
             string mymd5str, checkmd5str;
             for (int i = 0; i < FlatnessInfor.TempCnt; i++)
             {
                 // Cal file indices start at 1, so table slot i holds calFile[i + 1].
                 valuebuffer[i] = calFile[i + 1];//different with pl
                 TempAtFltArr.Add(BitConverter.GetBytes(valuebuffer[i]));
                 // Runs on every pass with the growing list, so each pass rewrites all bytes from
                 // 0. After the last pass all 44 values are in place and bytes 352 to 375 stay
                 // zero.
                 ConvertArrayListintoByteArray(TempAtFltArr, sizeof(double), tempatfltBuff);
             }
             FEFlatnessInfoLatch.Set(FlatnessInfor.TempAtFlatLen, tempatfltBuff, FlatnessInfor.TempAtFlatnessAdr);
             FEFlatnessInfoLatch.Get(FlatnessInfor.TempAtFlatLen, checktempBuffer, FlatnessInfor.TempAtFlatnessAdr);
             byte[] mymd51 = md5.ComputeHash(tempatfltBuff);
             byte[] checkmd51 = md5.ComputeHash(checktempBuffer);
             mymd5str = CalculateCheckSum(mymd51);
             checkmd5str = CalculateCheckSum(checkmd51);
             if (!mymd5str.Equals(checkmd5str))
             {
                 String exceptionstr = "Temperature data at flatness write not match read! ";
                 throw new System.IndexOutOfRangeException(exceptionstr);
             }
             // Clearing the list makes the AC coupling value the only entry, so it converts to
             // bytes 0 to 7.
             TempAtFltArr.Clear();
             BasicCalFile TempAtFlt = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
             TempAtFltArr.Add(BitConverter.GetBytes(TempAtFlt[1]));
             byte[] wantserialbuf = new byte[FlatnessInfor.ACCouplerCorLen];
             ConvertArrayListintoByteArray(TempAtFltArr, FlatnessInfor.ACCouplerCorLen, wantserialbuf);
             FEFlatnessInfoLatch.Set(FlatnessInfor.ACCouplerCorLen, wantserialbuf, FlatnessInfor.ACCouplerCorAdr);
             byte[] getserialbuf = new byte[FlatnessInfor.ACCouplerCorLen];
             FEFlatnessInfoLatch.Get(FlatnessInfor.ACCouplerCorLen, getserialbuf, FlatnessInfor.ACCouplerCorAdr);
             mymd51 = md5.ComputeHash(wantserialbuf);
             checkmd51 = md5.ComputeHash(getserialbuf);
             mymd5str = CalculateCheckSum(mymd51);
             checkmd5str = CalculateCheckSum(checkmd51);
             if (!mymd5str.Equals(checkmd5str))
             {
                 String exceptionstr = "ACCouplerCorner write not match read! ";
                 throw new System.IndexOutOfRangeException(exceptionstr);
             }
             return 1;
         }
         /// <summary>
         /// Loads the temperature table into calFile only if none of its 44 slots is erased (all
         /// eight bytes 0xFF). A value that is NaN, an infinity, double.MaxValue or double.MinValue
         /// blocks the Update, though valid values on either side are still assigned. It then loads
         /// the AC coupling corner, returning 0 if that slot is erased and 1 otherwise.
         /// </summary>
         public int ReadTempAtFlatnessTable(int calFileNumber, BasicCalFile calFile)
         {
             byte[] tempatfltBuffer = new byte[FlatnessInfor.TempAtFlatLen];
             double[] checkValue = new double[FlatnessInfor.TempCnt];
             int rfcheckfileflag = 1;

             FEFlatnessInfoLatch.Get(FlatnessInfor.TempAtFlatLen, tempatfltBuffer, FlatnessInfor.TempAtFlatnessAdr);
             // Stops at 376 − 24 = 352, so only the 44 written slots are checked and the unused
             // tail is skipped.
             for (int i = 0; i < FlatnessInfor.TempAtFlatLen - 24; i += 8)
             {
                 if (tempatfltBuffer[i] == 255 && tempatfltBuffer[i + 1] == 255 && tempatfltBuffer[i + 2] == 255 && tempatfltBuffer[i + 3] == 255
                       && tempatfltBuffer[i + 4] == 255 && tempatfltBuffer[i + 5] == 255 && tempatfltBuffer[i + 6] == 255 && tempatfltBuffer[i + 7] == 255)
                 {
                     rfcheckfileflag = 0;
                 }
             }
             // Becomes 0 as soon as one stored value is rejected, which skips calFile.Update.
             int flatcanwrite = 1; // whether flatness refrecated to write into eeprom,for temp
             if (rfcheckfileflag == 1) // for write into flatness
             {
                 for (int i = 0; i < FlatnessInfor.TempCnt; i++)
                 {
                     checkValue[i] = BitConverter.ToDouble(tempatfltBuffer, i * sizeof(double));
                     if (!double.IsNaN(checkValue[i]) && checkValue[i] != double.MaxValue && checkValue[i] != double.MinValue && checkValue[i] != double.NegativeInfinity && checkValue[i] != double.PositiveInfinity)
                     {
                         calFile[i + 1] = checkValue[i];
                     }
                     else
                     {
                         flatcanwrite = 0;
                     }
                 }
                 if (flatcanwrite == 1)
                 {
                     calFile.Update();
                 }
             }
             // The AC coupling value reuses the temperature buffer, reading only its first 8
             // bytes.
             BasicCalFile ATttl = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
             FEFlatnessInfoLatch.Get(FlatnessInfor.ACCouplerCorLen, tempatfltBuffer, FlatnessInfor.ACCouplerCorAdr);
             if (tempatfltBuffer[0] == 255 && tempatfltBuffer[1] == 255 && tempatfltBuffer[2] == 255 && tempatfltBuffer[3] == 255
                && tempatfltBuffer[4] == 255 && tempatfltBuffer[5] == 255 && tempatfltBuffer[6] == 255 && tempatfltBuffer[7] == 255)
             {
                 return 0;
             }
             double ATvalue = BitConverter.ToDouble(tempatfltBuffer, 0);
             // An invalid AC coupling value leaves the cal file unchanged but the method still
             // returns 1.
             if (!double.IsNaN(ATvalue) && ATvalue != double.MaxValue && ATvalue != double.MinValue && ATvalue != double.NegativeInfinity && ATvalue != double.PositiveInfinity)
             {
                 ATttl[1] = ATvalue;
                 ATttl.Update();
             }
             return 1;
         }
#endregion
    };
}

namespace HADS
{
    /// <summary>
    /// Pairs a preselector filter band with a frequency response band.
    /// </summary>
    public class RFPreselFreqRespBand
    {
        private RFPresel_BandLockEnum m_rfpreselBand;
        private FreqRespBand m_freqRespBand;

        public RFPreselFreqRespBand(RFPresel_BandLockEnum rfpreselBand, MixFreqBandRouteSelectEnum band, double start, double stop)
        {
            m_freqRespBand = new FreqRespBand(band, start, stop);
            m_rfpreselBand = rfpreselBand;
        }

        /// <summary>
        /// The filter band is −1 cast to the enum. FilterBand returns that until CopyParameters
        /// with another RFPreselFreqRespBand copies a band in.
        /// </summary>
        public RFPreselFreqRespBand()
        {
            m_freqRespBand = new FreqRespBand();
            m_rfpreselBand = (RFPresel_BandLockEnum)(-1);
        }

        public void CopyParameters(RFPreselFreqRespBand arg)
        {
            m_freqRespBand.CopyParameters(arg.FreqRespBand);
            m_rfpreselBand = arg.FilterBand;
        }

        /// <summary>
        /// Copies only the frequency response band and leaves FilterBand unchanged.
        /// </summary>
        public void CopyParameters(FreqRespBand arg)
        {
            m_freqRespBand.CopyParameters(arg);
        }

        public RFPresel_BandLockEnum FilterBand
        {
            get { return m_rfpreselBand; }
        }

        public FreqRespBand FreqRespBand
        {
            get { return m_freqRespBand; }
        }
    }

    /// <summary>
    /// Identifies a flatness correction by its hardware settings. Equals and GetHashCode agree, so
    /// instances can serve as dictionary keys.
    /// </summary>
    public class RFPreselFlatnessCorrectionKey
    {
        protected bool m_EAtten;
        protected int m_EAttenValue;
        protected int m_MAttenValue;
        protected bool m_Coupling;
        protected bool m_Preamp;
        protected MixFreqBandRouteSelectEnum m_band;
        protected Agilent.Physics.SignalInput m_Port;
        protected bool m_Presel;
        protected bool m_PreselectorAbsent;
        protected bool m_LowBandSwitchOff;
        protected bool m_RFIOLoopbackCorrections;
        protected bool m_rfPreselSecondInputSelected;
        protected bool m_rfPreselected;
        protected int m_filterBand;
        protected double m_centerFrequency;

        public RFPreselFlatnessCorrectionKey(
                                            bool EAtten,
                                            int EAttenValue,
                                            int MAttenValue,
                                            bool Coupling,
                                            bool Preamp,
                                            MixFreqBandRouteSelectEnum band,
                                            Agilent.Physics.SignalInput Port,
                                            bool Presel,
                                            bool PreselectorAbsent,
                                            bool LowBandSwitchOff,
                                            bool rfPreselSecondInputSelected,
                                            bool rfPreselected,
                                            int filterBand,
                                            double centerFrequency
                                            )
        {
            m_EAtten = EAtten;
            m_EAttenValue = EAttenValue;
            m_MAttenValue = MAttenValue;
            m_Coupling = Coupling;
            m_Preamp = Preamp;
            m_band = band;
            m_Port = Port;
            m_Presel = Presel;
            m_PreselectorAbsent = PreselectorAbsent;
            m_LowBandSwitchOff = LowBandSwitchOff;
            m_rfPreselSecondInputSelected = rfPreselSecondInputSelected;
            m_rfPreselected = rfPreselected;
            m_filterBand = filterBand;
            m_centerFrequency = centerFrequency;
        }

        /// <summary>
        /// XORs the hashes of all fields, so keys that Equals treats as equal get the same hash
        /// code. Unequal keys may still collide, which Equals resolves.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= m_EAtten.GetHashCode();
            hashCode ^= m_EAttenValue.GetHashCode();
            hashCode ^= m_MAttenValue.GetHashCode();
            hashCode ^= m_Coupling.GetHashCode();
            hashCode ^= m_Preamp.GetHashCode();
            hashCode ^= m_band.GetHashCode();
            hashCode ^= m_Port.GetHashCode();
            hashCode ^= m_Presel.GetHashCode();
            hashCode ^= m_PreselectorAbsent.GetHashCode();
            hashCode ^= m_LowBandSwitchOff.GetHashCode();
            hashCode ^= m_RFIOLoopbackCorrections.GetHashCode();
            hashCode ^= m_rfPreselSecondInputSelected.GetHashCode();
            hashCode ^= m_rfPreselected.GetHashCode();
            hashCode ^= m_filterBand.GetHashCode();
            hashCode ^= m_centerFrequency.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Equal only to another key of this type whose every field matches. The center frequency
        /// uses exact double equality, so frequencies differing in any bit are different keys.
        /// </summary>
        public override bool Equals(object peerIn)
        {
            RFPreselFlatnessCorrectionKey peer = peerIn as RFPreselFlatnessCorrectionKey;

            bool isEqual = peer != null &&
                    m_EAtten == peer.m_EAtten &&
                    m_EAttenValue == peer.m_EAttenValue &&
                    m_MAttenValue == peer.m_MAttenValue &&
                    m_Coupling == peer.m_Coupling &&
                    m_Preamp == peer.m_Preamp &&
                    m_band == peer.m_band &&
                    m_Port == peer.m_Port &&
                    m_Presel == peer.m_Presel &&
                    m_PreselectorAbsent == peer.m_PreselectorAbsent &&
                    m_LowBandSwitchOff == peer.m_LowBandSwitchOff && 
                    m_RFIOLoopbackCorrections == peer.m_RFIOLoopbackCorrections &&
                    m_rfPreselSecondInputSelected == peer.m_rfPreselSecondInputSelected &&
                    m_rfPreselected == peer.m_rfPreselected &&
                    m_filterBand == peer.m_filterBand &&
                    m_centerFrequency == peer.m_centerFrequency;


            return isEqual;
        }
    }
}
