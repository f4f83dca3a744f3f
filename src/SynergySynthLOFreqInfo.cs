namespace HADS
{
    /// <summary>
    /// A frequency of a Synergy LO segment; its VCO frequency picks the loop gain.
    /// </summary>
    public class SynergySynthLOFreqInfo : LOFreqInfo
    {
        public SynergySynthLOFreqInfo(LODataAcqSegment loSegment)
            : base(loSegment)
        {
        }
    }
}
