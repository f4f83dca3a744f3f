// Stand-in for the native latch access (outside HADS): the shadow values of a simulated latch.
// Scalars go to element 0; arrays go element by element (a byte buffer gives each element its
// width in bytes), or byte for byte on a stream latch. Every call on a zero or unknown handle, or
// past the end of the latch, returns false. A non-zero value written to a latch with service
// requests enabled raises a request.
using System;
using Native = Agilent.Physics.RawHardware.NativeDefinitions;

namespace HADS
{
    public static class LatchWrapper
    {
        public static bool Set(IntPtr latch, byte value) { return WriteScalar(latch, (ulong)value); }
        public static bool Set(IntPtr latch, UInt16 value) { return WriteScalar(latch, (ulong)value); }
        public static bool Set(IntPtr latch, UInt32 value) { return WriteScalar(latch, (ulong)value); }
        public static bool Set(IntPtr latch, Int32 value) { return WriteScalar(latch, (ulong)value); }
        public static bool Set(IntPtr latch, UInt64 value) { return WriteScalar(latch, (ulong)value); }

        public static bool Get(IntPtr latch, ref byte value) { ulong v; bool ok = ReadScalar(latch, out v); value = (byte)v; return ok; }
        public static bool Get(IntPtr latch, ref UInt16 value) { ulong v; bool ok = ReadScalar(latch, out v); value = (UInt16)v; return ok; }
        public static bool Get(IntPtr latch, ref UInt32 value) { ulong v; bool ok = ReadScalar(latch, out v); value = (UInt32)v; return ok; }
        public static bool Get(IntPtr latch, ref Int32 value) { ulong v; bool ok = ReadScalar(latch, out v); value = (Int32)v; return ok; }
        public static bool Get(IntPtr latch, ref UInt64 value) { ulong v; bool ok = ReadScalar(latch, out v); value = (UInt64)v; return ok; }

        public static bool Set(IntPtr latch, Int32 count, byte[] buffer, UInt32 targetStartPos) { return WriteElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Set(IntPtr latch, Int32 count, UInt16[] buffer, UInt32 targetStartPos) { return WriteElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Set(IntPtr latch, Int32 count, UInt32[] buffer, UInt32 targetStartPos) { return WriteElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Set(IntPtr latch, Int32 count, UInt64[] buffer, UInt32 targetStartPos) { return WriteElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Set(IntPtr latch, Int32 count, Int32[] buffer, UInt32 targetStartPos, UInt32 bufferOffset) { return WriteElements(latch, count, buffer, bufferOffset, targetStartPos); }

        public static bool Get(IntPtr latch, Int32 count, byte[] buffer, UInt32 targetStartPos) { return ReadElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Get(IntPtr latch, Int32 count, UInt16[] buffer, UInt32 targetStartPos) { return ReadElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Get(IntPtr latch, Int32 count, UInt32[] buffer, UInt32 targetStartPos) { return ReadElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Get(IntPtr latch, Int32 count, UInt64[] buffer, UInt32 targetStartPos) { return ReadElements(latch, count, buffer, 0, targetStartPos); }
        public static bool Get(IntPtr latch, Int32 count, Int32[] buffer, UInt32 targetStartPos, UInt32 bufferOffset) { return ReadElements(latch, count, buffer, bufferOffset, targetStartPos); }

        public static bool Set(IntPtr latch, byte[] buffer) { return WriteAll(latch, buffer); }
        public static bool Set(IntPtr latch, UInt16[] buffer) { return WriteAll(latch, buffer); }
        public static bool Set(IntPtr latch, UInt32[] buffer) { return WriteAll(latch, buffer); }
        public static bool Set(IntPtr latch, UInt64[] buffer) { return WriteAll(latch, buffer); }

        public static bool Get(IntPtr latch, byte[] buffer) { return ReadAll(latch, buffer); }
        public static bool Get(IntPtr latch, UInt16[] buffer) { return ReadAll(latch, buffer); }
        public static bool Get(IntPtr latch, UInt32[] buffer) { return ReadAll(latch, buffer); }
        public static bool Get(IntPtr latch, UInt64[] buffer) { return ReadAll(latch, buffer); }

        public static void SetLatchLock(IntPtr latch, bool locked)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l != null) l.Locked = locked;
        }

        public static bool GetLatchLock(IntPtr latch)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            return l != null && l.Locked;
        }

        public static Int32 GetLatchNumberOfElements(IntPtr latch)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            return l == null ? 0 : l.Elements;
        }

        public static bool GetLatchContinuousDataStream(IntPtr latch)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            return l != null && l.Stream;
        }

        public static Int32 Ctrl(IntPtr latch)
        {
            return HardwareManagerWrapper.Find<SimulatedLatch>(latch) == null ? -1 : Native.Win32ApiConstants.Error_Success;
        }

        /// <summary>
        /// Bus buffer queue: enable, disable and query (1 while enabled); an I/O abort wakes a
        /// pending service-request wait; the register control gives the latch's register address.
        /// </summary>
        public static Int32 Ctrl(IntPtr latch, Int32 function)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return -1;
            switch (function)
            {
                case Native.GlobalControlCodes.IlbBufferEnable:
                    l.BufferQueueEnabled = true;
                    break;
                case Native.GlobalControlCodes.IlbBufferDisable:
                    l.BufferQueueEnabled = false;
                    break;
                case Native.GlobalControlCodes.IlbBufferQuery:
                    return l.BufferQueueEnabled ? 1 : 0;
                case Native.GlobalControlCodes.IoRegisterCtrl:
                    return l.RegisterAddress;
                case Native.GlobalControlCodes.CRFSSerialRegisterType:
                    return l.SerialType;
                case Native.GlobalControlCodes.AbortIoCtrl:
                    l.Abort.Set();
                    break;
            }
            return Native.Win32ApiConstants.Error_Success;
        }

        public static Int32 Ctrl(IntPtr latch, Int32 function, ref uint data)
        {
            Int64 value = data;
            Int32 result = Ctrl(latch, function, ref value);
            data = (uint)value;
            return result;
        }

        public static Int32 Ctrl(IntPtr latch, Int32 function, ref UInt64 data)
        {
            Int64 value = (Int64)data;
            Int32 result = Ctrl(latch, function, ref value);
            data = (UInt64)value;
            return result;
        }

        public static Int32 Ctrl(IntPtr latch, Int32 function, ref Int32 data)
        {
            Int64 value = data;
            Int32 result = Ctrl(latch, function, ref value);
            data = (Int32)value;
            return result;
        }

        /// <summary>
        /// Device id (the latch's pciId, an error where it has none), shadow value, service-request
        /// enable, and the service-request wait: it returns success when a request arrives, the
        /// timeout code when the time (ms, -1 for none) runs out, and the aborted code on an abort.
        /// </summary>
        private static Int32 Ctrl(IntPtr latch, Int32 function, ref Int64 data)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return -1;
            switch (function)
            {
                case Native.DeviceDriverControlCodes.SpieID:
                    if (!l.HasPciId)
                        return Native.Win32ApiConstants.Error_Operation_Aborted;
                    data = l.PciId;
                    break;
                case Native.DeviceDriverControlCodes.UsbReadLatchedValue:
                    ulong latched;
                    l.Read(0, out latched);
                    data = (Int64)latched;
                    break;
                case Native.GlobalControlCodes.GetShadowVal:
                    ulong shadow;
                    l.Read(0, out shadow);
                    data = (Int64)shadow;
                    break;
                case Native.DeviceDriverControlCodes.SpieLSRQSet:
                    l.SrqEnabled = (int)data;
                    break;
                case Native.GlobalControlCodes.CRFSSerialStreamState:
                    l.StreamState = data != 0;
                    break;
                case Native.DeviceDriverControlCodes.SpieLSRQWait:
                    int which = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { l.Srq, l.Abort }, (int)data);
                    if (which == 0)
                        return Native.Win32ApiConstants.Error_Success;
                    return which == 1 ? Native.Win32ApiConstants.Error_Operation_Aborted : Native.Win32ApiConstants.WaitTimeout;
                default:
                    return Ctrl(latch, function);
            }
            return Native.Win32ApiConstants.Error_Success;
        }

        private static bool WriteScalar(IntPtr latch, ulong value)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return false;
            lock (l)
            {
                bool ok = l.Write(0, value);
                // A board raises a service request by driving its request line: a non-zero value
                // on a request latch whose requests are enabled wakes the service-request wait.
                if (ok && value != 0 && l.SrqEnabled != 0)
                    l.Srq.Set();
                return ok;
            }
        }

        private static bool ReadScalar(IntPtr latch, out ulong value)
        {
            value = 0;
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return false;
            lock (l)
                return l.Read(0, out value);
        }

        private static bool WriteElements(IntPtr latch, Int32 count, Array buffer, UInt32 bufferOffset, UInt32 targetStartPos)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null || count < 0 || bufferOffset + count > buffer.Length)
                return false;
            if (buffer is byte[] && l.Width > 1)
                return CopyElements(l, count, buffer, bufferOffset, targetStartPos, true);
            bool ok = true;
            lock (l)
                for (int i = 0; i < count; i++)
                    ok &= l.Write(targetStartPos + i, Convert.ToUInt64(buffer.GetValue(bufferOffset + i) is Int32 ? (object)unchecked((UInt32)(Int32)buffer.GetValue(bufferOffset + i)) : buffer.GetValue(bufferOffset + i)));
            return ok;
        }

        private static bool ReadElements(IntPtr latch, Int32 count, Array buffer, UInt32 bufferOffset, UInt32 targetStartPos)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null || count < 0 || bufferOffset + count > buffer.Length)
                return false;
            if (buffer is byte[] && l.Width > 1)
                return CopyElements(l, count, buffer, bufferOffset, targetStartPos, false);
            Type type = buffer.GetType().GetElementType();
            bool ok = true;
            lock (l)
                for (int i = 0; i < count; i++)
                {
                    ulong value;
                    ok &= l.Read(targetStartPos + i, out value);
                    buffer.SetValue(type == typeof(Int32) ? (object)unchecked((Int32)(UInt32)value) : Convert.ChangeType(value & Mask(type), type), bufferOffset + i);
                }
            return ok;
        }

        /// <summary>
        /// A count of elements with a byte buffer: each element of the latch takes its width in
        /// bytes of the buffer, in the order they are in memory (or gives them back).
        /// </summary>
        private static bool CopyElements(SimulatedLatch l, Int32 count, Array buffer, UInt32 bufferOffset, UInt32 targetStartPos, bool write)
        {
            long bytes = (long)count * l.Width;
            if (bufferOffset + bytes > buffer.Length || targetStartPos + (long)count > l.Elements)
                return false;
            lock (l)
            {
                if (write)
                    Buffer.BlockCopy(buffer, (int)bufferOffset, l.Memory, (int)(targetStartPos * l.Width), (int)bytes);
                else
                    Buffer.BlockCopy(l.Memory, (int)(targetStartPos * l.Width), buffer, (int)bufferOffset, (int)bytes);
            }
            return true;
        }

        private static bool WriteAll(IntPtr latch, Array buffer)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return false;
            if (l.Stream)
                lock (l)
                    return l.WriteRaw(buffer);
            return WriteElements(latch, buffer.Length, buffer, 0, 0);
        }

        private static bool ReadAll(IntPtr latch, Array buffer)
        {
            SimulatedLatch l = HardwareManagerWrapper.Find<SimulatedLatch>(latch);
            if (l == null)
                return false;
            if (l.Stream)
                lock (l)
                    return l.ReadRaw(buffer);
            return ReadElements(latch, buffer.Length, buffer, 0, 0);
        }

        private static ulong Mask(Type type)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(type);
            return size >= 8 ? ulong.MaxValue : (1UL << (8 * size)) - 1;
        }
    }
}
