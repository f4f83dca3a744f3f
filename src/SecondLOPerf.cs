using System;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.NativeWrapper;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SecondLOPerf : SecondLO
    {
        #region Constants
        //Diagnostic Multialexer Defines
        /// <summary>
        /// 300 MHz Nltl Alc Drive Voltage Test Point - 3.15 volts FS
        /// </summary>
        public const int DiagMuxNLTL300ALCLatchValue = 0;
        /// <summary>
        /// 300 MHz Nltl Detector Voltage Test Point Latch Value - 300 mV FS
        /// </summary>
        public const int DiagMuxNLTL300RFLatchValue = 1;
        /// <summary>
        /// 2400 MHz Reference Loop Alc Drive Voltage Test Point Latch Value - 3.15 volts FS
        /// </summary>
        public const int DiagMuxRef2400ALCLatchValue = 2;
        /// <summary>
        /// 2400 MHz Reference Loop Detector Voltage Test Point Latch Value - 4.5 volts FS
        /// </summary>
        public const int DiagMuxRef2400RFLatchValue = 3;
        /// <summary>
        /// 2400 MHz Loop Alc Drive Voltage Test Point Latch Value - 3.15 volts FS
        /// </summary>
        public const int DiagMuxLo2400ALCLatchValue = 4;
        /// <summary>
        /// 2400 MHz Loop Detector Voltage Test Point Latch Value - 4 .5volts FS
        /// </summary>
        public const int DiagMuxLo2400RFLatchValue = 5;
        /// <summary>
        /// 4800 MHz Loop Alc Drive Voltage Test Point Latch Value - 3.15 volts FS
        /// </summary>
        public const int DiagMuxLo4800ALCLatchValue = 6;
        /// <summary>
        /// 4800 MHz Loop Detector Voltage Test Point Latch Value - 4.5 volts FS
        /// </summary>
        public const int DiagMuxLo4800RFLatchValue = 7;
        /// <summary>
        /// 6 volt scaling factor for 2400 MHz diagnostic detector
        /// </summary>
        public const double Diag2400MHzADCTuningVoltScaling = 6.0;

        //POT defines
        /// <summary>
        /// POT Value that controls the 300 MHz NLTN Alc Level
        /// </summary>
        public const int NLTL300MHZALCPOTVALUE = 1;
        /// <summary>
        /// POT value that controls the 2400 MHz Reference Loop ALC Level
        /// </summary>
        public const int REF2400MHZALCPOTVALUE = 2;
        /// <summary>
        /// POT value that controls the 2400 MHz NLTL Bias voltage #1
        /// </summary>
        public const int NLTL2400MHZALCPOTVALUE1 = 3;
        /// <summary>
        ///  POT value that controls the 2400 MHz NLTL Bias voltage #2 
        /// </summary>
        public const int NLTL2400MHZALCPOTVALUE2 = 4;
        /// <summary>
        /// POT value that controls the 4800 MHz Loop Alc level
        /// </summary>
        public const int LO4800MHZALCPOTVALUE = 5;
        /// <summary>
        /// POT value that controls the 2400 MHz Loop Alc Level
        /// </summary>
        public const int LO2400MHZALCPOTVALUE = 6;
        /// <summary>
        /// Length of the loPhaseDetSense byte array
        /// 12 bytes: 10 preamble + 2 data bytes
        /// </summary>
        private const int LOPHASEDETSENSEBYTELEN = 12;
        /// <summary>
        /// Index into the eeprom byte array where the unit's second LO phase detector sensitivity is located
        /// </summary>
        private const int LOPHASEDETSENSEINDEX = 10;
        /// <summary>
        /// Length of the SecondLO Pots data in the eeprom
        /// 16 bytes: 10 preamble + 6 data bytes
        /// </summary>
        private const int SECONDLOPOTSEEPROMBYTELEN = 16;

        /// <summary>
        /// Index into the eeprom byte array where the unit's 300 MHz NLTL ALC POT default value is located.
        /// </summary>
        private const int NLTL300MHZALCINDEX = 10;
        /// <summary>
        /// Index into the eeprom byte array where the unit's Reference Loop 2400MHz POT default value is located.
        /// </summary>
        private const int REF2400MHZALCINDEX = 11;
        /// <summary>
        /// Index into the eeprom byte array where the unit's NLTL 2400 MHz BIAS 1 POT default value is located.
        /// </summary>
        private const int NLTL2400MHZALC1INDEX = 12;
        /// <summary>
        /// Index into the eeprom byte array where the unit's NLTL 2400 MHz BIAS 2 POT default value is located.
        /// </summary>
        private const int NLTL2400MHZALC2INDEX = 13;
        /// <summary>
        /// Index into the eeprom byte array where the unit's 4800 MHz Loop ALC POT default value is located.
        /// </summary>
        private const int LO4800MHZALCINDEX = 14;
        /// <summary>
        /// Index into the eeprom byte array where the unit's 2400 MHz Loop ALC POT default value is located.
        /// </summary>
        private const int LO2400MHZALCINDEX = 15;

        #endregion

        #region Member Variables
        /// <summary>
        /// Protected double[] m_TuningCurveCoefficients
        /// </summary>
        protected double[] m_TuningCurveCoefficients;
        /// <summary>
        /// Private int m_NLTL300MALCRefVoltValue
        /// </summary>
        private int m_NLTL300MALCRefVoltValue;
        /// <summary>
        /// Private int m_NLTL2400MBiasVolt1Value
        /// </summary>
        private int m_NLTL2400MBiasVolt1Value;
        /// <summary>
        /// Private int m_NLTL2400MBiasVolt2Value
        /// </summary>
        private int m_NLTL2400MBiasVolt2Value;
        /// <summary>
        /// Private int m_Vco2400MAlcRefVoltValue
        /// </summary>
        private int m_Vco2400MAlcRefVoltValue;
        /// <summary>
        /// Private bool m_DCTo2400MHzLoOutputAmp
        /// </summary>
        private bool m_DCTo2400MHzLoOutputAmp;
        /// <summary>
        /// Private bool m_RF2400MHzLoOutputPath
        /// </summary>
        private bool m_RF2400MHzLoOutputPath;
        /// <summary>
        /// Private double m_PhaseDetSensitivity
        /// </summary>
        private double m_PhaseDetSensitivity;
        /// <summary>
        /// Private double[] m_rangeValues
        /// </summary>
        private double[] m_rangeValues;
        #endregion

        #region Latches
        /// <summary>
        /// This latch contains the status of interrupts that occurred since the interrupts were cleared via the SpecialFunction command.
        /// </summary>
        public ManagedLatch REFDB_InterruptsStatusLatch;
        /// <summary>
        /// This latch contains a bit that indicates if an Service Request occurred since the COMM Processor restarted and the SRQ Status Latch last cleared
        /// </summary>
        public ManagedLatch REFDB_SRQ_StatusLatch;
        /// <summary>
        /// This latch contains an enable bit for each potential interrupt on the board
        /// </summary>
        public ManagedLatch REFDB_InterruptsEnableLatch;
        /// <summary>
        /// This latch contains an enable bit for each potential for the Service Request Status Latch.
        /// </summary>
        public ManagedLatch REFDB_SRQ_EnableLatch;
        /// <summary>
        /// Used to clear the Interrupt Status and the SRQ Status Latch bit.  This latch has no data stored in it.  
        /// Write operations to this latch cause bits in the REFDB_InterruptsStatusLatch and the REFDB_SRQ_Status latch to be cleared upon the next rising edge of the FreqRefDbIntrClr* signal.
        /// </summary>
        public ManagedLatch REFDB_InterruptsClearLatch;
        /// <summary>
        /// This latch contains the output voltage when a Low-to-High transition occurs on the AMP_2G_CAL_OUTPUT_CAL pin.
        /// </summary>
        public ManagedLatch REFDB_RealTimeStatusLatch;
        /// <summary>
        /// This latch disables the steering drive into the high speed steering connector in the PLL module.
        /// </summary>
        public ManagedLatch REFDB_2400MPLLSteeringDisableLatch;
        /// <summary>
        /// This latch is used to turn on the remote DAC for the PLL module.
        /// </summary>
        public ManagedLatch REFDB_2400MPLLDACEnableLatch;
        /// <summary>
        /// REFDB_300MNltlAlcLevelDac
        /// </summary>
        public ManagedLatch REFDB_300MNltlAlcLevelDac;
        /// <summary>
        /// REFDB_2400MNltlLevelDac1
        /// </summary>
        public ManagedLatch REFDB_2400MNltlLevelDac1;
        /// <summary>
        /// REFDB_2400MNltlLevelDac2
        /// </summary>
        public ManagedLatch REFDB_2400MNltlLevelDac2;
        /// <summary>
        /// REFDB_2400MVcoLevelDac
        /// </summary>
        public ManagedLatch REFDB_2400MVcoLevelDac;
        /// <summary>
        /// Controls the 2.4 GHz Amp Path
        /// </summary>
        public ManagedLatch REFDB_2400MLoAmpOnLatch;
        /// <summary>
        /// Controls the 2.4 GHz RF Path
        /// </summary>
        public ManagedLatch REFDB_2400MLoSwOnLatch;
        /// <summary>
        /// CPLD Code Rev
        /// </summary>
        public ManagedLatch REFDB_CpldCodeRev;
        /// <summary>
        /// REFDB_RefJTAGioPort
        /// </summary>
        public ManagedEepromLatch REFDB_RefJTAGioPort;
        /// <summary>
        /// REFDB_FaultDetLatch
        /// </summary>
        public ManagedEepromLatch REFDB_FaultDetLatch;
        /// <summary>
        /// REFDB_PotsAdjustLatch
        /// </summary>
        public ManagedEepromLatch REFDB_PotsAdjustLatch;
        /// <summary>
        /// REFDB-LoPhaseDetSenseLatch
        /// </summary>
        public ManagedEepromLatch REFDB_LoPhaseDetSenseLatch;

        #endregion

        /// <summary>
        /// SecondLOPerf constructor
        /// </summary>
        public SecondLOPerf()
        {
            // Eight slots hold coefficient rows 1..8 of the tuning curve cal file. The slope
            // calculation reads only elements 1..7.
            m_TuningCurveCoefficients = new double[8];
            // Holds the PLL gain range table, one dB value per entry. Its length of 16 limits how
            // many range rows are accepted and sets the highest drive level to 16.
            m_rangeValues = new double[SECONDLOPOTSEEPROMBYTELEN];
            // The sensitivity starts at 0 until the phase detector cal file delivers a row with an
            // index above 0.
            this.PhaseDetSensitivity = 0.0;  
        }

        #region Latch Getters and Setters

        // Note: ReadDiagADC always returns value in volts

        /// <summary>
        /// Overridden.  Selects the source that tunes the DRO by driving the
        /// 2400 MHz PLL steering disable and DAC enable latches.
        /// </summary>
        public override DROTuneSource DROTuneSelection
        {
            get
            {
                return m_DROTuneSelection;
            }
            set
            {
                // m_sync forces the latches to be rewritten even when the value is unchanged, so
                // hardware can be brought back in step with the cached state.
                if (m_DROTuneSelection != value || m_sync)
                {
                    m_DROTuneSelection = value;
                    switch (m_DROTuneSelection)
                    {
                        case (DROTuneSource.InternalPLL):
                            {
                                // InternalPLL clears both latches so the PLL steers the DRO.
                                // StaticTune sets both, which disables steering and enables the
                                // DAC.
                                REFDB_2400MPLLSteeringDisableLatch.Set(0);
                                REFDB_2400MPLLDACEnableLatch.Set(0);
                                break;
                            }
                        case (DROTuneSource.StaticTune):
                            {
                                REFDB_2400MPLLSteeringDisableLatch.Set(1);
                                REFDB_2400MPLLDACEnableLatch.Set(1);
                                break;
                            }
                        // Any other source is stored but leaves both latches as they were.
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the 300 MHz ALC Reference level.
        /// </summary>
        public virtual Int32 NLTL300MALCRefVoltValue
        {
            get
            {
                return m_NLTL300MALCRefVoltValue;
            }
            set
            {
                // The DAC is written only on a change or when m_sync is set, so a cached value
                // that matches is not resent.
                if (m_NLTL300MALCRefVoltValue != value || m_sync) /* Val Change */
                {
                    m_NLTL300MALCRefVoltValue = value;
                    REFDB_300MNltlAlcLevelDac.Set(value);
                }
            }
        }

        /// <summary>
        /// Sets the 2400 MHz NLTL bias value #1 sent to posts on the amp board.
        /// Values can range from 0 to 4096.
        /// This value is only programmed as POT_GREEN_TOP and it's counterpart POT_R__N13 are both located on the REF 2400 2.4 GHz assembly.
        /// </summary>
        public virtual Int32 NLTL2400MBiasVolt1Value
        {
            get
            {
                return m_NLTL2400MBiasVolt1Value;
            }
            set
            {
                if (m_NLTL2400MBiasVolt1Value != value || m_sync) /* Val Change */
                {
                    m_NLTL2400MBiasVolt1Value = value;
                    REFDB_2400MNltlLevelDac1.Set(value);
                }
            }
        }

        /// <summary>
        /// Sets the 2400 MHz NLTL bias value #2 sent to posts on the amp board.
        /// Values can range from 0 to 4096.
        /// This value is only programmed as POT_RED_TOP and it's counterpart POT_R_N7 are both located on the REF 2400 2.4 GHz assembly.
        /// </summary>
        public virtual Int32 NLTL2400MBiasVolt2Value
        {
            get
            {
                return m_NLTL2400MBiasVolt2Value;
            }
            set
            {
                if (m_NLTL2400MBiasVolt2Value != value || m_sync) /* Val Change */
                {
                    m_NLTL2400MBiasVolt2Value = value;
                    REFDB_2400MNltlLevelDac2.Set(value);
                }
            }
        }

        /// <summary>
        /// Sets the 2400 MHz ALC Reference level. 
        /// This value is the sum of the LO bias voltage at the 2.4G REF VCO + the INTNLB2400M_VCO_RRAEFIN_L Voltage from the DAC.
        /// </summary>
        public virtual Int32 Vco2400MAlcRefVoltValue
        {
            get
            {
                return m_Vco2400MAlcRefVoltValue;
            }
            set
            {
                if (m_Vco2400MAlcRefVoltValue != value || m_sync) /* Val Change */
                {
                    m_Vco2400MAlcRefVoltValue = value;
                    REFDB_2400MVcoLevelDac.Set(value);
                }
            }
        }

        /// <summary>
        /// set to true to turn on the 2.4 GHz Output Path through the amp board
        /// </summary>
        public bool DCTo2400MHzLoOutputAmp
        {
            get
            {
                return m_DCTo2400MHzLoOutputAmp;
            }
            set
            {
                // This setter has no change check, so every assignment writes the latch, including
                // assigning the same value again.
                m_DCTo2400MHzLoOutputAmp = value;
                REFDB_2400MLoAmpOnLatch.Set(m_DCTo2400MHzLoOutputAmp ? 1 : 0);
            }
        }

        /// <summary>
        /// set to true to turn on the 2.4 GHz LO Path that bypasses the amp board
        /// </summary>
        public bool RF2400MHzLoOutputPath
        {
            get
            {
                return m_RF2400MHzLoOutputPath;
            }
            set
            {
                // Every assignment writes the latch, even when the value is unchanged.
                m_RF2400MHzLoOutputPath = value;
                REFDB_2400MLoSwOnLatch.Set(m_RF2400MHzLoOutputPath ? 1 : 0);
            }
        }

        /// <summary>
        /// Handles setting the the phase detector sensitivity to be used when
        /// calculationg the 4.8 GHz PLL Gain setting.
        /// </summary>
        public virtual double PhaseDetSensitivity
        {
            get
            {
                return m_PhaseDetSensitivity;
            }
            set
            {
                if (m_PhaseDetSensitivity != value || m_sync) /* Val Change */
                {
                    // Only the stored value changes here. Nothing reaches hardware, so a new
                    // sensitivity takes effect only at the next loop bandwidth row.
                    m_PhaseDetSensitivity = value;
                    // Do not recalculate the 4.8 GHz PLL Gain setting here, as it is not
                    // available at the time this attribute is set.
                    // It will be recalculated when the 4.8 GHz Loop BW value is set.
                }
            }
        }

        /// <summary>
        /// volts for the 300 MHz NLTL Loop. Scale = 3.15v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo300NltlALCDriveVolts")]
        public virtual double NLTL300ALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxNLTL300ALCLatchValue, 3.15);
            }
        }

        /// <summary>
        /// RF detector volts for the 300 MHz NLTL Loop.  Scale = 300 mV FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo300NltlRFDetectorVolts")]
        public virtual double NLTL300RFDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxNLTL300RFLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        /// <summary>
        /// Volts through the ALC loop on the 2400 MHz Ref assembly. Scale = 3.15v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo2400RefALCDriveVolts")]
        public virtual double Ref2400ALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxRef2400ALCLatchValue, 3.15);

            }
        }

        /// <summary>
        /// RF detector volts to the 2400 MHz Reference assembly. Scale = 4.5v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo2400RefDetectorVoltage")]
        public virtual double Ref2400RFDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxRef2400RFLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        /// <summary>
        /// volts through the ALC loop on the 2400 LO assembly.  Scale = 3.15v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo2400ALCDriveVoltage")]
        public virtual double Lo2400ALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxLo2400ALCLatchValue, 3.15);
            }
        }

        /// <summary>
        /// RF detector volts to the 2400 MHz LO (2.4G_REFD@D2.4G_LO) assembly. Scale = 4.5v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo2400RFDetectorVoltage")]
        public virtual double Lo2400RFDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxLo2400RFLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        /// <summary>
        /// Power detector volts for the 4800 MHz Loop.  Scale = 3.150v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo4800RFDetectorVoltage")]
        public virtual double Lo4800RFDetectorVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxLo4800ALCLatchValue, 3.15);
            }
        }

        /// <summary>
        /// Volts through the 4800 MHz assembly.  Scale = 4.5v FS
        /// </summary>
        [AnalogDebugTestpoint("2ndLo4800ALCDriveVoltage")]
        public virtual double Lo4800ALCDriveVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxLo4800RFLatchValue, DiagMuxMultDetVoltageScaling);
            }
        }

        /// <summary>
        /// overridden DRO Tune voltage to have scaling for the Ref2400 assembly
        /// </summary>
        [AnalogDebugTestpoint("2ndLoDRO4800TuneVoltage")]
        public override double DRO4800TuneVoltage
        {
            get
            {
               
                double volts = 0;
                UInt32 value = 0;
                // Channel 2 is read directly, without selecting a mux input, so this read does not
                // disturb the DiagMuxLatch setting. The extra factor of 6 means 0.5 V at the ADC
                // reads as 3.0 V.
                DiagADCChan2Latch.Get(ref value);
                volts = value * DiagADCCountToVoltScaling;
                volts = volts * Diag2400MHzADCTuningVoltScaling;

                return volts;
            }
        }

        /// <summary>
        ///  The code revision is stored as a 4 digit number formatted as M.m.b.r (Major.minor.build.revisionNumber).
        /// </summary>
        public virtual UInt16 DaughterBoardControlCodeVersion
        {
            get
            {
                UInt16 value = 0;

                // An unbound latch is not read, and the version returns 0.
                if (REFDB_CpldCodeRev.Bound)
                {
                    REFDB_CpldCodeRev.Get(ref value);
                }

                return value;
            }
        }

        #endregion

        /// <summary>
        /// Bind method: Binds all the latches and attaches the cal file listener
        /// </summary>
        /// <param name="hwMgr">hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base latches are bound first. The cal file listeners are attached last, because
            // their handlers drive latches bound here. Each Bind call adds the handlers again, so
            // binding twice fires each handler twice per row.
            base.Bind(hwMgr);
            REFDB_InterruptsStatusLatch.Bind(hwMgr);
            REFDB_SRQ_StatusLatch.Bind(hwMgr);
            REFDB_InterruptsEnableLatch.Bind(hwMgr);
            REFDB_SRQ_EnableLatch.Bind(hwMgr);
            REFDB_InterruptsClearLatch.Bind(hwMgr);
            REFDB_RealTimeStatusLatch.Bind(hwMgr);
            REFDB_2400MPLLSteeringDisableLatch.Bind(hwMgr);
            REFDB_2400MPLLDACEnableLatch.Bind(hwMgr);
            REFDB_300MNltlAlcLevelDac.Bind(hwMgr);
            REFDB_2400MNltlLevelDac1.Bind(hwMgr);
            REFDB_2400MNltlLevelDac2.Bind(hwMgr);
            REFDB_2400MVcoLevelDac.Bind(hwMgr);
            REFDB_2400MLoAmpOnLatch.Bind(hwMgr);
            REFDB_2400MLoSwOnLatch.Bind(hwMgr);
            REFDB_CpldCodeRev.Bind(hwMgr);
            REFDB_RefJTAGioPort.Bind(hwMgr);
            REFDB_FaultDetLatch.Bind(hwMgr);           
            REFDB_PotsAdjustLatch.Bind(hwMgr);
            REFDB_LoPhaseDetSenseLatch.Bind(hwMgr);
            AttachCalFileListeners();
        }

        /// <summary>
        /// Initialize all the latch values
        /// </summary>
        public override void Init()
        {
            // base.Init runs first so the pot values read here override any defaults it writes.
            // Each pot value comes from a single byte of the pots EEPROM record, with no checksum
            // check.
            base.Init();
            NLTL300MALCRefVoltValue = ReadDigitalPotEEPROM(SecondLOPerf.NLTL300MHZALCPOTVALUE);
            NLTL2400MBiasVolt1Value = ReadDigitalPotEEPROM(SecondLOPerf.NLTL2400MHZALCPOTVALUE1);
            NLTL2400MBiasVolt2Value = ReadDigitalPotEEPROM(SecondLOPerf.NLTL2400MHZALCPOTVALUE2);
            Vco2400MAlcRefVoltValue = ReadDigitalPotEEPROM(SecondLOPerf.LO2400MHZALCPOTVALUE);
            DROALCPotValue = ReadDigitalPotEEPROM(SecondLOPerf.LO4800MHZALCPOTVALUE);
            MultALCPotValue = ReadDigitalPotEEPROM(SecondLOPerf.REF2400MHZALCPOTVALUE);
            // Both 2.4 GHz output paths start switched off.
            DCTo2400MHzLoOutputAmp = false;
            RF2400MHzLoOutputPath = false;
            // Level 7 is used until a loop bandwidth row triggers Calculate4800MHZPllGainSetting.
            PLLGainDriveLevel = 7;
        }

        /// <summary>
        /// Attach all the cal file listeners
        /// </summary>
        protected virtual void AttachCalFileListeners()
        {
            // A cal file that is missing or not a BasicCalFile is skipped without error. Its
            // values then stay at their defaults: sensitivity 0, coefficients and ranges 0.0.
            BasicCalFile PhaseDetectorSensitivityFile = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPhaseDetSensitivity") as BasicCalFile;
            if (PhaseDetectorSensitivityFile != null)
            {
                PhaseDetectorSensitivityFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPhaseDetSensitivityRowChanged);
            }
            PhaseDetectorSensitivityFile = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPllGainRange") as BasicCalFile;
            if (PhaseDetectorSensitivityFile != null)
            {
                PhaseDetectorSensitivityFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPllGainRangeRowChanged);
            }
            PhaseDetectorSensitivityFile = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (PhaseDetectorSensitivityFile != null)
            {
                PhaseDetectorSensitivityFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOLoopBandwidthRowChanged);
            }
            PhaseDetectorSensitivityFile = AlignDataFactory.Instance.GetCalFile("SecondLOTuningCurve") as BasicCalFile;
            if (PhaseDetectorSensitivityFile != null)
            {
                PhaseDetectorSensitivityFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOTuningCurveRowChanged);
            }
        }

        /// <summary>
        /// Calculate the PLL Gain Setting
        /// </summary>
        protected override void Calculate4800MHZPllGainSetting()
        {
            /* The slope of the tuning curve is found by plugging the tune voltage into the first
             * derivative of the polynomial from SecondLOTuningCurve.
             * The gain (in dB) is 20log(100000 / (PhaseDetSensitivity * slope) / 5.53392),
             * and the PLL gain range entry closest to it selects the drive level.
             */
            double pllGainSetting;
            double numerator;
            double slope;

            // Find the slope at the current tuning voltage
            slope = DetermineSlopeAtTuneVoltage();


            // Gain in dB is 20*log10(100000 / (PhaseDetSensitivity * slope) / 5.53392). For
            // example, a sensitivity of 0.5 and a slope of 200 give 100000 / 100 = 1000, then 1000
            // / 5.53392 ≈ 180.70, and 20*log10(180.70) ≈ 45.14. A sensitivity of 0 (the
            // constructor value) makes the quotient infinite, so every range difference is
            // infinite and FindBestRatio keeps index 0.
            numerator = (100000 / (PhaseDetSensitivity * slope));
            numerator /= 5.53392; // db per index
            pllGainSetting = Math.Log10(numerator) * 20;
            RatioIndex bestRatio = FindBestRatio(pllGainSetting);
            // Range index 0 maps to drive level 1 because level 0 turns the drive off. With the 16
            // range entries the result is always 1 through 16.
            PLLGainDriveLevel = bestRatio.Index + 1;    /* Value of 0 is off, must start at 1 */


        }

        /// <summary>
        /// ReadDiagADC Method: Reads the diagnostic adc
        /// </summary>
        /// <param name="diagMuxSelection">diagnostic multiplexer selection</param>
        /// <param name="scalingValue">test point's scaling value</param>
        /// <returns>DC volt value</returns>
        protected virtual double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            double volts = 0;
            UInt32 value = 0;
            // The mux must be switched before channel 0 is read, because channel 0 carries
            // whichever test point is selected. Concurrent reads with different selections would
            // interleave these two steps.
            DiagMuxLatch.Set(diagMuxSelection);
            DiagADCChan0Latch.Get(ref value);
            volts = value * DiagADCCountToVoltScaling;
            // For example, 0.8 V at the ADC times the 3.15 V full-scale factor returns 2.52 V.
            volts = volts * scalingValue;
            return volts;
        }

        /// <summary>
        /// Event called when the HI File updates the 2ndLO phase detector sensitivity
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">row event arguments</param>
        protected void REFDBSecondLOPhaseDetSensitivityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double value = e.Value;
            int dataIdx = e.Index;
            // Row 0 and negative indices are ignored. Only rows above 0 change the sensitivity.
            if (dataIdx > 0)
            {
                PhaseDetSensitivity = value;
            }
        }

        /// <summary>
        /// Event called when the HI changes the PLL gain range values
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        protected void REFDBSecondLOPllGainRangeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            // Rows with an index outside 0..15 are dropped silently, with no exception.
            if ((m_rangeValues != null) && (index >= 0) && (index < m_rangeValues.Length))
            {
                m_rangeValues[index] = value;
                // Do not attempt to re-calc the 4.8 GHz PLL Gain setting here.
                // The other variables may not yet be set.  It will be recalculated
                // when the 4.8 GHz Loop BW value is set.
            }
        }

        /// <summary>
        /// Event called when the HI file updates the 2ndLO loop BW
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">row event arguments</param>
        protected void SecondLOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
        {


            double value = e.Value;
            int dataIdx = e.Index;
            // The row value goes to DROTuneVoltage before the gain is recalculated, because the
            // slope is evaluated at that voltage. Reversing these two steps would use the previous
            // voltage.
            if (dataIdx > 0)
            {
                // The incoming value is the tuning voltage, not a bandwidth.
                DROTuneVoltage = value;
                // Dependent upon the tuning slope at this tuning voltage.
                Calculate4800MHZPllGainSetting();
            }
        }

        protected virtual void SecondLOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            /***
             * *
             * Eventhough there are 8 floating point values (C0 - C7), the first value C0 (at dataIndx=0) is not used.
             * For this reason the coefficients are stored starting at index zero (dataIndx-1)
             */

            int dataIdx = e.Index;
            double value = e.Value;

            if (dataIdx > 0)
            {
                // Coefficient row n is stored at element n-1, so rows 1..8 fill the 8 slots. Row 0
                // is dropped. A row index above 8 throws IndexOutOfRangeException.
                m_TuningCurveCoefficients[dataIdx - 1] = value;
            }
        }
                 
        /// <summary>
        /// Finds the ratio and index info from the subrange containing the gain value.
        /// </summary>
        /// <param name="gainValue">gain value</param>
        /// <returns>index and ratio values</returns>
        protected RatioIndex FindBestRatio(double gainValue)
        {
            RatioIndex fromSubrange;
            double differenceBetweenValues;

            fromSubrange = new RatioIndex();

            // This is a nearest-value search over all 16 range entries. The strict greater-than
            // keeps the lower index on a tie. For a gain of 45.1 with entries 40, 44, 46.2, the
            // differences are 5.1, 1.1 and 1.1, so index 1 wins. Entries never loaded stay 0.0 and
            // still take part.
            for (int i = 0; i < m_rangeValues.Length; i++)
            {
                if (i == 0)
                {
                    fromSubrange.Index = i;
                    fromSubrange.Ratio = Math.Abs(gainValue - m_rangeValues[i]);
                    continue;
                }

                differenceBetweenValues = Math.Abs(gainValue - m_rangeValues[i]);
                if (fromSubrange.Ratio > differenceBetweenValues)
                {
                    fromSubrange.Ratio = differenceBetweenValues;
                    fromSubrange.Index = i;
                }
            }
            return fromSubrange;

        }

        /// <summary>
        /// This method uses the 4.8 GHz tune voltage to determine the slope of the tuning curve.
        /// </summary>
        /// <returns>tuning curve slope</returns>
        private double DetermineSlopeAtTuneVoltage()
        {
            double sum = 0;
            double val_V = DROTuneVoltage;

            // c always equals i inside the loop, so it is the power-rule multiplier for the term.
            int c = 1;     /* For the first order term (constant) c = 1;
                                    Second order term: c = 2....*/
            for (int i = 1; i < m_TuningCurveCoefficients.Length; i++)
            {
                // The sum is m_TuningCurveCoefficients[i] * i * V^(i-1) for i = 1..7, so element 0
                // never contributes. For example, element 1 = 3, element 2 = 0.5 and V = 4 give
                // 3*1*1 + 0.5*2*4 = 7.
                sum = sum + (m_TuningCurveCoefficients[i] * c * Math.Pow(val_V, (c - 1d)));
                c++;
            }

            // Address any abnormal conditions:
            if ((sum == 0) || (val_V == 0))
            {
                return 100000;  // Provides approximately unity gain servo operation.
            }
            return sum;

        }

        /// <summary>
        /// Reads a single digital pot from eeprom
        /// </summary>
        /// <param name="digPotSelection">pot selection</param>
        /// <returns>POT value</returns>
        private Int32 ReadDigitalPotEEPROM(int digPotSelection)
        {
            // The buffer starts at 0, so an unknown selection returns 0 and no EEPROM read is
            // made.
            Byte[] data = new Byte[1];
            switch (digPotSelection)
            {
                case SecondLOPerf.NLTL300MHZALCPOTVALUE:
                    // This reads one byte at the pot's fixed offset (10..15) within the 16-byte
                    // pots record.
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, NLTL300MHZALCINDEX);
                    break;
                case SecondLOPerf.REF2400MHZALCPOTVALUE:
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, REF2400MHZALCINDEX);
                    break;
                case SecondLOPerf.NLTL2400MHZALCPOTVALUE1:
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, NLTL2400MHZALC1INDEX);
                    break;
                case SecondLOPerf.NLTL2400MHZALCPOTVALUE2:
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, NLTL2400MHZALC2INDEX);
                    break;
                case SecondLOPerf.LO4800MHZALCPOTVALUE:
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, LO4800MHZALCINDEX);
                    break;
                case SecondLOPerf.LO2400MHZALCPOTVALUE:
                    REFDB_PotsAdjustLatch.Get(sizeof(Byte), data, LO2400MHZALCINDEX);
                    break;
                default:
                    break;

            }
            return data[0];
        }

        /// <summary>
        /// Needed to override this so that we can reuse the same base latch bool LatchCompare()
        /// but use the new latch, REFDB_FaultDetLatch
        /// </summary>
        /// <param name="fileN"></param>
        /// <param name="file"></param>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Unsupported file numbers are only traced and never throw, so the caller gets no
            // failure signal.
            switch (fileN)
            {
                case ((int)EepromCalDataEnum.PotsAdjustFileNum):
                    WritePotsAdjust(file);
                    break;
                case ((int)EepromCalDataEnum.FaultDetectiveFileNum):
                    WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case ((int)EepromCalDataEnum.LoPhaseDetSenseFileNum):
                    WriteLoPhaseDetSenseAdjust(file);
                    break;
                default:
                    {
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                              String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                        break;
                    }
            }
        }

        /// <summary>
        /// Needed to override ReadCalFile in order to use the new latches Fault Detective Latch,
        /// Pots Adjust EEPROM latches, and LO Phase Detection Sensitivity latch.
        /// </summary>
        /// <param name="fileN"></param>
        /// <param name="file"></param>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case ((int)EepromCalDataEnum.PotsAdjustFileNum):
                    ReadPotsAdjust(file);
                    break;
                case ((int)EepromCalDataEnum.FaultDetectiveFileNum):
                    ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case ((int)EepromCalDataEnum.LoPhaseDetSenseFileNum):
                    ReadLoPhaseDetSenseAdjust(file);
                    break;
                default:
                    {
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                              String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                        break;
                    }
            }
        }

        #region Eeprom updates

        private void WritePotsAdjust(BasicCalFile file)
        {
            // The file must have exactly 7 rows: the time stamp at row 0 plus the six pots at rows
            // 1..6.
            if (file.Indices == null || file.Indices.Count != 7)
            {
                string str = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(str);
            }

            PotsData potsData = new PotsData(REFDB_PotsAdjustLatch);

            foreach (int idx in file.Indices)
            {
                double value = file[idx];

                switch (idx)
                {
                    case 0: // date/time stamp
                        potsData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case (int)EepromCalDataEnum.NLTL300MHzALCPotIndex:
                        // The cal value is cast to a byte, so any fractional part is discarded.
                        potsData.Nltl300MHzAlcPot = (Byte)value;
                        break;
                    case (int)EepromCalDataEnum.REF2400MHzALCPotIndex:
                        potsData.Ref2400MHzAlcPot = (Byte)value;
                        break;
                    case (int)EepromCalDataEnum.NLTL2400MHzALCPot1Index:
                        potsData.Nltl2400MHzAlc1Pot = (Byte)value;
                        break;
                    case (int)EepromCalDataEnum.NLTL2400MHzALCPot2Index:
                        potsData.Nltl2400MHzAlc2Pot = (Byte)value;
                        break;
                    case (int)EepromCalDataEnum.LO4800MHzALCPotIndex:
                        potsData.Lo4800MHzAlcPot = (Byte)value;
                        break;
                    case (int)EepromCalDataEnum.LO2400MHzALCPotIndex:
                        potsData.Lo2400MHzAlcPot = (Byte)value;
                        break;
                    // An unknown row throws before Write, so the EEPROM is left unchanged.
                    default:
                        {
                            string str = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName);
                            throw new Exception(str);
                        }
                }
            }
            // Determine checksum, endian-correct it and assign it to h/w data structure.
            potsData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(potsData.ComputeCheckSum());

            potsData.Write();
        }

        private void ReadPotsAdjust(BasicCalFile file)
        {
            // Reading requires the same 7-row layout as writing.
            if (file.Indices == null || file.Indices.Count != 7)
            {
                string str = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(str);
            }

            PotsData potsData = new PotsData(REFDB_PotsAdjustLatch);

            // Read entire EEPROM into our h/w data structure.
            potsData.Read();

            //  Validate the checksum:
            if (System.Net.IPAddress.NetworkToHostOrder(potsData.CheckSum) != potsData.ComputeCheckSum())
            {
                string str = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", REFDB_PotsAdjustLatch.Name);
                throw new Exception(str);
            }


            foreach (int idx in file.Indices)
            {
                switch (idx)
                {
                    case 0: // date/time stamp
                        file[idx] = EepromConverter.ConvertEepromDataToCalData(potsData.DateTime);
                        break;
                    case (int)EepromCalDataEnum.NLTL300MHzALCPotIndex:
                        file[idx] = (double)potsData.Nltl300MHzAlcPot;
                        break;
                    case (int)EepromCalDataEnum.REF2400MHzALCPotIndex:
                        file[idx] = (double)potsData.Ref2400MHzAlcPot;
                        break;
                    case (int)EepromCalDataEnum.NLTL2400MHzALCPot1Index:
                        file[idx] = (double)potsData.Nltl2400MHzAlc1Pot;
                        break;
                    case (int)EepromCalDataEnum.NLTL2400MHzALCPot2Index:
                        file[idx] = (double)potsData.Nltl2400MHzAlc2Pot;
                        break;
                    case (int)EepromCalDataEnum.LO4800MHzALCPotIndex:
                        file[idx] = (double)potsData.Lo4800MHzAlcPot;
                        break;
                    case (int)EepromCalDataEnum.LO2400MHzALCPotIndex:
                        file[idx] = (double)potsData.Lo2400MHzAlcPot;
                        break;
                    default:
                        {
                            string str = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName);
                            throw new Exception(str);
                        }
                }
            }
        }

        /// <summary>
        /// Helper structure(class) that sets us up for easy read and write.
        /// </summary>
        private class PotsData : EepromCalData
        {
            /// <summary>
            /// Record layout: bytes 2..9 hold the time stamp and bytes 10..15 hold the six pots,
            /// for 16 bytes in total.
            /// </summary>
            public UInt64 DateTime;
            public Byte Nltl300MHzAlcPot;
            public Byte Ref2400MHzAlcPot;
            public Byte Nltl2400MHzAlc1Pot;
            public Byte Nltl2400MHzAlc2Pot;
            public Byte Lo4800MHzAlcPot;
            public Byte Lo2400MHzAlcPot;

            public PotsData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, SecondLOPerf.SECONDLOPOTSEEPROMBYTELEN)
            {

            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The time stamp is decoded in host byte order, unlike the checksum.
                    DateTime = System.BitConverter.ToUInt64(m_EepromData, 2);
                    Nltl300MHzAlcPot = m_EepromData[SecondLOPerf.NLTL300MHZALCINDEX];
                    Ref2400MHzAlcPot = m_EepromData[SecondLOPerf.REF2400MHZALCINDEX];
                    Nltl2400MHzAlc1Pot = m_EepromData[SecondLOPerf.NLTL2400MHZALC1INDEX];
                    Nltl2400MHzAlc2Pot = m_EepromData[SecondLOPerf.NLTL2400MHZALC2INDEX];
                    Lo4800MHzAlcPot = m_EepromData[SecondLOPerf.LO4800MHZALCINDEX];
                    Lo2400MHzAlcPot = m_EepromData[SecondLOPerf.LO2400MHZALCINDEX];
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // GetBytes on a short yields 2 bytes and only the first is copied. On a
                    // little-endian host that first byte is the pot value itself.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Nltl300MHzAlcPot), 0, m_EepromData, SecondLOPerf.NLTL300MHZALCINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Ref2400MHzAlcPot), 0, m_EepromData, SecondLOPerf.REF2400MHZALCINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Nltl2400MHzAlc1Pot), 0, m_EepromData, SecondLOPerf.NLTL2400MHZALC1INDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Nltl2400MHzAlc2Pot), 0, m_EepromData, SecondLOPerf.NLTL2400MHZALC2INDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Lo4800MHzAlcPot), 0, m_EepromData, SecondLOPerf.LO4800MHZALCINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Lo2400MHzAlcPot), 0, m_EepromData, SecondLOPerf.LO2400MHZALCINDEX, 1);
                }
            }
        }

        protected void WriteLoPhaseDetSenseAdjust(BasicCalFile file)
        {
            // The file must have exactly 2 rows: the time stamp at row 0 and the sensitivity at
            // row 1.
            if (file.Indices == null || file.Indices.Count != 2)
            {
                string str = string.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(str);
            }

            LoPhaseDetSenseData loPhaseDetSenseData = new LoPhaseDetSenseData(REFDB_LoPhaseDetSenseLatch);

            foreach (int idx in file.Indices)
            {
                double value = file[idx];

                if (idx == 0) // date/time stamp
                {
                    loPhaseDetSenseData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                }
                else if (idx == (int)EepromCalDataEnum.LoPhaseDetSenseIndex)
                {
                    LogicalMeasHW.Int16ToUInt16 convert;
                    convert = new LogicalMeasHW.Int16ToUInt16();
                    // The sensitivity is stored in units of 1/10000, rounded to the nearest count.
                    // For example, 0.12345 * 10000 + 0.5 = 1235.0 stores 1235. The largest value
                    // that fits is 6.5535.
                    convert.UInt16Field = (UInt16)(value * 10000.0 + 0.5);
                    // Assign in the correct endian.
                    convert.Int16Field = System.Net.IPAddress.HostToNetworkOrder(convert.Int16Field);
                    loPhaseDetSenseData.LoPhaseDetSense = convert.UInt16Field;
                }
                else
                {
                    string str = string.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName);
                    throw new Exception(str);
                }
            }

            // Determine checksum, endian-correct it and assign it to h/w data structure.
            loPhaseDetSenseData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(loPhaseDetSenseData.ComputeCheckSum());

            loPhaseDetSenseData.Write();


        }

        protected void ReadLoPhaseDetSenseAdjust(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != 2)
            {
                string str = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(str);
            }

            LoPhaseDetSenseData loPhaseDetSenseData = new LoPhaseDetSenseData(REFDB_LoPhaseDetSenseLatch);

            // Read entire EEPROM into our h/w data structure.
            loPhaseDetSenseData.Read();

            //  Validate the checksum:
            if (System.Net.IPAddress.NetworkToHostOrder(loPhaseDetSenseData.CheckSum) != loPhaseDetSenseData.ComputeCheckSum())
            {
                string str = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0} Checksum failure", REFDB_LoPhaseDetSenseLatch.Name);
                throw new Exception(str);
            }

            foreach (int idx in file.Indices)
            {
                if (idx == 0) // date/time stamp
                {
                    file[idx] = EepromConverter.ConvertEepromDataToCalData(loPhaseDetSenseData.DateTime);
                }
                else if (idx == (int)EepromCalDataEnum.LoPhaseDetSenseIndex)
                {
                    LogicalMeasHW.Int16ToUInt16 convert = new LogicalMeasHW.Int16ToUInt16();
                    convert.UInt16Field = loPhaseDetSenseData.LoPhaseDetSense;
                    // This undoes the big-endian storage before scaling.
                    convert.Int16Field = System.Net.IPAddress.NetworkToHostOrder(convert.Int16Field); // Assign in the correct endian.
                    // For example, a stored 1235 reads back as 0.1235.
                    file[idx] = convert.UInt16Field / 10000.0;
                }
                else
                {
                    string str = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName);
                    throw new Exception(str);
                }
            }



        }

        private class LoPhaseDetSenseData : EepromCalData
        {
            public UInt64 DateTime;
            /// <summary>
            /// Record layout: bytes 2..9 hold the time stamp and bytes 10..11 hold the sensitivity,
            /// for 12 bytes in total.
            /// </summary>
            public UInt16 LoPhaseDetSense;

            public LoPhaseDetSenseData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch, SecondLOPerf.LOPHASEDETSENSEBYTELEN)
            {

            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {

                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = System.BitConverter.ToUInt64(m_EepromData, 2);
                    LoPhaseDetSense = System.BitConverter.ToUInt16(m_EepromData, SecondLOPerf.LOPHASEDETSENSEINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // The sensitivity field already holds big-endian bytes, so both bytes are
                    // copied as they are.
                    Buffer.BlockCopy(BitConverter.GetBytes(LoPhaseDetSense), 0, m_EepromData, SecondLOPerf.LOPHASEDETSENSEINDEX, 2);
                }
            }
        }

        #endregion

         /// <summary>
         /// Row indices and file numbers share this enum. LoPhaseDetSenseIndex and
         /// NLTL300MHzALCPotIndex are both 1, which causes no conflict because they belong to
         /// different files.
         /// </summary>
         private enum EepromCalDataEnum
        {
            NLTL300MHzALCPotIndex = 1,
            REF2400MHzALCPotIndex = 2,
            NLTL2400MHzALCPot1Index = 3,
            NLTL2400MHzALCPot2Index = 4,
            LO4800MHzALCPotIndex = 5,
            LO2400MHzALCPotIndex = 6,
            /// <summary>
            /// These file numbers are the values WriteCalFile and ReadCalFile dispatch on.
            /// </summary>
            FaultDetectiveFileNum = 614,
            LoPhaseDetSenseIndex = 1,
            LoPhaseDetSenseFileNum = 615,
            PotsAdjustFileNum = 616,
        }
    }
}
