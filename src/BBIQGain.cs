/*
 * Binary gain ratio of 1, 2, 4 or 8 on latch codes 0 to 3, limited to that range and set to a
 * ratio of 1 by Init.
 */
using Agilent.Physics.Logical;

namespace HADS
{
    public class BBIQGain : GainRatio
    {

        public BBIQGain()
            : base()
        {
            InitValueMap(1.0, 0);
            InitValueMap(2.0, 1);
            InitValueMap(4.0, 2);
            InitValueMap(8.0, 3);

            // The table is filled first because the MinValue and MaxValue setters look up their
            // latch codes in it.
            MinValue = 1.0;
            MaxValue = 8.0;

            Multiplier = 2;
        }

        override public void Init()
        {
            // Sync makes SetCurrentValue write code 0 even if the cached value already equals 1.
            Sync = true;
            CurrentValue = 1;
            Sync = false;
        }
    }
}
