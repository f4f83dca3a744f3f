/*
 * Adds EEPROM storage for 4800 MHz spur calibration data, carried by cal file 770, and changes one
 * sampler ADC conversion constant. EESpurData maps a 32-byte record of two 64-bit frequencies and
 * seven 16-bit settings, and EESpurUpdate maps a separate 4-byte marker. Writing the cal file
 * stores the record with a checksum. Reading it first checks the marker and, when the marker is
 * absent, writes the cal file's current values to EEPROM and records the marker before reading
 * back. The 16-bit settings are kept in network byte order, with non-negative MLIF limits divided
 * by 10000.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Net;

namespace HADS
{
    public class YTOSynthesizerRev5 : YTOSynthesizerRev4
    {
        #region P5Consts

        // ////////////////////////////////////////////////////
        // Provides symbolic names for constants used internally.
        private class P5Consts
        {
            /// <summary>
            /// Positions of the nine cal file entries, in the same order as the EESpurData fields;
            /// SpurData4800MHz is the cal file number and SpurUpdateValue is the marker showing the
            /// EEPROM has been seeded from the cal file.
            /// </summary>
            public const int SpurDataStartIndex = 0;
            public const int SpurDataStopIndex = 0x01;
            public const int SpurDataMLIFLoLimitIndex = 0x02;
            public const int SpurDataMLIFHiLimitIndex = 0x03;
            public const int SpurDataMLIFFilterIndex = 0x04;
            public const int SpurDataMLLockAngleDACIndex = 0x05;
            public const int SpurDataOLLockAngleDACIndex = 0x06;
            public const int SpurDataMLPhaseDetGainDLNIndex = 0x07;
            public const int SpurDataMLPhaseDetGainDLWIndex = 0x08;
            public const int SpurData4800MHz = 770;
            public const int SpurUpdateValue = 0x32627C;
        }

        #endregion


        #region Constants

        /// <summary>
        /// Divisor between the Hz values in the cal file and the units stored for non-negative MLIF
        /// limits.
        /// </summary>
        private const double TensOfKHzToMHz = 10000d;
        /// <summary>
        /// EESpurData layout: 64-bit start at offset 2 and stop at 10, then 16-bit fields every two
        /// bytes from 18 to 30, filling the 32 bytes; bytes 0 and 1 are not touched by Synchronize.
        /// </summary>
        private const int SPURDATABYTELEN = 32;
        private const int SPURSTARTINDEX = 2;
        private const int SPURSTOPINDEX = 10;
        private const int SPURMLIFLOINDEX = 18;
        private const int SPURMLIFHIINDEX = 20;
        private const int SPURMLIFFILTRINDEX = 22;
        private const int SPURMLLADACINDEX = 24;
        private const int SPUROLLADACINDEX = 26;
        private const int SPURMLPDGNDLNINDEX = 28;
        private const int SPURMLPDGNDLWINDEX = 30;
        /// <summary>
        /// The marker value starts at offset 0 and is 4 bytes long, so it fills the whole marker
        /// record.
        /// </summary>
        private const int SPURUPDATEBYTELEN = 4;
        private const int SPURUPDATEVALUEINDEX = 0;

        #endregion


        #region Fields 

        /// <summary>
        /// Latch that holds the EESpurData record.
        /// </summary>
        public ManagedEepromLatch LOFreq4800MHzSpurData;
        /// <summary>
        /// Latch that holds the EESpurUpdate marker, kept apart from the data record.
        /// </summary>
        public ManagedEepromLatch LOFreq4800MHzSpurUpdate;

        #endregion


        #region EESpurData

        /// <summary>
        /// Moves the spur record between m_EepromData and its fields with BitConverter in machine
        /// byte order; callers do any swapping to network order.
        /// </summary>
        private class EESpurData : EepromCalData
        {
            public UInt64 SpurStartFreq;
            public UInt64 SpurStopFreq;
            public Int16 LoMlifLimit;   // 10 KHz
            public Int16 HiMlifLimit;   // 10 KHz
            public Int16 MlifFilter;
            public Int16 MlLockAngleDac;
            public Int16 OlLockAngleDac;
            public Int16 MlPhaseDetGainDln;
            public Int16 MlPhaseDetGainDlw;


            public EESpurData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, SPURDATABYTELEN)
            {
            }


            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (EepromCalDataSyncOptions.FromByteArrayToFields == syncDirection)
                {
                    SpurStartFreq = BitConverter.ToUInt64(m_EepromData, SPURSTARTINDEX);
                    SpurStopFreq = BitConverter.ToUInt64(m_EepromData, SPURSTOPINDEX);
                    LoMlifLimit = BitConverter.ToInt16(m_EepromData, SPURMLIFLOINDEX);
                    HiMlifLimit = BitConverter.ToInt16(m_EepromData, SPURMLIFHIINDEX);
                    MlifFilter = BitConverter.ToInt16(m_EepromData, SPURMLIFFILTRINDEX);
                    MlLockAngleDac = BitConverter.ToInt16(m_EepromData, SPURMLLADACINDEX);
                    OlLockAngleDac = BitConverter.ToInt16(m_EepromData, SPUROLLADACINDEX);
                    MlPhaseDetGainDln = BitConverter.ToInt16(m_EepromData, SPURMLPDGNDLNINDEX);
                    MlPhaseDetGainDlw = BitConverter.ToInt16(m_EepromData, SPURMLPDGNDLWINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(SpurStartFreq), 0, m_EepromData, SPURSTARTINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(SpurStopFreq), 0, m_EepromData, SPURSTOPINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(LoMlifLimit), 0, m_EepromData, SPURMLIFLOINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(HiMlifLimit), 0, m_EepromData, SPURMLIFHIINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlifFilter), 0, m_EepromData, SPURMLIFFILTRINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlLockAngleDac), 0, m_EepromData, SPURMLLADACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(OlLockAngleDac), 0, m_EepromData, SPUROLLADACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlPhaseDetGainDln), 0, m_EepromData, SPURMLPDGNDLNINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(MlPhaseDetGainDlw), 0, m_EepromData, SPURMLPDGNDLWINDEX, 2);
                }
            }
        }

        #endregion


        #region EESpurUpdate

        /// <summary>
        /// Marker record with one 32-bit value, read by SpurDataNeedsUpdate and written by
        /// RecordSpurDataUpdate.
        /// </summary>
        private class EESpurUpdate : EepromCalData
        {
            public UInt32 UpdateVal;


            public EESpurUpdate(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, SPURUPDATEBYTELEN)
            {
            }


            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (EepromCalDataSyncOptions.FromByteArrayToFields == syncDirection)
                {
                    UpdateVal = BitConverter.ToUInt32(m_EepromData, SPURUPDATEVALUEINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(UpdateVal), 0, m_EepromData, SPURUPDATEVALUEINDEX, SPURUPDATEBYTELEN);
                }
            }
        }

        #endregion


        #region Interface Implementation

        /// <summary>
        /// Binds the two spur latches after everything the base classes bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            LOFreq4800MHzSpurData.Bind(hwMgr);
            LOFreq4800MHzSpurUpdate.Bind(hwMgr);
        }


        #endregion


        #region Virtual Method Overrides

        /// <summary>
        /// Same conversion as Rev4 except the third constant, 348 instead of 825.
        /// </summary>
        protected override double SamplerPositiveRaw(uint MUXChannel)
        {
            return ConvertAdc(AnalogMuxAdcReading(MUXChannel), 100, 348, LargeResistance, 0);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Returns false only when the marker read from EEPROM, converted from network order,
        /// equals SpurUpdateValue; any other contents mean the record still needs seeding.
        /// </summary>
        private bool SpurDataNeedsUpdate()
        {
            bool result = true;
            EESpurUpdate spurData = new EESpurUpdate(LOFreq4800MHzSpurUpdate);
            spurData.Read();

            // The unsigned value goes through conv so the Int32 overload of NetworkToHostOrder can
            // swap it.
            LogicalMeasHW.Int32ToUInt32 conv = new LogicalMeasHW.Int32ToUInt32();
            conv.UInt32Field = spurData.UpdateVal;
            conv.Int32Field = IPAddress.NetworkToHostOrder(conv.Int32Field);

            if ((int)P5Consts.SpurUpdateValue == conv.UInt32Field)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Stores SpurUpdateValue in network order, the form SpurDataNeedsUpdate converts back.
        /// </summary>
        private void RecordSpurDataUpdate()
        {
            EESpurUpdate spurData = new EESpurUpdate(LOFreq4800MHzSpurUpdate);

            LogicalMeasHW.Int32ToUInt32 conv;
            conv = new LogicalMeasHW.Int32ToUInt32();
            conv.UInt32Field = (int)P5Consts.SpurUpdateValue;
            conv.Int32Field = IPAddress.HostToNetworkOrder(conv.Int32Field);

            spurData.UpdateVal = conv.UInt32Field;
            spurData.Write();
        }


        #endregion


        #region ICalFileIO Implementation

        /// <summary>
        /// Cal file 770 goes to the spur EEPROM record; other numbers pass up the base class chain.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            if ((int)P5Consts.SpurData4800MHz == fileN)
            {
                WriteEepromSpurData(file, LOFreq4800MHzSpurData);
            }
            else
            {
                base.WriteCalFile(fileN, file);
            }
        }

        /// <summary>
        /// On read, file 770 may first write to EEPROM; see ReadEepromSpurData.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if ((int)P5Consts.SpurData4800MHz == fileN)
                ReadEepromSpurData(file, LOFreq4800MHzSpurData);
            else
                base.ReadCalFile(fileN, file);
        }


        /// <summary>
        /// Requires exactly nine indices, each 0 to 8, and any other index throws; a fresh record
        /// is filled, checksummed and written.
        /// </summary>
        private void WriteEepromSpurData(BasicCalFile file, ManagedEepromLatch dataLatch)
        {
            if (null == file.Indices || 9 != file.Indices.Count)
            {
                string err = string.Format("YTOSynthesizerRev5::WriteEepromSpurData: {0}; CalFile count error", file.FileName);
                throw new Exception(err);
            }

            EESpurData pwrDacData = new EESpurData(dataLatch);

            foreach (int index in file.Indices)
            {
                double val = file[index];  // shortcut

                switch (index)
                {
                    case (int)P5Consts.SpurDataStartIndex:
                        // Frequencies go through EepromConverter with no byte swap here.
                        pwrDacData.SpurStartFreq = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    case (int)P5Consts.SpurDataStopIndex:
                        pwrDacData.SpurStopFreq = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    // Example: 1,234,567 Hz becomes 123.4567 + 0.5 and truncates to 123; negative
                    // values are stored unscaled and truncate toward zero, so -3.7 becomes -3. The
                    // largest positive limit that fits is 32767 units, 327,670,000 Hz.
                    case (int)P5Consts.SpurDataMLIFLoLimitIndex:
                        // Special case for LoMlifLimit, positive values are
                        // defined in Hz, but are stored in EEPROM
                        // in 10's of KHz. Due to storage size limitation.
                        pwrDacData.LoMlifLimit = IPAddress.HostToNetworkOrder((Int16)(val / ((val >= 0) ? TensOfKHzToMHz : 1) + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataMLIFHiLimitIndex:
                        // Special case for HiMlifLimit, positive values are
                        // defined in Hz, but are stored in EEPROM
                        // in 10's of KHz. Due to storage size limitation.
                        pwrDacData.HiMlifLimit = IPAddress.HostToNetworkOrder((Int16)(val / ((val >= 0) ? TensOfKHzToMHz : 1) + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataMLIFFilterIndex:
                        // Non-negative values round to nearest (12.6 to 13), negative ones
                        // truncate toward zero (-12.6 to -12), then the result is swapped to
                        // network order.
                        pwrDacData.MlifFilter = IPAddress.HostToNetworkOrder((Int16)(val + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataMLLockAngleDACIndex:
                        pwrDacData.MlLockAngleDac = IPAddress.HostToNetworkOrder((Int16)(val + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataOLLockAngleDACIndex:
                        pwrDacData.OlLockAngleDac = IPAddress.HostToNetworkOrder((Int16)(val + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataMLPhaseDetGainDLNIndex:
                        pwrDacData.MlPhaseDetGainDln = IPAddress.HostToNetworkOrder((Int16)(val + ((val >= 0) ? .5 : 0)));
                        break;
                    case (int)P5Consts.SpurDataMLPhaseDetGainDLWIndex:
                        pwrDacData.MlPhaseDetGainDlw = IPAddress.HostToNetworkOrder((Int16)(val + ((val >= 0) ? .5 : 0)));
                        break;
                    default:
                        string msg = string.Format("YTOSynthesizerRev5::WriteEepromSpurData: {0}; CalFile overflow", file.FileName);
                        throw new Exception(msg);
                }


            }

            // The checksum covers the finished record and is stored in network order, as the read
            // path expects.
            pwrDacData.CheckSum = IPAddress.HostToNetworkOrder(pwrDacData.ComputeCheckSum());
            pwrDacData.Write();
        }


        /// <summary>
        /// Seeding runs before the count check, but WriteEepromSpurData applies the same nine-index
        /// check, and the marker is recorded only after the write returns, so a rejected file
        /// leaves the marker unset.
        /// </summary>
        private void ReadEepromSpurData(BasicCalFile file, ManagedEepromLatch dataLatch)
        {
            // Writes the calfile spur data to EEPROM once,
            // when the update marker is not found.
            if (SpurDataNeedsUpdate())
            {
                WriteEepromSpurData(file, dataLatch);
                RecordSpurDataUpdate();
            }

            if (null == file.Indices || 9 != file.Indices.Count)
            {
                string err = string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0}; CalFile count error", file.FileName);
                throw new Exception(err);
            }

            // Reads back even right after seeding, so the cal file ends up with the values as
            // stored, including any loss from MLIF scaling.
            EESpurData pwrDacData = new EESpurData(dataLatch);
            pwrDacData.Read();

            // A checksum mismatch throws before any cal file entry changes.
            if (IPAddress.NetworkToHostOrder(pwrDacData.CheckSum) != pwrDacData.ComputeCheckSum())
            {
                string err = string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0} Checksum failure", dataLatch.Name);
                throw new Exception(err);
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case (int)P5Consts.SpurDataStartIndex:
                        // NetworkHostToOrder not necessary here.
                        file[index] = EepromConverter.ConvertEepromDataToCalData(pwrDacData.SpurStartFreq);
                        break;
                    case (int)P5Consts.SpurDataStopIndex:
                        // NetworkHostToOrder not necessary here.
                        file[index] = EepromConverter.ConvertEepromDataToCalData(pwrDacData.SpurStopFreq);
                        break;
                    case (int)P5Consts.SpurDataMLIFLoLimitIndex:
                        // Special case for LoMlifLimit, positive values are
                        // defined in Hz, but are stored in EEPROM
                        // in 10's of KHz. Due to storage size limitation.
                        Int16 MidMlifLimit = IPAddress.NetworkToHostOrder(pwrDacData.LoMlifLimit);
                        // Reverses the write scaling: stored 123 becomes 1,230,000 Hz, while
                        // negative stored values come back unscaled.
                        file[index] = (double)MidMlifLimit * ((MidMlifLimit >= 0) ? TensOfKHzToMHz : 1);
                        break;
                    case (int)P5Consts.SpurDataMLIFHiLimitIndex:
                        // Special case for HiMlifLimit, positive values are
                        // defined in Hz, but are stored in EEPROM
                        // in 10's of KHz. Due to storage size limitation.
                        MidMlifLimit = IPAddress.NetworkToHostOrder(pwrDacData.HiMlifLimit);
                        file[index] = (double)MidMlifLimit * ((MidMlifLimit >= 0) ? TensOfKHzToMHz : 1);
                        break;
                    case (int)P5Consts.SpurDataMLIFFilterIndex:
                        // The remaining fields only need the byte swap undone.
                        file[index] = (double)IPAddress.NetworkToHostOrder(pwrDacData.MlifFilter);
                        break;
                    case (int)P5Consts.SpurDataMLLockAngleDACIndex:
                        file[index] = (double)IPAddress.NetworkToHostOrder(pwrDacData.MlLockAngleDac);
                        break;
                    case (int)P5Consts.SpurDataOLLockAngleDACIndex:
                        file[index] = (double)IPAddress.NetworkToHostOrder(pwrDacData.OlLockAngleDac);
                        break;
                    case (int)P5Consts.SpurDataMLPhaseDetGainDLNIndex:
                        file[index] = (double)IPAddress.NetworkToHostOrder(pwrDacData.MlPhaseDetGainDln);
                        break;
                    case (int)P5Consts.SpurDataMLPhaseDetGainDLWIndex:
                        file[index] = (double)IPAddress.NetworkToHostOrder(pwrDacData.MlPhaseDetGainDlw);
                        break;
                    default:
                        string msg = string.Format("YTOSynthesizerRev5::ReadEepromSpurData: {0}; CalFile overflow", file.FileName);
                        throw new Exception(msg);
                }

            }
        }


        #endregion
    }
}
