/*
 * This version keeps Rev1's setters and rounding but maps totals of 20-50 dB to codes 32-62 and
 * totals of 0-19 dB to codes equal to the dB value. Because the low codes now equal their dB, the
 * crossing test compares the previous code directly with 20. Init is inherited, so it still writes
 * 10 dB. Bind stores the Rev2 electrical attenuator in the inherited field, which is typed as
 * Rev1.
 */
namespace HADS
{
    public class MechAttenuatorLiteRev2 : MechAttenuatorLiteRev1
    {
        public MechAttenuatorLiteRev2() : base()
        {
            // This runs after Rev1's constructor has already registered every key from 0 to 50,
            // and registers the same keys again with Rev2's codes.
            base.InitValueMap(50, 62);
            base.InitValueMap(49, 61);
            base.InitValueMap(48, 60);
            base.InitValueMap(47, 59);
            base.InitValueMap(46, 58);
            base.InitValueMap(45, 57);
            base.InitValueMap(44, 56);
            base.InitValueMap(43, 55);
            base.InitValueMap(42, 54);
            base.InitValueMap(41, 53);
            base.InitValueMap(40, 52);
            base.InitValueMap(39, 51);
            base.InitValueMap(38, 50);
            base.InitValueMap(37, 49);
            base.InitValueMap(36, 48);
            base.InitValueMap(35, 47);
            base.InitValueMap(34, 46);
            base.InitValueMap(33, 45);
            base.InitValueMap(32, 44);
            base.InitValueMap(31, 43);
            base.InitValueMap(30, 42);
            base.InitValueMap(29, 41);
            base.InitValueMap(28, 40);
            base.InitValueMap(27, 39);
            base.InitValueMap(26, 38);
            base.InitValueMap(25, 37);
            base.InitValueMap(24, 36);
            base.InitValueMap(23, 35);
            base.InitValueMap(22, 34);
            base.InitValueMap(21, 33);
            base.InitValueMap(20, 32);
            base.InitValueMap(19, 19);
            base.InitValueMap(18, 18);
            base.InitValueMap(17, 17);
            base.InitValueMap(16, 16);
            base.InitValueMap(15, 15);
            base.InitValueMap(14, 14);
            base.InitValueMap(13, 13);
            base.InitValueMap(12, 12);
            base.InitValueMap(11, 11);
            base.InitValueMap(10, 10);
            base.InitValueMap(9, 9);
            base.InitValueMap(8, 8);
            base.InitValueMap(7, 7);
            base.InitValueMap(6, 6);
            base.InitValueMap(5, 5);
            base.InitValueMap(4, 4);
            base.InitValueMap(3, 3);
            base.InitValueMap(2, 2);
            base.InitValueMap(1, 1);
            base.InitValueMap(0, 0);

            this.m_sync = true;
            // Max and Min depends on the Iteration.
            // MaxValueInDB needs to be set within the range of 0 to the specified 
            // value in the map.
            base.MaxValueInDB = 50;
            base.MinValueInDB = 0;
            // The step of 2 matches Rev1, and these setters do not use it for rounding.
            base.StepValueInDB = 2;
            this.m_sync = false;
        }
        public override double CurrentValueInDB
        {
            get
            {
                return m_CurrentValueInDB;
            }
            set
            {
                // The previous code is read before writing. Under this map, a code of 20 or more
                // means the previous total was at least 20 dB.
                int lastValue = GetLatchValue();
                int transitionFlag = 0;

                if (value > 50)
                {
                    value = 50;
                }

                base.SetCurrentValueInDB(value, false);
                m_CurrentValueInDB = value;
                // For example, a previous code of 34 (22 dB) and a new value of 18 counts one
                // change, while going from 22 dB to 30 dB counts none.
                transitionFlag = (int)(value);
                // the value 20 is copied from python code        
                if (((lastValue >= 20) && (transitionFlag < 20)) ||
                    ((lastValue < 20) && (transitionFlag >= 20)))
                {
                    m_hardwareStatistics.IncrementFixedAtten();
                }

                return;
            }
        } // CurrentValueInDB

        public override double ElecValueInDB
        {
            set
            {
                int lastValue = GetLatchValue();
                int transitionFlag = 0;

                if (value > 50)
                {
                    value = 50;
                }

                // For example, 21 is written as 20, and the crossing test uses 21. A previous code
                // of 19 therefore counts one change.
                if (((int)value) % 2 != 0)
                {
                    base.SetCurrentValueInDB(value - 1, false);

                }
                else
                {
                    base.SetCurrentValueInDB(value, false);
                }

                transitionFlag = (int)(value);
                // the value 20 is copied from python code        
                if (((lastValue >= 20) && (transitionFlag < 20)) ||
                    ((lastValue < 20) && (transitionFlag >= 20)))
                {
                    m_hardwareStatistics.IncrementFixedAtten();
                }
            }
        } // ElecValueInDB

        public override void Bind(HardwareManager hwMgr)
        {
            // The as cast gives null unless the hardware named "ElecAttenuator" is an
            // ElecAttenuatorLiteRev2, even though the field can hold any Rev1 instance.
            m_ElecAttenLite = hwMgr.GetHardware("ElecAttenuator") as ElecAttenuatorLiteRev2;
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            BindBaseLatches(hwMgr);
        } // Bind
    }
}  // namespace HADS
