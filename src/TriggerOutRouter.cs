/// Routes the trigger1 and trigger2 output connectors between the several options.
/// This now only holds the mux controls.

using Agilent.Physics;
using Agilent.SAPhysics.Interfaces17;

namespace HADS
{
	/// <summary>
	/// Every default member is inert: setters drop the value, and getters return Default or
	/// ArmAndGateTrigger. A subclass therefore has to override each member it needs to act on
	/// hardware.
	/// </summary>
	public abstract class TriggerOutRouter : LogicalMeasHW
	{
		#region Data

		/// <summary>
		/// Numeric codes written straight into mux latches by casting to int. SweepArm through
		/// BucketDonePulse are 0 to 15, DifEnable is 17, CpuOut is 18, then come 23 and 24.
		/// </summary>
		public enum TrigOutputMux
		{
			SweepArm,
			SweepTrigInput,
			ArmQualSweepTrigPulse,
			SweepOn,
			IntSwp,
			CountSweep,
			RxBncOut,
			FrameTrigPulse,
			GateArm,
			GateTrigInput,
			ArmQualGateTrigPulse,
			Gate,
			AuxTrig,
			MagnitudeTrig,
			BucketLSB,
			BucketDonePulse,
			// reserved 16
			DifEnable = 17,
			CpuOut,
			//reserved 19-22
			GateArmNotSynched = 23,
			GateTrigNotSynched = 24
		};

		#endregion

		#region Properties

		/// <summary>
		/// Write-only, so callers cannot read back the chosen output type.
		/// </summary>
		public virtual TriggerOutType Trigger1Out
		{
			set
			{
			}
		}

		public virtual TriggerOutType Trigger2Out
		{
			set
			{
			}
		}

		public virtual TriggerOutPolarity Trigger1OutPolarity
		{
			get { return TriggerOutPolarity.Default; }
			set
			{
			}
		}

		public virtual TriggerOutPolarity Trigger2OutPolarity
		{
			get { return TriggerOutPolarity.Default; }
			set
			{
			}
		}

		public virtual TriggerSource Trigger1Source
		{
			get { return TriggerSource.ArmAndGateTrigger; }
			set
			{
			}
		}

		public virtual TriggerSource Trigger2Source
		{
			get { return TriggerSource.ArmAndGateTrigger; }
			set
			{
			}
		}

		#endregion

		#region Operations

		public virtual void MeasuringStarted()
		{
		}

		public virtual void MeasuringStopped()
		{
		}

		#endregion

	}
}
