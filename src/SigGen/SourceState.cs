namespace HADS.SigGen
{
    /// <summary>
    /// Bits of the transmit FPGA status: waiting to accept a free-run trigger, and a free-run
    /// trigger sent.
    /// </summary>
    public enum SourceState
    {
        FreeTrigAccept = 0x1,
        FreeTrigSent = 0x2
    }
}
