using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of an EMC time-domain scan: one trace per detector slot (MaxNumDetectors of them),
    /// each holding one value per FFT sample, in dB once the generator has read the scan. The
    /// settings the hardware took (IF path, sample period, IF bandwidth, packing) and the points,
    /// overload and trigger fields are those of the I/Q result.
    /// </summary>
    public class SacqEMCTimeDomainResult : SacqIQResult
    {
        private BucketSignal[] m_Signals;

        /// <summary>A result with a trace of the given points for every detector slot.</summary>
        public SacqEMCTimeDomainResult(int points)
        {
            m_Signals = new BucketSignal[SacqEMCTimeDomainConfig.MaxNumDetectors];
            for (int i = 0; i < m_Signals.Length; i++)
            {
                m_Signals[i] = new BucketSignal(points, null);
            }
        }

        /// <summary>The detector traces, indexed by detector slot.</summary>
        public BucketSignal[] Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }
    }
}
