namespace HADS.SigAcq
{
    /// <summary>
    /// One hardware detector of the digital IF: the trace channel it serves (index, -1 when free),
    /// the detector-mode bit pattern written to it, and the offset of its count in the average
    /// pair it belongs to.
    /// </summary>
    public class DetectorInfo
    {
        public int index = -1;
        public int bitfield;
        public int avgCntOffset;

        /// <summary>Frees the detector.</summary>
        public void Reset()
        {
            index = -1;
            bitfield = 0;
            avgCntOffset = 0;
        }
    }
}
