namespace HADS
{
    /// <summary>
    /// Display scale of a swept trace, which the analog video output follows: logarithmic (dB per
    /// division) or linear (volts).
    /// </summary>
    public enum AmplitudeScaleType
    {
        Log,
        Linear
    }
}
