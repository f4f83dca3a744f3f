namespace HADS
{
    /// <summary>
    /// Source of the gate trigger.
    /// </summary>
    public enum GateSource
    {
        Free,
        External
    }
}
