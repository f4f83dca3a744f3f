using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
	/// <summary>
	/// Trigger block of the digital IF board. Four outputs (sweep trigger, sweep arm, gate trigger,
	/// gate arm) each have a source mux, an inversion, and a qualifier mux with its own inversion;
	/// the external trigger inputs and the RF burst trigger have level DACs. The mux codes are
	/// written straight into the latches.
	/// </summary>
	public class DifTrigger : LogicalMeasHW
	{
		#region Latches
		public ManagedLatch ml_ExtSweepTrigMux;
		public ManagedLatch ml_ExtSweepTrigInv;
		public ManagedLatch ml_ExtSweepTrigQualMux;
		public ManagedLatch ml_ExtSweepTrigQualInv;
		public ManagedLatch ml_ExtSweepArmMux;
		public ManagedLatch ml_ExtSweepArmInv;
		public ManagedLatch ml_ExtSweepArmQualMux;
		public ManagedLatch ml_ExtSweepArmQualInv;
		public ManagedLatch ml_ExtGateTrigMux;
		public ManagedLatch ml_ExtGateTrigInv;
		public ManagedLatch ml_ExtGateTrigQualMux;
		public ManagedLatch ml_ExtGateTrigQualInv;
		public ManagedLatch ml_ExtGateArmMux;
		public ManagedLatch ml_ExtGateArmInv;
		public ManagedLatch ml_ExtGateArmQualMux;
		public ManagedLatch ml_ExtGateArmQualInv;
		public ManagedLatch ml_ExtTrig1Level;
		public ManagedLatch ml_ExtTrig2Level;
		public ManagedLatch ml_RFBurstTrigLevel;
		public ManagedLatch ml_RFBurstTrigReset;
		#endregion

		/// <summary>
		/// Source codes of the sweep and gate muxes (the card-cage lines are 3 and 4, as the
		/// trigger-out routers program them).
		/// </summary>
		public enum DifTrigMux
		{
			Off = 0x0,
			ExtTrig1 = 0x1,
			ExtTrig2 = 0x2,
			CardTrig1 = 0x3,
			CardTrig2 = 0x4,
			LineTrig = 0x5,
			AnalogIfTrig = 0x6,
			Settled = 0x8
		}

		public enum ExtTrigPort
		{
			ExtTrig1,
			ExtTrig2
		}

		public enum DifOutputSignal
		{
			SweepTrig,
			SweepArm,
			GateTrig,
			GateArm
		}

		/// <summary>
		/// The level DACs are 12 bits. The external inputs span -5 V to +5 V and the RF burst
		/// trigger -50 dB to -10 dB, the limits the Toronado trigger offers.
		/// </summary>
		private const int LevelDacMax = 4095;
		private const double ExtLevelMin = -5.0;
		private const double ExtLevelMax = 5.0;
		private const double RFBurstLevelMin = -50.0;
		private const double RFBurstLevelMax = -10.0;

		public override void Bind(HardwareManager hwMgr)
		{
			ml_ExtSweepTrigMux.Bind(hwMgr);
			ml_ExtSweepTrigInv.Bind(hwMgr);
			ml_ExtSweepTrigQualMux.Bind(hwMgr);
			ml_ExtSweepTrigQualInv.Bind(hwMgr);
			ml_ExtSweepArmMux.Bind(hwMgr);
			ml_ExtSweepArmInv.Bind(hwMgr);
			ml_ExtSweepArmQualMux.Bind(hwMgr);
			ml_ExtSweepArmQualInv.Bind(hwMgr);
			ml_ExtGateTrigMux.Bind(hwMgr);
			ml_ExtGateTrigInv.Bind(hwMgr);
			ml_ExtGateTrigQualMux.Bind(hwMgr);
			ml_ExtGateTrigQualInv.Bind(hwMgr);
			ml_ExtGateArmMux.Bind(hwMgr);
			ml_ExtGateArmInv.Bind(hwMgr);
			ml_ExtGateArmQualMux.Bind(hwMgr);
			ml_ExtGateArmQualInv.Bind(hwMgr);
			ml_ExtTrig1Level.Bind(hwMgr);
			ml_ExtTrig2Level.Bind(hwMgr);
			ml_RFBurstTrigLevel.Bind(hwMgr);
			ml_RFBurstTrigReset.Bind(hwMgr);
		}

		/// <summary>
		/// Switches all four outputs off so nothing fires before the first setup.
		/// </summary>
		public override void Init()
		{
			SetSweepTrigMux((ushort)DifTrigMux.Off);
			SetSweepArmMux((ushort)DifTrigMux.Off);
			SetGateTrigMux((ushort)DifTrigMux.Off);
			SetGateArmMux((ushort)DifTrigMux.Off);
		}

		/// <summary>
		/// Routes the external inputs, the line, the RF burst trigger and the card-cage lines to
		/// the sweep trigger; any other source leaves it off. The sweep arm follows the settled
		/// signal when asked for, and the qualifiers are cleared.
		/// </summary>
		public virtual bool SetupTrigger(SacqTriggerConfig trigger)
		{
			DifTrigMux trigMux = DifTrigMux.Off;
			switch (trigger.TriggerType)
			{
				case TriggerSource.ExtTrig1:
				case TriggerSource.ExternalTrigger1:
				case TriggerSource.External1:
					trigMux = DifTrigMux.ExtTrig1;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
					break;
				case TriggerSource.ExtTrig2:
				case TriggerSource.ExternalTrigger2:
					trigMux = DifTrigMux.ExtTrig2;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
					break;
				case TriggerSource.Line:
				case TriggerSource.LineTrigger:
					trigMux = DifTrigMux.LineTrig;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;
				case TriggerSource.RfBurst:
					trigMux = DifTrigMux.AnalogIfTrig;
					SetSweepTriggerPolarity(!trigger.TriggerSlopeInvert);
					SetRFBurstTrigLevel(trigger.TriggerLevel);
					break;
				case TriggerSource.CardCageTrigger1:
					trigMux = DifTrigMux.CardTrig1;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;
				case TriggerSource.CardCageTrigger2:
					trigMux = DifTrigMux.CardTrig2;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;
			}
			SetSweepTrigMux((ushort)trigMux);
			SetSweepTrigQualMux(0);
			SetSweepTrigQualInv(0);
			SetSweepArmMux((ushort)(trigger.UseSettled ? DifTrigMux.Settled : DifTrigMux.Off));
			SetSweepArmInv(0);
			SetSweepArmQualMux(0);
			SetSweepArmQualInv(0);
			return true;
		}

		/// <summary>
		/// Points the gate arm at mux source <paramref name="index"/>. The phase delay and stretch
		/// are no longer used by the hardware.
		/// </summary>
		public void SetupGateArmSignal(ushort index, byte polarity, ushort phaseDly, byte stretch)
		{
			SetGateArmMux(index);
			SetGateArmInv(polarity);
		}

		/// <summary>
		/// Points the gate trigger at mux source <paramref name="index"/>, as SetupGateArmSignal.
		/// </summary>
		public void SetupGateTrigSignal(ushort index, byte polarity, ushort phaseDly, byte stretch)
		{
			SetGateTrigMux(index);
			SetGateTrigInv(polarity);
		}

		/// <summary>
		/// Mux code of the card-cage line a trigger was given; Off when it holds none.
		/// </summary>
		public DifTrigMux GetSharedTrigger(SharedCardCageTrigger scct)
		{
			switch (scct)
			{
				case SharedCardCageTrigger.TRIG_1:
				case SharedCardCageTrigger.CCTRIG1:
				case SharedCardCageTrigger.CT01:
				case SharedCardCageTrigger.CardCageTrigger1:
					return DifTrigMux.CardTrig1;
				case SharedCardCageTrigger.TRIG_2:
				case SharedCardCageTrigger.CCTRIG2:
				case SharedCardCageTrigger.CT02:
				case SharedCardCageTrigger.CardCageTrigger2:
					return DifTrigMux.CardTrig2;
				default:
					return DifTrigMux.Off;
			}
		}

		/// <summary>
		/// True inverts the sweep trigger.
		/// </summary>
		public void SetSweepTriggerPolarity(bool invert)
		{
			SetSweepTrigInv((ushort)(invert ? 1 : 0));
		}

		/// <summary>
		/// True passes the gate trigger as it comes (rising edge, or the RF burst's falling edge),
		/// false inverts it; the gate callers pass the opposite sense of SetSweepTriggerPolarity.
		/// </summary>
		public void SetGateTriggerPolarity(bool positive)
		{
			SetGateTrigInv((ushort)(positive ? 0 : 1));
		}

		/// <summary>
		/// Level of an external trigger input in volts, clipped to -5..+5 V.
		/// </summary>
		public void SetExtTrigLevel(ExtTrigPort port, double level)
		{
			ushort code = LevelToDac(level, ExtLevelMin, ExtLevelMax);
			if (port == ExtTrigPort.ExtTrig1)
			{
				ml_ExtTrig1Level.Set(code);
			}
			else
			{
				ml_ExtTrig2Level.Set(code);
			}
		}

		/// <summary>
		/// Level of the RF burst trigger in dB, clipped to -50..-10 dB.
		/// </summary>
		public void SetRFBurstTrigLevel(double level)
		{
			ml_RFBurstTrigLevel.Set(LevelToDac(level, RFBurstLevelMin, RFBurstLevelMax));
		}

		/// <summary>
		/// Pulses the RF burst trigger reset.
		/// </summary>
		public void ResetRFBCT()
		{
			ml_RFBurstTrigReset.Set((ushort)1);
			ml_RFBurstTrigReset.Set((ushort)0);
		}

		/// <summary>
		/// The base board has no internal sweep source select.
		/// </summary>
		public virtual void SetIntSwpMuxSource(SacqTriggerConfig.IntSweepSourceSelect intSweepSource)
		{
		}

		public void SetSweepTrigMux(ushort value) { ml_ExtSweepTrigMux.Set(value); }
		public void SetSweepTrigInv(ushort value) { ml_ExtSweepTrigInv.Set(value); }
		public void SetSweepTrigQualMux(ushort value) { ml_ExtSweepTrigQualMux.Set(value); }
		public void SetSweepTrigQualInv(ushort value) { ml_ExtSweepTrigQualInv.Set(value); }
		public void SetSweepArmMux(ushort value) { ml_ExtSweepArmMux.Set(value); }
		public void SetSweepArmInv(ushort value) { ml_ExtSweepArmInv.Set(value); }
		public void SetSweepArmQualMux(ushort value) { ml_ExtSweepArmQualMux.Set(value); }
		public void SetSweepArmQualInv(ushort value) { ml_ExtSweepArmQualInv.Set(value); }
		public virtual void SetGateTrigMux(ushort value) { ml_ExtGateTrigMux.Set(value); }
		public void SetGateTrigInv(ushort value) { ml_ExtGateTrigInv.Set(value); }
		public void SetGateTrigQualMux(ushort value) { ml_ExtGateTrigQualMux.Set(value); }
		public void SetGateTrigQualInv(ushort value) { ml_ExtGateTrigQualInv.Set(value); }
		public virtual void SetGateArmMux(ushort value) { ml_ExtGateArmMux.Set(value); }
		public void SetGateArmInv(ushort value) { ml_ExtGateArmInv.Set(value); }
		public void SetGateArmQualMux(ushort value) { ml_ExtGateArmQualMux.Set(value); }
		public void SetGateArmQualInv(ushort value) { ml_ExtGateArmQualInv.Set(value); }

		private static ushort LevelToDac(double level, double min, double max)
		{
			double clipped = Math.Max(min, Math.Min(max, level));
			return (ushort)Math.Round((clipped - min) / (max - min) * LevelDacMax);
		}
	}
}
