/*
 * Drives a VCO-based swept local oscillator through hardware latches: each sweep segment is
 * planned from calibration band-break and internal-factor tables, joined to its neighbours by
 * transition segments, and written one segment at a time into the LO controller's segment memory
 * alongside a fractional-N synthesizer. Calibration files feed two kinds of store through
 * row-changed events: static hashtables shared by every instance, subscribed once by the first
 * bound instance, and per-instance fields such as pretune slopes, VCO sensitivities and
 * sigma-delta orders. The usual order is Bind, then Init, then for each sweep PreviewFullSweep,
 * PostPreviewFullSweep and InitializeFullSweep, which calls ProgramLOController; Tune, FastTune
 * and SetupSweep run that chain for a single segment. Lock state comes back through an SRQ
 * interrupt handler that re-arms its own enable mask. Helpers close a pretune DAC loop against ADC
 * readbacks and store two small EEPROM calibrations guarded by checksums.
 */
using HardwareManagerWrapper;
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Net;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class VCOSynthesizer : Synthesizer
	{
		/// <summary>
		/// The strobe values are separate bits written to StrobeLatch, as their uses below show:
		/// SCD latch asserts the staged control latches, RAM write stores them as the segment at
		/// the current counter, RAM read loads one segment back, and start counter loads the value
		/// held in StartCountLatch.
		/// </summary>
		public const Byte STROBE_SCL_RAM_WRITE = 0x01;
		public const Byte STROBE_SCL_RAM_READ = 0x02;
		public const Byte STROBE_SCL_SCD_LATCH = 0x04;
		public const Byte STROBE_START_COUNTER = 0x08;

		/// <summary>
		/// InitialStartFreq and InitialRefFreq are handed to the FracN in BaseVcoSynthInit, before
		/// any sweep has been planned.
		/// </summary>
		protected const double InitialRefFreq = 50.0e6;
		protected const double InitialStartFreq = 4.0e9;
		/// <summary>
		/// Converts a load time in seconds to timer counts in ProgramLOController; for example
		/// 300e-6 s * 50e6 = 15000 counts.
		/// </summary>
		protected const double LoadTimerClockRate = 50.0e6;

		/// <summary>
		/// Default per-harmonic sweep rates: they fill table rows that lack a rate and scale the
		/// rows of external mixing tables, and the SLW value is also the transition sweep rate for
		/// LO bands other than 0.
		/// </summary>
		private const double BaseBandSweepRateSLN = 600e9;
		private const double BaseBandSweepRateSLW = 2.5e12;

		/// <summary>
		/// Sets the length of m_vcoSens; only indices 1 to 3 are written, by the constructor and by
		/// VCOSensitivityRowChanged.
		/// </summary>
		private const int NumVcoBands = 4;

		/// <summary>
		/// Byte length of each EEPROM image and the byte position of its value within it: the FracN
		/// delay image is 4 bytes with its value at byte 2, and the ref DAC image is 12 bytes with
		/// its value at byte 10 and a date word in bytes 2 to 9.
		/// </summary>
		private const int VCOFRACNDELAYBYTELEN = 4;
		private const int VCOFRACNDELAYINDEX = 2;
		private const int VCOREFDACBYTELEN = 12;
		private const int VCOREFDACINDEX = 10;

		public bool UseTransitionSegments;
		public int m_VCOReference;

		public string NarrowIFBandBreaksCalFile;
		public string IFBandBreaks40MHzBWCalFile;

		public double m_IFSettling;

		/// <summary>
		/// Read in BaseVcoSynthInit from row 0 of the "VCOSynthCrusherFreqOffset" cal file; it is
		/// 0.0 when that read fails for any reason.
		/// </summary>
		protected double m_FrequencyOffsetForSpurAvoidance;
		/// <summary>
		/// When true, PostPreviewFullSweep adds a retrace from the last data segment back to the
		/// first, but only for swept sweeps that are neither gated nor hardware lists.
		/// </summary>
		protected bool AddFinalRetrace;

		/// <summary>
		/// Value loaded into the controller's start counter; the FracN is always pointed at this
		/// value plus one at the same time.
		/// </summary>
		protected int m_DefaultStartCounterValue;
		protected IFracN m_FracN;
		protected ILBControl m_BusCtrl;
		protected HWCapabilitiesContainer m_hwCapability;

		public ManagedLatch SafeStateLatch;
		public ManagedLatch InterruptsStatusLatch;
		public ManagedLatch SRQ_StatusLatch;
		public ManagedLatch InterruptsEnableLatch;
		public ManagedLatch SRQ_EnableLatch;
		public ManagedLatch InterruptsClearLatch;
		public ManagedLatch StatusLatch;
		public ManagedSclLatch SegmentControlLatch;
		public ManagedSclLatch LoopControlLatch;
		public ManagedLatch ControlLatch;
		public ManagedLatch ControlPretuneRate;
		public ManagedLatch ControlFastLockLatch;
		public ManagedLatch ControlPretuneMltReset;
		public ManagedLatch ControlPretuneEnableDC;
		public ManagedLatch ControlSwprunDC;
		public ManagedLatch ControlIntSwpDCLatch;
		public ManagedLatch ControlSSM;
		public ManagedSclLatch LoopGainControlLatch;
		public ManagedLatch StrobeLatch;
		public ManagedLatch StartCountLatch;
		public ManagedLatch StepStrobeCountLatch;
		public ManagedSclLatch LoadTimerCountLatch;
		public ManagedSclLatch CycleSlipTimerCountLatch;
		public ManagedLatch UnlockTimerLatch;
		public ManagedLatch AutoRefPhaseShift;
		public ManagedLatch AutoFNRefPhaseShift;
		public ManagedLatch FNRefPhaseShift;
		public ManagedLatch ReadFNRefPhaseShift;
		public ManagedLatch VtuneOffset;
		public ManagedLatch LockAngle;
		public ManagedLatch StatusCycleSlip;
		public ManagedLatch AdcTuneVoltage;
		public ManagedLatch AdcLoopIntegratorVoltage;
		public ManagedLatch AdcGround;
		public ManagedLatch AdcDetectorVoltage;
		public ManagedLatch Adc2ndDoublerAlcDetectorVoltage;
		public ManagedLatch AdcBiasVoltage;
		public ManagedLatch AdcTemperature;
		public ManagedLatch SynthesizerFpgaCodeRev;
		public ManagedLatch Debug;
		public ManagedLatch DebugRead;
		public ManagedSclLatch StepRateCountLatch;
		public ManagedLatch StepCountLatch;
		public ManagedLatch StepCountMSBLatch;
		public ManagedSclLatch DelayCompensationLatch;
		public ManagedSclLatch SweepDelayCounterLatch;
		public ManagedSclLatch PostSweepDelayCounterLatch;
		public ManagedSclLatch PretuneOffsetLatch;
		public ManagedSclLatch PretuneSlopeLatch;
		public ManagedSclLatch LO_PRETUNE_D2;
		public ManagedSclLatch LO_PRETUNE_D3;
		public ManagedSclLatch LoopCtrlPLPF;
		public ManagedSclLatch LoopCtrlBand;
		public ManagedSclLatch LoopCtrlPllShortN;
		public ManagedSclLatch LoopCtrlWideBw;
		public ManagedSclLatch GateMode;
		public ManagedSclLatch LoopCtrlSkipIntSwp;
		public ManagedSclLatch SkipIntSwpCount;
		public ManagedSclLatch SegmentCtrlRefSelect;
		public ManagedSclLatch SegmentCtrlHoldPretune;
		public ManagedSclLatch SegmentCtrlPretuneEnable;
		public ManagedEepromLatch LoFaultDetLatch;

		// Pretune ref vco calibration
		public ManagedLatch VCOReference;

		public ManagedEepromLatch FracNDelayCalLatch;
		public ManagedEepromLatch VcoRefDacCalLatch;

		/// <summary>
		/// Pretune DAC slope and offset for LO bands 1 to 3 under reference selects 0 and 1.
		/// VCOPretuneCalRowChanged fills them from rows 1 to 12 and FindSlopeAndOffset reads them.
		/// </summary>
		protected double m_SlopeBand1Ref0;
		protected double m_OffsetBand1Ref0;
		protected double m_SlopeBand2Ref0;
		protected double m_OffsetBand2Ref0;
		protected double m_SlopeBand3Ref0;
		protected double m_OffsetBand3Ref0;
		protected double m_SlopeBand1Ref1;
		protected double m_OffsetBand1Ref1;
		protected double m_SlopeBand2Ref1;
		protected double m_OffsetBand2Ref1;
		protected double m_SlopeBand3Ref1;
		protected double m_OffsetBand3Ref1;

		protected string m_DebugLogFileName;
		/// <summary>
		/// Pretune DAC offset in DAC counts; the PretuneOffset setter stores a negative value in
		/// 16-bit two's-complement form.
		/// </summary>
		protected int m_iPretuneOffset;
		/// <summary>
		/// Saved by ProgramLOController for gated software sweeps and swapped into the FracN by
		/// SoftwareGateControlBackupStep.
		/// </summary>
		protected NFDeltaInfo m_GateBackupStep;
		protected NFDeltaInfo m_DataAcqStep;

		/// <summary>
		/// The first instance to bind; it alone subscribes and later unsubscribes the static
		/// cal-file handlers, and its Shutdown clears this field.
		/// </summary>
		private static VCOSynthesizer sm_DataTableEventsConnecter;
		private SignalConnection m_Ref4800MHzClock;
		/// <summary>
		/// The interrupt sources StatusInterrupt acts on; the setter of InterruptEnableMask strips
		/// the SRQEnable bit, so this mask never holds it.
		/// </summary>
		private ushort m_SRQnMask;

		/// <summary>
		/// Bit masks shared by the status, enable and clear registers. Bit 0 is the master SRQ
		/// enable: it is added to every nonzero enable mask and tested first in the handler.
		/// </summary>
		protected class LOInterrupts
		{
			public const ushort SRQEnable =                   (ushort)0x0001;
			public const ushort Status0True =                 (ushort)0x0002;
			public const ushort LockErrorTrue =               (ushort)0x0004;
			public const ushort CycleSlipTrue =               (ushort)0x0008;
			public const ushort LOReadyTrue =                 (ushort)0x0010;
			public const ushort TUNERANGEnFalse =             (ushort)0x0020;
			public const ushort FailToLockErrorTrue =         (ushort)0x0040;
			public const ushort EndOfGate =                   (ushort)0x0080;
			public const short RelockTrue =         unchecked((short)0x0400);
		}

		/// <summary>
		/// Holds the controller bits for one LO segment; ProgramLOController fills a fresh one for
		/// each segment and writes LatchValue to SegmentControlLatch.
		/// </summary>
		protected struct SegmentControl
		{
			public ushort Mode;
			public ushort Sync;
			public ushort SetSampleAndHold;
			public ushort ErrorMode;
			public ushort LOReadyEnable;
			public ushort FastLockEnable;
			public ushort GatedSwpstatusEnable;
			public ushort RefSelect;
			public ushort HoldPretune;
			public ushort PretuneEnable;
			public ushort DitherResetEnable;
			public ushort ExtendLOReady;

			public ulong LatchValue
			{
				get
				{
					// Mode sits in bits 0 to 2, Sync from bit 3, SetSampleAndHold at bit 5,
					// ErrorMode from bit 6, and single flags in bits 8 to 15. The fields are not
					// masked, so a wide value runs into the next field. Example: Mode 7, Sync 3,
					// LOReadyEnable 1 and PretuneEnable 1 give 7 + 24 + 256 + 8192 = 8479.
					ulong latchValue =
						(ulong)(Mode |
						Sync << 3 |
						SetSampleAndHold << 5 |
						ErrorMode << 6 |
						LOReadyEnable << 8 |
						FastLockEnable << 9 |
						GatedSwpstatusEnable << 10 |
						RefSelect << 11 |
						HoldPretune << 12 |
						PretuneEnable << 13 |
						DitherResetEnable << 14 |
						ExtendLOReady << 15);

					return latchValue;
				}
			}
		}

		protected System.EventHandler m_EventHandler;
		protected int m_nTimeConstantsForEXT;

		/// <summary>
		/// Sets software defaults that hold until cal-file events and Bind supply the real values;
		/// a new instance touches no hardware.
		/// </summary>
		public VCOSynthesizer()
		{
			m_FracN = null;
			m_EventHandler = null;
			m_VCOPrestoDelay = null;
			m_PrestoDelay = 0;
			m_VCOSensitivity = null;
			m_VCOLockAngleDac = null;
			m_VCOLockAngle = 0;
			m_VCOPrestoSigmaDeltaOrder = null;
			m_VCOSigmaDeltaOrder = 0;
			m_VCOSigmaDeltaOrderDegrade = 0;
			m_SRQnMask = 0;
			AddFinalRetrace = true;

			m_nTimeConstantsForEXT = 1;

			m_DebugLogFileName = @"C:\temp\debugLog.txt";

			// The first constructor creates each static table, and every later instance shares the
			// same objects, so rows loaded by cal events are visible to all instances.
			if (sm_NarrowBandBreaksHt == null)
			{
				sm_NarrowBandBreaksHt = new Hashtable();
			}
			if (sm_40MHzIFBWBandBreaksHt == null)
			{
				sm_40MHzIFBWBandBreaksHt = new Hashtable();
			}
			if (sm_WideBandBreaksHt == null)
			{
				sm_WideBandBreaksHt = new Hashtable();
			}
			if (sm_UltraWideBandBreaksHt == null)
			{
				sm_UltraWideBandBreaksHt = new Hashtable();
			}
			if (sm_LOBandBreaksHt == null)
			{
				sm_LOBandBreaksHt = new Hashtable();
			}
			if (sm_SynthFactorsHt == null)
			{
				sm_SynthFactorsHt = new Hashtable();
			}
			if (sm_SynthFactorsLOFreqHt == null)
			{
				sm_SynthFactorsLOFreqHt = new Hashtable();
			}
			if (sm_NarrowBandBreaksWithPSHt == null)
			{
				sm_NarrowBandBreaksWithPSHt = new Hashtable();
			}
			if (sm_SynthFactorsWithPSHt == null)
			{
				sm_SynthFactorsWithPSHt = new Hashtable();
			}
			if (sm_40MHzIFBWBandBreaksWithPSHt == null)
			{
				sm_40MHzIFBWBandBreaksWithPSHt = new Hashtable();
			}

			LOBandLock = -1;

			m_StatusReporter = StatusReporter.Instance;
			// Index 0 stays 0; bands 1 to 3 start at 35e6 until VCOSensitivity rows overwrite
			// them.
			m_vcoSens = new double[NumVcoBands];
			m_vcoSens[1] = m_vcoSens[2] = m_vcoSens[3] = 35.0e6;

			// Default capability strings; VCOPrestoSigmaDeltaOrderRowChanged switches the code
			// revision to "VCO_PN2" whenever the two sigma-delta orders differ.
			m_Capabilities[(int)Capabilities.LOControlCodeRevision] = "VCO_PN1";
			m_Capabilities[(int)Capabilities.LOPowerMode] = "FixedTuned,Swept";
			m_Capabilities[(int)Capabilities.LOSweepMode] = "SLW,SLN";

			m_DefaultStartCounterValue = 0;

			UseTransitionSegments = true;
		}

		public override ushort ControlCodeVersion
		{
			get
			{
				// Returns 0 when the revision latch is unbound, which is the case for instances
				// whose Bind returned before binding latches.
				ushort result = 0;

				if (this.SynthesizerFpgaCodeRev.Bound)
					this.SynthesizerFpgaCodeRev.Get(ref result);

				return result;
			}
		}

		[AnalogDebugTestpoint("LOTuneVoltage")]
		public double TuneVoltage
		{
			get
			{
				int iTemp = 0;

				AdcTuneVoltage.Get(ref iTemp);
				double dADCV = iTemp;

				// The ADC count is scaled to volts with a 2.5 V full scale over 4096 steps and
				// then passed through the divider in ADCConvert. Example: 2048 counts gives 1.25
				// V, times (1 + 17.8 / 1.96) ≈ 10.08, which is about 12.6 V; the 0–3 to 0–3 range
				// mapping leaves that unchanged.
				dADCV = (dADCV * 2.5) / 4096.0;                   //Convert to Voltage

				// convert from ADC readback voltage to correcspond V t u n e voltage.
				dADCV = ADCConvert(dADCV, 1.96, 17.8, 0.0, 3.0, 0.0, 3.0);

				return dADCV;
			}
		}

		[AnalogDebugTestpoint("LOLoopIntegratorVoltage")]
		public virtual double LoopIntegratorVoltage
		{
			get
			{
				int iTemp = 0;

				AdcLoopIntegratorVoltage.Get(ref iTemp);
				double dADCV = iTemp;

				// Divider factor 1 + 1.96 / 1.1 ≈ 2.78, then 0.673–6.92 V maps linearly onto −13
				// to +13 V. Example: 2048 counts gives 1.25 V, 3.48 V after the divider, and about
				// −1.33 V after the mapping; a divided voltage of 3.80 V reads as 0.
				dADCV = (dADCV * 2.5) / 4096.0;                   //Convert to Voltage

				dADCV = ADCConvert(dADCV, 1.1, 1.96, -13.0, 13.0, 0.673, 6.92);

				return dADCV;
			}
		}

		[AnalogDebugTestpoint("LOBiasVoltage")]
		public double BiasVoltage
		{
			get
			{
				// Divider factor 1 + 6.81 / 2.15 ≈ 4.17 with an identity range mapping, so 2048
				// counts (1.25 V) reads as about 5.21 V.
				double dADCV = AdcBiasVoltage.Value;

				dADCV = (dADCV * 2.5) / 4096.0;                  //Convert to Voltage

				return ADCConvert(dADCV, 2.15, 6.81, 0.0, 3.0, 0.0, 3.0);
			}
		}

		[AnalogDebugTestpoint("LODetectorVoltage")]
		public double DetectorVoltage
		{
			get
			{
				// Equal resistors double the ADC voltage, so 2048 counts (1.25 V) reads as 2.5 V.
				double dADCV = AdcDetectorVoltage.Value;

				dADCV = (dADCV * 2.5) / 4096.0;                  //Convert to Voltage

				return ADCConvert(dADCV, 6.81, 6.81, 0.0, 3.0, 0.0, 3.0);
			}
		}

		[AnalogDebugTestpoint("LOTemperature")]
		public double Temperature
		{
			get
			{
				// ADC volts times 100; for example 1229 counts gives 0.750 V, which reads as 75.0.
				return AdcTemperature.Value * 100.0 * 2.5 / 4096.0;
			}
		}

		[AnalogDebugTestpoint("LOGround")]
		public double Ground
		{
			get
			{
				// Raw ADC volts with no divider correction.
				return AdcGround.Value * 2.5 / 4096.0;
			}
		}

		[AnalogDebugTestpoint("LO2ndDoublerAlcDetectorVoltage")]
		public double SecondDoublerAlcDetectorVoltage
		{
			get
			{
				double dADCV = Adc2ndDoublerAlcDetectorVoltage.Value;

				dADCV = (dADCV * 2.5) / 4096.0;                  //Convert to Voltage
				return ADCConvert(dADCV, 6.81, 6.81, 0.0, 3.0, 0.0, 3.0);
			}
		}

		public virtual int PretuneOffset
		{
			get
			{
				return m_iPretuneOffset;
			}

			set
			{
				// Values below zero are wrapped to 16 bits, so −100 is stored as 65436, and the
				// getter returns the wrapped value. The setter then writes the DAC through
				// DirectSetPretuneDAC with up to 100 verification passes, which can throw.
				int off = value;

				if (value < 0)
				{
					off = 65536 + value;
				}

				m_iPretuneOffset = off;

				if (ControlPretuneMltReset.Value != 1)
					ControlPretuneMltReset.Set(1);

				DirectSetPretuneDAC(100);
			}
		}

		/// <summary>
		/// Subtracted from each cal-file index in VCOPretuneCalRowChanged before the row is
		/// decoded; the base class uses 0.
		/// </summary>
		public virtual int VCOPretuneCalFileOffset
		{
			get { return 0; }
		}

		/// <summary>
		/// DirectSetPretuneDAC compares the tune-voltage readback with this target and throws when
		/// it stays more than 2.5 V away after its retries.
		/// </summary>
		public virtual double VtuneTarget
		{
			get { return 0.0; }
		}

		public override bool HwAccListIqConfigSupported
		{
			get
			{
				return true;
			}
		}

		protected override Hashtable ExternalMixingBandTables
		{
			get
			{
				return sm_ExternalMixingBandTableHt;
			}
		}

		/// <summary>
		/// The static handlers are kept so Shutdown can remove the same delegate instances from the
		/// cal files.
		/// </summary>
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_40MHzIFBWBandBreaks;
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks;
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_UltraWideIFBandBreaks;
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;
		private static Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;
		private static Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq;

		/// <summary>
		/// Shared band-break and internal-factor tables, keyed by row index as a string ("0", "1",
		/// ...). BindDataTables points the instance tables at one of them.
		/// </summary>
		private static Hashtable sm_NarrowBandBreaksHt;
		private static Hashtable sm_40MHzIFBWBandBreaksHt;
		private static Hashtable sm_WideBandBreaksHt;
		private static Hashtable sm_UltraWideBandBreaksHt;
		private static Hashtable sm_LOBandBreaksHt;
		private static Hashtable sm_SynthFactorsHt;
		private static Hashtable sm_SynthFactorsLOFreqHt;
		private static Hashtable sm_ExternalMixingBandTableHt;

		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaksWithPS;
		private static Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler sm_40MHzIFBandBreaksWithPS;
		private static Agilent.SAPhysics.AlignData.CalFiles.SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsWithPS;

		private static Hashtable sm_NarrowBandBreaksWithPSHt;
		private static Hashtable sm_40MHzIFBWBandBreaksWithPSHt;
		private static Hashtable sm_SynthFactorsWithPSHt;

		protected ushort InterruptEnableMask
		{
			get { return m_SRQnMask; }
			set
			{
				// The master enable is dropped first and, for a nonzero mask, raised again at the
				// end, so the SRQ line sees the 0-to-1 transition the comment below refers to.
				SRQ_EnableLatch.Set((ushort)0);

				// interrupt enable required
				m_SRQnMask = (ushort)(value & ~LOInterrupts.SRQEnable);

				// Clearing every pending flag before enabling keeps an old latched source from
				// raising an SRQ as soon as it is enabled.
				InterruptClear = 0;

				// enable source must first be cleared so it generates a 0-to-1 transition at the SRQ
				if (m_SRQnMask != 0)
				{
					// A zero mask leaves the enable latch at 0, so no source, including the master
					// bit, is armed.
					InterruptsEnableLatch.Set((ushort)(m_SRQnMask | LOInterrupts.SRQEnable));
				}
			}
		}

		/// <summary>
		/// Raw status word, including bit 0; StatusInterrupt tests bit 0 before it reads any source
		/// bit.
		/// </summary>
		protected ushort InterruptRegister
		{
			get
			{
				ushort interrupt = 0;
				InterruptsStatusLatch.Get(ref interrupt);

				return interrupt;
			}
		}

		protected ushort InterruptClear
		{
			set
			{
				// Bit 0 is never written to the clear latch. A value of 0 means "clear whatever is
				// flagged now", read back from the status register, and writes nothing when
				// nothing is flagged; a nonzero value clears only the bits given.
				value = (ushort)(value & ~LOInterrupts.SRQEnable);

				if (value == 0)
				{
					value = (ushort)(this.InterruptRegister & ~LOInterrupts.SRQEnable);
					if (value != 0)
					{
						InterruptsClearLatch.Set(value);
					}
				}
				else
				{
					InterruptsClearLatch.Set(value);
				}
			}
		}

		/// <summary>
		/// InitializeFullSweep sets this to 1 while the controller is programmed and back to 0
		/// after the start counter is loaded.
		/// </summary>
		protected virtual int ControlFastLock
		{
			get
			{
				return (int)ControlFastLockLatch.Value;
			}
			set
			{
				ControlFastLockLatch.Set(value);
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Tables default to IF-referenced band breaks; callers switch SpecifyLOFreqs on around
			// LO-frequency lookups.
			SpecifyLOFreqs = false;

			BasicCalFile calFile;
			SynthCalFile synthCalFile;

			// Only the first instance to bind subscribes the shared tables, so a row event fills
			// each static table once, whichever instance later reads it.
			if (sm_DataTableEventsConnecter == null)
			{
				sm_DataTableEventsConnecter = this;

				// The external mixing cache exists only where external mixing is supported; when
				// it is null, LockExternalMixingBandTables and UnlockExternalMixingBandTables do
				// nothing.
				if (ExternalMixingSupported)
				{
					sm_ExternalMixingBandTableHt = new Hashtable();
				}

                // BandBreaks events
                calFile = AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksCalFile) as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);

                // IBW
                calFile = AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWCalFile) as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(FortyMHzIFBWBandBreaksRowChanged);

                // IBW - wide
                calFile = AlignDataFactory.Instance.GetCalFile("VCOWideIFBandBreaks") as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_WideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideBandBreaksRowChanged);

                // IBW - ultra wide
                calFile = AlignDataFactory.Instance.GetCalFile("VCOUltraWideIFBandBreaks") as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_UltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(UltraWideBandBreaksRowChanged);

                // LO Freq
                calFile = AlignDataFactory.Instance.GetCalFile("VCOSynthBandBreaksLOFreq") as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);

                // SynthCalFiles Events
                synthCalFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactors") as SynthCalFile;
				if (synthCalFile != null)
					synthCalFile.ItemChanged += sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);

                synthCalFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalLOFreq") as SynthCalFile;
				if (synthCalFile != null)
					synthCalFile.ItemChanged += sm_SynthInternalFactorsLOFreq = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsLOFreqRowChanged);

                // PSFreqs BandBreaks Events
                calFile = AlignDataFactory.Instance.GetCalFile("VCONarrowIFBandBreaksWithPS") as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_NarrowIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksWithPSRowChanged);

                calFile = AlignDataFactory.Instance.GetCalFile("VCO40MHzIFBandBreaksWithPS") as BasicCalFile;
				if (calFile != null)
					calFile.ItemChanged += sm_40MHzIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(FortyMHzBandBreaksWithPSRowChanged);

                // PSFreqs SynthFactors Events
                synthCalFile = AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactorsWithPS") as SynthCalFile;
				if (synthCalFile != null)
					synthCalFile.ItemChanged += sm_SynthInternalFactorsWithPS = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsWithPSRowChanged);
			}

			// file events

            // Presto Delay
            calFile = AlignDataFactory.Instance.GetCalFile("VCOPrestoDelay") as BasicCalFile;
			// The handlers from here on are per instance, because they fill this instance's
			// fields; they are subscribed even for prediction instances.
			if (calFile != null)
				calFile.ItemChanged += m_VCOPrestoDelay = new BasicCalFile.ItemChangedEventHandler(VCOPrestoDelayRowChanged);

            // Sensitivity
            calFile = AlignDataFactory.Instance.GetCalFile("VCOSensitivity") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += m_VCOSensitivity = new BasicCalFile.ItemChangedEventHandler(VCOSensitivityRowChanged);

            // Lock Angle
            calFile = AlignDataFactory.Instance.GetCalFile("VCOLockAngleDac") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += m_VCOLockAngleDac = new BasicCalFile.ItemChangedEventHandler(VCOLockAngleDacRowChanged);

            // Presto Sigma Delta Order
            calFile = AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += m_VCOPrestoSigmaDeltaOrder = new BasicCalFile.ItemChangedEventHandler(VCOPrestoSigmaDeltaOrderRowChanged);

            // ignore predict settings
			if (Name.IndexOf("PredictSettings") >= 0)
				return;

            // synthesizer instance
			thisLO = this;

            // latches
			SegmentControlLatch.Bind(hwMgr);
			// An instance whose Name contains "PredictSettings" has returned before this point, so
			// its latches, FracN and bus controller stay unbound; Init and Shutdown make the same
			// check and skip hardware access.
			LoopControlLatch.Bind(hwMgr);
			ControlLatch.Bind(hwMgr);
			ControlPretuneRate.Bind(hwMgr);
			ControlFastLockLatch.Bind(hwMgr);
			AutoRefPhaseShift.Bind(hwMgr);
			AutoFNRefPhaseShift.Bind(hwMgr);
			FNRefPhaseShift.Bind(hwMgr);
			SafeStateLatch.Bind(hwMgr);
			InterruptsStatusLatch.Bind(hwMgr);
			SRQ_StatusLatch.Bind(hwMgr);
			InterruptsEnableLatch.Bind(hwMgr);
			SRQ_EnableLatch.Bind(hwMgr);
			InterruptsClearLatch.Bind(hwMgr);
			StatusLatch.Bind(hwMgr);
			StrobeLatch.Bind(hwMgr);
			StartCountLatch.Bind(hwMgr);
			StepRateCountLatch.Bind(hwMgr);
			StepCountLatch.Bind(hwMgr);
			StepCountMSBLatch.Bind(hwMgr);
			StepStrobeCountLatch.Bind(hwMgr);
			PretuneOffsetLatch.Bind(hwMgr);
			PretuneSlopeLatch.Bind(hwMgr);
			DelayCompensationLatch.Bind(hwMgr);
			SweepDelayCounterLatch.Bind(hwMgr);
			PostSweepDelayCounterLatch.Bind(hwMgr);
			LoadTimerCountLatch.Bind(hwMgr);
			CycleSlipTimerCountLatch.Bind(hwMgr);
			UnlockTimerLatch.Bind(hwMgr);
			LoopGainControlLatch.Bind(hwMgr);
			VtuneOffset.Bind(hwMgr);
			AdcTuneVoltage.Bind(hwMgr);
			AdcLoopIntegratorVoltage.Bind(hwMgr);
			LockAngle.Bind(hwMgr);
			StatusCycleSlip.Bind(hwMgr);
			AdcGround.Bind(hwMgr);
			AdcDetectorVoltage.Bind(hwMgr);
			Adc2ndDoublerAlcDetectorVoltage.Bind(hwMgr);
			AdcBiasVoltage.Bind(hwMgr);
			AdcTemperature.Bind(hwMgr);
			SynthesizerFpgaCodeRev.Bind(hwMgr);
			ControlPretuneMltReset.Bind(hwMgr);
			ControlPretuneEnableDC.Bind(hwMgr);
			ControlSwprunDC.Bind(hwMgr);
			ControlIntSwpDCLatch.Bind(hwMgr);
			LoopCtrlPLPF.Bind(hwMgr);
			LoopCtrlBand.Bind(hwMgr);
			LoopCtrlPllShortN.Bind(hwMgr);
			LoopCtrlWideBw.Bind(hwMgr);
			SegmentCtrlRefSelect.Bind(hwMgr);
			SegmentCtrlHoldPretune.Bind(hwMgr);
			SegmentCtrlPretuneEnable.Bind(hwMgr);
			ControlSSM.Bind(hwMgr);
			LoFaultDetLatch.Bind(hwMgr);
			ReadFNRefPhaseShift.Bind(hwMgr);
			Debug.Bind(hwMgr);
			DebugRead.Bind(hwMgr);
			GateMode.Bind(hwMgr);

            // composites
			m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
			// Either composite may come back null; Init checks both before using them.
			m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // The FracN is looked up by the name "LOFracN_" plus this instance's Suffix. The
            // explicit cast throws if hardware with that name has a different type.
            StringBuilder sb = new StringBuilder();
            sb.Append("LOFracN_");
            sb.Append(this.Suffix);
            m_FracN = (IFracN)hwMgr.GetHardware(sb.ToString());

			// calibrations
			FracNDelayCalLatch.Bind(hwMgr);
			VcoRefDacCalLatch.Bind(hwMgr);

			// get bus control
            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
			// SRQ events from the bus controller go to StatusInterrupt; the stored delegate lets
			// Shutdown detach exactly this handler.
			if (m_BusCtrl != null)
			{
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
			}
		}

		public override void Init()
		{
			// Init only forwards to BaseVcoSynthInit, which is public so the base setup can also
			// be run on its own.
			BaseVcoSynthInit();
		}

		public void BaseVcoSynthInit()
		{
			// Band locks and gating state are reset first. Unlock reporting stays suppressed until
			// the hardware writes below finish, which keeps lock failures during setup from being
			// reported.
			BandLock = -1;
			LOBandLock = -1;

			GateMethod = GateMethod.None;
			GateType = GateType.Keyed;
			TGState = false;
			RFPreselStepMode = false;

			SuppressUnlockReporting = true;

			// Prediction instances keep only the software defaults above.
			if (Name.IndexOf("PredictSettings") >= 0)
				return;

			if (m_Ref4800MHzClock != null)
				m_Ref4800MHzClock.SignalOn = true;

			// SSM is disabled before any controller latch is written and is left disabled; Tune
			// enables it when a segment is ready.
			DisableSSM();

			PostSweepDelayCounterLatch.Set(0);
			ControlSwprunDC.Set(0);
			ControlIntSwpDCLatch.Set(0);
			VtuneOffset.Set(VtuneOffsetValue());

			LoopCtrlPLPF.Set(0);

			SegmentCtrlRefSelect.Set(0);

			// Pretune enable is pulsed, set and then cleared; the same pulse appears in
			// DirectSetPretuneDAC.
			ControlPretuneEnableDC.Set(1);
			ControlPretuneEnableDC.Set(0);

			ControlFastLockLatch.Set(1);
			ControlPretuneRate.Set(1);
			// The pretune rate latch is stepped 1, 3, 1 and ends at 1.
			ControlPretuneRate.Set(3);
			ControlPretuneRate.Set(1);

			SegmentCtrlPretuneEnable.Set(1);
			SegmentCtrlHoldPretune.Set(0);
			StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
			Debug.Set(10);

			// The unlock timer gets its largest 24-bit count, (1 << 24) − 1 = 16777215. The
			// cycle-slip timer gets 5000 counts, which is 500 µs at the 100 ns count
			// ProgramLOController uses for the same latch.
			UnlockTimerLatch.Set(((1 << 24) - 1));
			CycleSlipTimerCountLatch.Set(5000);

			ControlPretuneMltReset.Set(0);
			AutoRefPhaseShift.Set(0);
			FNRefPhaseShift.Set(0);
			AutoFNRefPhaseShift.Set(1);

			// Lock angle comes from the VCOLockAngleDac cal row 1; it stays 0 if that row has not
			// arrived.
			LockAngle.Set(m_VCOLockAngle);

			if (m_hwCapability != null)
			{
				m_hwCapability.AddLOCapabilities(Name, this.LOCapabilityContainer);
			}

			if (m_FracN != null)
			{
				// The FracN is put in its LO role at the initial start and reference frequencies
				// before any sweep is programmed.
				m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, InitialRefFreq);
			}

			// clear queues before enabling interrupts
			SRQ_EnableLatch.Set((ushort)0);

			this.SuppressUnlockReporting = false;

			// derive vco frequency offset from calibration table
            BasicCalFile calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthCrusherFreqOffset");
			// Any failure, whether the file is missing (null cast) or row 0 cannot be read, leaves
			// the spur-avoidance offset at 0.0.
			try
			{
				m_FrequencyOffsetForSpurAvoidance = calFile.GetValue(0);
			}
			catch
			{
				m_FrequencyOffsetForSpurAvoidance = 0.0;
			}
		}

		public override void Shutdown()
		{
			// Only the instance that subscribed the static handlers removes them and drops the
			// external mixing cache, so a later Bind by another instance subscribes them again.
			if ((object)this == sm_DataTableEventsConnecter)
			{
				if (sm_NarrowIFBandBreaks != null)
				{
                    (AlignDataFactory.Instance.GetCalFile(NarrowIFBandBreaksCalFile) as BasicCalFile).ItemChanged -= sm_NarrowIFBandBreaks;
					sm_NarrowIFBandBreaks = null;
				}
                
				if (sm_40MHzIFBWBandBreaks != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile(IFBandBreaks40MHzBWCalFile)).ItemChanged -= sm_40MHzIFBWBandBreaks;
					sm_40MHzIFBWBandBreaks = null;
				}
                
				if (sm_WideIFBandBreaks != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOWideIFBandBreaks")).ItemChanged -= sm_WideIFBandBreaks;
					sm_WideIFBandBreaks = null;
				}
                
				if (sm_UltraWideIFBandBreaks != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOUltraWideIFBandBreaks")).ItemChanged -= sm_UltraWideIFBandBreaks;
					sm_UltraWideIFBandBreaks = null;
				}
                
				if (sm_SynthBandBreaksLOFreq != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthBandBreaksLOFreq")).ItemChanged -= sm_SynthBandBreaksLOFreq;
					sm_SynthBandBreaksLOFreq = null;
				}
                
				if (sm_SynthInternalFactors != null)
				{
					((SynthCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactors")).ItemChanged -= sm_SynthInternalFactors;
					sm_SynthInternalFactors = null;
				}
                
				if (sm_SynthInternalFactorsLOFreq != null)
				{
					((SynthCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthInternalLOFreq")).ItemChanged -= sm_SynthInternalFactorsLOFreq;
					sm_SynthInternalFactorsLOFreq = null;
				}
                
				if (sm_NarrowIFBandBreaksWithPS != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCONarrowIFBandBreaksWithPS")).ItemChanged -= sm_NarrowIFBandBreaksWithPS;
					sm_NarrowIFBandBreaksWithPS = null;
				}
                
				if (sm_40MHzIFBandBreaksWithPS != null)
				{
					((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCO40MHzIFBandBreaksWithPS")).ItemChanged -= sm_40MHzIFBandBreaksWithPS;
					sm_40MHzIFBandBreaksWithPS = null;
				}
                
				if (sm_SynthInternalFactorsWithPS != null)
				{
					((SynthCalFile)AlignDataFactory.Instance.GetCalFile("VCOSynthInternalFactorsWithPS")).ItemChanged -= sm_SynthInternalFactorsWithPS;
					sm_SynthInternalFactorsWithPS = null;
				}

				if (sm_ExternalMixingBandTableHt != null)
				{
					sm_ExternalMixingBandTableHt = null;
				}
                
				sm_DataTableEventsConnecter = null;
			}
            
			// Per-instance handlers are removed by every instance, including prediction instances.
			if (m_VCOPrestoDelay != null)
			{
				((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOPrestoDelay")).ItemChanged -= m_VCOPrestoDelay;
				m_VCOPrestoDelay = null;
			}
            
			if (m_VCOSensitivity != null)
			{
				((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOSensitivity")).ItemChanged -= m_VCOSensitivity;
				m_VCOSensitivity = null;
			}

			if (m_VCOPrestoSigmaDeltaOrder != null)
			{
				((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder")).ItemChanged -= m_VCOPrestoSigmaDeltaOrder;
				m_VCOPrestoSigmaDeltaOrder = null;
			}
            
			if (m_VCOLockAngleDac != null)
			{
				((BasicCalFile)AlignDataFactory.Instance.GetCalFile("VCOLockAngleDac")).ItemChanged -= m_VCOLockAngleDac;
				m_VCOLockAngleDac = null;
			}

			// Prediction instances never attached to the bus controller, so they stop here.
			if (Name.IndexOf("PredictSettings") >= 0)
				return;

			// SRQ is disabled before the handler is detached, so no interrupt arrives while it is
			// being removed.
			SRQ_EnableLatch.Set((ushort)0);

			if (m_BusCtrl != null && m_EventHandler != null)
			{
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			}
			m_EventHandler = null;

			base.Shutdown();
		}

		public virtual void StatusInterrupt(object obj, EventArgs ev)
		{
			// Events are ignored while no source is enabled or an abort is pending. Only when the
			// master bit is set in the status word does the handler disable SRQ, mask off unwanted
			// bits and act on one source.
			if (m_SRQnMask != 0)
			{
				if (!this.AbortPending())
				{
					ushort lif = this.InterruptRegister;
					if ((lif & LOInterrupts.SRQEnable) != 0)
					{
						// Every branch below assigns InterruptEnableMask, and its setter clears
						// pending flags and re-enables SRQ whenever the new mask is nonzero.
						SRQ_EnableLatch.Set((ushort)0);

						// mask off unwanted interrupts
						lif &= m_SRQnMask;

						// Sources are taken in priority order: lock error, then relock, then fail
						// to lock, then LO ready. Only one branch runs per interrupt.
						if ((lif & LOInterrupts.LockErrorTrue) != 0)
						{
							ReportUnlock();

							StringBuilder sbL = new StringBuilder();
							DateTime dtL = DateTime.Now;
							sbL.Append("LockErrorTrue");
							sbL.Append(Environment.NewLine);
							sbL.Append(dtL.ToString());
							sbL.Append(Environment.NewLine);
							// The event name and time are appended to m_DebugLogFileName, and then
							// WriteSegmentsToFile is called with the programmed segment list (a
							// no-op in this class).
							File.AppendAllText(m_DebugLogFileName, sbL.ToString());
							this.WriteSegmentsToFile(this.m_LOSegments);
							sbL.Append(Environment.NewLine);

							// A lock error with no relock is cleared and removed from the mask, so
							// it is reported only once until a relock or LO ready adds it back.
							if ((lif & LOInterrupts.RelockTrue) == 0)
							{
								PhysicsTrace.Trace(TraceEventType.Resume, "Lock Error only");
								InterruptClear = LOInterrupts.LockErrorTrue;
								InterruptEnableMask = (ushort)(InterruptEnableMask & ~LOInterrupts.LockErrorTrue);
							}
							else
							{
								PhysicsTrace.Trace(TraceEventType.Resume, "Lock Error and then Relock");
								InterruptClear = (ushort)LOInterrupts.RelockTrue;
								// A lock error that has already relocked: relock is cleared, all
								// three lock sources are re-armed and the unlock report is
								// cleared.
								InterruptEnableMask |= LOInterrupts.LockErrorTrue | LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;

								ReportClearUnlock();
							}
						}
						else if ((lif & LOInterrupts.RelockTrue) != 0)
						{
							PhysicsTrace.Trace(TraceEventType.Resume, "Relock only");
							InterruptClear = (ushort)LOInterrupts.RelockTrue;
							InterruptEnableMask |= LOInterrupts.LockErrorTrue | LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;
							ReportClearUnlock();
						}
						else if ((lif & LOInterrupts.FailToLockErrorTrue) != 0)
						{
							StringBuilder sbL = new StringBuilder();
							DateTime dtL = DateTime.Now;
							sbL.Append("FailToLockErrorTrue");
							sbL.Append(Environment.NewLine);
							sbL.Append(dtL.ToString());
							sbL.Append(Environment.NewLine);
							File.AppendAllText(m_DebugLogFileName, sbL.ToString());
							this.WriteSegmentsToFile(this.m_LOSegments);
							sbL.Append(Environment.NewLine);

							PhysicsTrace.Trace(TraceEventType.Resume, "Fail to lock");
							InterruptClear = LOInterrupts.FailToLockErrorTrue;

							// Fail to lock is reported as an unlock only while the cycle-slip
							// status is still nonzero. The mask then becomes relock alone, so only
							// a relock re-arms the other sources.
							if (StatusCycleSlip.Value != 0)
							{
								ReportUnlock();
							}

							InterruptEnableMask = (ushort)LOInterrupts.RelockTrue;
						}
						else if ((lif & LOInterrupts.LOReadyTrue) != 0)
						{
							// LO ready clears itself, arms the lock sources and clears any unlock
							// report.
							InterruptClear = LOInterrupts.LOReadyTrue;
							InterruptEnableMask |= LOInterrupts.LockErrorTrue | LOInterrupts.RelockTrue | LOInterrupts.FailToLockErrorTrue;
							ReportClearUnlock();
						}
						else
						{
							// With no known source, writing the same mask back still goes through
							// the setter and re-arms SRQ.
							InterruptEnableMask = InterruptEnableMask;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds transition segments between data segments, an optional retrace and a leading
		/// transition, then sets the dither-reset and fast-lock flags on the flattened list and
		/// applies every LO segment.
		/// </summary>
		public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
		{
			LODataAcqSegment prevLoSegment = null;
			LODataAcqSegment nextLoSegment = null;
			LODataAcqSegment loSegment;

			SweepSegmentInfo segment = null;

			// Step sweeps are left exactly as PreviewFullSweep made them.
			if (segments[0].StepSweep)
				return;

			for (int iSegment = 0; iSegment < segments.Length; iSegment++)
			{
				segment = segments[iSegment];

				for (int loSegIndex = 0; loSegIndex < segment.LOSegments.Count; loSegIndex++)
				{
					loSegment = (LODataAcqSegment)segment.LOSegments[loSegIndex];

					// A single tracking-generator or stepped-preselector segment anywhere ends the
					// whole method, so no transitions are added, no flags are set and Apply is not
					// called here.
					if (loSegment.TGState || loSegment.RFPreselStepMode)
					{
						return;
					}
				}
			}

			bool bSweptMode = false;
			bool bGatedMode = false;
			bool hwAccListMode = false;

			for (int segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
			{
				segment = segments[segmentIndex];

				for (int loSegIndex = 0; loSegIndex < segment.LOSegments.Count; loSegIndex++)
				{
					LODataAcqSegment loSeg = (LODataAcqSegment)segment.LOSegments[loSegIndex];

					// The very first LO segment is remembered as the retrace target and as the
					// model for the leading transition.
					if (segmentIndex == 0 && loSegIndex == 0)
						prevLoSegment = loSeg;

					// Only data acquisition segments start a transition; transitions inserted
					// earlier are skipped by the index bump below.
					if (loSeg.SegmentType == SegmentType.DataAcq)
					{
						bSweptMode |= loSeg.SweepMode == LOSweepMode.Swept;
						bGatedMode |= loSeg.GateMethod == GateMethod.Gated;
						hwAccListMode |= loSeg.HwAccListSweep;

						// The neighbour is the next LO segment in this sweep segment, or the first
						// LO segment of the next sweep segment when this is its last one.
						if (loSegIndex == segment.LOSegments.Count - 1) // last one in segment
						{
							if (segmentIndex == segments.Length - 1) // very last one in loSegment list
							{
								// The last data segment of the whole sweep gets no following
								// transition; it is kept as the start of the retrace.
								nextLoSegment = (LODataAcqSegment)segment.LOSegments[loSegIndex];
								continue;
							}
							else // more segments but last one in curent segment
							{
								SweepSegmentInfo nextSegment = segments[segmentIndex + 1];
								loSegment = (LODataAcqSegment)nextSegment.LOSegments[0];    // get transition segment from next segment
							}
						}
						else // more in current segment
						{
							loSegment = (LODataAcqSegment)segment.LOSegments[loSegIndex + 1];
						}

						nextLoSegment = loSegment;

						LODataAcqSegment[] transitionalSegments = this.CalcTransitionSegments(loSeg, loSegment);

						foreach (LODataAcqSegment transitionalSegment in transitionalSegments)
						{
							// The post-sweep delay is counted in 100 ns units. Example: an IF
							// settling delay of 20 µs gives 200 counts, and a software list adds
							// 10000 counts (1 ms), for 10200 in total.
							transitionalSegment.PostSweepDelay = (uint)(segment.IFSettlingDelay / 100e-9);

							if (!loSeg.HwAccListSweep)
								transitionalSegment.PostSweepDelay += 10000; // 1ms for software lists

							segment.LOSegments.Insert(loSegIndex + 1, transitionalSegment);
							// The index advances past each inserted transition so the outer loop
							// reaches the next original segment.
							loSegIndex++;   // skip over inserted transitionalSegment
						}
					}
				}
			}

			// The retrace is added only for plain swept sweeps that are neither gated nor hardware
			// lists, and only while AddFinalRetrace is on.
			if (!hwAccListMode && !bGatedMode)
			{
				if (bSweptMode && AddFinalRetrace)
				{
					LODataAcqSegment[] transitionalSegments = this.CalcTransitionSegments(nextLoSegment, prevLoSegment);

					// segment still refers to the last sweep segment after the loop, so the
					// retrace goes onto the end of the whole list.
					int loSegIndex = segment.LOSegments.Count - 1;
					for (int j = 0; j < transitionalSegments.Length; j++)
					{
						LODataAcqSegment transitionalSegment = transitionalSegments[j];
						// The retrace load timer is eight times the value computed for the
						// transition.
						transitionalSegment.LoadTimer *= 8;
						segment.LOSegments.Insert(loSegIndex + 1, transitionalSegment);

						loSegIndex++;   // skip over inserted transitionalSegment
					}
				}
			}

			// Each leading transition is inserted at index 0, so more than one would end up in
			// reverse order; the base CalcFirstTransitionSegments returns at most one.
			LODataAcqSegment[] firstTransitionalLoSegments = CalcFirstTransitionSegments(prevLoSegment);
			foreach (LODataAcqSegment firstTransitionalLoSegment in firstTransitionalLoSegments)
			{
				segments[0].LOSegments.Insert(0, firstTransitionalLoSegment);   // insert transition segment at start
			}

			{
				// The LO segments of all sweep segments are flattened in order so each one can be
				// compared with the segment that runs just before it in hardware.
				ArrayList loSegList = new ArrayList();

				for (int i = 0; i < segments.Length; i++)
				{
					SweepSegmentInfo s = segments[i];

					for (int j = 0; j < s.LOSegments.Count; j++)
					{
						LODataAcqSegment loSeg = (LODataAcqSegment)s.LOSegments[j];
						loSegList.Add(loSeg);
					}
				}

				LODataAcqSegment prevSeg = null;

				for (int i = 0; i < loSegList.Count; i++)
				{
					LODataAcqSegment loSeg = (LODataAcqSegment)loSegList[i];

					if (i > 0)
					{
						// Dither reset is set when the LO band changes, and fast lock when the
						// previous stop and this start differ in FracN frequency. The first
						// segment keeps the values it already had.
						loSeg.DitherResetEnable = !(prevSeg.LOBand == loSeg.LOBand);

						// CalcNewSweep doesn't seem to return true here even when its
						// reported that the FNs are differnt
						loSeg.FastLockEnable = !(prevSeg.Stop.FracNFreq == loSeg.Start.FracNFreq);
					}

					// For the "EXT" product family string every segment's load timer is forced to
					// 300 µs, which is 15000 counts at LoadTimerClockRate.
					if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0)
					{
						loSeg.LoadTimer = 300E-6;
					}

					// Apply runs again after the flags and load timer change, so the changed
					// values are applied.
					loSeg.Apply();

					prevSeg = loSeg;
				}

				// The dump below runs only at trace levels above 2; it writes the RF and LO edges
				// of each data segment and then checks them against the band table.
				if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
				{
					// dump loSegList
					StringBuilder sb = new StringBuilder();
					PhysicsTrace.Trace(TraceEventType.Resume, "Start,Stop,SweepTime,LOBand");

					sb = new StringBuilder();
					for (int j = 0; j < loSegList.Count; j++)
					{
						LODataAcqSegment seg = (LODataAcqSegment)loSegList[j];

						if (seg.SegmentType == SegmentType.DataAcq)
						{
							sb.Append("RF:");
							sb.Append(string.Format("{0:e}", seg.Start.Freq));
							sb.Append(",");

							sb.Append(string.Format("{0:e}", seg.Stop.Freq));
							sb.Append(",");

							sb.Append(" DataAcq");
							PhysicsTrace.Trace(TraceEventType.Resume, sb.ToString());

							sb.Length = 0;

							sb.Append("LO:");
							sb.Append(string.Format("{0:e}", seg.Start.LOFreq));
							sb.Append(",");

							sb.Append(string.Format("{0:e}", seg.Stop.LOFreq));
							sb.Append(",");

							sb.Append(string.Format("{0:e}", seg.SweepTime));
							sb.Append(",");

							sb.Append(seg.LOBand);

							PhysicsTrace.Trace(TraceEventType.Resume, sb.ToString());

							sb.Length = 0;
						}
					}

					for (int j = 0; j < loSegList.Count; j++)
					{
						LODataAcqSegment seg = (LODataAcqSegment)loSegList[j];

						if (seg.SegmentType == SegmentType.DataAcq)
						{
							// SpecifyLOFreqs is switched on only while the band edges are read and
							// is restored afterwards, so the band breaks are read in LO-frequency
							// mode and compared with LO frequencies.
							bool wasLOFreqMode = this.SpecifyLOFreqs;
							this.SpecifyLOFreqs = true;
							sb = new StringBuilder();

							BandBreakInfo bx = (BandBreakInfo)this.BandBreaks[(seg.LOBand).ToString()];

							// is band edge freq out of range?
							if (seg.Start.LOFreq < bx.Start)
								sb.Append(string.Format("Test Band Edges Start: {0}, {1}, {2:e}, \r\n", j, seg.LOBand, bx.Start - seg.Start.LOFreq));

							// is dataAcq band edge freq out of range?
							if (seg.DataAcqStart.LOFreq < bx.Start)
								sb.Append(string.Format("Test Band Edges DataAcq Start: {0}, {1}, {2:e}\r\n", j, seg.LOBand, bx.Start - seg.DataAcqStart.LOFreq));

							// is band edge freq out of range?
							if (seg.Stop.LOFreq > bx.Stop)
								sb.Append(string.Format("Test Band Edges Stop: {0}, {1}, {2:e}\r\n", j, seg.LOBand, seg.Stop.LOFreq - bx.Stop));

							// is dataAcq band edge freq out of range?
							if (seg.DataAcqStop.LOFreq > bx.Stop)
								sb.Append(string.Format("Test Band Edges DataAcq Stop: {0}, {1}, {2:e}\r\n", j, seg.LOBand, seg.DataAcqStop.LOFreq - bx.Stop));

							PhysicsTrace.Trace(TraceEventType.Resume, sb.ToString());

							// is dataacq band edge freq half bw out of range?
							if (seg.DataAcqStart.LOFreq < (bx.Start - 12.5e6))
								sb.Append(string.Format("Test Band Edges Data Acq Start > bucketWidth/2: {0}, {1}, {2:e}, \r\n", j, seg.LOBand, bx.Start - seg.Start.LOFreq));

							// is dataacq band edge freq half bw out of range?
							if (seg.DataAcqStop.LOFreq > (bx.Stop + 12.5e6))
								sb.Append(string.Format("Test Band Edges DataAcq Stop > bucketWidth /2: {0}, {1}, {2:e}\r\n", j, seg.LOBand, seg.DataAcqStop.LOFreq - bx.Stop));

							this.SpecifyLOFreqs = wasLOFreqMode;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one segment and runs the whole chain: preview, post-preview, InitializeFullSweep
		/// and then InitNewSweep for that segment.
		/// </summary>
		public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
		{
			SweepSegmentInfo segment = new SweepSegmentInfo();

			segment.StartFreq = startFrequency;
			segment.StopFreq = stopFrequency;
			segment.SweepTime = sweepTime;
			segment.NBuckets = nBuckets;

            ArrayList segList = new ArrayList();
			segList.Add(segment);

			// PreviewFullSweep adds the LO segments to the segment inside the list; the list is
			// then copied to an array for the later stages.
			PreviewFullSweep(segList);

            SweepSegmentInfo[] segmentArray = new SweepSegmentInfo[1];

			segmentArray = (SweepSegmentInfo[])(segList.ToArray(typeof(SweepSegmentInfo)));

			this.PostPreviewFullSweep(segmentArray);

			InitializeFullSweep(segmentArray);
			InitNewSweep(segmentArray[0]);
		}

		/// <summary>
		/// Same band search and preview as Tune, but InitializeFullSweepFast programs only the
		/// first LO segment and does not wait for lock.
		/// </summary>
		public virtual void FastTune(double centerFrequency, LOMode loMode)
		{
			SweepSegmentInfo segment = new SweepSegmentInfo();

			segment.StartFreq = centerFrequency;
			segment.StopFreq = centerFrequency;
			segment.SweepTime = 0.0;
			segment.LOMode = loMode;

			BandBreakInfo bandInfo;
			int i;
			// Band keys run from "0" to Count − 1 with both edges inclusive, and the first match
			// wins. Example: with band 0 at 10–3000 MHz and band 1 at 2900–5000 MHz, 2950 MHz
			// selects band 0; a frequency in no band throws.
			for (i = 0; i < BandBreaks.Count; i++)
			{
				bandInfo = (BandBreakInfo)BandBreaks[i.ToString()];

				if (bandInfo.Start <= centerFrequency && bandInfo.Stop >= centerFrequency)
					break;

				if (i == BandBreaks.Count - 1)
					throw new Exception("VCOSynthesizer::Tune()");
			}

			segment.BandBreakIndex = i;

			ArrayList segList = new ArrayList();
			segList.Add(segment);

			PreviewFullSweep(segList);

			SweepSegmentInfo[] segmentArray = new SweepSegmentInfo[1];

			segmentArray = (SweepSegmentInfo[])(segList.ToArray(typeof(SweepSegmentInfo)));

			this.PostPreviewFullSweep(segmentArray);

			InitializeFullSweepFast(segmentArray);
		}

		public override void Tune(double centerFrequency)
		{
			Tune(centerFrequency, LOMode.Phasenoise);
		}

		/// <summary>
		/// Tunes with a caller-chosen LO band and reference select and bypasses the band-break
		/// search. After programming it resets the start counter, enables SSM and returns the first
		/// LO segment.
		/// </summary>
		public virtual LODataAcqSegment Tune(double centerFrequency, int loBand, int refSelect, LOMode loMode)
		{
			SweepSegmentInfo[] segments = new SweepSegmentInfo[1];

			segments[0] = new SweepSegmentInfo();

			segments[0].StartFreq = centerFrequency;
			segments[0].StopFreq = centerFrequency;
			segments[0].SweepTime = 0.0;
			segments[0].LOMode = loMode;

			// This overload adds one LO segment for each internal-table row whose LO band matches
			// loBand.
			PreviewFullSweep(segments, loBand, refSelect);

			this.PostPreviewFullSweep(segments);

			InitializeFullSweep(segments);
			InitNewSweep(segments[0]);
			// The start counter is reset before SSM is enabled, because EnableSSM re-arms the lock
			// interrupts.
			ResetStartCounter();

			EnableSSM();

			// TuneSegment returns LOSegments[0] of the first segment, which is the leading
			// transition when PostPreviewFullSweep inserted one.
			return TuneSegment(segments);
		}

		public override void Tune(double centerFrequency, LOMode loMode)
		{
			SweepSegmentInfo segment = new SweepSegmentInfo();

			segment.StartFreq = centerFrequency;
			segment.StopFreq = centerFrequency;
			segment.SweepTime = 0.0;
			segment.LOMode = loMode;

			BandBreakInfo bandInfo;
			int i;
			for (i = 0; i < BandBreaks.Count; i++)
			{
				bandInfo = (BandBreakInfo)BandBreaks[i.ToString()];

				if (bandInfo.Start <= centerFrequency && bandInfo.Stop >= centerFrequency)
					break;

				if (i == BandBreaks.Count - 1)
					throw new Exception("VCOSynthesizer::Tune()");
			}

			segment.BandBreakIndex = i;

			ArrayList segList = new ArrayList();
			segList.Add(segment);

			PreviewFullSweep(segList);

			SweepSegmentInfo[] segmentArray = new SweepSegmentInfo[1];

			segmentArray = (SweepSegmentInfo[])(segList.ToArray(typeof(SweepSegmentInfo)));

			this.PostPreviewFullSweep(segmentArray);

			// Unlike FastTune, this path runs the full InitializeFullSweep, with lock wait and
			// retries, and then InitNewSweep.
			InitializeFullSweep(segmentArray);
			InitNewSweep(segmentArray[0]);
		}

		/// <summary>
		/// Maps a band-break index to a harmonic band 0 to 6 unless BandLock forces one. A lock
		/// outside 0 to 6 gives −1.
		/// </summary>
		public override int MapLOBandToHarmonicBand(int bandBreakIndex)
		{
			int band;

			if (BandLock == -1)
			{
				// The index ranges shift by 1 when LO nulling adds a row and by 16 with
				// preselector-step tables. Example with no shift: 0–2 map to 0, 3–6 to 1, 7–9 to
				// 2, 10–11 to 3, 12–14 to 4, 15–16 to 5, 17–19 to 6 and anything higher to −1;
				// with nulling, index 3 maps to 0.
				int NullPathSynthIndexOffset = LONullingSupported ? 1 : 0;
				int PreselStepSynthIndexOffset = PSFreqsInEffect ? 16 : 0;
                
				if (bandBreakIndex < 0)
					band = -1;

				// Waimea Splicing into BandBreaks.HashTable
				else if (ExternalMixingEnabled && (m_ExtMixBandInfo != null))
				{
					// baseband harmonics.
					try
					{
						// Under external mixing the band comes from the mixer table row; a missing
						// row returns null from the Hashtable, reading RFBand on it throws, and
						// the catch turns that into −1.
						Synthesizer.InternalTable internalTable = (Synthesizer.InternalTable)m_ExtMixBandInfo.IntTableInfo[bandBreakIndex.ToString()];
						band = internalTable.RFBand;
					}
					catch
					{
						band = -1;
					}
				}
                
				else if (bandBreakIndex <= (2 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 0;

				else if (bandBreakIndex <= (6 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 1;

				else if (bandBreakIndex <= (9 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 2;

				else if (bandBreakIndex <= (11 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 3;

				else if (bandBreakIndex <= (14 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 4;

				else if (bandBreakIndex <= (16 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 5;

				else if (bandBreakIndex <= (19 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					band = 6;

				else
					band = -1;
			}
				
			else if (BandLock < 0 || BandLock > 6)
				band = -1;

			else
				band = BandLock;

			return band;
		}

		/// <summary>
		/// Loads the gate backup step into the FracN, steps once, and puts back the data
		/// acquisition step, pausing about 1 ms around each change. Both steps are set by
		/// ProgramLOController for gated software sweeps, so that call must come first.
		/// </summary>
		public override void SoftwareGateControlBackupStep()
		{
			//
			// adjust FN ahead to exit the gate
			//
			m_FracN.Step = m_GateBackupStep;
			Thread.Sleep(1);
			m_FracN.DoStep();
            Thread.Sleep(1);
			m_FracN.Step = m_DataAcqStep;
			Thread.Sleep(1);
		}

		public virtual LODataAcqSegment TuneSegment(SweepSegmentInfo[] segments)
		{
			// Returns the first LO segment of the first sweep segment.
			return (LODataAcqSegment)(segments[0].LOSegments[0]);
		}

		/// <summary>
		/// Writes m_iPretuneOffset to the pretune DAC with zero slope and, while iNum is positive,
		/// keeps rewriting it until the tune voltage is within 2.5 V of VtuneTarget. It throws once
		/// the attempts run out.
		/// </summary>
		public virtual void DirectSetPretuneDAC(int iNum)
		{
			DisableSSM();

			// The optional D2 and D3 latches are zeroed when present, so only the offset drives
			// the DAC.
			if (LO_PRETUNE_D2 != null)
				LO_PRETUNE_D2.Set(0);

			if (LO_PRETUNE_D3 != null)
				LO_PRETUNE_D3.Set(0);


			PretuneSlopeLatch.Set(0);
			PretuneOffsetLatch.Set(m_iPretuneOffset);
			// The SCD strobe asserts the staged slope and offset values.
			StrobeLatch.Set(STROBE_SCL_SCD_LATCH);

			if (ControlPretuneMltReset.Value != 1)
				ControlPretuneMltReset.Set(1);

			// The wait hook does nothing in this class; derived classes can add settling time
			// here.
			this.DirectSetPretuneDACWait();

			// When the segment-level pretune enable is off, a set-then-clear pulse on the direct
			// enable moves the DAC instead.
			if (SegmentCtrlPretuneEnable.Value != 1)
			{
				ControlPretuneEnableDC.Set(1);
				ControlPretuneEnableDC.Set(0);
			}

			// With iNum of 0 or less the value is written once and not checked.
			if (iNum > 0)
			{
				double dVtuneActual = TuneVoltage;       //control voltage readback

				double dVtuneError = VtuneTarget - dVtuneActual;

				PhysicsTrace.Trace(TraceEventType.Resume,
					String.Format("SetPDACDirect: PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
					m_iPretuneOffset, (10.0 * m_iPretuneOffset / 16384.0), VtuneTarget, dVtuneActual, dVtuneError));

				// Each pass rewrites the same offset and reads the voltage again; the offset
				// itself is not changed here.
				while (Math.Abs(dVtuneError) > 2.5 && iNum > 0)
				{
					PretuneOffsetLatch.Set(m_iPretuneOffset);

					StrobeLatch.Set(STROBE_SCL_SCD_LATCH);

					if (SegmentCtrlPretuneEnable.Value != 1)
					{
						ControlPretuneEnableDC.Set(1);
						ControlPretuneEnableDC.Set(0);
					}

					DirectSetPretuneDACWait();

					iNum--;

					dVtuneActual = TuneVoltage;	     //control voltage readback

					dVtuneError = VtuneTarget - dVtuneActual;

					PhysicsTrace.Trace(TraceEventType.Resume, String.Format("   dVtuneActual %4.1f ", dVtuneActual));
				}

				// When the attempts run out, the PDAC, target and readback are traced at critical
				// level before the throw.
				if (iNum == 0)
				{
					PhysicsTrace.Trace(TraceEventType.Critical,
						String.Format("PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
						m_iPretuneOffset, (10.0 * m_iPretuneOffset / 16384.0), VtuneTarget, dVtuneActual, dVtuneError));

					throw new Exception("Pretune DAC output voltage appears to be wrong!");
				}
			}
		}

		/// <summary>
		/// Steps the pretune DAC until the loop integrator voltage, less the given offset, is
		/// within 0.05 V of zero, then takes an averaged reading at a lowered loop filter setting
		/// and applies a final proportional correction. With pretuneOnly set it stops after the
		/// first DAC write. It throws if the DAC leaves 0–16383 or moves more than iRange from its
		/// start.
		/// </summary>
		public void ZeroIntegratorVoltage(LODataAcqSegment loSegment, int iRange, ref double nf,
			bool useSlopeAndOffset, int iStartPretune, double loopIntegratorVoltageOffset, bool pretuneOnly, int numAvg)
		{
			PhysicsTrace.Trace(TraceEventType.Resume, "ZeroIntegratorVoltage Start");
			PhysicsTrace.Trace(TraceEventType.Resume, String.Format("Starting Point: Vint=%4.2f, Vtune=%4.2f", LoopIntegratorVoltage, TuneVoltage));

			DisableSSM();

			double dX, dVint;
			int iStart;
			int dX_Int;

			// Programming the FracN sweep info yields the segment's start frequency, whose bus
			// value feeds the slope-and-offset starting point.
			FracNSweepInfo fracNSweep = this.FracNSweepInfoHelper(loSegment.RefFreq);
			this.ProgramFracNSweepInfo(fracNSweep, loSegment);

			uint iFreqBus = (uint)this.FreqBus(fracNSweep.Start);

			nf = fracNSweep.Start.NF;

			double dSlope = 0.0;
			double dOffset = 0.0;
			FindSlopeAndOffset(loSegment.RefSelect, loSegment.LOBand, ref dSlope, ref dOffset);

			if (useSlopeAndOffset)
			{
				// The starting DAC value is slope × freqBus / 2048 + offset, with integer division
				// after the cast. Example: slope 3.0 and bus 40000 give 120000 / 2048 = 58, plus
				// an offset of 1000 makes 1058.
				m_iPretuneOffset = ((int)(dSlope * iFreqBus) / 2048) + (int)dOffset;
				iStart = m_iPretuneOffset;
			}
			else
				iStart = iStartPretune;

			// This write can throw if the tune voltage stays far from VtuneTarget.
			this.DirectSetPretuneDAC(100);

			if (pretuneOnly)
				return;

			dVint = LoopIntegratorVoltage - loopIntegratorVoltageOffset;

			PhysicsTrace.Trace(TraceEventType.Resume, String.Format("  DAC=%d, VintErr=%4.2f, Vtune=%4.2f", m_iPretuneOffset, dVint, TuneVoltage));

			// Each pass moves the DAC by a gain of 30, 20 or 10 counts per volt, chosen by the
			// size of the error, and a step of at least one count. Example: an error of 0.5 V uses
			// gain 20 and steps 10 counts; 0.08 V gives 0.8, which truncates to 0 and is forced to
			// 1.
			while (Math.Abs(dVint) > 0.05)
			{
				if (Math.Abs(dVint) > 0.75)
					dX = 30;
				else if (Math.Abs(dVint) > 0.15)
					dX = 20;
				else
					dX = 10;

				dX_Int = (int)(dVint * dX);

				if (dX_Int == 0)
				{
					if (dVint < 0)
						dX_Int = (int)(-1);
					else
						dX_Int = (int)(1);
				}

				// A positive integrator error lowers the DAC value, a negative one raises it.
				m_iPretuneOffset = m_iPretuneOffset - dX_Int;

				if (m_iPretuneOffset < 0)
					throw new Exception("Pretune Offset < 0");

				if (m_iPretuneOffset > 16383)
					throw new Exception("Pretune Offset > 16383");

				if (Math.Abs(m_iPretuneOffset - iStart) > iRange)
					throw new Exception("PretuneOffset is larger than the specified range");

				// Each step goes through DirectSetPretuneDAC, so every new value is also checked
				// against the tune voltage target.
				DirectSetPretuneDAC(100);

				dVint = LoopIntegratorVoltage - loopIntegratorVoltageOffset;

				PhysicsTrace.Trace(TraceEventType.Resume, String.Format("  DAC=%d, VintErr=%4.2f, dX=%4.2f", m_iPretuneOffset, dVint, dX));
			}

			double adj = 0;
			double[] m_VintSample = new double[numAvg];
			uint PLPFSaved = 0;

			// make final timelocked measurment of Vint after lowering the PLPF
			LoopCtrlPLPF.Get(ref PLPFSaved);	// save PLPF
			// The loop filter setting is saved, set to 2 and strobed in for the averaged reading,
			// then restored and strobed again.
			LoopCtrlPLPF.Set(2);				// lower PLPF
			this.StrobeLatch.Set(STROBE_SCL_SCD_LATCH);	// strobe latch to assert PLPF stored value
			DirectSetPretuneDACWait();

			// numAvg readings, each less the offset, are averaged.
			for (int i = 0; i < numAvg; i++)
			{
				m_VintSample[i] = LoopIntegratorVoltage - loopIntegratorVoltageOffset;
				adj += m_VintSample[i];
			}

			dVint = adj / numAvg;

			// The final correction is the average error times 86.344251, truncated. Example: 0.02
			// V gives 1.73, so m_iPretuneOffset drops by 1. The corrected value is only stored in
			// m_iPretuneOffset.
			int dXfinal = (int)(dVint * 86.344251);

			m_iPretuneOffset -= dXfinal;

			LoopCtrlPLPF.Set(PLPFSaved);	            // restore PLPF
			this.StrobeLatch.Set(STROBE_SCL_SCD_LATCH);	// strobe latch to assert PLPF stored value

			PhysicsTrace.Trace(TraceEventType.Resume,
				String.Format("Final DAC=%d, finalAdj=%d, Vtune=%4.2f", m_iPretuneOffset, dXfinal, TuneVoltage));
		}

		/// <summary>
		/// A shorter variant: tolerance 0.1 V, no averaged final correction, no pretuneOnly exit.
		/// It returns the frequency bus of the start through iFreqBus.
		/// </summary>
		public void ZeroIntegratorVoltage(LODataAcqSegment loSegment, int iRange, ref int iFreqBus,
			bool useSlopeAndOffset, int iStartPretune, double loopIntegratorVoltageOffset)
		{
			PhysicsTrace.Trace(TraceEventType.Resume, "ZeroIntegratorVoltage Start");
			PhysicsTrace.Trace(TraceEventType.Resume, String.Format("Vint=%4.2f, Vtune=%4.2f", LoopIntegratorVoltage, TuneVoltage));

			DisableSSM();

			double dX, dVint;
			int iStart;
			int dX_Int;

			FracNSweepInfo fracNSweep = FracNSweepInfoHelper(loSegment.RefFreq);
			ProgramFracNSweepInfo(fracNSweep, loSegment);
			iFreqBus = this.FreqBus(fracNSweep.Start);

			double dSlope = 0.0;
			double dOffset = 0.0;
			FindSlopeAndOffset(loSegment.RefSelect, loSegment.LOBand, ref dSlope, ref dOffset);

			if (useSlopeAndOffset)
			{
				m_iPretuneOffset = ((int)(dSlope * iFreqBus) / 2048) + (int)dOffset;
				iStart = m_iPretuneOffset;
			}
			else
				iStart = iStartPretune;

			DirectSetPretuneDAC(100);

			dVint = LoopIntegratorVoltage;

			PhysicsTrace.Trace(TraceEventType.Information, String.Format("DAC=%d ,Vint=%4.2f, Vtune=%4.2f",
				m_iPretuneOffset, dVint, TuneVoltage));

			dVint = dVint - loopIntegratorVoltageOffset;

			// The stepping rules and limits are the same as in the first overload.
			while (Math.Abs(dVint) > 0.1)
			{
				if (Math.Abs(dVint) > 0.75)
					dX = 30;
				else if (Math.Abs(dVint) > 0.15)
					dX = 20;
				else
					dX = 10;

				dX_Int = (int)(dVint * dX);

				if (dX_Int == 0)
				{
					if (dVint < 0)
						dX_Int = (int)(-1);
					else
						dX_Int = (int)(1);
				}

				m_iPretuneOffset = m_iPretuneOffset - dX_Int;

				if (m_iPretuneOffset < 0)
					throw new Exception("Pretune Offset < 0");

				if (m_iPretuneOffset > 16383)
					throw new Exception("Pretune Offset > 16383");

				if (Math.Abs(m_iPretuneOffset - iStart) > iRange)
					throw new Exception("PretuneOffset is larger than the specified range");

				DirectSetPretuneDAC(100);

				dVint = LoopIntegratorVoltage - loopIntegratorVoltageOffset;

				PhysicsTrace.Trace(TraceEventType.Resume, String.Format("DAC=%d ,Vint=%4.2f,dX=%4.2f",
					m_iPretuneOffset, dVint, dX));
			}

			PhysicsTrace.Trace(TraceEventType.Resume,
				String.Format("Final DAC=%d ,Vint=%4.2f, Vtune=%4.2f", m_iPretuneOffset, LoopIntegratorVoltage, TuneVoltage));
		}

		/// <summary>
		/// Acts only when SSM is currently disabled (latch value not 0). It arms lock error and
		/// fail to lock unless unlock reporting is suppressed, and disarms all sources otherwise,
		/// before clearing the latch and syncing the bus.
		/// </summary>
		public override void EnableSSM()
		{
			if (ControlSSM.Value != 0)
			{
				PhysicsTrace.Trace(TraceEventType.Resume, "Enable SSM");
				if (!SuppressUnlockReporting)
					InterruptEnableMask = LOInterrupts.LockErrorTrue | LOInterrupts.FailToLockErrorTrue;
				else
					InterruptEnableMask = 0;

				ControlSSM.Set(0);
				if (m_BusCtrl != null)
					m_BusCtrl.SyncIo();
			}
		}

		/// <summary>
		/// Acts only when SSM is not already disabled, then syncs the bus so the write reaches
		/// hardware before any later latch writes.
		/// </summary>
		public override void DisableSSM()
		{
			if (ControlSSM.Value != 1)
			{
				PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");

				ControlSSM.Set(1);
				m_BusCtrl.SyncIo();
			}
		}

		/// <summary>
		/// SSM is disabled first; then the FracN goes to the default start value plus one and the
		/// controller counter to the default value, matching what InitializeFullSweep leaves.
		/// </summary>
		public override void ResetStartCounter()
		{
			if (this.StartCounterNeedsReset)
			{
				DisableSSM();
				m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
				StartCountLatch.Set(m_DefaultStartCounterValue);
				StrobeLatch.Set(STROBE_START_COUNTER);
				m_BusCtrl.SyncIo();
			}
		}

		/// <summary>
		/// Writes a fixed pretune offset directly, with no voltage check and without changing
		/// m_iPretuneOffset.
		/// </summary>
		public void TestOffset()
		{
			DisableSSM();

			if (ControlPretuneMltReset.Value != 1)
				ControlPretuneMltReset.Set(1);

			PretuneOffsetLatch.Set(1219);
			StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
		}

		/// <summary>
		/// Applies and programs every LO segment of every sweep segment, then starts the controller
		/// at its default counter. A failed attempt is retried up to three times when unlock
		/// reporting is on, and tried once when it is suppressed.
		/// </summary>
		public override void InitializeFullSweep(SweepSegmentInfo[] segments)
		{
			bool bLocked = false;
			int numTries = 0;
			int maxTries;
			if (this.SuppressUnlockReporting)
				maxTries = 1;
			else
				maxTries = 3;

			PhysicsTrace.Trace(TraceEventType.Resume, "VCOSynthesizer::InitializeFullSweep");

			while ((bLocked == false) && (numTries < maxTries))
			{
				try
				{
					// Each attempt starts from a known state: buffer queue off, unlock report
					// cleared, MLT reset off, and every interrupt disabled and cleared.
					m_BusCtrl.DisableBufferQueue();
					ReportClearUnlock();

					ControlPretuneMltReset.Set(0);

					InterruptEnableMask = 0;
					InterruptClear = 0;

					ArrayList loSegmentList = new ArrayList();

					for (int i = 0; i < segments.Length; i++)
					{
						SweepSegmentInfo segment = segments[i];

						for (int j = 0; j < segment.LOSegments.Count; j++)
						{
							LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[j];

							// Every LO segment, transitions included, is applied again before the
							// flattened array is built.
							loSegment.Apply();
							loSegmentList.Add(loSegment);
						}
					}

					// take over making and sending loSegmentArray
					LODataAcqSegment[] loSegmentArray = (LODataAcqSegment[])(loSegmentList.ToArray(typeof(LODataAcqSegment)));

					DisableSSM();
					ControlFastLock = 1;

					// Any exception from programming, including a lock-wait failure, counts as one
					// failed attempt.
					ProgramLOController(loSegmentArray);
					// m_LOSegments keeps the programmed list for the interrupt handler's segment
					// dump.
					m_LOSegments = loSegmentArray;

					// Fast lock stays on from before programming until the start counter is loaded
					// and strobed.
					m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
					StartCountLatch.Set(m_DefaultStartCounterValue);
					StrobeLatch.Set(STROBE_START_COUNTER);
					ControlFastLock = 0;

					// A 500 µs wait after releasing fast lock ends each successful attempt.
					SystemTimer.Tarry(500E-6);

					bLocked = true;
				}
				catch (Exception)
				{
					numTries++;
				}
				finally
				{
					// The buffer queue is turned off and the bus synced after every attempt,
					// whether it passed or failed.
					m_BusCtrl.DisableBufferQueue();
					m_BusCtrl.SyncIo();
				}
			} // while

			// When reporting is suppressed, the failure is silent and the caller gets no
			// exception.
			if (bLocked == false && this.SuppressUnlockReporting == false)
				throw new Exception("LO Unlock");
		}

		/// <summary>
		/// Programs only the first LO segment: FracN sweep, pretune slope and offset, and loop
		/// band, then strobes the latches and writes the segment. There is no lock wait and no SSM
		/// change.
		/// </summary>
		public virtual void InitializeFullSweepFast(SweepSegmentInfo[] segments)
		{
			ArrayList loSegmentList = new ArrayList();

			for (int i = 0; i < segments.Length; i++)
			{
				SweepSegmentInfo segment = segments[i];

				for (int j = 0; j < segment.LOSegments.Count; j++)
				{
					LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[j];

					loSegment.Apply();
					loSegmentList.Add(loSegment);
				}
			}

			// take over making and sending loSegmentArray
			LODataAcqSegment[] loSegmentArray = (LODataAcqSegment[])(loSegmentList.ToArray(typeof(LODataAcqSegment)));

			LODataAcqSegment loSegment0 = loSegmentArray[0];

			FracNSweepInfo sweepInfo = FracNSweepInfoHelper(loSegment0.RefFreq);
			this.ProgramFracNSweepInfo(sweepInfo, loSegment0);

			m_FracN.SetupSweep(sweepInfo);

			double m = 0.0;
			double b = 0.0;
			FindSlopeAndOffset(loSegment0.RefSelect, loSegment0.LOBand, ref m, ref b);

			// A negative offset is wrapped to 16 bits, as in the PretuneOffset setter.
			int offset = (int)b;
			int slope = (int)m;

			if (offset < 0)
				offset = 65536 + offset;

			PretuneSlopeLatch.Set(slope);
			PretuneOffsetLatch.Set(offset);
			LoopCtrlBand.Set(LoopControlBand(loSegment0));
			loSegment0.LoopControlBandWidth = LoopControlBandWidth(loSegment0);

			// SCD latch comes before RAM write, so the segment is stored with the values just
			// staged.
			StrobeLatch.Set(STROBE_SCL_SCD_LATCH);

			StrobeLatch.Set(STROBE_SCL_RAM_WRITE);
		}

		/// <summary>
		/// Loads the given counter, strobes the start counter and then reads that segment back from
		/// controller memory.
		/// </summary>
		public void RetrieveSegment(int index)
		{
			StartCountLatch.Set(index);
			StrobeLatch.Set(STROBE_START_COUNTER);
			StrobeLatch.Set(STROBE_SCL_RAM_READ);
		}

		/// <summary>
		/// Writes each LO segment into controller memory in order. For each one it programs
		/// pretune, timing, loop and segment-control latches, then strobes SCD latch and RAM write.
		/// Afterwards it rewinds to segment 0, sets up the FracN, waits for lock unless reporting
		/// is suppressed, and hands all FracN sweeps over.
		/// </summary>
		public virtual void ProgramLOController(LODataAcqSegment[] loSegments)
		{
			int sigDitherRun = 0;

			//stop the counter triggered start by making sure ssm is disabled
			DisableSSM();

			// The counter is set to 0 so the first RAM write stores segment 0.
			StartCountLatch.Set(0);
			StrobeLatch.Set(STROBE_START_COUNTER);

			// Gate mode follows the instance's gating, but any hardware-list segment below forces
			// it back to 0.
			if (GateMethod == GateMethod.Gated)
			{
				GateMode.Set(1);
			}
			else
			{
				GateMode.Set(0);
			}

			// The array arrives empty; each entry is filled by FracNSweepInfoHelper in the loop.
			FracNSweepInfo[] fracNSweepArray = FracNSweepInfoArr(loSegments.Length);

			LODataAcqSegment previousLoSegment = null;
			for (int i = 0; i < loSegments.Length; i++)
			{
				LODataAcqSegment currentLoSegment = loSegments[i];
				bool noNext = i == loSegments.Length - 1;

				if (currentLoSegment.HwAccListSweep)
					this.GateMode.Set(0);

				fracNSweepArray[i] = FracNSweepInfoHelper(currentLoSegment.RefFreq);
				ProgramFracNSweepInfo(fracNSweepArray[i], currentLoSegment);

				// The FracN sweep is set up again whenever a segment starts at a higher VCO
				// frequency than the one before it.
				if (i > 0 && previousLoSegment.Start.VCOFreq < currentLoSegment.Start.VCOFreq)
					m_FracN.SetupSweep(fracNSweepArray[i]);

                SegmentControl segCtrl = new SegmentControl();

				// calculate slopes and offsets to the pretune equation based on finding the 
				// desired dac from a dac measurement or cal file

				double m = 0.0;
				double b = 0.0;
				FindSlopeAndOffset(currentLoSegment.RefSelect, currentLoSegment.LOBand, ref m, ref b);

				int offset;
				int slope;

				// check for zero span, if so then use dac offset at middle of buckets and set slope to zero
				double nfWidth = Math.Abs(
					currentLoSegment.Stop.VCOFreq - currentLoSegment.Start.VCOFreq);

				// A narrow sweep, below 12.5 MHz wide, not zero wide and slower than 6.25e9 Hz/s,
				// gets a fixed DAC value at its midpoint and zero slope; any other span uses the
				// calibrated slope and offset.
				if (nfWidth < 12500000 && nfWidth > 0 && nfWidth / currentLoSegment.SweepTime < 6.25e9)
				{
					int f1 = this.FreqBus(fracNSweepArray[i].Start); 
					int f2 = this.FreqBus(fracNSweepArray[i].Stop);
					// Example: bus values 1000 and 1100 give a midpoint of 1050; a slope of 2 and
					// offset of 100 give 2100 / 2048 = 1, plus 100, so 101.
					int f = f1 + (f2 - f1)/2; // middle frequency bus

					offset = (int)(m * f) / 2048 + (int)b; // DAC ouput for middle frequency
					slope = 0;
				}
				else
				{
					offset = (int)b;
					slope = (int)m;
				}

				if (offset < 0)
					offset = 65536 + offset;

				// Ten loop time constants by default; the EXT product family uses
				// m_nTimeConstantsForEXT (1) for fast-lock segments.
				int numCycles = 10; // 10 time cosntants is a lock

				if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0
					&& currentLoSegment.FastLockEnable)
				{
					numCycles = this.m_nTimeConstantsForEXT;
				}


				// calculate and apply cycle slip timeout
				double cycleSlipTimeout;

				// Example: with 10 cycles, the low sweep time and low power modes get 10 / 10000 =
				// 1 ms, which is 10000 counts at 100 ns. Phase noise and spurious get 10 / 63000 ≈
				// 158.7 µs, which is 1587 counts. Any other mode throws.
				if (currentLoSegment.LOMode == LOMode.LowSweepTime 
					||currentLoSegment.LOMode == LOMode.LowPower)
				{
					cycleSlipTimeout = numCycles / 10000.0;
				}
				else if (currentLoSegment.LOMode == LOMode.Phasenoise
					|| currentLoSegment.LOMode == LOMode.Spurious)
				{
					cycleSlipTimeout = numCycles / 63000.0;
				}
				else
				{
					throw new Exception("Invalid LO Mode");
				}

				CycleSlipTimerCountLatch.Set((int)(cycleSlipTimeout / 100e-9));

				PretuneSlopeLatch.Set(slope);
				PretuneOffsetLatch.Set(offset);
				LoopCtrlBand.Set(LoopControlBand(currentLoSegment));
				currentLoSegment.LoopControlBandWidth = LoopControlBandWidth(currentLoSegment);

				// The dither order is taken from the first data acquisition segment: the degraded
				// order when its loop bandwidth value is 1, the normal order otherwise.
				if (currentLoSegment.SegmentType == SegmentType.DataAcq && sigDitherRun == 0)
				{
					if (currentLoSegment.LoopControlBandWidth == 1)
					{
						sigDitherRun = m_VCOSigmaDeltaOrderDegrade;
					}
					else
					{
						sigDitherRun = m_VCOSigmaDeltaOrder;
					}
				}
                
				// Delay compensation applies only to swept segments with a nonzero slope. A result
				// of −1 widens the loop band and retries, so an override must stop returning −1 at
				// some point; the base hook returns 0 at once.
				if (currentLoSegment.ApplyDelayCompensation
					&& currentLoSegment.SweepMode == LOSweepMode.Swept
					&& slope != 0) // Zero Span
				{
					int delayCompResult;
					do
					{
						delayCompResult = ComputeDelayCompensation(m, currentLoSegment);
						if (delayCompResult == -1) // error in comp
						{
							currentLoSegment.LoopControlBandWidth =
								IncrementLoopControlBand(currentLoSegment);
						}
					} while (delayCompResult == -1);

					DelayCompensationLatch.Set(delayCompResult);
					segCtrl.GatedSwpstatusEnable = (ushort)1;
				}
				else
				{
					// 2048 is written whenever no compensation is computed.
					DelayCompensationLatch.Set(2048);
					segCtrl.GatedSwpstatusEnable = (ushort)0;
				}

				LoopCtrlPLPF.Set(currentLoSegment.LoopControlBandWidth);

				LoopCtrlPllShortN.Set(1);
				LoopCtrlWideBw.Set(0);
				// Skip-internal-sweep latches are optional and are written only when they exist
				// and are bound.
				if (LoopCtrlSkipIntSwp != null && LoopCtrlSkipIntSwp.Bound)
				{
					this.LoopCtrlSkipIntSwp.Set((currentLoSegment.SkipIntSwpCount == 0) ? 0 : 1);
				}
				if (SkipIntSwpCount != null && SkipIntSwpCount.Bound)
				{
					this.SkipIntSwpCount.Set(currentLoSegment.SkipIntSwpCount);
				}
				LoopGainControlLatch.Set(LoopGain(currentLoSegment));

				PostSweepDelayCounterLatch.Set(currentLoSegment.PostSweepDelay);
				// The latch receives StepRateCount minus one, so a count of 1 writes 0.
				StepRateCountLatch.Set(currentLoSegment.StepRateCount - 1u);
				StepStrobeCountLatch.Set(currentLoSegment.StepStrobeCount);

				// Step counts go out only for tune, zero span, stepped or gated segments. Gated
				// software data segments get 0 for tracking-generator or stepped-preselector work,
				// and the largest 32-bit count for a backup time of zero or more or a video gate.
				if ((currentLoSegment.SweepMode & LOSweepMode.Tune) != 0 ||
					(currentLoSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ||
					currentLoSegment.SweepMode == LOSweepMode.Stepped ||
					this.GateMethod == GateMethod.Gated)
				{
					ulong stepCount = 0;

					if (this.GateMethod != GateMethod.Gated || (this.GateMethod == GateMethod.Gated
						&& currentLoSegment.SegmentType == SegmentType.Transition
						&& currentLoSegment.HwAccListSweep))
					{
						stepCount = currentLoSegment.StepCount;
					}
					else if (currentLoSegment.TGState || currentLoSegment.RFPreselStepMode)
					{
						stepCount = 0;
					}
					else if (this.GateMethod == GateMethod.Gated)
					{
						if (currentLoSegment.GatedBackupTime >= 0.0
							|| currentLoSegment.GateType == GateType.Video)
						{
							stepCount = (ulong)(uint.MaxValue);
						}
					}

					// The count is split into a low 16-bit word and the bits above it. Example:
					// uint.MaxValue writes 0xFFFF to the low latch and 0xFFFF to the MSB latch.
					StepCountLatch.Set(stepCount & 0xFFFF);
					StepCountMSBLatch.Set(stepCount >> 16);
				}

				// Mode 6 is tune or zero span, with pretune held for tuned software segments; 2 is
				// stepped; swept is 0, or 2 with pretune held for keyed software gates that are
				// short or used with the tracking generator or stepped preselector.
				if ((currentLoSegment.SweepMode & LOSweepMode.Tune) != 0)
				{
					segCtrl.Mode = 6;
					if (!currentLoSegment.HwAccListSweep)
						segCtrl.HoldPretune = 1;
				}
				else if ((currentLoSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
				{
					segCtrl.Mode = 6;
				}
				else if (currentLoSegment.SweepMode == LOSweepMode.Stepped)
				{
					segCtrl.Mode = 2;
				}
				else if (currentLoSegment.SweepMode == LOSweepMode.Swept)
				{
					if (this.GateMethod == GateMethod.Gated
						&& currentLoSegment.GateType == GateType.Keyed)
					{
						if (!currentLoSegment.HwAccListSweep
							&& (currentLoSegment.TGState
							|| currentLoSegment.GateLengthUISecs < currentLoSegment.ShortGateLengthSwitchPoint
							|| currentLoSegment.RFPreselStepMode))
						{
							segCtrl.HoldPretune = 1;
							segCtrl.Mode = 2;
						}
						else
						{
							segCtrl.Mode = 0;
						}
					}
					else // regular swept segment
					{
						segCtrl.Mode = 0;
					}
				}
				else
				{
					throw new Exception("Invalid sweep mode");
				}

				// Bit 0 of Mode marks the last segment in controller memory.
				if (noNext)
				{
					segCtrl.Mode |= 1; // set last bit in mode
				}

				// Sync is two bits: 0 for none, both set for any other setting.
				if (currentLoSegment.Sync == HADS.Sync.None)
				{
					segCtrl.Sync = 0;
				}
				else
				{
					segCtrl.Sync = 3;
				}

				// Gated software segments hold pretune and save their FracN steps for
				// SoftwareGateControlBackupStep. With several such segments, the last one's steps
				// are kept.
				if (this.GateMethod == GateMethod.Gated && !currentLoSegment.HwAccListSweep)
				{
					segCtrl.HoldPretune = 1;
					m_DataAcqStep = (NFDeltaInfo)fracNSweepArray[i].Step;
					m_GateBackupStep = (NFDeltaInfo)fracNSweepArray[i].GateBackupStep;
				}

				segCtrl.LOReadyEnable = (ushort)(currentLoSegment.LOReadyEnable ? 1 : 0);
				segCtrl.SetSampleAndHold = 0;
				segCtrl.ErrorMode = (ushort)currentLoSegment.LOSegmentErrorMode;
				segCtrl.RefSelect = (ushort)currentLoSegment.RefSelect;
				segCtrl.PretuneEnable = 1;
				segCtrl.ExtendLOReady = (ushort)(currentLoSegment.ExtendLOReady ? 1 : 0);
				segCtrl.FastLockEnable = (ushort)(currentLoSegment.FastLockEnable ? 1 : 0);

				SegmentControlLatch.Set(segCtrl.LatchValue);

				// The load time becomes 50 MHz counts, rounded up, in a 16-bit value, so times up
				// to 65535 counts (about 1.31 ms) fit. Example: 300 µs gives 15000.
				this.LoadTimerCountLatch.Set((ushort)Math.Ceiling(currentLoSegment.LoadTimer * LoadTimerClockRate));

				// In sweep accuracy mode, software tune and zero-span segments wait at least as
				// long as the cycle-slip timeout before sweeping; a longer delay already set is
				// kept.
				if (this.SweepAccuracyMode && !currentLoSegment.HwAccListSweep)
				{
					if ((currentLoSegment.SweepMode & LOSweepMode.ZeroSpan) != 0
						|| (currentLoSegment.SweepMode & LOSweepMode.Tune) != 0)
					{
						uint mulK = (uint)(cycleSlipTimeout / 100e-9);
						if (mulK > currentLoSegment.SweepDelay)
							currentLoSegment.SweepDelay = mulK;
					}
				}

				this.SweepDelayCounterLatch.Set(currentLoSegment.SweepDelay);
				// The prescaler hook does nothing here; the cast requires every segment to be a
				// VCOSynthLODataAcqSegment.
				this.SetPrescaler((VCOSynthLODataAcqSegment)currentLoSegment);

				// SCD latch asserts the staged values and RAM write stores them as this segment;
				// the order of these two strobes must stay as written.
				StrobeLatch.Set(STROBE_SCL_SCD_LATCH);
				StrobeLatch.Set(STROBE_SCL_RAM_WRITE);

				previousLoSegment = currentLoSegment;
			}

			m_FracN.DitherRun = sigDitherRun;

			//
			// initialize loSweepStart counter to 0
			// isn't needed but added for completeness.
			//
			StartCountLatch.Set(0);
			StrobeLatch.Set(STROBE_START_COUNTER);
			// After the counter goes back to 0, the RAM read loads segment 0 into the latches so
			// the sweep begins from the first segment.
			StrobeLatch.Set(STROBE_SCL_RAM_READ);
			m_FracN.SetupSweep(fracNSweepArray[0]);

			// The lock wait is skipped while reporting is suppressed; otherwise a timeout throws,
			// and InitializeFullSweep counts that as a failed try.
			if (!SuppressUnlockReporting && !WaitForLock())
				throw new Exception("LO Unlock");

			m_FracN.InitializeFullSweep(fracNSweepArray);
		}

		/// <summary>
		/// Finds a working FracN reference phase by stepping the phase and watching bit 14 of the
		/// debug readback. It records the first rising edge and then a falling edge, each confirmed
		/// by ten more samples at the same level, and sets the phase to the midpoint of the two.
		/// </summary>
		public virtual void CalculateFNPhaseShift()
		{
			int cntHigh = 0;
			int cntLow = 0;
			int bit = 0;
			int stepPhase = 1;
			int phaseRise = 0;
			int phaseFall = 0;
			int phasePrev = 0;
			int highTune = 0;
			int phase = 0;

			SpecifyLOFreqs = true;
			// The LO is tuned to 9 GHz on LO band 3 with reference 0 in phase-noise mode, with
			// LO-frequency mode left on, and given 50 ms to settle.
			Tune(9e9, 3, 0, LOMode.Phasenoise);
			m_BusCtrl.SyncIo();

			Thread.Sleep(50);

			// Automatic phase shifting is turned off so FNRefPhaseShift takes effect directly.
			AutoFNRefPhaseShift.Set(0);
			m_FracN.DitherRun = m_VCOSigmaDeltaOrder;

			phase = -stepPhase;
			Debug.Set(20);
			phase = -stepPhase;

			bool seenRise = false;
			bool seenFall = false;

			do
			{
				// The phase steps by one from 0 and is written modulo 256, with 1 ms between
				// writes. The loop ends once a falling edge is confirmed or the phase reaches 511.
				phase += stepPhase;

				FNRefPhaseShift.Set(phase % 256);

				m_BusCtrl.SyncIo();

				SystemTimer.Tarry(1e-3);

				ulong refTune = DebugRead.Value;

				// Bit 14 (0x4000) of the readback is the level being tracked.
				if ((refTune & 0x4000) != 0)
					bit = 1;
				else
					bit = 0;

				// The sample at phase 0 only sets the starting level.
				if (phase == 0)
					highTune = bit;
				else
				{
					// A pending edge needs ten more samples at its new level; a sample at the old
					// level cancels it and clears the recorded phase.
					if (cntHigh > 0)
					{
						if (bit == 1)
							cntHigh--;
						else
						{
							cntHigh = 0;
							phaseRise = 0;
						}
					}

					if (cntLow > 0)
					{
						if (bit == 0)
							cntLow--;
						else
						{
							cntLow = 0;
							phaseFall = 0;
						}
					}

					// A rise is recorded only before a confirmed rise. A fall is recorded only
					// after a rise and when no fall confirmation is running.
					if (bit != highTune)
					{
						if (bit == 1 && !seenRise)
						{
							if (phaseRise == 0)
							{
								phaseRise = phase;
								cntHigh = 10;
							}
						}
						else
						{
							if (bit == 0 && !seenFall)
							{
								if (phaseFall == 0 && phaseRise > 0 && cntLow == 0)
								{
									phaseFall = phase;
									cntLow = 10;
								}
							}
						}
					}

					seenRise = (phaseRise > 0 && cntHigh == 0);
					seenFall = (phaseFall > 0 && cntLow == 0);

					highTune = bit;

					PhysicsTrace.Trace(TraceEventType.Information,
						String.Format("Phase=%d, PhaseDiff=%d, PhaseRise=%d, PhaseFall=%d,",
						phase, bit, phaseRise, phaseFall));
				}
			} while (phase < 511 && !seenFall);

			// Only the case where no edge was found at all throws; a rise without a fall still
			// produces a result.
			if (phaseRise == 0 && phaseFall == 0)
				throw new Exception("Invalid Phase Shift alignment");

			// Example: a rise at 40 and fall at 170 give 40 + 65 = 105; a rise at 200 and fall at
			// 330 give 265, which is 9 after the modulo.
			int phaseOpt = phaseRise + (phaseFall - phaseRise) / 2;

			phaseOpt %= 256;
			FNRefPhaseShift.Set(phaseOpt);

			PhysicsTrace.Trace(TraceEventType.Error,
				String.Format("nPhaseStep=%d, PhaseRise=%d, PhaseFall=%d, PhaseOpt=%d\n\n",
				stepPhase, phaseRise, phaseFall, phaseOpt));

			m_FracN.DitherRun = m_VCOSigmaDeltaOrder;
		}

		/// <summary>
		/// Polls cycle-slip status every 50 µs for up to 10000 polls (about 0.5 s plus bus time).
		/// It reports an unlock and returns false when the status stays nonzero.
		/// </summary>
		public virtual bool WaitForLock()
		{
            int timeout = 0;
				
            while (StatusCycleSlip.Value != 0)
            {
                if (timeout++ < 10000)
                {
                    SystemTimer.Tarry(50E-6);
                }
                else
                {
                    this.ReportUnlock();
                    return false;
                }
            }

            return true;
		}

		/// <summary>
		/// Chooses the instance tables, in this order: LO-frequency tables, external mixing tables,
		/// preselector-step tables, regular IF tables. An unknown IF is traced and replaced with
		/// the narrow IF. External mixing without a mixer table leaves the previous tables in
		/// place.
		/// </summary>
		protected override void BindDataTables()
		{
			if (SpecifyLOFreqs)
			{
				m_bandBreakHt = sm_LOBandBreaksHt;
				m_InternalHt = sm_SynthFactorsLOFreqHt;
			}
			else if (ExternalMixingEnabled)
			{
				Synthesizer.ExtMixBandInfo mixInfo =
					RetrieveMixerBandTable(ExternalMixerSetup, CurrentIFreq, ReverseMixingMode);
				if (mixInfo != null)
				{
					m_ExtMixBandInfo = mixInfo;
					m_bandBreakHt = m_ExtMixBandInfo.FreqBandInfo;
					m_InternalHt = m_ExtMixBandInfo.IntTableInfo;
				}
			}
			else if (PSFreqsInEffect)
			{
				if (NarrowBandIFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_NarrowBandBreaksWithPSHt;
				}
				else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_40MHzIFBWBandBreaksWithPSHt;
				}
				else
				{
					PhysicsTrace.Trace(TraceEventType.Error,
						String.Format("VCOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));
					m_CurrentIFreq = NarrowBandIFreq;
					m_bandBreakHt = sm_NarrowBandBreaksWithPSHt;
				}

				m_InternalHt = sm_SynthFactorsWithPSHt;
			}
			else // regular full sweep
			{
				if (NarrowBandIFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_NarrowBandBreaksHt;
				}
				else if (FortyMHzIFBWIFFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_40MHzIFBWBandBreaksHt;
				}
				else if (WideBandIFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_WideBandBreaksHt;
				}
				else if (UltraWideBandIFreq == m_CurrentIFreq)
				{
					m_bandBreakHt = sm_UltraWideBandBreaksHt;
				}
				else
				{
					PhysicsTrace.Trace(TraceEventType.Critical,
						String.Format("VCOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));
					m_CurrentIFreq = NarrowBandIFreq;
					m_bandBreakHt = sm_NarrowBandBreaksHt;
				}

				m_InternalHt = sm_SynthFactorsHt;
			}
		}

		/// <summary>
		/// Scans rows "0" upward and returns the first row index whose RFBand matches, or −1.
		/// Example: RF bands 0, 0, 1, 1, 1 give 2 for band 1.
		/// </summary>
		protected override int FirstIndexForRFBand(int rfBand)
		{
			int position = -1;

			for (int indx = 0; indx < m_InternalHt.Count; indx++)
			{
				Synthesizer.InternalTable it = (Synthesizer.InternalTable)m_InternalHt[indx.ToString()];

				if (rfBand == it.RFBand)
				{
					position = indx;
					break;
				}
			}

			return position;
		}

		/// <summary>
		/// Scans every row and keeps the last match, or −1; for the example above, band 1 gives 4.
		/// </summary>
		protected override int LastIndexForRFBand(int rfBand)
		{
			int position = -1;

			for (int indx = 0; indx < m_InternalHt.Count; indx++)
			{
				Synthesizer.InternalTable it = (Synthesizer.InternalTable)m_InternalHt[indx.ToString()];

				if (rfBand == it.RFBand)
				{
					position = indx;
				}
			}

			return position;
		}

		/// <summary>
		/// Same choice as BindDataTables without LO-frequency mode and without changing state. An
		/// unknown IF returns null in regular mode and the narrow table in preselector-step mode.
		/// </summary>
		protected override Hashtable BandBreaksHt(double IFFreq)
		{
			Hashtable hashtable = null;

			if (ExternalMixingEnabled)
			{
				if (m_ExtMixBandInfo != null)
				{
					hashtable = m_ExtMixBandInfo.FreqBandInfo;
				}
			}
			else if (PSFreqsInEffect)
			{
				if (NarrowBandIFreq == IFFreq)
				{
					hashtable = sm_NarrowBandBreaksWithPSHt;
				}
				else if (FortyMHzIFBWIFFreq == IFFreq)
				{
					hashtable = sm_40MHzIFBWBandBreaksWithPSHt;
				}
				else
				{
					hashtable = sm_NarrowBandBreaksWithPSHt;
				}
			}
			else
			{
				if (IFFreq == NarrowBandIFreq)
				{
					hashtable = sm_NarrowBandBreaksHt;
				}
				else if (IFFreq == FortyMHzIFBWIFFreq)
				{
					hashtable = sm_40MHzIFBWBandBreaksHt;
				}
				else if (IFFreq == WideBandIFreq)
				{
					hashtable = sm_WideBandBreaksHt;
				}
				else if (IFFreq == UltraWideBandIFreq)
				{
					hashtable = sm_UltraWideBandBreaksHt;
				}
			}

			return hashtable;
		}

		/// <summary>
		/// This hook gives derived classes time for the DAC to settle; here it returns at once.
		/// </summary>
		protected virtual void DirectSetPretuneDACWait()
		{
			// no-op always instant for VCOSynthesizer
		}

		/// <summary>
		/// A result of −1 makes ProgramLOController widen the loop band and call again; any other
		/// value goes to the delay compensation latch.
		/// </summary>
		protected virtual int ComputeDelayCompensation(double slope, LODataAcqSegment loSegment)
		{
			// no-op for VCOSynth always return 0
			return 0;
		}

		/// <summary>
		/// Under a band lock, without external mixing, this moves priority by one at two indexes.
		/// At the last index of the band below the locked one, a priority equal to the index is
		/// raised by one. At the last index of the locked band, a priority one below the index is
		/// lowered by one. Example with no offsets and BandLock 2: index 6 with priority 6 becomes
		/// 7, and index 9 with priority 8 becomes 7.
		/// </summary>
		protected override int SetPriority(int index, int priority)
		{
			int newPriority = priority;

			if (BandLock != -1 && !ExternalMixingEnabled)
			{
				int NullPathSynthIndexOffset = LONullingSupported ? 1 : 0;
				int PreselStepSynthIndexOffset = PSFreqsInEffect ? 16 : 0;

				if ((BandLock == 1 && index == 2 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
					(BandLock == 2 && index == 6 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
					(BandLock == 3 && index == 9 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
					(BandLock == 4 && index == 11 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
					(BandLock == 5 && index == 14 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
					(BandLock == 6 && index == 16 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
				{
					if (index == priority)
					{
						newPriority = priority + 1;
					}
				}
				else
				{
					if ((BandLock == 0 && index == 2 + NullPathSynthIndexOffset) ||
						(BandLock == 1 && index == 6 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
						(BandLock == 2 && index == 9 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
						(BandLock == 3 && index == 11 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
						(BandLock == 4 && index == 14 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset) ||
						(BandLock == 5 && index == 16 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset))
					{
						if (index == priority + 1)
						{
							newPriority = priority - 1;
						}
					}
				}
			}

			return newPriority;
		}

		/// <summary>
		/// Returns 200 MHz at the first index of locked band 1, 50 MHz at the first index of locked
		/// bands 2 to 6, and 0 otherwise. The same index offsets as MapLOBandToHarmonicBand apply.
		/// </summary>
		protected override double BandLockAdjustStartHz(int index)
		{
			double adjFreq = 0.0;

			if (BandLock != -1 && !ExternalMixingEnabled)
			{
				int NullPathSynthIndexOffset = LONullingSupported ? 1 : 0;
				int PreselStepSynthIndexOffset = PSFreqsInEffect ? 16 : 0;

				if (BandLock == 1 && index == 3 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset)
				{
					adjFreq = 200e6;
				}
				else if (BandLock == 2 && index == 7 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 3 && index == 10 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 4 && index == 12 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 5 && index == 15 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 6 && index == 17 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset)
				{
					adjFreq = 50e6;
				}
			}
			return adjFreq;
		}

		/// <summary>
		/// Returns 50 MHz at the last index of locked bands 0 to 5 and 0 otherwise.
		/// </summary>
		protected override double BandLockAdjustStopHz(int index)
		{
			double adjFreq = 0.0;

			if (BandLock != -1 && !ExternalMixingEnabled)
			{
				int NullPathSynthIndexOffset = LONullingSupported ? 1 : 0;
				int PreselStepSynthIndexOffset = PSFreqsInEffect ? 16 : 0;

				if (BandLock == 0 && index == 2 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 1 && index == 6 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 2 && index == 9 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 3 && index == 11 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 4 && index == 14 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset ||
					BandLock == 5 && index == 16 + NullPathSynthIndexOffset + PreselStepSynthIndexOffset)
				{
					adjFreq = 50e6;
				}
			}
			return adjFreq;
		}

		/// <summary>
		/// Returns 0 under external mixing; otherwise 700 MHz unless a later option test in the
		/// chain matches first, and the first match wins.
		/// </summary>
		protected override double ExtraReachForOption()
		{
			double extraReachHz = 0.0;

			if (!ExternalMixingEnabled)
			{
				extraReachHz = 700.0e6;

				PathModelOptions pathOptions = PathModelOptions.Instance;

				if (pathOptions.IsOption("526"))
				{
					extraReachHz = 700.0e6;
				}
				else if (pathOptions.IsOption("550"))
				{
					extraReachHz = 1200.0e6;
				}
				else if (pathOptions.IsOption("513") || pathOptions.IsOption("514"))
				{
					extraReachHz = 200.0e6;
				}
				else if (pathOptions.IsOption("508") || pathOptions.IsOption("503") || pathOptions.IsOption("504"))
				{
					extraReachHz = 100.0e6;
				}
			}

			return extraReachHz;
		}

		#region ExternalMixer

		//
		// BuildExternalMixingBandTable
		//
		// Build the BandBreaks for an External Mixing Sweep Setup.
		//
		// The LO Frequency Range limits the HwAccList Freq Sweep.  Excluded from SweepList are any LO freqs
		// outside of the limit.
		//
		// The LODoubler Max hardware limit is only applied if the segment start falls below this limit.
		//
		// The Min/Max_Freq take precedence over the values calculated from IF freq of the external mixer.
		//
		// priority order and number of Band Tables determined by number of MixerSetup defined in Mixer Setup File.
		//
		private readonly double[] SweptMinExtMixLOFreq = new double[] { 3.65e9, 4.525e9, 5.68e9, 7.2e9 };
		/// <summary>
		/// The swept tables cover LO bands 0 to 3; the doubler tables have three entries because a
		/// doubled LO uses bands 0 to 2 only.
		/// </summary>
		private readonly double[] SweptMaxExtMixLOFreq = new double[] { 4.625e9, 5.78e9, 7.3e9, 8.9e9 };

		private readonly double[] WaimeaDoublerMinExtMixLOFreq = new double[] { 3.9e9, 4.525e9, 5.68e9 };
		private readonly double[] WaimeaDoublerMaxExtMixLOFreq = new double[] { 4.625e9, 5.78e9, 7050e6 };

		/// <summary>
		/// Builds the band-break and internal-table rows for one mixer setup. Both are keyed by a
		/// running index that is also each row's priority. The method writes back MinFreq, MaxFreq,
		/// ClipMinFreq and ClipMaxFreq on the mixer setup.
		/// </summary>
		protected override ExtMixBandInfo BuildExternalMixerBandTable(DerivedMixerSetup mixerSetup,
			double ifFreq, bool reverseMixing)
		{
			double min, max, testMax;
			int lastBandTable_Band;

			int i = 0;

			ExtMixBandInfo extMixBandInfo = new ExtMixBandInfo();
			extMixBandInfo.IFreqInfo = ifFreq;
			extMixBandInfo.FreqBandInfo = new Hashtable();
			extMixBandInfo.IntTableInfo = new Hashtable();

			// Defaults are filled into the mixer setup before its arrays are read.
			GetDefaultedMixerSetup(mixerSetup);

			lastBandTable_Band = mixerSetup.NumBands - 1;

			double prevBandBreakLoFreqMax = 0.0;

			for (int bandTable_Band = 0; bandTable_Band <= lastBandTable_Band; bandTable_Band++)
			{
				// A harmonic of zero throws; reverse mixing negates it, and the doubler then
				// doubles it.
				int LoHarmonic = mixerSetup.Harmonic[bandTable_Band];

				if (LoHarmonic == 0)
				{
					throw new Exception("Invalid MixerSetup Harmonic");
				}

				if (reverseMixing)
				{
					LoHarmonic = 0 - LoHarmonic;
				}

				//  --- Doubler needs LO to be doubled also ---
				int NumLoBands;
				// A doubled LO runs over LO bands 0 to 2 with the doubler limits; otherwise bands
				// 0 to 3 with the swept limits, because the loop below includes NumLoBands.
				if (mixerSetup.LODoubler[bandTable_Band])
				{
					LoHarmonic = LoHarmonic * 2;
					NumLoBands = 2;
				}
				else
				{
					NumLoBands = 3;
				}
				
				for (int loBand = 0; loBand <= NumLoBands; loBand++)
				{
					if (mixerSetup.LODoubler[bandTable_Band])
					{
						// Each limit is the tighter of the user's filter limit and the hardware
						// table. A maximum of zero or less counts as unset.
						if (mixerSetup.LpfMinLoFreq[bandTable_Band] > WaimeaDoublerMinExtMixLOFreq[loBand])
						{
							min = mixerSetup.LpfMinLoFreq[bandTable_Band];
						}
						else
						{
							min = WaimeaDoublerMinExtMixLOFreq[loBand];
						}

						if (mixerSetup.LpfMaxLoFreq[bandTable_Band] > 0.0 && // factory default is -1.0 using Algo.Settings file
							mixerSetup.LpfMaxLoFreq[bandTable_Band] < WaimeaDoublerMaxExtMixLOFreq[loBand])
						{
							max = mixerSetup.LpfMaxLoFreq[bandTable_Band];
						}
						else
						{
							max = WaimeaDoublerMaxExtMixLOFreq[loBand];
						}
					}
					else
					{
						if (mixerSetup.LpfMinLoFreq[bandTable_Band] > SweptMinExtMixLOFreq[loBand])
						{
							min = mixerSetup.LpfMinLoFreq[bandTable_Band];
						}
						else
						{
							min = SweptMinExtMixLOFreq[loBand];
						}

						if (mixerSetup.LpfMaxLoFreq[bandTable_Band] > 0.0 && // factory default is -1.0 using Algo.Settings file
							mixerSetup.LpfMaxLoFreq[bandTable_Band] < SweptMaxExtMixLOFreq[loBand])
						{
							max = mixerSetup.LpfMaxLoFreq[bandTable_Band];
						}
						else
						{
							max = SweptMaxExtMixLOFreq[loBand];
						}
					}

					// Construct Band table for internal table.

					testMax = Math.Abs(extMixBandInfo.IFreqInfo - Math.Abs(LoHarmonic) * max);

					// A row is made only when the far edge passes MinFreq. Example: IF 300 MHz,
					// harmonic 8 and LO maximum 4.625 GHz give |0.3e9 − 37e9| = 36.7 GHz; inside
					// MaxFreq this becomes |0.3e9 + 37e9| = 37.3 GHz, and a smaller positive
					// cutoff replaces it.
					if (testMax > mixerSetup.MinFreq[bandTable_Band])
					{
						if ((testMax <= mixerSetup.MaxFreq[bandTable_Band]) || (0.0 == mixerSetup.MaxFreq[bandTable_Band] && loBand < NumLoBands))
						{
							// Not a Band Edge so use HF LO
							testMax = Math.Abs(extMixBandInfo.IFreqInfo + LoHarmonic * max);
						}

						// Max Frequency is Cutoff frequency if set, overrides MaxFreq and Hardware Limits
						if (mixerSetup.CutoffMaxFreq[bandTable_Band] > 0 && // 0.0 is Non-Invasive 
							mixerSetup.CutoffMaxFreq[bandTable_Band] < testMax) // user reqested different MaxFreq
						{
							testMax = mixerSetup.CutoffMaxFreq[bandTable_Band]; // user supplied maximum RF Input frequency
						}

						BandBreakInfo b = new BandBreakInfo();
						InternalTable iTable = new InternalTable();

						// The start is IF + |h| × LO minimum; once it reaches a positive MaxFreq,
						// the remaining LO bands of this table are dropped. Example: 0.3e9 + 8 ×
						// 3.65e9 = 29.5 GHz; with harmonic −8 the recomputed start is |0.3e9 −
						// 29.2e9| = 28.9 GHz.
						double startValue = extMixBandInfo.IFreqInfo + Math.Abs(LoHarmonic) * min;

						if (mixerSetup.MaxFreq[bandTable_Band] > 0.0
							&& startValue >= mixerSetup.MaxFreq[bandTable_Band])
						{
							break;
						}

						// the lower limit of the prev band overrides LpfMinLoFreq!.
						if (mixerSetup.MinFreq[bandTable_Band] > 0.0 && // 0.0 means start at DC
							startValue >= mixerSetup.MinFreq[bandTable_Band])
						{
							// Not a Lower Band Edge
							startValue = Math.Abs(extMixBandInfo.IFreqInfo + LoHarmonic * min);
						}

						// Min Frequency Cut overrides StartValue from IF and LO freq limits
						if (mixerSetup.CutoffMinFreq[bandTable_Band] > startValue)
						{
							startValue = mixerSetup.CutoffMinFreq[bandTable_Band]; // user supplied MinimumFrequency
						}

						// a MinimumFrequency of 0.0 takes the first start found
						if (mixerSetup.MinFreq[bandTable_Band] == 0.0)
						{
							// A MinFreq of zero is replaced by the first start found, so later LO
							// bands in this table start no lower than it.
							mixerSetup.MinFreq[bandTable_Band] = startValue;
						}
						else if (bandTable_Band != 0) // make sure that the start is not less than MinimumFrequency
						{
							if (startValue < mixerSetup.MinFreq[bandTable_Band])
							{
								startValue = mixerSetup.MinFreq[bandTable_Band];
							}
						}

						//  A specified Minimum/Maximum Frequency Cut of 0 allows "Band Edge" Lows/Highs to be tested.

						// If this is the last LO band use the highest possible RFMax limit
						if (loBand == NumLoBands && mixerSetup.MaxFreq[bandTable_Band] == 0.0)
						{
							// On the last LO band with no MaxFreq, the reached stop becomes
							// MaxFreq; other tables are clipped to a MaxFreq that is set.
							mixerSetup.MaxFreq[bandTable_Band] = testMax;
						}
						else if (bandTable_Band < lastBandTable_Band
							&& mixerSetup.MaxFreq[bandTable_Band] != 0.0 && testMax > mixerSetup.MaxFreq[bandTable_Band])
						{
							testMax = mixerSetup.MaxFreq[bandTable_Band];
						}

						///////////////
						// cache the absolute min and max for the full mixer setup

						// First band break. Cache its start as the absolute Lowest
						if (i == 0)
						{
							// ClipMinFreq is the start of row 0; ClipMaxFreq ends up as the stop
							// of the last row built.
							mixerSetup.ClipMinFreq = startValue;
						}

						// Always keep lowest Maximum as the absolute highest
						mixerSetup.ClipMaxFreq = testMax;

						b.Start = startValue;
						b.Stop = testMax;
						b.Priority = i;

						iTable.LOHarmonic = LoHarmonic;
						iTable.LOBand = loBand;

						// LO band 0 uses VCO harmonic 4 and 80 % of half the scaled base rate;
						// other bands use harmonic 8 and the full scaled rate. Example: harmonic 2
						// on band 0 gives 0.8 × 2 × 600e9 / 2 = 480e9 Hz/s narrow, and 1.2e12 on
						// other bands.
						if (loBand == 0)
						{
							iTable.VCOHarmonic = 4;
							iTable.MaxSweepRateSLN = 0.8 * Math.Abs(LoHarmonic) * BaseBandSweepRateSLN / 2;
							iTable.MaxSweepRateSLW = 0.8 * Math.Abs(LoHarmonic) * BaseBandSweepRateSLW / 2;
						}
						else
						{
							iTable.VCOHarmonic = 8;
							iTable.MaxSweepRateSLN = Math.Abs(LoHarmonic) * BaseBandSweepRateSLN;
							iTable.MaxSweepRateSLW = Math.Abs(LoHarmonic) * BaseBandSweepRateSLW;
						}

						// RFBand 23 marks doubler rows and 22 the rest, so harmonic band lookups
						// can tell them apart.
						if (mixerSetup.LODoubler[bandTable_Band])
						{
							iTable.RFBand = 23;
						}
						else
						{
							iTable.RFBand = 22;
						}

                        // never add a break that ends below the end of the previous band table
						if (bandTable_Band == 0 || testMax >= prevBandBreakLoFreqMax)
						{
							// A row from a later table is kept only if its stop reaches the
							// previous table's last stop. Skipped rows take no index.
							iTable.Index = i;

							String key = (i).ToString();
							extMixBandInfo.FreqBandInfo.Add(key, b); // key is priority
							extMixBandInfo.IntTableInfo.Add(key, iTable); // key is band breaks index
							i++;
						}
                        
					}
				}

				// this is the last break of the previous table,
				// used above to decide whether a break of the next table is added.
				String key1 = (i - 1).ToString();
				// The last row added so far supplies the threshold for the next table.
				BandBreakInfo previousBreak = (BandBreakInfo)extMixBandInfo.FreqBandInfo[key1];
				prevBandBreakLoFreqMax = previousBreak.Stop;
			}

			return extMixBandInfo;
		}


		/// <summary>
		/// Lock and unlock must be called as a pair from the same thread; both do nothing when
		/// external mixing is unsupported.
		/// </summary>
		protected override void LockExternalMixingBandTables()
		{
			if (sm_ExternalMixingBandTableHt != null)
			{
				Monitor.Enter(sm_ExternalMixingBandTableHt);
			}
		}

		protected override void UnlockExternalMixingBandTables()
		{
			if (sm_ExternalMixingBandTableHt != null)
			{
				Monitor.Exit(sm_ExternalMixingBandTableHt);
			}
        }
        #endregion

		/// <summary>
		/// Undoes a resistor divider, Vs = V × (1 + Rseries / Rshunt), then maps Vs linearly from
		/// [VsMin, VsMax] onto [VaMin, VaMax]. Equal minimum and maximum on both sides leave Vs
		/// unchanged.
		/// </summary>
		protected double ADCConvert(double dADCV, double dRShunt, double dRSeries, double dVaMin, double dVaMax, double dVsMin, double dVsMax)
		{
			double dVs;

			dVs = dADCV + dADCV * dRSeries / dRShunt;

			double dRet = dVaMin + (dVs - dVsMin) * (dVaMax - dVaMin) / (dVsMax - dVsMin);

			return dRet;
		}

		/// <summary>
		/// Fixed-resistor variant: Vs = V × 3060 / 1100, then Vs + (Vs − 5.08) × 3.16. Example: 2 V
		/// gives Vs ≈ 5.564 and a result of about 7.09.
		/// </summary>
		protected double ADCConvert(double dADCV)
		{
			double dRShunt, dRSeries;
			double dVs, dRet;
			dRShunt = 1960.0;
			dRSeries = 1100.0;
			dVs = dADCV * (dRSeries + dRShunt) / dRSeries;
			dRet = (dVs - 5.08) / 10000 * 31600 + dVs;

			return dRet;
		}

		/// <summary>
		/// Fills FracN start, stop, increment and step from the segment according to its sweep
		/// mode; any other mode throws.
		/// </summary>
		protected virtual void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
		{
			if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0
				|| (loSegment.SweepMode & LOSweepMode.Tune) != 0)
			{
				fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep;
			}
			else if (loSegment.SweepMode == LOSweepMode.Stepped)
			{
				fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep;
				fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
			}
			else if (loSegment.SweepMode == LOSweepMode.Swept)
			{
				fracNSweep.PreStart.Freq = loSegment.Start.FracNFreq;
				fracNSweep.Start.Freq = loSegment.Start.FracNFreq;

				// Gated software sweeps cover the full segment only for long keyed gates or video
				// gates without tracking generator or stepped preselector. Otherwise they hold at
				// the start with zero increment.
				if (this.GateMethod == GateMethod.Gated && !loSegment.HwAccListSweep)
				{
					if (!loSegment.TGState && !loSegment.RFPreselStepMode
						&& (loSegment.GateLengthUISecs >= loSegment.ShortGateLengthSwitchPoint
						|| loSegment.GateType == GateType.Video))
					{
						fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
						fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
						fracNSweep.Increment.SetNF(loSegment.NFIncrement);
					}
					else
					{
						fracNSweep.Stop.Freq = loSegment.Start.FracNFreq;
						fracNSweep.PostStop.Freq = loSegment.Start.FracNFreq;
						fracNSweep.Increment.NF = 0.0;
					}
				}
				else
				{
					// Ungated sweeps stop at the data acquisition stop and then continue to the
					// segment stop as the post-stop.
					fracNSweep.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
					fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
					fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				}

				// For swept segments the step is the gate backup step, which
				// SoftwareGateControlBackupStep uses to leave a gate.
				fracNSweep.Step.NF = loSegment.GateBackupNFStep;
			}
			else
			{
				throw new Exception("Invalid sweep mode");
			}
		}

		/// <summary>
		/// Returns at most one transition leading into nextLoSegment. There is none for the EXT
		/// product family, none when the two segments meet in frequency on the same band, and none
		/// when the run-up would start at the target.
		/// </summary>
		protected virtual LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
		{
			ArrayList transitionSegments = new ArrayList();

			if (PathModelOptions.Instance.ProductFamily.CompareTo("EXT") == 0)
				return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));

			if (loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq && loSegment.LOBand == nextLoSegment.LOBand)
				return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));

			LODataAcqSegment transitionSegment;

			double loFreqJump = Math.Abs(loSegment.Stop.LOFreq - nextLoSegment.Start.LOFreq);
			// For hardware lists the largest LO jump without a run-up is 500 MHz for the MXA
			// family and the narrow-band 40 MHz IF value otherwise.
			double maxListJump = PathModelOptions.Instance.ProductFamily.CompareTo("MXA") == 0 ? 500e6 : FortyMHzIFBWIFFreq;

			if (loSegment.LOBand != nextLoSegment.LOBand
				|| loSegment.LOHarmonic != nextLoSegment.LOHarmonic
				|| (loSegment.HwAccListSweep && nextLoSegment.HwAccListSweep && loFreqJump > maxListJump))
			{
				double startLOFreq = nextLoSegment.Start.LOFreq;
				int nextBand = nextLoSegment.LOBand;

				// For a move to band 1 the run-up starts no lower than the band's midpoint, read
				// in LO-frequency mode. Example: a band of 3.8–8.7 GHz puts the midpoint at 6.25
				// GHz, so a target of 5 GHz starts its run-up at 6.25 GHz.
				if (nextBand == 1)
				{
					bool wasLOFreqMode = this.SpecifyLOFreqs;
					this.SpecifyLOFreqs = true;

					BandBreakInfo bandInfo = (BandBreakInfo)this.BandBreaks[nextBand.ToString()];
					double midFreq = bandInfo.Start + (bandInfo.Stop - bandInfo.Start) / 2.0;
					startLOFreq = Math.Max(midFreq, startLOFreq);

					this.SpecifyLOFreqs = wasLOFreqMode;
				}

				// A band change, harmonic change or large list jump sweeps only within the next
				// segment's settings, ending at its start; flooring the start to a whole FracN
				// step gives the run-up its length.
				transitionSegment = CalcTransitionSegment(startLOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
				transitionSegment.Start.NFFloor();

				if (transitionSegment.Start.LOFreq == nextLoSegment.Start.LOFreq)
					return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));
			}
			else
			{
				// Otherwise the transition sweeps straight from this stop to the next start.
				transitionSegment = CalcTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
			}

			transitionSegment.Apply();
			transitionSegments.Add(transitionSegment);

			return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));
		}

		/// <summary>
		/// Clones the target segment, sets its LO edges and marks it as a transition: fixed sweep
		/// rate, automatic sync, delay compensation on, no LO-ready, phase-noise mode, and no
		/// delays or skips.
		/// </summary>
		protected virtual LODataAcqSegment CalcTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
		{
			LODataAcqSegment transitionSegment = (LODataAcqSegment)fromLOSegment.Clone();

			transitionSegment.Start.LOFreq = startLOFreq;
			transitionSegment.Stop.LOFreq = stopLOFreq;

			PathModelOptions pathOptions = PathModelOptions.Instance;

			// The EXA family sweeps transitions at 250e9 on band 0 and 500e9 elsewhere; other
			// families use 1.25e12 and the base SLW rate.
			if (pathOptions.ProductFamily.CompareTo("EXA") == 0)
			{
				if (transitionSegment.LOBand == 0)
					transitionSegment.SweepRate = 250e9;
				else
					transitionSegment.SweepRate = 500e9;
			}
			else
			{
				if (transitionSegment.LOBand == 0)
					transitionSegment.SweepRate = 1.25e12;
				else
					transitionSegment.SweepRate = BaseBandSweepRateSLW;
			}

			transitionSegment.Sync = HADS.Sync.Auto;
			transitionSegment.ApplyDelayCompensation = true;
			transitionSegment.LOReadyEnable = false;
			transitionSegment.LOMode = LOMode.Phasenoise;
			transitionSegment.SegmentType = SegmentType.Transition;
			transitionSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
			transitionSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;
			transitionSegment.PostSweepDelay = 0;
			transitionSegment.SweepDelay = 0;
			transitionSegment.SkipIntSwpCount = 0;

			transitionSegment.Apply();

			return transitionSegment;
		}

		/// <summary>
		/// Same as the transition above, but the band and harmonics are set afterwards and Apply is
		/// not called again.
		/// </summary>
		protected virtual LODataAcqSegment CalcTransitionSegment(double startFreq, double stopFreq, LODataAcqSegment fromLOSegment,
			int loBand, int loHarmonic, int vcoHarmonic)
		{
			LODataAcqSegment transitionSegment = CalcTransitionSegment(startFreq, stopFreq, fromLOSegment);

			transitionSegment.LOBand = loBand;
			transitionSegment.LOHarmonic = loHarmonic;
			transitionSegment.VCOHarmonic = vcoHarmonic;

			return transitionSegment;
		}

		/// <summary>
		/// A leading transition is made only for hardware lists or zero span in sweep accuracy
		/// mode. It starts at the first segment's start rounded up to a FracN step; for hardware
		/// lists that are already on a step it is rounded down instead, so the start always moves.
		/// </summary>
		protected virtual LODataAcqSegment[] CalcFirstTransitionSegments(LODataAcqSegment loSegment)
		{
			ArrayList transitionSegments = new ArrayList();

			if (loSegment.HwAccListSweep
				|| (this.SweepAccuracyMode && loSegment.SweepMode == LOSweepMode.ZeroSpan))
			{
				LODataAcqSegment transitionSegment = (LODataAcqSegment)loSegment.Clone();

				double startFreq = transitionSegment.Start.Freq;
				transitionSegment.Start.NFCeiling();

				if (loSegment.HwAccListSweep && transitionSegment.Start.Freq == startFreq)
					transitionSegment.Start.NFFloor();

				transitionSegment.SweepRate = 500e9;
				transitionSegment.Sync = HADS.Sync.Auto;
				transitionSegment.ApplyDelayCompensation = true;
				transitionSegment.LOReadyEnable = false;
				transitionSegment.LOMode = LOMode.Phasenoise;
				transitionSegment.SegmentType = SegmentType.Transition;
				transitionSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
				transitionSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;
				transitionSegment.PostSweepDelay = 0;
				transitionSegment.SweepDelay = 0;
				transitionSegment.SkipIntSwpCount = 0;

				transitionSegment.Apply();
				// The load timer is multiplied after Apply, so the value Apply left is scaled
				// eightfold.
				transitionSegment.LoadTimer *= 8;

				transitionSegments.Add(transitionSegment);
			}

			return (LODataAcqSegment[])transitionSegments.ToArray(typeof(LODataAcqSegment));
		}

		protected virtual void SetPrescaler(VCOSynthLODataAcqSegment loSegment)
		{
		}

		/// <summary>
		/// The last argument is −1 when LO nulling is supported and 0 otherwise, the same pair of
		/// values SynthFactorsRowChanged takes as deleteBand.
		/// </summary>
		protected void NarrowBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			BandBreaksRowChanged(sm_NarrowBandBreaksHt, e, NarrowIFBandBreaksCalFile,
				false, LONullingSupported ? -1 : 0);
		}

		protected void FortyMHzIFBWBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			BandBreaksRowChanged(sm_40MHzIFBWBandBreaksHt, e, IFBandBreaks40MHzBWCalFile,
				false, LONullingSupported ? -1 : 0);
		}

		protected void WideBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			BandBreaksRowChanged(sm_WideBandBreaksHt, e, "VCOWideIFBandBreaks",
				false, LONullingSupported ? -1 : 0);
		}

		protected void UltraWideBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			// "VCOUltraWideIFBandBreaks"
			BandBreaksRowChanged(sm_UltraWideBandBreaksHt, e, "VCOUltraWideIFBandBreaks",
				false, LONullingSupported ? -1 : 0);
		}

		/// <summary>
		/// The LO-frequency table always passes −1 and true.
		/// </summary>
		protected void LOBandBreaksRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			// "VCOSynthBandBreaksLOFreq"
			BandBreaksRowChanged(sm_LOBandBreaksHt, e, "VCOSynthBandBreaksLOFreq",
				true, -1);
		}

		protected void SynthInternalFactorsRowChanged(Object sender, SynthCalFileChangedEventArgs e)
		{
			// "VCOSynthInternalFactors"
			SynthFactorsRowChanged(sm_SynthFactorsHt, e, (LONullingSupported ? -1 : 0));
		}

		/// <summary>
		/// The LO-frequency factor table keeps every row (deleteBand −1).
		/// </summary>
		protected void SynthInternalFactorsLOFreqRowChanged(Object sender, SynthCalFileChangedEventArgs e)
		{
			// "VCOSynthInternalLOFreq"
			// CALIBRATE THE NULL PATH, THERE's NO PRE-SELECTOR STEP 
			SynthFactorsRowChanged(sm_SynthFactorsLOFreqHt, e, -1);
		}

		/// <summary>
		/// Row 0 is ignored; only rows 1 to 3 fit the four-entry sensitivity array.
		/// </summary>
		protected void VCOSensitivityRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double dval = e.Value;

			// a value of 0 is used when power is reset on instrument
			if (index > 0)
				m_vcoSens[index] = dval;
		}

		/// <summary>
		/// Per-instance handlers, kept so Shutdown can detach them.
		/// </summary>
		protected CalFiles.BasicCalFile.ItemChangedEventHandler m_VCOPrestoDelay;
		protected CalFiles.BasicCalFile.ItemChangedEventHandler m_VCOSensitivity;
		protected CalFiles.BasicCalFile.ItemChangedEventHandler m_VCOLockAngleDac;
		protected CalFiles.BasicCalFile.ItemChangedEventHandler m_VCOPrestoSigmaDeltaOrder;

		protected int m_PrestoDelay;
		protected int m_VCOLockAngle;
		protected double[] m_vcoSens;
		protected int m_VCOSigmaDeltaOrder;
		protected int m_VCOSigmaDeltaOrderDegrade;

		/// <summary>
		/// Row 0 is accepted and ignored, row 1 sets the delay, and any other row throws.
		/// </summary>
		protected void VCOPrestoDelayRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double dval = e.Value;

			switch (index)
			{
				case 0:
					// a value of 0 is used to initialize data tables at start up before a value is known.
					break;
				case 1:
					m_PrestoDelay = (int)dval;
					break;
				default:
					throw new Exception("invalid cal file number");
			}
		}

		/// <summary>
		/// Only row 1 is used; other rows are ignored.
		/// </summary>
		protected void VCOLockAngleDacRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double dval = e.Value;

			if (index == 1)
			{
				m_VCOLockAngle = (int)dval;
			}
		}

		/// <summary>
		/// Row 1 is the normal sigma-delta order and row 2 the degraded one. After either changes,
		/// the capability string reports whether the two differ.
		/// </summary>
		protected virtual void VCOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double dval = e.Value;

			if (index == 1)
			{
				m_VCOSigmaDeltaOrder = (int)dval;
			}
			else if (index == 2)
			{
				m_VCOSigmaDeltaOrderDegrade = (int)dval;
			}

			if (m_VCOSigmaDeltaOrder == m_VCOSigmaDeltaOrderDegrade)
			{
				m_Capabilities[(int)Capabilities.LOControlCodeRevision] = "VCO_PN1";
			}
			else
			{
				m_Capabilities[(int)Capabilities.LOControlCodeRevision] = "VCO_PN2";
			}
		}

		/// <summary>
		/// Row 0 is ignored. Other indices are shifted by VCOPretuneCalFileOffset, and rows 1 to 6
		/// fill reference 0 and 7 to 12 reference 1, as slope then offset for bands 1, 2 and 3.
		/// Example: with offset 0, index 4 sets m_OffsetBand2Ref0; with offset 12, index 16 does.
		/// </summary>
		protected virtual void VCOPretuneCalRowChanged(Object sender, CalFiles.CalFileChangedEventArgs e)
		{
			if (e.Index == 0)
				return;

			int row = (int)(e.Index - VCOPretuneCalFileOffset);
			double dval = e.Value;

			switch (row)
			{
				default:
					break;
				case 1:
					m_SlopeBand1Ref0 = dval;
					break;
				case 2:
					m_OffsetBand1Ref0 = dval;
					break;
				case 3:
					m_SlopeBand2Ref0 = dval;
					break;
				case 4:
					m_OffsetBand2Ref0 = dval;
					break;
				case 5:
					m_SlopeBand3Ref0 = dval;
					break;
				case 6:
					m_OffsetBand3Ref0 = dval;
					break;
				case 7:
					m_SlopeBand1Ref1 = dval;
					break;
				case 8:
					m_OffsetBand1Ref1 = dval;
					break;
				case 9:
					m_SlopeBand2Ref1 = dval;
					break;
				case 10:
					m_OffsetBand2Ref1 = dval;
					break;
				case 11:
					m_SlopeBand3Ref1 = dval;
					break;
				case 12:
					m_OffsetBand3Ref1 = dval;
					break;
			}
		}

		/// <summary>
		/// Stores one cal row into ht, reusing an existing entry or adding a new one. When
		/// deleteBand is 0 or more, that row is dropped and later rows move down by one; −1 drops
		/// nothing. Example with deleteBand 0: row 0 is ignored and row 3 is stored under "2".
		/// </summary>
		protected void SynthFactorsRowChanged(Hashtable ht, SynthCalFileChangedEventArgs e, int deleteBand)
		{
			int index = e.Index;

			// Null Path == -1, so NullPath Index needs to be temporarily suspended, band 0.
			if (deleteBand != index)
			{
				if (0 <= deleteBand && index > deleteBand)
				{
					index--;
				}

				Synthesizer.InternalTable it;
				String key = index.ToString();

				if (ht.ContainsKey(key)) // Acessed pre sweep-setup from SetupLO_OnWithOptions
				{
					it = (Synthesizer.InternalTable)ht[key];
				}
				else // From File Events
				{
					it = new Synthesizer.InternalTable();
					ht.Add(key, it);
				}

				it.Index = index; // Original Order in cal File
				it.LOHarmonic = e.Value.getLOHarmonic();
				it.VCOHarmonic = e.Value.getVCOHarmonic();
				it.LOBand = e.Value.getLOBand();
				try
				{
					// A row without an RF band keeps the default of a new entry, or the old value
					// of a reused one.
					it.RFBand = e.Value.getRFBand();
				}
				catch
				{
					//These rows becomes dummy rows (0.0) for ones that don't have RFBand set
					//This happens only for Null and PS
				}

				try
				{
					// Missing sweep rates fall back to the base rates so a row never ends up with
					// a zero rate.
					it.MaxSweepRateSLN = e.Value.getMaximumSweepRateSLN();
				}
				catch
				{
					//these rows become dummy rows (0.0) -  must be 600e9 -zero certainly won't work.
					it.MaxSweepRateSLN = BaseBandSweepRateSLN;
				}

				try
				{
					it.MaxSweepRateSLW = e.Value.getMaximumSweepRateSLW();
				}
				catch
				{
					//these rows become dummy rows (0.0) - must be 2.5e12 -zero certainly won't work.
					it.MaxSweepRateSLW = BaseBandSweepRateSLW;
				}

				// The flag makes the next PreviewFullSweep rebuild the internal array.
				m_newInternalTable = true;
			}
		}

		#region TABLE UPDATES - PS FREQS 
		protected void NarrowBandBreaksWithPSRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			// "VCONarrowIFBandBreaksWithPS"
			BandBreaksRowChanged(sm_NarrowBandBreaksWithPSHt, e, "VCONarrowIFBandBreaksWithPS",
				false, LONullingSupported ? -1 : 0);
		}

		protected void FortyMHzBandBreaksWithPSRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			// "VCO40MHzIFBandBreaksWithPS"
			BandBreaksRowChanged(sm_40MHzIFBWBandBreaksWithPSHt, e, "VCO40MHzIFBandBreaksWithPS",
				false, LONullingSupported ? -1 : 0);
		}

		protected void SynthInternalFactorsWithPSRowChanged(Object sender, SynthCalFileChangedEventArgs e)
		{
			// "VCOSynthInternalFactorsWithPS"
			SynthFactorsRowChanged(sm_SynthFactorsWithPSHt, e, (LONullingSupported ? -1 : 0));
		}

		#endregion

		/// <summary>
		/// The first option that matches sets the highest band-break index allowed; with no option
		/// the limit is 20.
		/// </summary>
		protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
		{
			bool valid = true;
			PathModelOptions pathOptions = PathModelOptions.Instance;

			if (pathOptions.IsOption("550") || pathOptions.IsOption("544"))
			{
				valid = index <= 20;
			}
			else if (pathOptions.IsOption("540"))
			{
				valid = index <= 19;
			}
			else if (pathOptions.IsOption("526"))
			{
				valid = index <= 15;
			}
			else if (pathOptions.IsOption("513") || pathOptions.IsOption("514"))
			{
				valid = index <= 10;
			}
			else if (pathOptions.IsOption("508"))
			{
				valid = index <= 7;
			}
			else if (pathOptions.IsOption("507"))
			{
				valid = index <= 7;
			}
			else if (pathOptions.IsOption("506"))
			{
				valid = index <= 7;
			}
			else if (pathOptions.IsOption("503") || pathOptions.IsOption("504"))
			{
				valid = index <= 3;
			}
			else
			{
				// No frequency option: the whole table, as CheckPSBandBreaksAgainstOptions keeps.
				valid = index <= 20;
			}

			return valid;
		}

		/// <summary>
		/// Same pattern for the preselector-step tables; with no option the limit is 31.
		/// </summary>
		protected override bool CheckPSBandBreaksAgainstOptions(int index)
		{
			bool valid = true;
			PathModelOptions pathOptions = PathModelOptions.Instance;

			if (pathOptions.IsOption("526"))
			{
				valid = index <= 31;
			}
			else if (pathOptions.IsOption("513") || pathOptions.IsOption("514"))
			{
				valid = index <= 26;
			}
			else if (pathOptions.IsOption("508"))
			{
				valid = index <= 23;
			}
			else if (pathOptions.IsOption("507"))
			{
				valid = index <= 23;
			}
			else if (pathOptions.IsOption("506"))
			{
				valid = index <= 23;
			}
			else if (pathOptions.IsOption("503") || pathOptions.IsOption("504"))
			{
				valid = index <= 19;
			}
			else
			{
				valid = index <= 31;
			}

			return valid;
		}

		/// <summary>
		/// Band 0 shares band 3's values. Any other band, or a reference select other than 0 or 1,
		/// leaves slope and offset as the caller set them; every caller starts them at 0.
		/// </summary>
		protected void FindSlopeAndOffset(int refSelect, int band, ref double slope, ref double offset)
		{
			if (band == 0)
				band = 3;

			if (refSelect == 0)
			{
				switch (band)
				{
					case 1:
						slope = m_SlopeBand1Ref0;
						offset = m_OffsetBand1Ref0;
						break;
					case 2:
						slope = m_SlopeBand2Ref0;
						offset = m_OffsetBand2Ref0;
						break;
					case 3:
						slope = m_SlopeBand3Ref0;
						offset = m_OffsetBand3Ref0;
						break;
					default:
						break;
				}
			}
			else if (refSelect == 1)
			{
				switch (band)
				{
					case 1:
						slope = m_SlopeBand1Ref1;
						offset = m_OffsetBand1Ref1;
						break;
					case 2:
						slope = m_SlopeBand2Ref1;
						offset = m_OffsetBand2Ref1;
						break;
					case 3:
						slope = m_SlopeBand3Ref1;
						offset = m_OffsetBand3Ref1;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Hooks for derived hardware; the base values are all 0.
		/// </summary>
		protected virtual int VtuneOffsetValue()
		{
			return 0;
		}

		protected virtual int LoopControlBand(LODataAcqSegment loSegment)
		{
			return 0;
		}

		protected virtual int IncrementLoopControlBand(LODataAcqSegment loSegment)
		{
			return 0;
		}

		protected virtual int LoopGain(LODataAcqSegment loSegment)
		{
			return 0;
		}

		protected virtual int LoopControlBandWidth(LODataAcqSegment loSegment)
		{
			return 0;
		}

		/// <summary>
		/// Returns an array of nulls; ProgramLOController fills each entry.
		/// </summary>
		protected virtual FracNSweepInfo[] FracNSweepInfoArr(int count)
		{
			return new WallabyLOFracNSweepInfo[count];
		}

		protected virtual FracNSweepInfo FracNSweepInfoHelper(double refFreq)
		{
			return new WallabyLOFracNSweepInfo(refFreq);
		}

		protected virtual VCOSynthLODataAcqSegment DataAcqSegmentHelper(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
		{
			return new VCOSynthLODataAcqSegment(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode);
		}

		/// <summary>
		/// The frequency bus value used for pretune is half the FracN value.
		/// </summary>
		protected virtual int FreqBus(NFFreqInfo nfFreqInfo)
		{
			return nfFreqInfo.FreqBus / 2;
		}

		/// <summary>
		/// Called from the interrupt handler after an unlock is logged; the base version writes
		/// nothing.
		/// </summary>
		protected virtual void WriteSegmentsToFile(LODataAcqSegment[] loSegments)
		{
		}

		/// <summary>
		/// Plans the LO of each sweep segment: the internal table row of its band break gives the
		/// LO and VCO harmonics and the LO band, and the segment becomes one data acquisition LO
		/// segment under the current gating, limited to the row's single-loop sweep rate (wide
		/// for the low sweep time and low power modes, narrow otherwise), applied so that its
		/// sweep and FracN settings are worked out. The transitions are added by
		/// PostPreviewFullSweep.
		/// </summary>
		/// <exception cref="Exception">A segment's band break index has no internal table row.</exception>
		public override void PreviewFullSweep(ArrayList segments)
		{
			// A pending table change is applied before any row is read.
			if (m_newInternalTable)
				UpdateInternalFactors(ref m_InternalArr);

			for (int i = 0; i < segments.Count; i++)
			{
				SweepSegmentInfo segment = (SweepSegmentInfo)segments[i];
				// A missing internal table or missing row throws; the band-break index is the row
				// key.
				Synthesizer.InternalTable it = (null == m_InternalHt) ? null : (Synthesizer.InternalTable)m_InternalHt[segment.BandBreakIndex.ToString()];
				if (null == it)
					throw new Exception(String.Format("VCOSynthesizer::PreviewFullSweep(): no LO band for band break {0}", segment.BandBreakIndex));

				double ifFreq = 0.0;
				// Rows with LO harmonic 0 add the second LO to the IF; in LO-frequency mode the IF
				// is 0.
				if (!SpecifyLOFreqs)
					ifFreq = (it.LOHarmonic == 0) ? m_CurrentIFreq + SecondLOFreq : m_CurrentIFreq;

				// Dual-loop modes are planned as the low sweep time mode.
				if (Synthesizer.DualLoop(segment.LOMode))
					segment.LOMode = LOMode.LowSweepTime;

				VCOSynthLODataAcqSegment loSegment = DataAcqSegmentHelper(segment.NBuckets, ifFreq, it.LOHarmonic, it.VCOHarmonic, segment.LOMode);
				loSegment.SegmentType = SegmentType.DataAcq;
				loSegment.LOBand = it.LOBand;
				loSegment.RFBand = it.RFBand;
				loSegment.GateMethod = GateMethod;
				loSegment.GateType = GateType;
				loSegment.GateLengthUISecs = segment.GateLengthSecs;
				loSegment.TGState = TGState;
				loSegment.RFPreselStepMode = RFPreselStepMode;
				loSegment.ResBw = segment.ResBw;
				bool wideLoop = segment.LOMode == LOMode.LowSweepTime || segment.LOMode == LOMode.LowPower;
				double maxSweepRate = wideLoop ? it.MaxSweepRateSLW : it.MaxSweepRateSLN;
				// A zero or negative table rate leaves the segment's own maximum sweep rate
				// unchanged.
				if (0 < maxSweepRate)
					loSegment.MaximumSweepRate = maxSweepRate;

				// As for a manual tune, the tracking generator and the stepped preselector take
				// their data half a bucket inside the segment's edges.
				if ((loSegment.TGState || loSegment.RFPreselStepMode) && segment.NBuckets > 1)
				{
					// Example: a 100 MHz span over 101 buckets moves each edge in by 100e6 / 200 =
					// 0.5 MHz.
					double span = segment.StopFreq - segment.StartFreq;
					loSegment.DataAcqStart.Freq = segment.StartFreq + span / (2 * (segment.NBuckets - 1));
					loSegment.DataAcqStop.Freq = segment.StopFreq - span / (2 * (segment.NBuckets - 1));
					loSegment.ApplyDelayCompensation = false;
				}
				else
				{
					loSegment.DataAcqStart.Freq = segment.StartFreq;
					loSegment.DataAcqStop.Freq = segment.StopFreq;
				}

				// Data sweep time scales with the data span. Example: 10 ms over a span trimmed
				// from 100 to 99 MHz gives 9.9 ms; zero span keeps the full time.
				double dataAcqSpan = loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq;
				double totalSpan = segment.StopFreq - segment.StartFreq;
				if (totalSpan != 0.0)
					loSegment.DataAcqSweepTime = segment.SweepTime * dataAcqSpan / totalSpan;
				else
					loSegment.DataAcqSweepTime = segment.SweepTime;

				loSegment.Apply();
				segment.LOSegments.Add(loSegment);
			}
		}

		/// <summary>
		/// Adds one LO segment for each internal array row on the requested LO band, with band and
		/// reference select set manually.
		/// </summary>
		private void PreviewFullSweep(SweepSegmentInfo[] segments, int loBand, int refSelect)
		{
			if (m_newInternalTable)
				UpdateInternalFactors(ref m_InternalArr);

			SweepSegmentInfo segment = segments[0];

			for (int i = 0; i < m_InternalArr.Count; i++)
			{
				Synthesizer.InternalTable it = (Synthesizer.InternalTable)m_InternalArr[i];

				if (it.LOBand == loBand)
				{
					double ifFreq = 0.0;

					if (!SpecifyLOFreqs)
					{
						if (it.LOHarmonic == 0)
							ifFreq = m_CurrentIFreq + SecondLOFreq;
						else
							ifFreq = m_CurrentIFreq;
					}

					if (Synthesizer.DualLoop(segment.LOMode))
						segment.LOMode = LOMode.LowSweepTime;

					LODataAcqSegment loSegment = DataAcqSegmentHelper(segment.NBuckets, ifFreq, it.LOHarmonic, it.VCOHarmonic, segment.LOMode);

					loSegment.ConfigureRefSelect = ConfigureRefSelect.Manual;
					loSegment.RefSelect = refSelect;
					loSegment.ConfigureLOBand = ConfigureLOBand.Manual;
					loSegment.LOBand = loBand;

					if (loSegment.TGState || loSegment.RFPreselStepMode)
					{
						double span = segment.StopFreq - segment.StartFreq;
						loSegment.DataAcqStart.Freq = segment.StartFreq + span / (2 * (segment.NBuckets - 1));
						loSegment.DataAcqStop.Freq = segment.StopFreq - span / (2 * (segment.NBuckets - 1));
						loSegment.ApplyDelayCompensation = false;
					}
					else
					{
						loSegment.DataAcqStart.Freq = segment.StartFreq;
						loSegment.DataAcqStop.Freq = segment.StopFreq;
					}

					double dataAcqSpan = loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq;
					double totalSpan = segment.StopFreq - segment.StartFreq;

					if (totalSpan != 0.0)
						loSegment.DataAcqSweepTime = segment.SweepTime * dataAcqSpan / totalSpan;
					else
						loSegment.DataAcqSweepTime = segment.SweepTime;

					loSegment.Apply();
					segment.LOSegments.Add(loSegment);
				}
			}
		}

		/// <summary>
		/// Routes an EEPROM cal file by number; unknown numbers are traced and ignored.
		/// </summary>
		public override void WriteCalFile(int fileN, CalFiles.BasicCalFile file)
		{
			switch (fileN)
			{
				case EepromCalDataEnum.FaultDetectiveFileNum:
					WriteFaultDetectiveData(file, LoFaultDetLatch);
					break;

				case EepromCalDataEnum.FracNDelayFileNum:
					WriteFracNDelayCal(file);
					break;

				case EepromCalDataEnum.VcoRefDacFileNum:
					WriteVcoRefDacCal(file);
					break;

				default:
					PhysicsTrace.Trace(TraceEventType.Information,
						String.Format("VCOSynthesizer::WriteCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		/// <summary>
		/// Same routing for reads; a checksum failure or an unexpected row throws.
		/// </summary>
		public override void ReadCalFile(int fileN, CalFiles.BasicCalFile file)
		{
			switch (fileN)
			{
				case EepromCalDataEnum.FaultDetectiveFileNum:
					ReadFaultDetectiveData(file, LoFaultDetLatch);
					break;                
                    
				case EepromCalDataEnum.FracNDelayFileNum:
					ReadFracNDelayCal(file);
					break;
                    
				case EepromCalDataEnum.VcoRefDacFileNum:
					ReadVcoRefDacCal(file);
					break;
                    
				default:
					PhysicsTrace.Trace(TraceEventType.Information,
						String.Format("VCOSynthesizer::ReadCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		/// <summary>
		/// Row 0 is skipped and row 1 is stored as a byte; any other row throws. The checksum is
		/// stored in network byte order before the write.
		/// </summary>
		private void WriteFracNDelayCal(CalFiles.BasicCalFile file)
		{
			FracNDelayData calData = new FracNDelayData(FracNDelayCalLatch);

			foreach (int index in file.Indices)
			{
				double value = file[index];

				switch (index)
				{
					case 0:
						break;

					case EepromCalDataEnum.FracNDelayIndex:
						calData.FracNDelay = (byte)value;
						break;

					default:
						throw new Exception(String.Format("VCOSynthesizer::WriteFracNDelayCal: {0}; DataTable overflow",
							((CalFiles.BaseCalFile)file).FileName));
				}
			}

			calData.CheckSum = IPAddress.HostToNetworkOrder(calData.ComputeCheckSum());
			calData.Write();
		}

		private void ReadFracNDelayCal(CalFiles.BasicCalFile file)
		{
			FracNDelayData calData = new FracNDelayData(FracNDelayCalLatch);
			calData.Read();

			// The image is checked against its checksum before any row is filled, so a bad image
			// leaves the file unchanged.
			if (IPAddress.NetworkToHostOrder(calData.CheckSum) != calData.ComputeCheckSum())
			{
				throw new Exception(String.Format("VCOSynthesizer::ReadFracNDelayCal: {0} Checksum failure",
					FracNDelayCalLatch.Name));
			}

			foreach (int index in file.Indices)
			{
				switch (index)
				{
					case 0:
						break;

					case EepromCalDataEnum.FracNDelayIndex:
						file[index] = (double)calData.FracNDelay;
						break;

					default:
						throw new Exception(String.Format("VCOSynthesizer::ReadFracNDelayCal: {0}; DataTable overflow",
							((CalFiles.BaseCalFile)file).FileName));
				}
			}
		}

		/// <summary>
		/// Row 0 is converted to the 64-bit date word and row 1 to the DAC byte; any other row
		/// throws.
		/// </summary>
		private void WriteVcoRefDacCal(CalFiles.BasicCalFile file)
		{
			RefDacData calData = new RefDacData(VcoRefDacCalLatch);

			foreach (int index in file.Indices)
			{
				double value = file[index];

				switch (index)
				{
					case 0:
						calData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
						break;

					case EepromCalDataEnum.VcoRefDacIndex:
						calData.RefDac = (byte)value;
						break;

					default:
						throw new Exception(String.Format("VCOSynthesizer::WriteVcoRefDacCal: {0}; DataTable overflow",
							((CalFiles.BaseCalFile)file).FileName));
				}
			}

			calData.CheckSum = IPAddress.HostToNetworkOrder(calData.ComputeCheckSum());
			calData.Write();
		}

		private void ReadVcoRefDacCal(CalFiles.BasicCalFile file)
		{
			RefDacData calData = new RefDacData(VcoRefDacCalLatch);
			calData.Read();

			if (IPAddress.NetworkToHostOrder(calData.CheckSum) != calData.ComputeCheckSum())
			{
				throw new Exception(String.Format("VCOSynthesizer::ReadVcoRefDacCal: {0} Checksum failure",
					VcoRefDacCalLatch.Name));
			}

			foreach (int index in file.Indices)
			{
				switch (index)
				{
					case 0:
						// Row 0 gets the date word converted back to cal data.
						file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DateTime);
						break;

					case EepromCalDataEnum.VcoRefDacIndex:
						file[index] = (double)calData.RefDac;
						break;

					default:
						throw new Exception(String.Format("VCOSynthesizer::ReadVcoRefDacCal: {0}; DataTable overflow",
							((CalFiles.BaseCalFile)file).FileName));
				}
			}
		}
        
		/// <summary>
		/// Both index constants are 1 because each is row 1 of a different cal file; the file
		/// numbers select which file.
		/// </summary>
		private class EepromCalDataEnum
		{
			public const int FracNDelayIndex = 1;
			public const int VcoRefDacIndex = 1;
    
			public const int FaultDetectiveFileNum = 709;
			public const int FracNDelayFileNum = 726;
			public const int VcoRefDacFileNum = 727;
		}
    
		private class FracNDelayData : EepromCalData
		{
			// These public fields represent unpacked cal data, 
			// use the Synchronize() method to convert field data to/from byte[] data.
			public byte FracNDelay;
    
			public FracNDelayData(ManagedEepromLatch latch)
				: base(latch, VCOFRACNDELAYBYTELEN)
			{
			}
    
			public override void Synchronize(EepromCalDataSyncOptions syncDirection)
			{
				if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					// The byte at VCOFRACNDELAYINDEX holds the delay in both directions.
					this.FracNDelay = this.m_EepromData[VCOFRACNDELAYINDEX];
				}
				else // FromFieldsToByteArray
				{
					this.m_EepromData[VCOFRACNDELAYINDEX] = this.FracNDelay;
				}
			}
		}
    
		private class RefDacData : EepromCalData
		{
			// These public fields represent unpacked cal data, 
			// use the Synchronize() method to convert field data to/from byte[] data.
			public ulong DateTime;
			public byte RefDac;
    
			public RefDacData(ManagedEepromLatch eepromLatch)
				: base(eepromLatch, VCOREFDACBYTELEN)
			{
			}
    
			public override void Synchronize(EepromCalDataSyncOptions syncDirection)
			{
				if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					// The date word is bytes 2 to 9, in the machine's byte order as BitConverter
					// uses it, and the DAC value is byte 10.
					this.DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					this.RefDac = m_EepromData[VCOREFDACINDEX];
				}
				else // FromFieldsToByteArray
				{
                    Buffer.BlockCopy(
                        BitConverter.GetBytes(this.DateTime),
                        0,
                        this.m_EepromData,
                        2,
                        8);

					this.m_EepromData[VCOREFDACINDEX] = this.RefDac;
				}
			}
		}
	}
}
