/*
 * Negative-sense switch for the mechanical attenuator bypass, with an extra status latch. Bind
 * must bind both the base switch and BypassStatus before Init runs. Init reads the status once and
 * caches whether any bit of the BypassConnected mask is set. It then picks the opened and closed
 * latch codes for the current logic sense and forces the switch Closed. MechAttenBypass reports
 * the cached status and does not re-read hardware.
 */
using Agilent.Physics.Physics;
using Agilent.Physics.Logical;

namespace HADS
{
    public class MechAttenBypassSwitch : BasicSwitch
    {

        //
        // Bit values for Bypass status readback.
        //
        const ulong BypassConnected = 0xc;
        //
        // Additional inputs.
        //

        public ManagedLatch BypassStatus;

        //
        // Private variables.
        //
        bool m_MechAttenBypassConnected;

        public bool MechAttenBypass
        {
            get
            {
                return m_MechAttenBypassConnected;
            }
        }

        public bool BypassRouted
        {
            get
            {
                bool routed = false;
                // Compares the raw enum value with 0 rather than with a named position.
                if((int)SwitchPosition == 0)
                {
                    routed = true;
                }
                return routed;
            }
        }
        //
        // CTOR
        //
        public MechAttenBypassSwitch()
        {
            m_MechAttenBypassConnected = false;
            //Logic of using bypass switch is negative
            SwitchLogic = BasicSwitch.SenseEnum.Negative;
        }


        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);
            BypassStatus.Bind(hdwMgr);
        }

        public override void Init()
        {
            uint latchValue = 0;
            base.Init();

            BypassStatus.Get(ref latchValue);
            if ((latchValue & BypassConnected) != 0)
            {
                m_MechAttenBypassConnected = true;
            }
            else
            {
                m_MechAttenBypassConnected = false;
            }
            // With negative logic, opened is written as 1 and closed as 0; any other sense uses
            // the reverse.
            if (SwitchLogic != BasicSwitch.SenseEnum.Negative)
            {
                m_latchValueForOpened = 0;
                m_latchValueForClosed = 1;
            }
            else
            {
                m_latchValueForOpened = 1;
                m_latchValueForClosed = 0;
            }
            m_sync = true;
            SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_sync = false;
        }
    }
}
