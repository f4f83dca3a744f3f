namespace HADS
{
    /// <summary>
    /// How a measurement sweeps, as the integer sweep mode the compensators are handed: 0 is the
    /// plain (linear) swept mode.
    /// </summary>
    public enum SweepMode
    {
        Linear = 0
    }
}
