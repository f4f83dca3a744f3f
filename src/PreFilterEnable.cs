namespace HADS
{
    /// <summary>
    /// IF prefilter setting of an IF path configuration.
    /// </summary>
    public enum PreFilterEnable
    {
        Auto
    }
}
