/*
 * This is the electrical half of a paired attenuator, and it keeps its own requested dB in
 * m_CurrentValueInDB. The setter does not write to this object itself. It adds the request to the
 * mechanical attenuator's current dB, rounds odd totals down to even, and writes the total through
 * ElecValueInDB on that attenuator. The constructor's map puts 20-40 dB on codes 0-20 and 0-19 dB
 * on codes 32-51. The setter dereferences the mechanical attenuator, which only Bind assigns.
 */
namespace HADS
{
    public class ElecAttenuatorLiteRev1 : ElecAttenuator
    {
		protected MechAttenuatorLiteRev1 m_MechAttenLite;
        protected HardwareStatistics m_hardwareStatistics;
        protected double m_CurrentValueInDB;
   
        public ElecAttenuatorLiteRev1() : base()
        {
			// Each entry pairs a dB key with a latch code.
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

            m_sync = true;
            // this needs to be set within the range of 0 to the specified 
            // value in the map.
            base.MaxValueInDB = 40;
            base.MinValueInDB = 0;
            // step value can be 1 all the time.
            base.StepValueInDB = 1;
            m_sync = false;
        }

        public override double CurrentValueInDB
        {
            get
            {
                return m_CurrentValueInDB;
            }
            set
            {
                // get elec+mech.
                int lastValue = GetLatchValue();
                // set base setting = value.
                if (value > 40)
                {
                    value = 40;
                }
                // The total is capped at 50 dB, and the electrical share is reduced to fit. For
                // example, 40 requested with the mechanical attenuator at 20 gives a total of 60.
                // That is cut to 50, and the value becomes 30.
                double totAtt = value + this.m_MechAttenLite.CurrentValueInDB;

                // limit total atten to 50 db
                // this part of code was not in the original python code. 
                if (totAtt > 50)
                {
                    totAtt = 50;
                    value = 50 - this.m_MechAttenLite.CurrentValueInDB;
                }

                // An odd total is passed down one lower. For example, 15 requested with the
                // mechanical attenuator at 10 gives 25, so 24 is written, while 15 is kept as this
                // object's value.
                if (((int)totAtt)%2 != 0)                
                {
                    m_MechAttenLite.ElecValueInDB = totAtt - 1;
                }
                else
				{
					m_MechAttenLite.ElecValueInDB = totAtt;
				}
                // The getter returns this stored request without reading any latch.
                m_CurrentValueInDB = value;
            }
        } // CurrentValueInDB

        public override void Bind(HardwareManager hwMgr)
        {
			// If the named hardware is missing or has another type, the as cast leaves the field
			// null.
			m_MechAttenLite = hwMgr.GetHardware("MechAttenuator") as MechAttenuatorLiteRev1;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            BindBaseLatches(hwMgr);
        } // Bind

        public override void Init()
        {
            m_sync = true;
            // This requests 0 dB, so the total written is just the mechanical attenuator's current
            // dB, rounded down to even.
            CurrentValueInDB = 0.0;
            m_sync = false;
        }
    }
}  // namespace HADS
