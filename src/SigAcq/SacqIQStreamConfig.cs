/*
 * IQ configuration for streaming acquisition that adds an update rate, an overload-status polling
 * rate and a stream length. copyFrom copies the base fields first, then the three stream fields
 * only when the source is also a stream config, so copying from another IQ config leaves them as
 * they were.
 */
namespace HADS.SigAcq
{
    public class SacqIQStreamConfig : SacqIQConfig
    {
        public SacqIQStreamConfig()
        {
            m_SacqReqType = SacqReqTypes.IQStreamAcq;
        }
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);

            SacqIQStreamConfig s = (source as SacqIQStreamConfig);
            if (s != null)
            {
                this.m_UpdateRate = s.m_UpdateRate;
                this.m_OverloadStatusPollingRate = s.m_OverloadStatusPollingRate;
                this.m_StreamLength = s.m_StreamLength;
            }
        }
        public double UpdateRate
        {
            get { return m_UpdateRate; }
            set { m_UpdateRate = value; }
        }

        public double OverloadStatusPollingRate
        {
            get { return m_OverloadStatusPollingRate; }
            set { m_OverloadStatusPollingRate = value; }
        }

        public long StreamLength
        {
            get { return m_StreamLength; }
            set { m_StreamLength = value; }
        }

        /// <summary>
        /// All three stream fields stay zero until set, because the constructor gives them no
        /// default.
        /// </summary>
        private double m_UpdateRate;
        private double m_OverloadStatusPollingRate;
        private long m_StreamLength;
        }
}
