using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single chop filter control Register control.
    /// </summary>
    public class ChopFilterControlRegister : ManzanitaRegister
    {
        #region Variable declarations
        /// <summary>UnsharedCoeffs setting:unshared coefficient control. Array of 2.</summary>
        private SignedFixedPointLatchHelperArr m_unsharedCoeffs;

        /// <summary>SharedCoeffs setting:shared coefficients control. Array of 2.</summary>
        private SignedFixedPointLatchHelperArr m_sharedCoeffs;

        /// <summary>FullRateBypass setting:Full rate bypass control</summary>
        private OnOffLatchHelper m_fullRateBypass;

        /// <summary>IirkCoeff setting:IIR K coefficient control. Array of 8.</summary>
        private SignedFixedPointLatchHelperArr m_iirkCoeff;

        /// <summary>FirCoeff setting:FIR coefficient control</summary>
        private SignedFixedPointLatchHelper m_firCoeff;

        /// <summary>IirShiftTc setting:IIR shift and time constant control. Array of 8.</summary>
        private UnsignedLatchHelperArr m_iirShiftTc;

        /// <summary>SliceRateBypass setting:Slice filter (BW) relative to full rate bypass control</summary>
        private OnOffLatchHelper m_sliceRateBypass;
        #endregion

        #region Properties
        /// <summary>Property for UnsharedCoeffs setting:unshared coefficient control. Array of 2.</summary>
        public SignedFixedPointLatchHelperArr UnsharedCoeffs
        {
            get { return m_unsharedCoeffs; }
            set { m_unsharedCoeffs = value; }
        }

        /// <summary>Property for SharedCoeffs setting:shared coefficients control. Array of 2.</summary>
        public SignedFixedPointLatchHelperArr SharedCoeffs
        {
            get { return m_sharedCoeffs; }
            set { m_sharedCoeffs = value; }
        }

        /// <summary>Property for FullRateBypass setting:Full rate bypass control</summary>
        public OnOffLatchHelper FullRateBypass
        {
            get { return m_fullRateBypass; }
            set { m_fullRateBypass = value; }
        }

        /// <summary>Property for IirkCoeff setting:IIR K coefficient control. Array of 8.</summary>
        public SignedFixedPointLatchHelperArr IirkCoeff
        {
            get { return m_iirkCoeff; }
            set { m_iirkCoeff = value; }
        }

        /// <summary>Property for FirCoeff setting:FIR coefficient control</summary>
        public SignedFixedPointLatchHelper FirCoeff
        {
            get { return m_firCoeff; }
            set { m_firCoeff = value; }
        }

        /// <summary>Property for IirShiftTc setting:IIR shift and time constant control. Array of 8.</summary>
        public UnsignedLatchHelperArr IirShiftTc
        {
            get { return m_iirShiftTc; }
            set { m_iirShiftTc = value; }
        }

        /// <summary>Property for SliceRateBypass setting:Slice filter (BW) relative to full rate bypass control</summary>
        public OnOffLatchHelper SliceRateBypass
        {
            get { return m_sliceRateBypass; }
            set { m_sliceRateBypass = value; }
        }

        #endregion

        /// <summary>
        /// Calls base.Bind before binding the coefficient helpers, so the register itself is linked
        /// before its fields. Synchronize on the owning array relies on both steps having run.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            // The coefficient helpers are signed fixed-point, while IirShiftTc is unsigned and the
            // two bypasses are on/off. Values written through these keep the types their helpers
            // define.
            m_unsharedCoeffs.Bind(latchHelperHardwareManager);
            m_sharedCoeffs.Bind(latchHelperHardwareManager);
            m_fullRateBypass.Bind(latchHelperHardwareManager);
            m_iirkCoeff.Bind(latchHelperHardwareManager);
            m_firCoeff.Bind(latchHelperHardwareManager);
            m_iirShiftTc.Bind(latchHelperHardwareManager);
            m_sliceRateBypass.Bind(latchHelperHardwareManager);
        }	// Bind
    }

    /// <summary>
    /// Class for multiple chop filter control Registers control.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ChopFilterControlRegisterArr : LogicalMeasHW
    {
        /// <summary>Items.</summary>
        private ChopFilterControlRegister[] m_items;

        /// <summary>Items</summary>
        public ChopFilterControlRegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }	// Items

        /// <summary>
        /// Binds every chop filter register to the same hardware manager. Items must be non-null,
        /// or foreach throws, and a null element throws at the call.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            foreach (ChopFilterControlRegister logicalHw in Items)
            {
                logicalHw.Bind(hardwareManager);
            }
        }	// Bind
        /// <summary>
        /// Write the currently stored values to hardware
        /// </summary>
        public void Synchronize()
        {
            // Writes the stored values of each register to hardware in array order. It should run
            // after Bind, and the same null rules as Bind apply to Items and its elements.
            foreach (ChopFilterControlRegister logicalHw in Items)
            {
                logicalHw.Synchronize();
            }
        }
    }
}
