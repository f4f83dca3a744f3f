namespace HADS.SigAcq
{
    /// <summary>Result of a frequency count: the counted IF frequency in Hz and the ADC over-range flag.</summary>
    public class SacqFreqCountResult : SacqBaseResult
    {
        private double m_IFFreqCount;
        private bool m_ADCOverRange;

        public double IFFreqCount
        {
            get { return m_IFFreqCount; }
            set { m_IFFreqCount = value; }
        }

        public bool ADCOverRange
        {
            get { return m_ADCOverRange; }
            set { m_ADCOverRange = value; }
        }
    }
}
