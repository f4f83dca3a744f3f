namespace HADS.SigAcq
{
    /// <summary>
    /// I/Q generator of the Toronado digital IF, whose data hold interleaved I and Q values.
    /// </summary>
    public abstract class SacqToronadoIQGenerator : SacqGenerator
    {
    }
}
