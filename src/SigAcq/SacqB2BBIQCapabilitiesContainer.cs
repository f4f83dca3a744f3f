namespace HADS.SigAcq
{
    /// <summary>
    /// What the B2 baseband I/Q receiver can capture, as the host reads it: the least and the most
    /// samples of one capture. The memory controller sets the limits from the capture memory it
    /// finds.
    /// </summary>
    public class SacqB2BBIQCapabilitiesContainer : LogicalMeasHW
    {
        private uint m_MaxCaptureSamples;
        private uint m_MinCaptureSamples;

        public uint MaxCaptureSamples
        {
            get { return m_MaxCaptureSamples; }
            set { m_MaxCaptureSamples = value; }
        }

        public uint MinCaptureSamples
        {
            get { return m_MinCaptureSamples; }
            set { m_MinCaptureSamples = value; }
        }

        /// <summary>The container binds no hardware.</summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }
    }
}
