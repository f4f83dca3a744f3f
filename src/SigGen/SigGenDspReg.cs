namespace HADS.SigGen
{
    /// <summary>
    /// User registers shared with the source DSP: the trigger mode (1 key, 2 free, 0 other) and
    /// the kind of segment now playing (1 CW, 2 IQ waveform).
    /// </summary>
    public enum SigGenDspReg
    {
        TriggerCtlReg = 0,
        CurrentPlaySeg = 1
    }
}
