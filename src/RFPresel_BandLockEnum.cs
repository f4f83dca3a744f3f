namespace HADS
{
    /// <summary>
    /// Filter band of the RF preselector, as a band lock or as the band a sweep segment is routed
    /// through. Values run from 0 without gaps, so a band can index an array of the member count.
    /// </summary>
    public enum RFPresel_BandLockEnum
    {
        None,
        NotAssigned,
        Bogus,
        RfpResultMsmtBand,

        // Continuous (swept) preselector filter bands
        A_TO_BBand2, A_TO_BBand3, A_TO_BBand4, A_TO_BBand5, A_TO_BBand6,
        A_TO_BBand7, A_TO_BBand8, A_TO_BBand9, A_TO_BBand10, A_TO_BBand11,
        CHighBand1, CHighBand2, CHighBand3, CHighBand4, CHighBand5,
        CHighBand6, CHighBand7, CHighBand8, CHighBand9,
        DHighBand1, DHighBand2, DHighBand3, DHighBand4,
        Three_TO_Four, Four_TO_A, LBand_to_End,

        // Conducted filter bands
        Conducted30k, Conducted150k, Conducted1M0, Conducted2M, Conducted3M7,
        Conducted5M, Conducted8M, Conducted11M,
        Conducted150KHz1MHz, Conducted1MHz3MHz, Conducted2MHz5MHz, Conducted5MHz8MHz,
        Conducted8MHz11MHz, Conducted11MHz14MHz, Conducted14MHz17MHz, Conducted17MHz20MHz,
        Conducted20MHz24MHz, Conducted24MHz28MHz, Conducted28MHz31MHz,

        // Radiated filter bands
        Radiated30M, Radiated70M, Radiated150M, Radiated300M, Radiated600M, Radiated1G, Radiated2G,
        Radiated70MHz150MHz, Radiated150MHz300MHz, Radiated300MHz600MHz, Radiated600MHz1GHz,
        Radiated1GHz2GHz, Radiated2GHz3p6GHz, Radiated3p5GHz3p6GHz_5dB, Radiated3p5GHz3p6GHz_10dB,

        // Fixed preselector filters
        RFPresel_F1, RFPresel_F2, RFPresel_F3, RFPresel_F4, RFPresel_F5, RFPresel_F6,
        RFPresel_F7, RFPresel_F7Over, RFPresel_F8Over,
        Preselector_CF_0_18, Preselector_CF_18_7300, Preselector_CF_10_26, Preselector_CF_26_34,
        Preselector_CF_34_50, Preselector_CF_50_85,
        Preselector_Radiated_30_1500, Preselector_Radiated_1000_10000,

        // Band locks
        bandlock1Lo, bandlock1LoD, bandlock1LoE, bandlock1LoF, bandlock1LoJ, bandlock1LoK,
        bandlock1LoQ, bandlock1LoU, bandlock1LoV, bandlock1LoW,
        bandlock1HiD, bandlock1HiE, bandlock1HiF, bandlock1HiJ, bandlock1HiK,
        bandlock1HiQ, bandlock1HiU, bandlock1HiV, bandlock1HiW,
        bandlock2LoConducted, bandlock2HiConducted, bandlock2LoRadiated, bandlock2HiRadiated,
        bandlock3Lo, bandlock3Hi,
        bandlockWBOff
    }
}
