namespace HADS.SigAcq
{
    /// <summary>
    /// Number of wideband DIF channels a deep capture holds: the broadband channel alone, or both.
    /// </summary>
    public enum DifActiveChannels
    {
        BroadbandChannel = 1,
        BothChannels = 2
    }
}
