namespace HADS
{
    /// <summary>
    /// FracN sweep of a Synergy LO segment: the dual-loop form, whose increment carries a
    /// compensation term.
    /// </summary>
    public class SynergySynthLOFracSweepInfo : DualLoopLOFracNSweepInfo
    {
        public SynergySynthLOFracSweepInfo(double refFreq)
            : base(refFreq)
        {
        }
    }
}
