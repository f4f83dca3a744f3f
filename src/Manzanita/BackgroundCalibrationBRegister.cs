using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class for single BackgroundCalibrationB Register control.
    /// </summary>
    public class BackgroundCalibrationBRegister : ManzanitaRegister
    {
        /// <summary>IntMaxBEStg control. Array of 16.</summary>
        private UnsignedLatchHelperArr m_intMaxBeStg;

        /// <summary>AddSubStgRadix control. Array of 15..</summary>
        private UnsignedLatchHelperArr m_addSubStgRadix;

        /// <summary>MuBEStgRadix control. Array of 15.</summary>
        private UnsignedLatchHelperArr m_muBeStgRadix;

        /// <summary>LatBEStgRadix control. Array of 15.</summary>
        private UnsignedLatchHelperArr m_latBeStgRadix;

        /// <summary>Default Constructor.</summary>
        public BackgroundCalibrationBRegister()
        {
        }

        /// <summary>
        /// Binds the four per-stage array helpers to one adapter for this register. Per the field
        /// comments, IntMaxBEStg has 16 entries and the three radix arrays have 15, but the array
        /// lengths are not checked here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            // Each array helper is expected to bind its own elements, so one call covers every
            // stage.
            m_intMaxBeStg.Bind(latchHelperHardwareManager);
            m_addSubStgRadix.Bind(latchHelperHardwareManager);
            m_muBeStgRadix.Bind(latchHelperHardwareManager);
            m_latBeStgRadix.Bind(latchHelperHardwareManager);
        }



        #region Properties

        /// <summary>Property for IntMaxBEStg  control. Array of 16.</summary>
        public UnsignedLatchHelperArr IntMaxBEStg
        {
            get { return m_intMaxBeStg; }
            set { m_intMaxBeStg = value; }
        }

        /// <summary>Property for AddSubStgRadix control. Array of 15..</summary>
        public UnsignedLatchHelperArr AddSubStgRadix
        {
            get { return m_addSubStgRadix; }
            set { m_addSubStgRadix = value; }
        }

        /// <summary>Property for MuBEStgRadix control. Array of 15.</summary>
        public UnsignedLatchHelperArr MuBEStgRadix
        {
            get { return m_muBeStgRadix; }
            set { m_muBeStgRadix = value; }
        }

        /// <summary>Property for LatBEStgRadix control. Array of 15.</summary>
        public UnsignedLatchHelperArr LatBEStgRadix
        {
            get { return m_latBeStgRadix; }
            set { m_latBeStgRadix = value; }
        }
        #endregion
    }

    /// <summary>
    /// Class for multiple BackgroundCalibrationB Regsiters control.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BackgroundCalibrationBRegisterArr : LogicalMeasHW
    {
        /// <summary>Items.</summary>
        private BackgroundCalibrationBRegister[] m_items;

        /// <summary>
        /// Binds each register in Items to the shared hardware manager. A null array or a null
        /// element throws, and an empty array does nothing.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i].Bind(hwMgr);
            }
        }



        /// <summary>Items</summary>
        public BackgroundCalibrationBRegister[] Items
        {
            get { return m_items; }
            // A newly assigned array is not bound until Bind runs again.
            set { m_items = value; }
        }
    }
}
