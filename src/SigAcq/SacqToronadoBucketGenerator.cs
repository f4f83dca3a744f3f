namespace HADS.SigAcq
{
    /// <summary>
    /// Bucket generator of the Toronado digital IF, whose buckets hold one power value each.
    /// </summary>
    public abstract class SacqToronadoBucketGenerator : SacqBucketGenerator
    {
    }
}
