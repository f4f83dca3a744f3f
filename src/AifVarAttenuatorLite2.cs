/*
 * Replaces the stepped dB-to-latch table built by the base attenuator with a fixed table of 16
 * whole-dB entries, 0 to 15 dB, whose latch codes are not in dB order. It also overrides the
 * latch-to-dB conversion, reversing the base Gain range checks.
 */
using System.Collections.Generic;
using HADS;
using Agilent.Physics;

namespace HADS
{
    public class AifVarAttenuatorLite2 : AifVarAttenuator
    {
        /// <summary>
        /// The map must be filled before the limits are copied, because the MinValueInDB and
        /// MaxValueInDB setters look up their latch settings in it. A limit that is not a key
        /// leaves its latch setting at 0.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);

            // Each of the 16 keys gets a distinct latch code, so the reverse search in
            // GetValueMapping matches at most one key.
            InitValueMap(15, 0);
            InitValueMap(14, 8);
            InitValueMap(13, 4);
            InitValueMap(12, 12);
            InitValueMap(11, 2);
            InitValueMap(10, 10);
            InitValueMap(9, 6);
            InitValueMap(8, 14);
            InitValueMap(7, 1);
            InitValueMap(6, 9);
            InitValueMap(5, 5);
            InitValueMap(4, 13);
            InitValueMap(3, 3);
            InitValueMap(2, 11);
            InitValueMap(1, 7);
            InitValueMap(0, 15);

            //copy the value mapped  directly from SA analyzer to HaDaS
            MinValueInDB = MinAttenInDB;
            MaxValueInDB = MaxAttenInDB;
            HwMinValueInDB = HwMinAttenInDB;
            HwMaxValueInDB = HwMaxAttenInDB;
            RefValueInDB = RefAttenInDB;
            StepValueInDB = AttenStepInDB;
        }
        
        //internal reverse  value to latch setvalue  override
        public override double GetValueMapping(int latchValue)
        {
            double valueInDB = 0.0;

            // These checks run the other way from the base version. With limits of 0 and 15 dB,
            // the min latch is 15 and the max latch is 0, so latch 15 reads back as 0 dB and latch
            // 0 as 15 dB.
            if (latchValue >= m_MinLatchSetting)
            {
                valueInDB = m_MinValueInDB;
            }
            else if (latchValue <= m_MaxLatchSetting)
            {
                valueInDB = m_MaxValueInDB;
            }
            else
            {
                // A code strictly between the two limit latches is found by a linear search of the
                // map. A code with no entry returns 0.0.
                foreach (KeyValuePair<double, int> kvp in m_ValueMap)
                {
                    if (kvp.Value == latchValue)
                    {
                        valueInDB = kvp.Key;
                        break;
                    }
                }
            }

            return valueInDB;
        }
    }
}
