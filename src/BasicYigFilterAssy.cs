using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using Agilent.SAPhysics.Hardware.LogicalHardware;

namespace HADS
{
    /// <summary>
    /// BasicYigFilterAssy is the RF82335 interface. It provides logical hardware functions on
    /// latches.
    /// </summary>
    public class BasicYigFilterAssy : LogicalMeasHW
    {
        //// ***** CLASS DATA MEMBERS ***** ////
        // These are the kinds of AlignData that the RF82335 can write.
        #region CalFileData

        private const int YTFCOEFFICIENTBYTELEN = 82;
        private const int TUNETEMPINDEX = 2;
        private const int TUNEDATETIMEINDEX = 4;
        private const int TUNESLOPEINDEX = 12;
        private const int TUNEOFFSETINDEX = 16;
        private const int YTFOFFSETINDEX = 18;
        private const int YTFOFFSETLEN = 64;
        private const int YTFDELAYCOMPBYTELEN = 34;
        private const int DELAYCOMPTEMPINDEX = 2;
        private const int DELAYCOMPDATETIMEINDEX = 4;
        private const int DELAYCOMPCOEFFINDEX = 12;
        private const int DELAYCOMPCOEFFLEN = 22;

        #endregion

        //// ***** INSTANCE DATA MEMBERS ***** ////
        // These are the functional latches accessed by the hardware service.
        #region LatchNames

        public ManagedLatch ByfaDriftRamAddressLatch;
        public ManagedLatch ByfaDriftRamWriteDataLatch;
        public ManagedLatch ByfaDriftHistoryFifoLatch;
        public ManagedLatch ByfaDehystEachSweepLatch;
        public ManagedLatch ByfaSettlingRamAddrLatch;
        public ManagedLatch ByfaSettlingRamWriteLatch;
        public ManagedEepromLatch ByfaFaultDetLatch;
        public ManagedEepromLatch ByfaTuningCoefficientsLatch;
        public ManagedEepromLatch ByfaDelayCompCoefficientsLatch;

        #endregion

        // These are functional properties of the RF82335.
        #region FunctionalProperties

        public uint ByfaDriftHistory
        {
            get
            {
                uint fifoValue = 0;
                // Each get performs a fresh latch read.
                ByfaDriftHistoryFifoLatch.Get(ref fifoValue);
                return fifoValue;
            }
        }

        #endregion

        // These are functions used to communicate with the RF82335.
        #region CommunicationFunctions

        /// <summary>
        /// Binds to the latches used by this Assembly.
        /// </summary>
        /// <param name="hwMgr">The firmware/hardware management object.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            //set the latches
            ByfaFaultDetLatch.Bind(hwMgr);
            ByfaTuningCoefficientsLatch.Bind(hwMgr);
            ByfaDelayCompCoefficientsLatch.Bind(hwMgr);
            ByfaDriftRamAddressLatch.Bind(hwMgr);
            ByfaDriftRamWriteDataLatch.Bind(hwMgr);
            ByfaDriftHistoryFifoLatch.Bind(hwMgr);
            ByfaDehystEachSweepLatch.Bind(hwMgr);
            ByfaSettlingRamAddrLatch.Bind(hwMgr);
            ByfaSettlingRamWriteLatch.Bind(hwMgr);
        }

        //***************************************************************************
        /// <summary>
        /// Initialize this object. This function is called as CalInitAll by the
        /// Measurement Engine.
        /// </summary>
        //***************************************************************************
        public override void Init()
        {
            // Since the PredictSettings Hardware uses the same path to initialize,
            // don't need to run the init code if it's the Predict Hardware.
            if (Name.IndexOf("PredictSettings") >= 0)
                return;

            // Both tables come from the cal file factory. The as-casts give null for a file that
            // is not a BasicCalFile.
            BasicCalFile driftFile = AlignDataFactory.Instance.GetCalFile("YtfFreqDrift") as BasicCalFile;
            BasicCalFile tempFile = AlignDataFactory.Instance.GetCalFile("YtfFreqTempDrift") as BasicCalFile;

            // The drift RAM is loaded on every init except the PredictSettings instance, which
            // returns earlier.
            LoadDriftRam(driftFile, tempFile);
        }

        #region HardwareFunctions

        /// <summary>
        /// This function fills the Settling RAM with frequency workarounds. Values are in Hz.
        /// </summary>
        /// <param name="offsetValues_Hz"></param>
        public void FillSettlingRam(double[] offsetValues_Hz)
        {
            // The minimum value of any of the arguments is used.
            int length = Math.Min(offsetValues_Hz.Length, 512);

            // N.B. - This always seems to produce a 0 value when using the pseudocode formula. This uses a
            //        slightly altered forumla that shows the maximum offset possible.
            for (int n = 0; n < length; n++)
            {
                // Write the address to the Settling RAM
                ByfaSettlingRamAddrLatch.Set(n);

                // Write the 16-bit unsigned integer of the offset to the Settling RAM
                double dOffset = offsetValues_Hz[n];
                // One unit here is 5.4e10 / 524288 Hz, about 103 kHz, so an offset of 1 MHz gives
                // 1e6 * 524288 / 5.4e10 = 9.7, which rounds to 10.
                int temp = (int)Math.Round(dOffset * 524288 / 5.4e10);
                // Only the low 15 bits are kept. A negative offset keeps its two's-complement low
                // bits, so -10 is written as 0x7FF6.
                uint temp2 = (uint)(temp & 0x7FFF);

                ByfaSettlingRamWriteLatch.Set(temp2);
            }
        }

        /// <summary>
        /// Loads the Drift and Temperature file data into the Drift RAM
        /// </summary>
        /// <param name="driftFile"></param>
        /// <param name="tempFile"></param>
        public void LoadDriftRam(BasicCalFile driftFile, BasicCalFile tempFile)
        {
            Dictionary<int, double> tableDrift = driftFile.GetTable();
            Dictionary<int, double> tableTemp = tempFile.GetTable();

            // Nothing is written unless both tables hold key 512. Keys run from 1, and key n is
            // written to RAM address n - 1.
            if (tableDrift.ContainsKey(512) && tableTemp.ContainsKey(512))
            {
                // A key missing from either table stops the load. Addresses already written keep
                // their new values, and the rest keep their old ones.
                try
                {
                    for (int n = 1; n <= 512; n++)
                    {
                        if (tableDrift.Count >= n)
                        {
                            // The address latch is set before the data latch, so each data word
                            // lands at address n - 1.
                            ByfaDriftRamAddressLatch.Set(n - 1);
                            double frqValue = tableDrift[n];
                            double tempValue = tableTemp[n];
                            int iValue = 0;
                            // Frequency drift goes in bits 0-11 in units of 1/16. For example, 1.5
                            // becomes 24.
                            iValue |= ((int)Math.Round(frqValue * 16)) & 4095;  // Mask with 0x0FFF to clear top 20 bits
                            // Temperature drift goes in bits 12-18 in units of 1/16. For example,
                            // 0.25 becomes 4, so 4 << 12 = 16384, and together with the frequency
                            // example the word is 16408.
                            iValue |= (((int)Math.Round(tempValue * 16)) & 127) << 12;  // Mask with 0x007F to clear top 25 bits
                            ByfaDriftRamWriteDataLatch.Set(iValue);
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    // Premature exit - Bad CalFiles
                }
            }
        }

        #endregion // Hardware Functions

        #endregion // Communications

        #region AlignDataFunctions

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Tuning Coefficient Align Data
            if (EepromCalDataEnum.TuningCoefficientFileNum == fileN)
            {
                WriteYtfCoefficientAlignData(file);
            }

            // Delay Compensation Align Data
            else if (EepromCalDataEnum.DelayCompCoefficientFileNum == fileN)
            {
                WriteYtfDelayCompAlignData(file);
            }

            // Fault Detective Align Data
            else if (EepromCalDataEnum.FaultDetectiveFileNum == fileN)
            {
                WriteFaultDetectiveData(file, ByfaFaultDetLatch);
            }

            // Unsupported Files
            else
            {
                // An unsupported file number is only traced, and the file and EEPROM are left
                // unchanged.
                PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("BasicYigFilterAssy::WriteCalFile: File number {0} not supported", fileN));
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Tuning Coefficient Align Data
            if (EepromCalDataEnum.TuningCoefficientFileNum == fileN)
            {
                ReadYtfCoefficientAlignData(file);
            }

            // Delay Compensation Align Data
            else if (EepromCalDataEnum.DelayCompCoefficientFileNum == fileN)
            {
                ReadYtfDelayCompAlignData(file);
            }

            // Fault Detective Align Data
            else if (EepromCalDataEnum.FaultDetectiveFileNum == fileN)
            {
                ReadFaultDetectiveData(file, ByfaFaultDetLatch);
            }

            // Unsupported Files
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("BasicYigFilterAssy::ReadCalFile: File number {0} not supported", fileN));
            }
        }

        /// <summary>
        /// This function implements the align data writing state machine for the YtfCoefficient.
        /// </summary>
        /// <param name="file">The BasicAlignDataFile object.</param>
        private void WriteYtfCoefficientAlignData(BasicCalFile file)
        {
            String exceptionMessage;

            // Verify that there is the correct number of Data Lines.
            if (null == file.Indices ||
                EepromCalDataEnum.LastYtfOffsetIndex - EepromCalDataEnum.TuneTemperatureIndex + 1 != file.Indices.Count)
            {
                exceptionMessage = string.Format("BasicYigFilterAssy::WriteYtfCoefficientAlignData: {0}; BaseCalFile count error", file.FileName);
                throw new System.Exception(exceptionMessage);
            }

            YtfCoefficientAlignData AlignData = new YtfCoefficientAlignData(ByfaTuningCoefficientsLatch);

            // Fill the Data values and write them to the latch.
            foreach (int index in file.Indices)
            {
                double value = file[index];
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:

                        // This is a 16-bit fixed point number, with 100 as divisor.
                        AlignData.TuneTemp = IPAddress.HostToNetworkOrder((short)((value * 100) + 0.5));
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:

                        // This is a 64-bit DateTime.
                        AlignData.TuneDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(value,
                                                                            EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:

                        // This is a 32-bit integer.
                        LogicalMeasHW.Int32ToUInt32 int32Data = new Int32ToUInt32();
                        int32Data.UInt32Field = (uint)value;
                        int32Data.Int32Field = IPAddress.HostToNetworkOrder(int32Data.Int32Field);
                        AlignData.TuneSlope = int32Data.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:

                        // This is a 16-bit signed integer.
                        AlignData.TuneOffset = IPAddress.HostToNetworkOrder((short)value);
                        break;

                    default:

                        // This are 8-bit integers.
                        if (index >= EepromCalDataEnum.FirstYtfOffsetIndex && index <= EepromCalDataEnum.LastYtfOffsetIndex)
                        {
                            AlignData.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex] = (byte)value;
                        }
                        else
                        {
                            exceptionMessage = string.Format("BasicYigFilterAssy::WriteYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName);
                            throw new System.Exception(exceptionMessage);
                        }
                        break;

                }   //End switch
            }   //End foreach

            // Compute the CheckSum Field and write the Align Data.
            AlignData.CheckSum = IPAddress.HostToNetworkOrder(AlignData.ComputeCheckSum());
            // Write is reached only if every index mapped to a field. Any exception above leaves
            // the EEPROM untouched.
            AlignData.Write();
        }

        private void ReadYtfCoefficientAlignData(BasicCalFile file)
        {
            String exceptionMessage;

            // Verify that there is the correct number of Data Lines.
            if (null == file.Indices ||
                EepromCalDataEnum.LastYtfOffsetIndex - EepromCalDataEnum.TuneTemperatureIndex + 1 != file.Indices.Count)
            {
                exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable count error", file.FileName);
                throw new System.Exception(exceptionMessage);
            }

            YtfCoefficientAlignData AlignData = new YtfCoefficientAlignData(ByfaTuningCoefficientsLatch);
            AlignData.Read();

            // Verify the CheckSum field.
            if (IPAddress.NetworkToHostOrder(AlignData.CheckSum) != AlignData.ComputeCheckSum())
            {
                // This is thrown before any file entry is set, so a record that fails the checksum
                // leaves the file unchanged.
                exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfCoefficientAlignData: {0} Checksum failure", ByfaTuningCoefficientsLatch.Name);
                throw new System.Exception(exceptionMessage);
            }

            // Fill the DataTable values from Align Data.
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:

                        // This is a 16-bit fixed point number, with 100 as divisor.
                        file[index] = (double)IPAddress.NetworkToHostOrder(AlignData.TuneTemp) / 100;

                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:

                        // This is a 64-bit DateTime.
                        file[index] = (double)EepromConverter.ConvertEepromDataToCalData(AlignData.TuneDateTime);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:

                        // This is a 32-bit unsigned integer.
                        LogicalMeasHW.Int32ToUInt32 TuneSlopeRetrieve = new Int32ToUInt32();
                        // This reverses the write path: the stored bits are reinterpreted as int,
                        // swapped back to host order, and read as uint, so the result is never
                        // negative.
                        TuneSlopeRetrieve.UInt32Field = AlignData.TuneSlope;
                        TuneSlopeRetrieve.Int32Field = IPAddress.NetworkToHostOrder(TuneSlopeRetrieve.Int32Field);
                        file[index] = (double)TuneSlopeRetrieve.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:

                        // This is a 16-bit signed integer.
                        file[index] = (double)IPAddress.NetworkToHostOrder(AlignData.TuneOffset);
                        break;

                    default:

                        // This is an 8-bit unsigned integer.
                        if (index >= EepromCalDataEnum.FirstYtfOffsetIndex && index <= EepromCalDataEnum.LastYtfOffsetIndex)
                        {
                            file[index] = (double)AlignData.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex];
                        }
                        else
                        {
                            exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName);
                            throw new System.Exception(exceptionMessage);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This function implements the align data writing state machine for the YtfDelayComp.
        /// </summary>
        /// <param name="file">The BasicAlignDataFile object.</param>
        private void WriteYtfDelayCompAlignData(BasicCalFile file)
        {
            String exceptionMessage;

            // Verify that there is the correct number of lines to read.
            if (null == file.Indices || 
                EepromCalDataEnum.LastDelayCompIndex - EepromCalDataEnum.DelayCompTemperatureIndex + 1 != file.Indices.Count)
            {
                exceptionMessage = string.Format("BasicYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable count error", file.FileName);
                throw new System.Exception(exceptionMessage);
            }

            YtfDelayCompAlignData AlignData = new YtfDelayCompAlignData(ByfaDelayCompCoefficientsLatch);

            // Fill the Data values and write them to the latch.
            foreach (int index in file.Indices)
            {
                double value = file[index];
                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:

                        // This is a 16-bit number with 100 as divisor.
                        AlignData.DelayTemp = IPAddress.HostToNetworkOrder((short)((value * 100) + 0.5));
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:

                        // This is a 64-bit DateTime.
                        AlignData.DelayDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(value,
                                                                           EepromConverter.EepromDataType.UInt64);
                        break;

                    // Indices 7, 10, 13 and 16 and 20 to 23 are signed. The rest of 2 to 23 fall
                    // through to the unsigned default case.
                    case EepromCalDataEnum.DelayCompLowFreqStep:
                    case EepromCalDataEnum.DelayCompStep1:
                    case EepromCalDataEnum.DelayCompStep2:
                    case EepromCalDataEnum.DelayCompStep3:
                    case EepromCalDataEnum.DelayCompReserved1:
                    case EepromCalDataEnum.DelayCompReserved2:
                    case EepromCalDataEnum.DelayCompReserved3:
                    case EepromCalDataEnum.DelayCompReserved4:

                        // These are 8-bit signed integers.
                        AlignData.DelayCoeffs[index - EepromCalDataEnum.FirstDelayCompIndex]
                            = (byte)(sbyte)value;

                        break;

                    default:

                        // These are 8-bit unsigned integers.
                        if (index >= EepromCalDataEnum.FirstDelayCompIndex && index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            // Indices below 2 never reach this branch, because 0 and 1 are handled
                            // by their own cases.
                            AlignData.DelayCoeffs[index - EepromCalDataEnum.FirstDelayCompIndex]
                                = (byte)value;
                        }
                        else
                        {
                            exceptionMessage = string.Format("BasicYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName);
                            throw new System.Exception(exceptionMessage);
                        }
                        break;
                }
            }

            // Compute the CheckSum Field and write the Align Data.
            AlignData.CheckSum = IPAddress.HostToNetworkOrder(AlignData.ComputeCheckSum());
            AlignData.Write();
        }

        private void ReadYtfDelayCompAlignData(BasicCalFile file)
        {
            String exceptionMessage;

            // Verify that there is the correct number of lines to read.
            if (null == file.Indices ||
                EepromCalDataEnum.LastDelayCompIndex - EepromCalDataEnum.DelayCompTemperatureIndex + 1 != file.Indices.Count)
            {
                exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable count error", file.FileName);
                throw new System.Exception(exceptionMessage);
            }

            YtfDelayCompAlignData AlignData = new YtfDelayCompAlignData(ByfaDelayCompCoefficientsLatch);
            AlignData.Read();

            // Verify the CheckSum field.
            if (IPAddress.NetworkToHostOrder(AlignData.CheckSum) != AlignData.ComputeCheckSum())
            {
                exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfDelayCompAlignData: {0} Checksum failure", ByfaDelayCompCoefficientsLatch.Name);
                throw new System.Exception(exceptionMessage);
            }

            // Fill the DataTable values from Align Data.
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:

                        // This is a 16-bit number with 100 as divisor.
                        file[index] = (double)IPAddress.NetworkToHostOrder(AlignData.DelayTemp) / 100;
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:

                        // This is a 64-bit DateTime.
                        file[index] = (double)EepromConverter.ConvertEepromDataToCalData(AlignData.DelayDateTime);
                        break;

                    case EepromCalDataEnum.DelayCompLowFreqStep:
                    case EepromCalDataEnum.DelayCompStep1:
                    case EepromCalDataEnum.DelayCompStep2:
                    case EepromCalDataEnum.DelayCompStep3:
                    case EepromCalDataEnum.DelayCompReserved1:
                    case EepromCalDataEnum.DelayCompReserved2:
                    case EepromCalDataEnum.DelayCompReserved3:
                    case EepromCalDataEnum.DelayCompReserved4:

                        // These are 8-bit signed integers.
                        file[index] = (double)(sbyte)
                            AlignData.DelayCoeffs[index - EepromCalDataEnum.FirstDelayCompIndex];

                        break;

                    default:

                        // These are 8-bit unsigned integers.
                        if (index >= EepromCalDataEnum.FirstDelayCompIndex && index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            file[index] = (double)
                                AlignData.DelayCoeffs[index - EepromCalDataEnum.FirstDelayCompIndex];
                        }
                        else
                        {
                            exceptionMessage = string.Format("BasicYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName);
                            throw new System.Exception(exceptionMessage);
                        }
                        break;
                }   //End switch
            }   //End foreach
        }
        #endregion // AlignDataFunctions

        #region AlignDataStructureDefinitions

        /// <summary>
        /// This is the Tuning Coefficient Align Data structure.
        /// </summary>
        private class YtfCoefficientAlignData : EepromCalData
        {
            public short TuneTemp;
            public ulong TuneDateTime;
            public uint TuneSlope;
            public short TuneOffset;
            public byte[] YtfOffsets;

            /// <summary>
            /// This is an 82-byte record: temperature at byte 2, date/time at 4 to 11, slope at 12
            /// to 15, offset at 16 to 17, and 64 offset bytes at 18 to 81.
            /// </summary>
            public YtfCoefficientAlignData(ManagedEepromLatch eepromLatch) : base(eepromLatch, YTFCOEFFICIENTBYTELEN)
            {
                YtfOffsets = new byte[YTFOFFSETLEN];
            }

            /// <summary>
            /// Both directions use the same offsets, so a record read and then written again keeps
            /// its byte positions.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (EepromCalDataSyncOptions.FromByteArrayToFields == direction)
                {
                    // BitConverter reads in host order, so the fields hold the stored bytes
                    // unswapped. The callers swap them with NetworkToHostOrder.
                    TuneTemp = BitConverter.ToInt16(m_EepromData, TUNETEMPINDEX);
                    TuneDateTime = BitConverter.ToUInt64(m_EepromData, TUNEDATETIMEINDEX);
                    TuneSlope = BitConverter.ToUInt32(m_EepromData, TUNESLOPEINDEX);
                    TuneOffset = BitConverter.ToInt16(m_EepromData, TUNEOFFSETINDEX);
                    // YtfOffsets must stay 64 bytes long for this copy and the one in the other
                    // direction.
                    Buffer.BlockCopy(m_EepromData, YTFOFFSETINDEX, YtfOffsets, 0, YTFOFFSETLEN);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneTemp), 0, m_EepromData, TUNETEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneDateTime), 0, m_EepromData, TUNEDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneSlope), 0, m_EepromData, TUNESLOPEINDEX, sizeof(uint));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneOffset), 0, m_EepromData, TUNEOFFSETINDEX, sizeof(short));
                    Buffer.BlockCopy(YtfOffsets, 0, m_EepromData, YTFOFFSETINDEX, YTFOFFSETLEN);
                }
            }
        }

        /// <summary>
        /// This is the YTF Delay Comp Amplitude Check Align Data structure.
        /// </summary>
        private class YtfDelayCompAlignData : EepromCalData
        {
            public short DelayTemp;
            public ulong DelayDateTime;
            public byte[] DelayCoeffs;

            /// <summary>
            /// This is a 34-byte record: temperature at byte 2, date/time at 4 to 11, and 22
            /// coefficient bytes at 12 to 33.
            /// </summary>
            public YtfDelayCompAlignData(ManagedEepromLatch eepromLatch) : base(eepromLatch, YTFDELAYCOMPBYTELEN)
            {
                DelayCoeffs = new byte[DELAYCOMPCOEFFLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (EepromCalDataSyncOptions.FromByteArrayToFields == direction)
                {
                    DelayTemp = BitConverter.ToInt16(m_EepromData, DELAYCOMPTEMPINDEX);
                    DelayDateTime = BitConverter.ToUInt64(m_EepromData, DELAYCOMPDATETIMEINDEX);
                    // DelayCoeffs must stay 22 bytes long. Index i of the file maps to
                    // DelayCoeffs[i - 2].
                    Buffer.BlockCopy(m_EepromData, DELAYCOMPCOEFFINDEX, DelayCoeffs, 0, DELAYCOMPCOEFFLEN);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayTemp), 0, m_EepromData, DELAYCOMPTEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayDateTime), 0, m_EepromData, DELAYCOMPDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(DelayCoeffs, 0, m_EepromData, DELAYCOMPCOEFFINDEX, DELAYCOMPCOEFFLEN);
                }
            }
        }

        /// <summary>
        /// Enumerated type for this BasicEepromFile object.
        /// </summary>
        static class EepromCalDataEnum
        {
            //Tuning Coefficient
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;
            public const int TuneSlopeIndex = 2;
            public const int TuneOffsetIndex = 3;
            public const int FirstYtfOffsetIndex = 4;
            /// <summary>
            /// The last offset index is 67, which gives 64 offsets to match YTFOFFSETLEN.
            /// </summary>
            public const int LastYtfOffsetIndex = FirstYtfOffsetIndex + 63;
            /// <summary>
            /// The file numbers 211, 212 and 232 select the record that ReadCalFile and
            /// WriteCalFile handle.
            /// </summary>
            public const int TuningCoefficientFileNum = 211;
           
            //Delay Compensation
            public const int DelayCompTemperatureIndex = 0;
            public const int DelayCompDateTimeIndex = 1;
            public const int FirstDelayCompIndex = 2;
            /// <summary>
            /// The last delay-comp index is 23, which gives 22 coefficients to match
            /// DELAYCOMPCOEFFLEN.
            /// </summary>
            public const int LastDelayCompIndex = FirstDelayCompIndex + 21;
            public const int DelayCompLowFreqStep = FirstDelayCompIndex + 5;
            public const int DelayCompStep1 = FirstDelayCompIndex + 8;
            public const int DelayCompStep2 = FirstDelayCompIndex + 11;
            public const int DelayCompStep3 = FirstDelayCompIndex + 14;
            public const int DelayCompReserved1 = FirstDelayCompIndex + 18;
            public const int DelayCompReserved2 = FirstDelayCompIndex + 19;
            public const int DelayCompReserved3 = FirstDelayCompIndex + 20;
            public const int DelayCompReserved4 = FirstDelayCompIndex + 21;
            public const int DelayCompCoefficientFileNum = 212;
            
            //Fault Detective
            public const int FaultDetectiveFileNum = 232;
        }
        #endregion
    }
}
