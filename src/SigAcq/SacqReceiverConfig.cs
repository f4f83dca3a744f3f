using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Set-up of a digital receiver as the generators hand it on: one channel config for each of
    /// the receiver's two channels (ReceiverChannelIndexes), the IF path the data comes from, the
    /// kind of acquisition, ADC-direct capture, whether applying the set-up synchronises the
    /// receiver, the calibration filter's auto scaling and whether the calibration reverses the
    /// frequency axis (the T2 path is reversed, as the receiver's own set-ups have it). The
    /// common acquisition settings (IF path among them) come from SacqBaseConfig, so a request can
    /// be copied in.
    /// </summary>
    public class SacqReceiverConfig : SacqBaseConfig
    {
        private const int sm_Channels = 2;

        private SacqReceiverChannelConfig[] m_ReceiverChannelConfigArray;
        private SacqReqTypes m_RequestType;
        private bool m_AdcDirect;
        private bool m_SynchUpReceiver = true;
        private bool m_CalFilterAutoScaling;
        private bool m_ReverseFrequency = true;

        public SacqReceiverConfig()
        {
            m_ReceiverChannelConfigArray = new SacqReceiverChannelConfig[sm_Channels];
            for (int i = 0; i < sm_Channels; i++)
                m_ReceiverChannelConfigArray[i] = new SacqReceiverChannelConfig();
        }

        public SacqReceiverChannelConfig[] ReceiverChannelConfigArray
        {
            get { return m_ReceiverChannelConfigArray; }
        }

        public SacqReqTypes RequestType
        {
            get { return m_RequestType; }
            set { m_RequestType = value; }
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

        public bool CalFilterAutoScaling
        {
            get { return m_CalFilterAutoScaling; }
            set { m_CalFilterAutoScaling = value; }
        }

        public bool ReverseFrequency
        {
            get { return m_ReverseFrequency; }
            set { m_ReverseFrequency = value; }
        }
    }
}
