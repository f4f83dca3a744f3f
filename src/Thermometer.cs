namespace HADS
{
    /// <summary>
    /// Base of the hardware that reads a temperature; each kind of sensor works out the reading
    /// from its own latches.
    /// </summary>
    public abstract class Thermometer : LogicalMeasHW
    {
        /// <summary>Marker a sensor gives instead of a reading it could not make.</summary>
        public const double INVALID_TEMPERATURE_READING = -999.0;

        /// <summary>Temperature (deg C) the sensor reads now.</summary>
        public abstract double TemperatureReading { get; }
    }
}
