/*
 * Switch whose opened and closed latch codes can be configured. Codes not set explicitly default
 * to 0 and 1, and Init swaps them to 1 and 0 for negative logic. Init also forces the switch open.
 */
using Agilent.Physics.Logical;

namespace HADS
{
    public class SpecifiedValueSwitch : BasicSwitch
    {

        //
        // Private variables.
        //
        bool m_OpenValueSpecified;
        /// <summary>
        /// These flags record which codes were assigned through the properties, so Init does not
        /// replace them.
        /// </summary>
        bool m_ClosedValueSpecified;

        //
        // CTOR
        //
        public SpecifiedValueSwitch()
        {
            m_latchValueForOpened = 0;
            m_latchValueForClosed = 1;
            m_OpenValueSpecified = false;
            m_ClosedValueSpecified = false;
        }

        //
        // Accessor properties
        //
        public int LatchOpenValue
        {
            get
            {
                return m_latchValueForOpened;
            }
            set
            {
                m_latchValueForOpened = value;
                m_OpenValueSpecified = true;
            }
        }

        public int LatchClosedValue
        {
            get
            {
                return m_latchValueForClosed;
            }
            set
            {
                m_latchValueForClosed = value;
                m_ClosedValueSpecified = true;
            }
        }

        //
        // Public Functions
        //
        public override void Init()
        {
            // Reassigns the configured settling time so that the inherited setter runs again.
            SettlingInMilliSecs = SettlingInMilliSecs;
            // For example, negative logic with only LatchClosedValue set to 3 ends with opened 1
            // and closed 3.
            if (SwitchLogic == SenseEnum.Negative)
            {
                if (m_OpenValueSpecified == false)
                {
                    m_latchValueForOpened = 1;
                }
                if (m_ClosedValueSpecified == false)
                {
                    m_latchValueForClosed = 0;
                }
            }
            //Open the rf in switches
            m_sync = true;
            SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_sync = false;
        }
    }
}
