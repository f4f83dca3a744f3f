namespace HADS.SigAcq
{
    /// <summary>
    /// One video filter of the digital IF: its bandwidth (0.0 while the filter is free), the
    /// averaging, the filter accumulator setting and the two detectors fed from it.
    /// </summary>
    public class VbwInfo
    {
        public double vbw;
        public VBWAverageType avgType;
        public int filters;
        public DetectorInfo[] detectors = new DetectorInfo[] { new DetectorInfo(), new DetectorInfo() };

        /// <summary>Frees the filter and both of its detectors.</summary>
        public void Reset()
        {
            vbw = 0.0;
            avgType = VBWAverageType.VBW_AVG_LOG_POWER;
            filters = 0;
            for (int i = 0; i < detectors.Length; i++)
                detectors[i].Reset();
        }
    }
}
