/*
 * Holds the two data-rate mux select bits of one register as on/off latch helpers. Bind runs the
 * base Bind first, then binds both helpers through a manager that wraps hwMgr together with this
 * register. Both helpers must be assigned first.
 */
namespace HADS.Manzanita
{
    public class OutputDecimateControlRegister : ManzanitaRegister
    {
        private OnOffLatchHelper m_dataRateMuxSel0;
        private OnOffLatchHelper m_dataRateMuxSel1;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr =
                new LatchHelperHardwareManager(hwMgr, this);
            m_dataRateMuxSel0.Bind(lhHwMgr);
            m_dataRateMuxSel1.Bind(lhHwMgr);
        }

        public OnOffLatchHelper DataRateMuxSel0
        {
            get { return m_dataRateMuxSel0; }
            set { m_dataRateMuxSel0 = value; }
        }

        public OnOffLatchHelper DataRateMuxSel1
        {
            get { return m_dataRateMuxSel1; }
            set { m_dataRateMuxSel1 = value; }
        }
    }

}
