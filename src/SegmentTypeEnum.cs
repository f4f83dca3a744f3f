namespace HADS
{
    /// <summary>
    /// The kinds of LO segment the tracking generator tells apart, as values of the LO segment's
    /// SegmentType: the frequency-swept segment is the one data is taken over.
    /// </summary>
    public static class SegmentTypeEnum
    {
        public const SegmentType FREQUENCY_SWEPT = SegmentType.DataAcq;
    }
}
