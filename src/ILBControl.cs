/*
 * Runs the interrupt line (SRQ) handling for an ILB board. A background thread waits on
 * IlbSrqnLatch and raises SRQnInterrupt or LOUnlockAbort, while the public methods enable or
 * disable SRQ, sync or wait on the I/O stream, and program JTAG devices. Bind binds the three
 * latches that the thread started by Init then uses. Init and Shutdown move m_State between
 * Running, Shuttingdown and Undefined, and the thread loops only while it is Running. Code that
 * touches SRQ takes this object's monitor, which is reentrant, so nested calls on the same thread
 * do not block.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;             // CultureInfo

using Agilent.Common.CrossCutting.Infrastructure;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.RawHardware;

namespace HADS
{
    public class ILBControl : LogicalMeasHW
    {
        #region Constants
        /// <summary>
        /// Timeout value passed to the SRQ wait when no LO unlock abort is pending.
        /// </summary>
        private const int INFINITE_WAIT = -1;
        /// <summary>
        /// Timeout used while an LO unlock abort is pending, so the loop comes back to check
        /// bh.LOUnlockTimedOut() even without an SRQ.
        /// </summary>
        private const int LO_UNLOCK_WAIT = 700;
        private const UInt16 WBU_ILB_ID = 0x0D04;     // device ID embedded in EEE on WBUs
        private const UInt16 AGILENT_ID = 0x15AC;     // vendor ID on WBUs
        #endregion

        #region Data Members
        /// <summary>
        /// Assigned from outside; Bind binds all three before the queue thread uses them.
        /// </summary>
        public ManagedLatch IlbSrqnLatch;
        public ManagedLatch IlbSyncLatch;
        public ManagedLatch IlbWaitLatch;

        public event EventHandler SRQnInterrupt;
        public event EventHandler LOUnlockAbort;

        private Thread m_Thread;
        /// <summary>
        /// Loop flag read by the queue thread and also checked by AssemblyUpdate, which programs
        /// only while it is Running.
        /// </summary>
        private ThreadState m_State = ThreadState.Undefined;
        /// <summary>
        /// Milliseconds StopQueueThread waits for the thread to end on its own before interrupting
        /// it.
        /// </summary>
        private Int32 m_JoinWaitMs = 1000;
        #endregion

        #region Construction
        public ILBControl()
        {
            // A .NET thread can be started only once, so Init creates a fresh one for each start.
            m_Thread = new Thread(new ThreadStart(QueueOnInterrupt));
        }
        #endregion

        #region Public Methods
        public override void Bind(HardwareManager hardwareManager)
        {
            IlbSrqnLatch.Bind(hardwareManager);
            IlbSyncLatch.Bind(hardwareManager);
            IlbWaitLatch.Bind(hardwareManager);
        }

        public override void Init()
        {
            // A second Init while already Running does nothing. m_State is set to Running before
            // Start so the loop condition already holds when the new thread first checks it.
            if (m_Thread != null && m_State != ThreadState.Running)
            {
                m_Thread = new Thread(new ThreadStart(QueueOnInterrupt));
                m_Thread.Name = "SRQnInterrupt" + this.Suffix;
                m_Thread.Priority = ThreadPriority.Normal;
                m_Thread.CurrentCulture = new CultureInfo("en-US");
                m_State = ThreadState.Running;
                m_Thread.Start();
            }
        }

        public override void Shutdown()
        {
            // Order matters. The flag drops first so the loop ends after its current pass.
            // CancelInterruptQueue then aborts the pending SRQ wait so that pass can finish, and
            // only then is the thread joined. Resetting to Undefined lets a later Init start a
            // fresh thread. If cancel or join throws, the state stays Shuttingdown.
            if (m_Thread != null && m_State == ThreadState.Running)
            {
                m_State = ThreadState.Shuttingdown;
                CancelInterruptQueue();
                StopQueueThread();
                m_State = ThreadState.Undefined;
            }
        }

        /// <summary>
        /// Programs a JTAG device through JTAGIoPort while holding the monitor with SRQ disabled,
        /// then syncs I/O and re-enables SRQ. It does work only while the queue thread is Running;
        /// otherwise the code stays -1 and the method throws "Error Code: -1". A nonzero return
        /// from either programmer becomes an exception carrying that code; 0 returns normally.
        /// </summary>
        public void AssemblyUpdate(string sourceFile, ManagedEepromLatch JTAGIoPort, UpdateDevice deviceType, int numChainDevices, int deviceChainPosition)
        {
            int xsvfRetCode = -1;     // failure unless otherwise stated
            Monitor.Enter(this);

            if (this.m_State == ThreadState.Running)
            {
            try
                {
                    SRQDisable();
                    byte jtagEnbBits = 0x00;
                    // Writes the two bytes of a zero short to JTAGIoPort before the
                    // device-specific programming starts.
                    JTAGIoPort.Set(1, BitConverter.GetBytes((short)jtagEnbBits), 0);
                    UpdateDevice device = deviceType;
                    switch (device)
                    {
                        case UpdateDevice.PSoC3Flash:
                            PSoC3HexJtagParser psocHandler = new PSoC3HexJtagParser(JTAGIoPort);
                            xsvfRetCode = psocHandler.PsocJtagProgram(sourceFile, numChainDevices, deviceChainPosition);
                            psocHandler = null;
                            break;                          // end case PSoC3Flash
                        case UpdateDevice.XilinxPROM:
                            XsvfHandler handler = new XsvfHandler(sourceFile, JTAGIoPort);
                            xsvfRetCode = handler.XsvfExecute();
                            handler = null;
                            break;                          // end case Xilinx
                        default:
                            // Thrown inside the try, so the catch below still releases the monitor
                            // and restores SRQ.
                            throw new Exception("ILBControl.AssemblyUpdate() - Unsupported device type");
                    }
                    this.SyncIo();
                    this.SRQEnable();
                }
            catch (Exception error)
            {
                    // The monitor is released before SyncIo and SRQEnable; SRQEnable takes it
                    // again itself, and the caught exception is then rethrown.
                    Monitor.Exit(this);
                    SyncIo();
                    SRQEnable();
                    throw error;
                }
            }
            // Every path through this method reaches exactly one Monitor.Exit, matching the single
            // Enter at the top.
            if (xsvfRetCode != 0)
            {
                Monitor.Exit(this);
                string errorMsg = String.Format("ILBControl.AssemblyUpdate() - Error Code: {0}", xsvfRetCode.ToString());
                throw new Exception(errorMsg);
            }
            Monitor.Exit(this);
        }

        /// <summary>
        /// Defaults to Xilinx PROM programming with both chain values set to 0.
        /// </summary>
        public void AssemblyUpdate(string sourceFile, ManagedEepromLatch JTAGIoPort)
        {
            AssemblyUpdate(sourceFile, JTAGIoPort, UpdateDevice.XilinxPROM, 0, 0);
        }

        public bool JTAGcapable()
        {
            // Executing this control will only succeed if the driver has open handles by this instance of ILB code.
            // Only want to query ILB_n board's which are JTAG capable.
            // Allow the query for non-jtag capable boards to fail - since we only want to know if it's jtag capable
            // this is not an error.
            UIntToPciIds pciIds = new UIntToPciIds();
            try
            {
                if (IlbSyncLatch.Ctrl(
                    Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.SpieID, ref pciIds.LongField) != Agilent.Physics.RawHardware.NativeDefinitions.Win32ApiConstants.Error_Success)
                {
                    pciIds.LongField = 0;
                }
            }
            catch
            {
                pciIds.LongField = 0;
            }
            // The explicit layout makes VendorId the low two bytes of LongField and DeviceId the
            // high two on a little-endian host. A LongField of 0x0D0415AC therefore reads as
            // vendor 0x15AC and device 0x0D04 and returns true. Any failed query leaves 0 and
            // returns false.
            if (pciIds.VendorId == AGILENT_ID && pciIds.DeviceId == WBU_ILB_ID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes 1 through SpieLSRQSet under the monitor; SRQDisable writes 0 the same way.
        /// </summary>
        public void SRQEnable()
        {
            Monitor.Enter(this);
            try
            {
                    Int32 bit = 1;
                    IlbSrqnLatch.Ctrl(
                        Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.SpieLSRQSet, ref bit);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void SRQDisable()
        {
            Monitor.Enter(this);
            try
            {
                    Int32 bit = 0;
                    IlbSrqnLatch.Ctrl(
                        Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.SpieLSRQSet, ref bit);
            }
            finally { Monitor.Exit(this); }
        }

        public void FlushIo()
        {
            // Syncs only when the buffer query reports more than 0 entries.
            if (IlbSyncLatch.Ctrl(Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.IlbBufferQuery) > 0)
                SyncIo();
        }

        public void EnableBufferQueue()
        {
            IlbSyncLatch.Ctrl(Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.IlbBufferEnable);
        }

        public void DisableBufferQueue()
        {
            IlbSyncLatch.Ctrl(Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.IlbBufferDisable);
        } 

        /// <summary>
        /// A sync read that returns 0 counts as a failure. That exception, like any from Get, is
        /// wrapped in one outer exception with the original as its inner exception.
        /// </summary>
        public void SyncIo()
        {
            try
            {
                    Byte dummyData = 0;
                    IlbSyncLatch.Get(ref dummyData);                    
                    if (dummyData == 0)
                    {
                        throw new Exception("ILBControl.SyncIo() - IlbSyncLatch.Get() error");
                    }
            }
            catch (Exception error)
            {
                throw new Exception("ILBControl.SyncIo() - Exception occurred: ", error);
            }
        }

        /// <summary>
        /// Puts seconds into DoubleToUInt64.DoubleField and writes its UInt64Field to IlbWaitLatch;
        /// failures are wrapped the same way as in SyncIo.
        /// </summary>
        public void IoWait(double seconds)
        {
            try
            {
                    DoubleToUInt64 waitTiming = new DoubleToUInt64();
                    waitTiming.DoubleField = seconds;
                    IlbWaitLatch.Set(waitTiming.UInt64Field);
            }
            catch (Exception error)
            { throw new Exception("ILBControl.IoWait() - Exception occurred: ", error); }
        }

        /// <summary>
        /// Each pass picks a timeout, waits for an SRQ, and raises SRQnInterrupt if the wait
        /// returns Error_Success. It then raises LOUnlockAbort if bh.LOUnlockTimedOut() is true.
        /// Exceptions are reported as HADS_2008 and traced, and the loop continues, so a failure
        /// that keeps happening is reported once per pass.
        /// </summary>
        private void QueueOnInterrupt()
        {
            while (m_State == ThreadState.Running)
            {
                try
                {
                    int timeout;
                    if (bh.GetLOUnlockAbortPending())
                    {
                        timeout = LO_UNLOCK_WAIT;
                    }
                    else
                    {
                        timeout = INFINITE_WAIT;
                    }
                    if (IlbSrqnLatch.Ctrl(Agilent.Physics.RawHardware.NativeDefinitions.DeviceDriverControlCodes.SpieLSRQWait, ref timeout) ==
                             Agilent.Physics.RawHardware.NativeDefinitions.Win32ApiConstants.Error_Success)
                    {
                        FireIlbEvent(SRQnInterrupt);
                    }
                    if (bh.LOUnlockTimedOut())
                    {
                        FireIlbEvent(LOUnlockAbort);
                    }
                }
                catch (Exception error)
                {
                    insertError(ReportEnumType.HADS_2008, error.Message);
                    PhysicsTrace.Trace(TraceEventType.Critical, "ILBControl.QueueOnInterrupt() - Unhandled exception occurred: " +error.Message);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handlers run on the queue thread while it holds the monitor, so no event is delivered
        /// while another thread holds it through LockIlbThread, AssemblyUpdate or an SRQ change.
        /// </summary>
        private void FireIlbEvent(EventHandler eventHandler)
        {
            Monitor.Enter(this);
            try
            {
                FireEvent(eventHandler, this);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Disabling SRQ and sending AbortIoCtrl lets a blocked SRQ wait return. SRQDisable
        /// re-enters the monitor already held here, which Monitor allows on the same thread.
        /// </summary>
        private void CancelInterruptQueue()
        {
            Monitor.Enter(this);
            try
            {
                try
                {
                    this.SRQDisable();
                    IlbSrqnLatch.Ctrl(Agilent.Physics.RawHardware.NativeDefinitions.GlobalControlCodes.AbortIoCtrl);
                }
                catch (Exception error)
                {
                    throw new Exception("ILBControl.CancelInterruptQueue() - Unhandled exception: ", error);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        private void StopQueueThread()
        {
            try
            {
                if (m_Thread != null)
                {
                    // If the thread has not ended within m_JoinWaitMs, Interrupt wakes it from a
                    // blocking sleep, wait or join, and the second Join then waits without limit.
                    if (!m_Thread.Join(m_JoinWaitMs))
                    {
                        m_Thread.Interrupt();
                        m_Thread.Join();
                    }
                }
                else
                {
                    throw new Exception("ILBControl.StopQueueThread() - SRQ_n thread is null");
                }
            }
            catch (Exception error)
            {
                throw new Exception("ILBControl.StopQueueThread() - Unhandled exception: ", error);
            }
        }

        /// <summary>
        /// Lets callers hold the same monitor as the SRQ and event code. Calls with true and false
        /// must be paired on the same thread, because Monitor.Exit from a thread that does not own
        /// the monitor throws SynchronizationLockException.
        /// </summary>
        public void LockIlbThread(bool lockState)
        {
            if (lockState)
            {
                Monitor.Enter(this);
            }
            else
            {
                Monitor.Exit(this);
            }
        }
        #endregion

        #region Private Types
        // Converts the queried UInt32 into Vendor and Device Id's
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        private class UIntToPciIds
        {
            [FieldOffset(0)]
            public UInt32 LongField;
            [FieldOffset(0)]
            public UInt16 VendorId;
            [FieldOffset(2)]
            public UInt16 DeviceId;
        }

        /// <summary>
        /// This nested enum hides System.Threading.ThreadState inside the class, so ThreadState
        /// here always means these three values.
        /// </summary>
        private enum ThreadState
        {
            Undefined,
            Shuttingdown,
            Running
        }
        #endregion

    }
}
