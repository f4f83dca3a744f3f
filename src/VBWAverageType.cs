namespace HADS
{
    /// <summary>
    /// How the video filter averages. The digital IF programs the three VBW_AVG_ kinds (log power,
    /// power, voltage); the noise corrections name the averaging they correct for as Log, Power
    /// and Rms; Path marks a video filter the analog demodulator uses as a plain path filter.
    /// </summary>
    public enum VBWAverageType
    {
        VBW_AVG_LOG_POWER,
        VBW_AVG_POWER,
        VBW_AVG_VOLTAGE,
        Log,
        Power,
        Rms,
        Path
    }
}
