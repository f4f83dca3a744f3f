// Stand-in for the native I/O wrapper's driver session (outside HADS). It opens a device extension
// of the simulated device by its driver path (HardwareManagerWrapper.GetDevicePathName); the bind
// control names the channel that reads and writes then go to. A write completes at once; a read
// completes at once when bytes are waiting, else it stays pending until EndIO sees data, one of
// the extra wait handles, or the timeout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using HADS;
using Native = Agilent.Physics.RawHardware.NativeDefinitions;

namespace NativeWrapper
{
    public class IOSession : IDisposable
    {
        private readonly SimulatedDevice m_Device;
        private SimulatedChannel m_Channel;
        private IOResult m_Pending;

        public IOSession(string pathName, FileAccess access, FileShare share, bool overlapped)
        {
            m_Device = HADS.HardwareManagerWrapper.FindDevice(pathName);
            if (m_Device == null)
                throw new IOException("IOSession: cannot open " + pathName);
        }

        /// <summary>The bind control takes the channel name from the in-buffer (ASCII, zero-ended).</summary>
        public IOResult BeginControl(int controlCode, SafePinnedObject inBuffer, SafePinnedObject outBuffer, object overlap)
        {
            IOResult result = new IOResult { Completed = true };
            byte[] name = inBuffer == null ? null : inBuffer.Target as byte[];
            if (controlCode == Native.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_WBDIF_Bind && name != null)
            {
                int end = Array.IndexOf(name, (byte)0);
                m_Channel = m_Device.GetChannel(Encoding.ASCII.GetString(name, 0, end < 0 ? name.Length : end));
            }
            else
            {
                result.ErrorCode = 1; // ERROR_INVALID_FUNCTION
            }
            return result;
        }

        public IOResult BeginWrite(SafePinnedObject buffer, uint count, object overlap)
        {
            IOResult result = new IOResult { Completed = true };
            if (m_Channel == null)
            {
                result.ErrorCode = 6; // ERROR_INVALID_HANDLE
                return result;
            }
            m_Channel.Write((byte[])buffer.Target, buffer.ByteOffset, (int)count);
            result.NumBytesTransferred = count;
            return result;
        }

        public IOResult BeginRead(SafePinnedObject buffer, uint count, object overlap)
        {
            IOResult result = new IOResult { PendingBuffer = buffer, PendingCount = count };
            if (m_Channel == null)
            {
                result.Completed = true;
                result.ErrorCode = 6; // ERROR_INVALID_HANDLE
            }
            else if (m_Channel.Available > 0)
            {
                Complete(result);
            }
            else
            {
                m_Pending = result;
            }
            return result;
        }

        /// <summary>
        /// Waits for a pending transfer: WaitObject_0 when it completed, WaitObject_0 + 1 + i when
        /// waitHandles[i] was set first, WaitTimeout after timeoutMs.
        /// </summary>
        public int EndIO(IOResult result, List<WaitHandle> waitHandles, int timeoutMs)
        {
            if (result.Completed)
                return Native.Win32ApiConstants.WaitObject_0;
            List<WaitHandle> handles = new List<WaitHandle>();
            handles.Add(m_Channel.HasData);
            if (waitHandles != null)
                handles.AddRange(waitHandles);
            int which = WaitHandle.WaitAny(handles.ToArray(), timeoutMs);
            if (which == WaitHandle.WaitTimeout)
                return Native.Win32ApiConstants.WaitTimeout;
            if (which == 0)
                Complete(result);
            return Native.Win32ApiConstants.WaitObject_0 + which;
        }

        /// <summary>Ends the pending transfer as aborted.</summary>
        public bool CancelIO()
        {
            IOResult pending = m_Pending;
            m_Pending = null;
            if (pending != null && !pending.Completed)
            {
                pending.Completed = true;
                pending.ErrorCode = Native.Win32ApiConstants.Error_Operation_Aborted;
            }
            return true;
        }

        public bool GetResult(IOResult result, out uint numTransferred)
        {
            numTransferred = result.NumBytesTransferred;
            return result.Completed && result.ErrorCode == 0;
        }

        public void Dispose()
        {
            CancelIO();
        }

        private void Complete(IOResult result)
        {
            SafePinnedObject buffer = result.PendingBuffer;
            result.NumBytesTransferred = (uint)m_Channel.Take((byte[])buffer.Target, buffer.ByteOffset, (int)result.PendingCount);
            result.Completed = true;
            if (m_Pending == result)
                m_Pending = null;
        }
    }
}
