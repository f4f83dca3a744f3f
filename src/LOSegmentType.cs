namespace HADS
{
    /// <summary>
    /// The kinds of LO segment the external-mixer LO tells apart, as values of the LO segment's
    /// SegmentType: the swept segment is the one data is taken over.
    /// </summary>
    public static class LOSegmentType
    {
        public const SegmentType SweptSegment = SegmentType.DataAcq;
    }
}
