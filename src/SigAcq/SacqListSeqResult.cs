namespace HADS
{
    namespace SigAcq
    {
        /// <summary>
        /// Results of a list-sequencer run, handed to the acquisition delegates: one result per
        /// acquisition of the sequence.
        /// </summary>
        public class SacqListSeqResult
        {
            private SacqListSeqAcqResult[] m_Acquisitions = new SacqListSeqAcqResult[0];

            public SacqListSeqAcqResult[] Acquisitions
            {
                get { return m_Acquisitions; }
                set { m_Acquisitions = value; }
            }
        }
    }
}
