namespace HADS
{
    /// <summary>
    /// Base of the hardware that reads a temperature; each kind of sensor works out the reading
    /// from its own latches.
    /// </summary>
    public abstract class Thermometer : LogicalMeasHW
    {
        /// <summary>Temperature (deg C) the sensor reads now.</summary>
        public abstract double TemperatureReading { get; }
    }
}
