namespace HADS
{
	/// <summary>
	/// The signal that opens the acquisition gate: the external trigger inputs, the RF or
	/// wideband burst trigger, the IF or ADC video, the frame timer, the gate input, or free run.
	/// </summary>
	public enum GateSource
	{
		ExternalTrigger,
		GateSourceExt1,
		GateSourceExt2,
		GateSourceRfBurst,
		GateSourceWbRfBurst,
		GateSourceIf,
		GateSourceAdVideo,
		GateSourceFrame,
		GateSourceGate,
		GateSourceFree,
		// Names the IF path configuration uses for the free-run and external trigger gates.
		Free = GateSourceFree,
		External = ExternalTrigger,
		// The frequency counter's timed gate: free run keeps the gate armed and its length times it.
		GateSourceTimer = GateSourceFree
	}
}
