namespace HADS
{
	using System;
	using System.Text;
	using System.Threading;
	using System.Diagnostics;
	using System.Net;

	using Agilent.Physics;
	using Agilent.Physics.Logging;
	using Agilent.Physics.Timing;

	using Agilent.SAPhysics;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalFiles;

	/// <summary>
	/// Common CommonBaseband Frequency Reference Code
	/// </summary>
	public abstract class GenovaFrequencyReference : LogicalMeasHW
	{

		public enum TimebaseSource { InternalReference, ExternalReference, AutoSenseExternalReference, ExternalPulseReference };

		protected enum DetectedRefSource { None, ExternalRF, ExternalPPS };

		//General Counter clock or gate source
		public enum CounterGateClockSource { Default, System100MHzRefClock, Internal10MHzTimebase, ExternalRFReference, PhaseDet4800MHzOutput, ExternalPPSReference }; 
		public enum CounterClockSource { Default, System100MHzRefClock, Internal10MHzTimebase, ExternalReference, PhaseDet4800MHzOutput }; 
		public enum CounterGateLength { Div100000, Div1000000, Div10000000, Div100000000 }; 

		public enum Ref100MHZTuneSource { InternalPLL, StaticTune };

		/// <summary>
		/// Possible 100MHz VCXO PLL modes of the Loop Filter Board
		/// </summary>
		public enum Vcxo100MHzPLLMode {
			NarrowLoopBW,
			WideLoopBW,
			ManualTuning,
			XWideLoopBW,
			MiddleLoopBW
		}

		/// <summary>
		/// Latch bitmasks for StatusReg and EnableReg
		/// </summary>
		protected static class StatusBitsEnable
		{
			/// <summary>
			/// SRQ interrupt bit
			/// </summary>
			public const uint SRQEnable = 0x00000001;
		}

		public const int InternalReferenceLatchValue = 0;
		public const int ExternalReferenceLatchValue = 2;
		public const int Internal100MHZPllLatchValue = 0;
		public const int Static100MHZLatchValue = 1;
		public const int DiagMux100MHZTuneVoltageLatchValue = 3;
		public const int DiagMux300MHZALCDetVoltageLatchValue = 5;
		public const int DiagMux300MHZALCDriveVoltageLatchValue = 6;
		public const double DiagADCCountToVoltScaling = 0.00122073;
		public const double DiagMux300MHZALCDetScaling = 0.3597;
		public const double DiagMux300MHZALCDriveScaling = 3.15;
		public const double DiagMux100MHZTuneVoltageScaling = 6.0;
		public const double ExternalReferenceSwitchingSettlingTime = 0.3;
		public const double ExternalReferenceAutoDetectWindowInPPM = 5.32;
		public const int LO100MHZCENTERPOTVALUE = 1;
		public const int ALC300MHZPOTVALUE = 2;
		protected const int DiagMuxSyncAlignPhaseDetectorMuxValue = 2;

		public ManagedLatch InterruptsStatusLatch;
		public ManagedLatch SRQ_StatusLatch;
		public ManagedLatch InterruptsEnableLatch;
		public ManagedLatch SRQ_EnableLatch;
		public ManagedLatch InterruptsClearLatch;
		public ManagedLatch RealTimeStatusLatch;
		public ManagedLatch TimebaseRfPathLatch;
		public ManagedLatch ReferenceAuxOutALatch;
		public ManagedLatch ReferenceAuxOutBLatch;

		//ADC Latches
		public ManagedLatch DiagADCChan0Latch;
		public ManagedLatch DiagADCChan1Latch;
		public ManagedLatch DiagADCChan2Latch;
		public ManagedLatch DiagADCChan3Latch;
		public ManagedLatch DiagADCChan7Latch;
		public ManagedLatch DiagMuxLatch;
		public ManagedLatch Ref100MHZTuneSelLatch;
		public ManagedLatch Ref10MHZTuneDacLatch;
		public ManagedLatch Ref10MHZTuneDacShadowLatch;
		public ManagedLatch Ref100MHZTuneDacLatch;
		public ManagedLatch RefDividerLatch;
		public ManagedLatch Ref300MHZAuxOutAAmpLatch;
		public ManagedLatch Ref300MHZAuxOutASwLatch;
		public ManagedLatch Ref300MHZOutAmpLatch;
		public ManagedLatch Ref300MHZOutSwLatch;
		public ManagedLatch Ref100MHZAuxOutALatch;
		public ManagedLatch Ref100MHZPllGainLatch;
		public ManagedLatch Ref100MHZPLLGainRangeLatch;
		public ManagedLatch ReferenceLOBiasPwrLatch;
		public ManagedLatch Ref100MHZSynOutAmpPwrLatch;

		//EEPROM Latches
		public ManagedLatch Ref100MHZVCXOTankDac;
		public ManagedEepromLatch Ref100MHZVCXOTankEeprom;

		public ManagedLatch Ref300MHZALCDac;
		public ManagedEepromLatch Ref300MHZALCEeprom;

		// Latches to configure the reference counter limits, based on backend settings
		public ManagedLatch RefExtCountLowLimit;
		public ManagedLatch RefExtCountHighLimit;

		// EEPROM Latches for the 4800MHz LO
		public ManagedEepromLatch Ref4800MHZDROALCEeprom;
		public ManagedEepromLatch Ref4800MHZREFALCEeprom;

		public ManagedLatch RefGeneralCounterGateLength;
		public ManagedLatch RefGeneralCounterGateClockSource;
		public ManagedLatch RefGeneralCounterClockSource;
		public ManagedLatch RefGeneralPurposeCounter;
		public ManagedLatch RefFpgaCodeRev;

		public ManagedEepromLatch RefFaultDetLatch;
		public ManagedEepromLatch Ref10MHzFreqDACAdjustLatch;
		public ManagedEepromLatch RefPotsAdjustLatch;
		// This one not available on Genova 
		public ManagedEepromLatch RefLoPhaseDetSenseLatch;
		public ManagedLatch RefSyncPhaseEnableLatch;
		public ManagedLatch RefSelectPulseLatch;
		public ManagedLatch TimebaseDACUpdateStatusLatch;
		protected T2ClockDistribution m_T2ClockDistribution;

		public override ushort ControlCodeVersion
		{
			get
			{
				ushort fpgaRev = 0;
				// Returns 0 when the revision latch is not bound.
				if (RefFpgaCodeRev.Bound == true)
					this.RefFpgaCodeRev.Get(ref fpgaRev);
				return fpgaRev;
			}
		}
		

		public GenovaFrequencyReference()
		{
			m_BusCtrl = null;
			m_SRQnMask = 0;
			m_FracN = null;
			m_EventHandler = null;
			m_AutoDetect = false;
			ExternalFrequencyValid = false;
			m_sync = false;
			m_NeedPllGainCalc = true;
			m_RefSyncPhaseEnable = false;
			bh =  StatusReporter.Instance;
			m_ExtRefPulseCapable = false;
			m_ExtRefPulseEnabled = true;
			m_AdjustPhase = true;
			m_PrestoInDefault = true;
			m_rangeZeroValues = new double[7];
			m_rangeOneValues = new double[7];
			m_PhaseDetFreq = 0.0;
			m_Target100MHzLoopBW = 15;
			m_PulseRefRequested = false;

		}

		/// <summary>
		/// Get the current reference counter value and return the count
		/// </summary>
		public double RefCounterValue
		{
			get
			{
				uint countValue = 0;
				this.RefGeneralPurposeCounter.Get(ref countValue);
				return (double) countValue;
			}
		}

		/// <summary>
		/// Accessor for the 100MHz VCXO PLL mode.
		/// </summary>
		public abstract Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
		{
			get;
			set;
		}

		//General counter getters and setter.
		public abstract CounterGateLength RefGeneralPurposeCounterGateLength
		{
			get;
			set;
		}
		public abstract CounterClockSource RefGeneralPurposeCounterClockSource
		{
			get;
			set;
		}
		public abstract CounterGateClockSource RefGeneralPurposeCounterGateClockSource
		{
			get;
			set;
		}

		/// <summary>
		/// Accessor for the bitness of the Timebase DAC.
		/// </summary>
		public abstract int RefTimebaseDACBitness
		{
			get;
		}

		/// <summary>
		/// Accessor for Ext100 Ref Count Low Limit.
		/// </summary>
		public virtual double ExtCountLowLimit
		{
			get { return m_ExtCountLowLimit; }
			set { }
		}

		/// <summary>
		/// Accessor for Ext100 Ref Count High Limit.
		/// </summary>
		public virtual double ExtCountHighLimit
		{
			get { return m_ExtCountHighLimit; }
			set { }
		}
		/// <summary>
		/// Accessor for the Lo Phase Det Voltage.
		/// </summary>
		public virtual double RefSyncAlignPhaseDetVoltage
		{ 
			get
			{
				return ReadDiagADC(2, 1.0);
			}
		}
		/// <summary>
		/// Enable the Lo Reference Sync Phase Detector output.
		/// </summary>
		public virtual bool RefSyncPhaseEnable
		{
			get
			{
				return m_RefSyncPhaseEnable;
			}
			set
			{
				// A change is dropped, and the cached flag left stale, when the latch is absent or
				// unbound.
				if (m_RefSyncPhaseEnable != value && RefSyncPhaseEnableLatch != null && RefSyncPhaseEnableLatch.Bound == true)
				{
					m_RefSyncPhaseEnable = value;
					if (value == true)
						RefSyncPhaseEnableLatch.Set(1);
					else
						RefSyncPhaseEnableLatch.Set(0);
				}
			}
		}

		/// <summary>
		/// Accessor for 100MHz Output.
		/// </summary>
		public virtual bool Ref100MHZOutput
		{
			get
			{
				return m_Ref100MHZOutput;
			}
			set
			{
				if ((m_Ref100MHZOutput != value) || (m_sync == true))
				{
					m_Ref100MHZOutput = value;
					Ref100MHZSynOutAmpPwrLatch.Set(value == true ? 1U : 0U);
				}
			}
		}

		/// <summary>
		/// Accessor for the 100MHz Tune Voltage.
		/// </summary>
		[AnalogDebugTestpoint("Ref100MHZTuneVolts")]
		public virtual double Ref100MHZTuneVoltage
		{
			get
			{
				return ReadDiagADC(DiagMux100MHZTuneVoltageLatchValue, DiagMux100MHZTuneVoltageScaling);
			}
		}

		/// <summary>
		/// Accessor for the 300MHz ALC Drive Voltage.
		/// </summary>
		[AnalogDebugTestpoint("Ref300MHZALCDriveVolts")]
		public virtual double Ref300MHZALCDriveVoltage
		{
			get
			{
				return ReadDiagADC(DiagMux300MHZALCDriveVoltageLatchValue, DiagMux300MHZALCDriveScaling);
			}
		}

		/// <summary>
		/// Accessor for the 300MHz Mult. Detector Voltage.
		/// </summary>
		[AnalogDebugTestpoint("Ref300MHZMultDetVolts")]
		public virtual double Ref300MHZMultDetVoltage
		{
			get
			{
				return ReadDiagADC(DiagMux300MHZALCDetVoltageLatchValue, DiagMux300MHZALCDetScaling);
			}
		}

		/// <summary>
		/// Accessor for 300 Mhz ALC Pot value 
		/// </summary>
		public virtual int Ref300MHZALCPotValue
		{
			get
			{
				return m_Ref300MHZALCPotValue;
			}
			set
			{
				if ((m_Ref300MHZALCPotValue != value) || (m_sync == true))
				{
					m_Ref300MHZALCPotValue = value;
					Ref300MHZALCDac.Set(value);
				}
			}
		}

		/// <summary>
		/// Accessor for 100 Mhz Lo Center Pot value 
		/// </summary>
		public virtual int Ref100MHZLoCenterPotValue
		{
			get
			{
				return m_Ref100MHZLoCenterPotValue;
			}
			set
			{
				if ((m_Ref100MHZLoCenterPotValue != value) || (m_sync == true))
				{
					m_Ref100MHZLoCenterPotValue = value;
					Ref100MHZVCXOTankDac.Set(value);
				}
			}
		}

		/// <summary>
		/// Accessor for 100 Mhz PLL Gain value 
		/// </summary>
		public virtual int Ref100MHZPllGain
		{
			get
			{
				return m_Ref100MHZPllGain;
			}
			set
			{
				if ((m_Ref100MHZPllGain != value) || (m_sync == true))
				{
					m_Ref100MHZPllGain = value;
					Ref100MHZPllGainLatch.Set((UInt32)value);
				}
			}
		}

		/// <summary>
		/// Accessor for 100 Mhz PLL Gain Range value 
		/// </summary>
		public virtual int Ref100MHZPllGainRange
		{
			get
			{
				return m_Ref100MHZPllGainRange;
			}
			set
			{
				if ((m_Ref100MHZPllGainRange != value) || (m_sync == true))
				{
					m_Ref100MHZPllGainRange = value;
					Ref100MHZPLLGainRangeLatch.Set((UInt32)value);
				}
			}
		}

		/// <summary>
		/// Sets which AuxOut output is sent to ReferenceOutA2 connector.<br/>
		/// False: MXG 300 MHz AuxOut is passed to ReferenceOutA2 connector.<br/>
		/// True: MXG 100 MHz AuxOut is passed to ReferenceOutA2 connector.
		/// </summary>
		public virtual bool ReferenceAuxOutA
		{
			get
			{
				return m_ReferenceAuxOutA;
			}
			set
			{
				if ((m_ReferenceAuxOutA != value) || (m_sync == true))
				{
					m_ReferenceAuxOutA = value;
					ReferenceAuxOutALatch.Set((UInt32)(value == true ? 1 : 0));
				}
			}
		}

		/// <summary>
		/// Sets which AuxOut output is sent to ReferenceOutB connector.<br/>
		/// False: MXG 300 MHz AuxOut is passed to ReferenceOutB1 and ReferenceOutB1De connectors.<br/>
		/// True: MXG 100 MHz AuxOut is passed to ReferenceOutB1 and ReferenceOutB1De connectors.
		/// </summary>
		public virtual bool ReferenceAuxOutB
		{
			get
			{
				return m_ReferenceAuxOutB;
			}
			set
			{
				if ((m_ReferenceAuxOutB != value) || (m_sync == true))
				{
					m_ReferenceAuxOutB = value;
					ReferenceAuxOutBLatch.Set((UInt32)(value == true ? 1 : 0));
				}
			}
		}

		/// <summary>
		/// Accessor for the Timebase Source.
		/// </summary>
		public virtual TimebaseSource TimebaseSelection
		{
			get
			{
				return m_TimebaseSource;
			}
			set
			{
				// Auto-sense only arms detection and opens the external path. The timebase is
				// switched later by UpdateExternalReferenceState, so m_TimebaseSource keeps its
				// old value until then.
				if (value == TimebaseSource.AutoSenseExternalReference)
				{
					m_AutoDetect = true;
					DisableExternalReferencePath = false;
				}
				else
				{
					m_AutoDetect = false;
					SetTimebaseState(value);
				}
			}
		}


		/// <summary>
		/// Accessor for the 100MHz Tune Select.
		/// </summary>
		public virtual Ref100MHZTuneSource Ref100MHZTuneSelect
		{
			get
			{
				return m_Ref100MHZTuneSelect;
			}
			set
			{
				if ((m_Ref100MHZTuneSelect != value) || (m_sync == true))
				{
					m_Ref100MHZTuneSelect = value;
					switch (m_Ref100MHZTuneSelect)
					{
						case (Ref100MHZTuneSource.InternalPLL):
							Ref100MHZTuneSelLatch.Set((UInt32)Internal100MHZPllLatchValue);
							break;
						case (Ref100MHZTuneSource.StaticTune):
							Ref100MHZTuneSelLatch.Set((UInt32)Static100MHZLatchValue);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Accessor for the Timebase DAC Value.
		/// </summary>
		public virtual uint InternalTimebaseDacValue
		{
			get
			{
				return m_InternalTimebaseDacValue;
			}
			set
			{
				// While the pulse reference disciplines the timebase, writes are dropped and the
				// cached value is not updated.
				if (PulseRefActive == true)
					return;
				if ((m_InternalTimebaseDacValue != value) || (m_sync == true))
				{
					m_InternalTimebaseDacValue = value;
					Ref10MHZTuneDacLatch.Set(value);
				}
			}
		}
		/// <summary>
		/// Accessor for the Timebase DAC Value.
		/// </summary>
		public virtual int Ref100MHZDacValue
		{
			get
			{
				return ((int)Ref100MHZTuneDacLatch.Value);
			}
			set
			{
				// Compares against the latch's current value rather than a cached field, so m_sync
				// does not force a rewrite.
				if (((int)Ref100MHZTuneDacLatch.Value) != value)
					Ref100MHZTuneDacLatch.Set(value);
			}
		}

		/// <summary>
		/// Accessor for the External Frequency Validity.
		/// </summary>
		public virtual bool ExternalFrequencyValid
		{
			get
			{
				// Locked on this because the validity flag is also updated from interrupt
				// handling.
				Monitor.Enter(this);
				try
				{
					return m_ExtFreqRefValid;
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			set
			{
				Monitor.Enter(this);
				try
				{
					if ((m_ExtFreqRefValid != value) || (m_sync == true))
					{
						m_ExtFreqRefValid = value;
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// True when the external pulse reference should be used.
		/// </summary>
		public bool PulseRefActive
		{
			get { return m_PulseRefStateMachineEnabled && ExternalPulseValid; }
		}


		/// <summary>
		/// Attenuation added in path.  This default override, zero, means RF path active.
		/// </summary>
		public virtual int TimeBaseSourceAttenuation
		{
			get
			{
				return 0;
			}			
		}

		/// <summary>
		/// True when the external pulse reference is available.
		/// </summary>
		protected virtual bool ExternalPulseValid
		{
			get { return false; }
		}
		protected virtual DetectedRefSource CurrentReference
		{
			get
			{
				Monitor.Enter(this);
				try
				{
					return m_DetectedRefSource;
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			set
			{
				Monitor.Enter(this);
				try
				{
					if ((m_DetectedRefSource != value) || (m_sync == true))
					{
						m_DetectedRefSource = value;
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Accessor for the External Frequency.
		/// </summary>
		public virtual double ExternalReferenceFrequency
		{
			get
			{
				return m_ExternalReferenceFrequency;
			}
			set
			{
				if ((m_ExternalReferenceFrequency != value) || (m_sync == true))
				{
					m_ExternalReferenceFrequency = value;
					m_ExtRefFreqChanged = true;
				}
			}
		}

		/// <summary>
		/// Accessor for the Reference Divider.
		/// </summary>
		public virtual int ReferenceDivider
		{
			get
			{
				return m_ReferenceDivider;
			}
			set
			{
				if ((m_ReferenceDivider != value) || (m_sync == true))
				{
					// Values outside 1..16 are ignored silently. The hardware stores divider - 1.
					if ((value >= 1) && (value <= 16))
					{
						m_ReferenceDivider = value;
						RefDividerLatch.Set((UInt32)(value - 1));
					}
				}
			}
		}

		/// <summary>
		/// Accessor for the 300MHz Output.
		/// </summary>
		public virtual bool Ref300MHZOutput
		{
			get
			{
				return m_Ref300MHZOutput;
			}
			set
			{
				if ((m_Ref300MHZOutput != value) || (m_sync == true))
				{
					m_Ref300MHZOutput = value;
					if (m_Ref300MHZOutput == true)
					{
						Ref300MHZOutAmpLatch.Set(1);
						Ref300MHZOutSwLatch.Set(1);
					}
					else
					{
						Ref300MHZOutAmpLatch.Set(0);
						Ref300MHZOutSwLatch.Set(0);
					}
				}
			}
		}

		/// <summary>
		/// Accessor for the 100MHz AuxOut.
		/// </summary>
		public virtual bool Ref100MHZAuxOutA
		{
			get
			{
				return m_Ref100MHZAuxOutA;
			}
			set
			{
				if ((m_Ref100MHZAuxOutA != value) || (m_sync == true))
				{
					m_Ref100MHZAuxOutA = value;
					if (value == true)
					{
						Ref100MHZAuxOutALatch.Set(1);
					}
					else
					{
						Ref100MHZAuxOutALatch.Set(0);
					}
					//Settling time required from arb board.
					SystemTimer.Tarry(0.010);
				}
			}
		}

		/// <summary>
		/// Accessor for the VCXO Tune Voltage.
		/// </summary>
		public virtual double RefVCXOTuneVoltage
		{
			get
			{
				return m_RefVCXOTuneVoltage;
			}
			set
			{
				if ((m_RefVCXOTuneVoltage != value) || (m_sync == true))
				{
					m_RefVCXOTuneVoltage = value;
				}
			}
		}

		/// <summary>
		/// Accessor for the External Reference Pulse Enabled.
		/// </summary>
		public virtual bool ExtRefPulseEnabled
		{
			get
			{
				return m_ExtRefPulseEnabled;
			}
			set
			{
				m_ExtRefPulseEnabled = value;
			}
		}

		/// <summary>
		/// Accessor for the External Reference Pulse Capable.
		/// </summary>
		public virtual bool ExtRefPulseCapable
		{
			get
			{
				return (m_ExtRefPulseCapable && m_ExtRefPulseEnabled);
			}
		}

		/// <summary>
		/// Accessor for the Valid flag of Tuning Curve Coefficients.
		/// </summary>
		public virtual bool TuningCurveCoefficientsValid
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Accessor to check that the refCapabilitiesfile has the latest 10MHz output date time.
		/// </summary>
		protected virtual double DateTime10MHzOutputAdjust
		{
			get { return m_lastDateTime10MHzOuputAdjust; }
			set 
			{ 
				m_hardwareStatistics.DateTimeRefClockOutput = value; 
				m_lastDateTime10MHzOuputAdjust = value;
			}
		}

		/// <summary>
		/// Accessor to check teh refCapabilitiesFile to check the temperature the 10MHZ Output was adjust
		/// </summary>
		protected virtual double Temp10MHzOutputAdjust
		{
			get { return m_temp10MHzOutputAdjust; }
			set 
			{ 
				m_hardwareStatistics.TempRefClockOutput = value; 
				m_temp10MHzOutputAdjust = value;
			}
		}

		/// <summary>
		/// Accessor to enable or disable  the External Frequency Reference.
		/// </summary>
		public virtual bool DisableExternalReferencePath
		{
			set { }
		}

		/// <summary>
		/// Accessor to disable the Oscillator Unlock interrupts.
		/// </summary>
		public virtual bool MaskOscillatorUnlocks
		{
			set { }
		}

		/// <summary>
		/// Accessor for the Reference Lock Loop Settling Time.
		/// </summary>
		public virtual double RefLoopLockingSettlingTime
		{
			get { return GenovaFrequencyReference.ExternalReferenceSwitchingSettlingTime; }
		}

		/// <summary>
		/// Accessor for the Switchable Ext100 Ref Bandwidth Path Availability.
		/// </summary>
		public abstract bool IsExtRefLockBWPathWideAvailable
		{
			get;
		}

		/// <summary>
		/// Accessor for the Extreme Wide Ext100 Ref Bandwidth Path Availability.
		/// </summary>
		public virtual bool IsExtRefLockBWPathXWideAvailable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Accessor for the Frequency Reference DAC EEPROM CalFile.
		/// Attaches the CalFile to the DateTime10MHzOutputAdjust and Temp10MHzOutputAdjust of the refCapabiltiesfile
		/// </summary>
		public virtual BasicCalFile TuningCurveEepromCalFile
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Accessor for Masked InterruptRegister
		/// </summary>
		protected virtual uint InterruptEnableMask
		{
			get
			{
				return m_SRQnMask;
			}
			set
			{
				// SRQ is disabled before the new mask is applied. It is not re-enabled here, so
				// EnableInterrupts must follow. Bit 0 is always stripped from the stored mask, and
				// it is added back only when another bit remains.
				this.SRQ_EnableLatch.Set(0);
				m_SRQnMask = value & ~0x1U;
				// An all-zero mask leaves InterruptsEnableLatch untouched, so the previously
				// enabled bits stay programmed.
				if (m_SRQnMask != 0)
					this.InterruptsEnableLatch.Set(m_SRQnMask | 0x1U);
			}
		}

		protected uint InterruptRegister
		{
			get
			{
				uint reg = 0;
				this.InterruptsStatusLatch.Get(ref reg);
				return reg;
			}
			set
			{
				// Bit 0 is never written to the clear latch. Writing 0 means "clear everything
				// currently pending": the status is read and only the set bits other than bit 0
				// are cleared. If none are set, no write happens.
				value &= ~0x1U;
				if (value == 0)
				{
					value = (this.InterruptRegister & ~0x1U); // Don't ever clear timer due SRQ occurring while clearing interrupts
					if (value != 0)
					{
						this.InterruptsClearLatch.Set(value);
					}
				}
				else
				{
					this.InterruptsClearLatch.Set(value);
				}
			}
		}

		protected uint InterruptClear
		{
			set
			{
				value &= ~0x1U;
				if (value == 0)
				{
					value = (this.InterruptRegister & ~0x1U); // Don't ever clear timer due SRQ occurring while clearing interrupts
					if (value != 0)
					{
						this.InterruptsClearLatch.Set(value);
					}
				}
				else
				{
					this.InterruptsClearLatch.Set(value);
				}
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			this.InterruptsStatusLatch.Bind(hwMgr);
			this.SRQ_StatusLatch.Bind(hwMgr);
			this.InterruptsEnableLatch.Bind(hwMgr);
			this.SRQ_EnableLatch.Bind(hwMgr);
			this.InterruptsClearLatch.Bind(hwMgr);
			this.RealTimeStatusLatch.Bind(hwMgr);
			this.TimebaseRfPathLatch.Bind(hwMgr);
			this.ReferenceAuxOutALatch.Bind(hwMgr);
			this.ReferenceAuxOutBLatch.Bind(hwMgr);
			this.DiagADCChan0Latch.Bind(hwMgr);
			this.DiagADCChan1Latch.Bind(hwMgr);
			this.DiagADCChan2Latch.Bind(hwMgr);
			this.DiagADCChan3Latch.Bind(hwMgr);
			this.DiagADCChan7Latch.Bind(hwMgr);
			this.DiagMuxLatch.Bind(hwMgr);
			this.Ref100MHZTuneSelLatch.Bind(hwMgr);
			this.Ref10MHZTuneDacLatch.Bind(hwMgr);
			this.Ref100MHZTuneDacLatch.Bind(hwMgr);
			this.RefDividerLatch.Bind(hwMgr);
			this.Ref300MHZAuxOutAAmpLatch.Bind(hwMgr);
			this.Ref300MHZAuxOutASwLatch.Bind(hwMgr);
			this.Ref300MHZOutAmpLatch.Bind(hwMgr);
			this.Ref300MHZOutSwLatch.Bind(hwMgr);
			this.Ref100MHZAuxOutALatch.Bind(hwMgr);
			this.Ref100MHZPllGainLatch.Bind(hwMgr);
			this.Ref100MHZPLLGainRangeLatch.Bind(hwMgr);
			this.ReferenceLOBiasPwrLatch.Bind(hwMgr);
			this.Ref100MHZSynOutAmpPwrLatch.Bind(hwMgr);
			this.Ref100MHZVCXOTankDac.Bind(hwMgr);
			this.Ref100MHZVCXOTankEeprom.Bind(hwMgr);
			this.Ref300MHZALCDac.Bind(hwMgr);
			this.Ref300MHZALCEeprom.Bind(hwMgr);
			this.Ref4800MHZDROALCEeprom.Bind(hwMgr);
			this.Ref4800MHZREFALCEeprom.Bind(hwMgr);
			this.RefFaultDetLatch.Bind(hwMgr);
			this.Ref10MHzFreqDACAdjustLatch.Bind(hwMgr);
			this.RefPotsAdjustLatch.Bind(hwMgr);
			this.RefGeneralCounterGateLength.Bind(hwMgr);
			this.RefGeneralCounterGateClockSource.Bind(hwMgr);
			this.RefGeneralCounterClockSource.Bind(hwMgr);
			this.RefGeneralPurposeCounter.Bind(hwMgr);
			this.RefFpgaCodeRev.Bind(hwMgr);
			// These latches may be null on some hardware, so they are bound only when present.
			// Every other latch must be non-null here.
			if (this.RefLoPhaseDetSenseLatch != null)
				this.RefLoPhaseDetSenseLatch.Bind(hwMgr);
			if (this.Ref10MHZTuneDacShadowLatch != null)
				this.Ref10MHZTuneDacShadowLatch.Bind(hwMgr);
			if (this.RefSyncPhaseEnableLatch != null)
				this.RefSyncPhaseEnableLatch.Bind(hwMgr);
			if (this.RefSelectPulseLatch != null)
				this.RefSelectPulseLatch.Bind(hwMgr);
			if (this.TimebaseDACUpdateStatusLatch != null)
				this.TimebaseDACUpdateStatusLatch.Bind(hwMgr);
			m_FracN = hwMgr.GetHardware("RefFracN") as IFracN;
			m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
			m_FreqRefCapabilitiesContainer = hwMgr.GetHardware("FrequencyRefCapabilitiesContainer") as FrequencyRefCapabilitiesContainer;
			m_T2ClockDistribution = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution ;
			if (null != m_BusCtrl)
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);

			BasicCalFile file = AlignDataFactory.Instance.GetCalFile("Timebase10MHz") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Timebase10MHzRowChanged);
			}
			file = AlignDataFactory.Instance.GetCalFile("RefPrestoDeltaPhaseTarget") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PrestoDeltaPhaseRowchanged);
			}

			BasicCalFile file1 = AlignDataFactory.Instance.GetCalFile("VCXOPllGainRangeLow") as BasicCalFile;
			if ( file1 != null )
			{
				file1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOPllGainRangeLowRowChanged);
			}
			BasicCalFile file2 = AlignDataFactory.Instance.GetCalFile("VCXOPllGainRangeHigh") as BasicCalFile;
			if ( file2 != null )
			{
				file2.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOPllGainRangeHighRowChanged);
			}
			HwCapabilitiesCalFile file3 = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
			if ( file3 != null )
			{
				file3.ItemChanged += new HwCapabilitiesCalFile.ItemChangedEventHandler(HwCapabilitiesRowChanged);
			}

		}

		public override void PreInit()
		{
			Ref100MHZOutput = true;
			ReferenceAuxOutB = false;
		}

		public override void  Init()
		{
			// m_sync stays true after Init. Every guarded setter then rewrites hardware even when
			// the value is unchanged, and this class never resets the flag.
			m_sync = true;

			//Timebase
			InternalTimebaseDacValue = InternalTimebaseDacValue;
			if (m_FracN != null)
				m_FracN.InitForRole(FracNrole.ReferenceLO, InitialStartFreq, InitialRefFreq);
			
			// TimebaseSelection also recomputes the divider and FracN sweep, so it must follow
			// FracN initialization.
			TimebaseSelection = TimebaseSource.InternalReference;
			Ref100MHZTuneSelect = Ref100MHZTuneSource.InternalPLL;
			//initialize the PLL gain to a low value to minimize MxgBB Lock times (worst case) at turn on
			Ref100MHZPllGain = 4;
			//Initialize the external reference to a valid value
			ExternalReferenceFrequency = 10000000.0;
			//store the 100 MHz VCXO (TRef) center tune if this point is called after an F/W update
			//Note!!  We are using an existing 10MHz Uncertainty cal state table for this...
			//        It is the least important of the 6..(I believe)
			Store100MHzTuneVoltage((double)Ref100MHZTuneVoltage);
			//Force a read from the EEPROM to be sure the cal file preset values are correct
			Ref100MHZLoCenterPotValue = ReadDigitalPotEEPROM(LO100MHZCENTERPOTVALUE);
			Ref300MHZALCPotValue = ReadDigitalPotEEPROM(ALC300MHZPOTVALUE);
			//Shut the Din amplifier off by default to prevent LSBLo issues
			ReferenceLOBiasPwrLatch.Set(0);
			// Round about way of setting uncommitted Ref 10MHz DAC value to output value
			Ref100MHZTuneDacLatch.Set(0); 

			// Initialize the current PromReader interface with the Ref Shadow latch
			UInt32 timebaseDacShadow = 0;
			if (	Ref10MHZTuneDacShadowLatch != null 
				&&	Ref10MHZTuneDacShadowLatch.Bound == true
				&&	Ref10MHZTuneDacShadowLatch.Get(ref timebaseDacShadow) == true
				)
			{
				bh.SetTimebaseDacValue(timebaseDacShadow);
			}

			// Set up the frequency reference capabilities
			SetFrequencyRefCapabilities();

			// Initializing the val to presto into the member variable which used to
			// bring the phase to 0deg
			if (PathModelOptions.Instance.LongChassis() == true)
			{
				m_refPrestoDeltaPhaseTargetInVolts = m_refPrestoDeltaPhaseTargetLongChassis;
			}
			else
			{
				m_refPrestoDeltaPhaseTargetInVolts = m_refPrestoDeltaPhaseTargetShortChassis;
			}

		}

		public override void Shutdown()
		{
			if (SRQ_EnableLatch != null)
				SRQ_EnableLatch.Set(0);
			// SRQ is disabled before detaching so no interrupt fires into a half-shut object.
			if (m_BusCtrl != null && m_EventHandler != null)
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			m_EventHandler = null;
		}

		/// <summary>
		/// Method to adjust the internal FracN (that generates reference 10MHz) against the T2 backplane phase detector over temerature
		/// </summary>
		public virtual void AdjustInternalRefWithBackplane10MHz()
		{
			// Alignment runs only on the external reference, while locked, with both the clock
			// distribution and FracN present, and only once per m_AdjustPhase arming.
			if (m_TimebaseSource == TimebaseSource.ExternalReference  // Source is Reference...
				&& m_AdjustPhase
				&& bh.GetFreqRefLockStatus() == FrequencyReferenceLockStatus.Locked  // Locked
				&& m_T2ClockDistribution != null										// T2ClockDist is valid
				&& m_FracN != null														// FracN is Valid
			)
			{
				// Turn on Ref Sync Phase detector, the lock mux for phase detector, program the phase det freq
				// for 10MHz, and program the 10MHz sync circular buffer for the timebase of the phase detector
				m_T2ClockDistribution.ClockDistribution10MHzOutPhaseOffset.Set((int)m_fineDelayAdjust);
				m_T2ClockDistribution.Route10MHzToCardCage();
				m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
				m_T2ClockDistribution.StrobeClockDistributionChip();
				m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
				m_T2ClockDistribution.StrobeClockDistributionChip();

				RefSyncPhaseEnableLatch.Set(1);
				DiagMuxLatch.Set(DiagMuxSyncAlignPhaseDetectorMuxValue);
				bool isPhaseAdjustSuccess = false;
				double refPrestoDeltaPhaseTargetVoltage = m_refPrestoDeltaPhaseTargetInVolts;
				// Converts the stored target voltage to the same phase scale used for readings:
				// phase = -(V - 2.5) * 74.1. Example: a 2.6 V target gives -7.41, and 2.5 V gives
				// zero.
				double newPrestoDeltaPhase = -1 * (m_refPrestoDeltaPhaseTargetInVolts - 2.5) * 74.1;

				// The tolerance is 0.2% of the target voltage, not a fixed band. Example: a 2.6 V
				// target accepts readings from 2.5948 V to 2.6052 V.
				double deltaTolerance = refPrestoDeltaPhaseTargetVoltage * 0.002;

				double currentPhaseDetVoltage = RefSyncAlignPhaseDetVoltage;
				double currentPhaseVal = -1 * (currentPhaseDetVoltage - 2.5) * 74.1;
				// If the detector already reads inside the band, the loop below never runs and the
				// phase is left untouched.
				if (currentPhaseDetVoltage >= refPrestoDeltaPhaseTargetVoltage - deltaTolerance  // Our goal, the reference phase target
					 && currentPhaseDetVoltage <= refPrestoDeltaPhaseTargetVoltage + deltaTolerance)
				{
					isPhaseAdjustSuccess = true;
				}
				int loopCnt = 0;
				// Each pass shifts the phase by the gap between the current reading and the
				// target, waits 50 ms, then reads again. The pass limit ends the loop even when it
				// never converges.
				while (!isPhaseAdjustSuccess)
				{
					double phaseDeg = 0;		// val to shift the phase in deg
					currentPhaseVal = -1 * (currentPhaseDetVoltage - 2.5) * 74.1;
					// Both branches yield newPrestoDeltaPhase - currentPhaseVal except when the
					// reading is below the target and negative. In that case the sign of the
					// current value is flipped, giving target + |current|.
					if (currentPhaseVal < newPrestoDeltaPhase)
					{
						if(currentPhaseVal < 0)
						{
							phaseDeg = -1 * currentPhaseVal + newPrestoDeltaPhase;
						}
						else
						{
							phaseDeg = newPrestoDeltaPhase - currentPhaseVal;
						}
					}
					else 
					{	
						phaseDeg = newPrestoDeltaPhase - currentPhaseVal;
					}
					SetRefPrestoDeltaPhase(phaseDeg);

					System.Threading.Thread.Sleep(50);
					currentPhaseDetVoltage = RefSyncAlignPhaseDetVoltage;
					Trace.WriteLine("VoltageReading: " + currentPhaseDetVoltage.ToString());
					loopCnt++;
					if (currentPhaseDetVoltage >= refPrestoDeltaPhaseTargetVoltage - deltaTolerance
					 && currentPhaseDetVoltage <= refPrestoDeltaPhaseTargetVoltage + deltaTolerance)
					{
						isPhaseAdjustSuccess = true;
					}
					// Stops after 21 passes. Success is then forced, so the flags below are
					// cleared as if the phase had been aligned.
					if(loopCnt > 20)
					{
						Trace.WriteLine("NO CONVERGENCE FOR REF10!!!!");
						isPhaseAdjustSuccess = true;
					}
				}
				// Adjustment to Ref10 has been complete, do not need to adjust further.
				m_AdjustPhase = false;
				m_PrestoInDefault = false;
			}
		}

		/// <summary>
		/// Method to update the Frequency Reference State
		/// </summary>
		public virtual void UpdateExternalReferenceState()
		{
			// Calculate Counter Limits for External reference
			ExtCountLowLimit = ((100000000000000.0) / (m_ExternalReferenceFrequency * (1 - ExternalReferenceAutoDetectWindowInPPM * 1e-6)));
			ExtCountHighLimit = (Math.Pow(10, 14) / (m_ExternalReferenceFrequency * (1 + ExternalReferenceAutoDetectWindowInPPM * 1e-6)));

			// In auto-detect, ExternalRF is used only if also marked valid, PPS is used whenever
			// it is detected, and otherwise the reference falls back to internal.
			if (m_AutoDetect == true)
			{
				if (ExternalFrequencyValid == true && CurrentReference == DetectedRefSource.ExternalRF)
				{
					SetTimebaseState(TimebaseSource.ExternalReference);
				}
				else if (CurrentReference == DetectedRefSource.ExternalPPS)
				{
					SetTimebaseState(TimebaseSource.ExternalPulseReference);
				}
				else
				{
					SetTimebaseState(TimebaseSource.InternalReference);
				}
			}
			else if (TimebaseSelection == TimebaseSource.ExternalReference)
			{
				// Reprograms only when the external frequency changed since the last pass.
				// Oscillator-unlock interrupts are masked across the switch and its 0.3 s settle.
				if (m_ExtRefFreqChanged == true)
				{
					MaskOscillatorUnlocks = true;
					//Change the divider if necessary and set presto
					ProgramDividerAndPresto();
					SystemTimer.Tarry(GenovaFrequencyReference.ExternalReferenceSwitchingSettlingTime);
					MaskOscillatorUnlocks = false;
					m_ExtRefFreqChanged = false;
				}
			}
			// The PLL gain is recomputed on every call from the current phase-detector frequency,
			// whatever the source.
			Calculate100MHZPllGainSetting(m_PhaseDetFreq);
		}

		/// <summary>
		/// Method to Delta Phase of presto to default position.
		/// </summary>
		public virtual void SetRefPrestoDeltaPhaseToDefault() 
		{
			m_AdjustPhase = true;

			// Only shift the default phase if previously adjust phase was applied
			if (m_PrestoInDefault == false)
			{
				if (m_FracN != null)
				{

					// Default presto presto value not 0 for some reason, so left as is.
					// It's always in the negative direction in the "default state"
					m_FracN.DeltaPhase =1000;

				}
				// Ref10 is ok in Default
				if (m_T2ClockDistribution != null)
				{
					m_T2ClockDistribution.ClockDistribution10MHzOutPhaseOffset.Set(1);
					m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
					m_T2ClockDistribution.StrobeClockDistributionChip();
				}
				m_PrestoInDefault = true;
			}
		}

		/// <summary>
		/// Method to read and clear Interrupt Status Register
		/// </summary>
		public virtual void StatusInterrupt(object obj, EventArgs ev)
		{
			// When the mask is zero, the SRQ is ignored and the status register is not read.
			if (m_SRQnMask != 0)
			{
				uint srqReg = this.InterruptRegister;

				this.HandleSRQ(srqReg);
			}
		}

		/// <summary>
		/// Method to disable interrupts generated by frequency reference hardware
		/// </summary>
		public virtual void DisableInterrupts()
		{
			this.SRQ_EnableLatch.Set(0);
		}

		/// <summary>
		/// Method to enable interrupts generated by frequency reference hardware
		/// </summary>
		public virtual void EnableInterrupts()
		{
			this.SRQ_EnableLatch.Set(1);
		}

		/// <summary>
		/// Method to clear interrupts generated by frequency reference hardware
		/// </summary>
		public virtual void ClearInterrupts()
		{
			this.InterruptClear = 0;
		}

		/// <summary>
		/// Method to setup the interrupt status register with the correct initialization value
		/// </summary>
		public abstract void SetupInterruptRegister();

		/// <summary>
		/// Method to handle the interrupts generated by hardware
		/// </summary>
		/// <param name="SRQstatus">the interrupt status register read from I/O board</param>
		protected abstract void HandleSRQ(uint SRQstatus);

		#region AutoStart Methods
		/// <summary>
		/// Method to set the capabilities of Frequency Reference Sources
		/// </summary>
		protected virtual void SetFrequencyRefCapabilities()
		{
			if (m_FreqRefCapabilitiesContainer != null)
			{
				m_FreqRefCapabilitiesContainer.RefTimebaseDACBitness = this.RefTimebaseDACBitness;
				m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathWideAvailable = IsExtRefLockBWPathWideAvailable;
				m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathXWideAvailable = IsExtRefLockBWPathXWideAvailable;
				m_FreqRefCapabilitiesContainer.MinExtRefFreq = m_MinExtRefFreq;
				m_FreqRefCapabilitiesContainer.MaxExtRefFreq = m_MaxExtRefFreq;
				m_FreqRefCapabilitiesContainer.ExtRefPulseCapable = ExtRefPulseCapable;
				if (ExtRefPulseCapable)
				{
					m_FreqRefCapabilitiesContainer.RefFreqSource = new FrequencyReferenceType[] { FrequencyReferenceType.Internal10MHz
																																, FrequencyReferenceType.External10M
																																, FrequencyReferenceType.External
																																, FrequencyReferenceType.ExternalPulsePerSecond
																																};
				}
				else
				{
					m_FreqRefCapabilitiesContainer.RefFreqSource = new FrequencyReferenceType[] { FrequencyReferenceType.Internal10MHz,
																							  FrequencyReferenceType.External10M,
																							  FrequencyReferenceType.External };
				}
			}
		}

		/// <summary>
		/// Method to set Timebase and perform the required timebase switching hardware requirements
		/// </summary>
		protected virtual void SetTimebaseState(TimebaseSource arg)
		{
			// m_NeedPllGainCalc forces the first call to run even when the source is unchanged. It
			// starts true and is cleared here.
			if ((m_TimebaseSource != arg) || (m_sync == true) || (m_NeedPllGainCalc == true))
			{
				m_TimebaseSource = arg;
				m_NeedPllGainCalc = false;

				switch (m_TimebaseSource)
				{
				// The pulse reference shares the internal configuration: the PLL runs from the
				// internal timebase while the pulse state machine disciplines it.
				case (TimebaseSource.InternalReference):
				case (TimebaseSource.ExternalPulseReference):
					//Configure reference loop for internal timebase
					MaskOscillatorUnlocks = true;
					ReferenceLOBiasPwrLatch.Set(0);
					// Need to insure 5V power is on before using the TRef with the 10MHzVCXO 
					// Calibration will occur using 28.33MHzVCXO
					this.WaitForInternal10MHzPower();
					TimebaseRfPathLatch.Set(0);
					//Change the divider if necessary and set presto
					ProgramDividerAndPresto();
					SystemTimer.Tarry(GenovaFrequencyReference.ExternalReferenceSwitchingSettlingTime);
					// The external path is closed only for an explicit internal selection.
					// Auto-detect needs it open to sense, and pulse mode needs it for the PPS
					// input.
					if (m_AutoDetect == false && m_TimebaseSource != TimebaseSource.ExternalPulseReference)
					{
						DisableExternalReferencePath = true;
					}
					MaskOscillatorUnlocks = false;
					break;
				case (TimebaseSource.ExternalReference):
					//Configure reference loop for external timebase
					if (m_AutoDetect == false)
						DisableExternalReferencePath = false;
					MaskOscillatorUnlocks = true;
					TimebaseRfPathLatch.Set(2);
					ReferenceLOBiasPwrLatch.Set(1);
					//Change the divider if necessary and set presto
					ProgramDividerAndPresto();
					SystemTimer.Tarry(GenovaFrequencyReference.ExternalReferenceSwitchingSettlingTime);
					MaskOscillatorUnlocks = false;
					break;
				}
				switch (m_TimebaseSource)
				{
				case (TimebaseSource.InternalReference):
					bh.SetTimebaseState(FrequencyReferenceType.Internal10MHz);
					break;
				case (TimebaseSource.ExternalReference):
					bh.SetTimebaseState(FrequencyReferenceType.External10M);
					break;
				case (TimebaseSource.ExternalPulseReference):
					bh.SetTimebaseState(FrequencyReferenceType.ExternalPulsePerSecond);
					break;
				}


				// Called on every switch so that leaving pulse mode turns the pulse selector off.
				if (m_TimebaseSource == TimebaseSource.ExternalPulseReference)
				{
					SetPulseRefStateMachine(true);
				}
				else
				{
					SetPulseRefStateMachine(false);
				}
			}
		}

		protected virtual void SetPulseRefStateMachine(bool enabled)
		{
			m_PulseRefRequested = enabled;
			if (RefSelectPulseLatch == null)
			{
				m_PulseRefStateMachineEnabled = false;
				return;
			}

			// The latch is set only when pulse mode is requested and a pulse input is valid. The
			// request itself is kept in m_PulseRefRequested.
			bool isEnabled = enabled && ExternalPulseValid;
			m_PulseRefStateMachineEnabled = isEnabled;
			if (isEnabled)
			{
				RefSelectPulseLatch.Set(1);
			}
			else
			{
				RefSelectPulseLatch.Set(0);
			}
		}

		protected virtual void PulseRefLost()
		{
			RefSelectPulseLatch.Set(0);
		}

		/// <summary>
		/// Method to program the required delta phase that produces 0.0 deg phase shift between 10MHz output and Backplane Ref10 For Each Chassis
		/// </summary>
		/// <param name="phaseOffsetDeg">delta phase value that was needed to get exactly 0.0 deg phase shift</param>
		protected virtual void SetRefPrestoDeltaPhase(double phaseOffsetDeg)
		{

			// Scales degrees by 10. Whole turns of 360 are issued as repeated strobes and the
			// remainder through the accumulator. Example: 50 degrees gives 500, so one full strobe
			// plus a 140 remainder.
			double tempPhaseOffset = phaseOffsetDeg * 10;
			// Depending on the size negative or positive, need to change the delta phase direction accordingly.
			int numRevolution = Math.Abs((int) (tempPhaseOffset/360));
			double phaseValToStrobe = tempPhaseOffset;
			phaseValToStrobe %= 360;

			// These two DeltaPhase values choose the strobe direction for the whole-turn strobes
			// that follow. They are overwritten by the accumulator value before the final strobe.
			if(tempPhaseOffset < 0) // Definitely need more revolution
			{
				m_FracN.DeltaPhase = 32767;
			}
			else
			{
				m_FracN.DeltaPhase = 32768;
			}
			// Once the delta type/ direction is set, execute the number of strobe required
			for(int i = 0; i < numRevolution; i++)
			{
				StrobePrestoDeltaPhase();
				Thread.Sleep(1);
			}
			// Strobe the remained val to adjust to get exactly 0 delta phase at 100% revolutionize
			SetRefPrestoDeltaAccumulator(phaseValToStrobe);
			StrobePrestoDeltaPhase();
		}

		/// <summary>
		/// Method to determine the strobe value and direction of the delta phase.
		/// </summary>
		/// <param name="phaseOffset">current offset value (0 to 360) to strobe.</param>
		protected virtual void SetRefPrestoDeltaAccumulator(double phaseOffset)
		{
			UInt32 highSpeedRegisterSize = 0;
			// Converting to strobable value.
			double phaseOffsetValueInDegree = Math.Abs(phaseOffset) / 360.0;
			
			// Positive offsets are written as negative counts and negative offsets as positive
			// counts. This inverts the sign relative to phaseOffset.
			int deltaDescriptor = phaseOffset < 0 ? 1 : -1;
			// Converting to strobable value.
			highSpeedRegisterSize = Convert.ToUInt32(phaseOffsetValueInDegree * (double)(Int16.MaxValue));
			// Need to make sure lower 4 bits are zeros
			highSpeedRegisterSize &= 0xFFFFFFF0;
			// Convert to signed and strobe the value with descriptor. 
			// This register is 16 bits, Phase val and direction is determined in upper 15 bit with 16th bit set based on direction. Ignore lower 4 bits
			m_FracN.DeltaPhase = Convert.ToInt32(highSpeedRegisterSize) * deltaDescriptor;
		}

		protected virtual void StrobePrestoDeltaPhase()
		{
			if (m_FracN != null)
			{
				m_FracN.StrobePhaseAccumulator();
			}
		}


		/// <summary>
		/// Method to handle the timebase 10MHz output amplitude and phase adjust calFile's data change
		/// </summary>
		/// <param name="arg">Sender data row</param>
		protected virtual void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index == (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex) // DAC_Freq
			{
				uint newValue = (uint)e.Value;
				InternalTimebaseDacValue = newValue;
			}
		}

		/// <summary>
		/// Method to program the 10 MHz ref divider and FracN source (Use shadow registers to ensure that a single 
		/// hit occurs on this change.
		/// </summary>
		protected virtual void ProgramDividerAndPresto()
		{
			// This reads TimebaseSelection, so m_TimebaseSource must be updated before it is
			// called. For auto-sense it does nothing.
			switch (TimebaseSelection)
			{
			case (TimebaseSource.InternalReference):
			case (TimebaseSource.ExternalPulseReference):
				// Internal 10 MHz is divided by 2 prior to PLL
				ReferenceDivider = 2;
				ReferenceLOFracNSweepInfo sweepInfo = new ReferenceLOFracNSweepInfo(InitialRefFreq);

				// Set the initial start frequency to 100MHz

				sweepInfo.Start.Freq = InitialStartFreq;

				if (m_FracN != null)
					m_FracN.SetupSweep(sweepInfo);

				m_PhaseDetFreq = (10000000.0 / ReferenceDivider);
				break;
			case (TimebaseSource.ExternalReference):
				// Find a divider to keep the ref freq as high as possible & just less than 
				// or equal to the 5MHz initial reference frequency
				ReferenceDivider = FindFreqDividerNumber(this.ExternalReferenceFrequency);
				m_PhaseDetFreq = (this.ExternalReferenceFrequency / ReferenceDivider);
				ReferenceLOFracNSweepInfo sweepInfo1 = new ReferenceLOFracNSweepInfo( m_PhaseDetFreq);

				// Set the initial start frequency to 100MHz

				sweepInfo1.Start.Freq = InitialStartFreq;

				if (m_FracN != null)
					m_FracN.SetupSweep(sweepInfo1);
				break;
			case (TimebaseSource.AutoSenseExternalReference):
				break;
			}
		}

		/// <summary>
		/// Method to store the DAC value (instead of Voltage value) of the maximum tuning range of 100MHZ VCXO.
		/// </summary>
		/// <param name="arg">Detector Voltage</param>
		protected void Store100MHzTuneVoltage(double arg)
		{
			//Note!!  We are using an existing 10MHz Uncertainty cal state table for this...
			//        It is the least important of the 6..(I believe)
			BasicCalFile hpFile = AlignDataFactory.Instance.GetCalFile("VCXOLoopBandwidth") as BasicCalFile;
			if (hpFile != null)
			{
				hpFile.SetValue(1, arg, true);
			}
		}

		/// <summary>
		/// Method to calculate either high gain or low gain setting of PLL for 100MHZ VCXO based on the phase detector frequency.
		/// </summary>
		/// <param name="phaseDetectorFreq">Phase detector frequency</param>
		protected virtual void Calculate100MHZPllGainSetting(double phaseDetectorFreq)
		{
			// N is the loop division ratio, 100 MHz over the phase-detector frequency. Example: 5
			// MHz gives N = 20. The required gain is then converted to dB after the fixed scale
			// factors.
			double N = InitialStartFreq / phaseDetectorFreq;
			double gainToRealize = (m_Target100MHzLoopBW * N) / (.8 * DetermineSlopeAtTuneVoltage());
			gainToRealize /= 4.44;
			gainToRealize /= 1.305;
			gainToRealize = 20 * Math.Log10(gainToRealize);
			// The gain settings are 1..7, and table row ii (1..6) returned by the range search
			// holds the gain of setting ii, so setting 7 is never chosen.
			int[] intGainList = new int[7];
			for (int i = 0; i < intGainList.Length; i++)
				intGainList[i] = i + 1;
			RatioIndex lowRangeBestRatio = FindBestRatioLowRange(gainToRealize);
			RatioIndex highRangeBestRatio = FindBestRatioHighRange(gainToRealize);
			// The range whose closest table entry is nearer the required dB wins. On a tie, the
			// high range is chosen.
			if (lowRangeBestRatio.Ratio < highRangeBestRatio.Ratio)
			{
				Ref100MHZPllGainRange = 0;
				Ref100MHZPllGain = intGainList[lowRangeBestRatio.Index - 1];
			} 
			else 
			{				
				Ref100MHZPllGainRange = 1;
				Ref100MHZPllGain = intGainList[highRangeBestRatio.Index - 1];
			}
		}

		/// <summary>
		/// Method to wait for Internal 10MHz Power Supple setting
		/// </summary>
		protected virtual void WaitForInternal10MHzPower()
		{
		}

		/// <summary>
		/// Method to determine slope of the VCXO tuning coefficients at it's current frequency
		/// </summary>
		/// <returns>Slope of the VCXO tuning coefficients</returns>
		protected virtual double DetermineSlopeAtTuneVoltage()
		{
			double slope = 0.0;
			double x = RefVCXOTuneVoltage; 
			int power = 1;
			// Skip over the constant
			for (int i = 1; i < m_TuningCurveCoefficients.Length; i++)
			{
				// This is the derivative of the tuning polynomial: sum of c[i] * i * x^(i-1),
				// skipping the constant term c[0].
				slope = slope + (m_TuningCurveCoefficients[i] *
						power * Math.Pow(x, (power-1)));
				power++;
			}
			// If the polynomial slope is zero, or the tune voltage is zero, a fixed slope of 170
			// is used instead. This keeps the gain division from failing.
			if( slope == 0.0 || x == 0.0)
				return(170.0);
			return (slope);
		}

		/// <summary>
		/// Method to read Diag Mux ADC 
		/// </summary>
		/// <param name="diagMuxSelection">configure the diag mux to the adc value</param>
		/// <param name="scalingValue">adc scaling value</param>
		/// <returns>a scaled value of the Diag Mux ADC</returns>
		protected virtual double ReadDiagADC(int diagMuxSelection, double scalingValue)
		{
			//Method of reading Diag Mux ADC as a voltage
			double diagADCReading = 0.0;

			UInt32 diagADCRdngChan = 0;

			DiagMuxLatch.Set( diagMuxSelection);

			DiagADCChan0Latch.Get( ref diagADCRdngChan);

			// Counts times 0.00122073 V, then times the channel's divider scaling. Example: 2048
			// counts gives 2.5 V before scaling. The mux must be set before the ADC is read.
			diagADCReading = (double)diagADCRdngChan * DiagADCCountToVoltScaling;

			diagADCReading *= scalingValue;

			return diagADCReading;
		}

		/// <summary>
		/// Method to read Raw Diag Mux ADC value
		/// </summary>
		/// <param name="diagMuxSelection">configure the diag mux to the adc value to read</param>
		/// <returns>the Raw Diag Mux ADC value</returns>
		protected virtual uint ReadDiagADCRaw(int diagMuxSelection)
		{
			//Method of reading Diag Mux ADC as raw count
			uint diagADCReading = 0;

			DiagMuxLatch.Set(diagMuxSelection);

			DiagADCChan0Latch.Get( ref diagADCReading);

			return diagADCReading;
		}

		#endregion

		#region Local Members
		/// <summary>
		/// Method to handle the VCXO PLL gain low range calFile's data change
		/// </summary>
		private void VCXOPllGainRangeLowRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double newValue = e.Value;
			// Row 0 is ignored, and rows beyond the 7-entry table are dropped silently.
			if (m_rangeZeroValues != null && index > 0 && index < m_rangeZeroValues.Length)
				m_rangeZeroValues[index] = newValue;
		}

		/// <summary>
		/// Method to handle the VCXO PLL gain high range calFile's data change
		/// </summary>
		private void VCXOPllGainRangeHighRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double newValue = e.Value;
			if (m_rangeOneValues != null && index > 0 && index < m_rangeOneValues.Length)
				m_rangeOneValues[index] = newValue;
		}


		private void PrestoDeltaPhaseRowchanged(object sender, CalFileChangedEventArgs e)
		{
			if(e.Index == 0)
			{
				Temp10MHzOutputAdjust = e.Value;
			}
			if(e.Index == 1)
			{
				DateTime10MHzOutputAdjust = e.Value;
			}
			if(e.Index == 2)
			{
				m_refPrestoDeltaPhaseTargetLongChassis = e.Value;
			}
			if(e.Index == 3)
			{
				m_fineDelayAdjust = e.Value;
			}
			if(e.Index == 4)
			{
				m_refPrestoDeltaPhaseTargetShortChassis = e.Value;
			}
		}


		/// <summary>
		/// Method to handle the reference potentiometers calFile's data change
		/// </summary>
		private void ReferencePotentiometersRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double newValue = e.Value;

			switch (index)
			{
			}
		}


		/// <summary>
		/// Method to handle the hardware capabilities calFile's data change
		/// </summary>
		private void HwCapabilitiesRowChanged(object sender, HwCapabilitiesChangedEventArgs e)
		{
			if (e != null)
			{
				m_MinExtRefFreq = e.Row.MinExtRefFreq;
				m_MaxExtRefFreq = e.Row.MaxExtRefFreq;
			}
		}


		/// <summary>
		/// Method to find the best low band gain ratio
		/// </summary>
		private RatioIndex FindBestRatioLowRange(double gainValue) 
		{
			RatioIndex ratioIndex = new RatioIndex();
			double minDifDelta = 0;
			for (int ii = 1; ii < m_rangeZeroValues.Length; ii++) 
			{
				// Table entry 0 is skipped. Every match, including the first entry compared
				// (ii = 1), stores its own ii.
				if (ii == 1) 
				{
					ratioIndex.Index = ii;
					ratioIndex.Ratio = Math.Abs(gainValue - m_rangeZeroValues[ii]);
				} 
				else 
				{
					minDifDelta = Math.Abs(gainValue - m_rangeZeroValues[ii]);
					if (ratioIndex.Ratio > minDifDelta) 
					{
						ratioIndex.Ratio = minDifDelta;
						ratioIndex.Index = ii;
					}
				}
			}
			return ratioIndex;
		}

		/// <summary>
		/// Method to find the best high band gain ratio
		/// </summary>
		private RatioIndex FindBestRatioHighRange(double gainValue) 
		{
			RatioIndex ratioIndex = new RatioIndex();
			double minDifDelta = 0;
			for (int ii = 1; ii < m_rangeOneValues.Length; ii++) 
			{
				if (ii == 1) 
				{
					ratioIndex.Index = ii;
					ratioIndex.Ratio = Math.Abs(gainValue - m_rangeOneValues[ii]);
				} 
				else 
				{
					minDifDelta = Math.Abs(gainValue - m_rangeOneValues[ii]);
					if (ratioIndex.Ratio > minDifDelta) 
					{
						ratioIndex.Ratio = minDifDelta;
						ratioIndex.Index = ii;
					}
				}
			}
			return ratioIndex;
		}

		/// <summary>
		/// Method to find the divider number to give the closest ref frequency less than  the limit
		/// </summary>
		private int FindFreqDividerNumber(double externalRefFreq)
		{
			int divNum = 1;
			double refFreq = 0.0;
			// The search starts at 2, so 1 is returned only when even /16 stays above 5 MHz,
			// meaning inputs over 80 MHz. In that case the PLL sees the full frequency.
			for (int ii = 2; ii <= 16; ii++)
			{
				refFreq = externalRefFreq / ii;
				if (refFreq <= InitialRefFreq)
				{
					divNum = ii;
					break;
				}
			}
			return divNum;
		}

		/// <summary>
		/// Method to read the digital potentiometers
		/// </summary>
		/// <param name="digPotSelection"> digital potentio</param>
		/// <returns>a digital potentio reading</returns>
		private int ReadDigitalPotEEPROM(int digPotSelection) 
		{
			byte[] value = new byte[1];
			switch (digPotSelection) 
			{
				case LO100MHZCENTERPOTVALUE:
					Ref100MHZVCXOTankEeprom.Get(1, value);
					break;
				case ALC300MHZPOTVALUE:
					Ref300MHZALCEeprom.Get(1, value);
					break;
			}
			// An unknown selector returns 0.
			return value[0];
		}
		#endregion

		#region Calibration File Write Methods

		//Method needed for auto-start calibration and the align tests
		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case (int)EepromCalDataEnum.TimebaseFreqFileNum:
					Write10MHzFreqDACAdjust(file);
					break;
				case (int)EepromCalDataEnum.PotsAdjustFileNum:
					WritePotsAdjust(file);
					break;
				case (int)EepromCalDataEnum.FaultDetectiveFileNum:
					WriteFaultDetectiveData(file, RefFaultDetLatch);
					break;
				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					WriteLoPhaseDetSenseAdjust(file);
					break;
				default:
					PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		//Method is needed for the auto-start calibration and the align tests
		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case (int)EepromCalDataEnum.TimebaseFreqFileNum:
					Read10MHzFreqDACAdjust(file);
					break;
				case (int)EepromCalDataEnum.PotsAdjustFileNum:
					ReadPotsAdjust(file);
					break;
				case (int)EepromCalDataEnum.FaultDetectiveFileNum:
					ReadFaultDetectiveData(file, RefFaultDetLatch);
					break;
				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					ReadLoPhaseDetSenseAdjust(file);
					break;
				default:
					PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		//Frequency Reference EEPROM DACs CalFiles
		protected void Write10MHzFreqDACAdjust(BasicCalFile file)
		{
			// The file must hold exactly two rows: the timestamp at 0 and the DAC value at 1. Any
			// other index throws before anything is written.
			if (file.Indices == null || (file.Indices.Count != 2))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::Write10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}
			FreqDacData eepromData = new FreqDacData(Ref10MHzFreqDACAdjustLatch);
			foreach (int i in file.Indices)
			{
				double calData = file.GetValue(i);
				switch (i)
				{
					case 0:
						eepromData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex:
						// The DAC value is stored big-endian. The cast through Int16 allows the
						// 16-bit swap without losing the upper bit.
						eepromData.FreqDac = (UInt16)IPAddress.HostToNetworkOrder((Int16)(UInt16)calData);
						break;
					default:
						string exceptionMsg = string.Format("GenovaFrequencyReference::Write10MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName);
						throw new Exception(exceptionMsg);
				}
			}
			// The checksum is computed over the field bytes and stored big-endian. The read side
			// compares it after swapping back.
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
			eepromData.Write();
		}

		protected virtual void Read10MHzFreqDACAdjust(BasicCalFile file)
		{
			if (file.Indices == null || (file.Indices.Count != 2))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}

			FreqDacData eepromData = new FreqDacData(Ref10MHzFreqDACAdjustLatch);
			eepromData.Read();
			// A checksum mismatch throws before the cal file is touched, so the file keeps its old
			// values.
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0} Checksum failure", Ref10MHzFreqDACAdjustLatch.Name);
				throw new Exception(exceptionMsg);
			} 
			else 
			{
				foreach (int i in file.Indices)
				{
					switch (i)
					{
						case 0:
							file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
							break;
						case (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex:
							Int16ToUInt16 dataConv_16_16 = new Int16ToUInt16();
							dataConv_16_16.UInt16Field = eepromData.FreqDac;
							dataConv_16_16.Int16Field = IPAddress.NetworkToHostOrder(dataConv_16_16.Int16Field);
							file[i] = (double)dataConv_16_16.UInt16Field;
							break;
						default:
							string exceptionMsg = string.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName);
							throw new Exception(exceptionMsg);
					}
				}
			}
		}

		protected virtual void WriteLoPhaseDetSenseAdjust(BasicCalFile file)
		{
			if (file.Indices == null || (file.Indices.Count != 2))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}
			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData(RefLoPhaseDetSenseLatch);
			foreach (int i in file.Indices)
			{
				double calData = file[i];
				switch (i)
				{
					case 0:
						eepromData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalDataEnum.LoPhaseDetSenseIndex:
						Int16ToUInt16 dataConv_16_16 = new Int16ToUInt16();
						// Stored as ten-thousandths rounded half up. Example: 0.12345 gives 1235.
						// Values above 6.5535 do not fit in 16 bits.
						dataConv_16_16.UInt16Field = (UInt16) ((calData * 10000) + 0.5);
						dataConv_16_16.Int16Field = IPAddress.HostToNetworkOrder(dataConv_16_16.Int16Field);
						eepromData.LoPhaseDetSense = dataConv_16_16.UInt16Field;
						break;
					default:
						string exceptionMsg = string.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName);
						throw new Exception(exceptionMsg);
				}
			}
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
			eepromData.Write();
		}

		protected virtual void ReadLoPhaseDetSenseAdjust(BasicCalFile file)
		{
			if (file.Indices == null || (file.Indices.Count != 2))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}

			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData(RefLoPhaseDetSenseLatch);
			eepromData.Read();
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0} Checksum failure", RefLoPhaseDetSenseLatch.Name);
				throw new Exception(exceptionMsg);
			}

			foreach (int i in file.Indices)
			{
				if (i == 0)
				{
					file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
				}
				else if (i == (int)EepromCalDataEnum.LoPhaseDetSenseIndex)
				{
					Int16ToUInt16 dataConv_16_16 = new Int16ToUInt16();
					dataConv_16_16.UInt16Field = eepromData.LoPhaseDetSense;
					dataConv_16_16.Int16Field = IPAddress.NetworkToHostOrder(dataConv_16_16.Int16Field);
					file[i] = (double)dataConv_16_16.UInt16Field / 10000;
				}
				else
				{
					string exceptionMsg = string.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName);
					throw new Exception(exceptionMsg);
				}
			}
		}

		private void WritePotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || (file.Indices.Count != 5))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}
			PotsData eepromData = new PotsData(RefPotsAdjustLatch);
			foreach (int i in file.Indices)
			{
				double calData = file[i];
				switch (i)
				{
					case 0:
						eepromData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(calData, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalDataEnum.RefLOCenteringPotIndex:
						eepromData.RefLoCenterPot = (byte)(calData);
						break;
					case (int)EepromCalDataEnum.LOMultALCLevelPotIndex:
						eepromData.LoMultAlcLevelPot = (byte)(calData);
						break;
					case (int)EepromCalDataEnum.LODROALCLevelPotIndex:
						eepromData.LoDroAlcLevelPot = (byte)(calData);
						break;
					case (int)EepromCalDataEnum.RefCWALCLevelPotIndex:
						eepromData.RefCwAlcLevelPot = (byte)(calData);
						break;
					default:
						string exceptionMsg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName);
						throw new Exception(exceptionMsg);
				}
			}
			// The full checksum covers the pots too, and all four pot EEPROMs are written before
			// the record is written.
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeFullChecksum());
			
			//Must write to all pots. The Sten10 used to do this by reading the full calFile..not feasible with MXG.
			this.Ref100MHZVCXOTankEeprom.Set(1, new byte[] { eepromData.RefLoCenterPot });
			this.Ref4800MHZREFALCEeprom.Set(1, new byte[] { eepromData.LoMultAlcLevelPot });
			this.Ref4800MHZDROALCEeprom.Set(1, new byte[] { eepromData.LoDroAlcLevelPot });
			this.Ref300MHZALCEeprom.Set(1, new byte[] { eepromData.RefCwAlcLevelPot });
			
			eepromData.Write();
		}

		private void ReadPotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || (file.Indices.Count != 5))
			{
				string exceptionMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(exceptionMsg);
			}

			PotsData eepromData = new PotsData(RefPotsAdjustLatch);
			eepromData.Read();

			//Must read all pots. The Sten10 used to do this by reading the full calFile..not feasible with MXG.
			byte[] pot = new byte[1];
			this.Ref100MHZVCXOTankEeprom.Get(1, pot);
			eepromData.RefLoCenterPot = pot[0];
			this.Ref4800MHZREFALCEeprom.Get(1, pot);
			eepromData.LoMultAlcLevelPot = pot[0];
			this.Ref4800MHZDROALCEeprom.Get(1, pot);
			eepromData.LoDroAlcLevelPot = pot[0];
			this.Ref300MHZALCEeprom.Get(1, pot);
			eepromData.RefCwAlcLevelPot = pot[0];
			
			// A record carrying only the shorter checksum is accepted and rewritten with the full
			// checksum. Anything else throws.
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeFullChecksum())
			{
				if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) == eepromData.ComputeCheckSum())
				{
					eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeFullChecksum());
					eepromData.Write();
				} 
				else 
				{
					string exceptionMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", RefPotsAdjustLatch.Name);
					throw new Exception(exceptionMsg);
				}
			}


			foreach (int i in file.Indices)
			{
				switch (i)
				{
					case 0:
						file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
						break;
					case (int)EepromCalDataEnum.RefLOCenteringPotIndex:
						file[i] = eepromData.RefLoCenterPot;
						break;
					case (int)EepromCalDataEnum.LOMultALCLevelPotIndex:
						file[i] = eepromData.LoMultAlcLevelPot;
						break;
					case (int)EepromCalDataEnum.LODROALCLevelPotIndex:
						file[i] = eepromData.LoDroAlcLevelPot;
						break;
					case (int)EepromCalDataEnum.RefCWALCLevelPotIndex:
						file[i] = eepromData.RefCwAlcLevelPot;
						break;
					default:
						string exceptionMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName);
						throw new Exception(exceptionMsg);
				}
			}
		}

		/// <summary>
		/// Several row indexes share the value 1 because each belongs to a different file. The file
		/// numbers select the file.
		/// </summary>
		private enum EepromCalDataEnum
		{
			Timebase10MHzFreqDACIndex = 1,		   	      
			RefLOCenteringPotIndex = 1,
			LOMultALCLevelPotIndex = 2,
			LODROALCLevelPotIndex = 3,
			RefCWALCLevelPotIndex = 4,
			LoPhaseDetSenseIndex = 1,
			TimebaseFreqFileNum = 600,
			FaultDetectiveFileNum = 610,
			LoPhaseDetSenseFileNum = 611,
			PotsAdjustFileNum = 612
		}

		private class FreqDacData : EepromCalData
		{
			/// <summary>
			/// 12-byte record: a timestamp at offset 2 and the DAC value at offset 10. Bytes 0-1
			/// are left to the base class.
			/// </summary>
			public FreqDacData(ManagedEepromLatch eepromLatch) : base(eepromLatch, 12) { }

			public UInt64 DateTime;
			public UInt16 FreqDac;

			public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					this.DateTime = BitConverter.ToUInt64(this.m_EepromData, 2);
					this.FreqDac = BitConverter.ToUInt16(this.m_EepromData, 10);
				} 
				else 
				{
					Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, this.m_EepromData, 2, 8);
					Buffer.BlockCopy(BitConverter.GetBytes(this.FreqDac), 0, this.m_EepromData, 10, 2);
				}
			}
		}

		private class LoPhaseDetSenseData : EepromCalData
		{
			public LoPhaseDetSenseData(ManagedEepromLatch eepromLatch) : base(eepromLatch, 12) { }

			public UInt64 DateTime;
			public UInt16 LoPhaseDetSense;

			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					this.DateTime = BitConverter.ToUInt64(this.m_EepromData, 2);
					this.LoPhaseDetSense = BitConverter.ToUInt16(this.m_EepromData, 10);
				} 
				else 
				{
					Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, this.m_EepromData, 2, 8);
					Buffer.BlockCopy(BitConverter.GetBytes(this.LoPhaseDetSense), 0, this.m_EepromData, 10, 2);
				}
			}
		}


		private class PotsData : EepromCalData
		{
			public PotsData(ManagedEepromLatch eepromLatch) : base(eepromLatch, POTSEEPROMBYTELEN) 
			{
				// The working buffer is 14 bytes so it can hold the pot bytes at 10..13. Only 10
				// bytes belong to the pots EEPROM record itself.
				m_EepromData = new byte[POTSDATABYTELEN];
			}

			public UInt64 DateTime;
			public byte RefLoCenterPot;
			public byte LoMultAlcLevelPot;
			public byte LoDroAlcLevelPot;
			public byte RefCwAlcLevelPot;

			public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					this.DateTime = BitConverter.ToUInt64(this.m_EepromData, 2);
					this.RefLoCenterPot = this.m_EepromData[10];
					this.LoMultAlcLevelPot = this.m_EepromData[LOMULTALCLEVELINDEX];
					this.LoDroAlcLevelPot = this.m_EepromData[12];
					this.RefCwAlcLevelPot = this.m_EepromData[REFCWALCLEVELINDEX];
				} 
				else 
				{
					Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, this.m_EepromData, 2, 8);
					// Each pot is copied as the low byte of its Int16, which on little-endian
					// hosts is the byte value itself.
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)this.RefLoCenterPot), 0, this.m_EepromData, 10, 1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)this.LoMultAlcLevelPot), 0, this.m_EepromData, LOMULTALCLEVELINDEX, 1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)this.LoDroAlcLevelPot), 0, this.m_EepromData, 12, 1);
					Buffer.BlockCopy(BitConverter.GetBytes((Int16)this.RefCwAlcLevelPot), 0, this.m_EepromData, REFCWALCLEVELINDEX, 1);
				}
			}

			public Int16 ComputeFullChecksum()
			{
				// The checksum temporarily covers all 14 bytes, then the byte count is restored.
				// Without the restore, later reads and writes would cover the wrong length.
				int oldByteCount = m_ByteCount;
				m_ByteCount = POTSDATABYTELEN;
				Int16 ret = this.ComputeCheckSum();
				m_ByteCount = oldByteCount;
				return ret;
			}
		}

		#endregion

		#region Local Variables
		private const double InitialRefFreq = 5000000.0;
		private const double InitialStartFreq = 100000000.0;
		private const int FREQDACBYTELEN = 12;
		private const int FREQDACINDEX = 10;
		private const int LOPHASEDETSENSEBYTELEN = 12;
		private const int LOPHASEDETSENSEINDEX = 10;
		private const int POTSDATABYTELEN = 14;
		private const int POTSEEPROMBYTELEN = 10;
		private const int REFLOCENTERINGINDEX = 10;
		private const int LOMULTALCLEVELINDEX = 11;
		private const int LODROALCLEVELINDEX = 12;
		private const int REFCWALCLEVELINDEX  = 13;

		private double[] m_rangeZeroValues;
		private double[] m_rangeOneValues;
		private bool m_ExtRefPulseEnabled;
		private DetectedRefSource m_DetectedRefSource;
		private bool m_ReferenceAuxOutA;
		private bool m_ReferenceAuxOutB;
		private Ref100MHZTuneSource m_Ref100MHZTuneSelect;
		private int m_ReferenceDivider;
		private bool m_Ref300MHZOutput;
		private bool m_Ref100MHZAuxOutA;
		private double m_RefVCXOTuneVoltage;
		private double m_Target100MHzLoopBW;
		private int m_Ref100MHZPllGain;
		private int m_Ref100MHZPllGainRange;
		private int m_Ref100MHZLoCenterPotValue;
		private int m_Ref300MHZALCPotValue;
		private bool m_Ref100MHZOutput;
		protected ILBControl m_BusCtrl;
		protected uint m_SRQnMask;
		protected IFracN m_FracN;
		protected double[] m_TuningCurveCoefficients;
		protected int m_RefTimebaseDACBitness;
		protected bool m_IsExtRefLockBWPathWideAvailable;
		protected bool m_NeedPllGainCalc;
		protected bool m_ExtFreqRefValid;
		protected bool m_ExtRefFreqChanged;
		protected bool m_RefSyncPhaseEnable;
		protected double m_ExternalReferenceFrequency;
		protected double m_ExtCountLowLimit;
		protected double m_ExtCountHighLimit;

		protected double m_PhaseDetFreq;

		protected GenovaFrequencyReference.TimebaseSource m_TimebaseSource;
		protected bool m_AutoDetect;

		protected double m_MinExtRefFreq;
		protected double m_MaxExtRefFreq;
		protected bool m_ExtRefPulseCapable;
		protected bool m_AdjustPhase;
		private bool m_PulseRefStateMachineEnabled;

		protected CounterGateClockSource m_RefGeneralPurposeCounterGateClockSource;
		protected CounterClockSource m_RefGeneralPurposeCounterClockSource;
		protected CounterGateLength m_RefGeneralPurposeCounterGateLength;

		protected Vcxo100MHzPLLMode m_Ref100MHZPLLAmpMode;

		protected double m_refPrestoDeltaPhaseTargetInVolts;
		protected double m_refPrestoDeltaPhaseTargetShortChassis;
		protected double m_refPrestoDeltaPhaseTargetLongChassis;
		protected double m_fineDelayAdjust;
		protected double m_lastDateTime10MHzOuputAdjust;
		protected double m_temp10MHzOutputAdjust;

		protected uint m_InternalTimebaseDacValue;

		protected FrequencyRefCapabilitiesContainer m_FreqRefCapabilitiesContainer;
		EventHandler m_EventHandler;

		protected HardwareStatistics m_hardwareStatistics;
		private bool m_PrestoInDefault;
		protected bool m_PulseRefRequested;
		#endregion
	}
}
