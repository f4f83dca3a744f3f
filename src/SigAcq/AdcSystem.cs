using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base for the ADC system, holding SNS connection and SRQn status state for status interrupts.
    /// </summary>
    public abstract class AdcSystem: LogicalMeasHW
    {
        protected bool m_PrevConnState;	 // Stores info about previous debounce
        protected bool m_SNSConnected;	 // Stores info about s/n connecter status
        protected ushort m_SRQnMask;		 // Stores the raw 16-bit value of SNS power, etc.
        protected UInt32 m_LatchAccessMarker;		// Identifies how many time the Mask is read
        protected UInt32 m_PerformanceMarker;		// Identifies how many time the Mask is read but not changed

        public AdcSystem()
        {
            m_PrevConnState = false;
            m_SNSConnected = false;
            m_SRQnMask = 0;
            m_LatchAccessMarker = 0;
            m_PerformanceMarker = 0;

            bh = global::StatusReporter.Instance;
        }

        /// <summary>
        /// The values overlap: SNSpowerOn and SRQEnable share 1, and SNSstatus (6) is the mask of
        /// SNSconnected and SNSdisconnected.
        /// </summary>
        protected enum SRQnValues { SNSpowerOff=0,             // NSXSRQn SNS power off
            SNSpowerOn=1,             // NSXSRQn SNS is on
            SRQEnable=1,
            SNSconnected=2,           // NSXSRQn SNS connected
            SNSdisconnected=4,        // NSXSRQn SNS disconnected
            SNSstatus=6,              // NSXSRQn SNS status
            RefUnlocked=8,    // NSXSRQn reference signal is unlocked
            /// <summary>
            /// MaxMSecWait is a timeout in ms, not a status bit, so it must not be used as a mask.
            /// </summary>
            MaxMSecWait = 500    // Max waiting for SNS to be ready
        };

        public abstract void StatusInterrupt(object obj, EventArgs ev);

        /// <summary>
        /// Dither is off by default, and setting it does nothing unless overridden.
        /// </summary>
        public virtual bool DitherOn
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// The default DAC value is 0, and writes are ignored unless overridden.
        /// </summary>
        public virtual int DitherGainDAC
        {
            get { return 0; }
            set { }
        }
    }

}
