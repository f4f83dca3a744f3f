namespace HADS
{
	/// <summary>
	/// Snapshot of the AIF-25.5 clock distribution: the AD9510 output levels, divider values and
	/// control word, and whether the V6 and S6 FPGAs are locked to their clock.
	/// </summary>
	public class ClockStatus
	{
		public byte[] AD9510ClockOutputLevels;
		public byte[] AD9510ClockDividerValues;
		public byte AD9510ClockControl;
		public bool V6Locked;
		public bool S6Locked;
	}
}
