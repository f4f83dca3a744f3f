/*
 * Holds the helpers for the front end register's fields. One of them is the charge compensation
 * adjustment, which the powerup compensator writes from its calibrated or default cal value.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class FrontEndRegister : ManzanitaRegister
    {
		private UnsignedLatchHelper m_chargeCompAdj;
		private UnsignedLatchHelper m_ddacFullScaleAdj;
		/// <summary>
		/// Bound like the others, but held in a read-only helper, while Th2DisableLeak uses an
		/// on/off helper.
		/// </summary>
		private ReadOnlyLatchHelper m_th1DisableLeak;
		private OnOffLatchHelper m_th2DisableLeak;

        public FrontEndRegister()
		{}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			LatchHelperHardwareManager	lhhwm = new LatchHelperHardwareManager(hwMgr, this);

			// Helpers bind in declaration order after base.Bind; each must be assigned first,
			// since Bind calls into it.
			m_chargeCompAdj.Bind(lhhwm);
			m_ddacFullScaleAdj.Bind(lhhwm);
			m_th1DisableLeak.Bind(lhhwm);
			m_th2DisableLeak.Bind(lhhwm);
		}

		#region FRONT_END PROPERTIES
		public UnsignedLatchHelper ChargeCompAdj
		{
			set
			{
				m_chargeCompAdj = value;
			}
			get
			{
				return m_chargeCompAdj;
			}
		}
		public UnsignedLatchHelper DdacFullScaleAdj
		{
			set
			{
				m_ddacFullScaleAdj = value;
			}
			get
			{
				return m_ddacFullScaleAdj;
			}
		}
		public ReadOnlyLatchHelper Th1DisableLeak
		{
			set
			{
				m_th1DisableLeak = value;
			}
			get
			{
				return m_th1DisableLeak;
			}
		}
		public OnOffLatchHelper Th2DisableLeak
		{
			set
			{
				m_th2DisableLeak = value;
			}
			get
			{
				return m_th2DisableLeak;
			}
		}
		#endregion FRONT_END PROPERTIES
	}
}
