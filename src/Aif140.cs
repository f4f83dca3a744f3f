using Agilent.Physics;
using Agilent.SAPhysics;

using HADS;

/// <summary>
/// Summary of class AIF140
/// </summary>
namespace HADS
{
    #region Class Aif140Diagnostics
    /// <summary>
    /// This class provides access to the AIF140 diagnostic lines and analog mux selection
    /// </summary>
    public class Aif140Diagnostics : LogicalMeasHW
    {
        /// <summary>
        /// The ADC readback port for RF detector 1 power
        /// </summary>
        public ManagedLatch DiagAdcPort1ReadRFDet1Latch;

        /// <summary>
        /// The ADC readback port for RF detector 2 power
        /// </summary>
        public ManagedLatch DiagAdcPort2ReadRFDet2Latch;

        /// <summary>
        /// The ADC readback port for Reference detector power
        /// </summary>
        public ManagedLatch DiagAdcPort3ReadRefDetLatch;

        /// <summary>
        /// The ADC readback port for Sample Clock detector power
        /// </summary>
        public ManagedLatch DiagAdcPort4ReadClkDetLatch;

        /// <summary>
        /// The ADC readback port for Least Significant bit readback
        /// </summary>
        public ManagedLatch DiagAdcPort5ReadADCLSBLatch;

        /// <summary>
        /// The ADC readback port for Plus 10VPlus 10V regulator
        /// </summary>
        public ManagedLatch DiagAdcPort6ReadPlus10VRefLatch;

        /// <summary>
        /// The ADC readback port for Minus 5V regulator
        /// </summary>
        public ManagedLatch DiagAdcPort7ReadMinus5VLatch;

        /// <summary>
        /// The ADC readback port for Temperature (Celsius)
        /// </summary>
        public ManagedLatch DiagAdcPort8ReadTemperatureLatch;


        /// <summary>
        /// Enables RF detector to read the RF input power level
        /// </summary>
        public ManagedLatch RFDet1EnableLatch;

        /// <summary>
        /// Enables RF detector to read the RF input power level
        /// </summary>
        public ManagedLatch RFDet2EnableLatch;

        /// <summary>
        /// Sets the numeric value of the Base Code Tape level
        /// </summary>
        public ManagedLatch DACPort6WriteBCTLevelLatch;

        /// <summary>
        /// Sets the numeric value of the Variable Gain level
        /// </summary>
        public ManagedLatch DACPort7WriteVarGainLevelLatch;
      
        #region "Private/Hardware variables"
        private bool m_RFDet1Enabled;
        private bool m_RFDet2Enabled;
       
        /// <summary>
        /// Scaling value
        /// </summary>
        private readonly double m_diagADCCountToVoltScaling;
       
        #endregion
        /// <summary>
        /// Class constructor
        /// </summary>
        public Aif140Diagnostics()
        {
            // ADC count to volts: 1.25 V over 2048 counts, about 0.61 mV per count; e.g. 1024
            // counts gives 0.625 V.
            m_diagADCCountToVoltScaling = (1.25 / 2048);
        }

        #region Get (read-only) properties

        /// <summary>
        /// RF Detector 1 power in dBm
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140RFDetectorDBM")]
        public double Aif140RFDet1DBM
        {
            get
            {
                // Scale 1 leaves the raw ADC volts; e.g. 1.0 V gives 1.0/0.0196 - 77.4, about
                // -26.4 dBm.
                double voltInterm = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140RFDet1, 1);
                // DBm = voltInterm / 19.6 mV/db  - 77.4 dBm
                double dbmInterm = voltInterm / 0.0196 - 77.4;
                return (dbmInterm);
            }
        }

        /// <summary>
        /// RF Detector 2 power in dBm
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140RFDetector2DBM")]
        public double Aif140RFDet2DBM
        {
            get
            {
                // Same slope as detector 1 with a -66.9 dBm offset; e.g. 1.0 V gives about -15.9
                // dBm.
                double voltInterm = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140RFDet2, 1);
                // DBm = voltInterm / 19.6 mV/db  - 66.9 dBm
                double dbmInterm = voltInterm / 0.0196 - 66.9;
                return (dbmInterm);
            }
        }

        [AnalogDebugTestpointAttribute("Aif140ReferenceDetectorDBM")]
        public double Aif140RefDetDBM
        {
            get
            {
                // The slope is inverted, so higher voltage means lower power; e.g. 0.356 V gives
                // 34 - 20 = 14 dBm.
                double voltInterm = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140RFRef, 1);

                // DBm = 34 - voltInterm / 17.8 mV/db
                double dbmInterm = 34 - voltInterm / 0.0178;
                return (dbmInterm);
            }
        }

        [AnalogDebugTestpointAttribute("Aif140SampleClockDetectorDBM")]
        public double Aif140ClkDetDBM
        {
            get
            {
                // Inverted slope; e.g. 0.5 V gives 43.5 - 25 = 18.5 dBm.
                double voltInterm = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140SampleClkRef, 1);

                // DBm = 43.5 - voltInterm / 20 mV/db
                double dbmInterm = 43.5 - voltInterm / 0.02;
                return (dbmInterm);
            }
        }

        /// <summary>
        /// Returns the Least Significant Bit of the AIF140 diagnostics ADC (onboard)
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140ADCLSB")]
        public double Aif140ADCLSB
        {
            get
            {
                double adc_input_volts_internal = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140RFADCLSB, 1);
                // Removes a 0.5 V offset and multiplies by 5; e.g. 0.6 V gives 0.5 V.
                double adc_input_volts = (adc_input_volts_internal - 0.5) * 5.0;
                return (adc_input_volts);
            }
        }

        /// <summary>
        /// Returns the measured 10V reference regulator voltage in volts
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140Plus10VReferenceRegulatorVolts")]
        public double Aif140Plus10VRefRegulatorVolts
        {
            get
            {
                return (ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140Plus10VReg, 4.5));
            }
        }

        /// <summary>
        /// Returns the measured -5V regulator voltage in volts
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140Minus5VRegulatorVolts")]
        public double Aif140Minus5VRegulatorVolts
        {
            get
            {
                // The scaled reading is offset by -10 V to give the negative rail; a reading of 5
                // V after scaling gives -5 V.
                double fullRegulatorVoltage = (ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140Minus10VReg, 4.14889845530514) - 10.0);
                return (fullRegulatorVoltage);
            }
        }

        /// <summary>
        /// Returns the measured temperature value from the temperature sensor at the AIF140
        /// </summary>
        [AnalogDebugTestpointAttribute("Aif140TemperatureCelsius")]
        public double Aif140TemperatureCelsius
        {
            get
            {
                // This factor turns volts into degrees Celsius; e.g. 0.25 V gives about 25.0 C.
                double temperature = ReadDiagADC((uint)Aif140DiagAdcMuxValueEnum.Aif140Temperature, 100.02442002442002);
                return (temperature);
            }
        }

        /// <summary>
        /// Returns whether microwave detector 1 is enabled.
        /// </summary>
        public bool Aif140RFDet1Enabled
        {
            get
            {
                byte outValue = 0;
                // The getter always rereads the latch and refreshes the cached flag, so it
                // reflects the hardware and not the last value set.
                RFDet1EnableLatch.Get(ref outValue);
                if (outValue == 1)
                    m_RFDet1Enabled = true;
                else
                    m_RFDet1Enabled = false;
                return m_RFDet1Enabled;
            }

            set
            {
                // The write is skipped when the value matches the cache, unless m_sync forces it.
                if ((value != m_RFDet1Enabled) || m_sync)
                {
                    if (value)
                        RFDet1EnableLatch.Set(1);
                    else
                        RFDet1EnableLatch.Set(0);

                    m_RFDet1Enabled = value;
                }
            }
        }

        /// <summary>
        /// Returns whether microwave detector 2 is enabled.
        /// </summary>
        public bool Aif140RFDet2Enabled
        {
            get
            {
                byte outValue = 0;
                RFDet2EnableLatch.Get(ref outValue);
                if (outValue == 1)
                    m_RFDet2Enabled = true;
                else
                    m_RFDet2Enabled = false;
                return m_RFDet2Enabled;
            }

            set
            {
                // Same rule as detector 1: the write is skipped when unchanged, unless m_sync
                // forces it.
                if ((value != m_RFDet2Enabled) || m_sync)
                {
                    if (value)
                        RFDet2EnableLatch.Set(1);
                    else
                        RFDet2EnableLatch.Set(0);

                    m_RFDet2Enabled = value;
                }
            }
        }

        /// <summary>
        /// A numeric value between 0 and (4095 / 3.3) representing mixer level in volts
        /// </summary>
        public ushort Aif140BCTLevel
        {
            set
            {
                DACPort6WriteBCTLevelLatch.Set(value);
            }
        }

        /// <summary>
        /// A numeric value between 0 and (4095 / 3.3) representing Variable Gain level in volts
        /// </summary>
        public ushort Aif140VarGainLevel
        {
            set
            {
                DACPort7WriteVarGainLevelLatch.Set(value);
            }
        }
        #endregion

        #region "Overridden methods"
        /// <summary>
        /// Bind to latches.  Hardware must be present.
        /// </summary>
        /// <param name="hardwareManager">HardwareManager containing this object</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            DiagAdcPort1ReadRFDet1Latch.Bind(hardwareManager);
            DiagAdcPort2ReadRFDet2Latch.Bind(hardwareManager);
            DiagAdcPort3ReadRefDetLatch.Bind(hardwareManager);
            DiagAdcPort4ReadClkDetLatch.Bind(hardwareManager);
            DiagAdcPort5ReadADCLSBLatch.Bind(hardwareManager);
            DiagAdcPort6ReadPlus10VRefLatch.Bind(hardwareManager);
            DiagAdcPort7ReadMinus5VLatch.Bind(hardwareManager);
            DiagAdcPort8ReadTemperatureLatch.Bind(hardwareManager);

            RFDet1EnableLatch.Bind(hardwareManager);
            RFDet2EnableLatch.Bind(hardwareManager);
            DACPort6WriteBCTLevelLatch.Bind(hardwareManager);
            DACPort7WriteVarGainLevelLatch.Bind(hardwareManager);
        }
        #endregion

        #region "Private Methods"
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            double diagAdcValueInVolts = 0;
            uint diagAdcPortValue = 0;

            // An unrecognized selector matches no case and reads as 0 V.
            switch (diagMuxSelection)
            {
                case (uint)Aif140DiagAdcMuxValueEnum.Aif140RFDet1:
                    DiagAdcPort1ReadRFDet1Latch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140RFDet2:
                    DiagAdcPort2ReadRFDet2Latch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140RFRef:
                    DiagAdcPort3ReadRefDetLatch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140SampleClkRef:
                    DiagAdcPort4ReadClkDetLatch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140RFADCLSB:
                    DiagAdcPort5ReadADCLSBLatch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140Plus10VReg:
                    DiagAdcPort6ReadPlus10VRefLatch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140Minus10VReg:
                    DiagAdcPort7ReadMinus5VLatch.Get(ref diagAdcPortValue);
                    break;

                case (uint)Aif140DiagAdcMuxValueEnum.Aif140Temperature:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref diagAdcPortValue);
                    break;
            }

            // Raw count to volts first, then the caller's per-channel scale.
            diagAdcValueInVolts = (double)diagAdcPortValue * m_diagADCCountToVoltScaling;
            diagAdcValueInVolts *= scalingValue;


            return (diagAdcValueInVolts);
        }
        #endregion
    }
    #endregion
}
