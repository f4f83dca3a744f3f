namespace HADS.SigAcq
{
	/// <summary>
	/// The edge of the gate source that opens the gate (both spellings the gate code uses name the
	/// rising edge).
	/// </summary>
	public enum GateSlope
	{
		Rising,
		GateRising
	}
}
