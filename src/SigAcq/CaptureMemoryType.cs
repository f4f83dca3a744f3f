namespace HADS.SigAcq
{
    /// <summary>
    /// Kind of receiver capture memory a segment is taken from: the fast-capture memory, or the
    /// memory chosen by the sample rate.
    /// </summary>
    public enum CaptureMemoryType
    {
        FastCap,
        SampleRateDependent
    }
}
