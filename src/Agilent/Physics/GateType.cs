namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum GateType
    {
        None,
        Normal,
        Backup,
        Blanking,
        Close,
        Edge,
        GateTypePulse,
        IF,
        Keyed,
        LO,
        Length,
        LowPower,
        Stepped,
        Video
    }
}
