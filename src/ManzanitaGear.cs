namespace HADS
{
    /// <summary>
    /// Values are implicit from 0, so size is 4, the number of members before it.
    /// </summary>
    public enum ManzanitaGear
    {
        off,
        startup,
        hunt,
        track,
        size,
    }
}
