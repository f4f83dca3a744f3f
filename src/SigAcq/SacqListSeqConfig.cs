using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// A list-sequence acquisition request: the acquisitions run one after the other (the first
    /// NumAcquisitions of Acquisitions) on one IF path, and whether the receiver's internal sync
    /// trigger is routed out while the sequence runs. The caller hands in the methods the
    /// generator calls while the sequence runs (data available, sequence prepared, acquisition
    /// complete), and whether sample rates are taken as asked (arbitrary) or from the IF bandwidth
    /// tables.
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

        /// <summary>True takes the requested IF bandwidths as they are (up to the path maximum), not from the tables.</summary>
        public bool ArbitrarySampleRate { get; set; }

        /// <summary>A DataAvailableDelegate: asked whether the next acquired block may be processed.</summary>
        public Delegate DataAvailableMethod { get; set; }

        /// <summary>Called once the sequence is set up, before its trigger is armed.</summary>
        public EventHandler SequencePreparedMethod { get; set; }

        /// <summary>An AcquisitionCompleteDelegate: called as each acquisition's result is filled.</summary>
        public Delegate AcquisitionCompleteMethod { get; set; }

        /// <summary>
        /// Takes the common settings (IF bandwidth, sample time, points, front-end gain) from
        /// acquisition index, so the sequence can be handed on as a plain acquisition request.
        /// </summary>
        public void SetBaseFromAcquisition(int index)
        {
            SacqListSeqAcqConfig acq = m_Acquisitions[index];
            IfBw = acq.IFBW;
            SampleTime = (acq.SampleRate > 0.0) ? 1.0 / acq.SampleRate : 0.0;
            AcquisitionPoints = acq.AcquisitionPoints;
            FeGain = acq.FeGainPoint;
        }
    }
}
