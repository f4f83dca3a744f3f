/*
 * Provides AIF diagnostic readings and EEPROM calibration storage. Eight test-point properties
 * each read one diagnostic ADC latch through ReadDiagADC, which multiplies the raw count by a
 * fixed count-to-volt factor and a per-point scale. Two detector switches are driven through
 * cached enable flags, and Init forces both open using the Sync flag. WriteCalFile and ReadCalFile
 * dispatch by file number. The BCT gain path packs five values into an 18-byte record held by the
 * nested BctGainData, in network byte order with a checksum; reading verifies the checksum before
 * unpacking the values into the file.
 */
using System;
using System.Diagnostics;
using System.Net;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;


namespace HADS
{
    public class SAAifDiagnostics : LogicalMeasHW
    {
        /// <summary>
        /// Size of the BCT gain EEPROM record. The next four constants are byte offsets within that
        /// record, while the four *_INDEX constants are calibration file indices.
        /// </summary>
        private const int BCTGAINBYTELEN = 18;
        private const int BCTGAINCURVEINDEX1 = 10;
        private const int BCTGAINCURVEINDEX2 = 12;
        private const int BCTGAINCURVEINDEX3 = 14;
        private const int BCTGAINOFFSETINDEX = 16;
        private const int BCT_GAIN_CURVE_KG1_INDEX  = 1;
        private const int BCT_GAIN_CURVE_KG2_INDEX  = 2;
        private const int BCT_GAIN_CURVE_KG3_INDEX  = 3;
        private const int BCT_GAIN_OFFSET_DAC_INDEX = 4;

        /// <summary>
        /// File numbers handled by WriteCalFile and ReadCalFile; any other number is only logged.
        /// </summary>
        private const int FAULT_DETECTIVE_FILE_NUM = 410;
        private const int BCT_GAIN_ADJUST_FILE_NUM = 407;
        /// <summary>
        /// Multiplier from raw ADC count to volts, applied to every diagnostic reading before the
        /// per-point scale.
        /// </summary>
        private readonly double m_diagADCCountToVoltScaling;
        public ManagedLatch DiagAdcPort1ReadRFDetectorLatch;
        public ManagedLatch DiagAdcPort2ReadIFDetectorLatch;
        public ManagedLatch DiagAdcPort3ReadLODetectorLatch;
        public ManagedLatch DiagAdcPort4ReadRftDetectorLatch;
        public ManagedLatch DiagAdcPort5ReadVrefLatch;
        public ManagedLatch DiagAdcPort6ReadVrftLatch;
        public ManagedLatch DiagAdcPort7ReadVminusLatch;
        public ManagedLatch DiagAdcPort8ReadTemperatureLatch;
        public ManagedEepromLatch AIFFaultDetLatch;
        public ManagedEepromLatch AIFBCTGainCurveDataLatch;
        /// <summary>
        /// Looked up by name in Bind with 'as'. It is null when absent, in which case the enable
        /// setters only update the cached flag.
        /// </summary>
        private BasicSwitch m_RFDetectorSwitch = null;
        private BasicSwitch m_IFDetectorSwitch = null;
        /// <summary>
        /// Cached switch states; the setters compare against them to skip switch writes that would
        /// change nothing.
        /// </summary>
        private bool m_RFDetectorEnabled;
        private bool m_IFDetectorEnabled;
        
        public SAAifDiagnostics()
        {
            m_diagADCCountToVoltScaling = 6.10351562500000E-4;
        }
                
        // Test Points
        [AnalogDebugTestpointAttribute("AifRFDetectorVolts")]
        public virtual double AifRFDetectorVolts
        {
            get
            {
                // Points 0 to 3 use a scale of 1.0, so the result is the count times the base
                // factor; a count of 1000 gives about 0.6104.
                return ReadDiagADC(0, 1.0);
            }
        }
        
        [AnalogDebugTestpointAttribute("AifIFDetectorVolts")]
        public virtual double AifIFDetectorVolts
        {
            get
            {
                return ReadDiagADC(1, 1.0);
            }
        }
        
        [AnalogDebugTestpointAttribute("AifLODetectorVolts")]
        public virtual double AifLODetectorVolts
        {
            get
            {
                return ReadDiagADC(2, 1.0);
            }
        }
        
        [AnalogDebugTestpointAttribute("AifRFTriggerDetectorVolts")]
        public virtual double AifRFTriggerDetectorVolts
        {
            get
            {
                return ReadDiagADC(3, 1.0);
            }
        }
        
        [AnalogDebugTestpointAttribute("Aif10VReferenceRegulatorVolts")]
        public virtual double Aif10VReferenceRegulatorVolts
        {
            get
            {
                // Applies a scale of 4.5 on top of the base factor: a count of 1000 gives about
                // 0.6104 × 4.5 ≈ 2.747.
                return ReadDiagADC(4, 4.5);
            }
        }

        [AnalogDebugTestpointAttribute("Aif10VRFTriggerRegulatorVolts")]
        public virtual double Aif10VRFTriggerRegulatorVolts
        {
            get
            {
                return ReadDiagADC(5, 4.5);
            }
        }
        
        [AnalogDebugTestpointAttribute("AifMinus5VRegulatorVolts")]
        public virtual double AifMinus5VRegulatorVolts
        {
            get
            {
                // Scaled and then shifted by -10: a count of 1000 gives about 0.6104 × 4.1489 ≈
                // 2.532, which becomes about -7.468.
                double val = ReadDiagADC(6, 4.14889845530514) - 10.0;

                return val;
            }
        }

        [AnalogDebugTestpointAttribute("AifTemperatureCelsius")]
        public virtual double AifTemperatureCelsius
        {
            get
            {
                // With this scaling, a count of 1000 gives about 0.6104 × 100.024 ≈ 61.05.
                return ReadDiagADC(7, 100.02442002442002);
            }
        }
        public bool RFDetectorEnabled
        {
            get
            {
                return m_RFDetectorEnabled;
            }

            set
            {
                // Writes the switch only when the value changes or m_sync is set, so Init can
                // force the hardware even when the cached flag already agrees. Closed means
                // enabled and Opened means disabled.
                if ((value != m_RFDetectorEnabled) || m_sync)
                {
                    if (m_RFDetectorSwitch != null)
                    {
                        if (value)
                        {
                            m_RFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else
                        {
                            m_RFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                    }

                    // Updated even when no switch was found, so the getter can report enabled with
                    // no hardware behind it.
                    m_RFDetectorEnabled = value;
                }
            }
        }

        public bool IFDetectorEnabled
        {
            get
            {
                return m_IFDetectorEnabled;
            }

            set
            {
                // Uses the same change-or-sync rule as RFDetectorEnabled, applied to the IF
                // detector switch.
                if ((value != m_IFDetectorEnabled) || m_sync)
                {
                    if (m_IFDetectorSwitch != null)
                    {
                        if (value)
                        {
                            m_IFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else
                        {
                            m_IFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                    }

                    m_IFDetectorEnabled = value;
                }
            }
        }
        
        /// <summary>
        /// Every latch field is dereferenced here, so all ten must be assigned before Bind; either
        /// switch may come back null.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            DiagAdcPort1ReadRFDetectorLatch.Bind(hardwareManager);
            DiagAdcPort2ReadIFDetectorLatch.Bind(hardwareManager);
            DiagAdcPort3ReadLODetectorLatch.Bind(hardwareManager);
            DiagAdcPort4ReadRftDetectorLatch.Bind(hardwareManager);
            DiagAdcPort5ReadVrefLatch.Bind(hardwareManager);
            DiagAdcPort6ReadVrftLatch.Bind(hardwareManager);
            DiagAdcPort7ReadVminusLatch.Bind(hardwareManager);
            DiagAdcPort8ReadTemperatureLatch.Bind(hardwareManager);
            AIFFaultDetLatch.Bind(hardwareManager);
            AIFBCTGainCurveDataLatch.Bind(hardwareManager);
            m_RFDetectorSwitch = hardwareManager.GetHardware("RFDetectorSwitch") as BasicSwitch;
            m_IFDetectorSwitch = hardwareManager.GetHardware("IFDetectorSwitch") as BasicSwitch;
        }

        public override void Init()
        {
            // Sync is raised around both writes so the switches are set Opened even though the
            // cached flags already read false. It is then lowered, so later sets act only on a
            // change.
            Sync = true;
            RFDetectorEnabled = false;
            IFDetectorEnabled = false;
            Sync = false;
        }

        /// <summary>
        /// Selections 0 to 7 map to the eight port latches in order; any other selection reads no
        /// latch, and the count stays 0, giving a result of 0.
        /// </summary>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double measuredValue = 0.0;
            uint adcValue = 0;
            switch (diagMuxSelection)
            {
                case 0:
                    DiagAdcPort1ReadRFDetectorLatch.Get(ref adcValue);
                    break;
                case 1:
                    DiagAdcPort2ReadIFDetectorLatch.Get(ref adcValue);
                    break;
                case 2:
                    DiagAdcPort3ReadLODetectorLatch.Get(ref adcValue);
                    break;
                case 3:
                    DiagAdcPort4ReadRftDetectorLatch.Get(ref adcValue);
                    break;
                case 4:
                    DiagAdcPort5ReadVrefLatch.Get(ref adcValue);
                    break;
                case 5:
                    DiagAdcPort6ReadVrftLatch.Get(ref adcValue);
                    break;
                case 6:
                    DiagAdcPort7ReadVminusLatch.Get(ref adcValue);
                    break;
                case 7:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref adcValue);
                    break;
            }

            // Two-step scaling: count × base factor gives volts at the ADC, then the per-point
            // factor converts to the reported quantity.
            measuredValue = adcValue * m_diagADCCountToVoltScaling;
            measuredValue *= scalingValue;
            return measuredValue;
        }

        #region Public IOCAL Methods
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
            string msg;

            switch (calFileNumber)
            {
                case BCT_GAIN_ADJUST_FILE_NUM:
                    WriteBCTGainCurveData(calFile);
                    break;
                case FAULT_DETECTIVE_FILE_NUM:
                    WriteFaultDetectiveData(calFile, AIFFaultDetLatch);
                    break;
                // An unsupported file number is traced at Critical level and not thrown, so the
                // caller continues.
                default:
                    msg = String.Format("SAAifDiagnostics.WriteCalFile() - CalFile number {0} not supported", calFileNumber);
                    Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, msg);
                    break;
            }
        }

        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
            string msg;

            switch (calFileNumber)
            {
                case BCT_GAIN_ADJUST_FILE_NUM:
                    ReadBCTGainCurveData(calFile);
                    break;
                case FAULT_DETECTIVE_FILE_NUM:
                    ReadFaultDetectiveData(calFile, AIFFaultDetLatch);
                    break;
                default:
                    msg = String.Format("SAAifDiagnostics.ReadCalFile() - CalFile number {0} not supported", calFileNumber);
                    Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Critical, msg);
                    break;
            }
        }

        #endregion

        #region BCT Gain Curve
        private void WriteBCTGainCurveData(BasicCalFile file)
        {
            string msg;

            // Exactly five indices are required, and each must be 0 to 4 or the loop throws;
            // either failure happens before anything is written to the EEPROM.
            if (file.Indices == null || file.Indices.Count != 5)
            {
                msg = String.Format("SAAifDiagnostics.WriteBCTGainCurveData() - {0}; Database table count error", file.FileName);
                throw new Exception(msg);
            }

            BctGainData ifData = new BctGainData(AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);

            foreach (int index in file.Indices)
            {
                double value = file.GetValue(index);
                switch (index)
                {
                    // Index 0 is a double timestamp carried through DoubleToInt64 and
                    // Int64ToUInt64 into a UInt64; its 64-bit integer form is put into network
                    // byte order on the way. ReadBCTGainCurveData reverses these steps.
                    case 0:
                        DoubleToInt64 double2int64ConvObject = new DoubleToInt64();
                        Int64ToUInt64 int2uint64ConvObject = new Int64ToUInt64();
                        double2int64ConvObject.DoubleField = value;
                        int2uint64ConvObject.Int64Field = IPAddress.HostToNetworkOrder(double2int64ConvObject.Int64Field);
                        ifData.DateTime = int2uint64ConvObject.UInt64Field;
                        break;
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        Int16ToUInt16 OII16 = new Int16ToUInt16();
                        // Stored in hundredths with 0.5 added before the cast: 1.234 gives 123.9,
                        // which truncates to 123.
                        OII16.Int16Field = IPAddress.HostToNetworkOrder((Int16)(value * 100 + 0.5));
                        ifData.CurveKg1 = OII16.UInt16Field;
                        break;
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // Stored in thousandths with rounding half away from zero: 0.0125 gives 13
                        // and -0.0125 gives -13.
                        ifData.CurveKg2 = (value < 0) ? IPAddress.HostToNetworkOrder((Int16)(value * 1000 - 0.5)) : IPAddress.HostToNetworkOrder((Int16)(value * 1000 + 0.5));
                        break;
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        // Uses the same rounding in ten-thousandths: 0.00125 gives 12.5 + 0.5 =
                        // 13.
                        ifData.CurveKg3 = (value < 0) ? IPAddress.HostToNetworkOrder((Int16)(value * 10000 - 0.5)) : IPAddress.HostToNetworkOrder((Int16)(value * 10000 + 0.5));
                        break;
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        Int16ToUInt16 OII161 = new Int16ToUInt16();
                        // Cast to Int16 with no rounding, so a fractional part is dropped: 12.7 is
                        // stored as 12.
                        OII161.Int16Field = IPAddress.HostToNetworkOrder((Int16)value);
                        ifData.DacVal = OII161.UInt16Field;
                        break;
                    default:
                        msg = String.Format("SAAifDiagnostics.WriteBCTGainCurveData() - {0}; Database table overflow", file.FileName);
                        throw new Exception(msg);
                }
            }

            // Before we write, compute the checksum at the last moment
            ifData.CheckSum = IPAddress.HostToNetworkOrder(ifData.ComputeCheckSum());
            // The checksum is stored in network order; ReadBCTGainCurveData converts it back to
            // host order before comparing it with a fresh ComputeCheckSum.
            ifData.Write();
        }

        private void ReadBCTGainCurveData(BasicCalFile file)
        {
            string msg;
            if (file.Indices == null || file.Indices.Count != 5)
            {
                msg = String.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Database table count error", file.FileName);
                throw new Exception(msg);
            }

            BctGainData ifData = new BctGainData(AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);
            // Loads the record from the EEPROM into the fields before the checksum check.
            ifData.Read();

            short currentCheckSum = IPAddress.NetworkToHostOrder(ifData.CheckSum);
            short calculatedCheckSum = ifData.ComputeCheckSum();
            // A mismatch throws before any file value is set, so the file keeps its previous
            // contents.
            if (currentCheckSum != calculatedCheckSum)
            {
                msg = String.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Checksum failure", AIFBCTGainCurveDataLatch.Name);
                throw new Exception(msg);
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        DoubleToInt64 int2doubleConvObject = new DoubleToInt64();
                        Int64ToUInt64 uint2int64ConvObject = new Int64ToUInt64();
                        uint2int64ConvObject.UInt64Field = ifData.DateTime;
                        int2doubleConvObject.Int64Field = IPAddress.NetworkToHostOrder(uint2int64ConvObject.Int64Field);
                        file.SetValue(index, int2doubleConvObject.DoubleField, false);
                        break;
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        Int16ToUInt16 OII16 = new Int16ToUInt16();
                        OII16.UInt16Field = ifData.CurveKg1;
                        // Reverses the hundredths scaling: a stored 123 gives 1.23.
                        double curveKg1 = (Int16)IPAddress.NetworkToHostOrder(OII16.Int16Field) / 100.0;
                        file.SetValue(index, curveKg1, false);
                        break;
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // Kg2 and Kg3 divide by 1000 and 10000 respectively: a stored 13 gives
                        // 0.013 and 0.0013.
                        double curveKg2 = (Int16)IPAddress.NetworkToHostOrder(ifData.CurveKg2) / 1000.0;
                        file.SetValue(index, curveKg2, false);
                        break;
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        double curveKg3 = (Int16)IPAddress.NetworkToHostOrder(ifData.CurveKg3) / 10000.0;
                        file.SetValue(index, curveKg3, false);
                        break;
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        Int16ToUInt16 OII16dcd = new Int16ToUInt16();
                        OII16dcd.UInt16Field = ifData.DacVal;
                        Int16 dacVal = IPAddress.NetworkToHostOrder(OII16dcd.Int16Field);
                        // The DAC value is returned unscaled, as the Int16 that was read.
                        file.SetValue(index, dacVal, false);
                        break;
                    default:
                        msg = String.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Database table overflow", file.FileName);
                        throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Holds the 18-byte BCT record. Bytes 2 to 9 hold the timestamp, 10 to 11 Kg1, 12 to 13
        /// Kg2, 14 to 15 Kg3, and 16 to 17 the DAC value. Synchronize does not touch bytes 0 and 1.
        /// </summary>
        private class BctGainData : EepromCalData
        {
            private UInt64 m_DateTime;
            private UInt16 m_CurveKg1;
            private Int16 m_CurveKg2;
            private Int16 m_CurveKg3;
            private UInt16 m_DacVal;

            public BctGainData(ManagedEepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount)
            {
            }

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
            
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                // Copies the fields as raw bytes with BitConverter, which uses the machine byte
                // order. The values already hold network-order bytes, because the outer read and
                // write methods perform the swaps.
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Copy from byte array to fields
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    m_CurveKg1 = BitConverter.ToUInt16(m_EepromData, BCTGAINCURVEINDEX1);
                    m_CurveKg2 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX2);
                    m_CurveKg3 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX3);
                    m_DacVal = BitConverter.ToUInt16(m_EepromData, BCTGAINOFFSETINDEX);
                }
                else // We are synchronizing the fields to the byte array
                {
                    // Copy fields into byter array
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg1), 0, m_EepromData, BCTGAINCURVEINDEX1, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg2), 0, m_EepromData, BCTGAINCURVEINDEX2, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg3), 0, m_EepromData, BCTGAINCURVEINDEX3, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DacVal), 0, m_EepromData, BCTGAINOFFSETINDEX, 2);
                }
            }
        }
        #endregion

    }
}
