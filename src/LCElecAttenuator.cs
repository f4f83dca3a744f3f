/*
 * This attenuator declares a 0-70 dB range in 1 dB steps but adds no map entries here.
 */
namespace HADS
{
    public class LCElecAttenuator : Gain
    {
        public LCElecAttenuator() : base()
        {
            base.MinValueInDB = 0;
            base.MaxValueInDB = 70;
            base.StepValueInDB = 1;
        }

        #region HadsObject member implementation

        public override void Init()
        {
            // This Init toggles Sync without writing any value.
            Sync = true;
            Sync = false;
        }
        #endregion //implements HadsObject


    }
}  // namespace HADS
