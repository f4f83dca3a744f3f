// Stand-in for the native EEPROM access (outside HADS): the bytes of a simulated EEPROM, addressed
// from targetStartPos; calls on a zero handle or past the end return false.
using System;
using Native = Agilent.Physics.RawHardware.NativeDefinitions;

namespace HADS
{
    public static class EepromLatchWrapper
    {
        public static bool Set(IntPtr eeprom, int count, byte[] buffer)
        {
            return Set(eeprom, count, buffer, 0);
        }

        public static bool Set(IntPtr eeprom, int count, byte[] buffer, int targetStartPos)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(eeprom);
            if (l == null || count < 0 || targetStartPos < 0 || count > buffer.Length || targetStartPos + count > l.Memory.Length)
                return false;
            lock (l)
                Buffer.BlockCopy(buffer, 0, l.Memory, targetStartPos, count);
            return true;
        }

        public static bool Get(IntPtr eeprom, int count, byte[] buffer)
        {
            return Get(eeprom, count, buffer, 0);
        }

        public static bool Get(IntPtr eeprom, int count, byte[] buffer, int targetStartPos)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(eeprom);
            if (l == null || count < 0 || targetStartPos < 0 || count > buffer.Length || targetStartPos + count > l.Memory.Length)
                return false;
            lock (l)
                Buffer.BlockCopy(l.Memory, targetStartPos, buffer, 0, count);
            return true;
        }

        public static ManagedEepromHeader GetEepromHeader(IntPtr eeprom)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(eeprom);
            return l == null ? null : l.Header;
        }

        public static int Ctrl(IntPtr eeprom)
        {
            return LatchWrapper.Ctrl(eeprom);
        }

        public static int Ctrl(IntPtr eeprom, int function)
        {
            return LatchWrapper.Ctrl(eeprom, function);
        }

        public static int Ctrl(IntPtr eeprom, int function, ref UInt32 data)
        {
            return LatchWrapper.Ctrl(eeprom, function, ref data);
        }

        public static int Ctrl(IntPtr eeprom, int function, ref Int32 data)
        {
            return LatchWrapper.Ctrl(eeprom, function, ref data);
        }

        public static int Ctrl(IntPtr eeprom, int function, ref double data)
        {
            return HardwareManagerWrapper.Find<SimulatedLatch>(eeprom) == null ? -1 : Native.Win32ApiConstants.Error_Success;
        }

        public static int Ctrl(IntPtr eeprom, int function, byte[] buffer)
        {
            return HardwareManagerWrapper.Find<SimulatedLatch>(eeprom) == null ? -1 : Native.Win32ApiConstants.Error_Success;
        }
    }
}
