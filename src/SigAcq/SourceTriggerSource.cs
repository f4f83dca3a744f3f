namespace HADS.SigAcq
{
	/// <summary>
	/// What triggers the tracking source during a gated acquisition: nothing, immediately, the bus,
	/// the arm pulse, or an arm on external input 1 or 2.
	/// </summary>
	public enum SourceTriggerSource
	{
		None,
		ImmediateTrig,
		Bus,
		ARM_PULSE,
		ARM_EXT1,
		ARM_EXT2
	}
}
