/*
 * Gain subclass whose Init writes MaxValueInDB with Sync held true, so it starts at its highest
 * setting.
 */
namespace HADS
{
    public class ElecAttenuator : Gain
    {
        public ElecAttenuator()
        {
        }

        #region HadsObject member implementation

        public override void Init()
        {
            Sync = true;
            CurrentValueInDB = MaxValueInDB;
            Sync = false;
        }
        #endregion //implements HadsObject
    }
}  // namespace HADS
