/*
 * Two-position gain of 0 or 10 dB on latch codes 0 and 1; after Init forces 0 dB, later values are
 * read back from the latch.
 */
using Agilent.Physics.Logical;

namespace HADS
{
    public class LCStepGain : Gain
    {
        public LCStepGain()
            : base()
        {
            InitValueMap(0, 0);
            InitValueMap(10, 1);
            MaxValueInDB = 10.0;
            MinValueInDB = 0.0;
            StepValueInDB = 10.0;
        }
        public override void Init()
        {
            // The forced write happens before ReadLatchValue is switched on.
            Sync = true;
            CurrentValueInDB = 0.0;
            Sync = false;
            ReadLatchValue = true; //shall read the current value
        }
    }
}
