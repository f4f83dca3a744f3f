namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single AnalogSpare2 Control Register control.
    /// </summary>
    public class AnalogSpare2Register : ManzanitaRegister
    {
        /// <summary>Undefined control</summary>
        private ReadOnlyLatchHelper m_undefined;

        /// <summary>NBiasBusControl setting:Spare</summary>
        private UnsignedLatchHelper m_nBiasBusControl;

        /// <summary>FlOverload7 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload7;

        /// <summary>FlOverload6 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload6;

        /// <summary>FlOverload5 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload5;

        /// <summary>FlOverload4 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload4;

        /// <summary>FlOverload3 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload3;

        /// <summary>FlOverload2 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload2;

        /// <summary>FlOverload1 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload1;

        /// <summary>FlOverload0 setting:IFlash DAC overload control</summary>
        private UnsignedLatchHelper m_flOverload0;

        /// <summary>DsOverload7 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload7;

        /// <summary>DsOverload6 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload6;

        /// <summary>DsOverload5 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload5;

        /// <summary>DsOverload4 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload4;

        /// <summary>DsOverload3 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload3;

        /// <summary>DsOverload2 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload2;

        /// <summary>DsOverload1 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload1;

        /// <summary>DsOverload0 setting:Divide-by-8 overload control</summary>
        private OnOffLatchHelper m_dsOverload0;

        /// <summary>
        /// Binds all eighteen latch fields to one adapter built for this register. A null field
        /// makes the whole Bind throw partway, which leaves the earlier fields bound and the later
        /// ones unbound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            m_undefined.Bind(latchHelperHardwareManager);
            m_nBiasBusControl.Bind(latchHelperHardwareManager);
            // The overload fields are bound from index 7 down to 0, matching the declaration
            // order. No field depends on another being bound first, so the order carries no
            // dependency.
            m_flOverload7.Bind(latchHelperHardwareManager);
            m_flOverload6.Bind(latchHelperHardwareManager);
            m_flOverload5.Bind(latchHelperHardwareManager);
            m_flOverload4.Bind(latchHelperHardwareManager);
            m_flOverload3.Bind(latchHelperHardwareManager);
            m_flOverload2.Bind(latchHelperHardwareManager);
            m_flOverload1.Bind(latchHelperHardwareManager);
            m_flOverload0.Bind(latchHelperHardwareManager);
            // The DsOverload fields are on/off helpers, while the FlOverload fields at the same
            // indices are unsigned helpers. The two groups are not interchangeable even though
            // their indices pair up.
            m_dsOverload7.Bind(latchHelperHardwareManager);
            m_dsOverload6.Bind(latchHelperHardwareManager);
            m_dsOverload5.Bind(latchHelperHardwareManager);
            m_dsOverload4.Bind(latchHelperHardwareManager);
            m_dsOverload3.Bind(latchHelperHardwareManager);
            m_dsOverload2.Bind(latchHelperHardwareManager);
            m_dsOverload1.Bind(latchHelperHardwareManager);
            m_dsOverload0.Bind(latchHelperHardwareManager);
        }

        #region Properties
        /// <summary>Property for Undefined control</summary>
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            set { m_undefined = value; }
        }

        /// <summary>Property for NBiasBusControl setting:Spare</summary>
        public UnsignedLatchHelper NBiasBusControl
        {
            get { return m_nBiasBusControl; }
            // Replacing a helper through this setter after Bind does not bind the new instance.
            // Call Bind again after swapping helpers.
            set { m_nBiasBusControl = value; }
        }

        /// <summary>Property for FlOverload7 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload7
        {
            get { return m_flOverload7; }
            set { m_flOverload7 = value; }
        }

        /// <summary>Property for FlOverload6 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload6
        {
            get { return m_flOverload6; }
            set { m_flOverload6 = value; }
        }

        /// <summary>Property for FlOverload5 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload5
        {
            get { return m_flOverload5; }
            set { m_flOverload5 = value; }
        }

        /// <summary>Property for FlOverload4 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload4
        {
            get { return m_flOverload4; }
            set { m_flOverload4 = value; }
        }

        /// <summary>Property for FlOverload3 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload3
        {
            get { return m_flOverload3; }
            set { m_flOverload3 = value; }
        }

        /// <summary>Property for FlOverload2 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload2
        {
            get { return m_flOverload2; }
            set { m_flOverload2 = value; }
        }

        /// <summary>Property for FlOverload1 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload1
        {
            get { return m_flOverload1; }
            set { m_flOverload1 = value; }
        }

        /// <summary>Property for FlOverload0 setting:IFlash DAC overload control</summary>
        public UnsignedLatchHelper FlOverload0
        {
            get { return m_flOverload0; }
            set { m_flOverload0 = value; }
        }

        /// <summary>Property for DsOverload7 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload7
        {
            get { return m_dsOverload7; }
            set { m_dsOverload7 = value; }
        }

        /// <summary>Property for DsOverload6 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload6
        {
            get { return m_dsOverload6; }
            set { m_dsOverload6 = value; }
        }

        /// <summary>Property for DsOverload5 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload5
        {
            get { return m_dsOverload5; }
            set { m_dsOverload5 = value; }
        }

        /// <summary>Property for DsOverload4 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload4
        {
            get { return m_dsOverload4; }
            set { m_dsOverload4 = value; }
        }

        /// <summary>Property for DsOverload3 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload3
        {
            get { return m_dsOverload3; }
            set { m_dsOverload3 = value; }
        }

        /// <summary>Property for DsOverload2 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload2
        {
            get { return m_dsOverload2; }
            set { m_dsOverload2 = value; }
        }

        /// <summary>Property for DsOverload1 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload1
        {
            get { return m_dsOverload1; }
            set { m_dsOverload1 = value; }
        }

        /// <summary>Property for DsOverload0 setting:Divide-by-8 overload control</summary>
        public OnOffLatchHelper DsOverload0
        {
            get { return m_dsOverload0; }
            set { m_dsOverload0 = value; }
        }
        #endregion
    }
}
