namespace HADS
{
    /// <summary>Latch value that switches in the termination of the positive baseband I/Q inputs.</summary>
    public enum PositiveInputTermination
    {
        On = 1
    }
}
