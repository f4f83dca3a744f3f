/*
 * A single-latch attenuator: 0 dB maps to code 0 and 20 dB to code 1. The step equals the maximum,
 * so there are only two settings. Init writes 0 dB and then turns on ReadLatchValue.
 */
namespace HADS
{
    public class MechAttenuator20Lite : Gain
    {
        public MechAttenuator20Lite() : base()
        {
            // 1-latch
            base.InitValueMap(0, 0);
            base.InitValueMap(20, 1);

            base.MaxValueInDB = 20;
            base.MinValueInDB = 0;
            base.StepValueInDB = 20;
        }

        #region HadsObject member implementation

        public override void Init()
        {
            m_sync = true;
            CurrentValueInDB = 0;
            m_sync = false;
            // This is set only after the initial write and after m_sync has been cleared.
            ReadLatchValue = true;
        }
        #endregion //implements HadsObject


    }
}  // namespace HADS
