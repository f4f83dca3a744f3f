using Agilent.Physics;
using HADS.AifSignalRouteEnums;

namespace HADS
{
    /// <summary>
    /// Analog IF signal route of the spectrum analyzer, found under the name "AifSignalRoute": an
    /// AifSignalRoute with a step gain and the dither of the ADC it feeds, and the members the
    /// trigger-delay sum reads: the delay of the analog IF path and the extra delay of its RF burst
    /// detector (seconds, from the hardware description), and the prefilter in the path with its
    /// bandwidth, from which the digital IF works out the prefilter's compensation delay.
    /// </summary>
    public abstract class SAAifSignalRoute : AifSignalRoute
    {
        private double m_SystemDelay;
        private double m_RFBurstDelay;
        private PrefilterSelectEnum m_Prefilter = PrefilterSelectEnum.PrefilterBypass;
        private double m_PrefilterBandWidthInHz;

        public abstract AifSignalRouteEnums.StepGainSelectEnum StepGain { get; }

        public abstract ADCDitherMode AifDitherMode { get; set; }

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
        public PrefilterSelectEnum Prefilter
        {
            get { return m_Prefilter; }
            set { m_Prefilter = value; }
        }

        public double PrefilterBandWidthInHz
        {
            get { return m_PrefilterBandWidthInHz; }
            set { m_PrefilterBandWidthInHz = value; }
        }
    }
}
