namespace HADS
{
    /// <summary>
    /// Mixing routes by name: MFlo is the low (RF band 0) route.
    /// </summary>
    public static class RouteMix
    {
        public const MixFreqBandRouteSelectEnum MFlo = MixFreqBandRouteSelectEnum.RFBand0;
    }
}
