namespace HADS.SigAcq
{
    /// <summary>
    /// Base of every acquisition request: the request type, which each derived config sets in its
    /// constructor and which copying leaves alone.
    /// </summary>
    public class SacqBaseConfig
    {
        protected SacqReqTypes m_SacqReqType = SacqReqTypes.UnknownAcq;

        public SacqReqTypes SacqReqType
        {
            get { return m_SacqReqType; }
        }

        /// <summary>
        /// Copies the settings of source; the base holds none besides the request type, which stays.
        /// </summary>
        public virtual void copyFrom(SacqBaseConfig source)
        {
        }
    }
}
