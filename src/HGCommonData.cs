namespace HADS
{
    /// <summary>
    /// Shared values of the sweep: the low (RF band 0) mixing route and the segment type of a data
    /// acquisition LO segment.
    /// </summary>
    public static class HGCommonData
    {
        public static class MixFreqBandRouteValue
        {
            public const MixFreqBandRouteSelectEnum BAND0 = MixFreqBandRouteSelectEnum.RFBand0;
        }

        public static class SegmentTypeValue
        {
            public const SegmentType MIA = SegmentType.DataAcq;
        }
    }
}
