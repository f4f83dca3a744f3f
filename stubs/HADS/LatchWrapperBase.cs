// Stand-in for the native latch base (outside HADS): the size of a simulated latch or EEPROM.
using System;

namespace HADS
{
    public static class LatchWrapperBase
    {
        public static int GetLatchNumberOfBytes(IntPtr latch)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            return l == null ? 0 : l.NumberOfBytes;
        }
    }
}
