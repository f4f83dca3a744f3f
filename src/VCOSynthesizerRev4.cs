namespace HADS
{
    /// <summary>
    /// Rev4 of the VCO first LO: Rev1 with its loop control band table applied to every segment,
    /// so the loop control latch gets the code of the segment's LO band.
    /// </summary>
    public class VCOSynthesizerRev4 : VCOSynthesizerRev1
    {
        public VCOSynthesizerRev4()
            : base()
        {
        }

        /// <summary>
        /// Loop control band of a segment: Rev1's code for its LO band (band 0, the divided-down
        /// low band, has its own).
        /// </summary>
        protected override int LoopControlBand(LODataAcqSegment loSegment)
        {
            return LoopControlBand(loSegment.LOBand);
        }
    }
}
