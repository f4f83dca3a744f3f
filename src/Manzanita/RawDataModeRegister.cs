/*
 * Exposes one register's raw-data enable bit as an on/off latch helper. Bind runs the base Bind,
 * then binds the helper through a register-scoped manager.
 */
namespace HADS.Manzanita
{
    public class RawDataModeRegister : ManzanitaRegister
    {
        private OnOffLatchHelper m_rawDataEn;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr =
                new LatchHelperHardwareManager(hwMgr, this);
            m_rawDataEn.Bind(lhHwMgr);
        }

        public OnOffLatchHelper RawDataEn
        {
            get { return m_rawDataEn; }
            set { m_rawDataEn = value; }
        }
    }

}
