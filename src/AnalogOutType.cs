namespace HADS
{
    /// <summary>
    /// What the analog video output carries during a swept acquisition.
    /// </summary>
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
