using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// Result of a swept (bucket) acquisition: one bucket signal per detector channel (Signal is the
    /// first), the trigger delay the hardware could not take, and the overload flags.
    /// </summary>
    public class SacqBucketResult : SacqBaseResult
    {
        private BucketSignal[] m_Signals = new BucketSignal[SacqBucketConfig.MaxNumDetectors];
        private double m_TriggerDelayRemainderInSecs;
        private bool m_ADCOverRange;
        private bool m_RFPreselOverloaded;

        public SacqBucketResult()
        {
        }

        /// <summary>Signal of each detector channel, SacqBucketConfig.MaxNumDetectors long.</summary>
        public BucketSignal[] Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }

        /// <summary>Signal of the first detector channel.</summary>
        public BucketSignal Signal
        {
            get { return m_Signals[0]; }
            set { m_Signals[0] = value; }
        }

        public double TriggerDelayRemainderInSecs
        {
            get { return m_TriggerDelayRemainderInSecs; }
            set { m_TriggerDelayRemainderInSecs = value; }
        }

        public bool ADCOverRange
        {
            get { return m_ADCOverRange; }
            set { m_ADCOverRange = value; }
        }

        public bool RFPreselOverloaded
        {
            get { return m_RFPreselOverloaded; }
            set { m_RFPreselOverloaded = value; }
        }
    }
}
