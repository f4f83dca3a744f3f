namespace HADS
{
    /// <summary>
    /// Radiated filter path codes written to the radiated path select latch. As in
    /// RadiatedFilterControl the codes start at 1, one per preselector filter.
    /// </summary>
    public enum RFPresel_RadiatedBand
    {
        Presel1 = 1,
        Presel2 = 2,
        Presel3 = 3,
        Presel4 = 4,
        Presel5 = 5,
        Presel6 = 6,
        Presel7 = 7,
        Presel8 = 8,
        Presel9 = 9
    }
}
