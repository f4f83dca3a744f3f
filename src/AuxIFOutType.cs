namespace HADS
{
    /// <summary>
    /// Signal routed to the aux IF output, written as the aux IF output select code.
    /// </summary>
    public enum AuxIFOutType
    {
        LogVideo,
        ArbitraryIF,
        ExtLogVideoOut,
        Baseband,
        FE_IF
    }
}
