using System;

namespace HADS
{
	/// <summary>
	/// Base of the internal calibrator: one calibration signal is selected and switched on or
	/// off. A derived class drives the switches and levels of its board through enableCalSignal
	/// and disableCalSignal and reports the levels and voltages of the signals it has.
	/// </summary>
	public abstract class CalSignals : LogicalMeasHW
	{
		/// <summary>
		/// The calibration signals a calibrator can select.
		/// </summary>
		public enum CalSignalTypes
		{
			CalNoSignal,
			Cal22pt5MHzComb,
			Cal50MHzCw,
			Cal50MHzCwECal,
			Cal322MHzCombForAlign,
			Cal322MHzCombECal
		}

		public ManagedLatch Cal50ALCDriveLevelLatch;
		public ManagedLatch DiagMuxLatch;

		private CalSignalTypes m_CalSignalSelection = CalSignalTypes.CalNoSignal;

		/// <summary>
		/// Changing the selection while the signal is on switches the old signal off and the new
		/// one on, and queues the settling time of that switch. While the signal is off only the
		/// selection is kept. m_sync forces the switch even when the selection is unchanged.
		/// </summary>
		public CalSignalTypes CalSignalSelection
		{
			get { return m_CalSignalSelection; }
			set
			{
				if (m_CalSignalSelection != value || m_sync)
				{
					bool signalOn = CalSignalState;
					if (signalOn)
					{
						disableCalSignal(m_CalSignalSelection);
					}
					m_CalSignalSelection = value;
					if (signalOn)
					{
						enableCalSignal(m_CalSignalSelection);
						HadsHardwareSettling.Instance.QueueSettlingTimemSec(CalSwitchSettlingTimeInMilliSecs);
					}
				}
			}
		}

		public abstract bool CalSignalState { get; set; }
		public abstract UInt32 CalSwitchSettlingTimeInMilliSecs { get; set; }

		public abstract int Cal50ALCDriveLevel { get; set; }
		public abstract int Cal50ALCDriveLevelTarget { get; }
		public abstract int Cal322CombDriveLevel { get; set; }
		public abstract int Cal322CombDriveLevelTarget { get; }
		public abstract int Cal4800ALCDriveLevel { get; set; }
		public abstract int Cal4800ALCDriveLevelTarget { get; }
		public abstract int CalDCDriveLevel { get; set; }
		public abstract int CalDCDriveLevelTarget { get; }

		public abstract double Cal322CombDriveVoltage { get; }
		public abstract double Cal4800ALCDriveVoltage { get; }
		public abstract double Cal4800DetVoltage { get; }
		public abstract double Cal50ALCDriveVoltage { get; }
		public abstract double Cal50DetVoltage { get; }
		public abstract double CalDCDriveVoltage { get; }
		public abstract double CalDCSenseVoltage { get; }

		public abstract double CurrentTemperature { get; set; }
		public abstract double Cal4800DriftDBperDegC { get; set; }
		public abstract double Cal4800TempCompensation { get; }
		public abstract double Cal4800MHzAmplitudeTarget { get; set; }
		public abstract double Cal50MHzAmplitudeTarget { get; set; }

		/// <summary>
		/// Drift of the 50 MHz calibrator, and the temperatures at which the 50 MHz and 4.8 GHz
		/// calibrators were last adjusted; kept as set, 0 until then.
		/// </summary>
		public virtual double Cal50MHzDriftDBperDegC { get; set; }
		public virtual double Cal50MHzTemperature { get; set; }
		public virtual double Cal4800Temperature { get; set; }

		/// <summary>
		/// Switches the given signal on at the hardware.
		/// </summary>
		protected abstract void enableCalSignal(CalSignalTypes whichCalSignal);

		/// <summary>
		/// Switches the given signal off at the hardware.
		/// </summary>
		protected abstract void disableCalSignal(CalSignalTypes whichCalSignal);
	}
}
