namespace HADS.SigAcq
{
    /// <summary>
    /// Frequency count request: the base settings, whether the prefilter's delay is compensated,
    /// and the digital IF's Q inversion (2 leaves the hardware setting as it is).
    /// </summary>
    public class SacqFreqCountConfig : SacqBaseConfig
    {
        private uint m_DIFInvQ = 2u;
        private bool m_UsePrefilterCompensation;
        private SacqGateConfig m_GateConfig = new SacqGateConfig();

        public SacqFreqCountConfig()
        {
            m_SacqReqType = SacqReqTypes.FreqCountAcq;
        }

        public uint DIFInvQ
        {
            get { return m_DIFInvQ; }
            set { m_DIFInvQ = value; }
        }

        public bool UsePrefilterCompensation
        {
            get { return m_UsePrefilterCompensation; }
            set { m_UsePrefilterCompensation = value; }
        }

        /// <summary>The gate the count runs over; its duration is the counting time.</summary>
        public SacqGateConfig GateConfig
        {
            get { return m_GateConfig; }
            set { m_GateConfig = value; }
        }

        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqFreqCountConfig s = source as SacqFreqCountConfig;
            if (s != null)
            {
                m_DIFInvQ = s.m_DIFInvQ;
                m_UsePrefilterCompensation = s.m_UsePrefilterCompensation;
                if (s.m_GateConfig != null)
                {
                    if (m_GateConfig == null || m_GateConfig == s.m_GateConfig)
                        m_GateConfig = new SacqGateConfig();
                    m_GateConfig.copyFrom(s.m_GateConfig);
                }
            }
        }
    }
}
