namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names.
    /// </summary>
    public enum ADCDitherMode
    {
        Off,
        Auto,
        ADCDitherHigh,
        ADCDitherOff,
        DitherOff,
        Full_Scale_High,
        Half_Scale,
        High,
        Low,
        Medium,
        On,
        SigmaDelta,
        currentAdc,
        eqnAdcDitherOn,
        noDither
    }
}
