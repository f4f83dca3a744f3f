using System;
using System.Collections;
using System.Threading;
using System.Globalization;

using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// This class is a DriverPort implementation class for accessing registers on the Feldspar PXI card.
    /// </summary>
    public class FeldsparWBDIFDriverPort : DriverPort
    {
        private uint m_dataMaskChannel0;
        private uint m_dataMaskChannel1;
        private uint m_dataMaskWrite;

        private ManagedNonTransparentBridgeDeviceInfo devInfo = null;

        private ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel m_eventChannel = null;
        private int m_eventDevice;
        private Thread m_eventThread;
        private int m_BufferCount = 0;

        private struct EventBits
        {
            public UInt32 bit;
            public AutoResetEvent waitEvent;
        };

        private EventBits[] m_EventBits;
        private UInt32 m_CurrentEventMask;
        private UInt32 m_CurrentInterruptMask;
        private PortEventDelegate m_EventDelegate;

        // 
        // Constructor, nothing special
        //
        public FeldsparWBDIFDriverPort()
        {
            //
            //  Open ports and event channels to the Non-Transparent bridge on Feldspar
            //  port is should be dependent on Slot number
            //

            devInfo = null;
            // Only these two targets map to read channels 0 and 1; every other target makes the
            // FIFO reads return without action.
            m_dataMaskChannel0 = BuildTarget(1, 2, 0);
            m_dataMaskChannel1 = BuildTarget(1, 3, 0);
            m_eventChannel = null;

            // Setup events
            Array events = Enum.GetValues(typeof(Agilent.CommonBaseband.HWControl.ReceiverEvents));
            // Each ReceiverEvents value gets its own slot, holding its bit and an optional wait
            // handle.
            m_EventBits = new EventBits[events.Length];

            for (int i = 0; i < m_EventBits.Length; i++)
            {
                // The bit is read from the enum's hex format, so every enum value must be a single
                // flag to be matched by mask tests.
                m_EventBits[i].bit = UInt32.Parse(Enum.Format(typeof(Agilent.CommonBaseband.HWControl.ReceiverEvents), events.GetValue(i), "x"), NumberStyles.AllowHexSpecifier);
                m_EventBits[i].waitEvent = null;
            }

            m_CurrentEventMask = 0;
            m_CurrentInterruptMask = 0;
        }


        // 
        // Destructor to release event thread
        //
        ~FeldsparWBDIFDriverPort()
        {
            if (m_eventThread != null)
            {
                // Aborting in a finalizer runs on the finalizer thread; the monitor loop otherwise
                // never exits.
                m_eventThread.Abort();
            }
        }

        public override bool ValidHardware
        {
            get
            {
                bool valid = false;

                if (devInfo != null)
                {
                    valid = devInfo.Bound;
                }
                return valid;
            }
        }

        public override void ReadFifo(uint target, int length, int[] data, int offset)
        {
            ReadFifo(target, length, data, offset, NativeDefinitions.Win32ApiConstants.Infinite, null);
        }

        public override void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            int dataChannel;

            if (devInfo != null)
            {
                if (target == m_dataMaskChannel0)
                {
                    dataChannel = 0;
                }
                else if (target == m_dataMaskChannel1)
                {
                    dataChannel = 1;
                }
                else
                {
                    // Unknown targets are silently ignored, leaving the caller's buffer untouched.
                    return;
                }

                try
                {
                    IntPtr abortHandle = new IntPtr();

                    Boolean bSanityTimeout = false;
                    // The abort handle is taken only from the current abort handler; the
                    // abortEvent parameter is not used here.
                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    // A sanity timeout makes the call return without reading, and the finally
                    // block still releases the handle.
                    if (bSanityTimeout == true)
                        return;


                    // Since we are working with a Managed port, 'length' is an Int32 rather than an actual Int!
                    // The 'data' parameter has, as a result, been utilized to find what size array the Consumer has provided
                    // which - in effect - tells us how many bytes are required (note this is 'point number'...i.e. number of 32-bit values)

                    // Introduce a timeout value so we don't block forever
                    devInfo.ReadData(dataChannel, data, (uint)length, (uint)msTimeout, abortHandle, offset);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside ReadData then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }

            } // end of devInfo
        }

        public override unsafe void ReadFifo(uint target, int length, IntPtr data, int msTimeout, WaitHandle abortEvent)
        {
            int dataChannel;

            if (devInfo != null)
            {
                if (target == m_dataMaskChannel0)
                {
                    dataChannel = 0;
                }
                else if (target == m_dataMaskChannel1)
                {
                    dataChannel = 1;
                }
                else
                {
                    // Unknown targets are silently ignored, and nothing is written to the caller's
                    // memory.
                    return;
                }

                try
                {
                    IntPtr abortHandle = new IntPtr();

                    Boolean bSanityTimeout = false;
                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    // A sanity timeout skips the read, and the finally block still releases the
                    // handle.
                    if (bSanityTimeout == true)
                        return;


                    // Since we are working with a Managed port, 'length' is an Int32 rather than an actual Int!
                    // The 'data' parameter has, as a result, been utilized to find what size array the Consumer has provided
                    // which - in effect - tells us how many bytes are required (note this is 'point number'...i.e. number of 32-bit values)

                    // Introduce a timeout value so we don't block forever
                    devInfo.ReadData(dataChannel, data, (uint)length, (uint)msTimeout, abortHandle);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside ReadData then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }

            } // end of devInfo
        }

        public override void FlushFifo(uint target, int length, int msTimeout, WaitHandle abortEvent)
        {
            int dataChannel;

            if (devInfo != null)
            {
                if (target == m_dataMaskChannel0)
                {
                    dataChannel = 0;
                }
                else if (target == m_dataMaskChannel1)
                {
                    dataChannel = 1;
                }
                else
                {
                    // Unknown targets are ignored and nothing is flushed.
                    return;
                }

                try
                {
                    IntPtr abortHandle = IntPtr.Zero;

                    Boolean bSanityTimeout = false;
                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    // On a sanity timeout the flush is skipped, and the handle is released in the
                    // finally block.
                    if (bSanityTimeout == true)
                        return;

                    // Introduce a timeout value so we don't block forever
                    // Since we are working with a Managed port, 'length' is an Int32 rather than an actual Int!
                    devInfo.FlushData(dataChannel, (uint)length, (uint)msTimeout, abortHandle);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside FlushData then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }
            }

        }

        public override void WriteFifo(uint channel, int length, int[] data, int offset, int msTimeout, WaitHandle abortEvent)
        {
            if (devInfo != null)
            {
                try
                {
                    IntPtr abortHandle = IntPtr.Zero;

                    Boolean bSanityTimeout = false;
                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    if (bSanityTimeout == true)
                        return;

                    //we ignore the channel here
                    //Feldspar data chanels are hardcoded into the Feldspar design
                    //we want to avoid timeout errors in this function
                    devInfo.WriteData(data, (uint)length, (uint)msTimeout, abortHandle);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside WriteData then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }

                //Forcing a PING timeout is the way to insure that all writes are complete and data is where it is suppose to be
                devInfo.Ping(2000);
            }

        }

        public override UInt32 CheckFifo(uint target, int msTimeout, WaitHandle abortEvent)
        {
            UInt32 data = 0;
            int dataChannel;

            if (devInfo != null)
            {
                if (target == m_dataMaskChannel0)
                {
                    dataChannel = 0;
                }
                else if (target == m_dataMaskChannel1)
                {
                    dataChannel = 1;
                }
                else
                {
                    // Unknown targets report zero available data, the same as an empty FIFO.
                    return 0;
                }

                try
                {
                    IntPtr abortHandle = IntPtr.Zero;
                    Boolean bSanityTimeout = false;

                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    if (bSanityTimeout == true)
                        return 0;

                    // Returns zero when no device is bound or a sanity timeout occurs, so the
                    // caller cannot tell either case from no data.
                    data = devInfo.DataAvail(dataChannel, (uint)msTimeout, abortHandle);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside DataAvail then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }
            }

            return data;
        }

        public override void Wait(int microSeconds)
        {
            // While buffering, the wait is done by the device so it stays in order with buffered
            // operations; otherwise the host timer sleeps.
            if (m_BufferCount > 0)
            {
                if (devInfo != null)
                {
                    // Timeout value is unsigned
                    devInfo.Wait((uint)microSeconds);
                }
            }
            else
            {
                // The value is converted from microseconds to seconds, e.g. 1500 µs becomes 0.0015
                // s.
                double seconds = ((double)microSeconds) * 1.0e-6;
                Agilent.Physics.Timing.SystemTimer.Tarry(seconds);
            }
        }

        public void SetInterruptMask(uint device, int intMask)
        {
            // The device is recorded even without a bound device, so ReInit can replay it later.
            m_eventDevice = (int)device;
            if (devInfo != null)
            {
                if (m_eventChannel == null)
                {
                    // The event channel and its monitor thread are opened lazily on the first mask
                    // write.
                    if (OpenEventStream() == false)
                    {
                        return;
                    }
                }

                // The unmodified mask is saved so ReInit can replay it exactly; only the copy sent
                // to the device has the low four bits cleared.
                m_CurrentInterruptMask = (UInt32)intMask;
                // Clear the low nibble, reserved for Feldspar control
                intMask &= ~0xF;

                try
                {
                    IntPtr abortHandle = IntPtr.Zero;
                    Boolean bSanityTimeout = false;

                    if (m_currentAbortHandler != null)
                        abortHandle = m_currentAbortHandler.getAbortEventHandle(ref bSanityTimeout);

                    if (bSanityTimeout == true)
                        return;
                    
                    // A timeout of -1 is passed to the device write.
                    devInfo.WriteToDevice(m_eventChannel, intMask, -1, abortHandle);
                }
                finally
                {
                    // 
                    // Defensive programming. If an exception was thrown inside WriteData then
                    // we still need to release this, so use try finally.
                    //
                    if (m_currentAbortHandler != null)
                        m_currentAbortHandler.releaseAbortEventHandle();
                }
            }
        }

        public override int WaitForEvent(int eventMask, int msTimeout, WaitHandle abortEvent)
        {
            ArrayList waitHandles = new ArrayList();
            // The abort event, when given, is always handle 0, which is how a wakeup on abort is
            // recognised below.
            if (abortEvent != null)
                waitHandles.Add(abortEvent);
            
            // Loop through eventMask, building the array of handles to wait on
            for (int i = 0; i < m_EventBits.Length; i++)
            {
                if ((eventMask & m_EventBits[i].bit) != 0)
                {
                    // Bits are subscribed on first wait; after that, the handle persists and
                    // catches events that arrive between waits.
                    if (m_EventBits[i].waitEvent == null)
                    {
                        // Need to subscribe
                        m_EventBits[i].waitEvent = new AutoResetEvent(false);

                        if (m_EventDelegate == null)
                        {
                            m_EventDelegate = new PortEventDelegate(this.EventCallback);
                        }

                        EventSubscribe(m_EventDelegate, 1, (int)m_EventBits[i].bit, false, null);
                    }

                    waitHandles.Add(m_EventBits[i].waitEvent);
                }
            }

            WaitHandle[] handles = (WaitHandle[])waitHandles.ToArray(typeof(WaitHandle));

            // Wait
            int wakeup;
            // WaitAny allows at most 64 handles, and an empty list throws, so a mask matching no
            // event bit fails here.
            wakeup = WaitHandle.WaitAny(handles, msTimeout, false);
            if (wakeup == WaitHandle.WaitTimeout)
            {
                // A zero timeout acts as a poll: no event returns 0 instead of throwing.
                if (msTimeout == 0)
                {
                    return 0;
                }
                else
                {
                    throw new Agilent.CommonBaseband.HWControl.TimeoutException();
                }
            }

            if ((abortEvent != null) && (wakeup == 0))
                throw new Agilent.CommonBaseband.HWControl.AbortException();

            // See which one we woke up on: 
            for (int i = 0; i < m_EventBits.Length; i++)
            {
                // When several events are pending, only the first signalled handle is reported;
                // AutoResetEvent keeps the others set for later calls.
                if (m_EventBits[i].waitEvent == handles[wakeup])
                {
                    return (int)m_EventBits[i].bit;
                }
            }

            return 0;

        }

        public override void ClearEvents(int eventMask)
        {
            const int EXMIX_STATUSMASK = 0x60;

            int i;

            // External Mixer Events are latched

            if ((eventMask & EXMIX_STATUSMASK) != 0)
            {
                // The external mixer status bits are cleared by writing them back to register 24,
                // then they are dropped from the mask so they are not handled again below.
                WriteRegister(BuildTarget(1, 0, 24), EXMIX_STATUSMASK);
                eventMask &= ~EXMIX_STATUSMASK;
            }


            for (i = 0; i < m_EventBits.Length; i++)
            {
                if ((m_EventBits[i].bit & eventMask) != 0)
                {
                    if (m_EventBits[i].waitEvent == null)
                    {
                        // Need to subscribe
                        m_EventBits[i].waitEvent = new AutoResetEvent(false);

                        if (m_EventDelegate == null)
                        {
                            m_EventDelegate = new PortEventDelegate(this.EventCallback);
                        }

                        // A new subscription passes clear=true, so the hardware latch is reset as
                        // it subscribes.
                        EventSubscribe(m_EventDelegate, 1, (int)m_EventBits[i].bit, true, null);
                    }
                    else
                    {
                        // Already subscribed
                        m_EventBits[i].waitEvent.Reset();
                    }
                }
            }
        }

        public void EventCallback(Object sender, PortEventArgs eventArgs)
        {

            int eventFlags = eventArgs.EventFlags;

            for (int i = 0; i < m_EventBits.Length; i++)
            {
                // Only bits that have been subscribed are signalled; other reported events are
                // dropped.
                if (((eventFlags & m_EventBits[i].bit) != 0) && (m_EventBits[i].waitEvent != null))
                {
                    m_EventBits[i].waitEvent.Set();
                }
            }
        }

        public override void EventSubscribe(PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo)
        {
            // Clear the low nibble, reserved for Feldspar control
            mask &= ~0xf;

            eventMutex.WaitOne();

            try
            {
                int oldMask = (int)m_CurrentEventMask;

                if (clear)
                {
                    // unset the bits
                    int clearMask = mask & ~oldMask;

                    // Feldspar Event bits are latched until reset
                    WriteRegister(BuildTarget(device, 0, 24), clearMask);
                }

                // Every call adds a subscriber, even for a mask already present.
                subscriberList.Add(new Port.Subscription(handler, device, mask, subscriberInfo));

                // Calculate new interrupt mask
                int newMask = oldMask | mask;

                // The mask is pushed to hardware before it is recorded; if SetInterruptMask
                // returns early, the recorded mask still grows.
                SetInterruptMask(device, newMask);
                m_CurrentEventMask = (uint)newMask;
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }

        public override void SetDeviceInfo(ManagedDeviceInfo devInfoIn)
        {
            // Just store the device info object with the port
            devInfo = devInfoIn as ManagedNonTransparentBridgeDeviceInfo;
        }

        public override ManagedDeviceInfo GetDeviceInfo()
        {
            return devInfo;
        }

        public virtual void EventMonitor()
        {
            if (m_eventChannel != null)
            {
                // The monitor reads on its own copy of the channel so its blocking read does not
                // share state with mask writes.
                ManagedNonTransparentBridgeDeviceInfo.NonTransparentBridgeChannel eventChanInfo = m_eventChannel.CopyChannel();

                // The loop never ends; the thread is a background thread, so it stops at process
                // exit or on abort in the finalizer.
                while (true)
                {
                    int events = 0;
                    if (devInfo.ReadFromDevice(eventChanInfo, ref events, -1, IntPtr.Zero, true))
                    {
                        SignalEvents((uint)m_eventDevice, events);
                    }
                }
            }
        }

        public override void BeginBuffering()
        {
            // The counter is unguarded, and Begin/End calls must pair so Wait chooses the right
            // timer.
            m_BufferCount++;
        }

        public override void EndBuffering()
        {
            m_BufferCount--;
        }


        #region private methods

        /// <summary>
        /// Called by the HW manager to reinit the FPGA after FPGA code was reloaded.
        /// Rewrites the interrupt mask after an FPGA reload
        /// </summary>
        public void ReInit()
        {
            // Replays the unmodified saved mask; SetInterruptMask clears the low nibble again
            // before writing.
            SetInterruptMask((uint)m_eventDevice, (int)m_CurrentInterruptMask);
        }

        protected override bool RXOutFIFOCheck(uint target)
        {
            bool valid = false;
            if (target == m_dataMaskChannel0 || target == m_dataMaskChannel1)
            {
                // This is a valid Receiver FIFO
                valid = true;
            }
            return valid;
        }


        protected override bool RXInFIFOCheck(uint target)
        {
            bool valid = false;
            // The write mask is never assigned, so this check matches only target 0.
            if (target == m_dataMaskWrite)
            {
                // This is a valid Receiver FIFO
                valid = true;
            }
            return valid;
        }


        private bool OpenEventStream()
        {
            // A failed open leaves the channel null, so the next SetInterruptMask tries again.
            if ((m_eventChannel = devInfo.OpenNewChannel("feldsparReceiver-event")) == null)
            {
                return false;
            }

            // Reset from any previous session
            devInfo.WriteIobToDevice(m_eventChannel, FeldsparControlCodes.FeldsparIobReset, 200);
            devInfo.DrainChannel(m_eventChannel);

            // Start the event polling thread
            m_eventThread = new Thread(EventMonitor);
            m_eventThread.Priority = ThreadPriority.AboveNormal;
            
            //
            //  Added the CurrentCulture of the new thread to be en-US otherwise it will not resolved 
            //  correctly to the proper floating poing format
            //  Agilent_phyiscs.dll should stop use hardcoded use of en-US culture
            //
            m_eventThread.CurrentCulture = new CultureInfo("en-US");
            m_eventThread.Name = "FeldsparWBDIFEventMonitor";
            // As a background thread, the monitor does not keep the process alive.
            m_eventThread.IsBackground = true;
            m_eventThread.Start();

            return true;
        }

        #endregion
    }
}
