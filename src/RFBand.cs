namespace HADS
{
    /// <summary>
    /// RF band numbers as band locks and LO segments hold them: MFlo is band 0, None is no band
    /// lock (BandLockState.NotBandLocked).
    /// </summary>
    public static class RFBand
    {
        public const int MFlo = 0;
        public const int None = -1;
    }
}
