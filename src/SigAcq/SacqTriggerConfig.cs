using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// How a signal acquisition is triggered, as handed to the trigger hardware to set up and arm.
    /// </summary>
    public class SacqTriggerConfig
    {
        /// <summary>Source the acquisition waits for.</summary>
        public TriggerSource TriggerType;
    }
}
