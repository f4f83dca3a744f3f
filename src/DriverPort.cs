using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using NativeWrapper;

namespace HADS
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle the listed subclasses where a DriverPort is declared.
    /// </summary>
    [XmlInclude(typeof(FeldsparDirectDriverPort))]
    [XmlInclude(typeof(FeldsparWBDIFDriverPort))]
    public abstract class DriverPort : Agilent.CommonBaseband.HWControl.Port, Agilent.CommonBaseband.HWControl.IPort
    {
        /// <summary>
        /// Divides a byte sub-address into a 32-bit word index. Example: sub-address 12 gives word
        /// 3.
        /// </summary>
        protected const UInt32 m_indexScale = 4;

        protected const UInt32 c_eventClearAddr = 24;
        protected AbortHandler m_currentAbortHandler;  
        protected NativeWrapper.IOSession m_Session; //This is a common device session for the receiver DA driver.
        protected List<WaitHandle> m_optWaitEvents;                  //an optional vector of of events to wait on, or null if no optional wait.
        protected ReceiverLatchList m_LatchList;
        protected UInt32 m_receiverMask;
        
         /// <summary>
        ///     This checks to make sure the specified output FIFO is empty.     ///
        /// </summary>
        ///
        /// <param name="target">The output fifo to check</param>
        /// <returns>true if there is data in the FIFO, false if it's empty</returns>
        ///
        protected abstract Boolean RXOutFIFOCheck(UInt32 target);

        /// <summary>
        ///     This checks to make sure the specified input FIFO is NOT empty.     ///
        /// </summary>
        ///
        /// <param name="target">The output fifo to check</param>
        /// <returns>true if there is data in the FIFO, false if it's empty</returns>
        ///
        protected abstract Boolean RXInFIFOCheck(UInt32 target);

        public abstract void ReadFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset);

        public abstract void ReadFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset, Int32 msTimeout, WaitHandle abortEvent);

        public abstract void ReadFifo(UInt32 target, Int32 length, IntPtr data, Int32 msTimeout, WaitHandle abortEvent);

        public abstract void WriteFifo(UInt32 target, Int32 length, Int32[] data, Int32 offset, Int32 msTimeout, WaitHandle abortEvent);

        public abstract void Wait(Int32 microSeconds);

        public abstract void SetDeviceInfo(ManagedDeviceInfo devInfoIn);

        public abstract ManagedDeviceInfo GetDeviceInfo();

        //This function flushes the in-FIFO specified by target
        public abstract void FlushFifo(UInt32 target, Int32 length, Int32 msTimeout, WaitHandle abortEvent);

        public abstract UInt32 CheckFifo(UInt32 target, Int32 msTimeout, WaitHandle abortEvent);

        public abstract void ClearEvents(Int32 eventMask);

        public abstract Int32 WaitForEvent(Int32 eventMask, Int32 msTimeout, WaitHandle abortEvent);

        //This is the default constructor.  This constructor must exists for the file to be serialized.
        public DriverPort()
        {
            m_LatchList = null;
            m_currentAbortHandler = null;
            m_receiverMask = Port.BuildTarget(1, 0, 0);
        }

        //This is the main constructor.
        public DriverPort(ReceiverLatchList latchListIn)
        {
            m_LatchList = latchListIn;
            m_receiverMask = Port.BuildTarget(1, 0, 0);
        }

        /// <summary>
        ///     This returns whether the driver port drivers are valid, i.e not NULL.  This
        ///     is primarily used to determine if we can talk to the hardware
        /// </summary>
        ///
        public virtual Boolean ValidHardware
        {
            get
            {
                return ( ((m_Session != null) && (m_LatchList != null)) );
            }
        }

        /// <summary>
        /// This functions as the driver port connect function.  only needed for proxy's
        /// </summary>
        ///
        public virtual void Connect(String server)
        {
        }

        /// <summary>
        /// This functions as the driver port connect function.  only needed for proxy's
        /// </summary>
        ///
        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// This begins buffering, if it's supported.  Only used on proxy modules.
        /// </summary>
        ///
        public virtual void BeginBuffering()
        {
        }

        /// <summary>
        /// This ends buffering and reads the data.  Only used on proxy modules.
        /// </summary>
        ///
        public virtual void EndBuffering()
        {
        }

        /// <summary>
        ///     This configures the driver port to talk to the Feldspar receiver by setting 
        ///     the receiver target mask
        /// </summary>
        ///  
        public void ConfigureForReceiver()
        {
            try
            {
                Mutex.WaitOne();

                // The target mask is swapped under the port mutex so that no read or write in
                // progress sees it change.
                m_receiverMask = Port.BuildTarget(1, 0, 0);
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        //    This configures the driver port to talk to the Feldspar source by setting 
        //    the source target mask
        public virtual void ConfigureForSource()
        {
            try
            {
                Mutex.WaitOne();

                // Device 3 selects the source, against device 1 for the receiver; the later latch
                // lookups strip whichever mask is current.
                m_receiverMask = Port.BuildTarget(3, 0, 0);
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        ///     This function reads an array of int's from the specified target.  The
        ///     default offset of zero.  The offset is incremented automatically based on the length.
        /// </summary>
        ///
        /// <param name="target">The target where the data should be read.  It's 32 bits made up of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        /// <param name="length">The number of 32-bit ints to read</param>
        /// <param name="data">The actual data buffer to read</param>
        /// 
        public void Read(UInt32 target, Int32 length, Int32[] data)
        {
            Read(target, length, data, 0);
        }

        /// <summary>
        ///     This function reads an array of int's from the specified target.  An optional offset
        ///     allows the user to read data incrementally.  The function is incremented automatically based
        ///     on the length.
        /// </summary>
        ///
        /// <param name="target">The target where the data should be read.  It's 32 bits made up of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        /// <param name="length">The number of 32-bit ints to read</param>
        /// <param name="data">The actual data buffer to read</param>
        /// <param name="offset">The starting offset into the data buffer to fill</param>
        /// 
        public void Read(UInt32 target, Int32 length, Int32[] data, Int32 offset)
        {
            // Every Read, Write and register access takes the port mutex. A DriverPortContext on
            // the same thread already holds it, and the mutex allows that nested acquire.
            Mutex.WaitOne();

            try
            {
                // An abort request makes the call return with no hardware access and no error, so
                // the buffer is left unchanged.
                if ((m_currentAbortHandler != null) && (m_currentAbortHandler.abortRequested()))
                {
                    return;
                }
                
                //First test to see if this is an output FIFO read.
                if (RXOutFIFOCheck(target))
                {
                    ReadFifo(target, length, data, offset, 0, null);
                }
                else if (m_LatchList != null)
                {
                    //Remove all the address bits from the target so we can find it in our database
                    UInt32 subaddr = 0;
                    // The device bits are masked off so that only the register address is used for
                    // the latch lookup. Find also returns the offset inside the matching latch.
                    ManagedLatch ptr = m_LatchList.Find((target & ~m_receiverMask), ref subaddr);

                    if (ptr != null)
                    {
                        ptr.Get(length, data, subaddr / m_indexScale, (UInt32)offset);  //30 bit port idex, for 32 bit transactions
                    }
                    else
                    {
                        // An address that matches no latch is an error. When there is no latch
                        // list at all, the call does nothing.
                        throw new Exception("DriverPort::ReadRegister(), invalid latch index into latch array list");
                    }
                }
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        ///     This function reads a single int from the specified target.
        /// </summary>
        ///
        /// <param name="target">The target where the data should be read.  It's 32 bits made up of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        ///
        /// <returns>The integer found at the indecated address.</returns> 
        ///
        public override Int32 ReadRegister(UInt32 target)
        {
            Mutex.WaitOne();

            UInt32 subaddr = 0;
            Int32 ret = 0;

            try
            {
                if ((m_currentAbortHandler != null) && (m_currentAbortHandler.abortRequested()))
                {
                    // An abort returns 0, which callers cannot tell apart from a register that
                    // holds 0.
                    return ret;
                }

                if (m_LatchList != null)
                {
                    //Remove all the address bits from the target so we can find it in our database
                    ManagedLatch ptr = m_LatchList.Find((target & ~m_receiverMask), ref subaddr);

                    if (ptr != null)
                    {
                        UInt32[] buff = new UInt32[1];

                        ptr.Get(1, buff, subaddr / m_indexScale);
                        ret = (Int32)buff[0];
                    }
                    else
                    {
                        throw new Exception("DriverPort::ReadRegister(), invalid latch index into latch array list");
                    }
                }
            }
            finally
            {
                Mutex.ReleaseMutex();
            }

            return ret;
        }

        /// <summary>
        ///     This function writes a data buffer to a specified location.  It only supports a
        ///     zero offset and increments that offset automatically by the length.
        /// </summary>
        ///
        /// <param name="target">The address where the data should be written.  This is 32 bits in the form of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        /// <param name="length">The length of the data array to write</param>
        /// <param name="data">The data array to write</param>
        ///
        public void Write(UInt32 target, int length, Int32[] data)
        {
            Write(target, length, data, 0);
        }
        
        /// <summary>
        ///     This function writes a data buffer to a specified location.  It supports an optional
        ///     offset to allow the user to increment through the data incrementally.  The offset is increments
        ///     based on the length.
        /// </summary>
        ///
        /// <param name="target">The address where the data should be written.  This is 32 bits in the form of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        /// <param name="length">The length of the data array to write</param>
        /// <param name="data">The data array to write</param>
        /// <param name="offset">The offset into the data buffer to write from.</param>
        ///
        public void Write(UInt32 target, int length, Int32[] data, Int32 offset)
        {
            Mutex.WaitOne();

            try
            {
                if ((m_currentAbortHandler != null) && (m_currentAbortHandler.abortRequested()))
                {
                    return;
                }
                
                //First test to see if this is an input FIFO write.
                if (RXInFIFOCheck(target))
                {
                    WriteFifo(target, length, data, offset, 0, null);
                }
                else if (m_LatchList != null)
                {
                    //Remove all the address bits from the target so we can find it in our database
                    UInt32 subaddr = 0;
                    ManagedLatch ptr = m_LatchList.Find((target & ~m_receiverMask), ref subaddr);

                    if (ptr != null)
                    {
                        ptr.Set(length, data, subaddr / m_indexScale, (UInt32)offset);
                    }
                    else
                    {
                        throw new Exception("DriverPort::Write(), invalid latch index into latch array list");
                    }
                }
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        ///     This function writes a single integer to the specified location
        /// </summary>
        ///
        /// <param name="target">The address where the data should be written.  This is 32 bits in the form of aspace[31:24], acquisition port[23:16], and address[15:0].</param>
        /// <param name="data">The int to write</param>
        ///
        public override void WriteRegister(UInt32 target, Int32 data)
        {
            Mutex.WaitOne();

            try
            {
                if ((m_currentAbortHandler != null) && (m_currentAbortHandler.abortRequested()))
                {
                    return;
                }
                
                if (m_LatchList != null)
                {
                    //Remove all the address bits from the target so we can find it in our database
                    UInt32 subaddr = 0;
                    ManagedLatch ptr = m_LatchList.Find((target & ~m_receiverMask), ref subaddr);

                    //Unpack the target to determine the device
                    UInt32 device;
                    UInt32 port;
                    UInt32 address;
                    // The target is parsed to find its device; only device 1 or 3 is written.
                    // Other devices are dropped quietly, even when a latch matches.
                    ParseTarget(target, out device, out port, out address);

                    if ((device == 1) || (device == 3))
                    {
                        if (ptr != null)
                        {
                            UInt32[] tmp = { (UInt32)data };
                            ptr.Set(1, tmp, subaddr / m_indexScale);
                        }
                        else
                        {
                            throw new Exception("DriverPort::WriteRegister(), invalid latch index into latch array list");
                        }
                    }
                }
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        ///     This function sets the interrupts which can cause read threads to be released (if allowed).
        /// </summary>
        /// <param name="device">The device id (they're defined globally).  This came from packing the target.</param>
        /// <param name="intMask">The mask of interrupts to be enabled</param>
        ///
        protected override void SetInterruptMask(UInt32 device, Int32 intMask)
        {
        }

        /// <summary>
        ///     This function sets the session this driver port should use.
        /// </summary>
        /// 
        /// <param name="sessionIn">The device session of the acquisition common device to be set.</param>
        /// 
        public virtual void SetDeviceHandle(NativeWrapper.IOSession sessionIn)
        {
             m_Session = sessionIn;
            
            // The session is stored before the null check, so a null argument still clears the old
            // session and leaves ValidHardware false.
            if (m_Session == null)
            {
                throw new Exception("DriverPort::SetDeviceHandle(), Invalid Handle");
            }
            
            // Each new session starts with an empty list of optional wait events.
            m_optWaitEvents = new List<WaitHandle>();
        }
        
        /// <summary>
        ///     This allows the caller to set an updated latchList to be used in the driver port.
        /// </summary>
        ///
        public virtual void SetLatchList(ReceiverLatchList latchListIn)
        {
            m_LatchList = latchListIn;
        }

        /// <summary>
        ///     This sets an isolated abort handler object.  This should be done before calling read or write
        ///     on a specific object and then removed back to NULL when completed.  This allows the user to control
        ///     things outside the normal stack
        /// </summary>
        /// <param name="newAbortHandler">The new isolated abort handler for the port.</param>
        ///
        public virtual void SetAbortHandler(AbortHandler newAbortHandler)
        {
            // Read and write check this handler under the mutex. DriverPortContext sets it and
            // clears it again on dispose.
            m_currentAbortHandler = newAbortHandler;
        }

        /// <summary>
        ///     This can be overridden to allow optional cleanup to occur after the overlap read is completed
        ///     or abandoned.
        /// </summary>
        ///
        public virtual void PostAcqCleanup()
        {
        }

        /// <summary>
        ///     This can be the be implemented by the inheriting class to cancel the pending native receive.
        /// </summary>
        ///
        public virtual void CancelIO()
        {
        }

        /// <summary>
        ///     This method is used to set an overlap information object to read specific data
        ///     from the port using alt-interface modes.  This is very nice for storing intermediate
        ///     data.
        /// </summary>
        ///
        public virtual void SetReadOverlapInfo(OverlapInfoBase overlapInfo)
        {
        }
        
        /// <summary>
        ///     This method is used to set an overlap information object to write specific data
        ///     from the port using alt-interface modes.  This is very nice for storing intermediate
        ///     data.
        /// </summary>
        ///
        public virtual void SetWriteOverlapInfo(OverlapInfoBase overlapInfo)
        {
        }

        /// <summary>
        ///     This method is used to set an overlap information object to wait for alt-interface modes.
        ///     This is very nice for storing intermediate time information.
        /// </summary>
        ///
        public virtual void SetEventOverlapInfo(OverlapInfoBase overlapInfo)
        {
        }

        /// <summary>
        ///     This method is used to wait for the overlap read to complete.
        /// </summary>
        ///
        public virtual Boolean WaitForReadOverlapDone(int msTimeout)
        {
            return true;
        }

        /// <summary>
        ///     This method is used to wait for the overlap write to complete.
        /// </summary>
        ///
        public virtual Boolean WaitForWriteOverlapDone(int msTimeout)
        {
            return true;
        }

        /// <summary>
        ///     This method is used to wait for the overlap wait to complete.
        /// </summary>
        ///
        public virtual Boolean WaitForEventOverlapDone(int msTimeout)
        {
            return true;
        }
    } //end class DriverPort

    /// <summary>
    /// Scoped lock on a port for use with using. The constructor takes the port mutex and may also
    /// set an abort handler and overlap info; Dispose undoes them and releases the mutex, on the
    /// thread that took it.
    /// </summary>
    public class DriverPortContext : IDisposable
    {                                                                     
        private DriverPort m_port;
        private enum ContextType { locked, setAbortHandler, setReadOverlap, setWriteOverlap, setEventOverlap };
        private ContextType m_thisContext;

        public enum OverlapType { writeOverlap, readOverlap, eventOverlap };

        private bool m_disposed = false;

        public DriverPortContext(DriverPort portIn)
        {
            m_port = portIn;
            m_thisContext = ContextType.locked;
            m_port.Mutex.WaitOne();
        }

        public DriverPortContext(DriverPort portIn, AbortHandler abortIn)
        {
            m_port = portIn;
            m_thisContext = ContextType.setAbortHandler;
            // The mutex is taken before the handler is set, so no other caller's access runs under
            // this handler.
            m_port.Mutex.WaitOne();
            m_port.SetAbortHandler(abortIn);            
        }

        public DriverPortContext(DriverPort portIn, AbortHandler abortIn, OverlapInfoBase overlapIn, OverlapType which)
        {
            m_port = portIn;
            m_port.Mutex.WaitOne();
            m_port.SetAbortHandler(abortIn);

            switch (which)
            {
                case OverlapType.writeOverlap:
                    m_thisContext = ContextType.setWriteOverlap;
                    m_port.SetWriteOverlapInfo(overlapIn);
                    break;
                case OverlapType.readOverlap:
                    m_thisContext = ContextType.setReadOverlap;
                    m_port.SetReadOverlapInfo(overlapIn);
                    break;
                case OverlapType.eventOverlap:
                    m_thisContext = ContextType.setEventOverlap;
                    m_port.SetEventOverlapInfo(overlapIn);
                    break;
            }
        }

        public void Dispose()
        {
            // Guards against a second release of the mutex when Dispose is called more than once.
            if (!m_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);

                m_disposed = true;
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                //Release the abort handler and mutex when done.
                switch (m_thisContext)
                {
                    case ContextType.locked:        //just release the lock
                        m_port.Mutex.ReleaseMutex();
                        break;

                    // An event-overlap context clears its abort handler and overlap info and
                    // releases the mutex here.
                    case ContextType.setEventOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetEventOverlapInfo(null);
                        m_port.Mutex.ReleaseMutex();
                        break;
                        
                    case ContextType.setAbortHandler:
                        m_port.SetAbortHandler(null);
                        m_port.Mutex.ReleaseMutex();
                        break;
                        
                    case ContextType.setReadOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetReadOverlapInfo(null);
                        m_port.Mutex.ReleaseMutex();
                        break;
                    
                    case ContextType.setWriteOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetWriteOverlapInfo(null);
                        m_port.Mutex.ReleaseMutex();
                        break;
                }
            }
        }

    } //end class DriverPortContext
}
