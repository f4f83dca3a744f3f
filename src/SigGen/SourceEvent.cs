namespace HADS.SigGen
{
    /// <summary>Events the source raises; FreeTrigSent when a free-run trigger went out.</summary>
    public enum SourceEvent
    {
        FreeTrigSent
    }
}
