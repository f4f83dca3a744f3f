// Stand-in for the receiver API's trigger-output register (outside HADS), as a plain simulated
// register: the event mask (one bit per receiver state-machine event, set through MaskField), the
// level/pulse choice, the inversion and the pulse stretch keep what is written.
namespace Agilent.CommonBaseband.HWControl
{
    public class ReceiverTriggerRegister
    {
        /// <summary>The mask bits by event name; setting one to 1 sets its bit, 0 clears it.</summary>
        public class Fields
        {
            private readonly ReceiverTriggerRegister m_Register;

            internal Fields(ReceiverTriggerRegister register)
            {
                m_Register = register;
            }

            public int Run0 { get { return Bit(0); } set { Bit(0, value); } }
            public int Trig0 { get { return Bit(1); } set { Bit(1, value); } }
            public int Idle0 { get { return Bit(2); } set { Bit(2, value); } }
            public int Run1 { get { return Bit(3); } set { Bit(3, value); } }
            public int Trig1 { get { return Bit(4); } set { Bit(4, value); } }
            public int Idle1 { get { return Bit(5); } set { Bit(5, value); } }
            public int SyncTrig { get { return Bit(6); } set { Bit(6, value); } }
            public int Pulse { get { return Bit(7); } set { Bit(7, value); } }

            private int Bit(int bit)
            {
                return (m_Register.Mask >> bit) & 1;
            }

            private void Bit(int bit, int value)
            {
                m_Register.Mask = (m_Register.Mask & ~(1 << bit)) | ((value & 1) << bit);
            }
        }

        private readonly Fields m_Fields;

        public ReceiverTriggerRegister()
        {
            m_Fields = new Fields(this);
        }

        public int Mask { get; set; }

        public Fields MaskField
        {
            get { return m_Fields; }
        }

        /// <summary>True drives the output as a level while the event lasts; false pulses it.</summary>
        public bool Level { get; set; }

        public bool Invert { get; set; }

        /// <summary>Pulse stretch in receiver clocks.</summary>
        public int Stretch { get; set; }
    }
}
