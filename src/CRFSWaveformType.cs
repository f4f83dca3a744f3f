namespace HADS
{
    /// <summary>
    /// What the source plays in a step: a waveform (Normal), static IQ elements, a CW tone, or the
    /// previous waveform's drive level kept for this step (Retain_Drivelevel_Part1).
    /// </summary>
    public enum CRFSWaveformType
    {
        Normal,
        IQElementsStaticState,
        ContinuousWaveMode,
        Retain_Drivelevel_Part1
    }
}
