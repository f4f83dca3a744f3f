using System;

namespace HADS
{
	/// <summary>
	/// Status registers of the AIF-25.5 board's FPGAs: the V6 clock status and the S6 real-time
	/// status. Each read goes to the hardware.
	/// </summary>
	public class Aif255Diagnostics : LogicalMeasHW
	{
		public ManagedLatch ml_V6ClockStatus;
		public ManagedLatch ml_S6RealTimeStatus;

		public byte V6ClockStatus
		{
			get
			{
				byte status = 0;
				ml_V6ClockStatus.Get(ref status);
				return status;
			}
		}

		public UInt16 S6RealTimeStatus
		{
			get
			{
				UInt16 status = 0;
				ml_S6RealTimeStatus.Get(ref status);
				return status;
			}
		}

		public override void Bind(HardwareManager hardwareManager)
		{
			ml_V6ClockStatus.Bind(hardwareManager);
			ml_S6RealTimeStatus.Bind(hardwareManager);
		}

		public S6Status ReadS6Status()
		{
			S6Status status = new S6Status();
			status.RealTimeStatus = S6RealTimeStatus;
			return status;
		}
	}
}
