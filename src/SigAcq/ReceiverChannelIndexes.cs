namespace HADS.SigAcq
{
    /// <summary>Index of a receiver channel in the receiver configuration's channel array.</summary>
    public enum ReceiverChannelIndexes
    {
        RecChanOne = 0,
        RecChanTwo = 1
    }
}
