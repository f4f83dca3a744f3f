namespace HADS.CALSourceEnums
{
    /// <summary>
    /// Current Source, fractional-N peek/poke bitdef
    /// </summary>
    #region Current Source

    public enum DividerModeEnum
    {
        /// <summary>
        /// -1 is outside the 0-based divider range and marks an unset or unknown mode.
        /// </summary>
        Invalid = -1,
        /// <summary>
        /// Divide_N has value log2(N). For example, Divide_8 is 3 and Divide_8192 is 13.
        /// </summary>
        Divide_1 = 0,    
        Divide_2,    
        Divide_4,    
        Divide_8,    
        Divide_16,
        Divide_32,
        Divide_64,
        Divide_128,
        Divide_256,
        Divide_512,
        Divide_1024,
        Divide_2048,
        Divide_4096,
        Divide_8192,
        /// <summary>
        /// 14 and 15 follow the power-of-two dividers but do not follow the log2 rule.
        /// </summary>
        Divide_LF_1,   // Special settings, needs PLL configuration
        Divide_LF_8,
    }

    public enum CurrentSettingEnum
    {
        /// <summary>
        /// -1 marks an unset current. Valid settings are 0 to 15.
        /// </summary>
        InvalidSetting = -1,
        /// <summary>
        /// Each step adds about 0.3125 mA: value k gives (k+1) × 0.3125 mA, so 15 gives 5.00 mA.
        /// </summary>
        ICP_0pt31mA = 0,    
        ICP_0pt63mA,    
        ICP_0pt94mA,    
        ICP_1pt25mA,    
        ICP_1pt57mA,    
        ICP_1pt88mA,    
        ICP_2pt19mA,    
        ICP_2pt50mA,
        ICP_2pt81mA,
        ICP_3pt13mA,
        ICP_3pt44mA,
        ICP_3pt75mA,
        ICP_4pt06mA,
        ICP_4pt38mA,
        ICP_4pt69mA,
        ICP_5pt00mA,
    }

    #endregion

    /// <summary>
    /// Attenuator, int. and ext. modulator bitdef
    /// </summary>
    #region Attenuator

    public enum AttenuatorEnum
    {
        /// <summary>
        /// -1 is outside the hardware range 0 to 7.
        /// </summary>
        InvalidValue = -1,
        /// <summary>
        /// Attenuation falls as the value rises: value k gives 35 − 5k dB, so 7 gives 0 dB.
        /// </summary>
        Attenuator35dB = 0,   // Attenuator 35 dB
        Attenuator30dB,   // Attenuator 30 dB
        Attenuator25dB,   // Attenuator 25 dB
        Attenuator20dB,   // Attenuator 20 dB
        Attenuator15dB,   // Attenuator 15 dB
        Attenuator10dB,   // Attenuator 10 dB
        Attenuator5dB,    // Attenuator 5 dB
        Attenuator0dB,    // Attenuator 0 dB
    }
    #endregion

    /// <summary>
    ///  VCO frequency SWP peek/poke bitdef
    /// </summary>
    #region VCO Frequency

    public enum VCOFrequencySWPEnum
    {
        /// <summary>
        /// -1 marks an unknown state. The valid states are 0 to 2.
        /// </summary>
        InvalidState = -1,
        SWPTristate = 0,    // VCO_SWP_TRISTATE
        SWPDown = 1,    // VCO_SWP_DOWN 
        SWPUp = 2,    // VCO_SWP_UP       
    }
    #endregion

    /// <summary>
    /// SFREQ_2_0_ PD modes, bitdef
    /// </summary>
    #region Current Locked State

    public enum SFREQPDNEnum
    {
        /// <summary>
        /// -1 marks an unknown state. The valid values are not contiguous.
        /// </summary>
        InvalidState = -1,
        /// <summary>
        /// The values 0, 1, 3 and 7 are 3-bit patterns that fill up from bit 0, so normal operation
        /// has all three bits set.
        /// </summary>
        PDNState3 = 0,    // Full power down 
        PDNState2 = 1,    // Ramp_VCO_4pt8V
        PDNState1 = 3,    // Ramp_VCO_0pt1V 
        PDNState0 = 7,    // Normal operation
    }
    #endregion
}
