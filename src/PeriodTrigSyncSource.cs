namespace HADS
{
	/// <summary>
	/// What a periodic (frame) trigger synchronises to: an external input, the RF burst or
	/// wideband burst trigger, a card-cage line, the analog IF trigger, the magnitude trigger, or
	/// nothing (Immediate). The several spellings are the ones the trigger and gate code names.
	/// </summary>
	public enum PeriodTrigSyncSource
	{
		Immediate,
		IMMEDIATE,
		Length,
		EXT0,
		EXT1,
		ExternalTrig1,
		ExternalTrig2,
		RFBurstTrig,
		RfBurst,
		WBBurstTrig,
		FullAnalogIfTrig,
		MagTrig,
		CardCageTrig,
		SweepTrig,
		GateArm,
		GateTrig,
		FRAME_SYNC_NONE,
		FRAME_SYNC_EXT1,
		FRAME_SYNC_EXT2,
		FRAME_SYNC_IF,
		FRAME_SYNC_RFBURST,
		FRAME_SYNC_WBRFBURST,
		External,
		// Sync sources of a frame trigger that the I/Q path resolves to the trigger it follows.
		Frame_Mask,
		Frame_LineTrigger,
		Frame_GPIO,
		Frame_Video,
		// Sync protocols and lines of a frame-synchronised I/Q trigger on the wideband receivers.
		CW,
		ECL,
		LVDS,
		PXIStar,
		TTL,
		None,
		Line2,
		Line3,
		PassNumber,
		SynthSweepBus,
		Magnitude,
		Off
	}
}
