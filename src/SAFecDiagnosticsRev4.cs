/*
 * Extends the Rev3 diagnostics with more mux-selected voltage and DAC readbacks, and keeps counts
 * for two IF-output relays in an EEPROM block. Properties call ReadDiagADC, which sets the mux,
 * waits, and then reads one of two ADC channel latches or passes the selection to the base class.
 * The increment methods bump in-memory counters. Writing cal file 283 adds those counters to the
 * file's stored totals and packs the totals, in network byte order and with a checksum, into the
 * EEPROM through AuxIfOutData. Reading file 283 unpacks the EEPROM into the file and keeps the
 * file so WriteBdStats can write it back.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.LogicalHardware;

namespace HADS
{
    /// <summary>
    /// The base class handles cal file 229 and mux selections outside 56–79; this class handles the
    /// rest.
    /// </summary>
    public class SAFecDiagnosticsRev4 : SAFecDiagnosticsRev3
    {
        #region Constructor

        /// <summary>
        /// Starts both relay counters at zero with no remembered cal file, so WriteBdStats does
        /// nothing until ReadCalFile has loaded file 283.
        /// </summary>
        public SAFecDiagnosticsRev4()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAFecDiagnosticsRev4 object");

            m_cycleCountIFOutRelay = 0;
            m_cycleCountLogVideoRelay = 0;
            m_File = null;
        }

        #endregion

        #region Properties

        [AnalogDebugTestpoint("RelayFaultDet")]
        public virtual double RelayFaultDet
        {
            get
            {
                // Selection 38 lies outside 56–79, so this read goes through the base ReadDiagADC
                // after the mux has been set here.
                return(ReadDiagADC(38,1.0));
            }
        }

        [AnalogDebugTestpoint("Neg5_2vfVolts")]
        public virtual double Neg5_2vfVolts
        {
            get
            {
                // The negative scaling flips the sign: if the count times
                // m_diagADCCountToVoltScaling gives 1.7, the result is 1.7 * -3.0 = -5.1.
                return(ReadDiagADC(69,-3.0));
            }
        }

        [AnalogDebugTestpoint("Neg7vfrRegVolts")]
        public virtual double Neg7vfrRegVolts
        {
            get
            {
                return(ReadDiagADC(70,-5.0));
            }
        }

        [AnalogDebugTestpoint("Neg3vRegVolts")]
        public virtual double Neg3vRegVolts
        {
            get
            {
                // Selection 71 is the highest one read on channel 7; from 72 on, reads move to
                // channel 4.
                return(ReadDiagADC(71,-2.0));
            }
        }

        [AnalogDebugTestpoint("Plus3vRegVolts")]
        public virtual double Plus3vRegVolts
        {
            get
            {
                return(ReadDiagADC(72,2.0));
            }

        }

        [AnalogDebugTestpoint("IFFilt_IDac")]
        public virtual double IFFilt_IDac
        {
            get
            {
                return(ReadDiagADC(73,1.0));
            }

        }

        [AnalogDebugTestpoint("IFFilt_QDac")]
        public virtual double IFFilt_QDac
        {
            get
            {
               return(ReadDiagADC(74,1.0));
            }
        }

        [AnalogDebugTestpoint("IFFilt_Temp_Comp_Dac")]
        public virtual double IFFilt_Temp_Comp_Dac
        {
            get
            {
               return(ReadDiagADC(75,1.0));
            }
        }

        [AnalogDebugTestpoint("Ext_Mix_Bias_Sense")]
        public virtual double Ext_Mix_Bias_Sense
        {
            get
            {
                return(ReadDiagADC(76,1.0));
            }
        }

        [AnalogDebugTestpoint("Neg15vfrVolts")]
        public virtual double Neg15vfrVolts
        {
            get
            {
                // Selection 77 is read on channel 4 and scaled by -10.
                return(ReadDiagADC(77,-10.0));
            }
        }

        [AnalogDebugTestpoint("Plus10_5RegVolts")]
        public virtual double Plus10_5RegVolts
        {
            get
            {
                 return(ReadDiagADC(78,5.0));
            }
        }

        [AnalogDebugTestpoint("Plus9_5RegVolts")]
        public virtual double Plus9_5RegVolts
        {
            get
            {
                return(ReadDiagADC(79,5.0));
            }
        }

        #endregion

        #region Functions

        public override void Bind(HardwareManager hwMgr)
        {
            // Binds the inherited latches first, then the EEPROM latch that both stats methods
            // read and write.
            base.Bind(hwMgr);
            m_IFMuxAuxIFOutStatsLatch.Bind(hwMgr);
        }
        public override int IncrementAuxIFOutRelayIF()
        {
           // The count lives only in memory and reaches the EEPROM only when file 283 is written;
           // the method always returns 0.
           m_cycleCountIFOutRelay++;
           return 0;
        }
        public override int IncrementAuxIFOutRelayLogVideo()
        {
           m_cycleCountLogVideoRelay++;
           return 0;
        }
        /// <summary>
        /// Returns 0 without touching the hardware when DiagMuxLatch is missing or unbound.
        /// Otherwise it sets the mux and waits .01 on SystemTimer before reading. Selections 56–71
        /// are read from channel 7 and 72–79 from channel 4, each as count *
        /// m_diagADCCountToVoltScaling * scalingValue; if that channel's latch is missing or
        /// unbound, the result stays 0. Any exception, including one from the base call, is
        /// replaced by one saying the selection does not exist, so the original message is lost.
        /// </summary>
        protected override double ReadDiagADC(UInt32 diagMuxSelection, double scalingValue)
        {
            double retValue = 0;
            UInt32 adcCountValue = 0;
           if(DiagMuxLatch!=null && DiagMuxLatch.Bound)
           {
                DiagMuxLatch.Set(diagMuxSelection);
                SystemTimer.Tarry(.01);
                try
                {
                    if (diagMuxSelection >= 56 && diagMuxSelection <= 71)
                    {
                        if (DiagADCChan7Latch != null && DiagADCChan7Latch.Bound)
                        {
                            DiagADCChan7Latch.Get(ref adcCountValue);
                            retValue = adcCountValue * m_diagADCCountToVoltScaling;
                            retValue = retValue * scalingValue;
                        }
                    }
                    else if (diagMuxSelection >= 72 && diagMuxSelection <= 79)
                    {
                        if (DiagADCChan4Latch != null && DiagADCChan4Latch.Bound)
                        {
                            DiagADCChan4Latch.Get(ref adcCountValue);
                            retValue = adcCountValue * m_diagADCCountToVoltScaling;
                            retValue = retValue * scalingValue;
                        }
                    }
                    else
                    {
                        // Every other selection, 38 among them, goes to the Rev3 implementation
                        // with the mux already set.
                        retValue = base.ReadDiagADC(diagMuxSelection, scalingValue);
                    }
                }
                catch
                {
                    throw new System.Exception("Requested DiagAdc MuxSelection Does Not Exist");  
                }
            }
           return(retValue);
        }
        /// <summary>
        /// Clears both in-memory relay counters without touching the EEPROM totals; always returns
        /// 0.
        /// </summary>
        protected Int32 ZeroAuxIFRelayCounters()
        {
            m_cycleCountIFOutRelay = 0;
            m_cycleCountLogVideoRelay = 0;
            return 0;
        }
        /// <summary>
        /// Handles only file numbers 229 and 283; any other number is traced as an error and
        /// ignored, not thrown.
        /// </summary>
        public override void WriteCalFile(Int32 fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 229:
                    base.WriteCalFile(fileN, file);
                    break;

                case 283:
                    WriteIFMuxStatsCalFile(file);
                    break;
               
                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnosticsRev4::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
        public override void ReadCalFile(Int32 fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case 229:
                    base.ReadCalFile(fileN, file);
                    break;

                case 283:
                    ReadIFMuxStatsCalFile(file);
                    // The file is remembered only after a successful read, because
                    // ReadIFMuxStatsCalFile throws before reaching here on a length, count or
                    // checksum error.
                    m_File = file;
                    break;

                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, string.Format("SAFecDiagnosticsRev4::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
        /// <summary>
        /// Writes the remembered file 283 back, which adds the current relay counts to its values.
        /// Does nothing if no file 283 has been read successfully; always returns 0.
        /// </summary>
        public override int WriteBdStats()
        {
            if (m_File != null)
            {
                WriteCalFile(283, m_File);
            }
            return 0;
        }

        /// <summary>
        /// Throws unless the EEPROM latch is exactly 26 bytes and the file has exactly three
        /// indices. For each index, the file's double is passed through DoubleToInt64 into a long,
        /// swapped to network order and passed through Int64ToUInt64 into its field. The two relay
        /// indices first add their in-memory counter, so a stored 1000 plus 5 cycles becomes 1005.
        /// Duplicate indices pass the count check and leave one field at 0; an index outside 0–2
        /// throws. Once all fields are filled, the checksum is computed, stored in network order,
        /// and the block is written.
        /// </summary>
        protected void WriteIFMuxStatsCalFile(BasicCalFile file)
        {
            string errorMsg;
            if (m_IFMuxAuxIFOutStatsLatch.NumberOfBytes != AUXIFOUTSTATSBYTELEN)
            {
                errorMsg = string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; Byte length error", m_IFMuxAuxIFOutStatsLatch.Name);
                throw new Exception(errorMsg);
            }
            if (file.Indices == null || file.Indices.Count != 3)
            {
                errorMsg = string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; CalFile count error", file.FileName);
                throw new Exception(errorMsg);
            }
            AuxIfOutData ifMuxLatch = new AuxIfOutData(m_IFMuxAuxIFOutStatsLatch, AUXIFOUTSTATSBYTELEN);
            double fileValue;
            LogicalMeasHW.DoubleToInt64 longValue;
            longValue.Int64Field = 0;
            LogicalMeasHW.Int64ToUInt64 tempValue = new LogicalMeasHW.Int64ToUInt64();
            tempValue.Int64Field = 0;
            foreach (int fileIndex in file.Indices)
            {
                fileValue = file.GetValue(fileIndex);
                switch ((EepromAuxIFOutStatisticsEnum)fileIndex)
                {
                    case EepromAuxIFOutStatisticsEnum.DateTimeIndex:
                        longValue.DoubleField = fileValue;
                        tempValue.Int64Field = System.Net.IPAddress.HostToNetworkOrder(longValue.Int64Field);
                        ifMuxLatch.DateTime = tempValue.UInt64Field;
                        break;
                    case EepromAuxIFOutStatisticsEnum.AuxIFOutRelayIFIndex:
                        fileValue = fileValue + m_cycleCountIFOutRelay;
                        longValue.DoubleField = fileValue;
                        tempValue.Int64Field = System.Net.IPAddress.HostToNetworkOrder(longValue.Int64Field);
                        ifMuxLatch.IfRelay = tempValue.UInt64Field;
                        break;
                    case EepromAuxIFOutStatisticsEnum.AuxIFOutRelayLogVideoIndex:
                        fileValue = fileValue + m_cycleCountLogVideoRelay;
                        longValue.DoubleField = fileValue;
                        tempValue.Int64Field = System.Net.IPAddress.HostToNetworkOrder(longValue.Int64Field);
                        ifMuxLatch.LogVideoRelay = tempValue.UInt64Field;
                        break;
                    default:
                        errorMsg = string.Format("SAFecDiagnosticsRev4::WriteIFMuxStatsCalFile: {0}; DataTable overflow", file.FileName);
                        throw new Exception(errorMsg);
                }
            }
            ifMuxLatch.CheckSum = System.Net.IPAddress.HostToNetworkOrder(ifMuxLatch.ComputeCheckSum());
            ifMuxLatch.Write();
        }

        /// <summary>
        /// Makes the same length and index-count checks as the write path. After reading the block,
        /// it converts the stored checksum back to host order and compares it with a freshly
        /// computed one. On a mismatch it rewrites the EEPROM from the file's current values, with
        /// the relay counters added, and still throws.
        /// </summary>
        protected void ReadIFMuxStatsCalFile(BasicCalFile file)
        {
            string errorMsg;
            if (m_IFMuxAuxIFOutStatsLatch.NumberOfBytes != AUXIFOUTSTATSBYTELEN)
            {
                errorMsg = string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; Byte length error", m_IFMuxAuxIFOutStatsLatch.Name);
                throw new Exception(errorMsg);
            }
            if (file.Indices == null || file.Indices.Count != 3)
            {
                errorMsg = string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; DataTable count error", file.FileName);
                throw new Exception(errorMsg);
            }
            AuxIfOutData ifMuxLatch = new AuxIfOutData(m_IFMuxAuxIFOutStatsLatch, AUXIFOUTSTATSBYTELEN);
            ifMuxLatch.Read();
            if (System.Net.IPAddress.NetworkToHostOrder(ifMuxLatch.CheckSum) != ifMuxLatch.ComputeCheckSum())
            {
                WriteIFMuxStatsCalFile(file);
                errorMsg = string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0} Checksum failure", m_IFMuxAuxIFOutStatsLatch.Name);
                throw new Exception(errorMsg);
            }

            LogicalMeasHW.DoubleToInt64 longValue = new LogicalMeasHW.DoubleToInt64();
            longValue.Int64Field = 0;
            LogicalMeasHW.Int64ToUInt64 tempValue;
            tempValue.Int64Field = 0;
            // Reverses the write conversion: each field is moved into a long, swapped back from
            // network order and handed to the file as a double, so a value written as 1005 reads
            // back as 1005.
            foreach (int fileIndex in file.Indices)
            {
                switch ((EepromAuxIFOutStatisticsEnum)fileIndex)
                {
                    case EepromAuxIFOutStatisticsEnum.DateTimeIndex:
                        tempValue.UInt64Field = ifMuxLatch.DateTime;
                        longValue.Int64Field = System.Net.IPAddress.NetworkToHostOrder(tempValue.Int64Field);
                        file.SetValue(fileIndex, longValue.DoubleField, false);
                        break;
                    case EepromAuxIFOutStatisticsEnum.AuxIFOutRelayIFIndex:
                        tempValue.UInt64Field = ifMuxLatch.IfRelay;
                        longValue.Int64Field = System.Net.IPAddress.NetworkToHostOrder(tempValue.Int64Field);
                        file.SetValue(fileIndex, longValue.DoubleField, false);
                        break;
                    case EepromAuxIFOutStatisticsEnum.AuxIFOutRelayLogVideoIndex:
                        tempValue.UInt64Field = ifMuxLatch.LogVideoRelay;
                        longValue.Int64Field = System.Net.IPAddress.NetworkToHostOrder(tempValue.Int64Field);
                        file.SetValue(fileIndex, longValue.DoubleField, false);
                        break;
                    default:
                        errorMsg = string.Format("SAFecDiagnosticsRev4::ReadIFMuxStatsCalFile: {0}; DataTable overflow", file.FileName);
                        throw new Exception(errorMsg);
                }
            }
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// Maps the 26-byte stats block: bytes 2–9 hold DateTime, 10–17 IfRelay and 18–25
        /// LogVideoRelay; Synchronize never touches bytes 0 and 1.
        /// </summary>
        private class AuxIfOutData : EepromCalData
        {
            private ulong m_DateTime;
            public ulong DateTime
            {
                get { return m_DateTime; }
                set { m_DateTime = value; }
            }
            private ulong m_IfRelay;
            public ulong IfRelay
            {
                get { return m_IfRelay; }
                set { m_IfRelay = value; }
            }
            private ulong m_LogVideoRelay;
            public ulong LogVideoRelay
            {
                get { return m_LogVideoRelay; }
                set { m_LogVideoRelay = value; }
            }
            public AuxIfOutData(ManagedEepromLatch eepromLatch, int byteCount)
               : base(eepromLatch, byteCount)
            {}
            /// <summary>
            /// Copies between m_EepromData and the three fields in the given direction.
            /// BitConverter uses the host's byte order, so on a little-endian host the
            /// network-order values set by the callers are stored big-endian.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    m_IfRelay = BitConverter.ToUInt64(m_EepromData, IFRELAYINDEX);
                    m_LogVideoRelay = BitConverter.ToUInt64(m_EepromData, LOGVIDEORELAYINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_IfRelay), 0, m_EepromData, IFRELAYINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_LogVideoRelay), 0, m_EepromData, LOGVIDEORELAYINDEX, 8);
                }
            }
        }
        #endregion

        #region MemberVars

        /// <summary>
        /// Must equal the EEPROM latch's NumberOfBytes; it is the end of the last field, 18 + 8 =
        /// 26.
        /// </summary>
        private const int AUXIFOUTSTATSBYTELEN = 26;
        private const int IFRELAYINDEX = 10;
        private const int LOGVIDEORELAYINDEX = 18;
        /// <summary>
        /// Values 0, 1 and 2 are the only file indices accepted; both stats methods throw on any
        /// other.
        /// </summary>
        private enum EepromAuxIFOutStatisticsEnum
        {
            DateTimeIndex,
            AuxIFOutRelayIFIndex,
            AuxIFOutRelayLogVideoIndex
        }
        public ManagedEepromLatch m_IFMuxAuxIFOutStatsLatch;
        /// <summary>
        /// Count since construction or the last ZeroAuxIFRelayCounters; each write of file 283 adds
        /// it to the file totals but does not reset it.
        /// </summary>
        private uint m_cycleCountIFOutRelay;
        private uint m_cycleCountLogVideoRelay;

        /// <summary>
        /// The last file 283 that ReadCalFile loaded without error; WriteBdStats writes it back.
        /// </summary>
        private Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_File;
        #endregion
    }
}
