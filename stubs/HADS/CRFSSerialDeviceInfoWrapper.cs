// Stand-in for the native serial-bus register access (outside HADS): reads and writes the registers
// of a simulated device extension; a zero or unknown pointer reads zero and writes nothing.
using System;

namespace HADS
{
    public static class CRFSSerialDeviceInfoWrapper
    {
        public static void SetLockHandle(IntPtr device, IntPtr lockHandle)
        {
            SimulatedDevice d = HardwareManagerWrapper.Find<SimulatedDevice>(device);
            if (d != null) d.LockHandle = lockHandle;
        }

        public static void ReadRegister(IntPtr device, uint address, ref byte value) { value = (byte)Read(device, address); }
        public static void ReadRegister(IntPtr device, uint address, ref ushort value) { value = (ushort)Read(device, address); }
        public static void ReadRegister(IntPtr device, uint address, ref uint value) { value = (uint)Read(device, address); }
        public static void WriteRegister(IntPtr device, uint address, byte value) { Write(device, address, value); }
        public static void WriteRegister(IntPtr device, uint address, ushort value) { Write(device, address, value); }
        public static void WriteRegister(IntPtr device, uint address, uint value) { Write(device, address, value); }
        public static uint ReadPresto(IntPtr device, uint address) { return (uint)Read(device, address); }
        public static void WritePresto(IntPtr device, uint address, uint value) { Write(device, address, value); }
        public static ulong ReadPresto64(IntPtr device, uint address) { return Read(device, address); }
        public static void WritePresto64(IntPtr device, uint address, ulong value) { Write(device, address, value); }

        private static ulong Read(IntPtr device, uint address)
        {
            SimulatedDevice d = HardwareManagerWrapper.Find<SimulatedDevice>(device);
            return d == null ? 0 : d.Read(address);
        }

        private static void Write(IntPtr device, uint address, ulong value)
        {
            SimulatedDevice d = HardwareManagerWrapper.Find<SimulatedDevice>(device);
            if (d != null) d.Write(address, value);
        }
    }
}
