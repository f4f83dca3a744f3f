namespace HADS
{
    /// <summary>
    /// What the RF preselector cal path puts on the preselector input: nothing (the user signal),
    /// the cal signal, the cal signal with the filters bypassed, or the noise source.
    /// </summary>
    public enum RFPresel_CalPathEnum
    {
        Removed,
        CalSignal,
        FilterBypassed,
        Noise
    }
}
