/*
 * Wraps a native non-transparent bridge device handle, the inherited m_UnmanagedPtr, and passes it
 * as the first argument to static calls on NonTransparentBridgeDeviceInfoWrapper. Those calls
 * cover register and EEPROM access, data reads and writes, and channel control. Channel objects
 * come from GetChannel or OpenNewChannel and wrap a second native pointer, which the channel-based
 * calls send alongside the device handle. Most results are the wrapper's bool returned as is. The
 * only logic added here packs and unpacks 32-bit masks as four bytes.
 */
using System;

namespace HADS
{
    public class ManagedNonTransparentBridgeDeviceInfo : ManagedDeviceInfo
    {
        /// <summary>
        /// Hands an existing native device pointer to the base constructor.
        /// </summary>
        public ManagedNonTransparentBridgeDeviceInfo(IntPtr unmanagedPtrIn)
            : base(unmanagedPtrIn)
        {
        }

        /// <summary>
        /// Hands the device name and suffix to the base constructor instead of a pointer.
        /// </summary>
        public ManagedNonTransparentBridgeDeviceInfo(string deviceName, string suffix): base(deviceName, suffix)
        {
        }

        /// <summary>
        /// Queried from the native side on every read; nothing is cached here.
        /// </summary>
        public bool Bound { 
            get { return NonTransparentBridgeDeviceInfoWrapper.IsBound(m_UnmanagedPtr); }
        }
        /// <summary>
        /// Register writes and reads pass regAddress, assemblyId, the buffer and numBytes straight
        /// to the native layer.
        /// </summary>
        public bool WriteRegisters(uint regAddress, byte assemblyId, sbyte[] data, uint numBytes)
        {
            return NonTransparentBridgeDeviceInfoWrapper.WriteRegisters(m_UnmanagedPtr, regAddress, assemblyId, data, numBytes);
        }
        public bool ReadRegisters(uint regAddress, byte assemblyId, sbyte[] data, uint numBytes)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadRegisters(m_UnmanagedPtr, regAddress, assemblyId, data, numBytes);
        }
        /// <summary>
        /// EEPROM calls take count first, then the buffer and the offset to start at.
        /// </summary>
        public bool WriteEeprom(int count, byte[] buffer, int startOffset)
        {
            return NonTransparentBridgeDeviceInfoWrapper.WriteEeprom(m_UnmanagedPtr, count, buffer, startOffset);
        }
        public bool ReadEeprom(int count, byte[] buffer, int startOffset)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadEeprom(m_UnmanagedPtr, count, buffer, startOffset);
        }
        public bool Wait(UInt32 microSeconds)
        {
            return NonTransparentBridgeDeviceInfoWrapper.Wait(m_UnmanagedPtr, microSeconds);
        }
        /// <summary>
        /// bufferOffset defaults to 0 and is cast to uint before it is passed ahead of length. In
        /// the default unchecked context a negative offset such as -1 becomes 4294967295.
        /// </summary>
        public bool ReadData(int channel, Int32[] dataBuffer, UInt32 length, UInt32 timeout, IntPtr abortHandle, int bufferOffset = 0)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadData(m_UnmanagedPtr, channel, dataBuffer, (uint)bufferOffset, length, timeout, abortHandle);
        }
        /// <summary>
        /// The native offset is the segment's Offset plus extraBufferOffset, applied to the backing
        /// array. For example, a segment starting at element 100 with an extra offset of 4 reads
        /// into element 104 of dataBuffer.Array.
        /// </summary>
        public bool ReadData(int channel, ArraySegment<Int32> dataBuffer, UInt32 length, UInt32 timeout, IntPtr abortHandle, int extraBufferOffset = 0)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadData(m_UnmanagedPtr, channel, dataBuffer.Array, (uint)(dataBuffer.Offset + extraBufferOffset), length, timeout, abortHandle);
        }
        /// <summary>
        /// Reads into memory the caller owns through a raw pointer, so there is no offset argument
        /// here.
        /// </summary>
        public bool ReadData(int channel, IntPtr dataBufferPointer, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadData(m_UnmanagedPtr, channel, dataBufferPointer, length, timeout, abortHandle);
        }

        /// <summary>
        /// Takes the same channel, timeout and abort handle as ReadData.
        /// </summary>
        public bool FlushData(int channel, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.FlushData(m_UnmanagedPtr, channel, length, timeout, abortHandle);
        }

        /// <summary>
        /// Unlike its neighbours, returns a native count rather than a bool.
        /// </summary>
        public UInt32 DataAvail(int channel, UInt32 timeout, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.DataAvail(m_UnmanagedPtr, channel, timeout, abortHandle);
        }

        /// <summary>
        /// Takes no channel or offset, unlike ReadData.
        /// </summary>
        public bool WriteData(Int32[] dataBuffer, UInt32 length, UInt32 timeout, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.WriteData(m_UnmanagedPtr, dataBuffer, length, timeout, abortHandle);
        }

        public bool Ping(UInt32 timeout)
        {
            return NonTransparentBridgeDeviceInfoWrapper.Ping(m_UnmanagedPtr, timeout);
        }

        public void ResyncChannel()
        {
            NonTransparentBridgeDeviceInfoWrapper.ResyncChannel(m_UnmanagedPtr);
        }

        /// <summary>
        /// Each call wraps the returned pointer in a new managed channel object; disposing that
        /// object calls CloseFdHandle on the pointer.
        /// </summary>
        public NonTransparentBridgeChannel GetChannel()
        {
            IntPtr tempPointer = NonTransparentBridgeDeviceInfoWrapper.GetChannel(m_UnmanagedPtr);
            NonTransparentBridgeChannel returnable = new NonTransparentBridgeChannel(tempPointer);
            return returnable;
        }
        /// <summary>
        /// Opens a channel by name given as a string; the next overload takes the name as a raw
        /// sbyte array.
        /// </summary>
        public NonTransparentBridgeChannel OpenNewChannel(string channelName)
        {
            IntPtr tempPointer = NonTransparentBridgeDeviceInfoWrapper.OpenNewChannel(m_UnmanagedPtr, channelName);
            NonTransparentBridgeChannel returnable = new NonTransparentBridgeChannel(tempPointer);
            return returnable;
        }

        public NonTransparentBridgeChannel OpenNewChannel(sbyte[] channelName)
        {
            IntPtr tempPointer = NonTransparentBridgeDeviceInfoWrapper.OpenNewChannel(m_UnmanagedPtr, channelName);
            NonTransparentBridgeChannel returnable = new NonTransparentBridgeChannel(tempPointer);
            return returnable;
        }

        /// <summary>
        /// fill defaults to true and is forwarded unchanged together with the channel's native
        /// pointer.
        /// </summary>
        public bool ReadFromDevice(NonTransparentBridgeChannel channel, sbyte[] buffer, int numBytes, int timeOut, IntPtr abortHandle, bool fill = true)
        {
            return NonTransparentBridgeDeviceInfoWrapper.ReadFromDevice(m_UnmanagedPtr, channel.UnmanagedPtr, buffer, numBytes, timeOut, abortHandle, fill);
        }

        /// <summary>
        /// Reads four bytes and assembles them low byte first, so a buffer of 01 02 03 04 gives
        /// mask 0x04030201. Each sbyte is cast to byte first so a negative byte such as -1 adds
        /// 0xFF in its place instead of sign-extending into the higher bits. mask is assigned even
        /// when the read returns false.
        /// </summary>
        public bool ReadFromDevice(NonTransparentBridgeChannel channel, ref int mask, int timeOut, IntPtr abortHandle, bool fill = true)
        {
            sbyte[] buffer = new sbyte[4];
            bool returnable = ReadFromDevice(channel, buffer, 4, timeOut, abortHandle, fill);
            mask = ((byte)(buffer[0]) | ((byte)(buffer[1]) << 8) | ((byte)(buffer[2]) << 16) | ((byte)(buffer[3]) << 24));
            return returnable;
        }

        public bool WriteToDevice(NonTransparentBridgeChannel channel, sbyte[] buffer, int numBytes, int timeOut, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.WriteToDevice(m_UnmanagedPtr, channel.UnmanagedPtr, buffer, numBytes, timeOut, abortHandle);
        }

        /// <summary>
        /// Splits mask low byte first, the mirror of the ReadFromDevice mask overload, so
        /// 0x04030201 is sent as 01 02 03 04.
        /// </summary>
        public bool WriteToDevice(NonTransparentBridgeChannel channel, int mask, int timeOut, IntPtr abortHandle)
        {
            sbyte[] buffer = new sbyte[] { (sbyte)((mask) & 0xff), (sbyte)((mask >> 8) & 0xff), (sbyte)((mask >> 16) & 0xff), (sbyte)((mask >> 24) & 0xff) };
            return WriteToDevice(channel, buffer, 4, timeOut, abortHandle);
        }

        /// <summary>
        /// bytesReturned is filled by the native call through ref; the buffer sizes go through
        /// unchanged.
        /// </summary>
        public bool DeviceControl(NonTransparentBridgeChannel channel, uint ioctl, uint[] inBuffer, uint inBufSize, uint[] outBuffer, uint outBufSize, ref uint bytesReturned, int timeOut, IntPtr abortHandle)
        {
            return NonTransparentBridgeDeviceInfoWrapper.DeviceControl(m_UnmanagedPtr, channel.UnmanagedPtr, ioctl, inBuffer, inBufSize, outBuffer, outBufSize, ref bytesReturned, timeOut, abortHandle);
        }

        /// <summary>
        /// Sends a single uint message on the channel with a timeout and no abort handle.
        /// </summary>
        public bool WriteIobToDevice(NonTransparentBridgeChannel channel, uint message, int timeOut)
        {
            return NonTransparentBridgeDeviceInfoWrapper.WriteIOBToDevice(m_UnmanagedPtr, channel.UnmanagedPtr, message, timeOut);
        }

        public bool DrainChannel(NonTransparentBridgeChannel channel)
        {
            return NonTransparentBridgeDeviceInfoWrapper.DrainChannel(m_UnmanagedPtr, channel.UnmanagedPtr);
        }

        public string GetPathname()
        {
            return NonTransparentBridgeDeviceInfoWrapper.GetPathname(m_UnmanagedPtr);
        }

        public void SetAbortDelay(int msDelay)
        {
            NonTransparentBridgeDeviceInfoWrapper.SetAbortDelay(m_UnmanagedPtr, msDelay);
        }

        /// <summary>
        /// Owns one native channel pointer for as long as the object lives. Calls on the device
        /// class read that pointer through UnmanagedPtr.
        /// </summary>
        public class NonTransparentBridgeChannel : IDisposable
        {
            protected IntPtr m_UnmanagedPtr; 
            internal NonTransparentBridgeChannel(IntPtr pointer)
            {
                m_UnmanagedPtr = pointer;
            }

            private bool m_disposed = false;

            /// <summary>
            /// Copies from the Fd() handle rather than from m_UnmanagedPtr, and wraps the result in
            /// a separate channel object that must be disposed on its own.
            /// </summary>
            public NonTransparentBridgeChannel CopyChannel()
            {
                NonTransparentBridgeChannel returnable = new NonTransparentBridgeChannel(NonTransparentBridgeDeviceInfoWrapper.NonTransparentBridgeChannel.CopyChannel(Fd()));
                return returnable;
            }
            public IntPtr Event()
            {
                return NonTransparentBridgeDeviceInfoWrapper.NonTransparentBridgeChannel.Event(m_UnmanagedPtr);
            }
            public IntPtr Fd()
            {
                return NonTransparentBridgeDeviceInfoWrapper.NonTransparentBridgeChannel.Fd(m_UnmanagedPtr);
            }
            public IntPtr OverlapBuffer()
            {
                return NonTransparentBridgeDeviceInfoWrapper.NonTransparentBridgeChannel.OverlapBuffer(m_UnmanagedPtr);
            }

            /// <summary>
            /// m_disposed is set before CloseFdHandle runs, so a repeat call does nothing, even if
            /// the first close threw.
            /// </summary>
            public void Dispose()
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    NonTransparentBridgeDeviceInfoWrapper.NonTransparentBridgeChannel.CloseFdHandle(m_UnmanagedPtr);
                    GC.SuppressFinalize(this);
                }
            }


            internal IntPtr UnmanagedPtr {
                get { return m_UnmanagedPtr; }
            }
        }
    }
}
