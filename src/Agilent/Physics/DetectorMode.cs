namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum DetectorMode
    {
        Normal,
        Unknown,
        AutoPeak,
        Ave,
        Average,
        CALCULATED_MAX,
        CORRECTED_MAX,
        CORRECTED_MIN,
        CORRECTED_PEAK,
        FFT_MAX_PEAK,
        Frms,
        LinNoOver,
        LinOver,
        Log,
        Neg,
        Negative,
        Peak,
        Positive,
        QPD,
        QPeak,
        RMS,
        Rms,
        Rosenfell,
        SELECT_SINGLE,
        SaPlus,
        Sample,
        Tsam,
        VIDEO_NEG,
        VIDEO_NORM,
        VIDEO_PEAK,
        VIDEO_POS,
        VIDEO_SAMPLE,
        VIDEO_ZSPAN_2_STEP_CHIRP_SIGNAL_ID,
        ePosNegLinearSample
    }
}
