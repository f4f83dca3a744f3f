/*
 * Drives a mechanical step attenuator built from five fixed sections of 20, 16, 8, 4 and 2 dB,
 * covering 0 to 50 dB in 2 dB steps. Both the mechanical and the electronic settings end in
 * AllValueInDB, which splits a total across the sections and switches only those whose state
 * changes. Bind takes the section objects, the electronic attenuator and the statistics counter
 * from the hardware manager, and must run before any value is set.
 */
using Agilent.Physics;
using Agilent.Physics.Logical;
using Agilent.Physics.Interfaces;
using Agilent.Physics.Timing;

namespace HADS
{
    public class MechAttenuatorLiteRev3 : MechAttenuatorLiteRev2
    {
        public MechAttenuator2Lite m_MechAttenuator2Lite;
        public MechAttenuator4Lite m_MechAttenuator4Lite;
        public MechAttenuator8Lite m_MechAttenuator8Lite;
        public MechAttenuator16Lite m_MechAttenuator16Lite;
        public MechAttenuator20Lite m_MechAttenuator20Lite;

        public MechAttenuatorLiteRev3()
            : base()
        {
            // Each table code adds up the weights of the active sections: below 20 dB the code
            // equals the dB value, and from 20 dB up it is 32 plus the remainder, so 26 dB maps to
            // 38.
            InitValueMap(50.0, 62);
            InitValueMap(48.0, 60);
            InitValueMap(46.0, 58);
            InitValueMap(44.0, 56);
            InitValueMap(42.0, 54);
            InitValueMap(40.0, 52);
            InitValueMap(38.0, 50);
            InitValueMap(36.0, 48);
            InitValueMap(34.0, 46);
            InitValueMap(32.0, 44);
            InitValueMap(30.0, 42);
            InitValueMap(28.0, 40);
            InitValueMap(26.0, 38);
            InitValueMap(24.0, 36);
            InitValueMap(22.0, 34);
            InitValueMap(20.0, 32);
            InitValueMap(18.0, 18);
            InitValueMap(16.0, 16);
            InitValueMap(14.0, 14);
            InitValueMap(12.0, 12);
            InitValueMap(10.0, 10);
            InitValueMap(8.0, 8);
            InitValueMap(6.0, 6);
            InitValueMap(4.0, 4);
            InitValueMap(2.0, 2);
            InitValueMap(0.0, 0);
            m_sync = true;
            MaxValueInDB = 50.0;
            MinValueInDB = 0.0;
            StepValueInDB = 2.0;
            m_sync = false;
        }

        public override double CurrentValueInDB
        {
            get { return m_CurrentValueInDB; }
            set
            {
                // Only the upper end is clamped. The mechanical part is stored alone, but the
                // hardware receives its sum with the electronic attenuator's current value, so 30
                // dB plus 5 dB gives 35 dB.
                if (value > 50.0)
                {
                    value = 50.0;
                }
                
                m_CurrentValueInDB = value;
                value += m_ElecAttenLite.CurrentValueInDB;
                AllValueInDB = value;
            }
        }

        public override double ElecValueInDB
        {
            set
            {
                if (value > 50.0)
                {
                    value = 50.0;
                }
                 
                // An odd integer part is lowered by 1 dB, so 7 becomes 6 and 7.5 becomes 6.5. The
                // result goes to the sections directly, without adding the stored mechanical
                // value.
                if(0 != ((int)value % 2))
                {
                     AllValueInDB = value - 1;
                }
                else
                    AllValueInDB = value;
              }
          }

        public virtual double AllValueInDB
        {
            set
            {
                int aBit, bBit, cBit, dBit, eBit;
                int bSet = 0;
                //to avoid making too many hardware call to transition states
                //we have to compare the incoming value with old values and see
                //how different they are before making a call to reset
                //bit states.
                double inpValue = value;
                if (value > 50.0)
                {
                    value = 50.0;
                }
                // Splits the total greedily from the largest section down: 46 dB takes 20, 16, 8
                // and 2, leaving 0. An odd remainder, such as the final 1 dB of 7, is dropped.
                if (value >= 20.0)
                {
                    aBit = 1;
                    value = value - 20;
                }
                else
                {
                    aBit = 0;
                }
                if (value >= 16.0)
                {
                    bBit = 1;
                    value = value - 16;
                }
                else
                {
                    bBit = 0;
                }
                if (value >= 8.0)
                {
                    cBit = 1;
                    value = value - 8;
                }
                else
                {
                    cBit = 0;
                }
                if (value >= 4.0)
                {
                    dBit = 1;
                    value = value - 4;
                }
                else
                {
                    dBit = 0;
                }
                if (value >= 2.0)
                {
                    eBit = 1;
                    value = value - 2;
                }
                else
                {
                    eBit = 0;
                }

                // Each change of the 20 dB section is counted in the hardware statistics; changes
                // to the other sections are not counted.
                if (aBit == 1)
                {
                    if (m_MechAttenuator20Lite.CurrentValueInDB != 20.0)
                    {
                        m_MechAttenuator20Lite.CurrentValueInDB = 20.0;
                        m_hardwareStatistics.IncrementFixedAtten();
                    }

                }
                else if (m_MechAttenuator20Lite.CurrentValueInDB != 0.0)
                {
                    m_MechAttenuator20Lite.CurrentValueInDB = 0.0;
                    m_hardwareStatistics.IncrementFixedAtten();
                }

                // bSet records whether the 8 dB section will change in this call, which decides
                // the 16 dB section's settling below.
                if (cBit == 1)
                {
                    if (m_MechAttenuator8Lite.CurrentValueInDB != 8.0)
                    {
                        bSet = 1;
                    }
                }
                else
                {
                    if (m_MechAttenuator8Lite.CurrentValueInDB != 0.0)
                    {
                        bSet = 1;
                    }
                }

                // When the 8 dB section is about to switch as well, the 16 dB section gets 30 ms
                // of settling, otherwise 500 ms. The settling is assigned before the value, and
                // the section is left untouched when it is already in the wanted state.
                if (bSet == 1)
                {
                    if (bBit == 1)
                    {
                        if (m_MechAttenuator16Lite.CurrentValueInDB != 16.0)
                        {m_MechAttenuator16Lite.SettlingInMilliSecs = 30.0;
                            m_MechAttenuator16Lite.CurrentValueInDB = 16.0;
                            
                        }
                    }
                    else if (m_MechAttenuator16Lite.CurrentValueInDB != 0.0)
                    {
                        m_MechAttenuator16Lite.SettlingInMilliSecs = 30.0;
                        m_MechAttenuator16Lite.CurrentValueInDB = 0.0;
                    }
                }
                else
                {
                    if (bBit == 1)
                    {
                        if (m_MechAttenuator16Lite.CurrentValueInDB != 16.0)
                        {m_MechAttenuator16Lite.SettlingInMilliSecs = 500.0;
                            m_MechAttenuator16Lite.CurrentValueInDB = 16.0;

                        }
                    }
                    else if (m_MechAttenuator16Lite.CurrentValueInDB != 0.0)
                    {
                        m_MechAttenuator16Lite.SettlingInMilliSecs = 500.0;
                        m_MechAttenuator16Lite.CurrentValueInDB = 0.0;
                    }
                }

                // The 8, 4 and 2 dB sections are set after the 16 dB section, each only when its
                // state differs.
                if (cBit == 1)
                {
                    if (m_MechAttenuator8Lite.CurrentValueInDB != 8.0)
                    {
                        m_MechAttenuator8Lite.CurrentValueInDB = 8.0;

                    }
                }
                else if (m_MechAttenuator8Lite.CurrentValueInDB != 0.0)
                {
                    m_MechAttenuator8Lite.CurrentValueInDB = 0.0;
                }

                if (dBit == 1)
                {
                    if (m_MechAttenuator4Lite.CurrentValueInDB != 4.0)
                    {
                        m_MechAttenuator4Lite.CurrentValueInDB = 4.0;
                    }
                }
                else if (m_MechAttenuator4Lite.CurrentValueInDB != 0.0)
                {
                    m_MechAttenuator4Lite.CurrentValueInDB = 0.0;
                }

                if (eBit == 1)
                {
                    if (m_MechAttenuator2Lite.CurrentValueInDB != 2.0)
                    {
                        m_MechAttenuator2Lite.CurrentValueInDB = 2.0;
                    }
                }
                else if (m_MechAttenuator2Lite.CurrentValueInDB != 0.0)
                {
                    m_MechAttenuator2Lite.CurrentValueInDB = 0.0;
                }

                // Uses the request before clamping, so any request of 40 dB or more, including one
                // above 50, blocks the calling thread for a further 200 ms after the sections are
                // set.
                if (inpValue >= 40.0)
                    System.Threading.Thread.Sleep(200);

             }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The as casts give null when a name is missing or the object has another type.
            m_MechAttenuator2Lite = hwMgr.GetHardware("MechAttenuator2") as MechAttenuator2Lite;
            m_MechAttenuator4Lite = hwMgr.GetHardware("MechAttenuator4") as MechAttenuator4Lite;
            m_MechAttenuator8Lite = hwMgr.GetHardware("MechAttenuator8") as MechAttenuator8Lite;
            m_MechAttenuator16Lite = hwMgr.GetHardware("MechAttenuator16") as MechAttenuator16Lite;
            m_MechAttenuator20Lite = hwMgr.GetHardware("MechAttenuator20") as MechAttenuator20Lite;

            m_ElecAttenLite = hwMgr.GetHardware("ElecAttenuator") as ElecAttenuatorLiteRev3;
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            // Also binds the latches inherited from the base class.
            BindBaseLatches(hwMgr);
        }
    }
}
