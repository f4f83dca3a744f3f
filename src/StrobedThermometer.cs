/*
 * Reports the strobed reading divided by 256 as the temperature.
 */
namespace HADS
{
    public class StrobedThermometer : StrobedDevice
    {
        public override double TemperatureReading
        {
            get 
            { 
                double temperatureReading = 0;
                ushort LatchReading = GetStrobedReading();
                // This is integer division before the conversion to double, so 6500 gives 25.
                temperatureReading = (LatchReading / 256);
                return temperatureReading;
            }
        }
    }
}
