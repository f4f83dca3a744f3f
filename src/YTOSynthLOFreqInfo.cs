namespace HADS
{
    /// <summary>
    /// Frequency point of a YTO first-LO segment. The YTO is locked directly (VCO harmonic 1), so
    /// its fractional-N frequency is the LO frequency, as the base class works it out.
    /// </summary>
    public class YTOSynthLOFreqInfo : LOFreqInfo
    {
        public YTOSynthLOFreqInfo(YTOSynthLODataAcqSegment loSegment)
            : base(loSegment)
        {
        }
    }
}
