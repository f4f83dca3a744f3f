/*
 * Exposes one latch as an on/off signal connection, bound in Bind and written as 1 or 0.
 */
using Agilent.Physics.Logical;

namespace HADS
{
    public class SignalConnection : LogicalMeasHW
    {

        public ManagedLatch m_Switch1;
        //
        // Accessor Properties
        //
        public bool SignalOn
        {
            get
            {
                bool state = true;
                // Any nonzero latch value counts as on, so a value of 2 still reads true.
                if ((ulong)0 == m_Switch1.Value)
                {
                    state = false;
                }
                return state;
            }
            set
            {
                if (value == true)
                {
                    m_Switch1.Set(1);
                }
                else
                {
                    m_Switch1.Set(0);
                }
            }
        }
        //
        // Constructor
        //
        public SignalConnection()
        {
        }

        #region Interface IPhysicsHardware
        public override void Bind(HardwareManager hwMgr)
        {
            m_Switch1.Bind(hwMgr);
        }

        #endregion



    }
}
