namespace HADS
{
    /// <summary>
    /// Values start at 1, so the default value 0 matches no revision.
    /// </summary>
    public enum ManzanitaRevision
    {
        /// <summary>
        /// Revision A of the ManzanitaBoard
        /// </summary>
        RevisionA = 1,

        /// <summary>
        /// Revision B of the ManzanitaBoard
        /// </summary>
        RevisionB = 2,
    }
}
