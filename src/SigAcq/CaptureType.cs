namespace HADS.SigAcq
{
    /// <summary>
    /// How a list-sequencer acquisition captures: Synchronous captures run in step with the
    /// sequence's power accumulations.
    /// </summary>
    public enum CaptureType
    {
        Synchronous
    }
}
