/*
 * Single shared arbiter for two card-cage trigger lines and two external trigger-out gates,
 * recording the name of the user that holds each slot. A request gets the first slot, then the
 * second. When both belong to others it gets UNKNOWN and a critical trace. A repeated request by a
 * holder returns the slot it already has. Releases clear a slot only when the caller's name
 * matches, and GetSCCTByUserName reports which line a name holds.
 */
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    public class SharedTriggerManager
    {
        static SharedTriggerManager m_Instance = null;

        // The respond string "" means the hardware is free.  
        // A non empty responds string indicates that hardware has been allocated.
        string m_Trig1UserName = "";

        string m_Trig2UserName = "";

        string m_GateArmUserName = "";

        string m_GateTrigUserName = "";

        /// <summary>
        /// The static constructor builds the one instance when the type is first used, and the
        /// private constructor keeps other code from creating more.
        /// </summary>
        static SharedTriggerManager()
        {
            m_Instance = new SharedTriggerManager();
        }

        private SharedTriggerManager()
        {
        }

        public static SharedTriggerManager Instance
        {
            get
            {
                return m_Instance;
            }
        }

        // userName is a string which represents the requestors identity.
        public SharedCardCageTrigger RequestSharedCardCageTriggerLine(string userName)
        {
            SharedCardCageTrigger retVal = SharedCardCageTrigger.UNKNOWN;

            // Worked cases: with both lines free, user A gets TRIG_1 and B then gets TRIG_2. If A
            // asks again it gets TRIG_1 back, and a third user gets UNKNOWN. If TRIG_1 is free but
            // A holds TRIG_2, the first test fails and A is given TRIG_2 again, not a second line.
            if (((m_Trig1UserName == "") && (m_Trig2UserName != userName)) || (m_Trig1UserName == userName))
            {
                retVal = SharedCardCageTrigger.TRIG_1;
                m_Trig1UserName = userName;
            }
            else if ((m_Trig2UserName == "") || (m_Trig2UserName == userName))
            {
                retVal = SharedCardCageTrigger.TRIG_2;
                m_Trig2UserName = userName;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "SharedTriggerManager::RequestSharedCardCageTriggerLine() - No trigger line available.");
                PhysicsTrace.Trace(TraceEventType.Critical, string.Format("        TRIG_1 user = {0}, TRIG_2 user = {1}",
                    m_Trig1UserName, m_Trig2UserName));
            }

            return retVal;
        }

        /// <summary>
        /// Only the name stored in the slot can free it. A wrong name, UNKNOWN or any other value
        /// leaves all slots as they were.
        /// </summary>
        public void ReleaseSharedCardCageTriggerLine(string userName, SharedCardCageTrigger trig)
        {
            switch (trig)
            {
                case SharedCardCageTrigger.TRIG_1:
                    if (m_Trig1UserName == userName)
                    {
                        m_Trig1UserName = "";
                    }
                    break;

                case SharedCardCageTrigger.TRIG_2:
                    if (m_Trig2UserName == userName)
                    {
                        m_Trig2UserName = "";
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// TRIG_1 is checked first; a name holding neither line gets UNKNOWN.
        /// </summary>
        public SharedCardCageTrigger GetSCCTByUserName(string userName)
        {
            SharedCardCageTrigger retVal = SharedCardCageTrigger.UNKNOWN;
            if (m_Trig1UserName == userName)
            {
                retVal = SharedCardCageTrigger.TRIG_1;
            }
            else if (m_Trig2UserName == userName)
            {
                retVal = SharedCardCageTrigger.TRIG_2;
            }

            return retVal;
        }

        public ExtTrigOutGate RequestExtTrigOutGate(string userName)
        {
            ExtTrigOutGate retVal = ExtTrigOutGate.UNKNOWN;

            // Same allocation rules as the lines: GATE_ARM first, GATE_TRIG second, and a gate
            // already held is returned to its holder.
            if (((m_GateArmUserName == "") && (m_GateTrigUserName != userName)) || (m_GateArmUserName == userName))
            {
                retVal = ExtTrigOutGate.GATE_ARM;
                m_GateArmUserName = userName;
            }
            else if ((m_GateTrigUserName == "") || (m_GateTrigUserName == userName))
            {
                retVal = ExtTrigOutGate.GATE_TRIG;
                m_GateTrigUserName = userName;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "SharedTriggerManager::RequestExtTrigOutGate() - No gate available.");
                PhysicsTrace.Trace(TraceEventType.Critical, string.Format("        GateArm user = {0}, GateTrig user = {1}",
                    m_GateArmUserName, m_GateTrigUserName));
            }

            return retVal;
        }

        /// <summary>
        /// As with the lines, a mismatched name or UNKNOWN leaves both gates unchanged.
        /// </summary>
        public void ReleaseExtTrigOutGate(string userName, ExtTrigOutGate gate)
        {
            switch (gate)
            {
                case ExtTrigOutGate.GATE_ARM:
                    {
                        if (m_GateArmUserName == userName)
                        {
                            m_GateArmUserName = "";
                        }
                        break;
                    }

                case ExtTrigOutGate.GATE_TRIG:
                    {
                        if (m_GateTrigUserName == userName)
                        {
                            m_GateTrigUserName = "";
                        }
                        break;
                    }
                default:
                    break;
            }
        }
    }

}
