namespace HADS
{
    /// <summary>
    /// Scale on which the video filter averages. The digital IF takes log power, power or voltage
    /// averaging (or the plain filter path); the noise model names its scales Log, Power and Rms.
    /// </summary>
    public enum VBWAverageType
    {
        VBW_AVG_LOG_POWER,
        VBW_AVG_POWER,
        VBW_AVG_VOLTAGE,
        Path,
        Log,
        Power,
        Rms
    }
}
