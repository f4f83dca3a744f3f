using System;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Second LO control: output switching, DRO tune source and drive level, ALC potentiometers,
    /// and diagnostic voltage reads through a multiplexed ADC. Each setter writes hardware only
    /// when its value changes, unless m_sync forces the write.
    /// </summary>
    public class SecondLO : LogicalMeasHW
    {
        #region Enums
        public enum DROTuneSource
        {
            InternalPLL = 0,
            StaticTune
        }
        #endregion

        #region Constants
        // Data I/O Form 5
        // lines 031 thru 039, 075.
        // Conversion factor applicable to all procedures, answer corrections in columns A thru D
        public const double DiagADCCountToVoltScaling = 0.00122073;

        // Scaling values for the Diagnostic ADC 
        public const double DiagMuxMultDetVoltageScaling = 0.1078;
        /// <summary>
        /// The latch values are mux selections for DiagMuxLatch, not ADC channel numbers.
        /// </summary>
        public const int DiagMuxMultDetLatchValue = 10;

        // Voltage of Multiplier ALC Drive correction factor in column D
        public const double DiagMuxMultALCVoltageScaling = 3.15;
        public const int DiagMuxMultALCLatchValue = 11;

        // Voltage of DRO Detector correction factor in column E
        public const double DiagMuxDRODetVoltageScaling = 0.1508;
        public const int DiagMuxDRODetLatchValue = 13;

        // Voltage of DRO ALC Drive correction factor in column F
        public const double DiagMuxDROALCVoltageScaling = 3.15;
        public const int DiagMuxDROALCLatchValue = 14;

        // Voltage of Mult 600 DC Voltage correction factor is in column G
        // Voltage of Mult 2400 DC Voltage correction factor is in column H
        // Voltage of Mult 4800 DC Voltage correction factor is in column I
        // Voltage of DRO Tune Voltage correction factor is in column J
        public const int DiagMuxMult600LatchValue = 7;
        public const int DiagMuxMult2400LatchValue = 9;
        public const int DiagMuxMult4800LatchValue = 12;
        public const int DiagMuxDROTuneVoltageLatchValue = 15;
        public const double DiagMuxDROTuneVoltageScaling = 6.0;

        // RefPot and DROAlcPot default values
        public const int DRO4800MHZALCPOTVALUE = 1;
        public const int REF4800MHZALC = 2;
        #endregion

        #region Public Variables
        public bool FilterMarginFlag = false;
        #endregion

        #region Latches
        public ManagedLatch DiagADCChan0Latch;
        public ManagedLatch DiagADCChan1Latch;
        public ManagedLatch DiagADCChan2Latch;
        public ManagedLatch DiagADCChan3Latch;
        public ManagedLatch DiagADCChan7Latch;
        public ManagedLatch DiagMuxLatch;           // Diagnostic ADC Mux Control latch

        public ManagedLatch MainOutputAmp;          // Aux1 path latches
        public ManagedLatch MainOutputSwitch;       // "

        public ManagedLatch AuxOutAAmp;             // AuxA path latches
        public ManagedLatch AuxOutASwitch;          // "

        public ManagedLatch DRO4800LevelLatch;      // Controls the Tune Voltage to the 4800MHZ DRO (Rev A)
        public ManagedLatch DROTuneSelectLatch;     // Controls the DRO Input source (eg Static or PLL Output, etc

        public ManagedLatch PLLGainLevelLatch;      // 4800 MHz PLL Gain
        #endregion

        #region Digital Potentiometers
        public ManagedLatch Latch4800MHZDROALCDac;
        public ManagedEepromLatch Latch4800MHZDROALCEeprom;
        public ManagedLatch Latch4800MHZREFALCDac;
        public ManagedEepromLatch Latch4800MHZREFALCEeprom;
        #endregion

        #region Properties
        #region Diagnostic Analog Measurements
        [AnalogDebugTestpoint("2ndLoDRO4800TuneVolt")]
        public virtual double DRO4800TuneVoltage
        {
            get
            {
                // Raw volts * 6.0, e.g. 1000 counts gives 1.22073 * 6.0 = 7.32438 V.
                return ReadDiagADC(DiagMuxDROTuneVoltageLatchValue, DiagMuxDROTuneVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoMult2400DCVoltage")]
        public double Mult2400DCVoltage
        {
            get
            {
                // A scaling of 1.0 returns the ADC voltage unchanged.
                return ReadDiagADC(DiagMuxMult2400LatchValue, 1.0);
            }
        }

        [AnalogDebugTestpoint("2ndLoMult4800DCVoltage")]
        public double Mult4800DCVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMult4800LatchValue, 1.0);
            }
        }

        [AnalogDebugTestpoint("2ndLoMult600DCVoltage")]
        public double Mult600DCVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMult600LatchValue, 1.0);
            }
        }

        [AnalogDebugTestpoint("2ndLoMultDetectorVoltage")]
        public double MultDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMultDetLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoMultALCDriveVoltage")]
        public double MultALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxMultALCLatchValue, DiagMuxMultALCVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoDRODetectorVoltage")]
        public double DRODetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxDRODetLatchValue, DiagMuxDRODetVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("2ndLoDROALCDriveVoltage")]
        public double DROALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxDROALCLatchValue, DiagMuxDROALCVoltageScaling);
            }
        }
        #endregion

        #region Manufacturing Methods
        public int DRO4800StaticTuneDriveLevel
        {
            get
            {
                return m_DRO4800StaticTuneDriveLevel;
            }
            set
            {
                // m_sync is set only during Init, so the first write always reaches the latch even
                // when the field already holds the same value.
                if (m_DRO4800StaticTuneDriveLevel != value || m_sync)
                {
                    m_DRO4800StaticTuneDriveLevel = value;
                    DRO4800LevelLatch.Set(value);
                }
            }
        }

        public int MultALCPotValue
        {
            get
            {
                return m_MultALCPotValue;
            }
            set
            {
                if (m_MultALCPotValue != value || m_sync)
                {
                    m_MultALCPotValue = value;

                    // This property drives the REF ALC DAC, matching Init, which loads it from the
                    // REF ALC EEPROM value.
                    Latch4800MHZREFALCDac.Set(value);
                }
            }
        }

        public virtual DROTuneSource DROTuneSelection
        {
            get
            {
                return m_DROTuneSelection;
            }
            set
            {
                if (m_DROTuneSelection != value || m_sync)
                {
                    m_DROTuneSelection = value;

                    // InternalPLL writes 0x00 and StaticTune writes 0x03. Any other enum value
                    // updates the field without writing the latch.
                    switch (m_DROTuneSelection)
                    {
                        case DROTuneSource.InternalPLL:
                            DROTuneSelectLatch.Set(0x00);
                            break;

                        case DROTuneSource.StaticTune:
                            DROTuneSelectLatch.Set(0x03);
                            break;
                        default:
                            // Invalid Selection, do nothing
                            break;
                    }
                }
            }
        }

        public int DROALCPotValue
        {
            get
            {
                return m_DROALCPotValue;
            }
            set
            {
                if (m_DROALCPotValue != value || m_sync)
                {
                    m_DROALCPotValue = value;

                    Latch4800MHZDROALCDac.Set(value);
                }
            }
        }

        public virtual bool SecondLOMainOutput
        {
            get
            {
                return m_SecondLOMainOutput;
            }
            set
            {
                if (m_SecondLOMainOutput != value || m_sync)
                {
                    m_SecondLOMainOutput = value;

                    // The amplifier and the switch always receive the same state, 1 when enabled
                    // and 0 when disabled.
                    MainOutputAmp.Set(value ? 1 : 0);
                    MainOutputSwitch.Set(value ? 1 : 0);
                }
            }
        }

        public virtual bool SecondLOAuxOutA
        {
            get
            {
                return m_SecondLOAuxOutA;
            }
            set
            {
                if (m_SecondLOAuxOutA != value || m_sync)
                {
                    m_SecondLOAuxOutA = value;

                    AuxOutAAmp.Set(value ? 1 : 0);
                    AuxOutASwitch.Set(value ? 1 : 0);
                }
            }
        }

        public virtual int PLLGainDriveLevel
        {
            get
            {
                return m_PLLGainDriveLevel;
            }
            set
            {
                if (m_PLLGainDriveLevel != value || m_sync)
                {
                    m_PLLGainDriveLevel = value;
                    PLLGainLevelLatch.Set(value);
                }
            }
        }

        public double DROTuneVoltage
        {
            get
            {
                return m_DROTuneVoltage;
            }
            set
            {
                if (m_DROTuneVoltage != value || m_sync)
                {
                    // Stored only; no hardware is written.
                    m_DROTuneVoltage = value;
                }
            }
        }

        //Schedule Changes Added property to referenc the TuningCurveEepromCalFile from Derived class
        public virtual Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile TuningCurveEepromCalFile
        {
            get 
            { 
                return null; 
            }
        }

        //flag to indicate whether the tuning curve data is valid (Derived class overrides as required)
        public virtual bool TuningCurveCoefficientsValid
        {
            get
            {
                return false;
            }
        }


        #endregion
        #endregion

        #region Methods
        public override void Bind(HardwareManager hwMgr)
        {
            // Every latch and EEPROM used by Init must be bound here first.
            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan1Latch.Bind(hwMgr);
            DiagADCChan2Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            DiagADCChan7Latch.Bind(hwMgr);
            DiagMuxLatch.Bind(hwMgr);

            MainOutputAmp.Bind(hwMgr);
            MainOutputSwitch.Bind(hwMgr);

            AuxOutAAmp.Bind(hwMgr);
            AuxOutASwitch.Bind(hwMgr);

            DRO4800LevelLatch.Bind(hwMgr);
            DROTuneSelectLatch.Bind(hwMgr);

            PLLGainLevelLatch.Bind(hwMgr);

            // Dac / Eeprom pairs
            Latch4800MHZDROALCDac.Bind(hwMgr);
            Latch4800MHZDROALCEeprom.Bind(hwMgr);

            Latch4800MHZREFALCDac.Bind(hwMgr);
            Latch4800MHZREFALCEeprom.Bind(hwMgr);
        }

        public override void Init()
        {
            // The order matters. Outputs are turned off before tuning, and the PLL source is
            // selected before the tune voltage is read and stored. The potentiometers are loaded
            // from EEPROM last, before m_sync is cleared.
            m_sync = true;	// Skip field comparison since constructor values might be the same.  This will force the write

            SecondLOMainOutput = false;
            SecondLOAuxOutA = false;

            DROTuneSelection = DROTuneSource.InternalPLL;
            DRO4800StaticTuneDriveLevel = 2000;		// Value doesn't really matter, we are using PLL

            // Reads the tune voltage through the diagnostic ADC and saves it in the loop bandwidth
            // cal file, at row 1, when that file exists.
            Store4800MHzTuneVoltage(DRO4800TuneVoltage);

            PLLGainDriveLevel = 0x04;		// Just force it low.  Will be calculated correctly by Calculate4800MHZPllGainSetting()

            Calculate4800MHZPllGainSetting();

            MultALCPotValue = ReadDigitalPotEEPROM(REF4800MHZALC);
            DROALCPotValue = ReadDigitalPotEEPROM(DRO4800MHZALCPOTVALUE);

            m_sync = false;	// Can set back to standard
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
        }

        public virtual void SetupSecondLOFreq(double secondLOFreq)
        {

        }
        #endregion 

        #region Helper Methods
        protected virtual void Calculate4800MHZPllGainSetting()
        {
            PLLGainDriveLevel = 0x04;
        }

        void Store4800MHzTuneVoltage(double arg)
        {
            // Store the tune voltage in the Calibration Parameter file
            BasicCalFile loopBWCalFile = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;

            if (loopBWCalFile != null)
            {
                // Store CF_SECOND_LO_DRO_TUNE_VOLTAGE
                loopBWCalFile.SetValue(1, arg, true);
            }
        }

        void ReferencePotentiometersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            object val = e.Value;

            switch (index)
            {
                case REF4800MHZALC:
                    break;
                case 3:
                    break;
                default:
                    break;
            }
        }

        double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double val = 0.0;
            uint adcData = 0;

            // The mux setting takes effect on the next conversion, so the first read after
            // switching may still reflect the previous selection.
            DiagMuxLatch.Set(diagMuxSelection);     // Changes will take effect the next ADC conversion

            switch (diagMuxSelection)
            {
                case DiagMuxMult600LatchValue:
                    DiagADCChan0Latch.Get(ref adcData);
                    DiagADCChan0Latch.Get(ref adcData); // Due to a delay in gathering the diagnostic detectors, we want to take an extra ADC reading
                    // to ensure that the values captured are corresponding to the correct diagnostic measurement.
                    break;
                default:
                    DiagADCChan1Latch.Get(ref adcData);
                    DiagADCChan1Latch.Get(ref adcData); // Due to a delay in gathering the diagnostic detectors, we want to take an extra ADC reading
                    // to ensure that the values captured are corresponding to the correct diagnostic measurement.
                    break;
            }

            // Worked example for detector scaling 0.1078: 1000 counts gives 1.22073 V * 0.1078 ≈
            // 0.1316 V.
            val = adcData * DiagADCCountToVoltScaling;      // convert to volts
            val = val * scalingValue;                       // account for divider stages

            return val;
        }

        // -------------------------------------------------------------------------
        // Read the digital pot val from EEPROM
        //      select corresponding Digital pot in EEPROM Eeprom 
        int ReadDigitalPotEEPROM(int digPotSelection)
        {
            byte[] digPotValue = new byte[1];

            switch (digPotSelection)
            {
                case DRO4800MHZALCPOTVALUE:
                    Latch4800MHZDROALCEeprom.Get(1, digPotValue);
                    break;

                case REF4800MHZALC:
                    Latch4800MHZREFALCEeprom.Get(1, digPotValue);
                    break;
            }

            return digPotValue[0];
        }
        #endregion

        #region Fields
        protected DROTuneSource m_DROTuneSelection;             // DRO source select - PLL or Static
        private int m_MultALCPotValue;
        private int m_DROALCPotValue;
        private bool m_SecondLOMainOutput;                     // Main port output enabled
        private bool m_SecondLOAuxOutA;                        // Aux port output enable
        private int m_DRO4800StaticTuneDriveLevel;
        private int m_PLLGainDriveLevel;
        private double m_DROTuneVoltage;
        #endregion
    }
}
