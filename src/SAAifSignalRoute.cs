using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Analog IF signal route of the spectrum analyzer, found under the name "AifSignalRoute": an
    /// AifSignalRoute with a step gain and the dither of the ADC it feeds.
    /// </summary>
    public abstract class SAAifSignalRoute : AifSignalRoute
    {
        public abstract AifSignalRouteEnums.StepGainSelectEnum StepGain { get; }

        public abstract ADCDitherMode AifDitherMode { get; set; }
    }
}
