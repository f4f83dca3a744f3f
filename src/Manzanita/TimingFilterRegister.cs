/*
 * Holds one register's array of signed fixed-point filter coefficients. Bind runs the base Bind,
 * then binds the array through a register-scoped manager.
 */
namespace HADS.Manzanita
{
    public class TimingFilterRegister : ManzanitaRegister
    {
        private SignedFixedPointLatchHelperArr m_coeffs;

        public SignedFixedPointLatchHelperArr Coeffs
        {
            get { return m_coeffs; }
            set { m_coeffs = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr =
                new LatchHelperHardwareManager(hwMgr, this);
            m_coeffs.Bind(lhHwMgr);
        }
    }

}
