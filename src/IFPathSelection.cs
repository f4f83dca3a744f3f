namespace HADS
{
    /// <summary>
    /// The IF path chosen for an IF type: the AIF signal route that carries it and the first IF
    /// frequency, picked from the list of IF frequencies the digital IF can use (IF_ENUM index).
    /// </summary>
    public class IFPathSelection
    {
        private AifSignalRoute m_AifSignalRoute;
        private double[] m_IFFreqList;
        private double m_FirstIFFrequency;

        public IFPathSelection(AifSignalRoute aifSignalRoute, double ifFreq, double[] ifFreqList)
        {
            m_AifSignalRoute = aifSignalRoute;
            m_FirstIFFrequency = ifFreq;
            m_IFFreqList = ifFreqList;
        }

        /// <summary>First IF frequency in Hz of the current selection.</summary>
        public double FirstIFFrequency
        {
            get { return m_FirstIFFrequency; }
        }

        /// <summary>
        /// Selects the IF frequency at the given index of the list. Without a list, or with an
        /// index outside it, the frequency stays as it is.
        /// </summary>
        public void SetCurrentIfFrequency(int index)
        {
            if (m_IFFreqList != null && index >= 0 && index < m_IFFreqList.Length)
            {
                m_FirstIFFrequency = m_IFFreqList[index];
            }
        }
    }
}
