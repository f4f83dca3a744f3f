/*
 * Moves buffers of 32-bit words between host memory and a PCI device through asynchronous driver
 * calls on a shared session. Each FIFO read or write first selects a DMA channel with a control
 * call, then starts the transfer on the same overlapped context. When that context asks for it,
 * the call waits for completion against the abort event of the current abort handler. A Mutex
 * serialises the reads, writes, PostAcqCleanup and the context swap in WaitForEvent, and every
 * path that takes an abort event releases it in a finally block. Callers can substitute their own
 * read, write and event contexts; a context that does not wait for completion leaves its transfer
 * running, to be finished with the WaitFor…OverlapDone methods and PostAcqCleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using NativeWrapper;
using NativeDefinitions;
using Agilent.CommonBaseband.HWControl;


namespace HADS
{
    public class FeldsparDirectDriverPort : DriverPort
    {
        /// <summary>
        /// CTOR
        /// </summary>
        public FeldsparDirectDriverPort ()
        {
            // Targets built with first argument 1 identify the write FIFO and the two read
            // channels. ConfigureForSource rebuilds all three with 3, and the FIFO checks and the
            // channel choice in ReadFifo compare against whichever values are current.
            m_dataMaskWrite = Port.BuildTarget(1, 0x1, 0);
            m_dataMaskChA = Port.BuildTarget(1, 0x2, 0);
            m_dataMaskChB = Port.BuildTarget(1, 0x3, 0);


            // Each context starts as its default. The Set...OverlapInfo methods can swap in a
            // caller's context and fall back to these defaults.
            m_DefaultWriteFifoContext = new OverlapInfo<int>();
            m_WriteFifoContext = m_DefaultWriteFifoContext;
            m_DefaultReadFifoContext = new OverlapInfo<int>();
            m_ReadFifoContext = m_DefaultReadFifoContext;
            m_DefaultEventContext = new OverlapInfo<int>();
            m_EventContext = m_DefaultEventContext;
        }

        #region IDriverPort Members

        /// <summary>
        /// Device info is neither stored nor reported; GetDeviceInfo returns null.
        /// </summary>
        public override void SetDeviceInfo(ManagedDeviceInfo devInfoIn)
        {
        }

        public override ManagedDeviceInfo GetDeviceInfo()
        {
            return null;
        }

        public override void ReadFifo(uint target, int length, int[] data, int offset)
        {
            // A zero timeout becomes an infinite wait in the raw read, because only positive
            // timeouts reach EndIO unchanged. With no abort handler set, this read waits until the
            // DMA completes.
            ReadFifo(target, length, data, offset, 0, null);
        }

        public override void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            // Pins the caller's array from offset on before the mutex is taken. The raw read's
            // finally block unpins it only when the context waits for completion; otherwise
            // PostAcqCleanup does.
            m_ReadFifoContext.SetupBuffer(data, offset);
            SafePinnedObject pinnedData = m_ReadFifoContext.PinnedDataBuffer;

            ReadFifo(target, length, pinnedData, msTimeout, abortEvent);
        }

        public override void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent)
        {
            // Let's not mess with this in the gauss box.
        }

        public override UInt32 CheckFifo(uint target, int msTimeout, WaitHandle abortEvent)
        {
            // As with FlushFifo, the direct port keeps no FIFO count, so it reports none waiting.
            return 0;
        }
        #endregion

        #region IDriverPortRawAccess Members
        /// <summary>
        /// Reads length 32-bit words into an already pinned buffer, asking for length * 4 bytes,
        /// e.g. 256 words ask for 1024 bytes. Channel 3 is used only when target matches the
        /// channel B mask; every other target, including channel A and the write mask, uses channel
        /// 2.
        /// </summary>
        public void ReadFifo(uint target, int length, SafePinnedObject data, int msTimeout, WaitHandle abortEvent)
        {
            uint dmaChannel = 2;
            if (target == m_dataMaskChB)
            {
                dmaChannel = 3;
            }
            
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            bool abortRequest = false;
            try
            {
                // Held for the whole transfer, including the DMA channel setup, so the channel
                // selection and the read that follows cannot interleave with another read, write
                // or PostAcqCleanup.
                Mutex.WaitOne();

                if (null != m_currentAbortHandler)
                {
                    // The abort event is acquired before anything reaches the driver and released
                    // in finally. If the handler reports that an abort is already requested, the
                    // read returns without touching the device.
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortRequest));
                }

                if (abortRequest)
                    return;

                // Set up the DMA channel
                if (!SetDmaChannel(dmaChannel, m_ReadFifoContext, msTimeout))
                {
                    return;
                }
                // SetDmaChannel has just run a control call through this same context, so its
                // overlapped state is cleared again before the read reuses it.
                m_ReadFifoContext.ClearOverlap();
                IOResult iores = m_Session.BeginRead(data, (uint)(length * 4), m_ReadFifoContext);
                // When the context does not wait for completion, a pending read is left running
                // and the buffer stays pinned. The caller finishes it with WaitForReadOverlapDone
                // and PostAcqCleanup.
                if (true == iores.IOPending)
                {
                    if (m_ReadFifoContext.WaitForCompletion)
                    {
                        int endIOResult;
                        uint numBytes = 0;
                        // Non-positive timeouts mean wait forever, e.g. msTimeout 0 becomes
                        // Infinite while 500 stays 500.
                        int waitMsTimeout = (msTimeout > 0 ? msTimeout : Win32ApiConstants.Infinite);
                        const int Wait_Object_0_Aborted = Win32ApiConstants.WaitObject_0 + 1;
                        // WaitObject_0 means the transfer finished, and WaitObject_0 + 1 is
                        // handled as an abort. Any result other than these and WaitTimeout throws.
                        endIOResult = m_Session.EndIO(iores, waitHandles, waitMsTimeout);
                        switch (endIOResult)
                        {
                            case Win32ApiConstants.WaitObject_0:
                            case Win32ApiConstants.WaitTimeout:
                            case Wait_Object_0_Aborted:
                                {
                                    // On timeout or abort the pending read is cancelled before its
                                    // result is fetched. A read that ends with
                                    // Error_Operation_Aborted returns quietly, while any other
                                    // failure throws.
                                    if (Win32ApiConstants.WaitObject_0 != endIOResult)
                                    {
                                        m_Session.CancelIO();
                                    }
                                    bool success;
                                    success = m_Session.GetResult(iores, out numBytes);
                                    if (false == success)
                                    {
                                        {
                                            int lastError = m_Session.GetLastError();
                                            if (lastError == Win32ApiConstants.Error_Operation_Aborted)
                                                return;
                                            else
                                                throw new Exception("FeldsparDirectDriverPort::ReadFifo: DMA failed");
                                        }
                                    }
                                }
                                break;
                            default:
                                throw new Exception("FeldsparDirectDriverPort::ReadFifo: EndIO failed");
                        }
                    }
                }
                else if (!iores.CompletedSynchronously)
                {
                    // A read that is neither pending nor synchronously complete failed at once. It
                    // is only traced, so the caller sees a normal return.
                    PhysicsTrace.Trace(TraceEventType.Critical, string.Format("DriverPort::ReadFromFifo - Read error: {0}", iores.ErrorCode));
                }
            }
            finally
            {
                if (null != m_currentAbortHandler)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                // Only contexts that waited release their pinned buffer here. A non-waiting
                // context keeps it pinned while the DMA may still write into it.
                if (m_ReadFifoContext.WaitForCompletion)
                {
                    m_ReadFifoContext.CleanupBuffer();
                }

                // Released last, after the abort event and buffer cleanup, so another call cannot
                // reuse the context while this one still holds it.
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same sequence as the SafePinnedObject overload, with the destination given as a raw
        /// pointer that the caller must keep valid for the transfer.
        /// </summary>
        public override void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent)
        {
            uint dmaChannel = 2;
            if (target == m_dataMaskChB)
            {
                dmaChannel = 3;
            }
            
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            bool abortRequest = false;
            try
            {
                Mutex.WaitOne();

                if (null != m_currentAbortHandler)
                {
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortRequest));
                }

                if (abortRequest)
                    return;

                // Set up the DMA channel
                if (!SetDmaChannel(dmaChannel, m_ReadFifoContext, msTimeout))
                {
                    return;
                }
                m_ReadFifoContext.ClearOverlap();
                IOResult iores = m_Session.BeginRead(data, (uint)(length * 4), m_ReadFifoContext);
                if (true == iores.IOPending)
                {
                    if (m_ReadFifoContext.WaitForCompletion)
                    {
                        int endIOResult;
                        uint numBytes = 0;
                        int waitMsTimeout = (msTimeout > 0 ? msTimeout : Win32ApiConstants.Infinite);
                        const int Wait_Object_0_Aborted = Win32ApiConstants.WaitObject_0 + 1;
                        endIOResult = m_Session.EndIO(iores, waitHandles, waitMsTimeout);
                        switch (endIOResult)
                        {
                            case Win32ApiConstants.WaitObject_0:
                            case Win32ApiConstants.WaitTimeout:
                            case Wait_Object_0_Aborted:
                                {
                                    if (Win32ApiConstants.WaitObject_0 != endIOResult)
                                    {
                                        m_Session.CancelIO();
                                    }
                                    bool success;
                                    success = m_Session.GetResult(iores, out numBytes);
                                    if (false == success)
                                    {
                                        {
                                            int lastError = m_Session.GetLastError();
                                            if (lastError == Win32ApiConstants.Error_Operation_Aborted)
                                                return;
                                            else
                                                throw new Exception("FeldsparDirectDriverPort::ReadFifo: DMA failed");
                                        }
                                    }
                                }
                                break;
                            default:
                                throw new Exception("FeldsparDirectDriverPort::ReadFifo: EndIO failed");
                        }
                    }
                }
                else if (!iores.CompletedSynchronously)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, string.Format("DriverPort::ReadFromFifo - Read error: {0}", iores.ErrorCode));
                }
            }
            finally
            {
                if (null != m_currentAbortHandler)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                if (m_ReadFifoContext.WaitForCompletion)
                {
                    m_ReadFifoContext.CleanupBuffer();
                }

                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Unlike ReadFifo, the channel comes from bits 24 and 25 of target. For example,
        /// 0x03000010 gives (0x03000010 &gt;&gt; 24) &amp; 0x3 = 3; bits 26 and above are ignored.
        /// </summary>
        public override void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            uint dmaChannelNumber = (target >> 24) & 0x3;

            bool abortRequested = false;
            try
            {
                Mutex.WaitOne();

                List<WaitHandle> waitHandles = new List<WaitHandle>();
                if (null != m_currentAbortHandler)
                {
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortRequested));
                }

                if (abortRequested)
                    return;

                // Set up the DMA channel
                if (!SetDmaChannel(dmaChannelNumber, m_WriteFifoContext, msTimeout))
                {
                    return;
                }

                // The buffer is pinned from offset on, and only after the channel is set, so an
                // early return before this point leaves nothing pinned.
                m_WriteFifoContext.SetupBuffer(data, offset);
                m_WriteFifoContext.ClearOverlap();
                // Sends length * 4 bytes from the pinned buffer, e.g. 64 words send 256 bytes.
                IOResult iores = m_Session.BeginWrite(m_WriteFifoContext.PinnedDataBuffer, (uint)(length * 4), m_WriteFifoContext);

                if (true == iores.IOPending)
                {
                    if (m_WriteFifoContext.WaitForCompletion)
                    {
                        int endIOResult;

                        // msTimeout is passed unchanged, without the mapping of non-positive
                        // values to Infinite used in ReadFifo.
                        endIOResult = m_Session.EndIO(iores, waitHandles, msTimeout);

                        // Only WaitObject_0 counts as success. Timeout, abort and any other result
                        // are traced and the write is cancelled, but nothing is thrown, so the
                        // caller returns normally either way.
                        switch (endIOResult)
                        {
                            case Win32ApiConstants.WaitObject_0:
                                break;
                            case Win32ApiConstants.WaitTimeout:
                            case Win32ApiConstants.WaitObject_0 + 1:
                            default:
                                PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparDirectDriverPort::WriteFifo - A time out, abort, or something unexpected happened while waiting for event");

                                if (false == m_Session.CancelIO())
                                {
                                    endIOResult = m_Session.GetLastError();
                                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::WriteFifo - CancelIo failed with error: {0}", endIOResult));
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Any BeginWrite result that is not pending is traced with its error code
                    // before returning. The finally block still releases the abort event, the
                    // buffer and the mutex.
                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::WriteFifo - WriteFile failed with error: {0}", iores.ErrorCode));
                    return;
                }
            }
            finally
            {
                if(null != m_currentAbortHandler)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                if (m_WriteFifoContext.WaitForCompletion)
                {
                    m_WriteFifoContext.CleanupBuffer();
                }

                Mutex.ReleaseMutex();           

            }
        }

        public override void Wait(int microSeconds)
        {
            // Converts microseconds to seconds for SystemTimer.Tarry, e.g. 1500 becomes 0.0015.
            double seconds = (double)microSeconds*1E-6;
            SystemTimer.Tarry(seconds);
        }


        public override void ClearEvents(int eventMask)
        {
            // Writes the mask to a target built by Port.BuildTarget(1, 0, 24), while
            // ClearEventsExt passes 24 as the target value directly.
            WriteRegister(Port.BuildTarget(1, 0, 24), eventMask );
        }



        public void ClearEventsExt(int eventMask)
        {
            WriteRegister(24, eventMask);
        }

        /// <summary>
        /// Takes no mutex, so it can be called while a read or write holding the mutex is blocked
        /// in EndIO. A failed cancel or any exception is traced and swallowed.
        /// </summary>
        public  void CancelIO()
        {
            try
            {
                if (false == m_Session.CancelIO())
                {
                    int err = m_Session.GetLastError();
                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::CancelIO() - Failed with error: {0}", err));
                }
            }
            catch (Exception x)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::CancelIO() - {0}", x.Message.ToString()));
            }
        }

        /// <summary>
        /// Ends an acquisition that used non-waiting contexts. If either the read or the write
        /// context does not wait for completion, outstanding session I/O is cancelled. Both
        /// contexts then release their pinned buffers whether or not the cancel succeeded.
        /// </summary>
        public void PostAcqCleanup()
        {
            try
            {
                Mutex.WaitOne();
                if (!m_WriteFifoContext.WaitForCompletion || !m_ReadFifoContext.WaitForCompletion)
                {
                    if (false == m_Session.CancelIO())
                    {
                        int err = m_Session.GetLastError();
                        PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::PostAcqCleanup - CancelIo failed with error: {0}", err));
                    }
                }
            }
            finally
            {
                m_WriteFifoContext.CleanupBuffer();
                m_ReadFifoContext.CleanupBuffer();
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns word 0 of the driver's two-word output. The result is 0 when there is no
        /// session, an abort is already requested, the call fails at once or EndIO gives an
        /// unexpected result; a timeout or abort while waiting throws instead.
        /// </summary>
        public override Int32 WaitForEvent(
            Int32 eventMask,
            Int32 msTimeout,
            WaitHandle abortEvent)
        {
            Int32 eventData = 0;

            if (null != m_Session)
            {

                List<WaitHandle> waitHandles = new List<WaitHandle>();

                Mutex.WaitOne();

                // The event context and abort handler are read under the mutex, then reset to the
                // default and null. A custom context or handler set beforehand therefore applies
                // to this one call only.
                OverlapInfo<Int32> destOverlap = m_EventContext;
                AbortHandler abortHandler = m_currentAbortHandler;
                if (m_EventContext != m_DefaultEventContext)
                {
                    // Don't hold the lock though if we aren't reusing the same object from call to call.
                    Mutex.ReleaseMutex();
                }
                m_EventContext = m_DefaultEventContext;
                m_currentAbortHandler = null;
                Mutex.ReleaseMutex();

                // Only the captured handler is checked for a pending abort; its event is not added
                // to the wait list. That list holds just the abortEvent argument, when one is
                // given.
                if (null != abortHandler)
                {
                    if (abortHandler.abortRequested())
                        return 0;
                }

                uint value = (uint)eventMask;
                if (null != abortEvent)
                {
                    waitHandles.Add(abortEvent);
                }

                destOverlap.ClearOverlap();
                // A fresh two-word buffer is pinned for each call; the driver fills it and its
                // first word becomes the result.
                destOverlap.SetupBuffer(new Int32[2], 0);

                SafePinnedObject pinnedInControl = new SafePinnedObject(value, 0, 0);
                // The event mask, pinned as the input, is sent with the interrupt-signal control
                // code.
                IOResult iores = m_Session.BeginControl(DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal, pinnedInControl, destOverlap.PinnedDataBuffer, destOverlap);
                if (true == iores.IOPending)
                {
                    if (destOverlap.WaitForCompletion)
                    {
                        int endIOResult;
                        endIOResult = m_Session.EndIO(iores, waitHandles, msTimeout);
                        switch (endIOResult)
                        {
                            case Win32ApiConstants.WaitObject_0:
                                eventData = destOverlap.Data[0];
                                break;
                            // After cancelling, abort and timeout surface as the hardware-control
                            // AbortException and TimeoutException, unlike the FIFO reads, which
                            // return or throw a plain Exception.
                            case Win32ApiConstants.WaitObject_0 + 1:
                                m_Session.CancelIO();
                                throw new Agilent.CommonBaseband.HWControl.AbortException();
                            case Win32ApiConstants.WaitTimeout:
                                m_Session.CancelIO();
                                throw new Agilent.CommonBaseband.HWControl.TimeoutException();
                            default:
                                m_Session.CancelIO();
                                break;
                        }
                    }
                }
                else if (!iores.CompletedSynchronously)
                {
                    PhysicsTrace.Trace(
                        TraceEventType.Critical,
                        String.Format(
                        "INTERRUPT_SIGNAL error: {0}",
                        iores.ErrorCode));
                    // Only an immediate failure returns 0 here; a synchronous completion reads
                    // word 0 as a normal completion does.
                    return 0;
                }
                else
                    eventData = destOverlap.Data[0];
            }

            return eventData;
        }
        #endregion


        #region Feldspar DriverPort members
        /// <summary>
        /// Rebuilds the three FIFO targets with first argument 3 after the base configuration, so
        /// the target comparisons in ReadFifo and the FIFO checks match the new values.
        /// </summary>
        public override void ConfigureForSource()
        {
            base.ConfigureForSource();

            m_dataMaskWrite = Port.BuildTarget(3, 0x1, 0);
            m_dataMaskChA = Port.BuildTarget(3, 0x2, 0);
            m_dataMaskChB = Port.BuildTarget(3, 0x3, 0);
        }
        #endregion
        #region Feldspar raw access members
        /// <summary>
        /// Any argument that is not an OverlapInfo&lt;Int32&gt;, including null, restores the
        /// default context. The choice persists for later WriteFifo calls until it is set again.
        /// </summary>
        public  override void SetWriteOverlapInfo(OverlapInfoBase overlapInfo)
        {
            if (overlapInfo is OverlapInfo<Int32>)
            {
                m_WriteFifoContext = overlapInfo as OverlapInfo<Int32>;
            }
            else
            {
                m_WriteFifoContext = m_DefaultWriteFifoContext;
            }
        }

        public  override void SetReadOverlapInfo(OverlapInfoBase overlapInfo)
        {
            if (overlapInfo is OverlapInfo<Int32>)
            {
                m_ReadFifoContext = overlapInfo as OverlapInfo<Int32>;
            }
            else
            {
                m_ReadFifoContext = m_DefaultReadFifoContext;
            }
        }

        /// <summary>
        /// Unlike the read and write contexts, a context set here is used by the next WaitForEvent
        /// only, which resets it to the default.
        /// </summary>
        public override void SetEventOverlapInfo(OverlapInfoBase overlapInfo)
        {
            if (overlapInfo is OverlapInfo<Int32>)
            {
                m_EventContext = overlapInfo as OverlapInfo<Int32>;
            }
            else
            {
                m_EventContext = m_DefaultEventContext;
            }
        }

        /// <summary>
        /// These finish transfers started with non-waiting contexts, waiting on whichever context
        /// is current when called.
        /// </summary>
        public override bool WaitForReadOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_ReadFifoContext);
        }

        public override bool WaitForWriteOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_WriteFifoContext);
        }

        public override bool WaitForEventOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_EventContext);
        }

        #endregion

        #region Data members
        /// <summary>
        /// Target values compared against the target argument, set in the constructor and again by
        /// ConfigureForSource.
        /// </summary>
        uint m_dataMaskWrite;
        uint m_dataMaskChA;
        uint m_dataMaskChB;

        /// <summary>
        /// Each pair holds a fallback context created once and the context currently in use, which
        /// may belong to a caller.
        /// </summary>
        OverlapInfo<int> m_DefaultWriteFifoContext;
        OverlapInfo<int> m_WriteFifoContext;

        OverlapInfo<int> m_DefaultReadFifoContext;
        OverlapInfo<int> m_ReadFifoContext;

        OverlapInfo<int> m_DefaultEventContext;
        OverlapInfo<int> m_EventContext;
        #endregion

        #region Helper methods
        /// <summary>
        /// Only the two read-channel targets count as out FIFOs; any other value, including the
        /// write target, gives false.
        /// </summary>
        protected override bool RXOutFIFOCheck(uint target)
        {
            bool isOutFifo = false;

            if(target == m_dataMaskChA || target == m_dataMaskChB)
            {
                isOutFifo = true;
            }

            return isOutFifo;
        }

        /// <summary>
        /// Only the write target counts as an in FIFO.
        /// </summary>
        protected override bool RXInFIFOCheck (uint target)
        {
            bool isInFifo = false;

            if(target == m_dataMaskWrite)
            {
                isInFifo = true;
            }

            return isInFifo;
        }


        /// <summary>
        /// Selects the DMA channel by sending its number through a control call on the given
        /// context. Returns true when the call completes, either at once or within msTimeout.
        /// Returns false when an abort is already requested, the call fails immediately or the wait
        /// ends any other way; in that last case pending I/O is cancelled first.
        /// </summary>
        private bool SetDmaChannel(uint dmaChannelNumber, OverlapInfoBase overlapInfo, int msTimeout)
        {
            List<WaitHandle> waitHandles = new List<WaitHandle>();

            bool abortRequested = false;
            try 
            {
                IOResult iores = null;
                if (null != m_currentAbortHandler)
                {
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortRequested));
                }

                if (abortRequested)
                    return false;

                overlapInfo.ClearOverlap();
                // The channel number is the only input, and the output buffer is empty.
                SafePinnedObject pinnedDmaChannelNumber = new SafePinnedObject(dmaChannelNumber, 0, 0);
                SafePinnedObject pinnedNullValue = new SafePinnedObject(null, 0, 0);
                iores = m_Session.BeginControl(DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Dma_Channel, pinnedDmaChannelNumber, pinnedNullValue, overlapInfo);
                if (true == iores.IOPending)
                {
                    int endIOResult;
                    endIOResult = m_Session.EndIO(iores, waitHandles, msTimeout);
                    switch (endIOResult)
                    {
                        case Win32ApiConstants.WaitObject_0:
                            break;
                        case Win32ApiConstants.WaitObject_0 +1:
                        default:
                            {
                                bool success;
                                success = m_Session.CancelIO();
                                if (false == success)
                                {
                                    endIOResult = m_Session.GetLastError();
                                }                        
                                return false;
                            }
                    }
                }
                else if (!iores.CompletedSynchronously)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("FeldsparDirectDriverPort::WriteFifo - DeviceIoControl failed with error: {0}", iores.ErrorCode));
                    return false;
                }
            }
            finally
            {
                if (null != m_currentAbortHandler)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }

            return true;
        }

        /// <summary>
        /// Waits on a context whose transfer was started earlier. Returns true only when EndIO
        /// reports WaitObject_0; an abort request, timeout or any other result gives false, and all
        /// but the first are traced.
        /// </summary>
        private bool WaitForOverlapDone(int msTimeout, OverlapInfoBase overlapInfo)
        {
            int endIOResult;
            bool abortRequested = false;
            List<WaitHandle> waitHandles;
            try
            {
                waitHandles = new List<WaitHandle>();
                if (null != m_currentAbortHandler)
                {
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortRequested));
                }

                if (abortRequested)
                    return false;


                // No cancel is issued here on timeout, so the transfer keeps running for a later
                // wait or PostAcqCleanup.
                endIOResult = m_Session.EndIO(overlapInfo, waitHandles, msTimeout);
                switch (endIOResult)
                {
                    case Win32ApiConstants.WaitObject_0:
                        break;
                    case Win32ApiConstants.WaitObject_0 + 1:
                    default:
                        PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparDirectDriverPort::WaitForOverlapDone - A time out, abort, or something unexpected happened while waiting for event");
                        return false;
                }
            }
            finally
            {
                if (null != m_currentAbortHandler)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
            return true;
        }
        #endregion
    }
}
