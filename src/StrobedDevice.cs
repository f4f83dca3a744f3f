/*
 * Shared read step for strobed sensors: Bind must run first. Each read writes 1 to StrobeLatch,
 * waits 0.1 via SystemTimer.Tarry, then reads ValueLatch.
 */
using Agilent.Physics.Timing;

namespace HADS
{
    public abstract class StrobedDevice : Thermometer
    {
        public ManagedLatch StrobeLatch;
        public ManagedLatch ValueLatch;
        public override void Bind(HardwareManager hardwareManager)
        {
            StrobeLatch.Bind(hardwareManager);
            ValueLatch.Bind(hardwareManager);
        }
        protected ushort GetStrobedReading()
        {
            ushort reading = 0;
            StrobeLatch.Set(1);
            SystemTimer.Tarry(0.1);
            ValueLatch.Get(ref reading);
            return reading;
        }
    }
}
