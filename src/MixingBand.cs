namespace HADS
{
    /// <summary>
    /// The mixing bands of a flatness band, as values of its MixFreqBandRouteSelectEnum: the first
    /// band is the low band (RF band 0).
    /// </summary>
    public static class MixingBand
    {
        public const MixFreqBandRouteSelectEnum FIRST_BAND = MixFreqBandRouteSelectEnum.RFBand0;
    }
}
