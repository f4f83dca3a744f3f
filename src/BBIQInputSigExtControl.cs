namespace HADS
{
    /// <summary>Latch value that connects (On) or disconnects (Off) a baseband I/Q input connector.</summary>
    public enum BBIQInputSigExtControl
    {
        Off = 0,
        On = 1
    }
}
