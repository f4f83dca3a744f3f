/*
 * A single-latch attenuator: 0 dB maps to code 0 and 16 dB to code 1. The step equals the maximum,
 * so there are only two settings. Init writes 0 dB and then turns on ReadLatchValue.
 */
namespace HADS
{
    public class MechAttenuator16Lite : Gain
    {
        public MechAttenuator16Lite() : base()
        {
            // 1-latch
            base.InitValueMap(0, 0);
            base.InitValueMap(16, 1);

            base.MaxValueInDB = 16;
            base.MinValueInDB = 0;
            base.StepValueInDB = 16;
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
