using Agilent.Physics;
#pragma warning disable CS1591 


namespace HADS.SigAcq
{
    /// <summary>
    /// EMC time-domain settings with the request type set for monitor spectrum. It adds the
    /// deferred hardware-setup flag.
    /// </summary>
    public class SacqEMCMonitorSpectrumConfig : SacqEMCTimeDomainConfig
    {
        public SacqEMCMonitorSpectrumConfig()
        {
            this.m_SacqReqType = SacqReqTypes.EMCMonitorSpectrumAcq;
            // False by default, so a new config does not ask for hardware setup on the next
            // Configure().
            m_SetupHardwareInNextConfigure = false;
        }
        /// <summary>
        /// All time-domain settings are copied first. The flag is copied only from another
        /// monitor-spectrum config.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqEMCMonitorSpectrumConfig s = (source as SacqEMCMonitorSpectrumConfig);

            if (s != null)
            {
                m_SetupHardwareInNextConfigure = s.m_SetupHardwareInNextConfigure;
            }
        }

        /// <summary>
        /// A variable used to indicate whether we need to set the hardware (stepped attenuator, preampliers, etc) during the next Configure() call. 
        /// Since SetupHardware uses polling to wait for the hardware to settle, it can take a long time, so we defer setting the hardware until
        /// the next call to Configure()
        /// </summary>
        public bool SetupHardwareInNextConfigure
        {
            get { return m_SetupHardwareInNextConfigure; }
            set { m_SetupHardwareInNextConfigure = value; }
        }

        private bool m_SetupHardwareInNextConfigure;
    }
}
