namespace HADS
{
    /// <summary>
    /// Direction of a user port line of the preselector I/O board.
    /// </summary>
    public enum LISNUserPortDirection
    {
        In,
        Out
    }
}
