using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class to contain the latch helpers and do setup of one RadixConverterStaticCoefficients
    /// Class is used by an array class to collect all of one of a kind
    /// </summary>
    public class RadixConverterStaticCoefficients : ManzanitaRegister
    {
        private SignedFixedPointLatchHelperArr m_stCoeffs;
        private SignedFixedPointLatchHelper m_stOffset;

        /// <summary>
        /// Base binding runs first, then the coefficient array and the offset bind through a
        /// manager scoped to this register.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr =
                new LatchHelperHardwareManager(hwMgr, this);
            m_stCoeffs.Bind(lhHwMgr);
            m_stOffset.Bind(lhHwMgr);

        }

        public SignedFixedPointLatchHelperArr StCoeffs
        {
            get { return m_stCoeffs; }
            set { m_stCoeffs = value; }
        }

        public SignedFixedPointLatchHelper StOffset
        {
            get { return m_stOffset; }
            set { m_stOffset = value; }
        }
    }

}
