namespace HADS
{
    /// <summary>What the rear-panel analog (video) output carries during a swept measurement.</summary>
    public enum AnalogOutType
    {
        None,
        ScreenImage,
        LogMagWithTriggerPulse,
        ScaledLogMagWithTriggerPulse,
        ScaledVoltsWithTriggerPulse,
        averageOf2Traces
    }
}
