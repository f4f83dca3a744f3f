/*
 * Drives two trigger output connectors by setting four mux latches and forwarding mux choice,
 * enable and polarity to a Toronado router looked up in Bind. The Trigger1Out and Trigger2Out
 * setters map a logical output type to a hardware mux code and an enable flag, and reprogram
 * latches only when that code changes or a force flag is pending. Changing a trigger source,
 * setting up the interpolator route or calling DisableMuxRouting raises these force flags, so the
 * next Trigger*Out write rewrites the latches. Bind must run first: the latches are used without
 * null checks, and the hardware references start as null.
 */
using Agilent.Physics;

namespace HADS
{
	public class B2TriggerOutRouter : TriggerOutRouter
	{
		#region Variables

		public ManagedLatch DigitalTrig1MuxLatch;
		public ManagedLatch DigitalTrig2MuxLatch;
		public ManagedLatch Trig1OutMuxLatch;
		public ManagedLatch Trig2OutMuxLatch;
		/// <summary>
		/// Null until Bind finds a matching object; while null, the output, polarity and measuring
		/// members do nothing and the polarity getters return Default.
		/// </summary>
		ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter;
		HADS.SigAcq.DifTrigger m_DifTrigger;
		HADS.SigAcq.ToronadoTrigger m_ToronadoTrigger;

		TriggerSource m_Trigger1Source = TriggerSource.ArmAndGateTrigger;
		TriggerSource m_Trigger2Source = TriggerSource.ArmAndGateTrigger;

		// 10MHz probing trigger routing
		private bool m_forceTrigger1OutRouter = false;
		private bool m_forceTrigger2OutRouter = false;

		#endregion

		#region Properties

		public override TriggerOutType Trigger1Out
		{
			set
			{
				if (m_ToronadoTriggerOutRouter != null)
				{
					TrigOutputMux trigMux = MapTriggerOutTypeToTriggerOutMux(value);
					bool enable = MapTriggerOutTypeToTriggerOutEnable(value);

					// Enable is forwarded on every write, but latches are rewritten only on a mux
					// change or a pending force. Which latch pair SetupTriggerOutLatches touches
					// depends on the mux code, not on which output is being set.
					if (trigMux != m_ToronadoTriggerOutRouter.Trig1OutputMux || m_forceTrigger1OutRouter == true)
					{
						SetupTriggerOutLatches(trigMux, Trigger1Source);

						m_ToronadoTriggerOutRouter.Trig1OutputMux = trigMux;
						m_forceTrigger1OutRouter = false;
					}

					m_ToronadoTriggerOutRouter.EnableTrigger1Out = enable;

				}
			}
		}

		public override TriggerOutType Trigger2Out
		{
			set
			{
				if (m_ToronadoTriggerOutRouter != null)
				{
					TrigOutputMux trigMux = MapTriggerOutTypeToTriggerOutMux(value);
					bool enable = MapTriggerOutTypeToTriggerOutEnable(value);

					if (trigMux != m_ToronadoTriggerOutRouter.Trig2OutputMux || m_forceTrigger2OutRouter == true)
					{
						SetupTriggerOutLatches(trigMux, Trigger2Source);

						m_ToronadoTriggerOutRouter.Trig2OutputMux = trigMux;
						m_forceTrigger2OutRouter = false;
					}

					m_ToronadoTriggerOutRouter.EnableTrigger2Out = enable;
				}
			}
		}

		public override TriggerOutPolarity Trigger1OutPolarity
		{
			get
			{
				TriggerOutPolarity retVal = TriggerOutPolarity.Default;
				if (m_ToronadoTriggerOutRouter != null)
				{
					retVal = m_ToronadoTriggerOutRouter.Trigger1OutPolarity;
				}
				return retVal;
			}
			set 
			{
				if (m_ToronadoTriggerOutRouter != null)
				{
					m_ToronadoTriggerOutRouter.Trigger1OutPolarity = value;
				}
			}
		}

		public override TriggerOutPolarity Trigger2OutPolarity
		{
			get
			{
				TriggerOutPolarity retVal = TriggerOutPolarity.Default;
				if (m_ToronadoTriggerOutRouter != null)
				{
					retVal = m_ToronadoTriggerOutRouter.Trigger2OutPolarity;
				}
				return retVal;
			}
			set 
			{
				if (m_ToronadoTriggerOutRouter != null)
				{
					m_ToronadoTriggerOutRouter.Trigger2OutPolarity = value;
				}
			}
		}

		public override TriggerSource Trigger1Source
		{
			get
			{
				return m_Trigger1Source;
			}
			set
			{
				// Only a real change raises the force flag. For example, going from
				// ArmAndGateTrigger to IQProbe1RefTrigger keeps the same mux code, yet the digital
				// mux value must go from 1 to 3.
				if (value != m_Trigger1Source)
				{
					m_forceTrigger1OutRouter = true;
				}

				m_Trigger1Source = value;
			}
		}

		public override TriggerSource Trigger2Source
		{
			get
			{
				return m_Trigger2Source;
			}
			set
			{
				if (value != m_Trigger2Source)
				{
					m_forceTrigger2OutRouter = true;
				}

				m_Trigger2Source = value;
			}
		}

		#endregion

		#region Methods
		public override void Bind(HardwareManager hwMgr)
		{
			DigitalTrig1MuxLatch.Bind(hwMgr);
			DigitalTrig2MuxLatch.Bind(hwMgr);
			Trig1OutMuxLatch.Bind(hwMgr);
			Trig2OutMuxLatch.Bind(hwMgr);

			// The lookups use "as", so missing or wrongly typed hardware leaves a null field
			// instead of throwing.
			m_DifTrigger = hwMgr.GetHardware("DifTrigger") as HADS.SigAcq.DifTrigger;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as HADS.SigAcq.ToronadoTrigger;
            m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
		}

		public override void Init()
		{
		}

		public override void MeasuringStarted()
		{
			if (m_ToronadoTriggerOutRouter != null)
			{
				m_ToronadoTriggerOutRouter.MeasuringStarted();
			}
		}

		public override void MeasuringStopped()
		{
			if (m_ToronadoTriggerOutRouter != null)
			{
				m_ToronadoTriggerOutRouter.MeasuringStopped();
			}
		}

		#endregion

		#region Synthesizer 10MHz probing triger routing

		/// <summary>
		/// With forAlignment true, the Trig1 path uses digital mux value 2. With false, the six
		/// listed sources just turn the interpolator off, and any other source uses digital mux 0
		/// with the interpolator on. Every branch that rewrites latches raises the Trig1 force
		/// flag, so a later Trigger1Out write restores normal routing.
		/// </summary>
		public void SetupTriggerInterpolatorRoute(bool forAlignment)
		{
			if (forAlignment == true)
			{
				DigitalTrig1MuxLatch.Set(2);
				Trig1OutMuxLatch.Set(1);

				if (m_DifTrigger != null)
				{
					m_DifTrigger.SetupGateArmSignal(3, 0, 0, 0);
				}

				if (m_ToronadoTrigger != null)
				{
					m_ToronadoTrigger.EnableBBIQTriggerInterpolator(true);
				}

				m_forceTrigger1OutRouter = true;
			}
			else
			{
				switch (m_Trigger1Source)
				{
					case TriggerSource.ArmAndGateTrigger:
					case TriggerSource.IntTrigger:
					case TriggerSource.IQProbe1RefTrigger:
					case TriggerSource.IQProbe2RefTrigger:
					case TriggerSource.IQProbe3RefTrigger:
					case TriggerSource.IQProbe4RefTrigger:
						// general routing
						if (m_ToronadoTrigger != null)
						{
							m_ToronadoTrigger.EnableBBIQTriggerInterpolator(false);
						}
						break;
					default:
						DigitalTrig1MuxLatch.Set(0);
						Trig1OutMuxLatch.Set(1);

						if (m_DifTrigger != null)
						{
							m_DifTrigger.SetupGateArmSignal(3, 0, 0, 0);
						}

						if (m_ToronadoTrigger != null)
						{
							m_ToronadoTrigger.EnableBBIQTriggerInterpolator(true);
						}

						m_forceTrigger1OutRouter = true;
						break;
				}



			}
		}

		/// <summary>
		/// Only turns the interpolator off; latches and force flags are left as they are.
		/// </summary>
		public void DisableTriggerInterpolatorRoute()
		{
			if (m_ToronadoTrigger != null)
			{
				m_ToronadoTrigger.EnableBBIQTriggerInterpolator(false);
			}
		}

		// this may be needed in future projects, if we encounter a trigger mux contention issue
		public void DisableMuxRouting(bool forceReset)
		{
			// Each latch pair is reset only if both of its latches exist; it is parked on digital
			// mux 0 and SweepArm (code 0).
			if (DigitalTrig1MuxLatch != null && Trig1OutMuxLatch != null)
			{
				DigitalTrig1MuxLatch.Set(0);
				Trig1OutMuxLatch.Set((int)TrigOutputMux.SweepArm);
			}

			if (DigitalTrig2MuxLatch != null && Trig2OutMuxLatch != null)
			{
				DigitalTrig2MuxLatch.Set(0);
				Trig2OutMuxLatch.Set((int)TrigOutputMux.SweepArm);
			}

			// The flags are ORed with forceReset, so a pending force survives a call with false
			// and is never cleared here.
			m_forceTrigger1OutRouter = (m_forceTrigger1OutRouter == true) ? true : forceReset;
			m_forceTrigger2OutRouter = (m_forceTrigger2OutRouter == true) ? true : forceReset;
		}


		#endregion

		#region Trigger Mux Setup

		/// <summary>
		/// Default and LocalGateTriggerNotSynched give GateTrigNotSynched (24), LocalCpuOutput
		/// gives CpuOut (18), and every other type gives GateArmNotSynched (23). The SweepArm start
		/// value is always overwritten.
		/// </summary>
		private TrigOutputMux MapTriggerOutTypeToTriggerOutMux(TriggerOutType arg)
		{
			TrigOutputMux retVal = TrigOutputMux.SweepArm; // default;

			// table is in the "B2 Trigger Router Handler State Transition Maps.xlsx" GDF documentation
			TriggerOutType logicalTrigMux = (TriggerOutType)arg;
			switch (logicalTrigMux)
			{
				case TriggerOutType.Default:
				case TriggerOutType.LocalGateTriggerNotSynched:
					retVal = TrigOutputMux.GateTrigNotSynched;
					break;
				case TriggerOutType.LocalCpuOutput:
					retVal = TrigOutputMux.CpuOut;
					break;
				default:
					retVal = TrigOutputMux.GateArmNotSynched;
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Only these four types enable the output. Any other type maps to GateArmNotSynched but
		/// leaves the output disabled.
		/// </summary>
		private bool MapTriggerOutTypeToTriggerOutEnable(TriggerOutType arg)
		{
			bool retVal;

			// table is in the "B2 Trigger Router Handler State Transition Maps.xlsx" GDF documentation
			TriggerOutType logicalTrigMux = (TriggerOutType)arg;
			switch (logicalTrigMux)
			{
				case TriggerOutType.Default:
				case TriggerOutType.LocalCpuOutput:
				case TriggerOutType.LocalGateArmNotSynched:
				case TriggerOutType.LocalGateTriggerNotSynched:
					retVal = true;
					break;
				default:
					retVal = false;
					break;
			}
			return retVal;
		}

		private void SetupTriggerOutLatches(TrigOutputMux trigMux, TriggerSource trigSource)
		{
			// GateTrigNotSynched programs the Trig2 latch pair, CpuOut only sets the Toronado sync
			// latch, and any other code programs the Trig1 pair using a digital mux value taken
			// from the trigger source.
			switch (trigMux)
			{
				case TrigOutputMux.GateTrigNotSynched:
					// DIF trigger latch
					DigitalTrig2MuxLatch.Set(1);

					// Toronado Trigger Latch
					Trig2OutMuxLatch.Set(2);

					// call explicit functions to set B2 hardware
					if (m_DifTrigger != null)
					{
						m_DifTrigger.SetupGateTrigSignal(4, 0, 0, 0);
					}
					break;
				case TrigOutputMux.CpuOut:
					if (m_ToronadoTrigger != null)
					{
						m_ToronadoTrigger.ml_TrigOutSync.Set(1);
					}
					break;
				case TrigOutputMux.GateArmNotSynched: // this includes the old default case
				default:
					// DIF trigger latch
					int DigiateTrig1MuxMainTrigger = DigitalTrig1MuxMainTriggerSetting(trigSource);
					DigitalTrig1MuxLatch.Set(DigiateTrig1MuxMainTrigger);

					// Toronado Trigger Latch
					Trig1OutMuxLatch.Set(1);

					// call explicit functions to set B2 hardware
					if (m_DifTrigger != null)
					{
						m_DifTrigger.SetupGateArmSignal(3, 0, 0, 0);
					}
					break;
			}
		}


		/// <summary>
		/// Gives the DigitalTrig1MuxLatch value for a source: 1 or 3 for the listed sources, 0 for
		/// any other. For example, IQProbe2RefTrigger gives 3.
		/// </summary>
		private int DigitalTrig1MuxMainTriggerSetting(TriggerSource arg)
		{
			int retVal = 0;

			// based on Breadboard NoiseBandErrTable.xlsx, sheet "Trigger Latch Map" (incl .2)
			TriggerSource srcTrigger = (TriggerSource)arg;
			switch (srcTrigger)
			{
				case TriggerSource.ArmAndGateTrigger: //falls thru
				case TriggerSource.IntTrigger: //falls thru
				case TriggerSource.IQProbe4RefTrigger: //falls thru
				case TriggerSource.IQProbe3RefTrigger: //falls thru
					retVal = 1;
					break;
				case TriggerSource.IQProbe1RefTrigger:
				case TriggerSource.IQProbe2RefTrigger:
					retVal = 3;
					break;
			}

			return retVal;
		}

		#endregion
	}
}
