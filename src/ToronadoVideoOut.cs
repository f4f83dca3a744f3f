namespace HADS
{
	/// <summary>
	/// The analog video output of the digital IF board. isT2Hardware tells the T2 board, which also
	/// has the composite video output, from the board with S-Video only.
	/// </summary>
	public class ToronadoVideoOut : LogicalMeasHW
	{
		public bool isT2Hardware;

		public override void Bind(HardwareManager hardwareManager)
		{
		}
	}
}
