namespace HADS
{
    /// <summary>
    /// Source the periodic trigger synchronises to.
    /// </summary>
    public enum PeriodTrigSyncSource
    {
        External
    }
}
