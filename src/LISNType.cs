namespace HADS
{
    /// <summary>
    /// Line impedance stabilisation network attached to the user port.
    /// </summary>
    public enum LISNType
    {
        None,
        Servicing,
        Lisn_5uh_3ph,
        Lisn_50uh_3ph,
        Lisn_5uh_1ph,
        Lisn_50uh_1ph
    }
}
