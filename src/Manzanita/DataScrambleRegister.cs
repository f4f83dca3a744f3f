/*
 * Exposes two on/off fields of a register used for data scrambling; the helpers are assigned
 * through the properties and attached to this register when Bind runs.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class DataScrambleRegister : ManzanitaRegister
    {
		private OnOffLatchHelper m_scrambleEn;
		private OnOffLatchHelper m_xorLFSRMode;

        public DataScrambleRegister()
		{}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			// base.Bind runs first, then both helpers bind against this register through one
			// manager; each must already be assigned or the call throws NullReferenceException.
			LatchHelperHardwareManager	lhhwm = new LatchHelperHardwareManager(hwMgr, this);

			m_scrambleEn.Bind(lhhwm);
			m_xorLFSRMode.Bind(lhhwm);
		}

        #region SCRAMBLE PROPERTIES
		public OnOffLatchHelper XorLFSRMode
		{
			set
			{
			    m_xorLFSRMode = value;
			}
			get
			{
				return m_xorLFSRMode;
			}
	    }
		public OnOffLatchHelper ScrambleEn
		{
			set
			{
				m_scrambleEn = value;
			}
			get
			{
				return m_scrambleEn;
			}
		}
        #endregion SCRAMBLE PROPERTIES
    }
}
