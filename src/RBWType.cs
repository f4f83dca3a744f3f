namespace HADS
{
    /// <summary>
    /// Shape of the resolution (IF) bandwidth filter.
    /// </summary>
    public enum RBWType
    {
        Gaussian,
        Flatten
    }
}
