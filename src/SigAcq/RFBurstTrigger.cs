using System;

namespace HADS.SigAcq
{
	/// <summary>
	/// Wideband RF burst trigger. It fires either when the burst crosses an absolute level (a
	/// 12-bit DAC spanning -50 dB to -10 dB) or, with the relative burst-carrier trigger on, when
	/// it rises the given number of dB above a held peak.
	/// </summary>
	public class RFBurstTrigger : LogicalMeasHW
	{
		public ManagedLatch RFBurstTriggerDac;
		public ManagedLatch RelBctEnable;
		public ManagedLatch RelBctLevel;
		public ManagedLatch RelBctPeakHoldTime;

		private const int DacMax = 4095;
		private const double LevelMin = -50.0;
		private const double LevelMax = -10.0;

		private bool m_RelBctTriggerEnable;

		public override void Bind(HardwareManager hwMgr)
		{
			RFBurstTriggerDac.Bind(hwMgr);
			RelBctEnable.Bind(hwMgr);
			RelBctLevel.Bind(hwMgr);
			RelBctPeakHoldTime.Bind(hwMgr);
		}

		public override void Init()
		{
			RelBctTriggerEnable = false;
			ResetRFBurstTriggerDac();
		}

		public bool RelBctTriggerEnable
		{
			get { return m_RelBctTriggerEnable; }
			set
			{
				m_RelBctTriggerEnable = value;
				RelBctEnable.Set((byte)(value ? 1 : 0));
			}
		}

		/// <summary>
		/// dB above the held peak, kept in tenths of a dB.
		/// </summary>
		public double RelBctTriggerLevel
		{
			set { RelBctLevel.Set((UInt16)Math.Round(Math.Abs(value) * 10.0)); }
		}

		/// <summary>
		/// Seconds the peak is held, kept in counts of the 10 MHz time base.
		/// </summary>
		public double RelBctTriggerPeakHoldTime
		{
			set { RelBctPeakHoldTime.Set((UInt32)Math.Round(Math.Max(0.0, value) * TimeBase.TimeBaseFreq)); }
		}

		/// <summary>
		/// Absolute trigger level in dB, clipped to the DAC's span.
		/// </summary>
		public void SetRFBurstTriggerLevel(double level)
		{
			double clipped = Math.Max(LevelMin, Math.Min(LevelMax, level));
			RFBurstTriggerDac.Set((UInt16)Math.Round((clipped - LevelMin) / (LevelMax - LevelMin) * DacMax));
		}

		/// <summary>
		/// Puts the DAC at its top code, the value the IF mux also starts its burst level at, so no
		/// burst crosses it.
		/// </summary>
		public void ResetRFBurstTriggerDac()
		{
			RFBurstTriggerDac.Set((UInt16)DacMax);
		}
	}
}
