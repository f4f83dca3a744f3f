namespace HADS.SigGen
{
    /// <summary>
    /// What drives the trigger output: the mark of the trigger source (Sequence) or a data mark
    /// the user routes to it (UserDefined).
    /// </summary>
    public enum CRFSTriggerOutSelection
    {
        Sequence,
        UserDefined
    }
}
