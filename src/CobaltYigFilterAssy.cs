/*
 * DESCRIPTION: Physics driver for Cobalt YIG Filter Assembly Instruments
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using System;
using System.Net;
using System.Diagnostics;
namespace HADS
{
    /// <summary>
    /// Driver for the tunable filter assembly. Moves tuning and delay-compensation calibration
    /// between cal files and EEPROM, with a checksum over each block. Cal-file values are kept in
    /// host order; EEPROM fields are kept byte-swapped through IPAddress.HostToNetworkOrder.
    /// </summary>
    public class CobaltYigFilterAssy : LogicalMeasHW
    {
        #region Variables
        #region Constants
        /// <summary>
        /// Tuning Coefficient Constants for EEPROM Assembly
        /// </summary>
        private const int YTFCOEFFICIENTBYTELEN = 274;
        /// <summary>
        /// Byte offsets inside the tuning EEPROM image. TUNEDATETIMEINDEX + 8 = 12 and
        /// TUNESLOPEINDEX + 4 = 16, so the fields are packed with no gaps.
        /// </summary>
        private const int TUNETEMPINDEX = 2;
        private const int TUNEDATETIMEINDEX = 4;
        private const int TUNESLOPEINDEX = 12;
        private const int TUNEOFFSETINDEX = 16;
        private const int YTFOFFSETINDEX = 18;
        private const int YTFOFFSETLEN = 128;
        /// <summary>
        /// Positions in the cal file, not byte offsets. The tuning file covers indices 0..131, and
        /// the delay-comp file covers indices 0..49.
        /// </summary>
        private static class EepromCalDataEnum
        {
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;
            public const int TuneSlopeIndex = 2;
            public const int TuneOffsetIndex = 3;
            public const int FirstYtfOffsetIndex = 4;
            /// <summary>
            /// 4 + 128 - 1 = 131, so a tuning cal file must hold exactly 132 indices.
            /// </summary>
            public const int LastYtfOffsetIndex = FirstYtfOffsetIndex + YTFOFFSETLEN - 1;
            public const int DelayCompTemperatureIndex = 0;
            public const int DelayCompDateTimeIndex = 1;
            public const int DelayCompAlignedIndex = 2;
            /// <summary>
            /// Indices 3 to 5 are accepted but written nowhere, and delay-comp values start at 6.
            /// Indices 6..49 make 44 values, which is 11 groups of 4.
            /// </summary>
            public const int FirstDelayCompIndex = 6;
            public const int LastDelayCompIndex = 49;
            /// <summary>
            /// Position of each value inside a group of four delay-comp values. Step, slope and
            /// ramp are stored as bytes; ramp time is stored as a ushort.
            /// </summary>
            public const int StepCoeffOffset = 0;
            public const int SlopeCoeffOffset = 1;
            public const int RampCoeffOffset = 2;
            public const int RampTimeCoeffOffset = 3;
            public const int TuningCoefficientFileNum = 254;
            public const int DelayCompCoefficientFileNum = 255;
            public const int FaultDetectiveFileNum = 256;
            public const int AlignedDelayCompFileNum = 194;
        }
        #endregion
        /// <summary>
        /// Delay Comp Coefficient Constants for EEPROM Assyembly
        /// </summary>
        private const int YTFDELAYCOMPBYTELEN = 78;
        private const int DELAYCOMPTEMPINDEX = 2;
        private const int DELAYCOMPDATETIMEINDEX = 4;
        private const int DELAYCOEFFSALIGNEDINDEX = 12;
        /// <summary>
        /// 13 + 33 = 46, so the short coefficients start right after the byte coefficients.
        /// </summary>
        private const int DELAYCOMPBYTECOEFFINDEX = 13;
        private const int DELAYCOMPBYTECOEFFLEN = 33;
        private const int DELAYCOMPSHORTCOEFFINDEX = 46;
        private const int DELAYCOMPSHORTCOEFFLEN = 11;
        public ManagedEepromLatch YtfFaultDetLatch; // used to determine if one of the 5 Bound verifications failed
        public ManagedEepromLatch YtfTuningCoefficientsLatch;
        public ManagedEepromLatch YtfDelayCompCoefficientsLatch;
        #endregion
        #region MDD CalData Functions
        /// <summary>
        /// Do the binding to any EEPROMS latches here
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Every latch must be bound before any cal-file read or write uses it.
            YtfFaultDetLatch.Bind(hwMgr);
            YtfTuningCoefficientsLatch.Bind(hwMgr);
            YtfDelayCompCoefficientsLatch.Bind(hwMgr);
        }
        /// <summary>
        /// Dispatches by cal-file number. Any unknown number is only traced, never thrown, so
        /// callers get no error for unsupported files.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            if (fileN == EepromCalDataEnum.TuningCoefficientFileNum)
            {
                WriteCobaltYtfCoefficientAlignData(file);
            }
            else if (fileN == EepromCalDataEnum.AlignedDelayCompFileNum)
            {
                WriteCobaltYtfDelayCompAlignData(file);
            }
            else if (fileN == EepromCalDataEnum.FaultDetectiveFileNum)
            {
                WriteFaultDetectiveData(file, YtfFaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    string.Format("CobaltYigFilterAssy::WriteCalFile: File number {0} not supported", fileN));
            }
        }
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if (fileN == EepromCalDataEnum.TuningCoefficientFileNum)
            {
                ReadCobaltYtfCoefficientAlignData(file);
            }
            else if (fileN == EepromCalDataEnum.AlignedDelayCompFileNum)
            {
                ReadCobaltYtfDelayCompAlignData(file);
            }
            else if (fileN == EepromCalDataEnum.FaultDetectiveFileNum)
            {
                ReadFaultDetectiveData(file, YtfFaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    string.Format("CobaltYigFilterAssy::ReadCalFile: File number {0} not supported", fileN));
            }
        }
        #region YtfCoefficientAlignData subclass of EepromCalData
        /// <summary>
        /// Cobalt IF Assy YTF tuning coefficient alignment data packet and format
        /// </summary>
        private class YtfCoefficientAlignData : EepromCalData
        {
            #region Variables
            public short TuneTemp;
            public ulong TuneDateTime;
            public uint TuneSlope;
            public short TuneOffset;
            public ushort[] YtfOffsets;
            #endregion
            /// <summary>
            ///  YTFCoefficientAlignData Constructor
            /// </summary>
            /// <param name="eepromLatch">ManagedEepromLatch that contains Write size and start address</param>
            public YtfCoefficientAlignData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, YTFCOEFFICIENTBYTELEN)
            {
                YtfOffsets = new ushort[YTFOFFSETLEN];
            }
            /// <summary>
            /// This synchronizer performs the minimum necessary byte swapping, taking advantage of the fact that the
            /// local microprocessor's byte ordering happens to be the same as the little endian format of the EEPROM.
            /// </summary>
            /// <param name="direction"></param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                // Both directions must use the same offsets and lengths, so the byte image and the
                // fields round-trip.
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Guess what happens here...
                    TuneTemp = BitConverter.ToInt16(m_EepromData, TUNETEMPINDEX);
                    TuneDateTime = BitConverter.ToUInt64(m_EepromData, TUNEDATETIMEINDEX);
                    TuneSlope = BitConverter.ToUInt32(m_EepromData, TUNESLOPEINDEX);
                    TuneOffset = BitConverter.ToInt16(m_EepromData, TUNEOFFSETINDEX);
                    // An array of shorts is ok, since the byte ordering within each short matches what BlockCopy
                    // will produce when the length is measured in bytes.
                    Buffer.BlockCopy(m_EepromData, YTFOFFSETINDEX, YtfOffsets, 0, YTFOFFSETLEN << 1);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneTemp), 0, m_EepromData, TUNETEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneDateTime), 0, m_EepromData, TUNEDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneSlope), 0, m_EepromData, TUNESLOPEINDEX, sizeof(uint));
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneOffset), 0, m_EepromData, TUNEOFFSETINDEX, sizeof(short));
                    // An array of shorts is ok, since the byte ordering within each short matches what BlockCopy
                    // will produce when the length is measured in bytes.
                    Buffer.BlockCopy(YtfOffsets, 0, m_EepromData, YTFOFFSETINDEX, YTFOFFSETLEN << 1);
                }
            }
        }
        #endregion
        #region YtfDelayCompAlignData subclass of EepromCalData
        /// <summary>
        /// Cobalt IF Assy YTF delay compensation coefficient alignment data packet and format
        /// </summary>
        private class YtfDelayCompAlignData : EepromCalData
        {
            #region Variables
            public short DelayTemp;
            public ulong DelayDateTime;
            public byte DelayCoeffsAligned;
            public byte[] DelayByteCoeffs;
            public ushort[] DelayShortCoeffs;
            #endregion
            /// <summary>
            ///  YtfDelayCompAlignData Constructor
            /// </summary>
            /// <param name="eepromLatch">ManagedEepromLatch that contains Write size and start address</param>
            public YtfDelayCompAlignData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, YTFDELAYCOMPBYTELEN)
            {
                DelayByteCoeffs = new byte[DELAYCOMPBYTECOEFFLEN];
                DelayShortCoeffs = new ushort[DELAYCOMPSHORTCOEFFLEN];
            }
            /// <summary>
            /// This synchronizer performs the minimum necessary byte swapping, taking advantage of the fact that the
            /// local microprocessor's byte ordering happens to be the same as the little endian format of the EEPROM.
            /// </summary>
            /// <param name="direction"></param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Guess what happens here...
                    DelayTemp = BitConverter.ToInt16(m_EepromData, DELAYCOMPTEMPINDEX);
                    DelayDateTime = BitConverter.ToUInt64(m_EepromData, DELAYCOMPDATETIMEINDEX);
                    DelayCoeffsAligned = m_EepromData[DELAYCOEFFSALIGNEDINDEX]; // a byte
                    // An array of bytes is ok since no byte swapping is involved.
                    Buffer.BlockCopy(m_EepromData, DELAYCOMPBYTECOEFFINDEX, DelayByteCoeffs, 0, DELAYCOMPBYTECOEFFLEN);
                    // An array of shorts is ok, since the byte ordering within each short matches what BlockCopy
                    // will produce when the length is measured in bytes.
                    Buffer.BlockCopy(m_EepromData, DELAYCOMPSHORTCOEFFINDEX, DelayShortCoeffs, 0, DELAYCOMPSHORTCOEFFLEN << 1);
                }
                else
                {
                    m_EepromData[DELAYCOEFFSALIGNEDINDEX] = DelayCoeffsAligned;  // a byte
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayTemp), 0, m_EepromData, DELAYCOMPTEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayDateTime), 0, m_EepromData, DELAYCOMPDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(DelayByteCoeffs, 0, m_EepromData, DELAYCOMPBYTECOEFFINDEX, DELAYCOMPBYTECOEFFLEN);
                    // An array of shorts is ok, since the byte ordering within each short matches what BlockCopy
                    // will produce when the length is measured in bytes.
                    Buffer.BlockCopy(DelayShortCoeffs, 0, m_EepromData, DELAYCOMPSHORTCOEFFINDEX, DELAYCOMPSHORTCOEFFLEN << 1);
                }
            }
        }
        #endregion
        #region Write/Read Cal File Functions
        /// <summary>
        /// Writes Ytf Tune Coefficients Align Data to EEPROM.
        /// </summary>
        /// <param name="file"> Align Data file to read from</param>
        private void WriteCobaltYtfCoefficientAlignData(BasicCalFile file)
        {
            string errorString;
            // The count is checked before any switch. A file with the right count but a stray
            // index still fails inside the loop with an overflow error.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastYtfOffsetIndex + 1)
            {
                errorString = string.Format("CobaltYigFilterAssy::WriteYtfCoefficientAlignData: {0}; DataTable count error", file.FileName); ;
                throw new Exception(errorString);
            }
            CobaltYigFilterAssy.YtfCoefficientAlignData ytfCoefficientAligndata =
                new CobaltYigFilterAssy.YtfCoefficientAlignData(YtfTuningCoefficientsLatch);
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        //new ground based TuneTemp data is in degrees C instead of hundredths of deg C
                        ytfCoefficientAligndata.TuneTemp = IPAddress.HostToNetworkOrder((short)((file[0] * 100.0) + 0.5));
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        ytfCoefficientAligndata.TuneDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(file[1], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:
                        // The union-style struct lets the signed HostToNetworkOrder overload swap
                        // an unsigned value bit for bit.
                        Int32ToUInt32 tsi = new Int32ToUInt32();
                        tsi.UInt32Field = (uint)file[2];
                        tsi.Int32Field = IPAddress.HostToNetworkOrder(tsi.Int32Field);
                        ytfCoefficientAligndata.TuneSlope = tsi.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:
                        //new ground based tuneOffset data is at least 16 bits
                        ytfCoefficientAligndata.TuneOffset = IPAddress.HostToNetworkOrder((short)file[3]);
                        break;

                    default:
                        if (index >= EepromCalDataEnum.FirstYtfOffsetIndex &&
                            index <= EepromCalDataEnum.LastYtfOffsetIndex)
                        {
                            Int16ToUInt16 ytfOffset = new Int16ToUInt16();

                            ytfOffset.UInt16Field = (ushort)file[index];
                            ytfOffset.Int16Field = IPAddress.HostToNetworkOrder(ytfOffset.Int16Field);
                            ytfCoefficientAligndata.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex] = ytfOffset.UInt16Field;
                        }
                        else
                        {
                            errorString = string.Format("CobaltYigFilterAssy::WriteYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName); ;
                            throw new Exception(errorString);
                        }
                        break;
                }
            }// end foreach
            // The checksum is computed over the image and stored swapped. The read path un-swaps
            // it before comparing.
            ytfCoefficientAligndata.CheckSum = IPAddress.HostToNetworkOrder(ytfCoefficientAligndata.ComputeCheckSum());
            // Write the YTF Coefficient Align Data
            ytfCoefficientAligndata.Write();
        }

        /// <summary>
        /// Reads Cobalt Ytf Tune Coefficients Align Data from EEPROM.
        /// </summary>
        /// <param name="file"> Align Data file to read from</param>
        private void ReadCobaltYtfCoefficientAlignData(BasicCalFile file)
        {
            string errorString;
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastYtfOffsetIndex + 1)
            {
                errorString = string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable count error", file.FileName); ;
                throw new Exception(errorString);
            }
            CobaltYigFilterAssy.YtfCoefficientAlignData ytfCoefficientAligndata =
                new CobaltYigFilterAssy.YtfCoefficientAlignData(YtfTuningCoefficientsLatch);
            // A checksum mismatch throws here, before any value reaches the file.
            ytfCoefficientAligndata.Read();
            if (IPAddress.NetworkToHostOrder(ytfCoefficientAligndata.CheckSum) != ytfCoefficientAligndata.ComputeCheckSum())
            {
                    errorString = string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0} Checksum failure", YtfTuningCoefficientsLatch.Name);
                    throw new Exception(errorString);

            }
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        //new ground based TuneTemp data is in degrees C instead of hundredths of deg C
                        file[index] = IPAddress.NetworkToHostOrder(ytfCoefficientAligndata.TuneTemp) / 100.0;
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(ytfCoefficientAligndata.TuneDateTime);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:
                        Int32ToUInt32 tsi = new Int32ToUInt32();
                        tsi.UInt32Field = ytfCoefficientAligndata.TuneSlope;
                        tsi.Int32Field = IPAddress.NetworkToHostOrder(tsi.Int32Field);
                        file[index] = tsi.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:
                        //new ground based tuneOffset data is at least 16 bits
                        file[index] = IPAddress.NetworkToHostOrder(ytfCoefficientAligndata.TuneOffset);
                        break;

                    default:
                        if (index >= EepromCalDataEnum.FirstYtfOffsetIndex &&
                            index <= EepromCalDataEnum.LastYtfOffsetIndex)
                        {
                            Int16ToUInt16 ytfOffset = new Int16ToUInt16();
                            ytfOffset.UInt16Field = (ushort)ytfCoefficientAligndata.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex];
                            ytfOffset.Int16Field = IPAddress.NetworkToHostOrder(ytfOffset.Int16Field);
                            file[index] = ytfOffset.UInt16Field;
                        }
                        else
                        {
                            errorString = string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName); ;
                            throw new Exception(errorString);
                        }
                        break;
                }
            }// end foreach
        }

        /// <summary>
        ///  Writes Ytf Delay Compensation Align Data from EEPROM.
        /// </summary>
        /// <param name="file"> Align Data file to read from</param>
        private void WriteCobaltYtfDelayCompAlignData(BasicCalFile file)
        {
            string errorString;
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastDelayCompIndex + 1)
            {
                errorString = string.Format("CobaltYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable count error", file.FileName); ;
                throw new Exception(errorString);
            }
            CobaltYigFilterAssy.YtfDelayCompAlignData ytfDelayCompAligndata =
                new CobaltYigFilterAssy.YtfDelayCompAlignData(YtfDelayCompCoefficientsLatch);
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:
                        //new ground based TuneTemp data is in degrees C instead of hundredths of deg C
                        ytfDelayCompAligndata.DelayTemp = IPAddress.HostToNetworkOrder((short)((file[0] * 100.0) + 0.5));
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:
                        ytfDelayCompAligndata.DelayDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(file[1], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.DelayCompAlignedIndex:
                        ytfDelayCompAligndata.DelayCoeffsAligned = (byte)file[2];
                        break;

                    default:
                        // Indices 3..5 pass this check but fail the >= 6 test below, so they are
                        // silently ignored.
                        if (index > EepromCalDataEnum.DelayCompAlignedIndex &&
                            index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            if (index >= EepromCalDataEnum.FirstDelayCompIndex)
                            {
                                Int16ToUInt16 delayShort = new Int16ToUInt16();
                                // This maps a file index to its group and position. For example,
                                // index 13 gives rem 7, div 1 and mod 3, so it goes to the
                                // ramp-time short [1]. Index 12 gives div 1 and mod 2, so it goes
                                // to byte [1*3+2] = 5.
                                int rem = (index - EepromCalDataEnum.FirstDelayCompIndex);
                                int div = rem / 4;
                                int mod = rem % 4;
                                if (mod != EepromCalDataEnum.RampTimeCoeffOffset)
                                {
                                    int dbOffset = div * 3 + mod;
                                    // In the case of the other three doubles fill in the Byte array
                                    ytfDelayCompAligndata.DelayByteCoeffs[dbOffset] = (byte)file[index];
                                }
                                else
                                {
                                    int dsOffset = div;
                                    delayShort.UInt16Field = (ushort)(file[index]);
                                    delayShort.Int16Field = IPAddress.HostToNetworkOrder(delayShort.Int16Field);
                                    ytfDelayCompAligndata.DelayShortCoeffs[dsOffset] = delayShort.UInt16Field;
                                }
                            }
                        }
                        else
                        {
                            errorString = string.Format("CobaltYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName); ;
                            throw new Exception(errorString);
                        }
                        break;
                }
            }// end foreach
            ytfDelayCompAligndata.CheckSum = IPAddress.HostToNetworkOrder(ytfDelayCompAligndata.ComputeCheckSum());
            ytfDelayCompAligndata.Write();
        }

        /// <summary>
        /// // Reads Ytf Delay Compensation Align Data from EEPROM.
        /// </summary>
        /// <param name="file"> Align Data file to read from</param>
        private void ReadCobaltYtfDelayCompAlignData(BasicCalFile file)
        {
            string errorString;
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastDelayCompIndex + 1)
            {
                errorString = string.Format("CobaltYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable count error", file.FileName); ;
                throw new Exception(errorString);
            }
            CobaltYigFilterAssy.YtfDelayCompAlignData ytfDelayCompAligndata =
                new CobaltYigFilterAssy.YtfDelayCompAlignData(YtfDelayCompCoefficientsLatch);
            ytfDelayCompAligndata.Read();
            if (IPAddress.NetworkToHostOrder(ytfDelayCompAligndata.CheckSum) != ytfDelayCompAligndata.ComputeCheckSum())
            {
                errorString = string.Format("CobaltYigFilterAssy::ReadYtfDelayCompAlignData: {0} Checksum failure", YtfDelayCompCoefficientsLatch.Name);
                throw new Exception(errorString);
            }
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:
                        //new ground based TuneTemp data is in degrees C instead of hundredths of deg C
                        file[index] = (IPAddress.NetworkToHostOrder(ytfDelayCompAligndata.DelayTemp) / 100.0);
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(ytfDelayCompAligndata.DelayDateTime);
                        break;

                    case EepromCalDataEnum.DelayCompAlignedIndex:
                        file[index] = ytfDelayCompAligndata.DelayCoeffsAligned;
                        break;
                    
                    default:
                        if (index > EepromCalDataEnum.DelayCompAlignedIndex &&
                            index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            if (index >= EepromCalDataEnum.FirstDelayCompIndex)
                            {
                                Int16ToUInt16 delayShort = new Int16ToUInt16();
                                int rem = (index - EepromCalDataEnum.FirstDelayCompIndex);
                                int div = rem / 4;
                                int mod = rem % 4;
                                if (mod != EepromCalDataEnum.RampTimeCoeffOffset)
                                {
                                    int dbOffset = div * 3 + mod;
                                    // In the case of the other three doubles fill in the Byte array
                                    file[index] = ytfDelayCompAligndata.DelayByteCoeffs[dbOffset];
                                }
                                else
                                {
                                    int dsOffset = div;
                                    delayShort.UInt16Field = ytfDelayCompAligndata.DelayShortCoeffs[dsOffset];
                                    // HostToNetworkOrder and NetworkToHostOrder perform the same
                                    // swap, so this undoes the swap applied on write.
                                    delayShort.Int16Field = IPAddress.HostToNetworkOrder(delayShort.Int16Field);
                                    file[index] = (ushort)(delayShort.UInt16Field);
                                }
                            }
                        }
                        else
                        {
                            errorString = string.Format("CobaltYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName); ;
                            throw new Exception(errorString);
                        }
                        break;
                }
            }// end foreach
        }

        #endregion
        #endregion
    }// class
} // namespace
