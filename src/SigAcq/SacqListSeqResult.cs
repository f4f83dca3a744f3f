using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    namespace SigAcq
    {
        /// <summary>
        /// Results of a list-sequencer run, handed to the acquisition delegates: one result per
        /// acquisition of the sequence, the IF path the sequence ran on (SacqBaseResult), the
        /// power readings in dB (one point per power accumulation, in sequence order) and whether
        /// the ADC was overloaded anywhere in the sequence.
        /// </summary>
        public class SacqListSeqResult : SacqBaseResult
        {
            private SacqListSeqAcqResult[] m_Acquisitions = new SacqListSeqAcqResult[0];

            public SacqListSeqAcqResult[] Acquisitions
            {
                get { return m_Acquisitions; }
                set { m_Acquisitions = value; }
            }

            /// <summary>Power readings in dB, one point per power accumulation of the sequence (the caller allocates it).</summary>
            public DSPSignal Signal { get; set; }

            public bool ADCOverRange { get; set; }
        }
    }
}
