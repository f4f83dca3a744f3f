namespace HADS.SigAcq
{
    /// <summary>
    /// State of the receiver's frequency-mask trigger: Ready when it can be armed, Waiting once
    /// armed and waiting for the mask to be crossed.
    /// </summary>
    public enum FMTTriggerStateType
    {
        Ready,
        Waiting
    }
}
