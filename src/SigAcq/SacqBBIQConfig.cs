namespace HADS.SigAcq
{
    /// <summary>
    /// Baseband I/Q acquisition request for the B2 receiver: one channel config for each of the
    /// receiver's two channels, ADC-direct capture (raw ADC samples at the full clock rate), and whether applying
    /// the setup synchronises the receiver (and pulses the channels' sync when no trigger holds
    /// them off).
    /// </summary>
    public class SacqBBIQConfig : SacqBaseConfig
    {
        private SacqReceiverChannelConfig[] m_ReceiverChannelConfigArray;
        private bool m_AdcDirect;
        private bool m_SynchUpReceiver = true;

        private const int sm_Channels = 2;

        public SacqBBIQConfig()
        {
            m_SacqReqType = SacqReqTypes.BBIQAcq;
            m_ReceiverChannelConfigArray = new SacqReceiverChannelConfig[sm_Channels];
            for (int i = 0; i < sm_Channels; i++)
                m_ReceiverChannelConfigArray[i] = new SacqReceiverChannelConfig();
        }

        public SacqReceiverChannelConfig[] ReceiverChannelConfigArray
        {
            get { return m_ReceiverChannelConfigArray; }
        }

        public bool AdcDirect
        {
            get { return m_AdcDirect; }
            set { m_AdcDirect = value; }
        }

        public bool SynchUpReceiver
        {
            get { return m_SynchUpReceiver; }
            set { m_SynchUpReceiver = value; }
        }
    }
}
