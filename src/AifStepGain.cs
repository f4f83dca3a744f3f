/*
 * Two-position gain that maps 0 dB to latch code 0 and 10 dB to code 1, with one 10 dB step, and
 * is reset to 0 dB by Init.
 */
using Agilent.Physics.Logical;

namespace HADS
{
    public class AifStepGain : Gain
    {
        public AifStepGain()
            : base()
        {
            InitValueMap(0, 0);
            InitValueMap(10, 1);
            MinValueInDB = 0.0;
            MaxValueInDB = 10.0;
            StepValueInDB = 10.0;
        }

        public override void Init()
        {
            Sync = true;
            CurrentValueInDB = 0.0;
            Sync = false;
        }
    }
}
