namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single AnalogDac Control Register control.
    /// </summary>
    public class AnalogDACControlRegister : ManzanitaRegister
    {
        /// <summary>FlDACIAdj setting:IFlash DAC I control</summary>
        private UnsignedLatchHelperArr m_flDACIAdj;

        /// <summary>FlIFine setting:IFlash fine current control</summary>
        private UnsignedLatchHelperArr m_flIFine;

        /// <summary>FlIDither setting:IFlash dither current control</summary>
        private UnsignedLatchHelperArr m_flIDither;

        /// <summary>ViGmAdj setting:Vi-DAC bias current I control</summary>
        private SignedLatchHelperArr m_viGmAdj;

        /// <summary>ViOffsetAdj setting:Vi-DAC offset control</summary>
        private SignedLatchHelperArr m_viOffsetAdj;

        /// <summary>CompTimeAdj04 setting:Comparators 0 and 4</summary>
        private UnsignedLatchHelper m_compTimeAdj04;

        /// <summary>CompTimeAdj15 setting:Comparators 1 and 5</summary>
        private UnsignedLatchHelper m_compTimeAdj15;

        /// <summary>CompTimeAdj26 setting:Comparators 2 and 6</summary>
        private UnsignedLatchHelper m_compTimeAdj26;

        /// <summary>CompTimeAdj37 setting:Comparators 3 and 7</summary>
        private UnsignedLatchHelper m_compTimeAdj37;

        /// <summary>DisableGate setting:Disable gating pulse</summary>
        private OnOffLatchHelper m_disableGate;

        /// <summary>Default Constructor.</summary>
        public AnalogDACControlRegister()
        {
        }

        /// <summary>
        /// Binds every latch field to one LatchHelperHardwareManager built for this register, so
        /// all of them resolve against this register. Each field must already be assigned, because
        /// a null field throws here. Like the calibration and chop filter registers, this Bind
        /// calls base.Bind first.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // One shared adapter is created per Bind call and is owned by this register, so
            // calling Bind again replaces the binding with a fresh adapter.
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            m_flDACIAdj.Bind(latchHelperHardwareManager);
            m_flIFine.Bind(latchHelperHardwareManager);
            m_flIDither.Bind(latchHelperHardwareManager);
            // The ViGmAdj and ViOffsetAdj arrays are signed latch helpers, while the IFlash arrays
            // above are unsigned. Keep that split if the field types change.
            m_viGmAdj.Bind(latchHelperHardwareManager);
            m_viOffsetAdj.Bind(latchHelperHardwareManager);
            // The four comparator timing fields each cover a pair of comparators, 0/4, 1/5, 2/6
            // and 3/7. Binding all four covers comparators 0 to 7.
            m_compTimeAdj04.Bind(latchHelperHardwareManager);
            m_compTimeAdj15.Bind(latchHelperHardwareManager);
            m_compTimeAdj26.Bind(latchHelperHardwareManager);
            m_compTimeAdj37.Bind(latchHelperHardwareManager);
            m_disableGate.Bind(latchHelperHardwareManager);
        }

        #region Properties
        /// <summary>Property for FlDACIAdj setting:IFlash DAC I control</summary>
        public UnsignedLatchHelperArr FlDACIAdj
        {
            get { return m_flDACIAdj; }
            // The setter swaps in the helper object itself and does not rebind it. A helper
            // assigned after Bind stays unbound until Bind runs again.
            set { m_flDACIAdj = value; }
        }

        /// <summary>Property for FlIFine setting:IFlash fine current control</summary>
        public UnsignedLatchHelperArr FlIFine
        {
            get { return m_flIFine; }
            set { m_flIFine = value; }
        }

        /// <summary>Property for FlIDither setting:IFlash dither current control</summary>
        public UnsignedLatchHelperArr FlIDither
        {
            get { return m_flIDither; }
            set { m_flIDither = value; }
        }

        /// <summary>Property for ViGmAdj setting:Vi-DAC bias current I control</summary>
        public SignedLatchHelperArr ViGmAdj
        {
            get { return m_viGmAdj; }
            set { m_viGmAdj = value; }
        }

        /// <summary>Property for ViOffsetAdj setting:Vi-DAC offset control</summary>
        public SignedLatchHelperArr ViOffsetAdj
        {
            get { return m_viOffsetAdj; }
            set { m_viOffsetAdj = value; }
        }

        /// <summary>Property for CompTimeAdj04 setting:Comparators 0 and 4</summary>
        public UnsignedLatchHelper CompTimeAdj04
        {
            get { return m_compTimeAdj04; }
            set { m_compTimeAdj04 = value; }
        }

        /// <summary>Property for CompTimeAdj15 setting:Comparators 1 and 5</summary>
        public UnsignedLatchHelper CompTimeAdj15
        {
            get { return m_compTimeAdj15; }
            set { m_compTimeAdj15 = value; }
        }

        /// <summary>Property for CompTimeAdj26 setting:Comparators 2 and 6</summary>
        public UnsignedLatchHelper CompTimeAdj26
        {
            get { return m_compTimeAdj26; }
            set { m_compTimeAdj26 = value; }
        }

        /// <summary>Property for CompTimeAdj37 setting:Comparators 3 and 7</summary>
        public UnsignedLatchHelper CompTimeAdj37
        {
            get { return m_compTimeAdj37; }
            set { m_compTimeAdj37 = value; }
        }

        /// <summary>Property for DisableGate setting:Disable gating pulse</summary>
        public OnOffLatchHelper DisableGate
        {
            get { return m_disableGate; }
            set { m_disableGate = value; }
        }
        #endregion
    }
}
