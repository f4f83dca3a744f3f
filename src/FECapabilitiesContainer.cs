using System;


namespace HADS
{
    /// <summary>
    /// Holds front-end gain and attenuator limits and the boolean capability flags. All start as
    /// zero or false until set.
    /// </summary>
    public class FECapabilitiesContainer : LogicalMeasHW
    {
        #region private members
        //gain capabilities container
        private Gain m_MechAttenuator;
        private Gain m_ElecAttenuator;
        private double m_MechAttenMinInDB;
        private double m_MechAttenMaxInDB;
        private double m_MechAttenStepInDB;
        private double m_ElecAttenMinInDB;
        private double m_ElecAttenMaxInDB;
        private double m_ElecAttenStepInDB;

        private double m_UWPreampStepInDB;
        private double m_UWPreampMaxInDB;
        private double m_UWPreampMinInDB;
        private double m_RFPreampStepInDB;
        private double m_RFPreampMaxInDB;
        private double m_RFPreampMinInDB;

        //Front end capabilities container
        private bool m_MechanicalAttenuatorBypassPresent;
        private bool m_LowBandSwitchBypassPresent;
        private bool m_PreselectorPresent;
        private bool m_PreselectorBypassPresent;

        private bool m_AutoFeGainPresent;
        private double m_AutoFeGainStepInDB;
        private double m_AutoFeGainMin;
        private double m_AutoFeGainMax;

        private bool m_AutoRfRangePresent;

        private bool m_FeElectAttenuatorPresent;
        private double m_FeElectAttenuatorStepInDB;
        private double m_FeElectAttenuatorMin;
        private double m_FeElectAttenuatorMax;
        #endregion

        public FECapabilitiesContainer()
        {
            m_MechAttenMinInDB = 0;
            m_MechAttenMaxInDB = 0;
            m_MechAttenStepInDB = 0;
            m_ElecAttenMinInDB = 0;
            m_ElecAttenMaxInDB = 0;
            m_ElecAttenStepInDB = 0;
            m_UWPreampStepInDB = 0;
            m_UWPreampMaxInDB = 0;
            m_UWPreampMinInDB = 0;
            m_RFPreampStepInDB = 0;
            m_RFPreampMaxInDB = 0;
            m_RFPreampMinInDB = 0;
            m_MechanicalAttenuatorBypassPresent = false;
            m_LowBandSwitchBypassPresent = false;
            m_PreselectorPresent = false;
            m_PreselectorBypassPresent = false;
            m_AutoFeGainPresent = false;
            m_AutoFeGainStepInDB = 0;
            m_AutoFeGainMin = 0;
            m_AutoFeGainMax = 0;
            m_AutoRfRangePresent = false;
            m_FeElectAttenuatorPresent = false;
            m_FeElectAttenuatorStepInDB = 0;
            m_FeElectAttenuatorMin = 0;
            m_FeElectAttenuatorMax = 0;
        }

        #region public properties
        // mechanical Attenuator min
        public virtual double MechAttenMinInDB
        {
            get { return m_MechAttenMinInDB; }
        }

        // mechanical Attenuator Max
        public virtual double MechAttenMaxInDB
        {
            get { return m_MechAttenMaxInDB; }
        }

        // mechanical Attenuator Step
        public virtual double MechAttenStepInDB
        {
            get { return m_MechAttenStepInDB; }
        }

        // Electronic Attenuator Min
        public virtual double ElecAttenMinInDB
        {
            get { return m_ElecAttenMinInDB; }
        }

        //Electronic Attenuator Max
        public virtual double ElecAttenMaxInDB
        {
            get { return m_ElecAttenMaxInDB; }
        }

        //Electronic Attenuator Step
        public virtual double ElecAttenStepInDB
        {
            get { return m_ElecAttenStepInDB; }
        }


        //min RFPreamp gain
        public virtual double RFPreampMinInDB
        {
            get { return this.m_RFPreampMinInDB; }
        }

        //max RFPreamp gain
        public virtual double RFPreampMaxInDB
        {
            get { return this.m_RFPreampMaxInDB; }
        }

        //rf preamp step in db
        public virtual double RFPreampStepInDB
        {
            get { return this.m_RFPreampStepInDB; }
        }
//UW preamp min in dB
        public virtual double UWPreampMinInDB
        {
            get { return m_UWPreampMinInDB; }
        }

        //UW preamp max in dB
        public virtual double UWPreampMaxInDB
        {
            get { return m_UWPreampMaxInDB; }
        }

        //UW preamp step in dB
        public virtual double UWPreampStepInDB
        {
            get { return m_UWPreampStepInDB; }
        }


        //***** Capabilities**************
        /// <summary>
        /// variable denoting whether preselector bypass is possible
        /// </summary>
        public virtual bool PreselectorBypassPresent
        {
            get { return this.m_PreselectorBypassPresent; }
        }
        /// <summary>
        /// variable denoting whether preselector is present
        /// </summary>
        public virtual bool PreselectorPresent
        {
            get { return this.m_PreselectorPresent; }
        }
        /// <summary>
        /// variable denoting whether lowband switch is present
        /// </summary>
        public virtual bool LowBandSwitchBypassPresent
        {
            get { return this.m_LowBandSwitchBypassPresent; }
        }
        /// <summary>
        /// variable denoting whether mechanical attenuator bypass switch is present
        /// </summary>
        public virtual bool MechanicalAttenuatorBypassPresent
        {
            get { return this.m_MechanicalAttenuatorBypassPresent; }
        }

        /// <summary>
        /// returns true if AutoFe Gain is present, otherwise false
        /// </summary>
        public virtual bool AutoFeGainPresent
        {
            get { return this.m_AutoFeGainPresent; }
        }
        /// <summary>
        /// returns the auto gain step in DB
        /// </summary>
        public virtual double AutoFeGainStepInDB
        {
            get { return this.m_AutoFeGainStepInDB; }
        }
        /// <summary>
        /// returns the auto gain minimum
        /// </summary>
        public virtual double AutoFeGainMin
        {
            get { return this.m_AutoFeGainMin; }
        }
        /// <summary>
        /// return the auto gain maximum
        /// </summary>
        public virtual double AutoFeGainMax
        {
            get { return this.m_AutoFeGainMax; }
        }

        /// <summary>
        /// returns true if auto RF ranging is present, otherwise false
        /// </summary>
        public virtual bool AutoRfRangePresent
        {
            get { return this.m_AutoRfRangePresent; }
        }

        /// <summary>
        /// return true if FeElectAttenuator present, otherwise false
        /// </summary>
        public virtual bool FeElectAttenuatorPresent
        {
            get { return this.m_FeElectAttenuatorPresent; }
        }
        /// <summary>
        /// return FeElectAttenuator step in DB
        /// </summary>
        public virtual double FeElectAttenuatorStepInDB
        {
            get { return this.m_FeElectAttenuatorStepInDB; }
        }
        /// <summary>
        /// Return the Fe electronic attenuator Min
        /// </summary>
        public virtual double FeElectAttenuatorMin
        {
            get { return this.m_FeElectAttenuatorMin; }
        }
        /// <summary>
        /// returns the electronic attenuator max
        /// </summary>
        public virtual double FeElectAttenuatorMax
        {
            get { return this.m_FeElectAttenuatorMax; }
        }
        #endregion

        #region public functions
        /// <summary>
        /// method to bind the hardware
        /// </summary>
        /// <param name="hardwareManager">The hardware manager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Either lookup yields null when the hardware is absent or is not a Gain, and Init
            // then leaves the matching limits as they are.
            m_MechAttenuator = hardwareManager.GetHardware("MechAttenuator") as Gain;
            m_ElecAttenuator = hardwareManager.GetHardware("ElecAttenuator") as Gain;
        }

        /// <summary>
        /// Method to initialize based on the present hardware
        /// </summary>
        public override void Init()
        {
            // Values read from the bound attenuators overwrite any mechanical attenuator limits
            // set earlier through AddFrontEndCapability.
            if (m_MechAttenuator != null)
            {
                m_MechAttenMinInDB = m_MechAttenuator.MinValueInDB;
                m_MechAttenMaxInDB = m_MechAttenuator.MaxValueInDB;
                m_MechAttenStepInDB = m_MechAttenuator.StepValueInDB;
            }
            if (m_ElecAttenuator != null)
            {
                m_ElecAttenMinInDB = m_ElecAttenuator.MinValueInDB;
                m_ElecAttenMaxInDB = m_ElecAttenuator.MaxValueInDB;
                m_ElecAttenStepInDB = m_ElecAttenuator.StepValueInDB;
            }
        }
        /// <summary>
        /// Method to add boolean frontend capability
        /// </summary>
        /// <param name="capability">The capability to attribute</param>
        /// <param name="value">The value to associate </param>
        public void AddFrontEndCapability(FrontEndCapabilityEnum capability, Boolean value)
        {
            // Capabilities not listed here are ignored. MechanicalAttenuatorBypassPresent has no
            // case, so it always stays false.
            switch (capability)
            {
                case FrontEndCapabilityEnum.Preselector:
                    m_PreselectorPresent = value;
                    break;
                case FrontEndCapabilityEnum.PreselectorBypass:
                    this.m_PreselectorBypassPresent = value;
                    break;
                case FrontEndCapabilityEnum.LowBandSwitchBypass:
                    this.m_LowBandSwitchBypassPresent = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainPresent:
                    this.m_AutoFeGainPresent = value;
                    break;
                case FrontEndCapabilityEnum.AutoRfRangePresent:
                    this.m_AutoRfRangePresent = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorPresent:
                    this.m_FeElectAttenuatorPresent = value;
                    break;
            }
        }
        /// <summary>
        /// Method to add double frontend capability
        /// </summary>
        /// <param name="capability">The capability to attribute</param>
        /// <param name="value">The value to associate </param>
        public void AddFrontEndCapability(FrontEndCapabilityEnum capability, double value)
        {
            // Capabilities not listed here are ignored. Electronic attenuator limits have no case
            // and come only from Init.
            switch (capability)
            {
                case FrontEndCapabilityEnum.RFPreampMinGain:
                    this.m_RFPreampMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.RFPreampMaxGain:
                    this.m_RFPreampMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.RFPreampStepInDB:
                    this.m_RFPreampStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampMinGain:
                    this.m_UWPreampMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampMaxGain:
                    this.m_UWPreampMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampStepInDB:
                    this.m_UWPreampStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.MechAttenMinInDB:
                    this.m_MechAttenMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.MechAttenMaxInDB:
                    this.m_MechAttenMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.MechAttenStepInDB:
                    this.m_MechAttenStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainStepInDB:
                    this.m_AutoFeGainStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainMin:
                    this.m_AutoFeGainMin = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainMax:
                    this.m_AutoFeGainMax = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorStepInDB:
                    this.m_FeElectAttenuatorStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorMin:
                    this.m_FeElectAttenuatorMin = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorMax:
                    this.m_FeElectAttenuatorMax = value;
                    break;
            }
        }
        #endregion
    }
}
