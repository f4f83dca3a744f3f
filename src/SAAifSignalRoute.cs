using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Analog IF signal route of the spectrum analyzer, found under the name "AifSignalRoute": an
    /// AifSignalRoute with a step gain and the dither of the ADC it feeds. The route, the IF input
    /// (user signal or the IF calibrator) and the calibrator level are held here for the boards
    /// that have no switch of their own for them; a board that has one overrides the property.
    /// It also holds the members the trigger-delay sum reads: the delay of the analog IF path and
    /// the extra delay of its RF burst detector (seconds, from the hardware description), and the
    /// prefilter in the path with its bandwidth, from which the digital IF works out the
    /// prefilter's compensation delay.
    /// </summary>
    public abstract class SAAifSignalRoute : AifSignalRoute
    {
        private AifSignalRouteEnums.StepGainSelectEnum m_StepGainSelect = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
        private AifSignalRouteEnums.AifSignalRouteSelectEnum m_RouteSelect = AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;
        private AifSignalRouteEnums.IFInputRouteSelectEnum m_IFInputSelect = AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
        private AifSignalRouteEnums.IFCalSignalLevelSelectEnum m_IFCalLevelSelect = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
        private double m_SystemDelay;
        private double m_RFBurstDelay;
        private AifSignalRouteEnums.PrefilterSelectEnum m_Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
        private double m_PrefilterBandWidthInHz;

        public virtual AifSignalRouteEnums.StepGainSelectEnum StepGain
        {
            get { return m_StepGainSelect; }
            set { m_StepGainSelect = value; }
        }

        public abstract ADCDitherMode AifDitherMode { get; set; }

        public virtual AifSignalRouteEnums.AifSignalRouteSelectEnum AifSignalRoute
        {
            get { return m_RouteSelect; }
            set { m_RouteSelect = value; }
        }

        /// <summary>Signal at the IF input: the user's signal or one of the IF calibrators.</summary>
        public virtual AifSignalRouteEnums.IFInputRouteSelectEnum IFInputRoute
        {
            get { return m_IFInputSelect; }
            set { m_IFInputSelect = value; }
        }

        public virtual AifSignalRouteEnums.IFCalSignalLevelSelectEnum IFCalSignalLevel
        {
            get { return m_IFCalLevelSelect; }
            set { m_IFCalLevelSelect = value; }
        }

        /// <summary>Delay of the analog IF path in seconds.</summary>
        public double SystemDelay
        {
            get { return m_SystemDelay; }
            set { m_SystemDelay = value; }
        }

        /// <summary>Delay the RF burst detector adds to the analog IF path, in seconds.</summary>
        public double RFBurstDelay
        {
            get { return m_RFBurstDelay; }
            set { m_RFBurstDelay = value; }
        }

        /// <summary>The prefilter in the path; bypassed until a route selects one.</summary>
        public AifSignalRouteEnums.PrefilterSelectEnum Prefilter
        {
            get { return m_Prefilter; }
            set { m_Prefilter = value; }
        }

        public double PrefilterBandWidthInHz
        {
            get { return m_PrefilterBandWidthInHz; }
            set { m_PrefilterBandWidthInHz = value; }
        }

        /// <summary>The IF bandwidth the gain alignments are referred to, that of the digital IF.</summary>
        public virtual double ReferenceIFBWInHz
        {
            get { return SigAcq.ToronadoDigitalIf.ReferenceIFBWInHz; }
        }
    }
}
