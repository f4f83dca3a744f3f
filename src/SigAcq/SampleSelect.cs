namespace HADS.SigAcq
{
    /// <summary>
    /// One word of the measurement block's sample-select list: whether the next run of samples is
    /// taken, whether it ends an output sample, and the run length. The word holds the two flags in
    /// bits 31 and 30 and the length in bits 29-0.
    /// </summary>
    public class SampleSelect
    {
        private readonly int m_Select;
        private readonly int m_Output;
        private readonly int m_Count;

        public SampleSelect(int select, int output, int count)
        {
            m_Select = select;
            m_Output = output;
            m_Count = count;
        }

        public int ToInt32()
        {
            return (int)(((uint)(m_Select & 1) << 31) | ((uint)(m_Output & 1) << 30) | ((uint)m_Count & 0x3FFFFFFF));
        }
    }
}
