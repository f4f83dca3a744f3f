namespace HADS
{
    /// <summary>
    /// Output port of the RF source. RFOUT_ONLY, RFIO1 and RFIO2 are the fixed routes through the
    /// RF I/O switch; the Var members are the variable-level outputs, and ExternalSource is a
    /// source outside the instrument, which gets no flatness or match correction.
    /// </summary>
    public enum CRFSourceRFIO
    {
        RFOUT_ONLY,
        RFIO1,
        RFIO2,
        RFOVar,
        RFO1VarContPaus,
        RFIO1VarNarr,
        RFIO2VarWide,
        ExternalSource
    }
}
