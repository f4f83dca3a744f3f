/*
 * Groups an unsigned LFSR seed helper, four on/off flip-enable helpers and one array of on/off
 * helpers for a single register. Bind first runs the base binding and then ties every helper to a
 * shared LatchHelperHardwareManager for this register. Each helper is supplied from outside
 * through its property.
 */
namespace HADS.Manzanita
{
    public class LFSRControlRegister : ManzanitaRegister
    {
        private UnsignedLatchHelper m_seedLFSR;
        private OnOffLatchHelper m_ditherFlipEn;
        private OnOffLatchHelper m_chopFlipEn;
        private OnOffLatchHelper m_flashPermuteFlipEn;
        private OnOffLatchHelper m_flashThreshDithFlipEn;
        /// <summary>
        /// An array-form helper that is bound as one unit, like the single helpers.
        /// </summary>
        private OnOffLatchHelperArr m_cmosThreshDithFlipEn;

        public LFSRControlRegister()
        {
        }

        /// <summary>
        /// The helpers must be assigned through the setters before Bind, because none are created
        /// here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // All six helpers share this one manager instance.
            LatchHelperHardwareManager lh = new LatchHelperHardwareManager(hwMgr, this);
            m_seedLFSR.Bind(lh);
            m_ditherFlipEn.Bind(lh);
            m_chopFlipEn.Bind(lh);
            m_flashPermuteFlipEn.Bind(lh);
            m_flashThreshDithFlipEn.Bind(lh);
            m_cmosThreshDithFlipEn.Bind(lh);
        }

        public UnsignedLatchHelper SeedLFSR
        {
            get { return m_seedLFSR; }
            set { m_seedLFSR = value; }
        }

        public OnOffLatchHelper DitherFlipEn
        {
            get { return m_ditherFlipEn; }
            set { m_ditherFlipEn = value; }
        }
        
        public OnOffLatchHelper ChopFlipEn
        {
            get { return m_chopFlipEn; }
            set { m_chopFlipEn = value; }
        }

        public OnOffLatchHelper FlashPermuteFlipEn
        {
            get { return m_flashPermuteFlipEn; }
            set { m_flashPermuteFlipEn = value; }
        }

        public OnOffLatchHelper FlashThreshDithFlipEn
        {
            get { return m_flashThreshDithFlipEn; }
            set { m_flashThreshDithFlipEn = value; }
        }

        public OnOffLatchHelperArr CmosThreshDithFlipEn
        {
            get { return m_cmosThreshDithFlipEn; }
            set { m_cmosThreshDithFlipEn = value; }
        }
    }
}
