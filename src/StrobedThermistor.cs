/*
 * Turns a strobed reading into a temperature with a fifth-order polynomial.
 */
using System;

namespace HADS
{
    public class StrobedThermistor : StrobedDevice
    {
        public override double TemperatureReading
        {
            get
            {
                double temperatureReading = 0;

                ushort LatchReading = GetStrobedReading();
                // Shifting left by 21 and dividing by 2^24 equals dividing by 8, so a reading of
                // 80 gives 10.
                double cutOffValue = ((LatchReading) << 21)/16777216.0;

                // With an input of 10, the terms sum to about 53.56.
                temperatureReading = ((0.000000219903)*Math.Pow(cutOffValue,5))
                                   - ((0.000030283088)*Math.Pow(cutOffValue,4))
                                   + ((0.001681768021)*Math.Pow(cutOffValue,3))
                                   - ((0.043370479229)*Math.Pow(cutOffValue,2))
                                   + 1.851575505191*cutOffValue
                                   + 37.982952414336;

                return temperatureReading;
            }
        }
    }
}
