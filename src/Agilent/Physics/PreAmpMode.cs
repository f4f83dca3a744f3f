namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum PreAmpMode
    {
        Off,
        Normal,
        Amplifier,
        Forced,
        PreAmpBypass,
        PreAmpHigh,
        PreAmpLow
    }
}
