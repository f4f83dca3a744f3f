using System;
using System.Xml.Serialization;

namespace HADS.Manzanita
{
    /// <summary>
    /// Class for calibration controller Register control.
    /// </summary>
    public class CalibrationControllerRegister : ManzanitaRegister
    {
        /// <summary>GainEn control. Array of 16.</summary>
        private OnOffLatchHelperArr m_gainEn;

        /// <summary>OffsetEn control. Array of 16..</summary>
        private OnOffLatchHelperArr m_offsetEn;

        /// <summary>FlashRadixEn control. Array of 16.</summary>
        private OnOffLatchHelperArr m_flashRadixEn;

        /// <summary>FlashMismatchEn control. Array of 16 x 8.</summary>
        private OnOffLatchHelperMat m_flashMismatchEn;

        /// <summary>CmosRadixEn control. Array of 16 x 16.</summary>
        private OnOffLatchHelperMat m_cmosRadixEn;

        /// <summary>Default Constructor.</summary>
        public CalibrationControllerRegister()
        {
        }

        /// <summary>
        /// This Bind calls base.Bind first, so the register-level binding is in place before the
        /// latch helpers are attached. The analog and background registers skip that step.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Removing this call would leave this register's own hardware link unbound, even
            // though its fields would still bind.
            base.Bind(hwMgr);
            LatchHelperHardwareManager latchHelperHardwareManager = new LatchHelperHardwareManager(hwMgr, this);
            m_gainEn.Bind(latchHelperHardwareManager);
            m_offsetEn.Bind(latchHelperHardwareManager);
            m_flashRadixEn.Bind(latchHelperHardwareManager);
            // The two matrix helpers are described as 16 x 8 and 16 x 16 on/off grids. Each binds
            // all of its cells through the same adapter as the 16-entry enable arrays.
            m_flashMismatchEn.Bind(latchHelperHardwareManager);
            m_cmosRadixEn.Bind(latchHelperHardwareManager);
        }	// Bind			





        #region Properties

        /// <summary>Property for GainEn control. Array of 16.</summary>
        public OnOffLatchHelperArr GainEn
        {
            get { return m_gainEn; }
            set { m_gainEn = value; }
        }

        /// <summary>Property for OffsetEn control. Array of 16..</summary>
        public OnOffLatchHelperArr OffsetEn
        {
            get { return m_offsetEn; }
            set { m_offsetEn = value; }
        }

        /// <summary>Property for FlashRadixEn control. Array of 16.</summary>
        public OnOffLatchHelperArr FlashRadixEn
        {
            get { return m_flashRadixEn; }
            set { m_flashRadixEn = value; }
        }

        /// <summary>Property for FlashMismatchEn control. Array of 16 x 8.</summary>
        public OnOffLatchHelperMat FlashMismatchEn
        {
            get { return m_flashMismatchEn; }
            set { m_flashMismatchEn = value; }
        }

        /// <summary>Property for CmosRadixEn control. Array of 16 x 16.</summary>
        public OnOffLatchHelperMat CmosRadixEn
        {
            get { return m_cmosRadixEn; }
            set { m_cmosRadixEn = value; }
        }
        #endregion
    }
}
