namespace HADS.SigAcq
{
    /// <summary>
    /// CISPR frequency band of an EMI measurement. Each band has its own quasi-peak detector
    /// charge and discharge times, which the digital IF turns into rising and falling VBWs.
    /// </summary>
    public enum EmiBand
    {
        EMI_BAND_A,
        EMI_BAND_B,
        EMI_BAND_C,
        EMI_BAND_D,
        EMI_BAND_E
    }
}
