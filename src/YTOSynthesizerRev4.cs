/*
 * Overrides two Rev3 hardware routines: the SRD bias DAC always returns the mid-range value
 * whatever the offset frequency, and sampler positive raw readings use different ConvertAdc
 * constants.
 */
using Agilent.Physics;

namespace HADS
{
    public class YTOSynthesizerRev4 : YTOSynthesizerRev3
    {
        #region Virtual Method Overrides

        public override byte SRDBiasDACValue(double offsetFreq)
        {
            return (byte)SrdBiasDacMidRange;
        }

        protected override double SamplerPositiveRaw(uint MUXChannel)
        {
            return ConvertAdc(AnalogMuxAdcReading(MUXChannel), 100, 825, LargeResistance, 0);
        }


        #endregion
    }
}
