namespace HADS.SigAcq
{
	/// <summary>
	/// Whether the receiver trigger waits for the hardware to settle before it arms.
	/// </summary>
	public enum SettledWait
	{
		WaitForSettle,
		NoWait
	}
}
