/*
 * Controls a DDS-based swept LO through hardware latches: it binds named hardware and latches,
 * powers up and trains the Griffin DDS board, and turns sweep-segment lists into per-segment
 * register images for a hardware sweep state machine (SSM). Tune and Sweep build SweepSegmentInfo
 * lists and run them through PreviewFullSweep. SetupFullSweep then flattens the LO segments,
 * programs them through ProgramLOSegmentRAM inside a buffered bus queue, and retries auto-lock
 * until WaitForLock succeeds. The enabled interrupts are cached in m_InterruptMask, which the
 * InterruptEnableMask setter keeps in step with the hardware and StatusInterrupt reads to report
 * lock changes and over-temperature. Bind must run before Init, and Init before any tuning.
 * Calibration-file row handlers update static tuning parameters at run time.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections;

using Agilent;
using Agilent.Physics;
using Agilent.Physics.HAL;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Concrete DDSSynthesizer that owns its latches as public ManagedLatch fields. Every latch
	/// must be bound in Bind before Init, any setter or any sweep method touches hardware.
	/// </summary>
	public class DDSSynthesizerRev0 : DDSSynthesizer
	{
		public DDSSynthesizerRev0()
		{
			// One attenuation code per X-mode band. ProgramLOSegmentRAM indexes this array by the
			// segment's LOBand, so its four entries match MiscLOControlConsts.XModeBands.
			m_XModeAttenBits = new uint[4];

			for (int i= 0; i < 4; i++)
			{
				m_XModeAttenBits[i] = MiscLOControlConsts.XModeAttenP0;
			}

			// Zero makes the first SetRefFrequency call differ from the cached value, so that call
			// programs every DDS frequency object and the reference selector.
			m_RefFreq = 0;
			m_SkewTrainingDoneDuringInit = false;
			m_GriffinPoweredOn = false;

			// Pretune slope and offset start at the base-class defaults. AlignYTOPretuneDAC
			// replaces them with measured values, and SetFLLPretuneSlopeAndOffset, SetDelayComp
			// and ZeroIntegratorVoltage all read them.
			m_YTOPretuneSlope = DDSSynthesizer.sm_DefaultYTOPretuneSlope;
			m_YTOPretuneOffset = DDSSynthesizer.sm_DefaultYTOPretuneOffset;
			// A scale of 1.0 leaves SetDelayComp's DAC code unchanged; row 0 of the sweep control
			// cal file can overwrite it.
			m_DelayCompScale = 1.0;
			m_StatusReporter = global::StatusReporter.Instance;
		}

		#region	Data Model Markers
		/// <summary>
		/// Bit image of the segment-control latch. Each field is masked to its width and shifted
		/// into place. RefDivide takes five bits (8-12), so values above 31 wrap, and bits 14-15
		/// and 18-19 stay zero.
		/// </summary>
		private class SegmentControl
		{
			public byte LastSegment;
			public byte LOGateEnable;
			public byte ZeroSpan;
			public byte SyncMode;
			public byte LOReadyEnable;
			public byte ErrorMode;
			public byte GatedSwpstatusEnable;
			public byte RefDivide;
			public byte RefDivideX2;
			public byte ExtendLOReady;
			public byte StopFreqHold;
			public byte PretuneDACSampHold;

			public uint LatchValue
			{
				get
				{
					// Example: LastSegment=1, SyncMode=3 and RefDivide=8 give 1 | (3<<3) | (8<<8)
					// = 1 + 24 + 2048 = 2073.
					uint latchValue = (uint)((LastSegment & 0x01) | ((LOGateEnable & 0x01) << 1) |
											 ((ZeroSpan & 0x01) << 2) | ((SyncMode & 0x03) << 3) |
											 ((LOReadyEnable & 0x01) << 5) | ((ErrorMode & 0x01) << 6) |
											 ((GatedSwpstatusEnable & 0x01) << 7) |
											 ((RefDivide & 0x1F) << 8) | ((RefDivideX2 & 0x1) << 13) |
											 ((ExtendLOReady & 0x01) << 16) | ((StopFreqHold & 0x01) << 17) |
											 ((PretuneDACSampHold & 0x01) << 20));

					return latchValue;
				}
			}
		}

		/// <summary>
		/// Bit image of the loop-gain latch. The PLL fields fill bits 0-6, and the FL-prefixed
		/// fields use the same layout shifted up by seven, into bits 7-13.
		/// </summary>
		private class LoopGain
		{
			public byte LoopGainAtten;
			public byte LbwNarrow;
			public byte LbwMid;
			public byte PllLpfSelect;
			public byte Int1Disable;
			public byte FLLoopGainAtten;
			public byte FLLbwNarrow;
			public byte FLLbwMid;
			public byte FLPllLpfSelect;
			public byte FLInt1Disable;

			public ushort LatchValue
			{
				get
				{
					// Example: LoopGainAtten=3 and FLLoopGainAtten=6 with all flags zero give 3 |
					// (6<<7) = 3 + 768 = 771.
					ushort latchValue = (ushort)((LoopGainAtten & 0x07) | ((LbwNarrow & 0x01) << 3) |
												((LbwMid & 0x01) << 4) | ((PllLpfSelect & 0x01) << 5) |
												((Int1Disable & 0x01) << 6) | ((FLLoopGainAtten & 0x07) << 7) |
												((FLLbwNarrow & 0x01) << 10) | ((FLLbwMid & 0x01) << 11) |
												((FLPllLpfSelect & 0x01) << 12) | ((FLInt1Disable & 0x01) << 13));
					return latchValue;
				}
			}
		}

		/// <summary>
		/// Bit image of the loop-control latch. ProgramLOSegmentRAM fills it through the SetSCD*
		/// helpers, SetFLL and SetDelayComp.
		/// </summary>
		private class LoopControl
		{
			public byte EsotDivide;
			public byte XAtten;
			public byte LoopMode;
			public byte XBand;
			public byte FastSweep;
			public byte NoiseFilter;
			public byte RefBPF;

			public uint LatchValue
			{
				get
				{
					// EsotDivide needs no mask because a byte already fits bits 0-7. Example:
					// EsotDivide=40, LoopMode=2 and FastSweep=1 give 40 + 8192 + 65536 = 73768.
					uint latchValue = (uint)(EsotDivide | ((XAtten & 0x0F) << 8) | ((LoopMode & 0x03) << 12) |
											 ((XBand & 0x03) << 14) | ((FastSweep & 0x01) << 16) |
											 ((NoiseFilter & 0x01) << 17) | ((RefBPF & 0x03) << 18));
					return latchValue;
				}
			}
		}
		#endregion

		#region Other Classes/Fields/Properties

		/// <summary>
		/// Bit masks shared by the interrupt status, enable and clear latches. Bit 0x0001 is the
		/// SRQ master enable, which the InterruptEnableMask and InterruptClear setters handle apart
		/// from the event bits.
		/// </summary>
		private class LOInterrupts
		{
			public const ushort SRQEnable = 0x0001;
			public const ushort Relock = 0x0002;
			public const ushort LockError = 0x0004;
			public const ushort AutoLockFailed = 0x0010;
			public const ushort AutoLockRelock = 0x0020;
			public const ushort DBTempSensorError = 0x0800;
			/// <summary>
			/// SSMIntrps works out to 0x0014 and SupportedInterrupts to 0x0836. SRQEnable is in
			/// neither, and StatusInterrupt treats any bit outside SupportedInterrupts as
			/// unanticipated.
			/// </summary>
			public const ushort SSMIntrps = (LockError | AutoLockFailed);
			public const ushort SupportedInterrupts = (DBTempSensorError | AutoLockRelock | AutoLockFailed | LockError | Relock);
		};

		/// <summary>
		/// These spur testpoint getters read the base-class saved spur data and return 0 if the
		/// read throws any exception.
		/// </summary>
		[AnalogDebugTestpoint("DDSSpurDataDDSStart")]
		public double SpurStart
		{
			get
			{
				try
				{
					return DDSSynthesizer.sm_SavedSpurData.SpurLoLimitDdsFreq;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		[AnalogDebugTestpoint("DDSSpurDataDDSStop")]
		public double SpurStop
		{
			get
			{
				try
				{
					return DDSSynthesizer.sm_SavedSpurData.SpurHiLimitDdsFreq;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		[AnalogDebugTestpoint("DDSSpurDataDDSHarm")]
		public int SpurDDSHarm
		{
			get
			{
				try
				{
					return DDSSynthesizer.sm_SavedSpurData.SpurDdsHarm;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		[AnalogDebugTestpoint("DDSSpurDataClkHarm")]
		public int SpurClkHarm
		{
			get
			{
				try
				{
					return DDSSynthesizer.sm_SavedSpurData.SpurClkHarm;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		[AnalogDebugTestpoint("DDSSpurDataXMode")]
		public int SpurXMode
		{
			get
			{
				try
				{
					return DDSSynthesizer.sm_SavedSpurData.AvoidXOnly;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Unlike the spur getters above, these return the saved base-class values directly, with
		/// no exception guard.
		/// </summary>
		[AnalogDebugTestpoint("DDSSpurEffectiveBW")]
		public double SpurEffectiveBW
		{
			get
			{
				return DDSSynthesizer.sm_SavedSpurBW;
			}
		}

		[AnalogDebugTestpoint("DDSSpurFreqOffset")]
		public double SpurOffset
		{
			get
			{
				return DDSSynthesizer.sm_SavedSpurOffset;
			}
		}

		[AnalogDebugTestpoint("DDSPLLRefDivide")]
		public int RefDivide
		{
			get
			{
				return DDSSynthesizer.sm_SavedR;
			}
		}

		[AnalogDebugTestpoint("DDSPLLEsotN")]
		public int EsotN
		{
			get
			{
				return DDSSynthesizer.sm_SavedN;
			}
		}

		/// <summary>
		/// Writes the interrupt enable latch. SRQ is switched off first. The SRQ bit is stripped
		/// from the value and the rest is cached in m_InterruptMask. SRQ is then added back only
		/// when at least one event bit is enabled. Example: a value of 0x0006 caches 0x0006 and
		/// writes 0x0007; a value of 0 writes 0 and leaves SRQ off.
		/// </summary>
		protected ushort InterruptEnableMask
		{
			set
			{
				ml_SRQEnable.Set((ushort)0);
				ushort setMask = (ushort)(value & ~LOInterrupts.SRQEnable);
				m_InterruptMask = setMask;

				if (0 != setMask)
					setMask = (ushort)(setMask | LOInterrupts.SRQEnable);

				ml_InterruptsEnable.Set(setMask);
			}
		}

		/// <summary>
		/// Clears interrupt event bits. A non-zero value (SRQ bit ignored) clears exactly those
		/// bits. Zero means clear every event bit currently set in InterruptStatus, and nothing is
		/// written if none is set. Example: a value of 0 with status 0x0014 writes 0x0014 to the
		/// clear latch.
		/// </summary>
		protected ushort InterruptClear
		{
			set
			{
				ushort clearMask = (ushort)(value & ~LOInterrupts.SRQEnable);

				if (0 == clearMask)
				{
					// Clear does not include bit 0xfffe, so clear everything set in read status.
					// (Bit 0xfffe can only be cleared by direct caller of this property).
					clearMask = (ushort)(InterruptStatus & ~LOInterrupts.SRQEnable);

					if (0 != clearMask)
						ml_InterruptsClear.Set(clearMask);
				}
				else
				{
					ml_InterruptsClear.Set(clearMask);
				}
			}
		}

		/// <summary>
		/// Raw interrupt status word; its bits follow the LOInterrupts masks.
		/// </summary>
		protected ushort InterruptStatus
		{
			get
			{
				ushort status = 0;
				ml_InterruptsStatus.Get(ref status);
				return status;
			}
		}

		/// <summary>
		/// Non-zero means the hardware is asserting SRQ. StatusInterrupt ignores the bus event
		/// unless this is set.
		/// </summary>
		protected ushort SRQStatus
		{
			get
			{
				ushort status = 0;
				ml_SRQStatus.Get(ref status);
				return (status);
			}
		}

		#endregion

		#region	Management Methods

		/// <summary>
		/// Must run before Init. Hardware is looked up by name with 'as', so an item that is
		/// missing or of another type leaves its field null; m_BusCtrl, m_SynthLODrive,
		/// m_HWCapability and the two 2400 MHz switches are null-checked before use.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			thisLO = this;		// Required by DDS Synth internal base classes

			m_SynthLODrive = hwMgr.GetHardware("SynthLODrive") as SignalConnection;
			m_Ref2400MHzPLLGainZero = hwMgr.GetHardware("Ref2400MHzPLLGainZeroSwitch") as SignalConnection;
			m_Ref2400MHzPLLPole = hwMgr.GetHardware("Ref2400MHzPLLPoleSwitch") as SignalConnection;
			m_Reference = hwMgr.GetHardware("SecondLO") as SecondLOPlus;

			m_DDSControl = hwMgr.GetHardware("GriffinDDSControl") as GriffinDDSControl;
			m_DDSSegStartFreq = hwMgr.GetHardware("DDSSegStartFreq") as DDSFrequency;
			m_DDSSegStopFreq = hwMgr.GetHardware("DDSSegStopFreq") as DDSFrequency;
			m_DDSSegPostStopFreq = hwMgr.GetHardware("DDSSegPostStopFreq") as DDSFrequency;
			m_DDSSegStepFreq = hwMgr.GetHardware("DDSSegStepFreq") as DDSFrequency;
			m_DDSSegIncrFreq = hwMgr.GetHardware("DDSSegIncrFreq") as DDSFrequency;
			m_MainADC = hwMgr.GetHardware("DDSSynthMainADC") as DDSSynthMainADC;

			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

			if (null != m_BusCtrl)
			{
				// The delegate is kept in m_EventHandler so that Shutdown can detach the same
				// instance from SRQnInterrupt.
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new System.EventHandler(StatusInterrupt);
			}

			AlignDataFactory adf = AlignDataFactory.Instance;

			BasicCalFile calFile = adf.GetCalFile("DDSInitInfos") as BasicCalFile;

			if (calFile != null)
			{
				// Handlers kept in fields (this one and m_ConfigOptionHandler) can be removed
				// later by reference. Shutdown detaches the DDSInitInfos handler through this
				// field.
				calFile.ItemChanged += m_GriffinInfoHandler = new BasicCalFile.ItemChangedEventHandler(GriffinInfosRowChanged);
			}

			calFile = adf.GetCalFile("DDSDebugControl") as BasicCalFile;

			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DebugControlRowChanged);
			}

			calFile = adf.GetCalFile("DDSSweepControl") as BasicCalFile;

			if (calFile != null)
			{
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SweepControlRowChanged);
			}

			calFile = AlignDataFactory.Instance.GetCalFile("DDSConfigOptions") as BasicCalFile;

			if (calFile != null)
			{
				calFile.ItemChanged += m_ConfigOptionHandler = new BasicCalFile.ItemChangedEventHandler(DDSConfigRowChanged);
			}

			m_HWCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

			// Load up the latches
			ml_SafeStateLatch.Bind(hwMgr);
			// Each ManagedLatch must be bound to the hardware manager before Get, Set or Value is
			// used. The interrupt properties and the Griffin and AD9520 write helpers all go
			// through these latches.
			ml_StatusLatch.Bind(hwMgr);
			ml_GriffinWrite.Bind(hwMgr);
			ml_GriffinReadAddr.Bind(hwMgr);
			ml_GriffinRead.Bind(hwMgr);
			ml_GriffinStatus.Bind(hwMgr);
			ml_GriffinStatusMask.Bind(hwMgr);
			ml_SegmentStartCount.Bind(hwMgr);
			ml_SegmentControl.Bind(hwMgr);
			ml_LoopCtrl.Bind(hwMgr);
			ml_LoopGain.Bind(hwMgr);
			ml_PretuneSlope.Bind(hwMgr);
			ml_PretuneOffset.Bind(hwMgr);
			ml_DelayComp.Bind(hwMgr);
			ml_DebugTC.Bind(hwMgr);
			ml_PostSweepDelayCounter.Bind(hwMgr);
			ml_PostGateDelayCounter.Bind(hwMgr);
			ml_MBCtrlDDSDivSync.Bind(hwMgr);
			ml_MBCtrlDBPwrOn.Bind(hwMgr);
			ml_MBCtrlPLLShort.Bind(hwMgr);
			ml_MBCtrlDBThermProtectEn.Bind(hwMgr);
			ml_MBCtrlAutoLockTrigger.Bind(hwMgr);
			ml_MBCtrlMainCoilPrecharge.Bind(hwMgr);
			ml_StatusDBPwrStatus.Bind(hwMgr);
			ml_SCDtoSCLStrobe.Bind(hwMgr);
			ml_AD9520Ctrl.Bind(hwMgr);
			ml_SweepDelayCounter.Bind(hwMgr);
			ml_SkipIntSwpCount.Bind(hwMgr);
			ml_StepStrobeCount.Bind(hwMgr);
			ml_StepStrobeDelay.Bind(hwMgr);
			ml_StepStrobeMode.Bind(hwMgr);
			ml_PLLLockTimer.Bind(hwMgr);
			ml_SweepStartUnlockMaskTimer.Bind(hwMgr);
			ml_InterruptsStatus.Bind(hwMgr);
			ml_InterruptsEnable.Bind(hwMgr);
			ml_InterruptsClear.Bind(hwMgr);
			ml_SRQStatus.Bind(hwMgr);
			ml_SRQEnable.Bind(hwMgr);
			ml_FPGAVersion.Bind(hwMgr);
			ml_SegCntr.Bind(hwMgr);
		}

		/// <summary>
		/// Startup sequence. SuppressUnlockReporting stays true throughout, so a lock failure
		/// inside SetupFullSweep is reported but not thrown. The flag is cleared and the unlock
		/// state reset at the end.
		/// </summary>
		public override void Init()
		{
			SuppressUnlockReporting = true;
			base.Init();

			DDSSynthesizer.ClearSpurData();

			// An enable mask of zero disables all event interrupts and SRQ. Then a clear value of
			// zero wipes any event bits still set from before.
			InterruptEnableMask = 0;
			InterruptClear = 0;

			if (null != m_HWCapability)
			{
				m_HWCapability.AddLOCapabilities(this.Name, LOCapabilityContainer);
			}

			if (null != m_SynthLODrive)
			{
				m_SynthLODrive.SignalOn = true;
			}

			// 7.2e9 is above the 4.9e9 threshold in SetRefFrequency, so reference input 1 is
			// selected. SetFLLPretuneSlopeAndOffset later divides by this cached value.
			SetRefFrequency(7.2e9);

			// InitGriffin powers and trains the DDS board and re-enables the temperature
			// interrupt. InitDDSDivider afterwards programs the divider through the WriteAD9520
			// latch.
			InitGriffin();
			m_DDSControl.InitVRefAnB();

			InitDDSDivider();

			ml_DebugTC.Set((byte)1);

			ml_PostSweepDelayCounter.Set(0u);

			// Enables precharge current to main coil
			ml_MBCtrlMainCoilPrecharge.Set((byte)1);

			SuppressUnlockReporting = false;
			ReportClearUnlock();
		}

		/// <summary>
		/// Reverses Init. SRQ is silenced first, so no interrupt is handled while board power and
		/// thermal protection are switched off. Then ml_SafeStateLatch is set and the event
		/// handlers are detached before the base shutdown.
		/// </summary>
		public override void Shutdown()
		{
			ml_SRQEnable.Set((ushort)0);

			// Turn off the Griffin's temp shutdown circuit
			ml_MBCtrlDBThermProtectEn.Set(0u);

			ml_MBCtrlDBPwrOn.Set(0u);
			// Clearing the flag keeps DisableSSM, EnableSSM and SetupFullSweep from enabling the
			// temperature interrupt for an unpowered board.
			m_GriffinPoweredOn = false;
			ml_SafeStateLatch.Set((byte)1);

			if (null != m_BusCtrl && null != m_EventHandler)
			{
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			}

			m_EventHandler = null;

			if (null != m_GriffinInfoHandler)
			{
				(AlignDataFactory.Instance.GetCalFile("DDSInitInfos") as BasicCalFile).ItemChanged -= m_GriffinInfoHandler;
				m_GriffinInfoHandler = null;
			}

			base.Shutdown();
		}

		/// <summary>
		/// Does anything specific to this implemenation of LO.
		/// </summary>
		/// <param name="segments">A list of all segments to post-process, as it appears before cal and error justification had a chance to change the sweep segmentation </param>
		public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
		{
			// Walks every LO segment in sweep order. After each Timer segment whose TGState is
			// false, it inserts CalcTransitionSegments' result leading to the following LO
			// segment: the next one in the same list, or the first one of the next
			// SweepSegmentInfo. firstLOSeg is the first LO segment seen. lastLOSeg ends up as the
			// target of the last such transition, or as the final segment itself.
			LODataAcqSegment firstLOSeg = null;
			LODataAcqSegment lastLOSeg = null;
			for (int segIdx = 0; segIdx < segments.Length; segIdx++)
			{
				SweepSegmentInfo segment = segments[segIdx];

				for (int i = 0; i < segment.LOSegments.Count; ++i)
				{
					LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[i];
					if (null == firstLOSeg)
						firstLOSeg = loSegment;

					if (SegmentType.Timer == loSegment.SegmentType && !loSegment.TGState)
					{
						LODataAcqSegment nextLoSegment;
						if (segment.LOSegments.Count - 1 == i)
						{
							if (segIdx == segments.Length - 1)
							{
								// Last LO segment of the sweep
								lastLOSeg = loSegment;
								// The final segment of the sweep gets no forward transition here;
								// the wrap-around transition is added after the loop.
								continue;
							}
							nextLoSegment = (LODataAcqSegment)(segments[segIdx + 1].LOSegments[0]);
						}
						else
						{
							nextLoSegment = (LODataAcqSegment)segment.LOSegments[i + 1];
						}

						lastLOSeg = nextLoSegment;

						LODataAcqSegment[] loSegments = CalcTransitionSegments(loSegment, nextLoSegment);

						foreach (LODataAcqSegment lo in loSegments)
						{
							// Pre-incrementing i places each transition after the previous insert
							// and makes the outer loop skip the inserted segments, so transitions
							// are never expanded themselves.
							segment.LOSegments.Insert(++i, lo);
						}
					}
				}
			}

			// Appends a transition from lastLOSeg back to firstLOSeg at the very end of the last
			// list, so the repeating sweep returns to its start. It is skipped when both are the
			// same segment or when no qualifying segment was found.
			if (null != firstLOSeg && null != lastLOSeg && firstLOSeg != lastLOSeg)
			{
				LODataAcqSegment[] loSegments = CalcTransitionSegments(lastLOSeg, firstLOSeg);

				foreach (LODataAcqSegment lo in loSegments)
				{
					segments[segments.Length - 1].LOSegments.Insert(segments[segments.Length - 1].LOSegments.Count, lo);
				}
			}
		}

		/// <summary>
		/// Allows the noise filter; Tune instead passes false to SetupFullSweep.
		/// </summary>
		public override void InitializeFullSweep(SweepSegmentInfo[] segments)
		{
			SetupFullSweep(segments, true);
		}

		/// <summary>
		/// Does nothing when the SSM enable bit is already clear. Otherwise it clears the enable,
		/// run and reset bits, leaves only the temperature interrupt enabled if the board is
		/// powered, clears pending events and flushes bus I/O.
		/// </summary>
		public override void DisableSSM()
		{
			ushort enBit = (ushort)m_DDSControl.ml_CtrlSSMEn.Value;

			if (0 != enBit)
			{
				m_DDSControl.ml_CtrlSSMEn.Set((byte)0);
				m_DDSControl.ml_CtrlSwpRun.Set((byte)0);
				m_DDSControl.ml_CtrlSwpRst.Set((byte)0);
				InterruptEnableMask = (ushort)(m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0);
				InterruptClear = 0;
				if (null != m_BusCtrl)
					m_BusCtrl.SyncIo();
			}
		}

		/// <summary>
		/// Does nothing when the SSM is already enabled. Pending events are cleared before the
		/// lock-error and auto-lock-failed interrupts are enabled, so stale status cannot raise
		/// SRQ. The sweep reset bit is set before the enable bit.
		/// </summary>
		public override void EnableSSM()
		{
			ushort enBit = (ushort)m_DDSControl.ml_CtrlSSMEn.Value;

			if (0 == enBit)
			{
				InterruptClear = 0;
				InterruptEnableMask = (ushort)(LOInterrupts.SSMIntrps |
											   (m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0));
				m_DDSControl.ml_CtrlSwpRst.Set((byte)1);
				m_DDSControl.ml_CtrlSSMEn.Set((byte)1);
				if (null != m_BusCtrl)
					m_BusCtrl.SyncIo();
			}
		}

		/// <summary>
		/// When StartCounterNeedsReset is set, the SSM is stopped and both the segment start
		/// counter and the internal sweep counter are reset. Otherwise strobe 512 is issued only
		/// when the sweep has exactly one LO segment and it is a Timer segment that is neither Tune
		/// nor ZeroSpan.
		/// </summary>
		public override void ResetStartCounter()
		{
			if (StartCounterNeedsReset)
			{
				DisableSSM();
				ml_SegmentStartCount.Set((ushort)0);

				// Stop and reset the internal sweep counter
				// (Only used for analog zero-span tracking path)
				m_DDSControl.ml_Strobe.Set((ushort)2);

				if (null != m_BusCtrl)
					m_BusCtrl.SyncIo();
			}
			else
			{
				int loSegCount = 0;
				if (1 == LOSegments.Length)
				{
					for (int i = 0; i < LOSegments.Length; i++)
					{
						LODataAcqSegment segment = LOSegments[i];

						if (segment.SegmentType == SegmentType.Timer
							&& 0 == (segment.SweepMode & LOSweepMode.Tune)
							&& 0 == (segment.SweepMode & LOSweepMode.ZeroSpan))
						{
							loSegCount++;
						}
					}

					long ssmCntr = (long)ml_SegCntr.Value;

					if (1 == loSegCount)
					{
						// Stop and reset the internal sweep counter
						// (Only used for analog zero-span tracking path)
						m_DDSControl.ml_Strobe.Set(512);
					}

				}
			}
		}

		public override void SoftwareGateControlBackupStep()
		{
		}

		/// <summary>
		/// nBuckets is ignored; the request becomes a Normal-mode Sweep.
		/// </summary>
		public override void SetupSweep(double startFreq, double stopFreq, double sweepTime, int nBuckets)
		{
			Sweep(startFreq, stopFreq, sweepTime, LOMode.Normal);
		}

		public override void Tune(double freq)
		{
			Tune(freq, LOMode.Normal);
		}

		#endregion

		#region	Critical Sweep Control Methods

		/// <summary>
		/// Acts only when the value changes. All five DDS frequency objects get the same reference
		/// so their frequency words stay consistent. References above 4.9e9 select input 1, all
		/// others input 0.
		/// </summary>
		public override void SetRefFrequency(double refFreq)
		{
			if (refFreq != m_RefFreq)
			{
				m_RefFreq = refFreq;

				m_DDSSegStartFreq.RefFreq = refFreq;
				m_DDSSegStopFreq.RefFreq = refFreq;
				m_DDSSegPostStopFreq.RefFreq = refFreq;
				m_DDSSegStepFreq.RefFreq = refFreq;
				m_DDSSegIncrFreq.RefFreq = refFreq;

				int ddsReferenceSelect = (refFreq > 4.9e9) ? 1 : 0;
				m_Reference.SelectRefFreqToLO(ddsReferenceSelect);
			}
		}

		/// <summary>
		/// Calibrates the pretune DAC so that frequency = offset + slope × code.
		/// ZeroIntegratorVoltage finds the code that nulls the loop integrator at 3800 and at 8800,
		/// with up to five tries each. The slope is the 5000 span divided by the code difference.
		/// Result [0] is -1 or -2 if the low or high point fails, and -3 if the slope differs from
		/// the default by more than sm_SlopeDeviationLimit, in which case the defaults are
		/// restored. [1] and [2] hold the slope and offset in use, and [3] holds a rescaled slope.
		/// </summary>
		public override double[] AlignYTOPretuneDAC()
		{
			double[] resultSlopeOffset = new double[5];
			bool testPass = true;
			int loop;
			int pdacLow = 0;
			int pdacHigh = 0;

			// Don't want to be starting a sweep with garbage sent to main coil.
			DisableSSM();
			m_MainADC.ADCVoffsetAlignment();

			// Driver side cap cannot be charged while in negative time pre-sweep.
			Tune(3.8e9);

			loop = 0;
			do
			{
				PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Align low Freq");
				testPass = ZeroIntegratorVoltage(YTOPretuneAlignFreqLow, ref pdacLow);
				if (testPass)
				{
					break;
				}
			} while (++loop < 5);

			if (false == testPass)
			{
				PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Low Freq test failed");
				resultSlopeOffset[0] = -1;
				return resultSlopeOffset;
			}

			// 8.8e9 is the high alignment point, YTOPretuneAlignFreqHigh expressed in MHz; the low
			// point 3.8e9 was tuned the same way before the first search.
			Tune(8.8e9);

			loop = 0;
			do
			{
				PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Align high Freq");
				testPass = ZeroIntegratorVoltage(YTOPretuneAlignFreqHigh, ref pdacHigh);
				if (testPass)
				{
					break;
				}
			} while (++loop < 5);

			if (false == testPass)
			{
				PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - High Freq test failed");
				resultSlopeOffset[0] = -2;
				return resultSlopeOffset;
			}

			// Example: pdacLow=4000 and pdacHigh=9000 give slope 5000/5000 = 1.0 and offset 3800 -
			// 1.0×4000 = -200.
			m_YTOPretuneSlope = 5000 / ((double)(pdacHigh - pdacLow));
			m_YTOPretuneOffset = (YTOPretuneAlignFreqLow - (m_YTOPretuneSlope * pdacLow));

			testPass = (Math.Abs(m_YTOPretuneSlope - sm_DefaultYTOPretuneSlope) <= sm_SlopeDeviationLimit) ? true : false;

			if ((!testPass) || PhysicsTrace.TraceLevel.HasFlag(SourceLevels.Information))
			{
				StringBuilder debugInfo = new StringBuilder();
				debugInfo.Append("DDSSynthesizerRev0::AlignYTOPretuneDAC(): Slope= ");
				debugInfo.Append(m_YTOPretuneSlope);
				debugInfo.Append(", Offset= ");
				debugInfo.Append(m_YTOPretuneOffset);

				if (!testPass)
				{
					debugInfo.Append(".\n  FAIL. Using default slope and offset.");
					m_YTOPretuneSlope = DDSSynthesizer.sm_DefaultYTOPretuneSlope;
					m_YTOPretuneOffset = DDSSynthesizer.sm_DefaultYTOPretuneOffset;
					resultSlopeOffset[0] = -3;
				}

				PhysicsTrace.Trace(TraceEventType.Critical, debugInfo.ToString());
			}
			else
			{
				resultSlopeOffset[0] = 1;
			}

			resultSlopeOffset[1] = m_YTOPretuneSlope;
			resultSlopeOffset[2] = m_YTOPretuneOffset;
			// With the same code difference of 5000 this gives 5000 / (10×5000/16384) = 1638.4.
			resultSlopeOffset[3] = 5000.0 / (10.0 * (pdacHigh - pdacLow) / 16384.0);

			return resultSlopeOffset;
		}


		/// <summary>
		/// Brings the DDS board to a trained, running state. Thermal protection is off while power
		/// changes, and a board that is already powered is power-cycled. Power status is polled
		/// every PollWaitPeriod for up to ProgramLOControllerLockWait seconds. On failure the
		/// method returns early with m_GriffinPoweredOn false. On success it writes the register
		/// setup, trains the fast port, applies the stored dither and DEM settings, and re-enables
		/// the temperature interrupt.
		/// </summary>
		public override void InitGriffin()
		{
			DelayTimer powerUpTimer = new DelayTimer();
			int gstatus;

			ml_MBCtrlDBThermProtectEn.Set(0u);

			if (m_GriffinPoweredOn)
			{
				// Power is already on, so cycle the power to init the Griffin DDS.
				ml_MBCtrlDBPwrOn.Set(0u);
				m_GriffinPoweredOn = false;
				// While power is off the temperature interrupt is removed from the cached mask; it
				// is added back only after power-up succeeds near the end of this method.
				InterruptEnableMask = (ushort)(m_InterruptMask & ~((ushort)LOInterrupts.DBTempSensorError));
				IoDelay(DBResetWait);
				ml_MBCtrlDBPwrOn.Set(1u);
				IoDelay(0.55);
			}
			else
			{
				ml_MBCtrlDBPwrOn.Set(1u);
			}

			// Ensure power is on
			uint powerStatus = 0;
			powerUpTimer.SetDelay(ProgramLOControllerLockWait);

			do
			{
				IoDelay(PollWaitPeriod);
				ml_StatusDBPwrStatus.Get(ref powerStatus);
			} while (powerStatus == 0 && !powerUpTimer.DelayDone());

			SystemTimer.Tarry(DBPowerOnWait);     // Give DDS a little time to power up.

			if (0 == powerStatus)
			{
				// In simulation a missing power status returns silently. On real hardware the
				// board is switched off again and the failure is traced and logged.
				if (!SimulatedHardware)
				{
					ml_MBCtrlDBPwrOn.Set(0u);	// Ensure DDS DAC is off.

					string msg = "InitGriffin() - LO DDS DAC status: Power on failure";
					PhysicsTrace.Trace(TraceEventType.Critical, msg);
					PhysicsTrace.PostToLog(System.Diagnostics.EventLogEntryType.Error, msg);
				}
				return;
			}

			m_GriffinPoweredOn = true;

			// If Griffin DDS power is OK, then turn on temp shutdown circuit
			ml_MBCtrlDBThermProtectEn.Set(1u);
			// Ensure GPIO By Land signal Status [0]=VDDA3.3p=1  [1]=VDD1.8p=1 
			m_DDSControl.PowerUp();
			// Ensure Reset the Griffin DDS
			m_DDSControl.ResetGriffin();
			// Vco Divider = 0
			WriteGriffin(99, 0);
			// Comparator Window Bias Enable
			// This differs from the original schematic
			WriteGriffin(104, 0x98E8);
			// Clock Distribution Divider Control by 0
			WriteGriffin(105, 0);
			// Digital Clock Enable
			WriteGriffin(101, 0x18);
			// Comparator Offset Calibration Enable
			WriteGriffin(64, 4);
			// Griffin Control Strobe P0Comp Approximation
			m_DDSControl.ml_Strobe.Set((ushort)256);
			// Disable Comparator Offset Calibration Enable
			WriteGriffin(64, 8192);

			// Retry here is just for the test printout, in the loop Skew Training and Bonding
			// are retried
			int nInitRetry = 0;

			StringBuilder errMsgBuilder = new StringBuilder();
			errMsgBuilder.Append("Init Griffin status = ");

			// The block repeats while any of the low 13 status bits is set. Because the check is
			// ++nInitRetry <= 5 after each pass, there are at most six passes. The status from
			// every pass is appended to one trace line.
			do
			{
				// Comparator Offset
				WriteGriffin(64, 4096);	// Comparator Offset Calibration Start
				// Comparator Offset Calibration Enable
				WriteGriffin(64, 0x4000);
				WriteGriffin(61, 1);    // Scale for XYtune range

				// NCO Enable and set oscillator ref to 600K
				WriteGriffin(72, 0x3FFFF);
				WriteGriffin(73, 0x3F);
				WriteGriffin(74, 0x3FFFF);
				WriteGriffin(75, 0x3F);
				// Ref mult = 64 (This is function of LO ref, not DDS ref!)
				WriteGriffin(17, 132608);
				WriteGriffin(49, 132608);
				WriteGriffin(63, 1);    // Carrier On

				WriteGriffin(17, 0);	// Power Up DAC Channel
				WriteGriffin(49, 0);	// Power Up DAC Channel
				WriteGriffin(16, 0x7FFF);  // Reference Divider Ratio register

				WriteGriffin(7, 0xD555);

				// Check Status
				gstatus = ReadGriffinStatusReg();
				gstatus &= 0x1FFF;
				errMsgBuilder.AppendFormat("0x{0:x}, ", gstatus);

			} while (0 != gstatus && ++nInitRetry <= 5);

			PhysicsTrace.Trace(TraceEventType.Critical, errMsgBuilder.ToString());


			WriteGriffin(70, 2);   // Fast port 1 enable and port1 inv clk
			WriteGriffin(87, 0xEF);  // Outclk now
			// Additional 
			WriteGriffin(97, 0x7);
			WriteGriffin(96, 0x1FF0);
			WriteGriffin(95, 0x0);
			WriteGriffin(94, 0xEFFF);
			WriteGriffin(93, 0x3FFFF);
			WriteGriffin(92, 0x3FFFF);
			WriteGriffin(91, 0x3FFFF);
			WriteGriffin(90, 0x3FFFF);
			WriteGriffin(89, 0x3FFFF);
			WriteGriffin(88, 0x3FFFF);

			// m_SkewTrainingDoneDuringInit is still false here, so this call runs full skew and
			// bonding training. Setting the flag afterwards lets the next external call return a
			// readback without retraining.
			InitGriffinFastPort();

			m_SkewTrainingDoneDuringInit = true;
			SetGriffinDither(sm_InitDitherState);
			SetGriffinDEMPermute(sm_InitDEMPermuteState);

			m_DDSControl.InitADCADS1258();
			m_DDSControl.InitTempSensorADT7461();

			// The temperature event raised during power-up is cleared before DBTempSensorError is
			// added back to the cached enable mask.
			if (m_GriffinPoweredOn)
			{
				// Enable interrupts.
				InterruptClear = LOInterrupts.DBTempSensorError;
				InterruptEnableMask = (ushort)(m_InterruptMask | LOInterrupts.DBTempSensorError);
			}

			m_DDSControl.ml_CtrlDebugSelect.Set((ushort)7);
		}

		/// <summary>
		/// Returns 26 values: entries 0-23 are signed skew readings, entry 24 is the clock delay
		/// reading, and entry 25 is a success flag (1 or 0). Right after InitGriffin it only reads
		/// back and reports success, clearing the once-only flag. Otherwise it runs skew training
		/// and then bonding training, polling the status done bits. While any skew reading lies
		/// outside the valid range, it retries with the next initial delay from nGStatusRetryDis,
		/// up to six attempts in all.
		/// </summary>
		public override int[] InitGriffinFastPort()
		{
			int[] skewRegVals = new int[26];

			if (m_SkewTrainingDoneDuringInit)
			{
				m_SkewTrainingDoneDuringInit = false;
				ReadGriffinSkewReg(skewRegVals);
				skewRegVals[25] = 1;
				return skewRegVals;
			}

			bool redoInit;
			int gstatus;
			int nInitRetry = 0;
			int nPollRetry = 0;
			int[] nGStatusRetryDis = new int[] { 58, 38, 68, 28, 78, 18 };

			WriteGriffin(0x41, 272);        // Default Out Delays=0x1 then full 16 bits
			WriteGriffin(0x62, 12408);
			WriteGriffin(0x62, 65536);      // 8 times to touch all memory

			do
			{
				StringBuilder debugInfo = new StringBuilder();

				// Try to do Skew Training
				// Set indirect address 64 bit4
				m_DDSControl.ml_CtrlSkewTrainingEn.Set((ushort)1);
				WriteGriffin(0x40, 0x0080);      // Griffin Control 'Skew Training Start'
				IoDelay(DBResetWait);

				do
				{
					gstatus = ReadGriffinStatusReg();
					gstatus &= 0x0080;
					nPollRetry++;
				} while (0 == gstatus && nPollRetry < MiscLOControlConsts.MaxLoLockAttemtps);

				if (0 == gstatus)
				{
					PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew Training Done bit not set");
				}

				m_DDSControl.ml_CtrlSkewTrainingEn.Set((ushort)0);
				// Clear Gpio to reset the Griffin FIFO
				m_DDSControl.ml_CtrlGriffinFIFOClr.Set((ushort)1);
				IoDelay(DBResetWait);
				m_DDSControl.ml_CtrlGriffinFIFOClr.Set((ushort)0);

				// Try to do Bonding Training
				// Gpio to enable the  'Fast Port0 Bonding Training'
				m_DDSControl.ml_CtrlBondingTrainingEn.Set((ushort)1);
				// Griffin Control 'Fast Port0 Bonding Training' start
				WriteGriffin(0x40, 0x0200);

				do
				{
					// Check the 'Fast Port0 Bonding Training' Done
					gstatus = ReadGriffinStatusReg();
					gstatus &= 0x0100;
					nPollRetry++;
				} while (0 == gstatus && nPollRetry < MiscLOControlConsts.MaxLoLockAttemtps);

				if (0 == gstatus)
				{
					PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Bonding Training Done bit not set");
				}

				m_DDSControl.ml_CtrlBondingTrainingEn.Set((ushort)0);

				// Check skew alignment
				redoInit = false;
				ReadGriffinSkewReg(skewRegVals);

				debugInfo.AppendFormat("SkewTraining Try {0} results: ", nInitRetry);

				// Valid range is [-91:91]
				for (int j = 0; j < 24; ++j)
				{
					debugInfo.AppendFormat("{0}, ", skewRegVals[j]);

					if (skewRegVals[j] <= -92 || skewRegVals[j] >= 92)
					{
						redoInit = true;
						break;
					}
				}

				debugInfo.AppendFormat("InDataClk delay= {0}", skewRegVals[24]);
				PhysicsTrace.Trace(TraceEventType.Critical, debugInfo.ToString());

				if (redoInit)
				{
					// Let's do a few retries, each time with a different initial delay value
					int regValue = nGStatusRetryDis[nInitRetry];
					// The retry value goes above the low byte 0x78. For the first entry, 58, that
					// is (58<<8) + 0x78 = 14968.
					WriteGriffin(0x62, (regValue << 8) + 0x0078);
					WriteGriffin(0x62, 65536);
					PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew training error. Repeat with new initial delay value.");
				}
			} while (redoInit && ++nInitRetry < 6); // Redo InitDC

			WriteGriffin(0x41, 274);

			if (redoInit)
			{
				skewRegVals[25] = 0;
				PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew training fail with multiple initial delay values.");
			}
			else
			{
				skewRegVals[25] = 1;
				PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew training suceessful. Fast Port 0 enabled.");
			}

			return skewRegVals;
		}

		/// <summary>
		/// Sets the four divider outputs to bypass, sets the SYSREF mode, then applies the default
		/// divide of 16 with the divider enabled.
		/// </summary>
		private void InitDDSDivider()
		{
			WriteAD9520(0xF2, 4);	// CLK Divider:Phase adj;  Bypass, no invert
			WriteAD9520(0xF3, 4);	// SYNC Divider:No Ph adj; Bypass, no invert
			WriteAD9520(0xF6, 4);	// STROBE Divider:Phase adj;  Bypass, no invert
			WriteAD9520(0xFB, 4);	// SYSREF Divider: No Ph adj; Bypass, no invert
			WriteAD9520(0xF9, 0xA0);// SYSREF Request mode/Rising Edge/No Invert
			SetAD9520Divider(16, true);	// Default R divide value
		}

		/// <summary>
		/// Using the list of LOSegments generated by the Physics layer, we have to determine
		/// how to program the LO hardware and what hardware timing control signals to enable.
		/// </summary>
		/// <param name="loSegments">Array of LO parameters describing how to program hardware.</param>
		/// <returns>True if auto lock is needed.</returns>
		private bool ProgramLOSegmentRAM(LODataAcqSegment[] loSegments, bool noiseFilterOK)
		{
			// Programs one hardware segment per LO segment, in order. For each it builds
			// SegmentControl, LoopGain and LoopControl images from the segment's mode, sync,
			// gating and delay settings, and updates the shared counters and timers only when
			// their cached Value differs. It then sets the DDS frequencies and strobes the segment
			// in. The return value starts true and every recognised LOMode sets it false, so it
			// stays true only if all segments take the default branch or the array is empty.
			double ddsStart;
			double ddsStop;
			bool refDivX2;
			bool nfConfigured = false;
			bool doAutoLock = true;

			// The SSM is stopped and both counters are reset before any segment is written, so
			// programming starts at segment zero.
			DisableSSM();

			ml_SegmentStartCount.Set((ushort)0);		// Reset segment counter
			m_DDSControl.ml_Strobe.Set((ushort)2);		// Reset Sweep Counter for zero span

			for (int segIdx = 0; segIdx < loSegments.Length; segIdx++)
			{
				DDSSynthLODataAcqSegment loSeg = loSegments[segIdx] as DDSSynthLODataAcqSegment;

				SegmentControl segCtrl = new SegmentControl();
				LoopGain loopGainCtrl = new LoopGain();
				LoopControl loopCtrl = new LoopControl();

				if (segIdx == loSegments.Length - 1)
				// Last segment
				{
					segCtrl.LastSegment = 1;
				}

				if (loSeg.Sync == HADS.Sync.Auto)
				{
					segCtrl.SyncMode = (byte)MiscLOControlConsts.SyncModeAuto;
				}
				else
				{
					segCtrl.SyncMode = (byte)MiscLOControlConsts.SyncModeIntSwp;
				}

				if (loSeg.LOReadyEnable)
				{
					segCtrl.LOReadyEnable = 1;
				}

				if (0 != (loSeg.LOSegmentErrorMode & LOSegmentErrorMode.UnLock))
				{
					segCtrl.ErrorMode = 1;
				}

				if (loSeg.ExtendLOReady)
				{
					segCtrl.ExtendLOReady = 1;
				}

				// Delays larger than MaxSweepDelay (0xffffff) are clamped, not wrapped.
				uint sweepDelay = loSeg.SweepDelay;

				if (MiscLOControlConsts.MaxSweepDelay < sweepDelay)
				{
					sweepDelay = MiscLOControlConsts.MaxSweepDelay;
				}

				if (ml_SweepDelayCounter.Value != sweepDelay)
				{
					ml_SweepDelayCounter.Set(sweepDelay);
				}

				uint pllLockCount = PLLLockTimerCount(loSeg.LOMode);
				if (ml_PLLLockTimer.Value != pllLockCount)
				{
					ml_PLLLockTimer.Set(pllLockCount);
				}

				// Unlock masking at sweep start. ZeroSpan uses 1 count. A PreSweepTime longer than
				// MaxSweepStartUnlockDelay (1.023 ms) uses the full 1023. Otherwise the time is
				// rounded to counts of the 1 MHz clock, so 250.4 µs gives 250.
				if (0 != (loSeg.SweepMode & LOSweepMode.ZeroSpan))
				{
					if ((ushort)ml_SweepStartUnlockMaskTimer.Value != 1)
					{
						ml_SweepStartUnlockMaskTimer.Set((ushort)1);
					}
				}
				else if (MaxSweepStartUnlockDelay < loSeg.PreSweepTime)
				{
					ushort ddsQuasiInfinite = 1023;

					if ((ushort)ml_SweepStartUnlockMaskTimer.Value != ddsQuasiInfinite)
					{
						ml_SweepStartUnlockMaskTimer.Set(ddsQuasiInfinite);
					}
				}
				else
				{
					ushort dpSsmStartUnlockMaskCnt = (ushort)(loSeg.PreSweepTime * SweepStartUnlockMaskCountClockRate + 0.5);

					if ((ushort)ml_SweepStartUnlockMaskTimer.Value != dpSsmStartUnlockMaskCnt)
					{
						ml_SweepStartUnlockMaskTimer.Set(dpSsmStartUnlockMaskCnt);
					}
				}

				// ZeroSpan together with Tune also holds the stop frequency and sets nfConfigured,
				// which later drives IntSwpDc. The noise filter bit additionally needs
				// noiseFilterOK.
				if (0 != (loSeg.SweepMode & LOSweepMode.ZeroSpan))
				{
					segCtrl.ZeroSpan = 1;
					if (0 != (loSeg.SweepMode & LOSweepMode.Tune))
					{
						nfConfigured = true;
						segCtrl.StopFreqHold = 1;
						if (noiseFilterOK == true)
						{
							loopCtrl.NoiseFilter = 1;
						}
					}
				}

				// With delay compensation the segment also enables gated sweep status; without it
				// the loop runs in FastSweep.
				if (loSeg.ApplyDelayCompensation)
				{
					SetDelayComp(loSeg.Start.LOFreq, loSeg.Stop.LOFreq, loSeg.SweepTime, ref loopCtrl);
					segCtrl.GatedSwpstatusEnable = 1;
				}
				else
				{
					loopCtrl.FastSweep = 1;
				}


				// Software gating applies only to Timer segments outside a hardware-accelerated
				// list sweep. TGState or RF preselector step mode forces zero span instead.
				// Otherwise the LO gate is enabled and the post-gate delay follows the segment. In
				// every other case that delay is forced to 0.
				bool useGating = false;
				if (GateMethod == Agilent.Physics.GateMethod.Software
					&& !loSeg.HwAccListSweep
					&& loSeg.SegmentType == SegmentType.Timer)
				{
					if (loSeg.TGState || loSeg.RFPreselStepMode)
					{
						segCtrl.ZeroSpan = 1;
					}
					else
					{
						segCtrl.LOGateEnable = 1;
						useGating = true;
					}
				}

				if (useGating)
				{
					if (loSeg.PostSweepDelay != ml_PostGateDelayCounter.Value)
					{
						ml_PostGateDelayCounter.Set(loSeg.PostSweepDelay);
					}
				}
				else if (0 != ml_PostGateDelayCounter.Value)
				{
					ml_PostGateDelayCounter.Set(0u);
				}

				ddsStart = (double)((DDSSynthLOFreqInfo)loSeg.Start).DDSFreq;
				ddsStop = (double)((DDSSynthLOFreqInfo)loSeg.Stop).DDSFreq;

				// Normal, Dwell and LowPhaseNoise use the wideband PLL setup, and the two N modes
				// use the narrow one. Low_Noise_PLL uses the PLL setup plus band and attenuation.
				// Fixed uses fixed tune and always turns on the ×2 reference division. Any other
				// mode only sets band and attenuation, skips SetFLL, and leaves doAutoLock
				// unchanged.
				switch (loSeg.LOMode)
				{
				case LOMode.Normal:
				case LOMode.Dwell:
				case LOMode.LowPhaseNoise:
					SetSCDWBPLL(ref loopGainCtrl, ref loopCtrl);
					refDivX2 = (ddsStart >= RefDivideX2Freq
								|| ddsStop >= RefDivideX2Freq) ? true : false;
					SetFLL(loSeg.Divider, loSeg.ESOT, ref loopGainCtrl, ref loopCtrl);
					doAutoLock = false;
					break;

				case LOMode.WBPLLN:
				case LOMode.LowPhaseNoiseN:
					SetSCDWBPLLNarrow(ref loopGainCtrl, ref loopCtrl);
					refDivX2 = (ddsStart >= RefDivideX2Freq
								|| ddsStop >= RefDivideX2Freq) ? true : false;
					SetFLL(loSeg.Divider, loSeg.ESOT, ref loopGainCtrl, ref loopCtrl);
					doAutoLock = false;
					break;

				case LOMode.Low_Noise_PLL: //LNPLL
					SetSCDLNPLL(ref loopGainCtrl, ref loopCtrl);
					loopCtrl.XBand = (byte)loSeg.LOBand;
					loopCtrl.XAtten = (byte)m_XModeAttenBits[loSeg.LOBand];
					refDivX2 = (ddsStart >= RefDivideX2Freq
								|| ddsStop >= RefDivideX2Freq) ? true : false;
					SetFLL(loSeg.Divider, loSeg.ESOT, ref loopGainCtrl, ref loopCtrl);
					doAutoLock = false;
					break;

				case LOMode.Fixed:
					loopCtrl.LoopMode = 3;	// Fixed tune
					refDivX2 = true;
					SetFLL(loSeg.Divider, loSeg.ESOT, ref loopGainCtrl, ref loopCtrl);
					doAutoLock = false;
					break;

				default:
					refDivX2 = false;
					loopCtrl.XBand = (byte)loSeg.LOBand;
					loopCtrl.XAtten = (byte)m_XModeAttenBits[loSeg.LOBand];
					break;
				}

				if ((noiseFilterOK == true) && (loSeg.WBPLLWNoiseFilterOn == true))
				{
					loopCtrl.NoiseFilter = 1;
				}

				// With ×2 the divider is halved by integer division. Example: Divider 16 gives
				// RefDivide 8 plus the X2 flag, and Divider 17 also gives 8.
				if (refDivX2)
				{
					segCtrl.RefDivide = (byte)(loSeg.Divider / 2);
					segCtrl.RefDivideX2 = 1;
				}
				else
				{
					segCtrl.RefDivide = (byte)loSeg.Divider;
				}

				SetupDDSFrequencies(loSeg);

				if (ml_PostSweepDelayCounter.Value != loSeg.PostSweepDelay)
				{
					ml_PostSweepDelayCounter.Set(loSeg.PostSweepDelay);
				}

				// A zero count clears the step strobe delay and mode. Otherwise the delay is
				// StepDelay seconds in 100 ns units, rounded, so 20 µs gives 200, and the gated
				// strobe mode is selected.
				ushort stepStrobeCnt = (ushort)loSeg.StepStrobeCount;

				if (0 == stepStrobeCnt)
				{
					if (0 != ml_StepStrobeDelay.Value)
					{
						ml_StepStrobeDelay.Set(0u);
					}
					if (0 != (byte)ml_StepStrobeMode.Value)
					{
						ml_StepStrobeMode.Set((byte)0);
					}
				}
				else
				{
					uint stepStrobeDelay = (uint)(StepDelay(loSeg.LOMode) * 1.0e7 + 0.5);

					if (stepStrobeDelay != ml_StepStrobeDelay.Value)
					{
						ml_StepStrobeDelay.Set(stepStrobeDelay);
					}

					// From DDS path stepped gating all modes are triggered
					if (MiscLOControlConsts.GatedLOStepStrobeMode != (byte)ml_StepStrobeMode.Value)
					{
						ml_StepStrobeMode.Set((byte)MiscLOControlConsts.GatedLOStepStrobeMode);
					}
				}

				if ((ushort)ml_StepStrobeCount.Value != stepStrobeCnt)
				{
					ml_StepStrobeCount.Set(stepStrobeCnt);
				}

				if ((ushort)ml_SkipIntSwpCount.Value != (ushort)loSeg.SkipIntSwpCount)
				{
					ml_SkipIntSwpCount.Set((ushort)loSeg.SkipIntSwpCount);
				}

				// Don't write the registers if they have not changed

				if (ml_LoopCtrl.Value != loopCtrl.LatchValue)
				{
					ml_LoopCtrl.Set(loopCtrl.LatchValue);
				}

				if (ml_SegmentControl.Value != segCtrl.LatchValue)
				{
					ml_SegmentControl.Set(segCtrl.LatchValue);
				}

				if ((ushort)ml_LoopGain.Value != loopGainCtrl.LatchValue)
				{
					ml_LoopGain.Set(loopGainCtrl.LatchValue);
				}

				// The SCD-to-SCL strobe and DDS strobe 4 are issued once per segment, whether or
				// not any latch changed.
				ml_SCDtoSCLStrobe.Set((byte)1);

				// Only the Griffin DDS supports a changing segment count
				m_DDSControl.ml_Strobe.Set((ushort)4);
			}

			// IntSwpDc is set to 1 when any segment configured the noise filter through ZeroSpan
			// plus Tune, and to 0 otherwise. It is written only when it changes.
			ushort sweepDcMode = (ushort)m_DDSControl.ml_CtrlIntSwpDc.Value;

			// Sweep DC mode
			// Set when a sweep is unlocked.  Cleared by new settling using synch mode 1
			// Will be ignored when ZeroSpan mode is active.
			if (nfConfigured)
			{
				if (1 != sweepDcMode)
				{
					m_DDSControl.ml_CtrlIntSwpDc.Set((ushort)1);
				}
			}
			else
			{
				if (0 != sweepDcMode)
				{
					m_DDSControl.ml_CtrlIntSwpDc.Set((ushort)0);
				}
			}

			// Done
			m_DDSControl.ml_Strobe.Set((ushort)2);

			return (doAutoLock);
		}

		/// <summary>
		/// postStopFreq is GateBackupNFStep when that is non-zero. Otherwise it is NFStep when
		/// SweepMode equals exactly Stepped (combined flags do not match), and 0 in all other
		/// cases.
		/// </summary>
		private void SetupDDSFrequencies(DDSSynthLODataAcqSegment ddsLoSegment)
		{
			decimal postStopFreq = 0;
			decimal ddsStartFreq = ((DDSSynthLOFreqInfo)ddsLoSegment.Stop).DDSFreq;

			if (0 != ddsLoSegment.GateBackupNFStep)
			{
				postStopFreq = (decimal)ddsLoSegment.GateBackupNFStep;
			}
			else
			{
				if (LOSweepMode.Stepped == ddsLoSegment.SweepMode)
				{
					postStopFreq = (decimal)ddsLoSegment.NFStep;
				}
			}

			ProgramDDSSegmentFrequencies(((DDSSynthLOFreqInfo)ddsLoSegment.Start).DDSFreq,
										 ((DDSSynthLOFreqInfo)ddsLoSegment.Stop).DDSFreq,
										  ddsStartFreq, postStopFreq, ddsLoSegment.SweepTime);
		}

		/// <summary>
		/// Set the DDS SSM Start, Stop, Increment, PostStop and Step frequencies.
		/// </summary>
		/// <param name="startFreq"></param>
		/// <param name="stopFreq"></param>
		/// <param name="postStopFreq"></param>
		/// <param name="stepFreq"></param>
		/// <param name="sweepTime"></param>
		private void ProgramDDSSegmentFrequencies(decimal startFreq, decimal stopFreq, decimal postStopFreq, decimal stepFreq, double sweepTime)
		{
			// The increment is per SSM clock tick. A span under 1e-3 counts as zero span: the
			// minimum increment is used, and the stop is pushed out by that increment times the
			// tick count so the machine still steps. Otherwise increment = span / (sweepTime ×
			// SsmClockFreq); for example, 100 MHz over 1000 ticks gives 100 kHz per tick. A
			// sweepTime of zero or less leaves the increment at 0.
			decimal increment = 0;

			m_DDSSegStartFreq.Set(startFreq);

			decimal ddsStopFreq;

			if (Math.Abs(stopFreq - startFreq) < (decimal)1E-3)
			{
				// Zero span, just do single step
				increment = m_DDSSegStartFreq.GetMinFreqIncrement();
				ddsStopFreq = startFreq + increment * (decimal)(sweepTime * DDSSynthesizer.SsmClockFreq);
			}
			else
			{
				if (sweepTime > 0)
				{
					increment = (stopFreq - startFreq) / (decimal)(sweepTime * DDSSynthesizer.SsmClockFreq);
				}
				ddsStopFreq = stopFreq;
			}
			m_DDSSegStopFreq.Set(ddsStopFreq);
			m_DDSSegIncrFreq.Set(increment);

			m_DDSSegPostStopFreq.Set(postStopFreq);

			m_DDSSegStepFreq.Set(stepFreq);
		}

		/// <summary>
		/// Converts the segment's frequency slope into a DAC code centred on 2048. The span is
		/// scaled to pretune DAC codes through m_YTOPretuneSlope and spread over sweepTime. Both
		/// branches give factor = pdSlope × -17787, because 14700×1.21 equals 1470×12.1; the
		/// large-slope branch also sets FastSweep. The code is scaled by m_DelayCompScale and
		/// clamped, so a zero span yields 2048.
		/// </summary>
		private void SetDelayComp(double loStartFreq, double loStopFreq, double sweepTime, ref LoopControl loopControl)
		{
			double slopeStopDif = (loStopFreq - loStartFreq) / (double)SweepStartUnlockMaskCountClockRate / m_YTOPretuneSlope; // voltage)
			double dacSlopeStopDif = slopeStopDif / 1638.4;
			double pdSlope = (dacSlopeStopDif * 1E-7) / sweepTime;

			double manualSlope = pdSlope * 14700;

			// if it's too large
			double factor;

			if (Math.Abs(manualSlope) > 2)
			{
				manualSlope = pdSlope * 1470;
				factor = manualSlope * -12.1;
				loopControl.FastSweep = 1;
			}
			else
			{
				factor = manualSlope * -1.21;
			}

			// DAC input range is 0 to 4095
			int dcmValue = (int)Math.Round(factor * 307.969925 * m_DelayCompScale + 2048);

			if (dcmValue < 0)
			{
				dcmValue = 0;
			}
			else if (dcmValue > 4095)
			{
				dcmValue = 4095;
			}

			ml_DelayComp.Set((int)(short)dcmValue);

		}

		private void SetSCDWBPLL(ref LoopGain loopGainCtrl, ref LoopControl loopControl)
		{
			// plllsync_MBUS_WBPLLW
			loopControl.LoopMode = 2;	// Capture sweep
			loopGainCtrl.LoopGainAtten = 3;
		}

		private void SetSCDWBPLLNarrow(ref LoopGain loopGainCtrl, ref LoopControl loopControl)
		{
			// plllsync_MBUS_WBPLLWn[i]
			loopControl.LoopMode = 2;	// Capture sweep
			loopControl.NoiseFilter = 1;
			loopGainCtrl.LbwNarrow = 1;
			loopGainCtrl.LbwMid = 1;
			loopGainCtrl.PllLpfSelect = 1;
			loopGainCtrl.Int1Disable = 1;
			loopGainCtrl.LoopGainAtten = 1;
		}

		private void SetSCDLNPLL(ref LoopGain loopGainCtrl, ref LoopControl loopControl)
		{
			// plllsync_MBUS
			loopControl.LoopMode = 1;	// PLL
			loopControl.NoiseFilter = 1;
			loopGainCtrl.LoopGainAtten = 3;
		}

		/// <summary>
		/// Puts the ESOT divide n into the loop-control image and picks the FL loop gain by
		/// rounding the formula below, clamped to 0-7. Examples: n=40 gives 6.11 + 0.5, so 6; n=150
		/// gives 0; n=200 is negative and clamps to 0. It also programs the pretune slope and
		/// offset for this r and n.
		/// </summary>
		private void SetFLL(int r, int n, ref LoopGain loopGainCtrl, ref LoopControl loopControl)
		{
			loopControl.EsotDivide = (byte)n;

			//
			// Set PLL gain
			// gain = (150 - N)*7/(64*2 - 2)
			//
			int ctrl = (int)(((150.0 - n) * 7.0) / (64 * 2.0 - 2.0) + 0.5);

			if (ctrl < 0)
			{
				ctrl = 0;
			}
			else if (ctrl > 7)
			{
				ctrl = 7;
			}

			loopGainCtrl.FLInt1Disable = 1;
			loopGainCtrl.FLLoopGainAtten = (byte)ctrl;

			SetFLLPretuneSlopeAndOffset(r, n);
		}

		/// <summary>
		/// Computes the pretune latch pair for an FLL segment. pdac is the DAC code for the low
		/// alignment frequency under the current calibration. The slope term reduces to 1 /
		/// (m_YTOPretuneSlope × p), where p = 8e6 × r / n / m_RefFreq, and the offset removes frq
		/// times that term from pdac. A negative offset is shifted up by 65536 before rounding.
		/// m_RefFreq must already be non-zero, so SetRefFrequency has to run first.
		/// </summary>
		private void SetFLLPretuneSlopeAndOffset(int r, int n)
		{
			double ytoFreq = YTOPretuneAlignFreqLow;
			double pdac = (ytoFreq - m_YTOPretuneOffset) / m_YTOPretuneSlope;

			double YTO_FLL_OP1_CAP = 5000;
			double slope = YTO_FLL_OP1_CAP / m_YTOPretuneSlope;
			double p = 8.0E06 * r / (double)n / m_RefFreq;
			double s2 = YTO_FLL_OP1_CAP * p;
			double frq = YTOPretuneAlignFreqLow * p;
			double slopeLoSlopeCancel = slope / s2;
			double offset = pdac - frq * slopeLoSlopeCancel;

			if (offset < 0)
			{
				offset = offset + 65536.0;
			}

			ml_PretuneSlope.Set((ushort)(short)Math.Round(slopeLoSlopeCancel));
			ml_PretuneOffset.Set((ushort)(short)Math.Round(offset));
		}

		/// <summary>
		/// Packs an 8-bit value under its register address as latch = (reg&lt;&lt;8) + low byte of
		/// data. Example: (0xF2, 4) becomes 0xF204. Bits of data above the low byte are dropped.
		/// </summary>
		private void WriteAD9520(int reg, int data)
		{
			uint latch = (uint)((reg << 8) + (byte)data);
			ml_AD9520Ctrl.Set(latch);
		}

		/// <summary>
		/// Programs the divide ratio into all four divider outputs; with enableDivider the ratio is
		/// halved first. The ratio is split into high and low cycle counts, each stored minus one
		/// in its own nibble. Example: rVal 16 enabled gives ratio 8, counts 4 and 4, code 0x33;
		/// rVal 10 enabled gives ratio 5, high 2, low 3, code 0x12. After the update command the
		/// DivSync latch is pulsed 0 then 1.
		/// </summary>
		private void SetAD9520Divider(int rVal, bool enableDivider)
		{
			int ratio;
			if (enableDivider)
			{
				ratio = rVal / 2;
				WriteAD9520(0x1E1, 32);	// Enable divider
			}
			else
			{
				ratio = rVal;
				WriteAD9520(0x1E1, 33);	// Disable divider
			}

			// Set High/Low cycle values.
			int nHigh = ratio / 2;
			int nLow = ratio - nHigh;
			int highLow = ((nHigh - 1) << 4) + (nLow - 1);

			// Setup divider outputs
			WriteAD9520(0x190, highLow);  // CLK
			WriteAD9520(0x193, highLow);  // SYNC
			WriteAD9520(0x196, highLow);  // STROBE
			WriteAD9520(0x199, highLow);  // SYSREF

			// Update registers - internally synchs with next SYSREF
			WriteAD9520(0x232, 1);

			ml_MBCtrlDDSDivSync.Set(0u);
			ml_MBCtrlDDSDivSync.Set(1u);
		}

		/// <summary>
		/// Servo that finds the pretune DAC offset nulling the loop integrator at ytoFreq, with the
		/// slope latch held at 0. It starts from the code the current calibration predicts, clamped
		/// to 0-16383. It then repeatedly waits, reads the integrator voltage, and moves the code
		/// by 100, 50 or 10 codes per volt when |v| is above 10, above 4, or lower. It returns
		/// false after 25 iterations still above MaxIntegratorVoltageDeviation. On success pdac
		/// receives the last code written.
		/// </summary>
		private bool ZeroIntegratorVoltage(double ytoFreq, ref int pdac)
		{
			bool status;
			double vInt;
			int loop;
			ushort lastPdac = 0;

			ml_PretuneOffset.Get(ref lastPdac);
			ml_PretuneSlope.Set(0);

			double pd = (ytoFreq - m_YTOPretuneOffset) / m_YTOPretuneSlope;

			// Check pdac within limits
			if (pd < 0)
			{
				pd = 0;
			}

			if (pd > 16383)
			{
				pd = 16383;
			}

			Int16 pdacRounded = (Int16)Math.Round(pd);
			ml_PretuneOffset.Set((ushort)pdacRounded);

			ml_SCDtoSCLStrobe.Set((byte)1);
			m_DDSControl.ml_Strobe.Set((ushort)1);

			loop = 0;
			while (1 == 1)
			{
				// The settling wait grows with the last code change: 2 ms plus 2 µs per code,
				// scaled by the slope. Example: a 1000-code step at slope 1.0 waits 4 ms.
				double adcDelay = .002 + Math.Abs(2e-6 * (pdacRounded - (Int16)lastPdac) * m_YTOPretuneSlope);
				IoDelay(adcDelay);

				try
				{
					vInt = m_MainADC.ReadLoopIntegratorOutputVoltage();
				}
				catch (Exception)
				{
					// A failed ADC read counts as a ±5 V reading in the direction of the last
					// move, so the search keeps stepping instead of stopping.
					if (pdacRounded > (Int16)lastPdac)
					{
						vInt = 5;
					}
					else
					{
						vInt = -5;
					}
				}

				// Examples: vInt=3 moves the code by 30, vInt=6 by 300, and vInt=-12 by -1200.
				if (Math.Abs(vInt) > 10)
				{
					pd += vInt * 100;
				}
				else if (Math.Abs(vInt) > 4)
				{
					pd += vInt * 50;
				}
				else
				{
					pd += vInt * 10;
				}

				if (pd < 0)
				{
					pd = 0;
				}

				if (pd > 16383)
				{
					pd = 16383;
				}

				lastPdac = (ushort)pdacRounded;
				pdacRounded = (Int16)Math.Round(pd);
				ml_PretuneOffset.Set((ushort)pdacRounded);
				ml_SCDtoSCLStrobe.Set((byte)1);

				if (Math.Abs(vInt) > MaxIntegratorVoltageDeviation)
				{
					if (++loop >= 25)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}

			if (Math.Abs(vInt) > MaxIntegratorVoltageDeviation)
			{
				status = false;
			}
			else
			{
				pdac = pdacRounded;
				status = true;
			}

			return (status);
		}

		/// <summary>
		/// Polls the status latch for the auto-lock done bit up to 10000 times, with PollWaitPeriod
		/// (100 µs) between polls, which is about one second plus bus time. An FPGA version of 0
		/// skips the wait and reports lock. When Warning tracing is enabled, each failed poll is
		/// traced.
		/// </summary>
		private bool WaitForLock()
		{
			if (0 >= FPGAVersion)	// FPGA v0.0 Known to have timing problems with LO Ready
			{
				return true;
			}

			uint loStatus;
			bool done = false;
			int count = 0;
			int maxLockCount = (int)Math.Ceiling(10000.0);

			while (count++ < maxLockCount)
			{
				loStatus = LOStatus;

				if ((loStatus & MiscLOControlConsts.AutoLockDoneStatus) == MiscLOControlConsts.AutoLockDoneStatus)
				{
					done = true;
					break;
				}
				else if (PhysicsTrace.TraceLevel.HasFlag(SourceLevels.Warning))
				{
					StringBuilder debugTextBuilder = new StringBuilder();
					debugTextBuilder.Append("DDSSynthesizerRev0::WaitForLock() LOStatus = ");
					debugTextBuilder.Append(loStatus);
					PhysicsTrace.Trace(TraceEventType.Warning, debugTextBuilder.ToString());
				}

				SystemTimer.Tarry(PollWaitPeriod);
			}

			return done;
		}

		/// <summary>
		/// These counts match MiscLOControlConsts LockTimerWBPLLN and LockTimerDefault; Fixed mode
		/// uses 1.
		/// </summary>
		private uint PLLLockTimerCount(LOMode mode)
		{
			uint pllLockCount;

			switch (mode)
			{
			case LOMode.WBPLLN:
			case LOMode.LowPhaseNoiseN:
				pllLockCount = 15000;
				break;

			case LOMode.Fixed:
				pllLockCount = 1;
				break;

			default:
				pllLockCount = 5000;
				break;
			}

			return pllLockCount;
		}

		#endregion

		#region Write/Read Methods

		/// <summary>
		/// Packs data above the low GriffinRegAddrBits (7) address bits as latch = (data&lt;&lt;7)
		/// + addr. Example: WriteGriffin(64, 4) writes 512 + 64 = 576.
		/// </summary>
		private void WriteGriffin(int addr, int data)
		{
			uint latch = (uint)((data << MiscLOControlConsts.GriffinRegAddrBits) + addr);
			ml_GriffinWrite.Set(latch);
		}

		/// <summary>
		/// Indirect read: the address latch is written first, then the data latch is read.
		/// </summary>
		private int ReadGriffin(int addr)
		{
			int data = 0;
			ml_GriffinReadAddr.Set((byte)addr);
			ml_GriffinRead.Get(ref data);
			return data;
		}

		/// <summary>
		/// Returns the raw status word; callers mask the bits they need, such as 0x1FFF, 0x0080 or
		/// 0x0100.
		/// </summary>
		private int ReadGriffinStatusReg()
		{
			int bitMask = 0;
			// Stop the state machine
			WriteGriffin(0x40, 0x0008);
			ml_GriffinStatus.Get(ref bitMask);
			return (bitMask);
		}

		/// <summary>
		/// Fills entries 0-24 of skewRegVals. Each of the 12 registers from 0x3E upward holds two
		/// skew readings, one in bits 0-7 and one in bits 9-16. A byte above 0x80 is read as
		/// negative by subtracting 256, so 0xFE gives -2 and 0x05 gives 5. Entry 24 is the low byte
		/// of register 0x3C.
		/// </summary>
		private void ReadGriffinSkewReg(int[] skewRegVals)
		{
			int skewAddr;
			int skewZone;
			WriteGriffin(0x40, 0x0040);
			IoDelay(SkewReadWait);

			for (int i = 0; i < 12; i++)
			{
				skewAddr = ReadGriffin(0x3E + i);
				skewZone = skewAddr & 0xFF;
				skewZone = skewZone > 0x80 ? skewZone - 256 : skewZone;
				skewRegVals[i * 2] = skewZone;
				skewZone = (skewAddr >> 9) & 0xFF;
				skewZone = skewZone > 0x80 ? skewZone - 256 : skewZone;
				skewRegVals[i * 2 + 1] = skewZone;
			}

			skewAddr = ReadGriffin(0x3C);
			skewRegVals[24] = skewAddr & 0xFF;	// Alignment checking value
		}

		/// <summary>
		/// An onOff of 1 writes the dither-on register set; any other value takes the off path.
		/// Both paths end with the same Port A latency toggle around register 0x3F.
		/// </summary>
		public override void SetGriffinDither(int onOff)
		{
			if (1 == onOff)
			{	// Dither path on, hi current
				WriteGriffin(0x42, 0x3);    //-mc_dither_ckr_val
				WriteGriffin(0x43, 0x3366); //-mc_dither_cki_val
				WriteGriffin(0x44, 0x99);   //-hi_sw_cur 0x99, //low_sw_cur 0x66
				WriteGriffin(0x45, 0x89);   //mc_dither_dly2, mc_dither_dly
				WriteGriffin(0x46, 0x5);    // dthr_scale_en on 10x

				WriteGriffin(0x57, 204);    // 10x outclk out

				WriteGriffin(0x27, 0x20000); //0x20000,   // epwr on cch cklsb
				WriteGriffin(0x21, 0x1000);  //0x1000  DEModulator enable
				WriteGriffin(0x31, 0x200);   // Port A Hi Latency
				WriteGriffin(0x3F, 1);
				WriteGriffin(0x31, 0);		// Port A Lo Latency
			}
			else
			{
				WriteGriffin(0x45, 0);   //mc_dither_dly2, mc_dither_dly Remove the duplicated dither delay values themselves
				WriteGriffin(0x57, 239);	// Outclk Disable;

				WriteGriffin(0x31, 0x200);	// Port A Hi Latency
				WriteGriffin(0x3F, 1);
				WriteGriffin(0x31, 0);		// Port A Lo Latency
			}
		}

		#endregion

		#region	Independent Methods

		/// <summary>
		/// A value of 0 writes 0x0008; any non-zero value writes 0.
		/// </summary>
		public override void SetGriffinDEMPermute(int onOff)
		{
			// Disable by default. 
			// No noise benefit observed, and close in spurs increase.
			if (0 == onOff)
				WriteGriffin(0x50, 0x0008);	// Turn DEM Permute Anti-Cross on
			else
				WriteGriffin(0x50, 0x0000);	// Turn DEM Permute Anti-Cross off
		}

		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			// No longer needed
		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			// No longer needed
		}

		//*********************************************************/
		// ---

		// Single specified LO frequency

		public override void Tune(double freq, LOMode loMode)
		{
			// Single-frequency tune. It clears the band locks, turns gating off, and builds one 1
			// ms segment with equal start and stop. The frequency must lie inside some BandBreaks
			// entry or an exception is thrown; with an empty BandBreaks the loop never runs and
			// index 0 is used. The segment then goes through PreviewFullSweep,
			// PostPreviewFullSweep, SetupFullSweep without the noise filter, InitNewSweep and
			// EnableSSM, in that order.
			BandLock = -1;
			LOBandLock = -1;
			GateMethod = GateMethod.Sweep;	// Mostly unused in ZeroSpan mode.
			GateType = GateType.None;

			TGState = false;
			RFPreselStepMode = false;

			SweepSegmentInfo seg = new SweepSegmentInfo();

			seg.StartFreq = freq;
			seg.StopFreq = freq;
			seg.SweepTime = 1.0e-3;
			seg.LOMode = loMode;

			// Use ranges in band breaks to validate input frequency.
			BandBreakInfo bb;
			int b = 0;
			while (b < BandBreaks.Count)
			{
				// BandBreaks is keyed by the band index as a string.
				bb = (BandBreakInfo)BandBreaks[b.ToString()];

				if (bb.Start <= freq && bb.Stop >= freq)
				{
					break;
				}

				if (BandBreaks.Count == ++b)
				{
					throw new Exception("DDSSynthesizerRev1::Tune()");
				}
			}

			seg.BandBreakIndex = b;

			ArrayList segments = new ArrayList();
			segments.Add(seg);

			PreviewFullSweep(segments);

			SweepSegmentInfo[] segs = new SweepSegmentInfo[1];

			segs = (SweepSegmentInfo[])segments.ToArray(typeof(SweepSegmentInfo));

			PostPreviewFullSweep(segs);

			SetupFullSweep(segs, false);

			InitNewSweep(segs[0]);

			EnableSSM();
		}

		/// <summary>
		/// Builds a two-segment repeating sweep: start to stop, then a retrace from stop to start
		/// in one tenth of the time (10 ms gives 1 ms). The band whose range [bands[i], bands[i+1])
		/// holds startFreq is found from CalculateCapability, and stopFreq is clipped to its upper
		/// edge. With no match, bandIndex stays -1 and stopFreq is kept. Programming goes through
		/// InitializeFullSweep, so the noise filter is allowed.
		/// </summary>
		public override void Sweep(double startFreq, double stopFreq, double sweepTime, LOMode loMode)
		{
			ArrayList sweepSegs = new ArrayList();
			SpecifyLOFreqs = true;
			SweepSegmentInfo seg;

			// Determine the active band, and if stop freq is outside the active
			// YIG (active LO cap.) then clip it to the active YIG
			double[] bands = CalculateCapability(loMode, 0);
			int bandIndex = -1;

			for (int i = 0; i < bands.Length - 1; ++i)
			{
				double bs = bands[i];
				double be = bands[i + 1];

				if (startFreq >= bs && startFreq < be)
				{
					bandIndex = i;
					if (stopFreq > be)
					{
						stopFreq = be;
					}
					break;
				}
			}

			seg = new SweepSegmentInfo();
			seg.RequestedStartFreq = seg.StartFreq = startFreq;
			seg.RequestedStopFreq = seg.StopFreq = stopFreq;
			seg.SweepTime = sweepTime;
			seg.LOMode = loMode;
			seg.BandBreakIndex = bandIndex;
			sweepSegs.Add(seg);

			seg = new SweepSegmentInfo();
			seg.RequestedStartFreq = seg.StartFreq = stopFreq;
			seg.RequestedStopFreq = seg.StopFreq = startFreq;
			seg.SweepTime = sweepTime / 10.0;
			seg.LOMode = loMode;
			seg.BandBreakIndex = bandIndex;
			sweepSegs.Add(seg);

			PreviewFullSweep(sweepSegs);

			SweepSegmentInfo[] segments = (SweepSegmentInfo[])sweepSegs.ToArray(typeof(SweepSegmentInfo));

			InitializeFullSweep(segments);

			EnableSSM();
		}


		#endregion

		#region	Utility Methods

		/// <summary>
		/// Waits only for positive times. With a bus controller the wait goes through its IoWait;
		/// otherwise it is a blocking system timer wait.
		/// </summary>
		protected void IoDelay(double seconds)
		{
			if (0 < seconds)
			{
				if (null != m_BusCtrl)
				{
					m_BusCtrl.IoWait(seconds);
				}
				else
				{
					Agilent.Physics.Timing.SystemTimer.Tarry(seconds);
				}
			}
		}

		/// <summary>
		/// SRQ handler. It acts only when some interrupt is enabled and SRQ is asserted. SRQ is
		/// disabled at once and is re-enabled by the InterruptEnableMask setter at the end of
		/// whichever branch runs. Each call handles only the first matching event, in the order
		/// LockError, Relock, AutoLockFailed, AutoLockRelock, DBTempSensorError. Each lock event
		/// swaps its enable bit for its opposite, so the next interrupt reports the next state
		/// change rather than repeating.
		/// </summary>
		private void StatusInterrupt(object obj, EventArgs ev)
		{
			if (0 != m_InterruptMask && 0 != SRQStatus)
			{
				ml_SRQEnable.Set((ushort)0);
				ushort status = InterruptStatus;
				ushort eventMask = (ushort)(status & m_InterruptMask);

				if (0 != (eventMask & LOInterrupts.LockError))
				{
					ReportUnlock();
					InterruptClear = LOInterrupts.LockError;
					InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.LockError) | LOInterrupts.Relock);
				}
				else if (0 != (eventMask & LOInterrupts.Relock))
				{
					ReportClearUnlock();
					InterruptClear = LOInterrupts.Relock;
					InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.Relock) | LOInterrupts.LockError);
				}
				else if (0 != (eventMask & LOInterrupts.AutoLockFailed))
				{
					ReportUnlock();
					InterruptClear = LOInterrupts.AutoLockFailed;
					InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.AutoLockFailed) | LOInterrupts.AutoLockRelock);
				}
				else if (0 != (eventMask & LOInterrupts.AutoLockRelock))
				{
					ReportClearUnlock();
					InterruptClear = LOInterrupts.AutoLockRelock;
					InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.AutoLockRelock) | LOInterrupts.AutoLockFailed);
				}
				else if (0 != (eventMask & LOInterrupts.DBTempSensorError))
				{
					// Over-temperature: board power is cut at once. The message with the limits
					// from GetTemperatureSettings is written only on the change from powered, and
					// afterwards the temperature interrupt stays disabled.
					ml_MBCtrlDBPwrOn.Set(0u);	// Turn off power to Griffin DDS

					if (m_GriffinPoweredOn)
					{
						m_GriffinPoweredOn = false;
						int[] temps = m_DDSControl.GetTemperatureSettings();

						StringBuilder debugInfo = new StringBuilder();
						debugInfo.Append("LO DB temperature limit exceeded. LO DDS DAC shut down.\n");
						debugInfo.AppendFormat("LocalHighTemp = {0}; LocalHithTHERM = {1}; ExtHighTemp = {2};", temps[0], temps[1], temps[2]);
						debugInfo.AppendFormat(" ExtHighTHERM = {0}; THERMHysteresis = {1}", temps[3], temps[4]);
						PhysicsTrace.Trace(TraceEventType.Critical, debugInfo.ToString());
						PhysicsTrace.PostToLog(System.Diagnostics.EventLogEntryType.Error, debugInfo.ToString());
					}

					InterruptClear = LOInterrupts.DBTempSensorError;
					InterruptEnableMask = (ushort)(m_InterruptMask & ~LOInterrupts.DBTempSensorError);
				}
				else
				{
					// Just clear all interrupts and hope for the best.
					StringBuilder debugTextBuilder = new StringBuilder();
					debugTextBuilder.AppendFormat("DDSSynthesizerRev0 -- Unanticipated interrupt: Status= 0x{0:x}, Mask= 0x{1:x}", status, m_InterruptMask);
					PhysicsTrace.Trace(TraceEventType.Critical, debugTextBuilder.ToString());
					// Clears only the unsupported bits that fired and limits the enable mask to
					// the supported interrupts.
					InterruptClear = (ushort)(eventMask & ~LOInterrupts.SupportedInterrupts);
					InterruptEnableMask = (ushort)(m_InterruptMask & LOInterrupts.SupportedInterrupts);
				}
			}
		}

		/// <summary>
		/// Given an array of sweep segment info, calculate the LO frequency lookup table for
		/// each element of the sweep segment.
		/// Program up the LO hardware configuration to match the configuration table.
		/// 
		/// Manage hardware error checking.
		/// </summary>
		/// <param name="segments">Sweep Segment configuration</param>
		private void SetupFullSweep(SweepSegmentInfo[] segments, bool noiseFilterOK)
		{
			// Flattens every LO segment of every sweep segment in order, caches them in
			// m_LOSegments and programs them. Each of up to MaxLoLockAttemtps (3) attempts pulses
			// the PLL short, then programs the segment RAM inside the bus buffer queue, which the
			// finally block releases even if programming throws. It then resyncs the sweep
			// controller and fires a one-shot auto-lock trigger. On lock, the 2400 MHz loop
			// bandwidth is set and its settle time queued. Otherwise unlock is reported, and an
			// exception is thrown unless SuppressUnlockReporting is set.
			bool refDivX2;
			int retry = 0;
			bool doAutoLock = false;

			ArrayList loSegments = new ArrayList();

			for (int j = 0; j < segments.Length; j++)
			{
				SweepSegmentInfo seg = segments[j];

				for (int i = 0; i < seg.LOSegments.Count; ++i)
				{
					LODataAcqSegment loseg = (LODataAcqSegment)seg.LOSegments[i];
					loSegments.Add(loseg);
				}
			}

			if (PhysicsTrace.TraceLevel.HasFlag(SourceLevels.Information))
			{
				// Sweep segments dump.
				PhysicsTrace.Trace(TraceEventType.Critical, "Start,Stop,SweepTime,LOHarmonic");

				for (int k = 0; k < loSegments.Count; k++)
				{
					LODataAcqSegment loseg = (LODataAcqSegment)loSegments[k];
					StringBuilder debugTextBuilder = new StringBuilder();
					debugTextBuilder.Append(string.Format("LO: {0:E15}", loseg.Start.LOFreq));
					debugTextBuilder.Append(", ");
					debugTextBuilder.Append(string.Format("{0:E15}", (0 != (loseg.SweepMode & LOSweepMode.ZeroSpan)) ? loseg.Start.LOFreq : loseg.Stop.LOFreq));
					debugTextBuilder.Append(", ");
					debugTextBuilder.Append(string.Format("{0:E15}", loseg.SweepTime));
					debugTextBuilder.Append(", ");
					debugTextBuilder.Append(loseg.LOHarmonic);
					PhysicsTrace.Trace(TraceEventType.Critical, debugTextBuilder.ToString());
				}
			}

			// Do configuration and sweep math
			LODataAcqSegment[] sweepSegments = (LODataAcqSegment[])loSegments.ToArray(typeof(LODataAcqSegment));

			// During programming only the temperature interrupt stays enabled (when the board is
			// powered), so lock events caused by reprogramming are not raised; EnableSSM turns
			// them back on.
			InterruptEnableMask = (ushort)(m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0);
			InterruptClear = 0;

			m_LOSegments = sweepSegments;

			do
			{
				// If taking another stab at autolock, ensure PLL short is cleared
				ml_MBCtrlPLLShort.Set(0u);
				ml_MBCtrlPLLShort.Set(1u);

				if (null != m_BusCtrl)
				{
					m_BusCtrl.EnableBufferQueue();
				}

				try
				{
					doAutoLock = ProgramLOSegmentRAM(sweepSegments, noiseFilterOK);
				}
				finally
				{
					if (null != m_BusCtrl)
					{
						m_BusCtrl.DisableBufferQueue();
					}
				}

				// Unsync Auto Lock. This is how sweep controller resets sync condition...
				m_DDSControl.ml_Strobe.Set((ushort)8);
				m_DDSControl.ml_Strobe.Set((ushort)2);
				m_DDSControl.ml_Strobe.Set((ushort)1);

				// If retrying auto lock, the delay gives the hardware time to recover from a momentary 
				// unlock that may exist (like when changing bands while tuning. Without the delay,
				// both lock indicators are erroneously showing a lock condition.
				if (0 < retry && 0 == DDSSynthesizer.sm_DefeatShortDelay)
				{
					// Attempt n waits n × LoopShortReleaseWait: 5 ms on the second attempt and 10
					// ms on the third.
					IoDelay(retry * LoopShortReleaseWait);
				}

				// Workaround to removing stop frequency LO's 2nd harmonic spur on wide sweeps and seen on
				// tuning external 1st mixer
				if (!doAutoLock && (FPGAVersion & 0xFF) < 50)		// FPGA Version < 5.0 
				{
					ml_MBCtrlPLLShort.Set(0u); 
				}

				// One Shot Auto Lock Trigger, since using discrete tuning model
				// Set trigger, wait for done, clear trigger
				ml_MBCtrlAutoLockTrigger.Set(1u);
				// refDivX2 is reused here to hold the WaitForLock result, which ends the retry
				// loop and selects the lock or unlock path below.
				refDivX2 = WaitForLock();
				ml_MBCtrlAutoLockTrigger.Set(0u);

				if (refDivX2)
				{
					break;
				}
			} while (++retry < MiscLOControlConsts.MaxLoLockAttemtps);

			if (refDivX2)
			{
				ReportClearUnlock();
				SetRef2400MHzLBW(sweepSegments);

				// The settle time is kept in seconds and queued in whole milliseconds, truncated:
				// 0.0125 s becomes 12 ms.
				HadsHardwareSettling.Instance.QueueSettlingTimemSec(
					(uint)(DDSSynthesizer.sm_Ref2400MHzLBWSettleTime * 1000.0));
			}
			else
			{
				ReportUnlock();

				if (!SuppressUnlockReporting)
				{
					throw new Exception("LO Unlock");
				}
			}
		}

		/// <summary>
		/// Returns zero or one segment. Nothing is added when either side uses ExtRef, or when the
		/// stop frequency equals the next start and the band is unchanged. Otherwise it returns one
		/// transition, built from the next segment, running from this stop to the next start, after
		/// calling Apply on it.
		/// </summary>
		private LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
		{
			ArrayList lOSegments = new ArrayList();

			if (LOMode.ExtRef == loSegment.LOMode ||
				LOMode.ExtRef == nextLoSegment.LOMode ||
				(loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq && loSegment.LOBand == nextLoSegment.LOBand))
			{
				return ((LODataAcqSegment[])lOSegments.ToArray(typeof(LODataAcqSegment)));
			}

			// Transition to start of next segment too
			LODataAcqSegment lOSeg = FillTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
			lOSeg.Apply();
			lOSegments.Add(lOSeg);

			return ((LODataAcqSegment[])lOSegments.ToArray(typeof(LODataAcqSegment)));
		}

		/// <summary>
		/// Clones fromLOSegment and turns it into an auto-synced Fixed-mode transition at the
		/// maximum WBPLLW rate. Error checking, LO-ready, the delays and the skip count are all
		/// switched off or zeroed. A transition with equal start and stop gets YTOwait (1.5 ms) of
		/// acquisition time.
		/// </summary>
		private LODataAcqSegment FillTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
		{
			LODataAcqSegment lOSeg = (LODataAcqSegment)fromLOSegment.Clone();

			lOSeg.SegmentType = SegmentType.Transition;
			lOSeg.Sync = HADS.Sync.Auto;
			lOSeg.LOReadyEnable = false;
			lOSeg.Start.LOFreq = startLOFreq;
			lOSeg.Stop.LOFreq = stopLOFreq;
			lOSeg.LOMode = LOMode.Fixed; // Settling modes are unit-dependent.
			lOSeg.SweepRate = DDSSynthesizer.sm_MaxSweepRate_WBPLLW; // Don't select mode/rate for settling.
			lOSeg.MaximumSweepRate = DDSSynthesizer.sm_MaxSweepRate_WBPLLW;
			if (startLOFreq == stopLOFreq)
			{
				lOSeg.DataAcqSweepTime = YTOwait;
			}
			lOSeg.LOSegmentErrorMode = LOSegmentErrorMode.None;
			lOSeg.ConfigureRefSelect = ConfigureRefSelect.Manual;
			lOSeg.ExtendLOReady = false;
			lOSeg.PostSweepDelay = 0;
			lOSeg.SweepDelay = 0;
			lOSeg.SkipIntSwpCount = 0;
			return lOSeg;
		}

		/// <summary>
		/// Sets the 2400 MHz reference PLL loop bandwidth from the LO modes of the timer segments.
		/// </summary>
		/// <param name="loSegments"></param>
		private void SetRef2400MHzLBW(LODataAcqSegment[] loSegments)
		{
			// Wide is the default. Each Timer segment overwrites the choice, so the last Timer
			// segment decides: narrow for WBPLLN and LowPhaseNoiseN, wide for any other mode. The
			// switches change only when both were found in Bind.
			DDSSynthesizer.FreqRef2400MHzLBWModes refFreqLBWMode = DDSSynthesizer.FreqRef2400MHzLBWModes.Wide;

			for (int i = 0; i < loSegments.Length; i++)
			{
				DDSSynthLODataAcqSegment ddsLoSegment = loSegments[i] as DDSSynthLODataAcqSegment;

				if (ddsLoSegment.SegmentType == SegmentType.Timer)
				{
					switch (ddsLoSegment.LOMode)
					{
					case LOMode.WBPLLN:
					case LOMode.LowPhaseNoiseN:
						refFreqLBWMode = DDSSynthesizer.FreqRef2400MHzLBWModes.Narrow;
						break;

					default:
						refFreqLBWMode = DDSSynthesizer.FreqRef2400MHzLBWModes.Wide;
						break;
					}
				}
			}

			if (null != m_Ref2400MHzPLLGainZero && null != m_Ref2400MHzPLLPole)
			{
				// The Ref2400MHzPLL loop has two programmable bandwidths.
				// Wide and Narrow.  SynthRef Model assumes this,
				// so Physics layer needs to do proper configuration prior to
				// calling the SynthRef model.
				if (DDSSynthesizer.FreqRef2400MHzLBWModes.Narrow == refFreqLBWMode)
				{
					m_Ref2400MHzPLLGainZero.SignalOn = true;
					m_Ref2400MHzPLLPole.SignalOn = true;
				}
				else
				{
					m_Ref2400MHzPLLPole.SignalOn = false;
					m_Ref2400MHzPLLGainZero.SignalOn = false;
				}
			}
		}

		/// <summary>
		/// Rows 4 and 5 are forced to 42000 whatever the file holds; every row is then passed on to
		/// the DDS control.
		/// </summary>
		private void GriffinInfosRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double val = e.Value;

			if (4 == index || 5 == index)
				val = 42000;	// Hard-coded values.

			m_DDSControl.DDSInitInfosRowChanged(index, val);
		}

		/// <summary>
		/// Debug rows update base-class statics. Row 0 forces an LO mode, and values outside -1..7
		/// become -1. Rows 1 and 2 accept only positive values. Row 3 becomes a 0/1 flag. Rows 8-12
		/// store absolute values. Rows 13 and 14 are stored for the next init and also applied to
		/// the DDS at once. Row 15 is a settle time in seconds. All other rows are ignored.
		/// </summary>
		private void DebugControlRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double val = e.Value;

			switch (index)
			{
			default:
				break;
			case 0:	// Force LO Mode
				if (-1 > (int)val || 7 < (int)val)
					val = -1;
				DDSSynthesizer.sm_DebugLOMode = (int)val;
				break;
			case 1:
				if (0 < (int)val)
					DDSSynthesizer.sm_XModeClkHarmSpurLimit = (int)val;
				break;
			case 2:
				if (0 < (int)val)
					DDSSynthesizer.sm_MaxClkHarmonic = (int)val;
				break;
			case 3:
				if (0.0 != val)
					DDSSynthesizer.sm_DefeatShortDelay = 1;
				else
					DDSSynthesizer.sm_DefeatShortDelay = 0;
				break;
			case 8:
				DDSSynthesizer.sm_SpurEffectiveBW_WBPLLW = Math.Abs(val);
				break;
			case 9:
				DDSSynthesizer.sm_SpurEffectiveBW_WBPLLN = Math.Abs(val);
				break;
			case 10:
				DDSSynthesizer.sm_SpurEffectiveBW_LNPLL = Math.Abs(val);
				break;
			case 11:
				DDSSynthesizer.sm_SpurEffectiveBW_XOnly = Math.Abs(val);
				break;
			case 12:
				DDSSynthesizer.sm_ZeroSpanSpurSpan = Math.Abs(val);
				break;
			case 13:	// Dither
				DDSSynthesizer.sm_InitDitherState = (int)val;
				SetGriffinDither((int)val);
				break;
			case 14:	// DEM Permute
				DDSSynthesizer.sm_InitDEMPermuteState = (int)val;
				SetGriffinDEMPermute((int)val);
				break;
			case 15:
				DDSSynthesizer.sm_Ref2400MHzLBWSettleTime = val;
				break;
			}
		}

		/// <summary>
		/// Row 0 sets the multiplier SetDelayComp applies to its DAC code; all other rows are
		/// ignored.
		/// </summary>
		private void SweepControlRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double val = e.Value;

			switch (index)
			{
			case 0:		// WBPLLW DelayCompScale
				m_DelayCompScale = val;
				break;
			}
		}

		/// <summary>
		/// Changing a reference limit also recomputes the matching divide limit. Example: a minimum
		/// reference of 100 MHz gives max R = (int)(2.2e9/1e8) = 22, and a maximum reference of 200
		/// MHz gives min R = (int)(4.25 + 0.5) = 4.
		/// </summary>
		private void DDSConfigRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double val = e.Value;

			switch (index)
			{
			default:
				break;
			case 5:	// Min Ref Freq
				DDSSynthesizer.sm_MinRefFreq = val;
				DDSSynthesizer.sm_MaxRValue = (int)(2.2E9 / DDSSynthesizer.sm_MinRefFreq);
				break;
			case 6:	// Max Ref Freq
				DDSSynthesizer.sm_MaxRefFreq = val;
				DDSSynthesizer.sm_MinRValue = (int)((0.85E9 / DDSSynthesizer.sm_MaxRefFreq) + 0.5);
				break;
			}
		}

		/// <summary>
		/// Reads the version latch once and caches it. A reading of 0, or an unbound latch, leaves
		/// the cache at 0, so the read is tried again on the next access.
		/// </summary>
		private ushort FPGAVersion
		{
			get
			{
				ushort version = 0;

				if (0 == m_FpgaVersion && ml_FPGAVersion.Bound)
				{
					ml_FPGAVersion.Get(ref version);
					m_FpgaVersion = version;
				}

				return m_FpgaVersion;
			}
		}

		/// <summary>
		/// Raw status latch word; WaitForLock tests the auto-lock done bit in it.
		/// </summary>
		private uint LOStatus
		{
			get
			{
				uint status = 0;
				ml_StatusLatch.Get(ref status);
				return status;
			}
		}
		#endregion

		#region	Local Private Variables - Required for management
		// Latches
		public ManagedLatch ml_SafeStateLatch = new ManagedLatch("MB_CTRL_SAFE_STATE");
		public ManagedLatch ml_StatusLatch = new ManagedLatch("MB_IO_STATUS");
		public ManagedLatch ml_GriffinWrite = new ManagedLatch("MB_GRIFFIN_WRITE");
		public ManagedLatch ml_GriffinReadAddr = new ManagedLatch("MB_GRIFFIN_READ_ADDR");
		public ManagedLatch ml_GriffinRead = new ManagedLatch("MB_GRIFFIN_READ");
		public ManagedLatch ml_GriffinStatus = new ManagedLatch("MB_GRIFFIN_STATUS");
		public ManagedLatch ml_GriffinStatusMask = new ManagedLatch("MB_GRIFFIN_STATUS_MASK");
		public ManagedLatch ml_SegmentStartCount = new ManagedLatch("MB_CTRL_SEG_STRT_CNT");
		public ManagedLatch ml_SegmentControl = new ManagedLatch("MB_CTRL_SEG");
		public ManagedLatch ml_LoopCtrl = new ManagedLatch("MB_CTRL_LOOP_CTRL");
		public ManagedLatch ml_LoopGain = new ManagedLatch("MB_CTRL_LOOP_GAIN");
		public ManagedLatch ml_PretuneSlope = new ManagedLatch("MB_CTRL_PTN_SLOPE");
		public ManagedLatch ml_PretuneOffset = new ManagedLatch("MB_CTRL_PTN_OFFSET");
		public ManagedLatch ml_DelayComp = new ManagedLatch("MB_CTRL_DELAY_COMP");
		public ManagedLatch ml_PostSweepDelayCounter = new ManagedLatch("MB_CTRL_POST_SWP_DLY");
		public ManagedLatch ml_PostGateDelayCounter = new ManagedLatch("MB_CTRL_POST_GATE_DLY");
		public ManagedLatch ml_MBCtrlDDSDivSync = new ManagedLatch("MB_CTRL_DDS_DIV_SYNC");
		public ManagedLatch ml_MBCtrlDBPwrOn = new ManagedLatch("MB_CTRL_DB_PWR_ON");
		public ManagedLatch ml_MBCtrlPLLShort = new ManagedLatch("MB_CTRL_PLL_SHORT");
		public ManagedLatch ml_MBCtrlDBThermProtectEn = new ManagedLatch("MB_CTRL_DB_THERM_EN");
		public ManagedLatch ml_MBCtrlAutoLockTrigger = new ManagedLatch("MB_CTRL_AUTOLOCK_TRIG");
		public ManagedLatch ml_MBCtrlMainCoilPrecharge = new ManagedLatch("MB_CTRL_MC_PRECHARGE");
		public ManagedLatch ml_StatusDBPwrStatus = new ManagedLatch("MB_STATUS_DB_PWR_STATUS");
		public ManagedLatch ml_SCDtoSCLStrobe = new ManagedLatch("MB_CTRL_SCLSTR");
		public ManagedLatch ml_AD9520Ctrl = new ManagedLatch("MB_CTRL_AD9520");
		public ManagedLatch ml_SweepDelayCounter = new ManagedLatch("MB_CTRL_SWEEP_DELAY");
		public ManagedLatch ml_SkipIntSwpCount = new ManagedLatch("MB_CTRL_SKIP_ISW");
		public ManagedLatch ml_StepStrobeCount = new ManagedLatch("MB_CTRL_STEP_STROBE_CNT");
		public ManagedLatch ml_StepStrobeDelay = new ManagedLatch("MB_CTRL_STEP_STROBE_DLY");
		public ManagedLatch ml_StepStrobeMode = new ManagedLatch("MB_CTRL_STEP_STROBE_MODE");
		public ManagedLatch ml_PLLLockTimer = new ManagedLatch("MB_CTRL_PLL_LOCK_TIM");
		public ManagedLatch ml_SweepStartUnlockMaskTimer = new ManagedLatch("MB_CTRL_SWEEP_UNLCK_GATE");
		public ManagedLatch ml_InterruptsStatus = new ManagedLatch("MB_INTR_STATUS");
		public ManagedLatch ml_InterruptsEnable = new ManagedLatch("MB_INTR_ENABLE");
		public ManagedLatch ml_InterruptsClear = new ManagedLatch("MB_INTR_CLEAR");

		public ManagedLatch ml_SRQStatus = new ManagedLatch("MB_CTRL_SRQ_STATUS");
		public ManagedLatch ml_SRQEnable = new ManagedLatch("MB_CTRL_SRQ_ENABLE");

		public ManagedLatch ml_FPGAVersion = new ManagedLatch("MB_STATUS_FW_VER");

		public ManagedLatch ml_SegCntr = new ManagedLatch("MB_CTRL_STA_SEG_CNTR");     // Actually STATUS, has: Power-down Reset SSM_UpDn_Cntl variable
		public ManagedLatch ml_DebugTC = new ManagedLatch("MB_CTRL_DEBUG_TC");

		protected GriffinDDSControl m_DDSControl = null;
		protected uint[] m_XModeAttenBits;        // Provides X-band attenuation for MSSA microprocessor.
		#endregion     Latches and messages

		#region	Local Variables - Our internal code
		// Cached controls
		private SignalConnection m_SynthLODrive = null;
		private SignalConnection m_Ref2400MHzPLLGainZero = null;
		private SignalConnection m_Ref2400MHzPLLPole = null;
		private SecondLOPlus m_Reference;
		private ILBControl m_BusCtrl = null;
		private HWCapabilitiesContainer m_HWCapability = null;
		private DDSFrequency m_DDSSegStartFreq = null;
		private DDSFrequency m_DDSSegStopFreq = null;
		private DDSFrequency m_DDSSegPostStopFreq = null;
		private DDSFrequency m_DDSSegStepFreq = null;
		private DDSFrequency m_DDSSegIncrFreq = null;
		private DDSSynthMainADC m_MainADC = null;
		private double m_RefFreq;
		private double m_YTOPretuneSlope;
		private double m_YTOPretuneOffset;
		private double m_DelayCompScale;

		private EventHandler m_EventHandler;
		/// <summary>
		/// Enabled event bits without SRQ. Only the InterruptEnableMask setter writes it;
		/// InitGriffin and StatusInterrupt read it.
		/// </summary>
		private ushort m_InterruptMask = 0;

		/// <summary>
		/// Cache behind FPGAVersion; 0 means not yet read.
		/// </summary>
		private ushort m_FpgaVersion = 0;

		private const double YTOPretuneAlignFreqLow = 3800; // MHz
		private const double YTOPretuneAlignFreqHigh = 8800; // MHz

		/// <summary>
		/// Acquisition time, in seconds, given to transition segments whose start and stop are
		/// equal.
		/// </summary>
		private const double YTOwait = 0.0015;

		private const double ProgramLOControllerLockWait = 1;
		private const double ProgramLOControllerDebugWait = 60.0;

		private const double PollWaitPeriod = .0001;
		private const double DBResetWait = .5;
		private const double DBPowerOnWait = 0.0025;
		private const double SkewTrainingWait = .5;
		private const double FlushGriffinWait = .5;
		private const double SkewReadWait = 50e-6;
		private const double LoopShortReleaseWait = 0.005;
		private const double MaxIntegratorVoltageDeviation = .2;

		/// <summary>
		/// 1023 counts of the 1 MHz unlock mask clock, i.e. 1.023 ms. ProgramLOSegmentRAM uses this
		/// as the limit above which it writes the full 1023.
		/// </summary>
		private const double MaxSweepStartUnlockDelay = 1023.0 / 1e6;
		private const double SweepStartUnlockMaskCountClockRate = 1.0e6;
		/// <summary>
		/// Set only after InitGriffin confirms power status. It is cleared by Shutdown, by a power
		/// cycle and by an over-temperature interrupt, and it decides whether the temperature
		/// interrupt gets enabled.
		/// </summary>
		private bool m_GriffinPoweredOn = false; // Start assuming Griffin is off.
		/// <summary>
		/// Once-only flag: InitGriffin sets it after training so that the next InitGriffinFastPort
		/// call returns a readback instead of retraining.
		/// </summary>
		private bool m_SkewTrainingDoneDuringInit = false;

		private readonly decimal TwoRaisedTo72D = decimal.Parse("4722366482869645213696");
		private readonly decimal TwoRaisedTo18D = decimal.Parse("262144");

		private class MiscLOControlConsts
		{
			/// <summary>
			/// Number of low latch bits that hold the register address in WriteGriffin.
			/// </summary>
			public const int GriffinRegAddrBits = 7;

			public const int XModeBands = 4;
			public const int XModeAttenP0 = 0x0F;

			public const int ZeroIntegratorLoopMax = 25;

			public const int SyncModeAuto = 0x0;
			public const int SyncModeIntSwp = 0x3;

			public const int DelayCompMinimum = 0;
			public const int DelayCompMidRange = 2048;
			public const int DelayCompMaximum = 4095;

			public const int UnlockTimerDefault = 20;
			public const int UnlockTimerWBPLLN = 200;

			public const int DefaultAutoLockCount = 50000;
			public const int MaxAutoLockCount = 65535;

			public const int MaxSweepDelay = 0xffffff;

			public const int LockTimerDefault = 5000;
			public const int LockTimerWBPLLN = 15000;

			/// <summary>
			/// Status bit that WaitForLock needs to see set before it reports lock.
			/// </summary>
			public const int AutoLockDoneStatus = 0x20000000;
			public const int GriffinP0VrefABDacVal = 0xA410;

			/// <summary>
			/// Limits both SetupFullSweep's lock attempts and the done-bit poll loops in
			/// InitGriffinFastPort.
			/// </summary>
			public const int MaxLoLockAttemtps = 3;

			public const int GatedLOStepStrobeMode = 1;
		}

		#endregion
	}
}
