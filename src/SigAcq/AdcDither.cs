/*
 * Abstract base for ADC dither control: subclasses report and set the dither mode and its level in
 * dB, and preview what a requested mode would become.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public abstract class AdcDither : LogicalMeasHW
    {
        public abstract ADCDitherMode Dither { get; set; }
        public abstract double CurrentDitherLevelFractionInDB {get;}
        public abstract override void Bind(HardwareManager hardwareManager);
        public abstract ADCDitherMode PreviewDitherMode(ADCDitherMode mode);
        public abstract double PreviewDitherLevelFractionInDB(ADCDitherMode mode);

        public virtual bool HighAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// The default preview turns High into Off, passes every other mode through and ignores the
        /// IF bandwidth.
        /// </summary>
        public virtual ADCDitherMode PreviewDitherMode(ADCDitherMode mode, double ifbw)
        {
            return (mode != ADCDitherMode.ADCDitherHigh) ? mode : ADCDitherMode.ADCDitherOff;
        }
    }
}
