using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Tracks ADC overload, either from the interrupt latch or from a status set externally, and
    /// reports only the changes.
    /// </summary>
    public class OverloadDetector : LogicalMeasHW
    {
        public bool UseHardware;
        public ManagedLatch ml_OverloadIntClear;
        public ManagedLatch ml_OverloadIntRequest;
        private bool m_OverloadStatus;
        //this variable is used to store the status set externally using UpdatedStatus property
        private bool m_UpdatedStatus;

        public OverloadDetector()
        {
            UseHardware = true;
            m_UpdatedStatus = false;
            m_OverloadStatus = false;
        }

        public virtual bool Overloaded
        {
            get
            {
                return m_OverloadStatus;
            }
        }

        /// <summary>
        /// This is to support the API for PSAMain's use, but still continue to allow PSA main to have
        /// the hardware look like an OverloadHardware object when UpdatedStatus is not used.
        /// </summary>
        public virtual bool UpdatedStatus
        {
            get
            {
                return m_UpdatedStatus;
            }
            set
            {
                // Externally set status is kept only when hardware is not used. In hardware mode
                // the write is silently ignored.
                if (UseHardware == false)
                {
                    m_UpdatedStatus = value;
                }
            }
        }

        public virtual int OverloadMaskDelay
        {
            get
            {
                return 0;
            }
            set
            {
                //this is not used in non hardware version
            }
        }

        public virtual ulong OverloadRemaskDelay
        {
            get
            {
                return 0;
            }
            set
            {
                //this is not used in non hardware version
            }
        }

        // overrides
        public override void Bind(HardwareManager hwMgr)
        {
            if (ml_OverloadIntClear != null)
            {
                ml_OverloadIntClear.Bind(hwMgr);
            }
            if (ml_OverloadIntRequest != null)
            {
                ml_OverloadIntRequest.Bind(hwMgr);
            }
            // bh must be bound before ReportStatus is called; it is assigned only here.
            bh = StatusReporter.Instance;
        }

        public virtual void Arm()
        {
            // Writing 1 to the clear latch re-arms the overload interrupt. This does nothing when
            // the latch is unbound or hardware is off.
            if (UseHardware && ml_OverloadIntClear != null && ml_OverloadIntClear.Bound)
            {
                ml_OverloadIntClear.Set(1);
            }
        }

        public virtual void ReportStatus()
        {
            // If the hardware latch is missing or unbound, status stays 0, which clears any
            // reported overload.
            int status = 0;
            if (UseHardware)
            {
                if (ml_OverloadIntRequest != null && ml_OverloadIntRequest.Bound)
                {
                    ml_OverloadIntRequest.Get(ref status);
                }
            }
            else
            {
                status = m_UpdatedStatus ? 1 : 0;
            }

            // Only a status of exactly 1 counts as an overload.
            if (status == 1)
            // Is this an overload?
            {
                // Reports only transitions, so repeated calls while overloaded do not set the
                // status again.
                if (m_OverloadStatus == false)    // Did we just enounter our FIRST overload?
                {
                    bh.SetAdcOverload();
                    m_OverloadStatus = true;
                }
            }
            else
            {
                if (m_OverloadStatus == true)  // If we *were* overloading and we're not overloading now, let the user know
                {
                    bh.ClearAdcOverload();
                    m_OverloadStatus = false;
                }
            }
        }
    }
}
