// Part of the simulated device that stands in for the native hardware layer (outside HADS): a
// device extension of the device file whose registers keep what is written, by address.
using System.Collections.Generic;

namespace HADS
{
    internal class SimulatedDevice
    {
        public readonly string Name;
        public readonly string Suffix;
        public readonly Dictionary<uint, ulong> Registers = new Dictionary<uint, ulong>();
        public System.IntPtr LockHandle;

        public SimulatedDevice(string name, string suffix)
        {
            Name = name;
            Suffix = suffix;
        }

        public ulong Read(uint address)
        {
            ulong value;
            lock (Registers)
                return Registers.TryGetValue(address, out value) ? value : 0;
        }

        public void Write(uint address, ulong value)
        {
            lock (Registers)
                Registers[address] = value;
        }
    }
}
