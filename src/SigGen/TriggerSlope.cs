namespace HADS.SigGen
{
    /// <summary>Edge of the trigger input that starts the source.</summary>
    public enum TriggerSlope
    {
        Positive,
        Negative
    }
}
