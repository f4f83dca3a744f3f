namespace HADS
{
    /// <summary>Latch value that routes the baseband I/Q signal around the input attenuator.</summary>
    public enum BBAttenuatorBypassControl
    {
        Bypass = 1
    }
}
