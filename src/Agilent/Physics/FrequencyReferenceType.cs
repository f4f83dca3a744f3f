namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum FrequencyReferenceType
    {
        Internal,
        EXTERNAL_RF,
        External,
        External10M,
        External1PPSFreqRef,
        ExternalFreqRef,
        ExternalPPS,
        ExternalPulsePerSecond,
        ExternalRF,
        FREQ_REF_NONE,
        INTERNAL,
        Internal10MHz,
        InternalFreqRef
    }
}
