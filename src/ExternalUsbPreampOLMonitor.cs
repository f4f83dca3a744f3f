/*
 * Polls an overload latch on a background thread and raises OverloadEvent with each value it
 * reads. Start runs Run on a thread made in the constructor, and Run keeps polling until
 * AbortRequest is set, the latch is null, or the latch call returns nonzero. Stop waits for that
 * thread and sets the abort flag and the cancel event if it has not ended within a second.
 * Handlers are added and removed without locks.
 */
using System;
using System.Threading;

namespace HADS
{
    public class ExternalUsbPreampOLMonitor
    {
        #region Data

        /// <summary>
        /// Delay in milliseconds between polls; at 50 ms the latch is read about 20 times a second.
        /// </summary>
        private const int NORMSLEEP = 50;
        private int m_loopInterval = NORMSLEEP;

        ManagedLatch m_OverloadEventLatch;
        private IntPtr AbortHandle = IntPtr.Zero;
        private bool using_abort = true;

        private Thread m_OLMonitorThread;
        private bool m_AbortRequest = false;
        private AutoResetEvent cancel = new AutoResetEvent(false);

        #endregion


        #region Properties

        /// <summary>
        /// True if using the abort handle.
        /// </summary>
        public bool IsUsingAbortHandle
        {
            get { return using_abort; }
        }


        /// <summary>Abort amp data transfer from PA</summary>
        public bool AbortRequest
        {
            get { return m_AbortRequest; }
            set { m_AbortRequest = value; }
        }

        /// <summary>latched overload flag of the PA</summary>
        public ManagedLatch OLEventLatch
        {
            get { return m_OverloadEventLatch; }
            // Must be assigned before Start, because Run ends at once when the latch is null.
            set { m_OverloadEventLatch = value; }
        }

        #endregion

        #region Constructor

        public ExternalUsbPreampOLMonitor()
        {
            // DangerousAddRef sets using_abort to true once the reference count is raised, which
            // keeps the handle open until the finalizer's DangerousRelease; otherwise AbortHandle
            // holds -1.
            cancel.SafeWaitHandle.DangerousAddRef(ref using_abort);
            if (using_abort) AbortHandle = cancel.SafeWaitHandle.DangerousGetHandle();
            else AbortHandle = (IntPtr)(-1);
            // The thread is made only here, so Start can succeed once per instance, since starting
            // a started Thread throws.
            m_OLMonitorThread = new Thread(Run);
            // As a background thread it does not keep the process alive.
            m_OLMonitorThread.IsBackground = true;
            m_OLMonitorThread.Name = "PA Overload detect thread ";
        }

        #endregion

        #region Destructor

        ~ExternalUsbPreampOLMonitor()
        {
            cancel.SafeWaitHandle.DangerousRelease();
        }

        #endregion

        #region public

        public void Start()
        {
            m_loopInterval = NORMSLEEP;
            // Start returns only after the thread has left the Unstarted state, spinning without
            // sleeping until then.
            m_OLMonitorThread.Start();
            while ((m_OLMonitorThread.ThreadState & ThreadState.Unstarted) != 0) ;
        }


        /// <summary>Thread</summary>
        private void Run()
        {
            // overload event processing

            int overloadEvent = 0;
            int osRtn = 0;

            // event loop for overload events
            while (!m_AbortRequest && (m_OverloadEventLatch != null))
            {
                // A nonzero return ends the loop; otherwise the value written to overloadEvent is
                // passed to handlers before the sleep.
                osRtn = m_OverloadEventLatch.Ctrl(0, ref overloadEvent);

                if ((osRtn != 0) || m_AbortRequest)  // if something wrong, we need to break out
                    break;

                // Handlers run synchronously on the monitor thread, so a slow handler delays the
                // next poll.
                fireOverloadEvent(overloadEvent);


                // loop delay
                Thread.Sleep(m_loopInterval);
            }

        } // Run


        /// <summary>stop servicing amp data</summary>
        public void Stop()
        {
            try
            {
                if (m_OLMonitorThread != null)
                {
                    // Join returns true at once if Run has already ended through a null latch or a
                    // nonzero return; otherwise it waits up to 1000 ms.
                    if (!m_OLMonitorThread.Join(1000))
                    {
                        // AbortRequest is set so Run leaves its loop, and setting cancel signals
                        // the handle exposed as AbortHandle; then the thread is waited on without
                        // a time limit.
                        m_AbortRequest = true;
                        cancel.Set();
                        m_OLMonitorThread.Join();
                    }
                }
                else
                {
                    throw new Exception("ExternalUsbPreampOLMonitor.Stop() - thread is null");
                }

            }
            catch (Exception ex)
            {
                // The null-thread exception and any failure from Join reach the caller wrapped,
                // with the original as the inner exception.
                throw new Exception("ExternalUsbPreampOLMonitor.Stop() - Unhandled exception: ", ex);
            }

        } // Stop

        #endregion public



        #region Events

        public delegate void OverloadEventHandler(object sender, int e);
        private OverloadEventHandler m_overloadEventHandler;


        public event OverloadEventHandler OverloadEvent
        {
            add
            {
                // If another thread changes the field between the read and CompareExchange, the
                // exchange fails and the loop retries with the newer delegate.
                OverloadEventHandler snapshot = m_overloadEventHandler;
                OverloadEventHandler comparand;
                do
                {
                    comparand = snapshot;
                    OverloadEventHandler value2 = (OverloadEventHandler)Delegate.Combine(comparand, value);
                    snapshot = Interlocked.CompareExchange(ref m_overloadEventHandler, value2, comparand);
                } while (snapshot != comparand);
            }
            remove
            {
                OverloadEventHandler snapshot = m_overloadEventHandler;
                OverloadEventHandler comparand;
                do
                {
                    comparand = snapshot;
                    OverloadEventHandler value2 = (OverloadEventHandler)Delegate.Remove(comparand, value);
                    snapshot = Interlocked.CompareExchange(ref m_overloadEventHandler, value2, comparand);
                }
                while (snapshot != comparand);
            }
        }


        private void fireOverloadEvent(int state)
        {
            // With no subscribers the value read from the latch is dropped.
            if (m_overloadEventHandler != null)
                m_overloadEventHandler(this, state);
                
        } // fireOverloadEvent

        #endregion
    }
}
