// Stand-in for the native PCIe non-transparent-bridge access (outside HADS): a device extension of
// the simulated device (<Device name=".." suffix=".."/> in the device file). Registers and the board
// EEPROM keep what is written; channels are byte queues that give back what was written to them
// (but the board shell of a <Shell> answers, see SimulatedShell), and data channel n is the queue
// "data<n>" (WriteData fills data channel 0). Calls on a zero or unknown device return false, zero
// or null.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace HADS
{
    public static class NonTransparentBridgeDeviceInfoWrapper
    {
        /// <summary>I/O-board message that resets the board's I/O processor.</summary>
        public const UInt32 FeldsparIOBReset = 0x00000001;

        public static bool IsBound(IntPtr device)
        {
            return Device(device) != null;
        }

        public static bool WriteRegisters(IntPtr device, uint regAddress, byte assemblyId, sbyte[] data, uint numBytes)
        {
            SimulatedDevice d = Device(device);
            if (d == null || data == null || numBytes > data.Length)
                return false;
            for (uint i = 0; i < numBytes; i++)
                d.Write(RegisterKey(regAddress + i, assemblyId), (byte)data[i]);
            return true;
        }

        public static bool ReadRegisters(IntPtr device, uint regAddress, byte assemblyId, sbyte[] data, uint numBytes)
        {
            SimulatedDevice d = Device(device);
            if (d == null || data == null || numBytes > data.Length)
                return false;
            for (uint i = 0; i < numBytes; i++)
                data[i] = (sbyte)(byte)d.Read(RegisterKey(regAddress + i, assemblyId));
            return true;
        }

        public static bool WriteEeprom(IntPtr device, int count, byte[] buffer, int startOffset)
        {
            SimulatedDevice d = Device(device);
            if (d == null || count < 0 || startOffset < 0 || count > buffer.Length)
                return false;
            lock (d)
            {
                if (d.Eeprom.Length < startOffset + count)
                    Array.Resize(ref d.Eeprom, startOffset + count);
                Buffer.BlockCopy(buffer, 0, d.Eeprom, startOffset, count);
            }
            return true;
        }

        /// <summary>Bytes never written read as 0xFF, as on an erased EEPROM.</summary>
        public static bool ReadEeprom(IntPtr device, int count, byte[] buffer, int startOffset)
        {
            SimulatedDevice d = Device(device);
            if (d == null || count < 0 || startOffset < 0 || count > buffer.Length)
                return false;
            lock (d)
                for (int i = 0; i < count; i++)
                    buffer[i] = startOffset + i < d.Eeprom.Length ? d.Eeprom[startOffset + i] : (byte)0xFF;
            return true;
        }

        public static bool Wait(IntPtr device, UInt32 microSeconds)
        {
            if (Device(device) == null)
                return false;
            Thread.Sleep((int)(microSeconds / 1000));
            return true;
        }

        public static bool ReadData(IntPtr device, int channel, Int32[] dataBuffer, uint bufferOffset, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            byte[] bytes;
            if ((long)bufferOffset + length > dataBuffer.Length || !ReadWords(device, channel, length, timeout, out bytes))
                return false;
            Buffer.BlockCopy(bytes, 0, dataBuffer, (int)bufferOffset * 4, bytes.Length);
            return true;
        }

        public static bool ReadData(IntPtr device, int channel, IntPtr dataBufferPointer, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            byte[] bytes;
            if (!ReadWords(device, channel, length, timeout, out bytes))
                return false;
            Marshal.Copy(bytes, 0, dataBufferPointer, bytes.Length);
            return true;
        }

        public static bool FlushData(IntPtr device, int channel, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            byte[] bytes;
            return ReadWords(device, channel, length, timeout, out bytes);
        }

        /// <summary>Words waiting on the data channel.</summary>
        public static UInt32 DataAvail(IntPtr device, int channel, UInt32 timeout, IntPtr abortHandle)
        {
            SimulatedDevice d = Device(device);
            return d == null ? 0 : (UInt32)(d.GetChannel("data" + channel).Available / 4);
        }

        public static bool WriteData(IntPtr device, Int32[] dataBuffer, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            SimulatedDevice d = Device(device);
            if (d == null || length > dataBuffer.Length)
                return false;
            byte[] bytes = new byte[length * 4];
            Buffer.BlockCopy(dataBuffer, 0, bytes, 0, bytes.Length);
            d.GetChannel("data0").Write(bytes, 0, bytes.Length);
            return true;
        }

        public static bool Ping(IntPtr device, UInt32 timeout)
        {
            return Device(device) != null;
        }

        public static void ResyncChannel(IntPtr device)
        {
        }

        /// <summary>The device's own channel; every call gives the same pointer.</summary>
        public static IntPtr GetChannel(IntPtr device)
        {
            SimulatedDevice d = Device(device);
            if (d == null)
                return IntPtr.Zero;
            lock (d)
            {
                if (d.DefaultChannel == IntPtr.Zero)
                    d.DefaultChannel = HardwareManagerWrapper.Register(d.GetChannel(""));
                return d.DefaultChannel;
            }
        }

        public static IntPtr OpenNewChannel(IntPtr device, string channelName)
        {
            SimulatedDevice d = Device(device);
            return d == null ? IntPtr.Zero : HardwareManagerWrapper.Register(d.GetChannel(channelName));
        }

        /// <summary>The name ends at the first zero byte.</summary>
        public static IntPtr OpenNewChannel(IntPtr device, sbyte[] channelName)
        {
            byte[] bytes = (byte[])(Array)channelName;
            int end = Array.IndexOf(bytes, (byte)0);
            return OpenNewChannel(device, Encoding.ASCII.GetString(bytes, 0, end < 0 ? bytes.Length : end));
        }

        /// <summary>
        /// Waits up to timeOut ms (negative: no limit) for the bytes: all of them with fill, else at
        /// least one; true when that many came.
        /// </summary>
        public static bool ReadFromDevice(IntPtr device, IntPtr channel, sbyte[] buffer, int numBytes, int timeOut, IntPtr abortHandle, bool fill)
        {
            SimulatedChannel c = Channel(device, channel);
            if (c == null || numBytes > buffer.Length)
                return false;
            int n = c.Read((byte[])(Array)buffer, 0, numBytes, timeOut, fill);
            return fill ? n == numBytes : n > 0 || numBytes == 0;
        }

        public static bool WriteToDevice(IntPtr device, IntPtr channel, sbyte[] buffer, int numBytes, int timeOut, IntPtr abortHandle)
        {
            SimulatedChannel c = Channel(device, channel);
            if (c == null || numBytes > buffer.Length)
                return false;
            c.Write((byte[])(Array)buffer, 0, numBytes);
            return true;
        }

        /// <summary>
        /// Keeps the in-buffer under its control code and returns the last one kept in the out-buffer.
        /// The wideband IF board's num-read control answers the bytes waiting on the channel.
        /// </summary>
        public static bool DeviceControl(IntPtr device, IntPtr channel, uint ioctl, uint[] inBuffer, uint inBufSize, uint[] outBuffer, uint outBufSize, ref uint bytesReturned, int timeOut, IntPtr abortHandle)
        {
            SimulatedChannel c = Channel(device, channel);
            if (c == null)
                return false;
            bytesReturned = 0;
            if (ioctl == Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Num_Read && outBuffer != null && outBuffer.Length > 0 && outBufSize >= 4)
            {
                outBuffer[0] = (uint)c.Available;
                bytesReturned = 4;
                return true;
            }
            lock (c.Device.Controls)
            {
                if (inBuffer != null && inBufSize > 0)
                {
                    uint[] kept = new uint[Math.Min(inBufSize / 4, (uint)inBuffer.Length)];
                    Array.Copy(inBuffer, kept, kept.Length);
                    c.Device.Controls[ioctl] = kept;
                }
                uint[] last;
                if (outBuffer != null && c.Device.Controls.TryGetValue(ioctl, out last))
                {
                    int words = (int)Math.Min(Math.Min(outBufSize / 4, (uint)outBuffer.Length), (uint)last.Length);
                    Array.Copy(last, outBuffer, words);
                    bytesReturned = (uint)words * 4;
                }
            }
            return true;
        }

        /// <summary>
        /// The message goes onto the channel as four bytes, low byte first; on a channel a board shell
        /// reads, it ends the input of the command running there.
        /// </summary>
        public static bool WriteIOBToDevice(IntPtr device, IntPtr channel, uint message, int timeOut)
        {
            SimulatedChannel c = Channel(device, channel);
            if (c == null)
                return false;
            c.Message(message);
            return true;
        }

        public static bool DrainChannel(IntPtr device, IntPtr channel)
        {
            SimulatedChannel c = Channel(device, channel);
            if (c == null)
                return false;
            c.Drain();
            return true;
        }

        public static string GetPathname(IntPtr device)
        {
            SimulatedDevice d = Device(device);
            return d == null ? null : d.PathName;
        }

        public static void SetAbortDelay(IntPtr device, int msDelay)
        {
            SimulatedDevice d = Device(device);
            if (d != null) d.AbortDelay = msDelay;
        }

        /// <summary>A channel's file descriptor is its own handle; a copy is a new handle on the same queue.</summary>
        public static class NonTransparentBridgeChannel
        {
            public static IntPtr CopyChannel(IntPtr fd)
            {
                SimulatedChannel c = HardwareManagerWrapper.Find<SimulatedChannel>(fd);
                return c == null ? IntPtr.Zero : HardwareManagerWrapper.Register(c);
            }

            public static IntPtr Event(IntPtr channel)
            {
                SimulatedChannel c = HardwareManagerWrapper.Find<SimulatedChannel>(channel);
                return c == null ? IntPtr.Zero : c.HasData.SafeWaitHandle.DangerousGetHandle();
            }

            public static IntPtr Fd(IntPtr channel)
            {
                return channel;
            }

            public static IntPtr OverlapBuffer(IntPtr channel)
            {
                return IntPtr.Zero;
            }

            public static void CloseFdHandle(IntPtr channel)
            {
            }
        }

        private static SimulatedDevice Device(IntPtr device)
        {
            return HardwareManagerWrapper.Find<SimulatedDevice>(device);
        }

        private static SimulatedChannel Channel(IntPtr device, IntPtr channel)
        {
            SimulatedChannel c = HardwareManagerWrapper.Find<SimulatedChannel>(channel);
            return c != null && c.Device == Device(device) ? c : null;
        }

        private static uint RegisterKey(uint address, byte assemblyId)
        {
            return ((uint)assemblyId << 24) ^ address;
        }

        private static bool ReadWords(IntPtr device, int channel, UInt32 length, UInt32 timeout, out byte[] bytes)
        {
            bytes = new byte[length * 4];
            SimulatedDevice d = Device(device);
            if (d == null)
                return false;
            return d.GetChannel("data" + channel).Read(bytes, 0, bytes.Length, (int)Math.Min(timeout, int.MaxValue), true) == bytes.Length;
        }
    }
}
