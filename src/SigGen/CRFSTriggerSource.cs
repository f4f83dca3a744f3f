namespace HADS.SigGen
{
    /// <summary>
    /// What starts the source: free run, the trigger key (a software trigger), the external or
    /// global trigger (over a card cage line), a channel, or an RF trigger.
    /// </summary>
    public enum CRFSTriggerSource
    {
        Free,
        Key,
        External,
        GlobalTrigger,
        Channel,
        RFTrigger
    }
}
