namespace HADS.SigAcq
{
    /// <summary>
    /// Channels of a wideband DIF deep capture, as the count of active channels a capture info
    /// holds: the broadband channel alone, or it and the second channel.
    /// </summary>
    public enum DifActiveChannels
    {
        BroadbandChannel = 1,
        BothChannels = 2
    }
}
