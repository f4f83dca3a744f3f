/*
 * This is the mechanical half of the paired attenuator, and it writes the combined total to its
 * own latches. It is written either directly through CurrentValueInDB or by the electrical
 * attenuator through ElecValueInDB. Both setters read the previous latch code before writing and
 * capped at 50 dB. They count a fixed-attenuator change in HardwareStatistics when the total
 * crosses 20 dB. Both setters dereference that statistics object when a crossing happens, and only
 * Bind assigns it.
 */
namespace HADS
{
    public class MechAttenuatorLiteRev1 : Gain
    {
        protected ElecAttenuatorLiteRev1 m_ElecAttenLite;
        protected HardwareStatistics m_hardwareStatistics;
        protected double m_CurrentValueInDB;
        public MechAttenuatorLiteRev1() : base()
        {
			// Totals of 20-50 dB use codes 0-30, and totals of 0-19 dB use codes 32-51. The
			// crossing test below depends on this split at code 30.
			base.InitValueMap(50, 30);
			base.InitValueMap(49, 29);
			base.InitValueMap(48, 28);
			base.InitValueMap(47, 27);
			base.InitValueMap(46, 26);
			base.InitValueMap(45, 25);
			base.InitValueMap(44, 24);
			base.InitValueMap(43, 23);
			base.InitValueMap(42, 22);
			base.InitValueMap(41, 21);
			base.InitValueMap(40, 20);
			base.InitValueMap(39, 19);
			base.InitValueMap(38, 18);
			base.InitValueMap(37, 17);
			base.InitValueMap(36, 16);
			base.InitValueMap(35, 15);
			base.InitValueMap(34, 14);
			base.InitValueMap(33, 13);
			base.InitValueMap(32, 12);
			base.InitValueMap(31, 11);
			base.InitValueMap(30, 10);
			base.InitValueMap(29, 9);
			base.InitValueMap(28, 8);
			base.InitValueMap(27, 7);
			base.InitValueMap(26, 6);
			base.InitValueMap(25, 5);
			base.InitValueMap(24, 4);
			base.InitValueMap(23, 3);
			base.InitValueMap(22, 2);
			base.InitValueMap(21, 1);
			base.InitValueMap(20, 0);
			base.InitValueMap(19, 51);
			base.InitValueMap(18, 50);
			base.InitValueMap(17, 49);
			base.InitValueMap(16, 48);
			base.InitValueMap(15, 47);
			base.InitValueMap(14, 46);
			base.InitValueMap(13, 45);
			base.InitValueMap(12, 44);
			base.InitValueMap(11, 43);
			base.InitValueMap(10, 42);
			base.InitValueMap(9, 41);
			base.InitValueMap(8, 40);
			base.InitValueMap(7, 39);
			base.InitValueMap(6, 38);
			base.InitValueMap(5, 37);
			base.InitValueMap(4, 36);
			base.InitValueMap(3, 35);
			base.InitValueMap(2, 34);
			base.InitValueMap(1, 33);
			base.InitValueMap(0, 32);

            this.m_sync = true;
            // Max and Min depends on the Iteration.
            // MaxValueInDB needs to be set within the range of 0 to the specified 
            // value in the map.
            base.MaxValueInDB = 50;
            base.MinValueInDB = 0;
            // Requests go through SetCurrentValueInDB directly, so the step of 2 here does not
            // round anything.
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
               // The previous code has to be read before the write below, or it would already show
               // the new total.
               int lastValue = GetLatchValue();
               int transitionFlag = 0;

               if (value > 50)
               {
                   value = 50;
               }

               base.SetCurrentValueInDB(value, false);
               m_CurrentValueInDB = value;
               // The fractional part is dropped for the crossing test. For example, a previous
               // code of 10 (30 dB) and a new value of 14 counts one change, while going from 30
               // dB to 24 dB counts none.
               transitionFlag = (int)(value);
               // the value 20 is copied from python code        
               // Latch codes 0-30 hold totals of 20 dB and above; codes 32-51 hold lower totals.
               if (((lastValue <= 30) && (transitionFlag < 20)) ||
                   ((lastValue > 30) && (transitionFlag >= 20)))
               {
                       m_hardwareStatistics.IncrementFixedAtten();
               }

               return;
           }
        } // CurrentValueInDB
        public virtual double ElecValueInDB
        {
            set 
            {
                // This setter is set-only and does not update m_CurrentValueInDB, so
                // CurrentValueInDB keeps returning the last value written through its own setter.
                int lastValue = GetLatchValue();
                int transitionFlag = 0;

                if (value > 50)
                {
                    value = 50;
                }

                // Odd totals are written one lower. For example, 25 is written as 24, but the
                // crossing test still uses 25.
                if (((int)value)%2 != 0)
                {
                    base.SetCurrentValueInDB(value -1, false);

                }
				else
				{
					base.SetCurrentValueInDB(value, false);
				}

                transitionFlag = (int)(value);
                // the value 20 is copied from python code        
                // Latch codes 0-30 hold totals of 20 dB and above; codes 32-51 hold lower totals.
                if (((lastValue <= 30) && (transitionFlag < 20)) ||
                    ((lastValue > 30) && (transitionFlag >= 20)))
                {
                    m_hardwareStatistics.IncrementFixedAtten();
                }
            }
        } // ElecValueInDB

        public override void Bind(HardwareManager hwMgr)
        {
			// Either lookup leaves its field null if the named hardware is missing or has another
			// type.
			m_ElecAttenLite = hwMgr.GetHardware("ElecAttenuator") as ElecAttenuatorLiteRev1;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            BindBaseLatches(hwMgr);
        } // Bind

        #region HadsObject member implementation

        public override void Init()
        {
            m_sync = true;
            // put it back to original st for now
            CurrentValueInDB = 10.0;
            m_sync = false;

        } // Init
        #endregion //implements HadsObject        
    }
}  // namespace HADS
