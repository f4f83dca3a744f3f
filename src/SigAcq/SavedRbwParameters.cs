namespace HADS.SigAcq
{
    /// <summary>
    /// Place the bucket generator keeps for the RBW settings of an acquisition it may have to put
    /// back. It holds nothing yet: no setting is saved into it.
    /// </summary>
    public class SavedRbwParameters
    {
    }
}
