namespace HADS
{
    public enum ManzanitaVoltageTestSelectA3
    {
	/// None
	None=0,
	// Revision A
		CK_VDDA12 = 1,
		ck2g = 1<<1,
		clkDrvB = 1<<2,
		TH1_Switch_Clock_Rail = 1<<3,
		TH1_Switch_Clock_Output = 1<<4,
		TH1_Comp_Clock_Rail = 1<<5,
		TH1_Comp_Clock_Output = 1<<6,
		TH1_Clock_Supplies = 1<<7,
		Buf1_ChopDrive_1 = 1<<8,
		Buf1_ChopDrive_2 = 1<<9,
		TH1_Clock_Duty_Cycle = 1<<10,
		TH1_Comp_Clock_Duty_Cycle = 1<<11,
		TH1_Buffered_Clock_Delayed_Clock = 1<<12,
		TH1_VDDA12 = 1<<13,
		TH1_VEEA13 = 1<<14,
		TH1_Analog_Output = 1<<15,
		BufIn = 1<<16,
		TH1_NPN_Cascode_Bias = 1<<17,
		ckSamp = 1<<18,
		TH1_Track_Clock_Duty_Cycle_Ind = 1<<19,
		/// <summary>
		/// Bits 0 to 20 are all used with no gaps, and this highest member is 1 &lt;&lt; 20 =
		/// 0x100000.
		/// </summary>
		TH1_Comp_Clock_Duty_Cycle_Ind = 1<<20,
    }
}
