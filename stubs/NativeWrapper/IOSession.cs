// Stand-in for the native I/O wrapper's driver session (outside HADS). It opens a device extension
// of the simulated device by its driver path (HardwareManagerWrapper.GetDevicePathName), by that path
// without its \\.\ prefix, or by its device name and suffix; the bind control names the channel that
// reads and writes then go to, the DMA-channel control picks channel "dma<n>", and the interrupt
// control reads one event word from channel "interrupt", or, asked to wait for interrupt bits, is
// pending with its event already set (a simulated board takes no time; a board whose trigger drives
// another's external trigger input sends it a trigger). The wideband IF board's
// completion-message control is pending with its
// event already set (the simulated board has finished), hands back the exit status last kept under
// it on the device (DeviceControl in-buffer) and completes when EndIO wakes on that event. A path
// that names no device but a local file opens that file for Read; a session can also be opened on
// a bridge channel's file descriptor. A write completes at once; a read completes at once when
// bytes are waiting, else it stays pending until EndIO sees data, one of the extra wait handles, or
// the timeout. A transfer begun with an OverlapInfoBase is kept there, so EndIO can finish it by
// that overlap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using HADS;
using Native = Agilent.Physics.RawHardware.NativeDefinitions;

namespace NativeWrapper
{
    public class IOSession : IDisposable
    {
        private readonly SimulatedDevice m_Device;
        private readonly FileStream m_File;
        private SimulatedChannel m_Channel;
        private IOResult m_Pending;
        private readonly List<IOResult> m_Controls = new List<IOResult>();
        private int m_LastError;

        /// <summary>The device the session is open on; null for a local file.</summary>
        internal SimulatedDevice Device
        {
            get { return m_Device; }
        }

        public IOSession(string pathName, FileAccess access, FileShare share, bool overlapped)
        {
            m_Device = HADS.HardwareManagerWrapper.FindDevice(pathName);
            if (m_Device == null && pathName != null && !pathName.StartsWith(@"\\.\"))
                m_Device = HADS.HardwareManagerWrapper.FindDevice(@"\\.\" + pathName);
            if (m_Device == null && pathName != null && File.Exists(pathName))
                m_File = new FileStream(pathName, FileMode.Open, access, share);
            else if (m_Device == null)
                throw new IOException("IOSession: cannot open " + pathName);
        }

        /// <summary>Opens a session on an open bridge channel, by its file descriptor.</summary>
        public IOSession(IntPtr fileHandle, bool overlapped)
        {
            m_Channel = HADS.HardwareManagerWrapper.Find<SimulatedChannel>(fileHandle);
            if (m_Channel == null)
                throw new IOException("IOSession: invalid handle");
            m_Device = m_Channel.Device;
        }

        /// <summary>A synchronous read of up to count bytes from the file (or the channel); 0 bytes at the end.</summary>
        public IOResult Read(SafePinnedObject buffer, int count)
        {
            IOResult result = new IOResult { Completed = true, CompletedSynchronously = true };
            byte[] bytes = new byte[Math.Min(count, Buffer.ByteLength(buffer.Target) - buffer.ByteOffset)];
            int taken = m_File != null ? m_File.Read(bytes, 0, bytes.Length) : m_Channel.Take(bytes, 0, bytes.Length);
            Buffer.BlockCopy(bytes, 0, buffer.Target, buffer.ByteOffset, taken);
            result.NumBytesTransferred = (uint)taken;
            return result;
        }

        /// <summary>Opens the device extension of that name and suffix.</summary>
        public IOSession(string deviceName, string suffix)
            : this(HADS.HardwareManagerWrapper.GetDevicePathName(deviceName, suffix), FileAccess.ReadWrite, FileShare.ReadWrite, true)
        {
        }

        /// <summary>The error of the last transfer that GetResult found failed.</summary>
        public int GetLastError()
        {
            return m_LastError;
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
            else if (controlCode == Native.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Dma_Channel && inBuffer != null && inBuffer.Value is uint)
            {
                m_Channel = m_Device.GetChannel("dma" + (uint)inBuffer.Value);
            }
            else if (controlCode == Native.DeviceDriverControlCodes.Feldspar_Wbdif_Ioctrl_Get_Iob_Message && outBuffer != null && outBuffer.Value is int)
            {
                uint[] status;
                lock (m_Device.Controls)
                    m_Device.Controls.TryGetValue((uint)controlCode, out status);
                System.Runtime.CompilerServices.Unsafe.Unbox<int>(outBuffer.Value) = status == null || status.Length == 0 ? 0 : (int)status[0];
                IOResult message = new IOResult();
                ((ManualResetEvent)message.AsyncWaitHandle).Set();
                lock (m_Controls)
                    m_Controls.Add(message);
                return Keep(message, overlap);
            }
            else if (controlCode == Native.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal && outBuffer != null && outBuffer.Target != null)
            {
                return Begin(m_Device.GetChannel("interrupt"), new IOResult { PendingBuffer = outBuffer, PendingCount = 4 }, overlap);
            }
            else if (controlCode == Native.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal && inBuffer != null && inBuffer.Value is uint)
            {
                // A wait for interrupt bits: the simulated board has no time to take, so the
                // interrupt is raised as soon as it is armed, and a trigger board's trigger goes out.
                if (m_Device != null)
                    m_Device.Trigger();
                IOResult signal = new IOResult();
                ((ManualResetEvent)signal.AsyncWaitHandle).Set();
                return Keep(signal, overlap);
            }
            else
            {
                result.ErrorCode = 1; // ERROR_INVALID_FUNCTION
            }
            result.CompletedSynchronously = result.ErrorCode == 0;
            return Keep(result, overlap);
        }

        public IOResult BeginWrite(SafePinnedObject buffer, uint count, object overlap)
        {
            IOResult result = new IOResult { Completed = true };
            if (m_Channel == null)
            {
                result.ErrorCode = 6; // ERROR_INVALID_HANDLE
                return result;
            }
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(buffer.Target, buffer.ByteOffset, bytes, 0, (int)count);
            m_Channel.Write(bytes, 0, (int)count);
            result.NumBytesTransferred = count;
            result.CompletedSynchronously = true;
            return Keep(result, overlap);
        }

        public IOResult BeginRead(SafePinnedObject buffer, uint count, object overlap)
        {
            return Begin(m_Channel, new IOResult { PendingBuffer = buffer, PendingCount = count }, overlap);
        }

        /// <summary>A read into unmanaged memory the caller owns.</summary>
        public IOResult BeginRead(IntPtr buffer, uint count, object overlap)
        {
            return Begin(m_Channel, new IOResult { PendingPointer = buffer, PendingCount = count }, overlap);
        }

        /// <summary>Waits for the transfer last begun with this overlap, as EndIO does for its result.</summary>
        public int EndIO(OverlapInfoBase overlap, List<WaitHandle> waitHandles, int timeoutMs)
        {
            return overlap.Result == null ? Native.Win32ApiConstants.WaitObject_0 : EndIO(overlap.Result, waitHandles, timeoutMs);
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
            handles.Add(result.Channel != null ? result.Channel.HasData : result.AsyncWaitHandle);
            if (waitHandles != null)
                handles.AddRange(waitHandles);
            int which = WaitHandle.WaitAny(handles.ToArray(), timeoutMs);
            if (which == WaitHandle.WaitTimeout)
                return Native.Win32ApiConstants.WaitTimeout;
            if (which == 0 && result.Channel == null)
                result.Completed = true;
            else if (which == 0)
                Complete(result);
            else
                lock (m_Controls)
                    foreach (IOResult control in m_Controls.ToArray())
                        if (control.AsyncWaitHandle == handles[which])
                        {
                            control.Completed = true;
                            m_Controls.Remove(control);
                        }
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
                pending.Signal();
            }
            return true;
        }

        public bool GetResult(IOResult result, out uint numTransferred)
        {
            numTransferred = result.NumBytesTransferred;
            bool ok = result.Completed && result.ErrorCode == 0;
            if (!ok)
                m_LastError = result.Completed ? result.ErrorCode : Native.Win32ApiConstants.Error_Io_Incomplete;
            return ok;
        }

        public void Dispose()
        {
            CancelIO();
            if (m_File != null)
                m_File.Dispose();
        }

        /// <summary>Starts a read from the channel: at once when bytes wait, else pending.</summary>
        private IOResult Begin(SimulatedChannel channel, IOResult result, object overlap)
        {
            result.Channel = channel;
            if (channel == null)
            {
                result.Completed = true;
                result.ErrorCode = 6; // ERROR_INVALID_HANDLE
            }
            else if (channel.Available > 0)
            {
                Complete(result);
                result.CompletedSynchronously = true;
            }
            else
            {
                m_Pending = result;
            }
            return Keep(result, overlap);
        }

        private static IOResult Keep(IOResult result, object overlap)
        {
            OverlapInfoBase info = overlap as OverlapInfoBase;
            if (info != null)
                info.Result = result;
            return result;
        }

        private void Complete(IOResult result)
        {
            SafePinnedObject buffer = result.PendingBuffer;
            if (buffer != null)
            {
                byte[] bytes = new byte[Math.Min(result.PendingCount, Buffer.ByteLength(buffer.Target) - buffer.ByteOffset)];
                int taken = result.Channel.Take(bytes, 0, bytes.Length);
                Buffer.BlockCopy(bytes, 0, buffer.Target, buffer.ByteOffset, taken);
                result.NumBytesTransferred = (uint)taken;
            }
            else
            {
                byte[] bytes = new byte[result.PendingCount];
                int taken = result.Channel.Take(bytes, 0, bytes.Length);
                Marshal.Copy(bytes, 0, result.PendingPointer, taken);
                result.NumBytesTransferred = (uint)taken;
            }
            result.Completed = true;
            result.Signal();
            if (m_Pending == result)
                m_Pending = null;
        }
    }
}
