namespace Agilent.Physics
{
    /// <summary>
    /// Hardware setting shared by the HADS objects; the values are the ones the code names, and
    /// names that stand for one path share its value.
    /// </summary>
    public enum IFTypes
    {
        None,
        Normal,
        Auto,
        AIF_250,
        AIF_250_WIDEBAND,
        Analysis,
        BROADBAND,
        DIF10,
        DIF10Wide,
        DIF25,
        DIF40,
        DIF40EMC,
        DIF_40MHZ,
        EX1,
        EX4,
        Fast,
        IF10MHz,
        IF322,
        IF40,
        IF70,
        IFMed,
        IFNarrow,
        IFNormal,
        IFP40,
        IFWide,
        IFWideband,
        IF_0_75_GHZ,
        IF_25MHZ,
        IF_2_50_GHZ,
        IF_3_0_GHZ,
        IF_3_2_GHZ,
        LowBW,
        MedRes,
        NO4NOR,
        NarrowIFPath,
        NarrowMax,
        Narrowband,
        ResBwIndependent,
        Special,
        SuperWideband50Hz,
        TinySA40MHz,
        TinySA45MHz,
        Video,
        W1,
        W2,
        WBDIF,
        Wide,
        Wideband10Hz,
        // IF types the digital IF capability containers are published under.
        NarrowBandIF,
        DIF25MHz,

        // Names under which the code sets, matches and looks up one path. The wideband digital
        // IF: its I/Q and real-time generators register it as BasebandIQ and WBDIF, its ADC and
        // dual generators look it up as ifABSOLUTE_FREQ, DIF and WideBandDif, and its
        // capabilities manager doubles it as Digital.
        BasebandIQ = WBDIF,
        Digital = WBDIF,
        ifABSOLUTE_FREQ = WBDIF,
        DIF = WBDIF,
        WideBandDif = WBDIF,
        // The 40 MHz path of the T2 receiver: the list sequencers set it as DIF40 or WideBW, the
        // receiver reads it as Wideband.
        WideBW = DIF40,
        Wideband = DIF40
    }
}
