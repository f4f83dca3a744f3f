namespace HADS
{
    /// <summary>
    /// Values are fixed at 0, 1 and 2, so reordering members does not change them.
    /// </summary>
    public enum Aif255PowerStates
    {
        /// <summary>
        /// Low power state
        /// </summary>
        LowPower = 0,

        /// <summary>
        /// Medium power state
        /// </summary>
        MediumPower = 1,

        /// <summary>
        /// High power state
        /// </summary>
        HighPower = 2,
    }
}
