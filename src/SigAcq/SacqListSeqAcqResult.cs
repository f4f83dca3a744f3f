using Agilent.SAPhysics.CapturePlayback;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of one acquisition of a list sequence: the settings it really ran with (IF
    /// bandwidth, sample period, packing; from SacqBaseResult), the points acquired and the gain
    /// compensation of its data, the part of the trigger delay whole samples could not express,
    /// the capture the receiver made (to read it back later), overload, and the results of its
    /// power accumulations.
    /// </summary>
    public class SacqListSeqAcqResult : SacqBaseResult
    {
        private SacqListSeqPwrAccResult[] m_PwrAccResults = new SacqListSeqPwrAccResult[0];

        public SacqListSeqPwrAccResult[] PwrAccResults
        {
            get { return m_PwrAccResults; }
            set { m_PwrAccResults = value; }
        }

        public int AcquiredPoints { get; set; }

        /// <summary>Linear factor the acquisition's data is multiplied by.</summary>
        public double ActualGainCompensation { get; set; }

        /// <summary>True while the result holds only the previewed settings, no data.</summary>
        public bool PreviewOnly { get; set; }

        /// <summary>Part of the trigger delay the hardware could not take, in seconds.</summary>
        public double TriggerDelayRemainderInSecs { get; set; }

        /// <summary>Where the receiver put the acquisition's capture.</summary>
        public CaptureSettings CaptureSettings { get; set; }

        public bool ADCOverRange { get; set; }
    }
}
