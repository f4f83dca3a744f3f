namespace HADS
{
    /// <summary>
    /// Rows of the SystemNoiseModelAlignmentInfo cal file: when the noise model was last aligned,
    /// whether that alignment completed (1.0), and whether the temperature correction is left off
    /// (1.0).
    /// </summary>
    public enum NoiseModelAlg_Item
    {
        Alignment_Timestamp,
        Alignment_Complete,
        Not_Apply_TemperatureCorrection
    }
}
