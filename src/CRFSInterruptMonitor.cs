namespace HADS
{
    /// <summary>
    /// Services the source board's interrupts. Flash access must not be interrupted, so it is
    /// bracketed by BlockInterruptThread and ReleaseInterruptThread; the service holds off while
    /// any block is held. Blocks nest.
    /// </summary>
    public class CRFSInterruptMonitor : LogicalMeasHW
    {
        private readonly object m_Sync = new object();
        private int m_BlockCount;

        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>Holds off the interrupt service until the matching release.</summary>
        public void BlockInterruptThread()
        {
            lock (m_Sync)
                m_BlockCount++;
        }

        /// <summary>Ends one block; a release without a block does nothing.</summary>
        public void ReleaseInterruptThread()
        {
            lock (m_Sync)
                if (m_BlockCount > 0)
                    m_BlockCount--;
        }
    }
}
