namespace HADS
{
    /// <summary>
    /// OnboardBackup is 0, so it is the default value.
    /// </summary>
    public enum Aif255ClockSources
    {
        /// <summary>
        /// One of the backup choices
        /// </summary>
        OnboardBackup = 0,

        /// <summary>
        /// Slave to reference
        /// </summary>
        FrequencyReference = 1,

        /// <summary>
        /// BACK_PLANE_EXT
        /// </summary>
        External = 2
    }
}
