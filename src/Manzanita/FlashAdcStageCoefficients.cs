/*
 * Wraps one register whose contents are an array of signed fixed-point coefficients; Bind binds
 * the register, then the coefficient helper against it, so Coeffs must be assigned first.
 */
using Agilent.Physics;
using Agilent.SAPhysics.ExternalTiming;

namespace HADS.Manzanita
{
    public class FlashAdcStageCoefficients : ManzanitaRegister
    {
		private SignedFixedPointLatchHelperArr m_coeffs;

        public FlashAdcStageCoefficients()
		{}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			LatchHelperHardwareManager	lhhwm = new LatchHelperHardwareManager(hwMgr, this);
			m_coeffs.Bind(lhhwm);
		}

		#region REGISTER PROPERTIES
		public SignedFixedPointLatchHelperArr Coeffs
		{
			set
			{
			    m_coeffs = value;
			}
			get
			{
				return m_coeffs;
			}
		}
		#endregion
	}
}
