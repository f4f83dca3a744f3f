/*
 * This attenuator covers 0-31 dB in 1 dB steps, with each dB value used directly as its latch
 * code.
 */
namespace HADS
{
    public class IFMuxAttenuator : Gain
    {
        public IFMuxAttenuator() : base()
        {
            // The map ends up with 32 entries, 0 through 31.
            for (int i = 0; i <= 31; i++)
            {
                base.InitValueMap(i, i);
            }

            base.MinValueInDB = 0;
            base.MaxValueInDB = 31;
            base.StepValueInDB = 1;
        }

        #region HadsObject member implementation

        public override void Init()
        {
            Sync = true;
            // The starting value is written before the base settling time is set to 3.
            CurrentValueInDB = 15;
            base.SettlingInMilliSecs = 3;
            Sync = false;
        }
        #endregion //implements HadsObject
    }
}  // namespace HADS
