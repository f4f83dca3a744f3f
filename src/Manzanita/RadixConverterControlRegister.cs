using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class to contain the latch helpers and do setup of one RadixConverterControlRegister
    /// Class is used by an array class to collect all of one of a kind
    /// </summary>
    public class RadixConverterControlRegister : ManzanitaRegister
    {
        private UnsignedLatchHelper m_gainScale;
        private UnsignedFixedPointLatchHelper m_ditherMultCoeff;
        private FloatLatchHelper m_ditherMultCoeffFloat;
        private OnOffLatchHelper m_radixPRNGCtrl;
        private ReadOnlyBigLatchHelper m_corrAccumChop;

        /// <summary>
        /// Binds the helpers through a manager scoped to this register, after base.Bind. The
        /// FloatLatchHelper is rebuilt on every Bind from the two helpers it wraps,
        /// so a reference taken before a re-bind still points at the old instance.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr =
                new LatchHelperHardwareManager(hwMgr, this);
            m_gainScale.Bind(lhHwMgr);
            m_ditherMultCoeff.Bind(lhHwMgr);
            m_radixPRNGCtrl.Bind(lhHwMgr);
            m_corrAccumChop.Bind(lhHwMgr);
            //create new FloatLatchHelper to control dither scaling with one verb
            m_ditherMultCoeffFloat = new FloatLatchHelper(m_ditherMultCoeff, m_gainScale, 0);
        }

        public UnsignedLatchHelper GainScale
        {
            get { return m_gainScale; }
            set { m_gainScale = value; }
        }

        public UnsignedFixedPointLatchHelper DitherMultCoeff
        {
            get { return m_ditherMultCoeff; }
            set { m_ditherMultCoeff = value; }
        }

        /// <summary>
        /// Has no setter, and stays null until Bind has run.
        /// </summary>
        public FloatLatchHelper DitherMultCoeffFloat
        {
            get { return m_ditherMultCoeffFloat; }
        }

        public OnOffLatchHelper RadixPRNGCtrl
        {
            get { return m_radixPRNGCtrl; }
            set { m_radixPRNGCtrl = value; }
        }

        public ReadOnlyBigLatchHelper CorrAccumChop
        {
            get { return m_corrAccumChop; }
            set { m_corrAccumChop = value; }
        }
    }

}
