namespace HADS.Manzanita
{
    /// <summary>
    /// Represents the signals that need to be written to the Manzanita FPGA for a description of
    /// Manzanita see ManzanitaBoard.cs.
    /// </summary>
    public class ChopFilterUnsharedControlRegister: ManzanitaRegister
    {
        /// <summary>
        /// Exposed through public setters, so a replacement assigned after Bind stays unbound until
        /// Bind runs again.
        /// </summary>
        private SignedFixedPointLatchHelperArr m_unsharedCoeffs;
        private OnOffLatchHelper m_fullRateBypass;

        /// <summary>
        /// Contains the programmable coefficients used in the second stage chop filter.
        /// </summary>
        public SignedFixedPointLatchHelperArr UnsharedCoeffs
        {
            get { return m_unsharedCoeffs; }
            set { m_unsharedCoeffs = value; }
        }

        /// <summary>
        /// If 1, bypasses the chop filter and passes data straight to the roofing filter.
        /// If 0, passes the data through the chop filter rounding appropriately.
        /// This control is used for ZIF mode, as well as Field and Base modes.
        /// </summary>
        public OnOffLatchHelper FullRateBypass
        {
            get { return m_fullRateBypass; }
            set { m_fullRateBypass = value; }
        }

        /// <summary>
        /// Sets the hardware manager and binds all register signals to their corresponding hardware controls.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            //You must call the base class before you call the Bind on any sub object.
            //This sets the ParentMeas property.
            base.Bind(hwMgr);

            // The latch helpers bind through this wrapper rather than hwMgr directly, so each
            // signal is tied to this register as well as to the hardware manager.
            LatchHelperHardwareManager hwm = new LatchHelperHardwareManager(hwMgr, this);

            // Both fields must be assigned before Bind; a null helper throws here and leaves the
            // register half bound.
            m_unsharedCoeffs.Bind(hwm);
            m_fullRateBypass.Bind(hwm);
        }
    }
}
