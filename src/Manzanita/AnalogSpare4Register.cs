namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single AnalogSpare4 Control Register control.
    /// </summary>
    public class AnalogSpare4Register : ManzanitaRegister
    {
        /// <summary>Undefined control</summary>
        private ReadOnlyLatchHelper m_undefined;

        /// <summary>FreezeDivider setting:Divider freeze control</summary>
        private OnOffLatchHelper m_freezeDivider;

        /// <summary>GlitchFilterEn setting:Triggered reset glitch filter control</summary>
        private OnOffLatchHelper m_glitchFilterEn;

        /// <summary>Th2Dutyn setting:Triangle 2 negative duty cycle control</summary>
        private UnsignedLatchHelper m_th2Dutyn;

        /// <summary>Th2Dutyp setting:Triangle 2 positive duty cycle control</summary>
        private UnsignedLatchHelper m_th2Dutyp;

        /// <summary>Th2ForceState setting:Triangle 2 Forced state control</summary>
        private UnsignedLatchHelper m_th2ForceState;

        /// <summary>Th2ForceEn setting:Triangle 2 forced control</summary>
        private OnOffLatchHelper m_th2ForceEn;

        /// <summary>Default Constructor.</summary>
        public AnalogSpare4Register()
        {
        }

        /// <summary>
        /// Binds the seven latch fields of this register to one shared adapter. A null field
        /// throws.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            m_undefined.Bind(latchHelperHardwareManager);
            m_freezeDivider.Bind(latchHelperHardwareManager);
            m_glitchFilterEn.Bind(latchHelperHardwareManager);
            // Th2Dutyn and Th2Dutyp are separate unsigned latches for the negative and positive
            // duty cycle. Both are bound, so each can be set on its own.
            m_th2Dutyn.Bind(latchHelperHardwareManager);
            m_th2Dutyp.Bind(latchHelperHardwareManager);
            // Th2ForceState is an unsigned latch while Th2ForceEn is on/off. Both are bound here,
            // so the state value and its enable can be written independently.
            m_th2ForceState.Bind(latchHelperHardwareManager);
            m_th2ForceEn.Bind(latchHelperHardwareManager);
        }

        #region Properties
        /// <summary>Property for Undefined control</summary>
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            set { m_undefined = value; }
        }

        /// <summary>Property for FreezeDivider setting:Divider freeze control</summary>
        public OnOffLatchHelper FreezeDivider
        {
            get { return m_freezeDivider; }
            set { m_freezeDivider = value; }
        }

        /// <summary>Property for GlitchFilterEn setting:Triggered reset glitch filter control</summary>
        public OnOffLatchHelper GlitchFilterEn
        {
            get { return m_glitchFilterEn; }
            set { m_glitchFilterEn = value; }
        }

        /// <summary>Property for Th2Dutyn setting:Triangle 2 negative duty cycle control</summary>
        public UnsignedLatchHelper Th2Dutyn
        {
            get { return m_th2Dutyn; }
            set { m_th2Dutyn = value; }
        }

        /// <summary>Property for Th2Dutyp setting:Triangle 2 positive duty cycle control</summary>
        public UnsignedLatchHelper Th2Dutyp
        {
            get { return m_th2Dutyp; }
            set { m_th2Dutyp = value; }
        }

        /// <summary>Property for Th2ForceState setting:Triangle 2 Forced state control</summary>
        public UnsignedLatchHelper Th2ForceState
        {
            get { return m_th2ForceState; }
            set { m_th2ForceState = value; }
        }

        /// <summary>Property for Th2ForceEn setting:Triangle 2 forced control</summary>
        public OnOffLatchHelper Th2ForceEn
        {
            get { return m_th2ForceEn; }
            set { m_th2ForceEn = value; }
        }
        #endregion
    }
}
