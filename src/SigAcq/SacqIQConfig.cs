namespace HADS.SigAcq
{
    /// <summary>
    /// An I/Q acquisition request and the trigger it waits for.
    /// </summary>
    public class SacqIQConfig : SacqBaseConfig
    {
        private SacqTriggerConfig m_TriggerConfig = new SacqTriggerConfig();

        public SacqIQConfig()
        {
            m_SacqReqType = SacqReqTypes.IQAcq;
        }

        /// <summary>
        /// A derived config may put a derived trigger config here; copying keeps that object and
        /// copies the source's trigger settings into it.
        /// </summary>
        public SacqTriggerConfig TriggerConfig
        {
            get { return m_TriggerConfig; }
            set { m_TriggerConfig = value; }
        }

        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqIQConfig s = source as SacqIQConfig;
            if (s != null && s.m_TriggerConfig != null && m_TriggerConfig != null)
                m_TriggerConfig.copyFrom(s.m_TriggerConfig);
        }
    }
}
