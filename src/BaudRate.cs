namespace HADS
{
    /// <summary>Bit rates of the source's serial (slug) bus.</summary>
    public enum BaudRate
    {
        _12_5Mbps,
        _25_0Mbps,
        _50_0Mbps
    }
}
