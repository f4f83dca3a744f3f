/*
 * Models one background-calibration register as sixteen unsigned latch fields, plus an array type
 * that holds several such registers. Binding starts at the array:
 * BackgroundCalibrationARegisterArr.Bind hands the same HardwareManager to each register. Each
 * register's Bind then calls the inherited Bind and passes one LatchHelperHardwareManager, built
 * from that manager and the register itself, to all sixteen latches. Every latch field and every
 * array element must be assigned before Bind runs, because a null one throws.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single BackgroundCalibrationA Register control.
    /// </summary>
    public class BackgroundCalibrationARegister : ManzanitaRegister
    {
        /// <summary>IntMaxGain control.</summary>
        private UnsignedLatchHelper m_intMaxGain;

        /// <summary>IntMaxOffset control.</summary>
        private UnsignedLatchHelper m_intMaxOffset;

        /// <summary>IntMaxFlash control.</summary>
        private UnsignedLatchHelper m_intMaxFlash;

        /// <summary>AddSubOffset control.</summary>
        private UnsignedLatchHelper m_addSubOffset;

        /// <summary>AddSubFlashRadix control.</summary>
        private UnsignedLatchHelper m_addSubFlashRadix;

        /// <summary>AddSubFlashMismatch control.</summary>
        private UnsignedLatchHelper m_addSubFlashMismatch;

        /// <summary>AddSubGain control.</summary>
        private UnsignedLatchHelper m_addSubGain;

        /// <summary>MuOffset control.</summary>
        private UnsignedLatchHelper m_muOffset;

        /// <summary>MuFlashRadix control.</summary>
        private UnsignedLatchHelper m_muFlashRadix;

        /// <summary>MuFlashMismatch control.</summary>
        private UnsignedLatchHelper m_muFlashMismatch;

        /// <summary>MuGain control.</summary>
        private UnsignedLatchHelper m_muGain;

        /// <summary>LatGainFine control.</summary>
        private UnsignedLatchHelper m_latGainFine;

        /// <summary>LatOffsetFine control.</summary>
        private UnsignedLatchHelper m_latOffsetFine;

        /// <summary>LatGainCoarse control.</summary>
        private UnsignedLatchHelper m_latGainCoarse;

        /// <summary>LatOffsetCoarse control.</summary>
        private UnsignedLatchHelper m_latOffsetCoarse;

        /// <summary>LatFlash control.</summary>
        private UnsignedLatchHelper m_latFlash;

        /// <summary>Default Constructor.</summary>
        public BackgroundCalibrationARegister()
        {
        }

        /// <summary>
        /// Binds this register and then its sixteen latch fields, in declaration order, to one
        /// adapter that pairs the given HardwareManager with this register.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The inherited binding for the register itself runs before any latch is bound, so it
            // has finished by the time the adapter below is created.
            base.Bind(hwMgr);
            // One adapter is built per call and shared by all sixteen latches. Calling Bind again
            // builds a fresh adapter and passes that one to every latch.
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            // A null latch field raises a NullReferenceException at its call. Binding then stops
            // partway: latches earlier in the list are bound and later ones are not.
            m_intMaxGain.Bind(latchHelperHardwareManager);
            m_intMaxOffset.Bind(latchHelperHardwareManager);
            m_intMaxFlash.Bind(latchHelperHardwareManager);
            m_addSubOffset.Bind(latchHelperHardwareManager);
            m_addSubFlashRadix.Bind(latchHelperHardwareManager);
            m_addSubFlashMismatch.Bind(latchHelperHardwareManager);
            m_addSubGain.Bind(latchHelperHardwareManager);
            m_muOffset.Bind(latchHelperHardwareManager);
            m_muFlashRadix.Bind(latchHelperHardwareManager);
            m_muFlashMismatch.Bind(latchHelperHardwareManager);
            m_muGain.Bind(latchHelperHardwareManager);
            m_latGainFine.Bind(latchHelperHardwareManager);
            m_latOffsetFine.Bind(latchHelperHardwareManager);
            m_latGainCoarse.Bind(latchHelperHardwareManager);
            m_latOffsetCoarse.Bind(latchHelperHardwareManager);
            m_latFlash.Bind(latchHelperHardwareManager);
        }



        #region Properties

        /// <summary>Property for IntMaxGain control</summary>
        public UnsignedLatchHelper IntMaxGain
        {
            // The setters below only replace the field. A latch assigned after Bind has run is not
            // bound by this register until Bind is called again.
            get { return m_intMaxGain; }
            set { m_intMaxGain = value; }
        }

        /// <summary>Property for IntMaxOffset control</summary>
        public UnsignedLatchHelper IntMaxOffset
        {
            get { return m_intMaxOffset; }
            set { m_intMaxOffset = value; }
        }

        /// <summary>Property for IntMaxFlash control</summary>
        public UnsignedLatchHelper IntMaxFlash
        {
            get { return m_intMaxFlash; }
            set { m_intMaxFlash = value; }
        }

        /// <summary>Property for AddSubOffset control</summary>
        public UnsignedLatchHelper AddSubOffset
        {
            get { return m_addSubOffset; }
            set { m_addSubOffset = value; }
        }

        /// <summary>Property for AddSubFlashRadix control</summary>
        public UnsignedLatchHelper AddSubFlashRadix
        {
            get { return m_addSubFlashRadix; }
            set { m_addSubFlashRadix = value; }
        }

        /// <summary>Property for AddSubFlashMismatch control</summary>
        public UnsignedLatchHelper AddSubFlashMismatch
        {
            get { return m_addSubFlashMismatch; }
            set { m_addSubFlashMismatch = value; }
        }

        /// <summary>Property for AddSubGain control</summary>
        public UnsignedLatchHelper AddSubGain
        {
            get { return m_addSubGain; }
            set { m_addSubGain = value; }
        }

        /// <summary>Property for MuOffset control</summary>
        public UnsignedLatchHelper MuOffset
        {
            get { return m_muOffset; }
            set { m_muOffset = value; }
        }

        /// <summary>Property for MuFlashRadix control</summary>
        public UnsignedLatchHelper MuFlashRadix
        {
            get { return m_muFlashRadix; }
            set { m_muFlashRadix = value; }
        }

        /// <summary>Property for MuFlashMismatch control</summary>
        public UnsignedLatchHelper MuFlashMismatch
        {
            get { return m_muFlashMismatch; }
            set { m_muFlashMismatch = value; }
        }

        /// <summary>Property for MuGain control</summary>
        public UnsignedLatchHelper MuGain
        {
            get { return m_muGain; }
            set { m_muGain = value; }
        }

        /// <summary>Property for LatGainFine control</summary>
        public UnsignedLatchHelper LatGainFine
        {
            get { return m_latGainFine; }
            set { m_latGainFine = value; }
        }

        /// <summary>Property for LatOffsetFine control</summary>
        public UnsignedLatchHelper LatOffsetFine
        {
            get { return m_latOffsetFine; }
            set { m_latOffsetFine = value; }
        }

        /// <summary>Property for LatGainCoarse control</summary>
        public UnsignedLatchHelper LatGainCoarse
        {
            get { return m_latGainCoarse; }
            set { m_latGainCoarse = value; }
        }

        /// <summary>Property for LatOffsetCoarse control</summary>
        public UnsignedLatchHelper LatOffsetCoarse
        {
            get { return m_latOffsetCoarse; }
            set { m_latOffsetCoarse = value; }
        }

        /// <summary>Property for LatFlash control</summary>
        public UnsignedLatchHelper LatFlash
        {
            get { return m_latFlash; }
            set { m_latFlash = value; }
        }
        #endregion
    }

    /// <summary>
    /// Class for multiple BackgroundCalibrationA Registers control.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BackgroundCalibrationARegisterArr : LogicalMeasHW
    {
        /// <summary>Items.</summary>
        private BackgroundCalibrationARegister[] m_items;

        /// <summary>
        /// Binds every register in Items with the same HardwareManager. Each register builds its
        /// own adapter, so no latch is shared between registers. Unlike the register's Bind, this
        /// one does not call base.Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // A null m_items throws here, and an empty array binds nothing. A null element throws
            // at its index after the earlier elements are bound. For example, with three items
            // where Items[1] is null, Items[0] is bound, the exception follows, and Items[2] is
            // never reached.
            for (int i = 0; i < m_items.Length; i++)
            {
                // Each register's own Bind binds that register's sixteen latches, so a null latch
                // in any item also stops the loop.
                m_items[i].Bind(hwMgr);
            }
        }



        /// <summary>Items</summary>
        public BackgroundCalibrationARegister[] Items
        {
            // The getter returns the array reference itself, so changes made through it alter
            // m_items directly. Registers placed in it after Bind stay unbound until Bind runs
            // again.
            get { return m_items; }
            set { m_items = value; }
        }
    }
}
