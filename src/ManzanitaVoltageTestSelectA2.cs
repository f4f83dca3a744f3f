namespace HADS
{
    public enum ManzanitaVoltageTestSelectA2
    {
	/// None
        None=0,
    // Revision A
	    CKGEN1_Bias=1,
	    CKGEN0_Bias=1<<1,
	    Buf1_Amp_NMOS_Bias=1<<2,
	    Buf1_Chop_NPN_Bias=1<<3,
	    Buf1_Bootstrap_NPN_Bias=1<<4,
	    /// <summary>
	    /// Bits 5 and 6 are unused, so this member jumps to 1 &lt;&lt; 7 = 0x80.
	    /// </summary>
	    Buf1_FF_NPN_Bias=1<<7,
	    Buf1_ROB_Bias_1=1<<8,
	    Buf1_ROB_Bias_2=1<<9,
	    DDAC_ECL_Bias=1<<10,
	    DDAC_Current_Mirror=1<<11,
	    TH1_VEEA22=1<<12,
	    TH1_NPN_Bias=1<<13,
    };
}
