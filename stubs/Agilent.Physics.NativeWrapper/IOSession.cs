// Stand-in for the native I/O wrapper's driver session (outside HADS), as the DMA driver opens it
// by its driver name: a device extension of the simulated device (stubs/HADS), named
// [\\.\]Name_suffix. The device's registers are its capture memory, one 32-bit word per 4-byte
// address from 0. A simulated capture takes no time, so an interrupt signal asked for is raised
// as soon as it is armed, and a read finds its data at once: EndIO copies the words from address
// 0 on into the caller's buffer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HADS;
using Native = Agilent.Physics.RawHardware.NativeDefinitions;

namespace Agilent.Physics.NativeWrapper
{
    public class IOSession : IDisposable
    {
        private readonly SimulatedDevice m_Device;
        private readonly List<IOResult> m_Pending = new List<IOResult>();
        private int m_LastError;

        public IOSession(string driverName, FileAccess access, FileShare share, bool overlapped)
        {
            string name = driverName.StartsWith(@"\\.\") ? driverName.Substring(4) : driverName;
            m_Device = HADS.HardwareManagerWrapper.Find<SimulatedDevice>(HADS.HardwareManagerWrapper.GetDeviceExtensionPointer(name, ""));
            if (m_Device == null)
                throw new IOException("IOSession: cannot open " + driverName);
        }

        /// <summary>The interrupt signal control waits for the interrupt bits of the in-buffer.</summary>
        public IOResult BeginControl(int controlCode, SafePinnedObject inBuffer, SafePinnedObject outBuffer, object overlap)
        {
            IOResult result = new IOResult();
            if (controlCode != Native.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal)
            {
                result.Completed = true;
                result.ErrorCode = 1; // ERROR_INVALID_FUNCTION
                m_LastError = result.ErrorCode;
                return result;
            }
            Queue(result);
            result.Done.Set();
            return result;
        }

        /// <summary>Reads count bytes of capture memory into the buffer (an int array and its offset).</summary>
        public IOResult BeginRead(SafePinnedObject buffer, uint count, object overlap)
        {
            IOResult result = new IOResult { Buffer = buffer, Count = count };
            Queue(result);
            result.Done.Set();
            return result;
        }

        /// <summary>
        /// Waits for a pending request: WaitObject_0 when it completed, WaitObject_0 + 1 + i when
        /// waitHandles[i] was set first, WaitTimeout after timeoutMs.
        /// </summary>
        public int EndIO(IOResult result, List<WaitHandle> waitHandles, int timeoutMs)
        {
            List<WaitHandle> handles = new List<WaitHandle>();
            handles.Add(result.Done);
            if (waitHandles != null)
                handles.AddRange(waitHandles);
            int which = WaitHandle.WaitAny(handles.ToArray(), timeoutMs);
            if (which == WaitHandle.WaitTimeout)
                return Native.Win32ApiConstants.WaitTimeout;
            if (which == 0)
                Complete(result);
            return Native.Win32ApiConstants.WaitObject_0 + which;
        }

        /// <summary>Ends every pending request as aborted.</summary>
        public bool CancelIO()
        {
            lock (m_Pending)
            {
                foreach (IOResult pending in m_Pending)
                {
                    pending.Completed = true;
                    pending.ErrorCode = Native.Win32ApiConstants.Error_Operation_Aborted;
                    pending.Done.Set();
                }
                m_Pending.Clear();
            }
            return true;
        }

        public int GetLastError()
        {
            return m_LastError;
        }

        public void Dispose()
        {
            CancelIO();
        }

        private void Queue(IOResult result)
        {
            lock (m_Pending)
                m_Pending.Add(result);
        }

        private void Complete(IOResult result)
        {
            lock (m_Pending)
            {
                if (result.Completed)
                    return;
                int[] words = result.Buffer == null ? null : result.Buffer.Target as int[];
                if (words != null)
                {
                    uint n = Math.Min(result.Count / sizeof(int), (uint)(words.Length - result.Buffer.Offset));
                    for (uint i = 0; i < n; i++)
                        words[result.Buffer.Offset + i] = (int)m_Device.Read(i * sizeof(int));
                    result.NumBytesTransferred = n * sizeof(int);
                }
                result.Completed = true;
                m_Pending.Remove(result);
            }
        }
    }
}
