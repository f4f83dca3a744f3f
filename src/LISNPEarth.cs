namespace HADS
{
    /// <summary>
    /// Measurement mode that decides when the LISN applies protective earth.
    /// </summary>
    public enum LISNPEarth
    {
        Radiated,
        Conducted
    }
}
