namespace HADS
{
    /// <summary>
    /// Source output routing of an RF input/output port, one per step of a sequenced RF I/O setup.
    /// </summary>
    public enum CRFSourceRFIO
    {
    }
}
