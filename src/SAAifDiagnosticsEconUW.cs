/*
 * Exposes eight diagnostic ADC readings as debug testpoint properties, and stores two calibration
 * files in EEPROM and loads them back. Bind must run first. It attaches every latch to the
 * hardware manager and looks up the burst carrier trigger. It also subscribes to row changes in
 * the trigger's gain-offset cal file, so edits to those rows are copied into that trigger's
 * fields. WriteCalFile and ReadCalFile dispatch on the file number. For the gain record, six cal
 * file values become scaled, byte-swapped integers in a 20-byte record, which is checksummed and
 * written through its latch; reading checks the checksum and reverses each step.
 */
namespace HADS
{
    using System;
    using Agilent.Physics.Logging;
    using System.Diagnostics;
    using Agilent.SAPhysics;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.SAPhysics.AlignData;
    using System.Net;

    /// <summary>
    /// Logical hardware object whose public latch fields are bound in Bind; the properties and the
    /// cal file methods all go through those latches, so none of them should be used before Bind
    /// has run.
    /// </summary>
    public class SAAifDiagnosticsEconUW : LogicalMeasHW
    {
		#region Constants
        /// <summary>
        /// Size in bytes of the EEPROM image of the gain record; the fields fill offsets 2 through
        /// 19, and Synchronize writes neither byte 0 nor byte 1.
        /// </summary>
        private const int BCTGAINBYTELEN = 20;
        /// <summary>
        /// Byte offsets into the EEPROM image for each two-byte field, used only by
        /// BctGainData.Synchronize; each is two past the previous one because every field here is
        /// 16 bits wide.
        /// </summary>
        private const int BCTGAINCURVEINDEX1 = 10;
        private const int BCTGAINCURVEINDEX2 = 12;
        private const int BCTGAINCURVEINDEX3 = 14;
        private const int BCTGAINOFFSETINDEX = 16;
        private const int BCTGAINOFFSETERRINDEX = 18;
        /// <summary>
        /// Row indices in the gain cal file; index 0 holds the date value and has no named
        /// constant. The same numbers select fields both when packing for EEPROM and in
        /// cf442RowChanged.
        /// </summary>
        private const int BCT_GAIN_CURVE_KG1_INDEX = 1;
        private const int BCT_GAIN_CURVE_KG2_INDEX = 2;
        private const int BCT_GAIN_CURVE_KG3_INDEX = 3;
        private const int BCT_GAIN_OFFSET_DAC_INDEX = 4;
        private const int BCT_GAIN_OFFSET_ERROR_INDEX = 5;
		#endregion
		#region Private Variables
        /// <summary>
        /// Cal file numbers accepted by WriteCalFile and ReadCalFile; any other number is only
        /// traced.
        /// </summary>
        private const int FAULT_DETECTIVE_FILE_NUM = 410;
        private const int BCT_GAIN_ADJUST_FILE_NUM = 442;
        /// <summary>
        /// Multiplier from raw diagnostic ADC counts to the returned value, set once in the
        /// constructor.
        /// </summary>
        private readonly double m_diagADCCountToVoltScaling;
		#endregion

        #region Public Variables
        /// <summary>
        /// One latch per diagnostic ADC port, chosen by ReadDiagADC from its port number 0 to 7.
        /// </summary>
        public ManagedLatch DiagAdcPort0Latch;
        public ManagedLatch DiagAdcPort1Latch;
        public ManagedLatch DiagAdcPort2Latch;
        public ManagedLatch DiagAdcPort3Latch;
        public ManagedLatch DiagAdcPort4Latch;
        public ManagedLatch DiagAdcPort5Latch;
        public ManagedLatch DiagAdcPort6Latch;
        public ManagedLatch DiagAdcPort7Latch;
        /// <summary>
        /// EEPROM latches: one for the fault detective file and one for the 20-byte gain record.
        /// </summary>
        public ManagedEepromLatch AIFFaultDetLatch;
        public ManagedEepromLatch AIFBCTGainCurveDataLatch;

        /// <summary>
        /// Filled in by Bind; cf442RowChanged writes cached gain values into it.
        /// </summary>
        public SABurstCarrierTriggerEconUW m_SABurstCarrierTrigger;
        #endregion

        #region constructor
        public SAAifDiagnosticsEconUW()
        {
			// Example: a raw count of 1000 gives 1000 × 0.0006103515625 = 0.6103515625.
			m_diagADCCountToVoltScaling = 0.000610351562500e0;
        }
        #endregion

        #region logical sensors

        /// <summary>
        /// Each testpoint property reads one diagnostic port and passes a scale of 1.0, so its
        /// result is just the raw count times the conversion factor; only the port number differs
        /// between them.
        /// </summary>
        [AnalogDebugTestpoint("AifBCTVRFTVoltage")]
        public virtual double AifBCTVRFTVoltage
        {
			get { return ReadDiagADC(0, 1.0); }
        }

        [AnalogDebugTestpoint("AifP10VRFTBCTVoltage")]
        public virtual double AifP10VRFTBCTVoltage
        {
			get { return ReadDiagADC(1, 1.0); }
        }

        [AnalogDebugTestpoint("AifP10VRFTLOVoltage")]
        public virtual double AifP10VRFTLOVoltage
        {
			get { return ReadDiagADC(2, 1.0); }
        }

        [AnalogDebugTestpoint("Aif200MHzmultiplierDCvoltage")]
        public virtual double Aif200MHzmultiplierDCvoltage
        {
			get { return ReadDiagADC(3, 1.0); }
        }

        [AnalogDebugTestpoint("Aif800MHzmultiplierDCvoltage")]
        public virtual double Aif800MHzmultiplierDCvoltage
        {
			get { return ReadDiagADC(4, 1.0); }
        }

        [AnalogDebugTestpoint("AifTemperatureSensorA")]
        public virtual double AifTemperatureSensorA
        {
			get { return ReadDiagADC(5, 1.0); }
        }

        [AnalogDebugTestpoint("AifTemperatureSensorB")]
        public virtual double AifTemperatureSensorB
        {
			get { return ReadDiagADC(6, 1.0); }
        }

        [AnalogDebugTestpoint("AifTemperatureSensorC")]
        public virtual double AifTemperatureSensorC
        {
			get { return ReadDiagADC(7, 1.0); }
        }

		#endregion

		#region Public Functions
        /// <summary>
        /// Binds all ten latches, then resolves the trigger and subscribes to cal file changes. The
        /// trigger lookup relies on that hardware already existing, and the subscription is skipped
        /// when the cal file is absent or is not a BasicCalFile.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            DiagAdcPort0Latch.Bind(hardwareManager);
            DiagAdcPort1Latch.Bind(hardwareManager);
            DiagAdcPort2Latch.Bind(hardwareManager);
            DiagAdcPort3Latch.Bind(hardwareManager);
            DiagAdcPort4Latch.Bind(hardwareManager);
            DiagAdcPort5Latch.Bind(hardwareManager);
            DiagAdcPort6Latch.Bind(hardwareManager);
            DiagAdcPort7Latch.Bind(hardwareManager);
            AIFFaultDetLatch.Bind(hardwareManager);
            AIFBCTGainCurveDataLatch.Bind(hardwareManager);

            // This hardware should be instantiated by now.
            m_SABurstCarrierTrigger = hardwareManager.GetHardware("BurstCarrierTrigger") as SABurstCarrierTriggerEconUW;

            // wire cal file updates to items cached in Burst Carrier Trigger
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainOffsetEconUW") as BasicCalFile;
            if (calFile != null)
            {
                // From here on, each ItemChanged raised by that cal file runs cf442RowChanged,
                // which copies the changed row into the trigger.
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(cf442RowChanged);
            }

        }

        public override void Init()
        {
            // Sync is set and then cleared, in that order, so it is false once Init returns.
            Sync = true;
            Sync = false;
        }

		#endregion

		#region Private and Protected Functions
		/// <summary>
		/// Reads the latch for the given port into value, then multiplies by the count factor and
		/// by scalingValue. A port outside 0 to 7 reads no latch, so value stays 0 and the result
		/// is 0.0.
		/// </summary>
		private double ReadDiagADC(uint diagMuxSelection, double scalingValue) {
            UInt32 value = 0;
            double d = 0.0;

            switch (diagMuxSelection) {
                case 0:
                    DiagAdcPort0Latch.Get(ref value);
                    break;
                case 1:
                    DiagAdcPort1Latch.Get(ref value);
                    break;
                case 2:
                    DiagAdcPort2Latch.Get(ref value);
                    break;
                case 3:
                    DiagAdcPort3Latch.Get(ref value);
                    break;
                case 4:
                    DiagAdcPort4Latch.Get(ref value);
                    break;
                case 5:
                    DiagAdcPort5Latch.Get(ref value);
                    break;
                case 6:
                    DiagAdcPort6Latch.Get(ref value);
                    break;
                case 7:
                    DiagAdcPort7Latch.Get(ref value);
                    break;
                default:
                    break;
            }
            // The product is taken in double; e.g. a count of 4096 times the factor gives 2.5, and
            // scalingValue then multiplies that.
            d = value * m_diagADCCountToVoltScaling;
            d *= scalingValue;

            return d;
        }

        /// <summary>
        /// Handles a row change in the gain cal file by storing the new value in the matching
        /// cached field of the trigger. Rows for the date (0) and the offset DAC (4) reach the
        /// default case and change nothing.
        /// </summary>
        private void cf442RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // e.Value is cast straight to double, so the cal file is expected to supply it boxed
            // as a double.
            double value = (double)e.Value;

            switch (index)
            {
                case SAAifDiagnosticsEconUW.BCT_GAIN_CURVE_KG1_INDEX:
                    m_SABurstCarrierTrigger.m_gainCurveKg1 = value;
                    break;
                case SAAifDiagnosticsEconUW.BCT_GAIN_CURVE_KG2_INDEX:
                    m_SABurstCarrierTrigger.m_gainCurveKg2 = value;
                    break;
                case SAAifDiagnosticsEconUW.BCT_GAIN_CURVE_KG3_INDEX:
                    m_SABurstCarrierTrigger.m_gainCurveKg3 = value;
                    break;
                case SAAifDiagnosticsEconUW.BCT_GAIN_OFFSET_ERROR_INDEX:
                    m_SABurstCarrierTrigger.m_GainOffsetErr = (double)value;
                    break;
                default:
                    break;

            }
        }

        // Write a CalFile to EEPROM
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
            // Dispatches on the cal file number; the fault detective file goes through the shared
            // helper with its own latch, while the gain file uses the packing code below.
            switch (calFileNumber)
            {
                case FAULT_DETECTIVE_FILE_NUM:
                    WriteFaultDetectiveData(calFile, AIFFaultDetLatch);
                    break;
                case BCT_GAIN_ADJUST_FILE_NUM:
                    WriteBCTGainCurveData(calFile);
                    break;
                default:
                    // An unsupported number is traced at Critical level and the method returns
                    // without throwing.
                    string msg = string.Format("SAAifDiagnosticsEconUW.WriteCalFile() - CalFile number {0} not supported", calFileNumber);
                    PhysicsTrace.Trace(TraceEventType.Critical, msg);
                    break;
            }

        }

        // Read a CalFile from EEPROM
        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
            // Same dispatch as WriteCalFile, in the read direction.
            switch (calFileNumber)
            {
                case FAULT_DETECTIVE_FILE_NUM:
                    ReadFaultDetectiveData(calFile, AIFFaultDetLatch);
                    break;
                case BCT_GAIN_ADJUST_FILE_NUM:
                    ReadBCTGainCurveData(calFile);
                    break;
                default:
                    string msg = string.Format("SAAifDiagnosticsEconUW.ReadCalFile() - CalFile number {0} not supported", calFileNumber);
                    PhysicsTrace.Trace(TraceEventType.Critical, msg);
                    break;
            }

        }

        /// <summary>
        /// Converts the six cal file rows into the packed gain record, computes its checksum and
        /// writes the record through the gain latch. Each field passes through HostToNetworkOrder
        /// before being stored, so ReadBCTGainCurveData must undo it with NetworkToHostOrder.
        /// </summary>
        private void WriteBCTGainCurveData(BasicCalFile file)
        {
            String Msg;

            // filed length is a cal file compatibility issue, need to make sure number of fields match
            if ((file.Indices == null) || (file.Indices.Count != 6))
            {
                Msg = string.Format("SAAifDiagnosticsEconUW.WriteBCTGainCurveData() - {0}; Database table count error", file.FileName);
                throw new Exception(Msg);
            }

            BctGainData bctGainCurveDataStruct = new BctGainData(AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);

            double d;
            DoubleToInt64 tempDbl = new DoubleToInt64();
            Int64ToUInt64 tempInt = new Int64ToUInt64();
            Int16ToUInt16 tempInt16 = new Int16ToUInt16();

            // Rows are handled in the order the file lists them; an index above 5 throws before
            // anything reaches EEPROM, because Write runs only after the loop.
            foreach (int i in file.Indices)
            {
                d = file.GetValue(i);
                switch (i)
                {
                    case 0:
                        // the unions move the bits around unchanged
                        tempDbl.DoubleField = d;
                        // The 64-bit pattern of the double is byte-swapped, not its numeric value,
                        // so the read side must swap it back before reinterpreting it as a double.
                        tempInt.Int64Field = IPAddress.HostToNetworkOrder(tempDbl.Int64Field);
                        bctGainCurveDataStruct.DateTime = tempInt.UInt64Field;
                        break;
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        // Scaled by 100 and rounded by adding 0.5 before truncation; e.g. 1.234
                        // gives 123.9, stored as 123.
                        tempInt16.Int16Field = IPAddress.HostToNetworkOrder((Int16)((d * 100.0) + 0.5));
                        bctGainCurveDataStruct.CurveKg1 = tempInt16.UInt16Field;
                        break;
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // Scaled by 1000 and rounded half away from zero: the cast truncates
                        // toward zero, so 0.5 is subtracted for negatives. Example: -0.0127 gives
                        // -12.7 - 0.5 = -13.2, stored as -13; 0.0127 gives 13.2, stored as 13.
                        if (d < 0.0)
                            bctGainCurveDataStruct.CurveKg2 = IPAddress.HostToNetworkOrder((short)( (d * 1000.0) - 0.5));
                        else
                            bctGainCurveDataStruct.CurveKg2 = IPAddress.HostToNetworkOrder((short)( (d * 1000.0) + 0.5));
                        break;
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        // Same rounding as CurveKg2 at a scale of 10000; e.g. 0.00034 gives 3.4 +
                        // 0.5 = 3.9, stored as 3.
                        if (d < 0.0)
                            bctGainCurveDataStruct.CurveKg3 = IPAddress.HostToNetworkOrder((short)((d * 10000.0) - 0.5));
                        else
                            bctGainCurveDataStruct.CurveKg3 = IPAddress.HostToNetworkOrder((short)((d * 10000.0) + 0.5));
                        break;
                    // The DAC value is stored as a whole number, truncated toward zero with no
                    // rounding; e.g. 12.9 becomes 12. The signed result is reinterpreted as
                    // unsigned bits through the union.
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        tempInt16.Int16Field = IPAddress.HostToNetworkOrder((Int16)d);
                        bctGainCurveDataStruct.DacVal = tempInt16.UInt16Field;
                        break;
                    // A scale of 10000 with the same half-away-from-zero rounding; this value is
                    // divided by 10000 again on read.
                    case BCT_GAIN_OFFSET_ERROR_INDEX:
                        if(d < 0.0)
                            bctGainCurveDataStruct.GainOffsetErr = IPAddress.HostToNetworkOrder((short)((d * 10000.0) - 0.5));
                        else
                            bctGainCurveDataStruct.GainOffsetErr = IPAddress.HostToNetworkOrder((short)((d * 10000.0) + 0.5));
                        break;
                    default: 
                        Msg = string.Format("SAAifDiagnosticsEconUW.WriteBCTGainCurveData() - {0}; Database table overflow", file.FileName);
                        throw new Exception(Msg);
                }

            }
            // The checksum is computed only after every field is set, so it reflects the final
            // values, and it is byte-swapped like the fields.
            bctGainCurveDataStruct.CheckSum = IPAddress.HostToNetworkOrder(bctGainCurveDataStruct.ComputeCheckSum());
            // Write sends the record to EEPROM through the gain latch passed to the constructor.
            bctGainCurveDataStruct.Write();
            return;
        }

        /// <summary>
        /// Reads the gain record from EEPROM, verifies its checksum and writes the six decoded
        /// values back into the cal file. Each value is the inverse of the scaling in
        /// WriteBCTGainCurveData, so a round trip returns the rounded value, not the original.
        /// </summary>
        private void ReadBCTGainCurveData(BasicCalFile file)
        {
            String Msg;

            // filed length is a cal file compatibility issue, need to make sure number of fields match
            if ((file.Indices == null) || (file.Indices.Count != 6))
            {
                Msg = string.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Database table count error", file.FileName);
                throw new Exception(Msg);
            }

            // The same record type and length as on the write side; a count or checksum error
            // throws before any cal file value is changed.
            BctGainData bctGainCurveDataStruct = new BctGainData(AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);
            // read the gain curve 
            bctGainCurveDataStruct.Read();

            // verify check sum
            if (IPAddress.NetworkToHostOrder(bctGainCurveDataStruct.CheckSum) != bctGainCurveDataStruct.ComputeCheckSum())
            {
                // A mismatch means the stored checksum differs from the one recomputed from the
                // fields just read; nothing in the cal file has been changed yet.
                Msg = string.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Checksum failure", AIFBCTGainCurveDataLatch.Name);
                throw new Exception(Msg);
            }

            Int64ToUInt64 tempInt = new Int64ToUInt64();
            DoubleToInt64 tempDbl = new DoubleToInt64();
            Int16ToUInt16 tempInt16 = new Int16ToUInt16();

            // An index above 5 throws partway through, after the rows before it have already been
            // set in the file.
            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        tempInt.UInt64Field = bctGainCurveDataStruct.DateTime;
                        tempDbl.Int64Field = IPAddress.NetworkToHostOrder(tempInt.Int64Field);
                        file.SetValue(i, tempDbl.DoubleField, false);
                        break;
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        // needed for cal file correctness
                        tempInt16.UInt16Field = bctGainCurveDataStruct.CurveKg1;
                        // Reverses the write scaling: e.g. a stored 123 becomes 1.23.
                        double curveKg1 = IPAddress.NetworkToHostOrder(tempInt16.Int16Field) / 100.0;
                        file.SetValue(i, curveKg1, false);
                        break;
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // Divided by 1000, so a stored -13 becomes -0.013.
                        double curveKg2 = IPAddress.NetworkToHostOrder(bctGainCurveDataStruct.CurveKg2) / 1000.0;
                        file.SetValue(i, curveKg2, false);
                        break;
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        double curveKg3 = IPAddress.NetworkToHostOrder(bctGainCurveDataStruct.CurveKg3) / 10000.0;
                        file.SetValue(i, curveKg3, false);
                        break;
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        // the file must be ascii compatible. CSE framework can't tell the difference between - and +                            
			{
                            // DacVal is reinterpreted as signed through the union, so a DAC value
                            // of -12 written earlier reads back as -12 rather than as a large
                            // positive number.
                            tempInt16.UInt16Field = (ushort)bctGainCurveDataStruct.DacVal;
                            double offsetDac = IPAddress.NetworkToHostOrder(tempInt16.Int16Field);
                            file.SetValue(i, offsetDac, false);
                        }
                        break;
                    case BCT_GAIN_OFFSET_ERROR_INDEX:
                        // Divided by 10000, so a stored 3 gives 0.0003.
                        double gainOffsetError = IPAddress.NetworkToHostOrder(bctGainCurveDataStruct.GainOffsetErr) / 10000.0;
                        file.SetValue(i, gainOffsetError, false);
                        break;
                    default:
                        Msg = string.Format("SAAifDiagnosticsEconUW.ReadBCTGainCurveData() - {0}; Database table overflow", file.FileName);
                        throw new Exception(Msg);
                }
            }

            return;
        }

        /// <summary>
        /// Holds the gain record as typed fields and maps them to and from the raw bytes in
        /// m_EepromData; the base class supplies that buffer along with the Read and Write calls
        /// used above.
        /// </summary>
        private class BctGainData : EepromCalData
		{
			#region Constructor
            public BctGainData(ManagedEepromLatch eepromLatch, int byteCount) : base(eepromLatch, byteCount)
            {
            }

			#endregion

			#region Data Variables
            /// <summary>
            /// The fields hold values already byte-swapped by the caller; the properties below do
            /// no conversion.
            /// </summary>
            private UInt64 m_DateTime;
            private UInt16 m_CurveKg1;
            private Int16 m_CurveKg2;
            private Int16 m_CurveKg3;
            private UInt16 m_DacVal;
            private Int16 m_GainOffsetErr;
			#endregion

			#region Variables
            public UInt64 DateTime
            {
                get
                {
                    return m_DateTime;
                }
                set
                {
                    m_DateTime = value;
                }
            }

            public UInt16 CurveKg1
            {
                get
                {
                    return m_CurveKg1;
                }
                set
                {
                    m_CurveKg1 = value;
                }
            }

            public Int16 CurveKg2
            {
                get
                {
                    return m_CurveKg2;
                }
                set
                {
                    m_CurveKg2 = value;
                }
            }

            public Int16 CurveKg3
            {
                get
                {
                    return m_CurveKg3;
                }
                set
                {
                    m_CurveKg3 = value;
                }
            }

            public UInt16 DacVal
            {
                get
                {
                    return m_DacVal;
                }
                set
                {
                    m_DacVal = value;
                }
            }

            public Int16 GainOffsetErr
            {
                get
                {
                    return m_GainOffsetErr;
                }
                set
                {
                    m_GainOffsetErr = value;
                }
            }
			#endregion

			#region Synchronize
            /// <summary>
            /// Copies between m_EepromData and the fields in the requested direction. BitConverter
            /// uses the host's byte order, so the values swapped by the caller reach the buffer in
            /// network byte order. Fixed offsets: the date at 2 to 9, then two bytes each at 10,
            /// 12, 14, 16 and 18.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The date's offset 2 is written as a literal here and in the copy below,
                    // matching the gap left before BCTGAINCURVEINDEX1.
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    CurveKg1 = BitConverter.ToUInt16(m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX1);
                    CurveKg2 = BitConverter.ToInt16(m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX2);
                    CurveKg3 = BitConverter.ToInt16(m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX3);
                    DacVal = BitConverter.ToUInt16(m_EepromData, SAAifDiagnosticsEconUW.BCTGAINOFFSETINDEX);
                    GainOffsetErr = BitConverter.ToInt16(m_EepromData, SAAifDiagnosticsEconUW.BCTGAINOFFSETERRINDEX);
                }
                else
                {
                    // Eeprom index (i.e. offset into m_EepromData ) is 2
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, 2, sizeof(UInt64));
                    // Each copy moves exactly the field's size, so adjacent fields in the buffer
                    // are not overwritten.
                    Buffer.BlockCopy(BitConverter.GetBytes(CurveKg1), 0, m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX1, sizeof(UInt16));
                    Buffer.BlockCopy(BitConverter.GetBytes(CurveKg2), 0, m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX2, sizeof(Int16));
                    Buffer.BlockCopy(BitConverter.GetBytes(CurveKg3), 0, m_EepromData, SAAifDiagnosticsEconUW.BCTGAINCURVEINDEX3, sizeof(Int16));
                    Buffer.BlockCopy(BitConverter.GetBytes(DacVal), 0, m_EepromData, SAAifDiagnosticsEconUW.BCTGAINOFFSETINDEX, sizeof(UInt16));
                    Buffer.BlockCopy(BitConverter.GetBytes(GainOffsetErr), 0, m_EepromData, SAAifDiagnosticsEconUW.BCTGAINOFFSETERRINDEX, sizeof(Int16));
                }
            }
			#endregion

        }
        #endregion
    }
}
