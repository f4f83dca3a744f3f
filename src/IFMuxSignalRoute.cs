using System;
using Agilent.Physics;
using Agilent.Physics.DataTypes;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFileItem;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	///  Logical Hardware of IF Multiplexer Signal Route
    /// </summary>
    public class IFMuxSignalRoute : LogicalMeasHW
    {
        // this value is used in the determination (via comparison) f the correct IF filter to use. For the EMXA application  we cannot use this one because it is not
        //  stable. The Display Module may sometimes report the value off of the IF BW set. We assume that the IF filter will be 3MHz when the IF BW > 255KHz and < 510 KHz.
        private const double WB_IF_255 = 750000000.0;
        /// <summary>
        /// A second first-IF value treated the same as WB_IF_255 when SetupIFMuxRoute picks the log
        /// amp filter and reference attenuation. The comparison is exact equality on doubles, so
        /// the value must match bit for bit.
        /// </summary>
        private const double DOUBLE_WB_IF_255 = 877148437.5;

        /// <summary>
        /// Length of the IFMuxAuxIFOutAttenuator cal table cache. SetupIFMuxRoute reads entries 1
        /// and 4, so it must stay at least 5.
        /// </summary>
        private readonly int SIZEOFCALTABLE;

        public ManagedLatch m_IFMuxArbIFVcoFreq;

		protected HardwareStatistics m_hardwareStatistics;

        // IF Mux Settings
        protected IFTypes m_IFType;
        protected IFMuxInput m_IFInputType;
        protected IFMuxOutput m_IFOutputType;
        protected AuxIFOutType m_AuxIFOutType;
		protected double m_ArbAuxIFOutFreq;
        // the current auxIF attenuator value for use with ConfigUI
        protected double m_AuxIFOutAttenCurrent;
        // the error associated with the upper floor of the aux if attenuator.
        protected double m_AuxIFOutAttenErr;

        // declare attenuator objects
        private BasicMux m_IFMuxInputSel;
        private BasicMux m_IFMuxOutputSel;
        private Dac12Bit m_IFMuxExtMixBiasDac;
        private Gain m_IFMuxIFOutAtten;
        private BasicMux m_IFMuxAuxIFOutSel;
        private BasicSwitch m_IFMuxLogAmpFilterSel;
        private BasicSwitch m_IFMuxArbIFVcoBiasEn;
        private Dac12Bit m_IFMuxRFBurstTrigLevelDac;
        private BasicMux m_IFMuxRFBurstTrigOutSel;
        
        private SAFecDiagnostics m_SaFecDiag;
                
        private GainCompensator m_GainCompensator;

        private FreqRespCompensator m_FreqRespCompensator;

        private HWCapabilitiesContainer m_HwCapabilities;

        private CalFileDoubleItem m_NBIF_HighBandNominalPathSystemGain;
        private CalFileDoubleItem m_MBIF_HighBandNominalPathSystemGain;
        private CalFileDoubleItem m_WBIF_HighBandNominalPathSystemGain;

        private CalFileDoubleItem m_NBIF_LowBandNominalPathSystemGain;
        private CalFileDoubleItem m_MBIF_LowBandNominalPathSystemGain;
        private CalFileDoubleItem m_WBIF_LowBandNominalPathSystemGain;

        /// <summary>
        /// Cal file caches filled only by the ItemChanged handlers. Entry 0 is never written, and
        /// the values stay 0 until the cal files raise their events.
        /// </summary>
        double[] m_IFMuxAuxIFOutAttenValues;
        double[] m_IFMuxAuxIFOutAttenDefaultsValues;
        double[] m_ExtMixIFMuxAuxIFOutAttenuator;
        bool m_AuxIFAttenActive;

        // this is a quantity of dB that we reference back to the start of any sweep
        // basically it is the optimum IF Mux attenuation in dB where we produce the lowest log video voltage out of the ifmux
        double m_ifmux_opt_ref_atten_dB;

        double m_ExtMixBias; 

        public IFMuxSignalRoute()
        {
            SIZEOFCALTABLE = 5;

            PhysicsTrace.Trace(
                System.Diagnostics.TraceEventType.Information,
                "Constructing IFMuxSignalRoute object");
            m_IFType = IFTypes.IFNormal;
            m_IFInputType = IFMuxInput.If035Input;
            m_IFOutputType = IFMuxOutput.If07OutPut;
            m_AuxIFOutType = AuxIFOutType.LogVideo;
			m_ArbAuxIFOutFreq = 70.0E6;
            m_ExtMixBias = 0;


            m_IFMuxAuxIFOutAttenValues = new double[SIZEOFCALTABLE];
            // SetupIFMuxRoute and IFMuxAuxIFOutAttenAlign read entries 1 to 3 of the defaults
            // table and entry 1 of the external mixer table. A row index beyond these sizes throws
            // IndexOutOfRangeException in the change handlers.
            m_IFMuxAuxIFOutAttenDefaultsValues = new double[6];
            m_ExtMixIFMuxAuxIFOutAttenuator = new double[2];
			m_hardwareStatistics = null;
        }

        public IFMuxInput IFInputMux
        {
            get
            {
                return m_IFInputType;
            }
            set
            {
                // The mux is written without first comparing against the cached value, so every
                // set reaches the hardware.
                m_IFMuxInputSel.CurrentMuxValue = (int)value;
                m_IFInputType = value;
            }
        }

        public IFMuxOutput IFOutputMux
        {
            get
            {
                return m_IFOutputType;
            }
            set
            {
                // This if statement prevents excess relay actuation during sweep setup
                // only the first sweep segment can actuate the relay, as it changes to an
                // IFType that is incompatible with the previous mixing IFType
                if (m_IFOutputType != value)
                {
                    m_IFMuxOutputSel.CurrentMuxValue = (int)value;
                    m_IFOutputType = value;
                }
            }
        }

        public AuxIFOutType AuxIFOutputMux
        {
            get
            {
                return m_AuxIFOutType;
            }
            set
            {
                // This if statement prevents excess relay actuation during sweep setup
                // only the first sweep segment can actuate the relay, as it changes to an
                // IFType that is incompatible with the previous mixing IFType
                if (m_AuxIFOutType != value)
                {
                    m_IFMuxAuxIFOutSel.CurrentMuxValue = (int)value;

                    // The ArbIF VCO bias is enabled only while the arbitrary IF output is
                    // selected.
                    if (value != AuxIFOutType.ArbitraryIF)
                    {
                        m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                    else
                    {
                        m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    // Called before m_AuxIFOutType is updated, because tracRelayChange compares
                    // the old type held in the field with the new one passed in.
                    tracRelayChange(value);
                    m_AuxIFOutType = value;
                }
            }
        }

        public double ArbAuxIFOutFreq
        {
            get
            {
                return m_ArbAuxIFOutFreq;
            }
            set
            {
                double LOFreq; // the value of the LO used in the IF Combiner stage.
                // first determine the current LO Frequency, so we can properly feel out the IF Frequency
                switch (m_IFType)
                {
                    case IFTypes.IFWide:                                              // Wide IF Out
                        LOFreq = 300.0E6;                       // the combiner LO is 300MHz
                        break;
                    case IFTypes.IFMed:
                        LOFreq = 250.0E6;                       // the combiner LO is 250MHz
                        break;
                    case IFTypes.IFNarrow:
                    case IFTypes.IFNormal:
                    default:
                        LOFreq = 322.5E6;                       // the combiner LO is 322.5MHz
                        break;
                }
                // calculate the target A3/4 VCO frequency based on the intended output IF
                uint calcVCO = (uint)(LOFreq + value);
                // some arbitrary parameters that determine how closely the A3/4 can attempt to 
                // match the calculated target VCO frequency.
                uint MHz500step = 500000;
                uint VCOMax = 450000000;
                uint VCOMin = 150000000;
                // check for calcVCO being out of bounds
                if (calcVCO > VCOMax)
                {
                    // The latch takes the frequency in 500 kHz steps. The sum is clamped to 150 to
                    // 450 MHz, which is latch code 300 to 900, and integer division truncates the
                    // frequency down to a step.
                    m_IFMuxArbIFVcoFreq.Set(VCOMax / MHz500step);
                }
                else if (calcVCO < VCOMin)
                {
                    m_IFMuxArbIFVcoFreq.Set(VCOMin / MHz500step);
                }
                else
                {
                    m_IFMuxArbIFVcoFreq.Set(calcVCO / MHz500step);
                }
                // pickup the set FMEAS counter value
                m_IFMuxArbIFVcoFreq.Get(ref calcVCO);
                // now set the CurrentAuxIfFreq with the set calcVCO
                m_ArbAuxIFOutFreq = (calcVCO * MHz500step) - LOFreq;
            }
        }

        public IFTypes IFType
        {
            get
            {
                return m_IFType;
            }
            set
            {
                m_IFType = value;
            }
        }

        // we're going to only set one attenuator setting, either 'value' or the truncated value
        // then we calculate and return the error.
        public double AuxIFOutAtten
        {
            get
            {
                return m_AuxIFOutAttenCurrent;
            }
            set
            {
                double truncatedValue;
                double lowestPossibleValue = m_IFMuxIFOutAtten.MinValueInDB;
                // first truncate the available atten to the floor
                if (value < lowestPossibleValue)
                {
                    truncatedValue = lowestPossibleValue;                 
                }
                else
                {
                    truncatedValue = Math.Floor(value);
                }
                // finally set the current floored Aux atten.
                m_IFMuxIFOutAtten.CurrentValueInDB = truncatedValue;
                // set the IFMux Aux attenuator
                m_AuxIFOutAttenCurrent = truncatedValue;	// remember the value that was set
                m_AuxIFOutAttenErr = (value - truncatedValue); // assigns the remainder to the CalFactor.
                if (value < lowestPossibleValue)
                {
                    // Below the minimum, value minus the minimum is negative, which keeps the
                    // same sign convention as the floor case.
                    m_AuxIFOutAttenErr = (value - lowestPossibleValue);
                }
            }
        }

        public IFMuxRFBurstTrigOut IFMuxRFBurstTrigOut
        {
            get
            {
                return (IFMuxRFBurstTrigOut)m_IFMuxRFBurstTrigOutSel.CurrentMuxValue;
            }
            set
            {
                m_IFMuxRFBurstTrigOutSel.CurrentMuxValue = (int)value;
            }
        }

        public double IFMuxExtMixBias
        {
            get
            {
                return m_ExtMixBias;
            }
            set
            {
                int bitVal;
                // We define +-10 Volts to be the range of our mixer bias
                double DacVRange = 20.0;
                // results in our Volt to Bits conversion factor.
                double DacResolution = DacVRange / m_IFMuxExtMixBiasDac.MaxDacValue;       
                // set the member variable to the argument's value
                m_ExtMixBias = value;
                // Maps -10 V to +10 V onto the DAC codes, rounding to the nearest code. For
                // example, 0 V with a maximum code of 4095 gives 10 / (20 / 4095) + 0.5, which
                // truncates to 2048. The stored bias keeps the unclamped request even when the
                // code is clamped.
                bitVal = (int)(((m_ExtMixBias + DacVRange / 2) / DacResolution) + 0.5);
                // check for overrange (should have been caught by the GUI, but whatever.
                if (bitVal > m_IFMuxExtMixBiasDac.MaxDacValue)
                {
                    bitVal = m_IFMuxExtMixBiasDac.MaxDacValue;
                }
                // check for underrange
                // should have been caught by the GUI, but whatever.
                if (bitVal < m_IFMuxExtMixBiasDac.MinDacValue)
                {
                    bitVal = m_IFMuxExtMixBiasDac.MinDacValue;
                }
                // set the attenuator with our bit value
                m_IFMuxExtMixBiasDac.CurrentDacValue = bitVal;
            }
        }

        public int IFMuxRFBurstTrigLevel
        {
            get
            {
                return m_IFMuxRFBurstTrigLevelDac.CurrentDacValue;
            }
            set
            {
                m_IFMuxRFBurstTrigLevelDac.CurrentDacValue = value;
            }
        }
        
        public bool AuxIFAttenuatorActive
        {
            // Write-only. When set, SetupSweep goes on to apply flatness-based aux attenuation,
            // provided flatness corrections are on.
            set
            {
                m_AuxIFAttenActive = value;
            }
        }
        
        public override void Bind(HardwareManager hwMgr)
        {
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics")
				as HardwareStatistics;

            //BindArbIFLatches
            m_IFMuxArbIFVcoFreq.Bind(hwMgr);
            
            // bind attenuators to hw
            m_IFMuxInputSel = hwMgr.GetHardware("IFMuxInputSel") as BasicMux;
            m_IFMuxOutputSel = hwMgr.GetHardware("IFMuxOutputSel") as BasicMux;
            m_IFMuxExtMixBiasDac = hwMgr.GetHardware("IFMuxExtMixBiasDac") as Dac12Bit;
            m_IFMuxIFOutAtten = hwMgr.GetHardware("IFMuxIFOutAtten") as Gain;
            m_IFMuxAuxIFOutSel = hwMgr.GetHardware("IFMuxAuxIFOutSel") as BasicMux;
            m_IFMuxLogAmpFilterSel = hwMgr.GetHardware("IFMuxLogAmpFilterSel") as BasicSwitch;
            m_IFMuxArbIFVcoBiasEn = hwMgr.GetHardware("IFMuxArbIFVcoBiasEn") as BasicSwitch;
            m_IFMuxRFBurstTrigLevelDac = hwMgr.GetHardware("IFMuxRFBurstTrigLevelDac") as Dac12Bit;
            m_IFMuxRFBurstTrigOutSel = hwMgr.GetHardware("IFMuxRFBurstTrigOutSel") as BasicMux;

            m_SaFecDiag = hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnostics;

            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;

            m_FreqRespCompensator = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;

			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics")
				as HardwareStatistics;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // The first three items are the low band gains for each IF width. The high band items
            // do not follow the same index pattern, and MB and WB use the aligned gain table.
            m_NBIF_LowBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 1, false);
            m_MBIF_LowBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 2, false);
            m_WBIF_LowBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 3, false);

            m_NBIF_HighBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathSystemGain", 1, false);
            m_MBIF_HighBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathAlignedSystemGain", 1, false);
            m_WBIF_HighBandNominalPathSystemGain = AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathAlignedSystemGain", 2, false);

            BasicCalFile calFile;

            // observe value changes
            calFile = AlignDataFactory.Instance.GetCalFile("IFMuxAuxIFOutAttenuator") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxAuxIFOutAttenuatorRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("IFMuxAuxIFOutAttenuatorDefaults") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(IFMuxAuxIFOutAttenuatorDefaultsRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFMuxAuxIFOutAttenuator") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFMuxAuxIFOutAttenuatorRowChanged);
            }
        }

        /// <summary>
        /// Order matters: Bind must already have run, because every field used here is assigned
        /// there.
        /// </summary>
        public override void Init()
        {
            // Set A3 VCO to 785MHz (400+385)
            m_IFMuxArbIFVcoFreq.Set(785);

            // Set HW'ARD to DC by selecting first input in list of allowed inputs and
            // and setting output to 0dB
            m_IFMuxOutputSel.CurrentMuxValue = 0;

            // Set signal route to open loop
            m_IFMuxInputSel.CurrentMuxValue = 0;

            // set the ifmux atten to the optimum
            m_IFMuxIFOutAtten.CurrentValueInDB = m_ifmux_opt_ref_atten_dB;
            // at initialization we take the switch out of the log amplifier filter loop
            m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened;

            // Set signal routing to straight switch output
            m_IFMuxRFBurstTrigOutSel.CurrentMuxValue = 0;
            // Set median bias
            m_IFMuxExtMixBiasDac.CurrentDacValue = 2048;
            // Set maximum trigger level
            m_IFMuxRFBurstTrigLevelDac.CurrentDacValue = 4095;

            // Deactivate ifvcobias
            m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Opened;

            // default the AuxIF source switch to the fixed freq log video output
            m_IFMuxAuxIFOutSel.CurrentMuxValue = 0;

            // This is an option on the X-Series, Aux IF is always present on the E-series
			m_HwCapabilities.AuxIFOutPresent = true;
        }

        /// <summary>
        /// Set the input of the IFMuxBoard, based on the Input Output Route information
        /// passed from the retirever.
        /// </summary>
        /// <param name="feConfig"></param>
        public void SetupIFMuxRoute(FESignalRouteConfig feConfig)
        {
            // input select switch
            IFInputMux = feConfig.IFMuxInput;
            // ext mix bias voltage
            IFMuxExtMixBias = feConfig.ExternalMixerSetup.MixerBias;

            // now based on the IFType quickly translate that to IFMux output selection
            m_IFType = feConfig.IFType;
            // m_IFType must be assigned before ArbAuxIFOutFreq is set at the end, because that
            // setter picks the combiner LO from it.
            switch (m_IFType)
            {
                case IFTypes.IFWide:
                case IFTypes.IFMed:
                    IFOutputMux = IFMuxOutput.If18OutPut;
                    break;
                case IFTypes.IFNarrow:
                case IFTypes.IFNormal:
                default:
                    IFOutputMux = IFMuxOutput.If07OutPut;
                    break;
            }

            // we now must be responsible for proper 'optimum ref atten'
            if (feConfig.IFPathSelection == null)
            {
                m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                // Without first IF information, the routing falls back to the same open-filter
                // case as a non-wideband first IF.
                m_ifmux_opt_ref_atten_dB = m_IFMuxAuxIFOutAttenValues[1];
            }
            // this is basically a check to see if this is a 3 Meg filter (or is wide open 3 MHz
            // default is 10 for anything other than 750 meg first IF
            else if (feConfig.IFPathSelection.FirstIFFrequency == WB_IF_255 ||
                     feConfig.IFPathSelection.FirstIFFrequency == DOUBLE_WB_IF_255)
            {
                m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                m_ifmux_opt_ref_atten_dB = m_IFMuxAuxIFOutAttenValues[4];

            }
            else
            {
                m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                m_ifmux_opt_ref_atten_dB = m_IFMuxAuxIFOutAttenValues[1];
            }

            // aux IF output type
            AuxIFOutputMux = feConfig.AuxIFOutType;
            // aux IF frequency
            ArbAuxIFOutFreq = feConfig.ArbIFOutFreq;
        }

        /// <summary>
        /// This function segregates use of the auxIF attenuator based on whether we're supposed to use frequency response flatness correction.
        /// Setup the Aux IF Out Attenuator to the correct selection, based in information
        /// in SweepSegmentInfo.
        /// This attenuator optimizes the input to the DemoLog.
        /// </summary>
        /// <param name="segmentInfo"></param>
        public void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            // we set the atten to the reference for all sweeps as basically a default non-blank value
            // then if we don't have freq corrections we should not go on to set a varying AuxIFAtten
            // we also allow for external mixer mode to be able to set AuxIFAtten like H modes.
            if (!m_FreqRespCompensator.FlatnessCorrections
                || ((!m_AuxIFAttenActive) && (segmentInfo.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX1)
                                          && (segmentInfo.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2)
                                          && (segmentInfo.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2A)
                                          && (segmentInfo.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2B)))
            {
                // just set the auxoutatten to the reference instead
                AuxIFOutAtten = m_ifmux_opt_ref_atten_dB;
                return;                 
            }
            //====================================================================
            // first check to see if this is an external mixer band
            if (segmentInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX1
                || segmentInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2
                || segmentInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A
                || segmentInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B)
            {
                // set the IFMux Aux attenuator -- reference calc is stored in IFMuxAuxIFOutAttenAlign
                AuxIFOutAtten = (int)(m_ExtMixIFMuxAuxIFOutAttenuator[1]);

                return;
            }

            //====================================================================
            // Last step is to calculate proper attenuator setting for different bands (Using band info)
			double lowBandGain;
            double flatnessLoss;
            double tempComp;

            // double.MaxValue and double.MinValue mark flatness values that were not set, and
            // these count as 0 dB.
            if (segmentInfo.MinFlatnessLoss == double.MaxValue || segmentInfo.MinFlatnessLoss == double.MinValue)
            {
                flatnessLoss = 0;
            }
            else
            {
                flatnessLoss = segmentInfo.MinFlatnessLoss;
            }

            if (segmentInfo.FlatnessTempComp == double.MaxValue || segmentInfo.FlatnessTempComp == double.MinValue)
            {
                tempComp = 0;
            }
            else
            {
                tempComp = segmentInfo.FlatnessTempComp;
            }

            // Pick up current system gain
            double CurrentSystemGain = m_GainCompensator.CurrentSystemGainInDB;

            // Switch on the bands
            switch (m_IFType)
            {
                case IFTypes.IFWide:                            // Wide IF Out
                    lowBandGain = m_WBIF_LowBandNominalPathSystemGain.Value - CurrentSystemGain;
                    break;

                case IFTypes.IFMed:                             // Medium IF Out
                    lowBandGain = m_MBIF_LowBandNominalPathSystemGain.Value - CurrentSystemGain;
                    break;

                default:
                    // This case(includes IF_NORMAL)"Tight"/low BW goes here
                    // Get the Low band nominal gain value
                    lowBandGain = m_NBIF_LowBandNominalPathSystemGain.Value - CurrentSystemGain;
                    break;
            }

            // The reference minus the flatness loss and temperature terms, minus the nominal path
            // gain in excess of the current gain. For example, a 10 dB reference with 2 dB loss,
            // 0.5 dB temperature term and 1 dB low band gain requests 6.5 dB, which sets 6 dB with
            // a 0.5 dB error.
            AuxIFOutAtten = m_ifmux_opt_ref_atten_dB - (flatnessLoss + tempComp) - lowBandGain;
        }


        public void SetAuxIFOutAttenToRefValue()
        {
            AuxIFOutAtten = m_ifmux_opt_ref_atten_dB;
        }
       
        public double GetAuxIFOutAttenRefValue()
        {
            return m_ifmux_opt_ref_atten_dB;
        }

        public double GetAuxIFOutAttenErr()
        {
            return m_AuxIFOutAttenErr;
        }


        /// <summary>
        /// Binary search over whole dB settings for the attenuation that brings the log video
        /// voltage to the demo log reference. It then interpolates linearly between the last
        /// settings found above and below the reference. The result becomes the new reference and
        /// leaves the aux output switched to ExtLogVideoOut.
        /// </summary>
        public void IFMuxAuxIFOutAttenAlign()        
        {
            // This attenuator optimizes the input to the DemoLog.
            //  for an input source of -16 dBm
            //	the A2B must be setup at this point so that attenuators isn't gourping with this one,
            //	which would corrupt the results, after then:
            //																end     index
            //	IFMux	AuxIFOutAtten:	0 < atten < 31.875 in	 .125		   256
            //	CalTable: IFMuxAuxIFOutAtten
            //	       Comment value	start	increment	end     count
            //	                 	5	0.45	0.1	`	30		251
            //	                 6	2.125	.125	31.875		256

            // The default IFMux AuxIFOut attenuator setting
            int defaultValue = (int)m_IFMuxAuxIFOutAttenDefaultsValues[1];
            // the Demo Log Video Reference voltage
            double demoLogRef = m_IFMuxAuxIFOutAttenDefaultsValues[2];
            // the Demo Log Video Reference voltage error
            double demoLogRefErr = m_IFMuxAuxIFOutAttenDefaultsValues[3];

            // set up lowest and highest ifmux attenutions and their respective log video voltage outputs
            int highAtten = (int)m_IFMuxIFOutAtten.MaxValueInDB;
            int lowAtten = (int)m_IFMuxIFOutAtten.MinValueInDB;
            int newHighAtten = highAtten;
            int newLowAtten = lowAtten;
            double voltHighAtten = -9999;
            double voltLowAtten = -9999;
            int indexHighAtten = -9999;
            int indexLowAtten = -9999;

            // setup the aux if path and turn on the external input
            AuxIFOutputMux = AuxIFOutType.ExtLogVideoOut;
			IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.SweepGateTrigOut;

			// set the compensated log video attenuator to its default value
			AuxIFOutAtten = defaultValue;
            // get the log video volts
            double logVideoVolts = m_SaFecDiag.FecLogVideoVolts;
 
            // binary search algorithm
            while (highAtten >= lowAtten)
            {
                // returns the midpoint of our two band atten values
                defaultValue = (int)((highAtten + lowAtten) / 2.0 + 0.5);

                AuxIFOutAtten = defaultValue;
                // get the log video volts
                logVideoVolts = m_SaFecDiag.FecLogVideoVolts;
                // if we're above the optimum target voltage we know we've got a further input attenuation
                if (logVideoVolts > demoLogRef)
                {
                    // there is a lower limit x
                    lowAtten = defaultValue + 1;
                    // save the highest voltage and attenuator values
					voltHighAtten = logVideoVolts;
                    indexHighAtten = defaultValue;
                }
                else
                {
                    // we have an upper limit x
                    highAtten = defaultValue - 1;
                    // save the lowest voltage and attenuator values
                    voltLowAtten = logVideoVolts;
                    indexLowAtten = defaultValue;
                }
            }

            // we know the optimum ifmux input attenuation, high-lowAtten's outbound range on each side, x
            // let's calculate where we find the optimum exactly
            double finalAuxIFMuxInputAtten;

            
            // if the search ran past the highest attenuation we have an improper attenuation result
            if (lowAtten >= newHighAtten)      
            {
                finalAuxIFMuxInputAtten = (double)newHighAtten;

                PhysicsTrace.Trace(
                    System.Diagnostics.TraceEventType.Information,
                    "WARNING: IFMuxAuxIFOutAtten alignment, result out of range, attenuator set to maximum! ");                
            }
            // if the search ran past the lowest attenuation we also have an improper attenuation result
            else if (highAtten <= newLowAtten)
            {
                finalAuxIFMuxInputAtten = (double)newLowAtten;
                PhysicsTrace.Trace(
                    System.Diagnostics.TraceEventType.Information,
                    "WARNING: IFMuxAuxIFOutAtten alignment, result out of range, attenuator set to minimum! ");
            }
            else
            {
                if (voltHighAtten == voltLowAtten)
                {
                    // Equal readings would make the interpolation divide by zero, so the high
                    // reading is offset by half the reference error tolerance.
                    voltHighAtten += demoLogRefErr / 2.0;
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    "Error: IFMuxAuxIFOutAtten alignment, a 1dB step change produced identical voltage readings at the Log Video Amp out! ");
                } 
                
                // Straight-line interpolation between the two bracketing settings. For example, 16
                // dB at 1.2 V and 15 dB at 0.8 V with a 1.0 V reference give 16 + (1.0 - 1.2) *
                // (15 - 16) / (0.8 - 1.2), which is 15.5 dB.
                finalAuxIFMuxInputAtten = (indexHighAtten + (((double)demoLogRef - (double)voltHighAtten) 
                * ((double)(indexLowAtten - indexHighAtten) /
                       ((double)voltLowAtten - (double)voltHighAtten))));
            }

            m_ifmux_opt_ref_atten_dB = finalAuxIFMuxInputAtten;

            // The setter rounds the interpolated value down to a whole dB and keeps the fraction
            // as the attenuation error.
            AuxIFOutAtten = finalAuxIFMuxInputAtten;
            
        }


        private void IFMuxAuxIFOutAttenuatorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Row 0 is the table comment and is skipped.
            if (index > 0)
            {
                double value = e.Value;
                m_IFMuxAuxIFOutAttenValues[index] = value;
                // Set the optimum ref atten = index 1 value because index 0 is the
                // comment value. This is the same Demo Log video atten value in the IFMuxAuxIFOutAttenuatorDefaults table
                if (index == 1 )
                {
                    m_ifmux_opt_ref_atten_dB = value;
                }
            }
        }

        private void IFMuxAuxIFOutAttenuatorDefaultsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                m_IFMuxAuxIFOutAttenDefaultsValues[index] = value;
            }
        }

        private void ExtMixIFMuxAuxIFOutAttenuatorRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                m_ExtMixIFMuxAuxIFOutAttenuator[index] = value;
            }
        }

		private void tracRelayChange(AuxIFOutType arg)
		{
			// Counts relay actuations from the old type, which is still held in the field, to arg.
			// Leaving ExtLogVideoOut or entering it from an IF type counts both the IF and log
			// video relays. A change between Baseband and ArbitraryIF counts nothing.
			switch (m_AuxIFOutType)
			{
				case AuxIFOutType.LogVideo:
					if (AuxIFOutType.Baseband == arg ||
					AuxIFOutType.ArbitraryIF == arg)
					{
						m_hardwareStatistics.IncrementAuxIFOutRelayIF();
						m_SaFecDiag.IncrementAuxIFOutRelayIF();
					}
					else 
					{
						m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
						m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
					}
					break;
				case AuxIFOutType.Baseband:
				case AuxIFOutType.ArbitraryIF:
					if (AuxIFOutType.LogVideo == arg)
					{
						m_hardwareStatistics.IncrementAuxIFOutRelayIF();
						m_SaFecDiag.IncrementAuxIFOutRelayIF();
					}        
					else if (AuxIFOutType.ExtLogVideoOut == arg)        
					{        
						m_hardwareStatistics.IncrementAuxIFOutRelayIF();    
						m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
						m_SaFecDiag.IncrementAuxIFOutRelayIF();
						m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
					}
					break;
				case AuxIFOutType.ExtLogVideoOut:
					if (AuxIFOutType.LogVideo == arg)        
					{        
						m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();        
						m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
					}        
					else        
					{        
						m_hardwareStatistics.IncrementAuxIFOutRelayIF();        
						m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();        
						m_SaFecDiag.IncrementAuxIFOutRelayIF();
						m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
					}
					break;
			}
		}
    }
}
