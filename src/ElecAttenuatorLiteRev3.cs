namespace HADS
{
    public class ElecAttenuatorLiteRev3 : ElecAttenuatorLiteRev2
    {
        public ElecAttenuatorLiteRev3() : base()
        {
            // The map repeats the Rev2 table, so the entries written in the base constructor are
            // overwritten with identical values.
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
                // The clamped value is used here, so the hardware total never exceeds 50 dB.
                double totAtt = value + this.m_MechAttenLite.CurrentValueInDB;

                // limit total atten to 50 db
                // this part of code was not in the original python code. 
                if (totAtt > 50)
                {
                    totAtt = 50;
                    value = 50 - this.m_MechAttenLite.CurrentValueInDB;
                }

                // Odd totals are lowered by 1 before being passed to the mechanical stage, for
                // example 31 becomes 30.
                if (((int)totAtt) % 2 != 0)
                {
                    m_MechAttenLite.ElecValueInDB = totAtt - 1;
                }
                else
                {
                    m_MechAttenLite.ElecValueInDB = totAtt;
                }
                // As in Rev1 and Rev2, the stored value is the electrical share actually applied.
                m_CurrentValueInDB = value;
            } 
        } // CurrentValueInDB

        public override void Bind(HardwareManager hwMgr)
        {
            m_MechAttenLite = hwMgr.GetHardware("MechAttenuator") as MechAttenuatorLiteRev3;
            BindBaseLatches(hwMgr);
        } // Bind
    }
}  // namespace HADS
