using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Analog IF signal route of the spectrum analyzer, found under the name "AifSignalRoute": an
    /// AifSignalRoute with a step gain and the dither of the ADC it feeds. The route, the IF input
    /// (user signal or the IF calibrator) and the calibrator level are held here for the boards
    /// that have no switch of their own for them; a board that has one overrides the property.
    /// </summary>
    public abstract class SAAifSignalRoute : AifSignalRoute
    {
        private AifSignalRouteEnums.StepGainSelectEnum m_StepGainSelect = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
        private AifSignalRouteEnums.AifSignalRouteSelectEnum m_RouteSelect = AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;
        private AifSignalRouteEnums.IFInputRouteSelectEnum m_IFInputSelect = AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
        private AifSignalRouteEnums.IFCalSignalLevelSelectEnum m_IFCalLevelSelect = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;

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

        /// <summary>The IF bandwidth the gain alignments are referred to, that of the digital IF.</summary>
        public virtual double ReferenceIFBWInHz
        {
            get { return SigAcq.ToronadoDigitalIf.ReferenceIFBWInHz; }
        }
    }
}
