namespace HADS
{
    /// <summary>
    /// One point of a tracking generator amplitude-limit table: at Frequency (Hz), with the output
    /// attenuator at AttenuatorValue, the ALC DAC at DACValue gives Amplitude (dBm). A table row
    /// holds the four values in the column order of TrackingGeneratorEnums.InflectionPointEnum.
    /// </summary>
    public class InflectionPoint
    {
        public double Frequency;
        public int AttenuatorValue;
        public double DACValue;
        public double Amplitude;

        public InflectionPoint()
        {
        }

        /// <summary>Stores one column of the point (a value of InflectionPointEnum).</summary>
        internal void SetColumn(TrackingGeneratorEnums.InflectionPointEnum column, double value)
        {
            switch (column)
            {
                case TrackingGeneratorEnums.InflectionPointEnum.Frequency:
                    Frequency = value;
                    break;
                case TrackingGeneratorEnums.InflectionPointEnum.AttValue:
                    AttenuatorValue = (int)value;
                    break;
                case TrackingGeneratorEnums.InflectionPointEnum.DACValue:
                    DACValue = value;
                    break;
                case TrackingGeneratorEnums.InflectionPointEnum.Amplitude:
                    Amplitude = value;
                    break;
            }
        }
    }
}
