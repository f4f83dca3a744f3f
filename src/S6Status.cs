using System;

namespace HADS
{
	/// <summary>
	/// Status of the S6 FPGA of the AIF-25.5 board as read at one moment.
	/// </summary>
	public class S6Status
	{
		/// <summary>
		/// Real-time status bits: clock lock (onboard or frequency reference) and the step
		/// generator synthesizer status.
		/// </summary>
		public UInt16 RealTimeStatus;
	}
}
