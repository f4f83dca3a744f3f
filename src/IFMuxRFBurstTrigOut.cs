namespace HADS
{
    /// <summary>
    /// Signal the IF mux routes to its RF burst trigger output, written as the mux select code.
    /// </summary>
    public enum IFMuxRFBurstTrigOut
    {
        SweepGateTrigOut
    }
}
