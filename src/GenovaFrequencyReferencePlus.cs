using System;
using System.Diagnostics;
using System.Threading;
using System.Net;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
	///summary
	///Class GenovaFrequencyReferencePlus is the 3002 ref plus instatiation of 3000 genova frequency reference.
	///summary
	public class GenovaFrequencyReferencePlus : GenovaFrequencyReferencePerfP2
	{
		
		#region Constants
		// Latch constants
		private const int IntRefPowerOnValue = 0;
		private const int SelectInternalReferenceValue = 2;
		private const int SelectExternalReferenceValue = 1;
		private const int RefPathDisableValue = 2;
		private const int RefPathEnableValue = 1;
		private const int TbMultEnableValue = 2;
		private const int TbMultDisableValue = 1;

		private const int PllGainPoleNarrowValue = 0;
		private const int PllGainPoleMedValue = 2;
		private const int PllGainPoleWideValue = 3;

		private const double TimebaseDetectorVoltageScaling = .1637;

		// Tuning curve EEPROM layout
		private const int TUNINGCURVEEEPROMBYTELEN = 51;		// 2 + 8(ulong) + 1 + 5*8(ulongs)
		private const int VALIDCOEFFSINDEX = 10;		// bytes
		private const int COEFFICIENTAINDEX = 11;		// bytes
		private const int COEFFICIENTBINDEX = 19;		// bytes
		private const int COEFFICIENTCINDEX = 27;		// bytes
		private const int COEFFICIENTDINDEX = 35;		// bytes
		private const int COEFFICIENTEINDEX = 43;		// bytes
		
		# region PllDivMode enumeration
		protected enum PllDivMode
		{
			Default,
            Div2,
            Div6
		}
		# endregion
		
		# region SRQ constants
		//StatusBits
		private static class StatusBits
		{
			/// <summary>
			/// This enable bit exists only on the 3000 SRQ registers.
			/// </summary>
			public const uint SRQEnable							 	= 1;	//This is defined here and not in BasicStatusBits because Only 3000 SRQ Regs Enable
			public const uint ExtRFRefDetected							= 0x02; //SRQ Interrupt
			public const uint ExtRFRefNotDetected 				= 0x04; //SRQ Interrupt
			public const uint ExtRefDetection							= 0x1E;
			public const uint Internal10MHzTimebaseAlive		= 0x20; // Makes a SRQ, but also Goes into real time status word (internal Latch)
			public const uint Internal10MHzTimebaseDead			= 0x40;	//Makes a SRQ and goes into real time status word (internal hardware)
			public const uint InternalTimebaseUnlocked			= 0x0100; //SRQ Interrupt
			public const uint InternalTimebaseLocked				= 0x0080; //SRQ Interrupt
			public const uint VCXOUnlocked									= 0x1000; //SRQ Interrupt
			public const uint VCXOLocked										= 0x0800; //SRQ Interrupt
			public const uint VCXO100MHzSignal							= 0x0200;
			public const uint VCXO100MHzNoSignal						= 0x0400;
			public const uint REF300MHzUnleveled 						= 0x2000;
			public const uint REF300MHzLeveled							= 0x4000;
			public const uint REF50MHzCalLeveled						= 0x80000;
			public const uint REF50MHzCalUnLeveled					= 0x100000;
			public const uint REF4800MHzCalLeveled					= 0x200000;
			public const uint REF4800MHzCalUnLeveled				= 0x400000;
			public const uint ExtFreqRefValid								= 0x8000000;
			public const uint ExtFreqRefNotValid						= 0x10000000;
			public const uint ExtFreqRefValidStatus					= 0x18000000;
			public const uint RefUnlockedStatus							= 0x1000;
			public const uint RefLockedStatus								= 0x800;
			public const uint LockStatus										= 0x61800;
		}
		
		//RealTimeStatus
		private static class RealTimeStatus
		{
			public const uint RealTimeExtRFRefDetectedStatus			= 0x02;
			public const uint RealTimeInternal10MHzNoSignalStatus = 0x08;
			public const uint RealTimeVCXOUnlockStatus = 0x40;
			public const uint RealTimeExtRefFreqValidStatus				= 0x100000;
		}
		
		//Interrupt Mask
		private static class DisableInterruptEnums
		{
			/// <summary>
			/// The Clear constants are AND masks, each removing one detected/undetected interrupt
			/// pair from the enable mask.
			/// </summary>
			public const uint ClearVCXOInterrupt											= 0xFFFFE7FF;
			public const uint ClearSecondLOInterrupt									= 0xFFF9FFFF;
			public const uint ClearExtRFDetectedInterrupt							= 0xFFFFFFF9;
			public const uint ClearExtPPSDetectedInterrupt						= 0xFFFFFFE7;
			public const uint ClearExtFreqRefValidStatus							= 0xE7FFFFFF;
			public const uint Clear10MHzInternalTimebase 							= 0xFFFFFF9F;
			public const uint Clear2400MHzVCOUsable										= 0xFCFFFFFF;
		}
		#endregion

		# region EEPROM constants
		private static class EepromCalDataEnum
		{
			public const int Timebase10MHzFreqDACIndex = 1;
			public const int RefLOCenteringPotIndex = 1;
			public const int LOMultALCLevelPotIndex = 2;
			public const int LoPhaseDetSenseIndex = 1;
			public const int TimebaseFreqFileNum = 625;
			public const int FaultDetectiveFileNum = 610;
			public const int PotsAdjustFileNum = 624;
			public const int TuningCurveFileNum = 626;
		}

		private static class EepromCalFileIndex
		{
			public const int DateTimeIndex = 0;
			/// <summary>
			/// These are cal-file row numbers, not EEPROM byte offsets.
			/// </summary>
			public const int ValidCoeffsIndex = 1;
			public const int CoefficientAIndex = 2;
			public const int CoefficientBIndex = 3;
			public const int CoefficientCIndex = 4;
			public const int CoefficientDIndex = 5;
			public const int CoefficientEIndex = 6;
		}
		#endregion
		#endregion

		#region Latches
		public ManagedLatch RefIntOutputEnableLatch;
		public ManagedLatch RefIntPathEnableLatch;
		public ManagedLatch TimebaseMultEnableLatch;
		public ManagedLatch TimebaseMultGainLatch;
		public ManagedLatch RefDividerPathEnableLatch;
		public ManagedLatch RefPpsSourceSelectLatch;
		public ManagedLatch RefPllGainZeroLatch;
		public ManagedLatch RefPllDiv6ModeLatch;
		public ManagedLatch RefPllDiv2ModeLatch;
		public ManagedEepromLatch RefTuningCurveEepromLatch;
		#endregion

		#region EEPROM Data
		private bool m_TuningCurveCoefficientsValid;
		#endregion

		#region Properties
		public override bool DisableExternalReferencePath
		{
			set
			{
				if (value)
				{
					DisableExtRefPath.Set(RefPathDisableValue);
				}
				else
				{
					DisableExtRefPath.Set(RefPathEnableValue);
				}
			}
		}

		public override GenovaFrequencyReference.TimebaseSource TimebaseSelection
		{
			get
			{
				GenovaFrequencyReference.TimebaseSource timebaseState = GenovaFrequencyReference.TimebaseSource.InternalReference;
				if (m_AutoDetect)
				{
					timebaseState = GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference;
				}
				else
				{
					timebaseState = m_TimebaseSource;
				}

				return timebaseState;
			}
			set 
			{
				// AutoSense only sets the flag and touches no hardware. The previous source stays
				// programmed, and the getter reports AutoSense until a concrete source is chosen.
				if (value == GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference)
				{
					m_AutoDetect = true;
				}
				else
				{
					m_AutoDetect = false;
					SetTimebaseState(value);
				}
			}
		}
		public override int ReferenceDivider
		{
			get
			{
				int tempReferenceDivider = 1;
				RefDividerPathEnableLatch.Get(ref tempReferenceDivider);
				// When the path is disabled the ratio is 1, whatever the divider latch holds.
				if (tempReferenceDivider == 0)
				{
					return 1;
				}
				RefDividerLatch.Get(ref tempReferenceDivider);
				return tempReferenceDivider + 1;
			}
			set
			{
				if (value == 1)
				{
					RefDividerPathEnableLatch.Set(0);
				}
				else if (value > 1 && value <= 256)
				{
					// The divider latch holds the ratio minus one, and the path latch enables it.
					// For example, a divider of 5 writes 4. A divider of 1 bypasses the path
					// instead of writing 0.
					RefDividerLatch.Set(value - 1);
					RefDividerPathEnableLatch.Set(1);
				}
			}
		}
		// The Ref Plus can be Tuned off of the static tune or the internal PLL
		public override GenovaFrequencyReference.Ref100MHZTuneSource Ref100MHZTuneSelect
		{
			get
			{
				// Any value other than 0, including the -1 seed, reads back as StaticTune.
				int tuneSource = -1;
				Ref100MHZTuneSelLatch.Get(ref tuneSource);
				if (tuneSource == 0)
				{
					return GenovaFrequencyReference.Ref100MHZTuneSource.InternalPLL;
				}
				else
				{
					return GenovaFrequencyReference.Ref100MHZTuneSource.StaticTune;
				}
			}
			set 
			{
				switch (value)
				{
				case GenovaFrequencyReference.Ref100MHZTuneSource.InternalPLL:
					Ref100MHZTuneSelLatch.Set(0);
					// Selecting the internal PLL also forces the narrow loop, which rewrites both
					// gain and pole latches.
					Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
					break;
				case GenovaFrequencyReference.Ref100MHZTuneSource.StaticTune:
					Ref100MHZTuneSelLatch.Set(1);
					break;
				default:
					break;
				}
			}
		}
		public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
		{
			get
			{
				int gainPole = -1;
				RefPllGainZeroLatch.Get(ref gainPole);
				// Any latch value not listed, including the -1 seed left if Get writes nothing,
				// reads back as Narrow.
				switch (gainPole)
				{
					case PllGainPoleNarrowValue:
						return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
					case PllGainPoleMedValue:
						return GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
					case PllGainPoleWideValue:
						return GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
                    default:
                        return GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
				}
			}
			set 
			{
				switch (value)
				{
					case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
						RefPllGainZeroLatch.Set(PllGainPoleNarrowValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleNarrowValue);
						break;
					case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
						RefPllGainZeroLatch.Set(PllGainPoleMedValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleMedValue);
						break;
					case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                        RefPllGainZeroLatch.Set(PllGainPoleWideValue);
                        Ref100MHZPLLPoleLatch.Set(PllGainPoleWideValue);
						break;
                    // ManualTuning leaves both the gain and pole latches as they are.
                    case GenovaFrequencyReference.Vcxo100MHzPLLMode.ManualTuning:
                        break;
					default:
						break;
				}
			}
		}
		public virtual bool InternalRefEnabled
		{
			get
			{
				int refIntEnableLatch = IntRefPowerOnValue;
				int refIntPathEnableLatch = RefPathDisableValue;
				RefIntOutputEnableLatch.Get(ref refIntEnableLatch);
				RefIntPathEnableLatch.Get(ref refIntPathEnableLatch);
				// Both the output-enable latch (1, set in Init) and the path latch must be on. The
				// setter drives only the path latch.
				return ((refIntEnableLatch == 1) && (refIntPathEnableLatch == RefPathEnableValue));
			}
			set 
			{
				if (value == true)
				{
					RefIntPathEnableLatch.Set(RefPathEnableValue);
				}
				else
				{
					RefIntPathEnableLatch.Set(RefPathDisableValue);
				}
			}
		}
		public virtual bool TimebaseMultEnabled
		{
			get
			{
				int tbMultEnableLatch = 0;
				TimebaseMultEnableLatch.Get(ref tbMultEnableLatch);
				return (tbMultEnableLatch == TbMultEnableValue);
			}
			set 
			{
				if (value == true)
				{
                    TimebaseMultEnableLatch.Set(TbMultEnableValue);
				}
				else
				{
                    TimebaseMultEnableLatch.Set(TbMultDisableValue);
				}
			}
		}


		#region Gui Support Functions
		/// <summary>
		/// True is the Lock Bandwidth Path Setting XWide is available
		/// </summary>
		public override bool IsExtRefLockBWPathXWideAvailable
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region EEPROM Properties
		/// <summary>
		/// The CalFile associated with the Tuning Curve EEPROM data
		/// </summary>
		public override BasicCalFile TuningCurveEepromCalFile
		{
			get
			{
				return (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients");
			}
		}
		/// <summary>
		/// True if the coefficients in the Tuning Curve EEPROM is valid
		/// </summary>
		public override bool TuningCurveCoefficientsValid
		{
			get
			{
				return m_TuningCurveCoefficientsValid;
			}
		}
		#endregion
		#endregion
		
		#region methods

		protected virtual PllDivMode PllDivideMode
		{
			get
			{
				int tempPllDiv6Mode = 0;
				int tempPllDiv2Mode = 0;
       			RefPllDiv6ModeLatch.Get(ref tempPllDiv6Mode);
       			RefPllDiv2ModeLatch.Get(ref tempPllDiv2Mode);
       			// Only a single set latch identifies a mode. Both latches clear, or both set,
       			// reads back as Default.
       			if ((tempPllDiv2Mode + tempPllDiv6Mode) == 1)
       			{
       				if (tempPllDiv2Mode == 1)
       				{
       					return PllDivMode.Div2;
       				}
       				else
       				{
	       				return PllDivMode.Div6;
       				}
       			}
       			else
       			{
	       			return PllDivMode.Default;
       			}
 			}
 			set
 			{
 				// The setter always writes both latches so that no more than one is ever set.
 				// Unknown values write nothing.
 				switch (value)
 				{
 					case PllDivMode.Default:
 						RefPllDiv6ModeLatch.Set(0);
 						RefPllDiv2ModeLatch.Set(0);
 						break;
 					case PllDivMode.Div2:
 						RefPllDiv6ModeLatch.Set(0);
 						RefPllDiv2ModeLatch.Set(1);
 						break;
 					case PllDivMode.Div6:
 						RefPllDiv6ModeLatch.Set(1);
 						RefPllDiv2ModeLatch.Set(0);
 						break;
 					default:
 						break;
 				}
 			}
		}
		public override void Bind(HardwareManager hwMgr)
		{
			//Skip setting any LO's and timebases directly in this object
			base.Bind(hwMgr);
			
			//Auto-bind Reference Latch Group
			RefIntOutputEnableLatch.Bind(hwMgr);
			RefIntPathEnableLatch.Bind(hwMgr);
			TimebaseMultEnableLatch.Bind(hwMgr);
			TimebaseMultGainLatch.Bind(hwMgr);
			RefDividerPathEnableLatch.Bind(hwMgr);
			RefPpsSourceSelectLatch.Bind(hwMgr);
			RefPllGainZeroLatch.Bind(hwMgr);
			RefPllDiv6ModeLatch.Bind(hwMgr);
			RefPllDiv2ModeLatch.Bind(hwMgr);

			//Nonvolatile EEPROMs
			RefTuningCurveEepromLatch.Bind(hwMgr);

			//Keep track of any Cal Files to watch
			BasicCalFile cf;
			// Each handler is attached only if its cal file exists. A missing file leaves that
			// data without updates and is not treated as an error.
			cf = AlignDataFactory.Instance.GetCalFile("ReferencePlusMainTimebase10MHz") as BasicCalFile;
			if (cf != null) {cf.ItemChanged+=new BasicCalFile.ItemChangedEventHandler(RefPlusTimebase10MHzRowChanged);}

			cf = AlignDataFactory.Instance.GetCalFile("RefPlusTuningCurveCoefficients") as BasicCalFile;
			if (cf != null) { cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefPlusTuningCurveChanged); }

			cf = AlignDataFactory.Instance.GetCalFile("RefForceSensitiveLockMode") as BasicCalFile;
			if (cf != null) { cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefForceSensitiveLockModeChanged); }
		}
		public override void Init()
		{
			ReferenceLOBiasPwrLatch.Set(0);
			// The internal output latch is set before base.Init. It is never written again in this
			// class, while InternalRefEnabled requires it to be 1.
			RefIntOutputEnableLatch.Set(1);
			
			base.Init();
			
			RefIntPathEnableLatch.Set(RefPathDisableValue);
			TimebaseMultEnableLatch.Set(TbMultDisableValue);
			TimebaseMultGainLatch.Set(0);								// This is DC coupling of ext timebase
			RefDividerPathEnableLatch.Set(RefPathEnableValue);
			RefPpsSourceSelectLatch.Set(0);
			
			RefPllGainZeroLatch.Set(0);
			RefPllDiv6ModeLatch.Set(0);
			RefPllDiv2ModeLatch.Set(0);

			//These will be recalculated at the next SetTimebaseState
			m_NeedPllGainCalc = true;

			//Set Timebase after calling Init
			TimebaseSelection = GenovaFrequencyReference.TimebaseSource.InternalReference;

			// Used to be in Reset now incase we are not in state machine mode
			// In state machine mode we need to clear the interrupt latches
			SetupInterruptRegister();
			
			// Simulated hardware skips this report, since it has no tuning-curve EEPROM.
			if(!TuningCurveCoefficientsValid && !SimulatedHardware)
			{
				insertError(ReportEnumType.EENVLD, "Tuning curve coefficients are not valid.  Run VCXOTuningCurvePretest alignment then SERV:CAL:STOR 626");
			}
		}

		protected override void SetTimebaseState(GenovaFrequencyReference.TimebaseSource arg)
		{
			// The hardware sequence runs again when the source is unchanged if sync is requested
			// or a gain recalculation is pending. Init relies on this by setting m_NeedPllGainCalc
			// first.
			if ((m_TimebaseSource != arg)||(m_sync)|| m_NeedPllGainCalc)
			{
				m_TimebaseSource = arg;

				//assume that we need to recalculate everything on the next tune
				m_NeedPllGainCalc = false;

				//Turn off unlock status reporting
				GenovaFrequencyReference.Vcxo100MHzPLLMode tempStatus = Ref100MHZPLLAmpMode;
				// The caller's loop mode and unlock-source setting are saved here because they are
				// forced below while switching and restored once the VCXO has settled.
				bool tempUnlockSrc = Ref100MHZPLLUnlockSrc;

				DisableInterrupts();
				// The extra-wide loop and unlock source are forced for the switch itself.
				// Interrupts are off at this point, so the transient unlocks raise no service
				// requests.
				Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW;
				Ref100MHZPLLUnlockSrc = true;

				switch( m_TimebaseSource )
				{
					case GenovaFrequencyReference.TimebaseSource.InternalReference:
					case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
						InternalRefEnabled = true;										// Turn the Internal Reference on
						DisableExternalReferencePath = true;							// Power the Divider section off
						TimebaseRfPathLatch.Set((int)TimebaseSwitchPath.ToInternal);	// Use the Internal ref instead of the ext ref
						break;
					case GenovaFrequencyReference.TimebaseSource.ExternalReference:
						DisableExternalReferencePath = false;							// Power the ref divider section on
						InternalRefEnabled = false;										// Turn the Internal Reference off
						TimebaseRfPathLatch.Set((int)TimebaseSwitchPath.ToExternal);	// Use the ext ref instead of the internal ref
						break;
				}
				// Setup the divider/ PLL settings
				ProgramDividerAndPresto();				//Tune Presto On Divide Ratio outputs
				// Do a new calc for Ref 100 MHz PLL
				Calculate100MHZPllGainSetting(m_PhaseDetFreq, true);
				// Make sure the Ref 100MHz VCXO is locked before restoring PLL Unlock SRQ
				WaitFor100MHzPLLUnlockStatus();
				// The first pass uses the nominal tune slope so the loop can lock. This second
				// pass, after the wait, uses the slope at the actual tune voltage.
				Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
				// Return the unlock indicator status
				Ref100MHZPLLAmpMode = tempStatus;
				Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
				Ref100MHZPLLUnlockSrc = tempUnlockSrc;
				// Make sure the Ref 100 MHz VCXO is locked before enabling interrupts
				WaitFor100MHzPLLUnlockStatus();
				// Clear any previously (possibly) generated interrupts before turning interrupts back on
				ClearInterrupts();
				EnableInterrupts();					//We should get interrupts to track system changes

				//Set Hardware Status
				if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.InternalReference)
				{
					bh.SetTimebaseState (FrequencyReferenceType.InternalFreqRef);
				}
				else if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalReference)
				{
					bh.SetTimebaseState (FrequencyReferenceType.ExternalFreqRef);
				}
				else if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalPulseReference)
				{
					bh.SetTimebaseState (FrequencyReferenceType.External1PPSFreqRef);
				}
			}
		}
		
		#region SetTimebaseState helpers
		protected override void ProgramDividerAndPresto()
		{
			switch(m_TimebaseSource)
			{
				case GenovaFrequencyReference.TimebaseSource.InternalReference:
					EnableHighPerformanceMode();
					break;
				case GenovaFrequencyReference.TimebaseSource.ExternalReference:
					TimebaseMultEnabled = false;
					//Set the Divider here
					ReferenceDivider = FindFreqDividerNumber(ExternalReferenceFrequency);
					// This depends on the ReferenceDivider getter reading back the ratio just
					// written. For example, 100e6 / 4 gives 25e6, so the sweep below is built at
					// 50e6 and nco later becomes 24.
					m_PhaseDetFreq = ExternalReferenceFrequency / ReferenceDivider;
					PllDivideMode = PllDivMode.Div2;
					ReferenceLOFracNSweepInfo lateSweepInfo = new ReferenceLOFracNSweepInfo(2.0*m_PhaseDetFreq);
					lateSweepInfo.Start.Freq = 600e6;
					m_FracN.SetupSweep(lateSweepInfo);
					break;
				case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
					EnableHighPerformanceMode();
					break;
				default:
					break;
			}
		}
		protected override void Calculate100MHZPllGainSetting(double phaseDetectorFreq, bool setToNominalValue)
		{
			// The ratio of 600 MHz to the phase-detector frequency. For example, 100e6 gives 6 and
			// 25e6 gives 24.
			double nco = 600e6 / phaseDetectorFreq;
			
			double bandWidth;
			//Kd of the phase detector is 0.51 volts/radians
			double Kd = .51;
			//Kvpgain is the voltage gain of the VPGAIN amp
			double Kvpgain = 6.682;
			double Kscale;

			// 4/26/06 - Changed Narrow from 12 to 15 per systems request.  By doing so,
			// 200 MHz APC performance will be able to hit -101 dBc/Hz @ 10 kHz.
			// The added pole makes add'l +60 deg margin at 100 Hz, and 180 deg @ 1 kHz.
            // Kpll is scaled by an empirically determined factor to correct for
            // variation in the phase detector.
			switch(Ref100MHZPLLAmpMode)
			{
				case GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW:
                    bandWidth = 15;
                    Kscale = 1.24;
					break;
				case GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW:
                    bandWidth = 60;
                    Kscale = 4.67;
					break;
                // ManualTuning and any unknown mode use the widest bandwidth figures.
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW:
                case GenovaFrequencyReference.Vcxo100MHzPLLMode.ManualTuning:
                default:
                    bandWidth = 120;
                    Kscale = 6.45;
					break;
			}

			// Kpll is the loop gain needed for the target bandwidth, divided down by the amplifier
			// gain and the mode's correction factor. For example, at a 100 MHz phase-detector
			// frequency nco is 6, so Narrow mode asks for 15 Hz with Kscale 1.24.
			double Kpll = (bandWidth * nco)/(Kd * (DetermineSlopeAtTuneVoltage(setToNominalValue) * 6));
			Kpll = Kpll/(Kvpgain * Kscale);
			// This maps Kpll onto an 8-bit gain code, gain = 256*Kpll/(Kpll+1), so it always stays
			// below 256 for a positive Kpll. For example, Kpll = 1 gives 128 and Kpll = 3 gives
			// 192.
			double gain = ((1<<8)*Kpll)/(Kpll+1);
			if (Math.Round(gain) == gain)
			{
				RefVcxo100MHzPLLLoopGainAlign = (int)gain;
			}
			else
			{
				// A fractional gain is replaced by whichever neighbouring integer code gives the
				// bandwidth closest to the target. Rounding the code directly does not give that,
				// because the mapping is not linear.
				double largerGain = Math.Ceiling(gain);
				double smallerGain = Math.Floor(gain);
				
				// This inverts the mapping above, Kpll = g/(256-g), and reapplies Kvpgain and
				// Kscale so that each candidate code can be turned back into a bandwidth.
				double largerKpll = Kvpgain*(-largerGain/(largerGain-256))*Kscale;
				double smallerKpll = Kvpgain*(-smallerGain/(smallerGain-256))*Kscale;
				
				double larger_bw = (Kd*largerKpll*DetermineSlopeAtTuneVoltage(setToNominalValue)*6)/(nco);
				double smaller_bw = (Kd*smallerKpll*DetermineSlopeAtTuneVoltage(setToNominalValue)*6)/(nco);
				
				double larger_delta = Math.Abs(larger_bw - bandWidth) / bandWidth;
				double smaller_delta = Math.Abs(smaller_bw - bandWidth) / bandWidth;
				// On a tie the smaller code is used.
				if (larger_delta < smaller_delta)
				{
					RefVcxo100MHzPLLLoopGainAlign = (int)largerGain;
				}
				else
				{
					RefVcxo100MHzPLLLoopGainAlign = (int)smallerGain;
				}
			}
		}
		#endregion
		
		///summary
		/// Handle Service Request Messages 
		///summary
		///param name="SRQstatus"/param
		protected override void HandleSRQ( uint SRQstatus)
		{
			// Service requests stay disabled for the whole handler. Only the first matching group
			// is handled per call, in the order detection, then lock, then validity.
			SRQ_EnableLatch.Set(0);
			SRQstatus &= m_SRQnMask;
			// ExtRefDetection also covers bits 0x08 and 0x10, which neither branch below handles.
			// A request carrying only those bits changes nothing here.
			if ((SRQstatus & StatusBits.ExtRefDetection) != 0)
			{
				// Disable what we are watching for
				// Enable what we should be watching for
				if((SRQstatus & StatusBits.ExtRFRefNotDetected) != 0)
				{
					// No External signal detected
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtRFDetectedInterrupt;
					InterruptClear = StatusBits.ExtRFRefNotDetected | StatusBits.ExtRFRefDetected;
					InterruptEnableMask = InterruptEnableMask | StatusBits.ExtRFRefDetected;
					bh.SetFreqRefSource(FrequencyReferenceType.InternalFreqRef);
					CurrentReference = GenovaFrequencyReference.DetectedRefSource.None;
				}
				else if((SRQstatus & StatusBits.ExtRFRefDetected) != 0)
				{
					//Ext RF Reference is available, disable high 10MHz SRQ detection and look for low signal
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtRFDetectedInterrupt;
					InterruptClear = StatusBits.ExtRFRefNotDetected | StatusBits.ExtRFRefDetected;
					InterruptEnableMask = InterruptEnableMask | StatusBits.ExtRFRefNotDetected;
					bh.SetFreqRefSource(FrequencyReferenceType.ExternalFreqRef);
					CurrentReference = GenovaFrequencyReference.DetectedRefSource.ExternalRF;
				}
			}
			
			else if((SRQstatus & StatusBits.LockStatus) != 0)
			{
				if((SRQstatus & StatusBits.RefUnlockedStatus) != 0)
				{
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearVCXOInterrupt;
					InterruptClear = StatusBits.RefUnlockedStatus | StatusBits.RefLockedStatus;
					InterruptEnableMask = InterruptEnableMask | StatusBits.RefLockedStatus;
					bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
					m_VCXOLockStatus = false;
				}
				else if((SRQstatus & StatusBits.RefLockedStatus) != 0)
				{
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearVCXOInterrupt;
					InterruptClear = StatusBits.RefUnlockedStatus | StatusBits.RefLockedStatus;
					InterruptEnableMask = InterruptEnableMask | StatusBits.RefUnlockedStatus;
					bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
					m_VCXOLockStatus = true;
				}

				// Overall lock is reported only when both the second LO and the VCXO are locked.
				if(m_SecondLOLockStatus && m_VCXOLockStatus)
				{
					bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
				}
				else
				{
					bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
				}
			}
			else if((SRQstatus & StatusBits.ExtFreqRefValidStatus) != 0)
			{
				if((SRQstatus & StatusBits.ExtFreqRefNotValid)!=0)
				{	
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtFreqRefValidStatus;
					InterruptClear = StatusBits.ExtFreqRefValidStatus;
					InterruptEnableMask = InterruptEnableMask | StatusBits.ExtFreqRefValid;
					bh.SetExtFreqRefValid(false);
					ExternalFrequencyValid = false;
				}
				else if((SRQstatus & StatusBits.ExtFreqRefValid)!=0)
				{
					InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtFreqRefValidStatus;
					InterruptClear = StatusBits.ExtFreqRefValidStatus;
					InterruptEnableMask = InterruptEnableMask | StatusBits.ExtFreqRefNotValid;
					bh.SetExtFreqRefValid(true);
					ExternalFrequencyValid = true;
				}
			}
			else
			{
				//Any unknown SRQ
				InterruptClear = InterruptEnableMask;
				InterruptEnableMask = InterruptEnableMask;
			}
		}
		/// <summary>
		/// Reads the live status once and arms, for each signal, only the edge opposite its current
		/// state, so that the next change raises a request. The base status is updated to match.
		/// </summary>
		public override void SetupInterruptRegister()
		{
			uint statusBits;
			uint enableBits = 0;
			
			// Service requests are disabled while the mask is rebuilt. The shown code does not
			// re-enable them here.
			SRQ_EnableLatch.Set(0);
			InterruptClear = 0;
			
			// Now Setup the locked status
			statusBits = (uint)RealTimeStatusLatch.Value;
			if ((statusBits & RealTimeStatus.RealTimeVCXOUnlockStatus) != 0)
			{
				//VCXO is Unlocked
				// enable an interrupt for the VCXO to lock
				enableBits |= StatusBits.VCXOLocked;
				bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
				m_VCXOLockStatus = false;
			}
			else
			{
				//VCXO is Locked
				// enable an interrupt for the VCXO to lose lock
				enableBits |= StatusBits.VCXOUnlocked;
				bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
				m_VCXOLockStatus = true;
			}
			
			
			if ((statusBits & RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0)
			{
				// External signal detected
				enableBits |= StatusBits.ExtRFRefNotDetected;
				bh.SetFreqRefSource(FrequencyReferenceType.ExternalFreqRef);
				CurrentReference = GenovaFrequencyReference.DetectedRefSource.ExternalRF;
			}
			else
			{
				// No External signal detected
				enableBits |= StatusBits.ExtRFRefDetected;
				bh.SetFreqRefSource(FrequencyReferenceType.InternalFreqRef);
				CurrentReference = GenovaFrequencyReference.DetectedRefSource.None;
			}
			
			if ((statusBits & RealTimeStatus.RealTimeExtRefFreqValidStatus) != 0)
			{
				enableBits |= StatusBits.ExtFreqRefNotValid;
				bh.SetExtFreqRefValid(true);
				ExternalFrequencyValid = true;
			}
			else
			{
				enableBits |= StatusBits.ExtFreqRefValid;
				bh.SetExtFreqRefValid(false);
				ExternalFrequencyValid = false;
			}
			// The mask is written once with all three pairs before the daughter-board sources are
			// added.
			InterruptEnableMask = enableBits;
			
			// Now add any daughter board driven interrupts
			SetupDaughterBoardInterruptRegister();
		}

		/// <summary>
		/// Deliberately empty, since the 10 MHz row is handled by RefPlusTimebase10MHzRowChanged.
		/// </summary>
		protected override void ReferenceMainTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
			//Ignore this since it's not supported on Genova
		}
		
		virtual protected void RefPlusTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int rowNumber = e.Index;
			
			// Only row 1, the DAC value, is applied. Other rows are ignored.
			if(rowNumber == (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex)
			{
				uint calDACValue = (uint)e.Value;
				InternalTimebaseDacValue = calDACValue;
			}
		}
		#region ExtRefPath Settings
		private void EnableHighPerformanceMode()
		{
			// The multiplier is enabled whenever the internal reference is on, or when the
			// external reference is exactly 10 MHz. The float comparison is exact.
			if (InternalRefEnabled || (InternalRefEnabled == false && ExternalReferenceFrequency == 1e7))
			{
				TimebaseMultEnabled = true;
			}
			else
			{
				TimebaseMultEnabled = false;
			}
			
			//Need to set the divider
			ReferenceDivider = 1;
			PllDivideMode = PllDivMode.Div6;
			m_PhaseDetFreq = 100e6;
		}
		#endregion
		
		#region Assist SetTimebaseState
		const double freqMin = 30e6;
		/// <summary>
		/// Returns the smallest ratio from 2 to 255 that brings the external reference to 30 MHz or
		/// below. A reference at or below 30 MHz returns 1. For example, 100e6 gives 4 (25 MHz) and
		/// 50e6 gives 2 (25 MHz).
		/// </summary>
		protected int FindFreqDividerNumber(double externalRefFreq)
		{
			double maxRange = freqMin;
			int divNumber = 2;
			
			if(externalRefFreq <= maxRange)
			{
				return 1;
			}
			// If no ratio up to 255 is enough, divNumber keeps its starting value of 2.
			for(int i = 2; i <= 255; i++)
			{
				if((externalRefFreq/i) <= maxRange)
				{
					divNumber = i;
					break;
				}
			}
			
			//Skip 3
			if(divNumber == 3)
			{
				divNumber += 1;
			}
			return divNumber;
		}
		#endregion
		
		virtual protected void RefPlusTuningCurveChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowNumber = e.Index;
            if (rowNumber == (int)EepromCalFileIndex.ValidCoeffsIndex)
			{
				//Valid Coefficients
				m_TuningCurveCoefficientsValid = (e.Value == 1);
			}
			else if ((rowNumber > (int)EepromCalFileIndex.ValidCoeffsIndex)&&(rowNumber < 10))
			{
				//This needs to be set because of the PLL gain over tune and temp change
				m_NeedPllGainCalc = true;
				
				//Do not forget to convert from the zero based index to the 2-6 one
                m_TuningCurveCoefficients[rowNumber - 2] = e.Value;
			}
        }
		override protected void VCXOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
			//This doesn't work for PRESTO since the 'voltage' isn't set in hardware.
        }

		private void RefForceSensitiveLockModeChanged(object sender, CalFileChangedEventArgs e)
		{
			// Only row 0 is used, and any non-zero value turns the unlock source on.
			if (e.Index == 0)
			{
				Ref100MHZPLLUnlockSrc = (e.Value != 0);
			}
		}
		#region Cal File Read/Write
		override public void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch(fileN)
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

				case (int)EepromCalDataEnum.TuningCurveFileNum:
					ReadTuningCurveEeprom(file);
					break;

                default:
					PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
		override public void WriteCalFile(int fileN, BasicCalFile file)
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
				case (int)EepromCalDataEnum.TuningCurveFileNum:
					WriteTuningCurveEeprom(file);
					break;
				default:
					PhysicsTrace.Trace(TraceEventType.Information, string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

		# region EEPROM Data
		/// <summary>
		/// Reads Tuning Curve EEPROM data
		/// </summary>
		/// <param name="file">The CalFile to which the EEPROM data is sent</param>
		protected void ReadTuningCurveEeprom(BasicCalFile file)
		{
			string stringBuffer;
			// Do a little housekeeping to ensure the CalFile has the expected number of parameters
			// It would have been made incorrectly if the code were modified incorrectly
			if (file.Indices == null || file.Indices.Count != (int)EepromCalFileIndex.CoefficientEIndex + 1)
			{
				stringBuffer = string.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName);
				throw new Exception(stringBuffer);
			}

			// Read the EEPROM
			TuningCurveData eepromData = new TuningCurveData(RefTuningCurveEepromLatch);
			eepromData.Read();

			// Check the checksum
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
			{
				stringBuffer = string.Format("GenovaFrequencyReference::ReadTuningCurveEeprom: {0} Checksum failure - 626", RefTuningCurveEepromLatch.Name);
				throw new Exception(stringBuffer);
			}

			// Send the data to the Cal file
			foreach (int indexBuffer in file.Indices)
			{
				switch (indexBuffer)
				{
					case (int)EepromCalFileIndex.DateTimeIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
						break;
					case (int)EepromCalFileIndex.ValidCoeffsIndex:
						file[indexBuffer] = eepromData.ValidCoefficients;
						break;
					case (int)EepromCalFileIndex.CoefficientAIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoefficientA);
						break;
					case (int)EepromCalFileIndex.CoefficientBIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoefficientB);
						break;
					case (int)EepromCalFileIndex.CoefficientCIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoefficientC);
						break;
					case (int)EepromCalFileIndex.CoefficientDIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoefficientD);
						break;
					case (int)EepromCalFileIndex.CoefficientEIndex:
						file[indexBuffer] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoefficientE);
						break;
					default:
						stringBuffer = string.Format("GenovaFrequencyReferencePlus::TuningCurveCoefficients: {0}; DataTable overflow", file.FileName);
						throw new Exception(stringBuffer);
				}
			}
		}

		/// <summary>
		/// Writes Tuning Curve EEPROM data
		/// </summary>
		/// <param name="file">The CalFile from which the EEPROM data is taken</param>
		protected void WriteTuningCurveEeprom(BasicCalFile file)
		{
			string stringBuffer;
			// Do a little housekeeping to ensure the CalFile has the expected number of parameters
			// It would have been made incorrectly if the code were modified incorrectly
			if (file.Indices == null || file.Indices.Count != (int)EepromCalFileIndex.CoefficientEIndex + 1)
			{
				stringBuffer = string.Format("GenovaFrequencyReferencePlus::WriteTuningCurveEeprom: {0}; DataTable count error", file.FileName);
				throw new Exception(stringBuffer);
			}

			// Create the data fields to address the EEPROM
			TuningCurveData eepromData = new TuningCurveData(RefTuningCurveEepromLatch);

			// Send the data to the EEPROM
			double calDataBuffer;
			foreach (int indexBuffer in file.Indices)
			{
				calDataBuffer = file.GetValue(indexBuffer);
				switch (indexBuffer)
				{
					case (int)EepromCalFileIndex.DateTimeIndex:
						eepromData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalFileIndex.ValidCoeffsIndex:
						eepromData.ValidCoefficients = (byte)calDataBuffer;
						break;
					case (int)EepromCalFileIndex.CoefficientAIndex:
						eepromData.CoefficientA = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalFileIndex.CoefficientBIndex:
						eepromData.CoefficientB = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalFileIndex.CoefficientCIndex:
						eepromData.CoefficientC = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalFileIndex.CoefficientDIndex:
						eepromData.CoefficientD = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					case (int)EepromCalFileIndex.CoefficientEIndex:
						eepromData.CoefficientE = (ulong)EepromConverter.ConvertCalDataToEepromData(calDataBuffer, EepromConverter.EepromDataType.UInt64);
						break;
					default:
						stringBuffer = string.Format("GenovaFrequencyReferencePlus::WriteTuningCurveEeprom: {0}; DataTable overflow", file.FileName);
						throw new Exception(stringBuffer);
				}
			}

			// Calculate and set the checksum
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());

			eepromData.Write();
		}
		#region TuningCurveData class
		/// <summary>
		/// This class is used to access the EEPROM for the Frequency Reference
		/// </summary>
		private class TuningCurveData : EepromCalData
		{
			public ulong DateTime;
			public byte ValidCoefficients;
			public ulong CoefficientA;
			public ulong CoefficientB;
			public ulong CoefficientC;
			public ulong CoefficientD;
			public ulong CoefficientE;

			public TuningCurveData(ManagedEepromLatch eepromLatch) : base(eepromLatch, TUNINGCURVEEEPROMBYTELEN)
			{
			}

			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					// The date offset 2 is a literal, not a constant. Bytes 0 and 1 are never read
					// or written by this class.
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					ValidCoefficients = m_EepromData[VALIDCOEFFSINDEX];
					// BitConverter uses the machine's byte order for these fields, unlike the
					// checksum.
					CoefficientA = BitConverter.ToUInt64(m_EepromData, COEFFICIENTAINDEX);
					CoefficientB = BitConverter.ToUInt64(m_EepromData, COEFFICIENTBINDEX);
					CoefficientC = BitConverter.ToUInt64(m_EepromData, COEFFICIENTCINDEX);
					CoefficientD = BitConverter.ToUInt64(m_EepromData, COEFFICIENTDINDEX);
					CoefficientE = BitConverter.ToUInt64(m_EepromData, COEFFICIENTEINDEX);
				}
				else
				{
 					// Buffer.BlockCopy(src, offsetSrc, dst, offsetDst, length);
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
					// The flag is widened to a short, but only its first byte is copied. On a
					// little-endian machine that is the flag's value.
					Buffer.BlockCopy(BitConverter.GetBytes((short)ValidCoefficients), 0, m_EepromData, VALIDCOEFFSINDEX, sizeof(byte));
					Buffer.BlockCopy(BitConverter.GetBytes(CoefficientA), 0, m_EepromData, COEFFICIENTAINDEX, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(CoefficientB), 0, m_EepromData, COEFFICIENTBINDEX, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(CoefficientC), 0, m_EepromData, COEFFICIENTCINDEX, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(CoefficientD), 0, m_EepromData, COEFFICIENTDINDEX, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(CoefficientE), 0, m_EepromData, COEFFICIENTEINDEX, sizeof(ulong));
				}
			}
		}
		#endregion
		#endregion
		#endregion
		#endregion
	}
}
