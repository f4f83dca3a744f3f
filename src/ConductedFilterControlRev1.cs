using System;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Conducted filter bank of the second RF preselector: eight conducted filters, a variable step
    /// attenuator of 0.5 dB steps up to 15.5 dB and a conducted preamp.
    /// </summary>
    public class ConductedFilterControlRev1 : ConductedFilterControl
    {
        public ManagedLatch CondVarStepAttLatch;
        public ManagedLatch CondPreampLatch;

        private double m_CondVarStepAtt;
        private bool m_PreampState;

        private static readonly RFPresel_BandLockEnum[] sm_ConductedBandsRev1 =
        {
            RFPresel_BandLockEnum.Conducted30k,
            RFPresel_BandLockEnum.Conducted150k,
            RFPresel_BandLockEnum.Conducted1M0,
            RFPresel_BandLockEnum.Conducted2M,
            RFPresel_BandLockEnum.Conducted3M7,
            RFPresel_BandLockEnum.Conducted5M,
            RFPresel_BandLockEnum.Conducted8M,
            RFPresel_BandLockEnum.Conducted11M
        };

        protected override RFPresel_BandLockEnum[] ConductedBands
        {
            get { return sm_ConductedBandsRev1; }
        }

        /// <summary>
        /// Attenuation in dB. A value that is not a multiple of 0.5 dB throws; the rest is held to
        /// 0..15.5 dB and written as its count of 0.5 dB steps (5.5 dB gives 11).
        /// </summary>
        public double ConductedVarStepAtt
        {
            get { return m_CondVarStepAtt; }
            set
            {
                if ((m_CondVarStepAtt != value) || m_sync)
                {
                    if (Math.Ceiling(value / 0.5) != (value / 0.5))
                    {
                        throw new ArgumentException("ConductedFilterControlRev1::set_ConductedVarStepAtt(): Invalid input. It has to be in 0.5 precision");
                    }
                    value = Math.Max(0.0, Math.Min(15.5, value));
                    m_CondVarStepAtt = value;
                    CondVarStepAttLatch.Set((uint)(value / 0.5));
                    SystemTimer.Tarry(0.0001);
                }
            }
        }

        /// <summary>Turns the conducted preamp on or off; the switch needs 20 ms to settle.</summary>
        public bool ConductedPreampState
        {
            get { return m_PreampState; }
            set
            {
                if ((value != m_PreampState) || m_sync)
                {
                    m_PreampState = value;
                    CondPreampLatch.Set(value ? 1u : 0u);
                    SystemTimer.Tarry(20e-3);
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            CondVarStepAttLatch.Bind(hwMgr);
            CondPreampLatch.Bind(hwMgr);
        }
    }
}
