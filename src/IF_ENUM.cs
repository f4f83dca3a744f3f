namespace HADS
{
    /// <summary>
    /// Index of an IF frequency in the IF frequency list of an IF path: If1 for single capture,
    /// If2 for dual capture.
    /// </summary>
    public enum IF_ENUM
    {
        If1 = 0,
        If2 = 1
    }
}
