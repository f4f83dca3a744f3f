using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// A list-sequence acquisition request: the acquisitions run one after the other (the first
    /// NumAcquisitions of Acquisitions) on one IF path, and whether the receiver's internal sync
    /// trigger is routed out while the sequence runs.
    /// </summary>
    public class SacqListSeqConfig : SacqBaseConfig
    {
        private SacqListSeqAcqConfig[] m_Acquisitions = new SacqListSeqAcqConfig[0];

        public SacqListSeqConfig()
        {
            m_SacqReqType = SacqReqTypes.ListSeqAcq;
        }

        public SacqListSeqAcqConfig[] Acquisitions
        {
            get { return m_Acquisitions; }
            set { m_Acquisitions = value; }
        }

        /// <summary>Acquisitions in use (at most Acquisitions.Length).</summary>
        public int NumAcquisitions { get; set; }

        public bool InternalTriggerOutput { get; set; }
    }
}
