namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single AnalogSpare0 Control Register control.
    /// </summary>
    public class AnalogSpare0Register : ManzanitaRegister
    {
        /// <summary>Undefined control</summary>
        private ReadOnlyLatchHelper m_undefined;

        /// <summary>Th1CmDCAux setting:Triangle 1 Cm DC offset control/status</summary>
        private SignedLatchHelper m_th1CmDCAux;

        /// <summary>Th1SwDCAux setting:Triangle 1 Switch DC offset control/status</summary>
        private SignedLatchHelper m_th1SwDCAux;

        /// <summary>Th1DisableLeak setting:Triangle 1 leak disable control</summary>
        private UnsignedLatchHelper m_th1DisableLeak;

        /// <summary>Th1CmDC setting:Triangle 1 Cm DC offset control/status</summary>
        private SignedLatchHelper m_th1CmDC;

        /// <summary>Th1SwDC setting:Triangle 1 Switch DC offset control/status</summary>
        private SignedLatchHelper m_th1SwDC;

        /// <summary>Th1ForceHold setting:Triangle 1 Forced hold control</summary>
        private OnOffLatchHelper m_th1ForceHold;

        /// <summary>Th1ForceTrack setting:Triangle 1 Forced track control</summary>
        private UnsignedLatchHelper m_th1ForceTrack;

        /// <summary>Default Constructor.</summary>
        public AnalogSpare0Register()
        {
        }

        /// <summary>
        /// Binds all eight latch fields to one adapter built around this register. Every field must
        /// be non-null when this runs, or the call throws.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            // The Undefined field is a read-only helper, but it is still bound so that it can read
            // back through the same adapter as the writable fields.
            m_undefined.Bind(latchHelperHardwareManager);
            m_th1CmDCAux.Bind(latchHelperHardwareManager);
            m_th1SwDCAux.Bind(latchHelperHardwareManager);
            m_th1DisableLeak.Bind(latchHelperHardwareManager);
            // Th1CmDC and Th1SwDC are bound here alongside their Aux counterparts. Each one is a
            // separate latch even though the descriptions are the same.
            m_th1CmDC.Bind(latchHelperHardwareManager);
            m_th1SwDC.Bind(latchHelperHardwareManager);
            m_th1ForceHold.Bind(latchHelperHardwareManager);
            m_th1ForceTrack.Bind(latchHelperHardwareManager);
        }

        #region Properties
        /// <summary>Property for Undefined control</summary>
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            // A setter exists even on the read-only helper, which allows deserialization or
            // configuration to supply the helper instance. Replacing it after Bind leaves the new
            // instance unbound.
            set { m_undefined = value; }
        }

        /// <summary>Property for Th1CmDCAux setting:Triangle 1 Cm DC offset control/status</summary>
        public SignedLatchHelper Th1CmDCAux
        {
            get { return m_th1CmDCAux; }
            set { m_th1CmDCAux = value; }
        }

        /// <summary>Property for Th1SwDCAux setting:Triangle 1 Switch DC offset control/status</summary>
        public SignedLatchHelper Th1SwDCAux
        {
            get { return m_th1SwDCAux; }
            set { m_th1SwDCAux = value; }
        }

        /// <summary>Property for Th1DisableLeak setting:Triangle 1 leak disable control</summary>
        public UnsignedLatchHelper Th1DisableLeak
        {
            get { return m_th1DisableLeak; }
            set { m_th1DisableLeak = value; }
        }

        /// <summary>Property for Th1CmDC setting:Triangle 1 Cm DC offset control/status</summary>
        public SignedLatchHelper Th1CmDC
        {
            get { return m_th1CmDC; }
            set { m_th1CmDC = value; }
        }

        /// <summary>Property for Th1SwDC setting:Triangle 1 Switch DC offset control/status</summary>
        public SignedLatchHelper Th1SwDC
        {
            get { return m_th1SwDC; }
            set { m_th1SwDC = value; }
        }

        /// <summary>Property for Th1ForceHold setting:Triangle 1 Forced hold control</summary>
        public OnOffLatchHelper Th1ForceHold
        {
            get { return m_th1ForceHold; }
            set { m_th1ForceHold = value; }
        }

        /// <summary>Property for Th1ForceTrack setting:Triangle 1 Forced track control</summary>
        public UnsignedLatchHelper Th1ForceTrack
        {
            get { return m_th1ForceTrack; }
            set { m_th1ForceTrack = value; }
        }
        #endregion
    }
}
