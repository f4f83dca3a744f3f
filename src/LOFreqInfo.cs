namespace HADS
{
    /// <summary>
    /// One frequency of an LO segment (its start or stop, overall or of data taking), bound to the
    /// segment it belongs to so derived kinds can read the segment's settings.
    /// </summary>
    public class LOFreqInfo
    {
        protected LODataAcqSegment m_loSegment;
        protected double m_Freq;

        public LOFreqInfo(LODataAcqSegment loSegment)
        {
            m_loSegment = loSegment;
        }

        /// <summary>Frequency (Hz) the segment is tuned to at this point.</summary>
        public virtual double Freq
        {
            get { return m_Freq; }
            set { m_Freq = value; }
        }
    }
}
