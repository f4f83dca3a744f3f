namespace HADS
{
    /// <summary>
    /// Input of the IF mux, written as its select code.
    /// </summary>
    public enum IFMuxInput
    {
        MainIF,
        AuxIF,
        If035Input
    }
}
