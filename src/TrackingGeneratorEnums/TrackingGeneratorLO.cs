namespace HADS.TrackingGeneratorEnums
{
    /// <summary>
    /// Bandpass Filter Preselector enumeration
    /// </summary>
    public enum OutputChannelEnum
    {
        /// <summary>
        /// -1 marks an unset channel. Valid channels are 0 to 2.
        /// </summary>
        InvalidChannel = -1,
        BridgeChannel = 0,
        Att25dBChannel = 1,
        DirectChannel = 2,
        /// <summary>
        /// The ordinary output: straight out, without the bridge or the 25 dB pad.
        /// </summary>
        Normal = DirectChannel
    };

    /// <summary>
    /// DAC (VCO) linearizer enumeration - PFC
    /// </summary>
    public enum FrequencyBandEnum
    {
        /// <summary>
        /// These names and values match the first five of MixFreqBandRouteSelectEnum, but the two
        /// enums are distinct types, so converting between them needs a cast.
        /// </summary>
        RFBand0 = 0,
        UWBand1 = 1,
        UWBand2 = 2,
        UWBand3 = 3,
        UWBand4 = 4,
        /// <summary>
        /// -1 here, whereas the mixer-band enum uses -99 for its invalid band.
        /// </summary>
        InvalidBand = -1,
    }

    /// <summary>
    /// Attenuator band
    /// </summary>
    public enum AttenuatorBandEnum
    {
        /// <summary>
        /// There are 11 valid bands (0 to 10). -1 marks an invalid band.
        /// </summary>
        ATTBand0 = 0,
        ATTBand1 = 1,
        ATTBand2 = 2,
        ATTBand3 = 3,
        ATTBand4 = 4,
        ATTBand5 = 5,
        ATTBand6 = 6,
        ATTBand7 = 7,
        ATTBand8 = 8,
        ATTBand9 = 9,
        ATTBand10 = 10,
        InvalidBand = -1
    }
  
    /// <summary>
    /// Points of the table used to characterize the LOX for frequencies.
    /// </summary>
    public enum FrequencyPointEnum
    {
        /// <summary>
        /// These are column positions in a characterization table row. ElementCount gives the row
        /// width (2), so it must stay last.
        /// </summary>
        Frequency = 0,
        DeltaDACValue = 1,
        ElementCount = 2
    }

    /// <summary>
    /// Points of the table used to characterize the LOX for inflection frequencies.
    /// </summary>
    public enum InflectionPointEnum
    {
        /// <summary>
        /// Column positions in a table row. ElementCount (4) is the row width and must follow the
        /// last column.
        /// </summary>
        Frequency = 0,
        AttValue = 1,
        DACValue = 2,
        Amplitude = 3,
        ElementCount = 4
    }

    /// <summary>
    /// Select channel bridge feedback
    /// </summary>
    public enum BridgeChannelEnum
    {
        /// <summary>
        /// -1 marks an invalid channel. Valid channels are 0 and 1.
        /// </summary>
        OutputToRFBoard = 0,
        ReflectedToRFBoard = 1,
        InvalidChannel = -1
    }
}
