namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single Analog timing Register control.
    /// </summary>
    public class AnalogTimingRegister : ManzanitaRegister
    {
        /// <summary>RefDelayAdj setting:Reference Clock delay control.</summary>
        private UnsignedLatchHelper m_refDelayAdj;

        /// <summary>m_syncDisable setting:Sync Generator Disable.</summary>
        private UnsignedLatchHelper m_syncDisable;

        /// <summary>m_phaseMonDisable setting:Phase Monitor Capture Disable.</summary>
        private UnsignedLatchHelper m_phaseMonDisable;

        /// <summary>Ck2gInBias setting:2G Input Clock bias I control.</summary>
        private SignedLatchHelper m_ck2gInBias;

        /// <summary>Ck2gTH1SwDC setting:Triangle 1 Switch DC offset readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1SwDC;

        /// <summary>Ck2gTH1CmDelC setting:Triangle 1 Cm Delay Coarse readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1CmDelC;

        /// <summary>Ck2gTH1LSFWd setting:Triangle 1 Sample Fall Width readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1LSFWd;

        /// <summary>Ck2gTH1CmDC setting:Triangle 1 Cm DC offset readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1CmDC;

        /// <summary>Ck2gTH1CmDelF setting:Triangle 1 Cm Delay Fine readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1CmDelF;

        /// <summary>Ck2gTH1CmDel setting:Triangle 1 Cm Delay Control (Fine and Course).</summary>
        private UnsignedLatchHelper m_ck2gTH1CmDel;

        /// <summary>Ck2gTH1DelC setting:Triangle 1 Delay Coarse readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1DelC;

        /// <summary>Ck2gTH1DelF setting:Triangle 1 Delay Fine readback.</summary>
        private ReadOnlyLatchHelper m_ck2gTH1DelF;

        /// <summary>Ck2gDDACBias setting:2G Divided DAC clock bias control.</summary>
        private SignedLatchHelper m_ck2gDDACBias;

        /// <summary>Ck2gDDACDC setting:Divide 6.67 DAC clock DC offset readback.</summary>
        private ReadOnlyLatchHelper m_ck2gDDACDC;

        /// <summary>Ck2gDDACDelC setting:Divide 6.67 DAC clock delay coarse readback.</summary>
        private ReadOnlyLatchHelper m_ck2gDDACDelC;

        /// <summary>Ck2gDDACDelF setting:Divided DAC Clock Delay Fine readback.</summary>
        private ReadOnlyLatchHelper m_ck2gDDACDelF;

        /// <summary>Ck2gDDACDel setting:Divided DAC Clock Delay Control (Fine and Course).</summary>
        private UnsignedLatchHelper m_ck2gDDACDel;

        /// <summary>Ck2gSyCkBias setting:2G Sync Clock Bias control.</summary>
        private SignedLatchHelper m_ck2gSyCkBias;

        /// <summary>Ck1gDDMxDelayF setting:1G Divique Clock delay fine readback.</summary>
        private ReadOnlyLatchHelper m_ck1gDDMxDelayF;

        /// <summary>Ck1gDDMxDelay setting:1G Divique Clock Delay Control (Fine and Coarse).</summary>
        private UnsignedLatchHelper m_ck1gDDMxDelay;

        /// <summary>Ck6mDelay control:6M Counter Reset Delay (7 bits).</summary>
        private UnsignedLatchHelperArr m_ck6mDelay;

        /// <summary>Ck3mADCDelay control:3M ADC Gating Delay 0.</summary>
        private UnsignedLatchHelperArr m_ck3mADCDelay;

        /// <summary>Ck3mTH2Delay control:3M TH2 Delay Control.</summary>
        private SignedLatchHelperArr m_ck3mTH2Delay;

        /// <summary>Ck3mSXClkDelay setting:3M SX Clock Delay Control.</summary>
        private UnsignedLatchHelper m_ck3mSXClkDelay;

        /// <summary>CkPhaseRefDelay setting:Phase reference delay control.</summary>
        private UnsignedLatchHelper m_ckPhaseRefDelay;

        /// <summary>Default Constructor.</summary>
        public AnalogTimingRegister()
        {
        }

        /// <summary>
        /// Binds the writable timing controls and their read-only readbacks to one adapter built
        /// for this register. Every field, including the three array fields, must be non-null, or
        /// the call throws partway through.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            // RefDelayAdj, SyncDisable and PhaseMonDisable are all unsigned helpers, even the two
            // whose names describe disables, so they take numeric values rather than on/off
            // values.
            m_refDelayAdj.Bind(latchHelperHardwareManager);
            m_syncDisable.Bind(latchHelperHardwareManager);
            m_phaseMonDisable.Bind(latchHelperHardwareManager);
            m_ck2gInBias.Bind(latchHelperHardwareManager);
            // The Ck2gTH1 readbacks (SwDC, CmDelC, LSFWd, CmDC, CmDelF, DelC, DelF) are read-only
            // helpers bound next to the single writable Ck2gTH1CmDel. Writes go only through the
            // combined fine-and-coarse control.
            m_ck2gTH1SwDC.Bind(latchHelperHardwareManager);
            m_ck2gTH1CmDelC.Bind(latchHelperHardwareManager);
            m_ck2gTH1LSFWd.Bind(latchHelperHardwareManager);
            m_ck2gTH1CmDC.Bind(latchHelperHardwareManager);
            m_ck2gTH1CmDelF.Bind(latchHelperHardwareManager);
            m_ck2gTH1CmDel.Bind(latchHelperHardwareManager);
            m_ck2gTH1DelC.Bind(latchHelperHardwareManager);
            m_ck2gTH1DelF.Bind(latchHelperHardwareManager);
            // This group repeats the same pattern for the divided DAC clock. Ck2gDDACBias is
            // signed, the DC, coarse and fine values are readbacks, and Ck2gDDACDel is the
            // writable combined delay.
            m_ck2gDDACBias.Bind(latchHelperHardwareManager);
            m_ck2gDDACDC.Bind(latchHelperHardwareManager);
            m_ck2gDDACDelC.Bind(latchHelperHardwareManager);
            m_ck2gDDACDelF.Bind(latchHelperHardwareManager);
            m_ck2gDDACDel.Bind(latchHelperHardwareManager);
            m_ck2gSyCkBias.Bind(latchHelperHardwareManager);
            // The 1G clock exposes only a fine readback next to its combined writable delay, not a
            // coarse readback.
            m_ck1gDDMxDelayF.Bind(latchHelperHardwareManager);
            m_ck1gDDMxDelay.Bind(latchHelperHardwareManager);

            // These are array helpers whose Bind is expected to cover each element. Ck3mTH2Delay
            // is signed while the other two arrays are unsigned.
            m_ck6mDelay.Bind(latchHelperHardwareManager);
            m_ck3mADCDelay.Bind(latchHelperHardwareManager);
            m_ck3mTH2Delay.Bind(latchHelperHardwareManager);
            // The single-value 3M SX clock delay and the phase reference delay are bound last.
            // There is no order dependency with the arrays above.
            m_ck3mSXClkDelay.Bind(latchHelperHardwareManager);
            m_ckPhaseRefDelay.Bind(latchHelperHardwareManager);
        }

        #region Properties

        /// <summary>Property for Ref Delay Adjust setting</summary>
        public UnsignedLatchHelper RefDelayAdj
        {
            get { return m_refDelayAdj; }
            set { m_refDelayAdj = value; }
        }

        /// <summary>Property for Sync Disable setting</summary>
        public UnsignedLatchHelper SyncDisable
        {
            get { return m_syncDisable; }
            set { m_syncDisable = value; }
        }

        /// <summary>Property for Phase Monotor setting</summary>
        public UnsignedLatchHelper PhaseMonDisable
        {
            get { return m_phaseMonDisable; }
            set { m_phaseMonDisable = value; }
        }

        /// <summary>Property for m_ck2gInBias setting</summary>
        public SignedLatchHelper Ck2gInBias
        {
            get { return m_ck2gInBias; }
            set { m_ck2gInBias = value; }
        }

        /// <summary>Property for m_ck2gTH1SwDC setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1SwDC
        {
            get { return m_ck2gTH1SwDC; }
            // Even the read-only readback fields expose setters. A helper supplied after Bind is
            // not bound until Bind runs again.
            set { m_ck2gTH1SwDC = value; }
        }

        /// <summary>Property for m_ck2gTH1CmDelC setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1CmDelC
        {
            get { return m_ck2gTH1CmDelC; }
            set { m_ck2gTH1CmDelC = value; }
        }

        /// <summary>Property for m_ck2gTH1LSFWd setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1LSFWd
        {
            get { return m_ck2gTH1LSFWd; }
            set { m_ck2gTH1LSFWd = value; }
        }

        /// <summary>Property for m_ck2gTH1CmDC setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1CmDC
        {
            get { return m_ck2gTH1CmDC; }
            set { m_ck2gTH1CmDC = value; }
        }

        /// <summary>Property for m_ck2gTH1CmDelF setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1CmDelF
        {
            get { return m_ck2gTH1CmDelF; }
            set { m_ck2gTH1CmDelF = value; }
        }

        /// <summary>Property for m_ck2gTH1CmDel setting</summary>
        public UnsignedLatchHelper Ck2gTH1CmDel
        {
            get { return m_ck2gTH1CmDel; }
            set { m_ck2gTH1CmDel = value; }
        }

        /// <summary>Property for m_ck2gTH1DelC setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1DelC
        {
            get { return m_ck2gTH1DelC; }
            set { m_ck2gTH1DelC = value; }
        }

        /// <summary>Property for m_ck2gTH1DelF setting</summary>
        public ReadOnlyLatchHelper Ck2gTH1DelF
        {
            get { return m_ck2gTH1DelF; }
            set { m_ck2gTH1DelF = value; }
        }

        /// <summary>Property for m_ck2gDDACBias setting</summary>
        public SignedLatchHelper Ck2gDDACBias
        {
            get { return m_ck2gDDACBias; }
            set { m_ck2gDDACBias = value; }
        }

        /// <summary>Property for m_ck2gDDACDC setting</summary>
        public ReadOnlyLatchHelper Ck2gDDACDC
        {
            get { return m_ck2gDDACDC; }
            set { m_ck2gDDACDC = value; }
        }

        /// <summary>Property for m_ck2gDDACDelC setting</summary>
        public ReadOnlyLatchHelper Ck2gDDACDelC
        {
            get { return m_ck2gDDACDelC; }
            set { m_ck2gDDACDelC = value; }
        }

        /// <summary>Property for m_ck2gDDACDelF setting</summary>
        public ReadOnlyLatchHelper Ck2gDDACDelF
        {
            get { return m_ck2gDDACDelF; }
            set { m_ck2gDDACDelF = value; }
        }

        /// <summary>Property for m_ck2gDDACDel setting</summary>
        public UnsignedLatchHelper Ck2gDDACDel
        {
            get { return m_ck2gDDACDel; }
            set { m_ck2gDDACDel = value; }
        }

        /// <summary>Property for m_ck2gSyCkBias setting</summary>
        public SignedLatchHelper Ck2gSyCkBias
        {
            get { return m_ck2gSyCkBias; }
            set { m_ck2gSyCkBias = value; }
        }

        /// <summary>Property for m_ck1gDDMxDelayF setting</summary>
        public ReadOnlyLatchHelper Ck1gDDMxDelayF
        {
            get { return m_ck1gDDMxDelayF; }
            set { m_ck1gDDMxDelayF = value; }
        }

        /// <summary>Property for m_ck1gDDMxDelay setting</summary>
        public UnsignedLatchHelper Ck1gDDMxDelay
        {
            get { return m_ck1gDDMxDelay; }
            set { m_ck1gDDMxDelay = value; }
        }

        /// <summary>Property for m_ck6mDelay control</summary>
        public UnsignedLatchHelperArr Ck6mDelay
        {
            get { return m_ck6mDelay; }
            // The array helper is replaced as a whole. Its elements are not rebound automatically.
            set { m_ck6mDelay = value; }
        }

        /// <summary>Property for m_ck3mADCDelay setting</summary>
        public UnsignedLatchHelperArr Ck3mADCDelay
        {
            get { return m_ck3mADCDelay; }
            set { m_ck3mADCDelay = value; }
        }

        /// <summary>Property for m_ck3mTH2Delay setting</summary>
        public SignedLatchHelperArr Ck3mTH2Delay
        {
            get { return m_ck3mTH2Delay; }
            set { m_ck3mTH2Delay = value; }
        }

        /// <summary>Property for m_ck3mSXClkDelay setting</summary>
        public UnsignedLatchHelper Ck3mSXClkDelay
        {
            get { return m_ck3mSXClkDelay; }
            set { m_ck3mSXClkDelay = value; }
        }

        /// <summary>Property for m_ckPhaseRefDelay setting</summary>
        public UnsignedLatchHelper CkPhaseRefDelay
        {
            get { return m_ckPhaseRefDelay; }
            set { m_ckPhaseRefDelay = value; }
        }



        #endregion
    }
}
