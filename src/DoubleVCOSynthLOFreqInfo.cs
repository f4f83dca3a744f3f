namespace HADS
{
    /// <summary>
    /// A frequency of a double-VCO LO segment.
    /// </summary>
    public class DoubleVCOSynthLOFreqInfo : DoubleVCOLiteSynthLOFreqInfo
    {
        public DoubleVCOSynthLOFreqInfo(LODataAcqSegment loSegment)
            : base(loSegment)
        {
        }
    }
}
