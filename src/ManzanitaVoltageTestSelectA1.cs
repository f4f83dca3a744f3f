namespace HADS
{
    public enum ManzanitaVoltageTestSelectA1
    {
        /// None
        None                            = 0,
        /// Revision A
        DDAC_Clk                        = 1,
        /// <summary>
        /// Each member is a distinct single bit; for example, DDAC_Power_Supply is 1 &lt;&lt; 1 =
        /// 0x2.
        /// </summary>
        DDAC_Power_Supply               = 1 << 1,
        DDAC_BJT_Bias                   = 1 << 2,
        DDAC_Cascode_Bias               = 1 << 3,
        DDAC_Clk_Duty_Cycle             = 1 << 4,
        Buf1_Outputs                    = 1 << 5,
        DDAC_Buf1                       = 1 << 6,
        Buf1_Bootstrap_Level_Shifter    = 1 << 7,
        /// <summary>
        /// Bit 8 is skipped, so Buf1_Chop_Retime is 1 &lt;&lt; 9 = 0x200.
        /// </summary>
        Buf1_Chop_Retime                = 1 << 9,
        Buf1_Bootstrap_Bias_1           = 1 << 10,
        Buf1_Bootstrap_Bias_2           = 1 << 11,
        DDAC_Dummy                      = 1 << 12,
        DDAC_Outputs                    = 1 << 13,
        Chopper_Clock_Test              = 1 << 14,
        TH1_VDDA25                      = 1 << 15,
        TH1_VCCA18                      = 1 << 16,
        TH1_Input_Bias_Current          = 1 << 17,
        PFET_Bias                       = 1 << 18,
        EmitterFollower_Collector       = 1 << 19, 
    }
}
