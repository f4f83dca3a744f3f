namespace HADS.SigAcq
{
    /// <summary>Form of the data a receiver channel outputs.</summary>
    public enum OutputDataTypeEnum
    {
        Real,
        Complex,
        ComplexIQ,
        SeperateIQ,
        Magnitude,
        MagnitudeSquared,
        Phase
    }
}
