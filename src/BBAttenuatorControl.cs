namespace HADS
{
    /// <summary>Latch value of the baseband I/Q input attenuator.</summary>
    public enum BBAttenuatorControl
    {
        Off = 0
    }
}
