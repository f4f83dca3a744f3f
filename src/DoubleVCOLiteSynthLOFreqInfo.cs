namespace HADS
{
    /// <summary>
    /// A frequency of a double-VCO (lite) LO segment; its VCO frequency picks the VCO and the loop
    /// gain.
    /// </summary>
    public class DoubleVCOLiteSynthLOFreqInfo : LOFreqInfo
    {
        public DoubleVCOLiteSynthLOFreqInfo(LODataAcqSegment loSegment)
            : base(loSegment)
        {
        }
    }
}
