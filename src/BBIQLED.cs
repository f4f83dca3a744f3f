namespace HADS
{
    /// <summary>Latch value that drives a baseband I/Q front-panel LED.</summary>
    public enum BBIQLED
    {
        Off = 0,
        On = 1
    }
}
