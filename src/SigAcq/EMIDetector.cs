namespace HADS.SigAcq
{
    /// <summary>
    /// Detector of an EMC measurement: peak (max/min), average, quasi-peak, the CISPR peak,
    /// quasi-peak and average detectors, the IEEE average, and the voltage-average detector whose
    /// reading is turned back into log video. Unknown marks a detector slot not in use.
    /// </summary>
    public enum EMIDetector
    {
        Unknown,
        PeakMax,
        PeakMin,
        Average,
        QuasiPeak,
        CISPR_PK,
        CISPR_QP,
        CISPR_AV,
        IEEE_AV,
        VoltAvgDet
    }
}
