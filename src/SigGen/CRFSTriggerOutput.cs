namespace HADS.SigGen
{
    /// <summary>
    /// Trigger output of a source step: none, the segment sync on the card cage line, or the sync
    /// on the card cage line and the rear panel output both.
    /// </summary>
    public enum CRFSTriggerOutput
    {
        None,
        Sync,
        Both
    }
}
