namespace HADS
{
    /// <summary>Latch value that switches in the termination of the negative baseband I/Q inputs.</summary>
    public enum NegativeInputTermination
    {
        On = 1
    }
}
