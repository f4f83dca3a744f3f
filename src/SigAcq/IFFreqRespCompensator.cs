using System;
using System.Threading;

namespace HADS.SigAcq
{
    /// <summary>
    /// Compensator of the IF frequency response, found under the name "IFFreqRespCompensator".
    /// The switching-gain alignments keep it to hold its correction still while they measure.
    /// </summary>
    public abstract class IFFreqRespCompensator : Compensator
    {
        private readonly object m_CorrectionLock = new object();

        /// <summary>
        /// Holds the correction still: another thread that takes the lock waits until the holder
        /// calls Unlock. The holder may lock again; each Lock needs its Unlock.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(m_CorrectionLock);
        }

        public void Unlock()
        {
            Monitor.Exit(m_CorrectionLock);
        }
    }
}
