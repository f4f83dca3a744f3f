namespace HADS
{
    /// <summary>
    /// IF output of the IF mux, written as its select code.
    /// </summary>
    public enum IFMuxOutput
    {
        If07OutPut,
        If18OutPut
    }
}
