/*
 * Converts one latch value to a temperature as Value × ScaleFactor − Offset. The defaults return
 * the raw latch value, and a Value of 500 with scale 0.1 and offset 10 gives 40.
 */
namespace HADS
{
    public class RemoteThermometer : Thermometer
    {
        public ManagedLatch TemperatureLatch;
        public double ScaleFactor;
        public double Offset;

        public RemoteThermometer() : base()
        {
            ScaleFactor = 1.0;
            Offset = 0.0;
        }
        public override double TemperatureReading
        {
            get
            {
                return (TemperatureLatch.Value * ScaleFactor) - Offset;
            }
        }
        public override void Bind(HardwareManager hardwareManager)
        {
            TemperatureLatch.Bind(hardwareManager);
        }
    }
}
