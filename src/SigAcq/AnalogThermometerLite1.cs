namespace HADS.SigAcq
{
    /// <summary>
    /// Analog temperature sensor read through an ADC latch: the counts are turned into volts, and
    /// the sensor's volts into degrees C by its offset (volts at 0 C) and slope (volts per degree).
    /// </summary>
    public class AnalogThermometerLite1 : Thermometer
    {
        public ManagedLatch TemperatureLatch;
        public double CountToVoltScaling;
        public double VoltsAtZeroDegC;
        public double VoltsPerDegC;

        public AnalogThermometerLite1()
            : base()
        {
            CountToVoltScaling = 1.0;
            VoltsAtZeroDegC = 0.0;
            VoltsPerDegC = 1.0;
        }

        /// <summary>
        /// Degrees C; INVALID_TEMPERATURE_READING when the slope is zero, since then no voltage
        /// maps to a temperature.
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                if (VoltsPerDegC == 0.0)
                    return INVALID_TEMPERATURE_READING;
                double volts = TemperatureLatch.Value * CountToVoltScaling;
                return (volts - VoltsAtZeroDegC) / VoltsPerDegC;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            TemperatureLatch.Bind(hardwareManager);
        }
    }
}
