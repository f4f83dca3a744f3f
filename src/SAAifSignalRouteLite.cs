using System.Collections.Generic;
using Agilent.Physics;
using HADS.SigAcq;
using SignalRouteEnums = HADS.AifSignalRouteEnums;

namespace HADS
{
    /// <summary>
    /// Analog IF signal route of the lite IF board: a 0/10 dB step gain, a DAC-driven variable
    /// gain, a variable attenuator, an IF filter select (moderate bandwidth, SAW or bypass) and an
    /// anti-alias filter choice that the derived board drives. The lite IF has no prefilter.
    /// </summary>
    public abstract class SAAifSignalRouteLite : SAAifSignalRoute
    {
        /// <summary>IF bandwidths above this use the wide (bypass) path when IF wide is allowed.</summary>
        protected const double sm_WideBandIFBWThresholdInHz = 8.0e6;

        protected BasicSwitch m_AntiAliasingFilterSwitch;
        protected BasicMux m_IFFilterMux;
        protected Gain m_AifStepGain;
        protected Gain m_AifVarGain;
        protected Gain m_AifVarAttenuator;
        protected AdcDither m_AdcDither;

        protected SignalRouteEnums.AifSignalRouteSelectEnum m_AifSignalRoute = SignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;
        protected SignalRouteEnums.AntiAliasFilterSelectEnum m_AntiAliasFilter = SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
        protected SignalRouteEnums.IFFilterSelectEnum m_IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
        protected ADCDitherMode m_AifDitherMode = ADCDitherMode.Off;
        protected double m_currentIFBWInHz;
        protected double m_IFGainAdjust;

        public abstract double CurrentIFBWInHz { get; }

        public abstract SignalRouteEnums.AntiAliasFilterSelectEnum AntiAliasFilter { get; set; }

        /// <summary>
        /// Selects the IF filter through the IF filter mux (mux code = enum value). Each set also
        /// puts the residual IF gain on the variable gain, so a new gain reaches its DAC when the
        /// filter stays.
        /// </summary>
        public SignalRouteEnums.IFFilterSelectEnum IFFilter
        {
            get { return m_IFFilter; }
            set
            {
                if ((value != m_IFFilter) || Sync)
                {
                    if (null != m_IFFilterMux)
                    {
                        m_IFFilterMux.CurrentMuxValue = (int)value;
                    }
                    m_IFFilter = value;
                    SetAifSignalRouteState();
                }
                SetAifVarGainDac();
            }
        }

        /// <summary>The lite IF board has no prefilter, so it always reads as bypassed.</summary>
        public SignalRouteEnums.PrefilterSelectEnum Prefilter
        {
            get { return SignalRouteEnums.PrefilterSelectEnum.PrefilterBypass; }
        }

        /// <summary>The dither mode of the ADC fed by this route; setting it drives the ADC dither.</summary>
        public override ADCDitherMode AifDitherMode
        {
            get { return m_AifDitherMode; }
            set
            {
                m_AifDitherMode = value;
                if (null != m_AdcDither)
                {
                    m_AdcDither.Dither = value;
                }
            }
        }

        /// <summary>The step gain counts as enabled while it stands above its smallest step.</summary>
        public override SignalRouteEnums.StepGainSelectEnum StepGain
        {
            get
            {
                return (null != m_AifStepGain && m_AifStepGain.CurrentValueInDB > m_AifStepGain.MinValueInDB)
                    ? SignalRouteEnums.StepGainSelectEnum.StepGainEnabled
                    : SignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
            }
            set
            {
                if (null != m_AifStepGain)
                {
                    m_AifStepGain.CurrentValueInDB = (value == SignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                        ? m_AifStepGain.MaxValueInDB
                        : m_AifStepGain.MinValueInDB;
                }
            }
        }

        /// <summary>The route follows from the filter choices; it cannot be set as such.</summary>
        public override SignalRouteEnums.AifSignalRouteSelectEnum AifSignalRoute
        {
            get { return m_AifSignalRoute; }
        }

        public override double AifVarAttenInDB
        {
            get { return (null != m_AifVarAttenuator) ? m_AifVarAttenuator.CurrentValueInDB : 0.0; }
            set
            {
                if (null != m_AifVarAttenuator)
                {
                    m_AifVarAttenuator.CurrentValueInDB = value;
                }
            }
        }

        /// <summary>The part of the requested IF gain the step gain could not reach.</summary>
        public override double IFGainAdjust
        {
            get { return m_IFGainAdjust; }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            m_AntiAliasingFilterSwitch = hardwareManager.GetHardware("AntiAliasingFilterSwitch") as BasicSwitch;
            m_IFFilterMux = hardwareManager.GetHardware("IFFilterMux") as BasicMux;
            m_AifStepGain = hardwareManager.GetHardware("AifStepGain") as Gain;
            m_AifVarGain = hardwareManager.GetHardware("AifVarGain") as Gain;
            m_AifVarAttenuator = hardwareManager.GetHardware("AifVarAttenuator") as Gain;
            m_AdcDither = hardwareManager.GetHardware("AdcDither") as AdcDither;
        }

        /// <summary>Writes every route once: IF filter bypassed and the wide anti-alias filter.</summary>
        public override void Init()
        {
            Sync = true;
            IFFilter = SignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
            AntiAliasFilter = SignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
            Sync = false;
        }

        /// <summary>Works out m_AifSignalRoute from the filter choices.</summary>
        protected abstract void SetAifSignalRouteState();

        /// <summary>
        /// The wide (bypass) path is taken in EMC time-domain mode, or when IF wide is allowed and
        /// the IF bandwidth is beyond the narrow filters.
        /// </summary>
        protected bool GetIFWideMaxEnabled(double ifbw, bool ifWide, bool emcTimeDomainMode)
        {
            return emcTimeDomainMode || (ifWide && ifbw > sm_WideBandIFBWThresholdInHz);
        }

        /// <summary>
        /// Sets the step gain to the largest step not above the requested gain (the smallest step
        /// when every step is above it).
        /// </summary>
        protected void SetStepGain(double ifGain)
        {
            if (null == m_AifStepGain)
            {
                return;
            }
            double step = m_AifStepGain.MinValueInDB;
            foreach (KeyValuePair<double, int> kvp in m_AifStepGain.ValueMap)
            {
                if (kvp.Key <= ifGain && kvp.Key > step)
                {
                    step = kvp.Key;
                }
            }
            m_AifStepGain.CurrentValueInDB = step;
        }

        /// <summary>
        /// Puts the residual IF gain on the variable gain: the DAC code whose gain is nearest to
        /// m_IFGainAdjust held to the gain's range. Nothing is written while the route is invalid.
        /// </summary>
        protected void SetAifVarGainDac()
        {
            if (null == m_AifVarGain || SignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid == m_AifSignalRoute)
            {
                return;
            }
            double target = System.Math.Max(m_AifVarGain.MinValueInDB, System.Math.Min(m_AifVarGain.MaxValueInDB, m_IFGainAdjust));
            int code = 0;
            double bestError = double.MaxValue;
            foreach (KeyValuePair<double, int> kvp in m_AifVarGain.ValueMap)
            {
                double error = System.Math.Abs(kvp.Key - target);
                if (error < bestError)
                {
                    bestError = error;
                    code = kvp.Value;
                }
            }
            m_AifVarGain.SetLatchValue(code);
        }
    }
}
