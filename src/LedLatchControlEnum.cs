namespace HADS
{
    /// <summary>Latch value that drives an LED of the baseband I/Q board.</summary>
    public enum LedLatchControlEnum
    {
        OFF = 0,
        ON = 1
    }
}
