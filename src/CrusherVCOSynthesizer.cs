/*
 * Programs a swept local oscillator's segment controller and its fractional-N synthesizer for one
 * full sweep. PostPreviewFullSweep inserts transition segments between data-acquisition segments,
 * covering retraces, band-change paths and settling dwells, and can add a final retrace;
 * FinalLOsettings then fixes PLL mode, fast lock and reference dither on the flat list.
 * InitializeFullSweep hands that list to ProgramLOController, which writes each segment's pretune
 * polynomial, loop control, timers and prescaler and then waits for lock. Failed attempts are
 * retried, with the first transitions rebuilt from the frequency read back off the hardware. State
 * shared between these calls includes m_FirstSegmentIndex, m_Steps/m_StartCounter,
 * m_tune/m_SkipTune and the pretune coefficients fed by calibration-file events.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics.NativeWrapper;
using System.Diagnostics;
using Agilent.SA.BackusDsp;

namespace HADS
{
	public class CrusherVCOSynthesizer : VCOSynthesizerRev4
	{
		/// <summary>
		/// Loop control bandwidth code returned for RF-preselector step-mode data-acquisition
		/// segments; it must be one of 1, 2, 4 or 8, or the later bandwidth switch throws.
		/// </summary>
		protected int m_PLPFRFPreselStepMode = 4;
		/// <summary>
		/// When true, slow and small VCO moves on segments that are not gated data acquisition get
		/// a flat pretune instead of a polynomial ramp.
		/// </summary>
		protected bool m_AvoidSteppingPretune = true;
		protected SignalConnection m_Ref4800MHzClock;
		/// <summary>
		/// Set by CalcFirstTransitionSegments when it turns on SuppressUnlockReporting itself;
		/// InitializeFullSweep turns reporting back on when this is set.
		/// </summary>
		protected bool m_AbortedDuringBand1n2Switching = false;
		
		public ManagedLatch ControlDCMEnable;
		public ManagedLatch ControlPrestoReset;
		public ManagedLatch LO_GATE_NUDGE_SSM;
		public ManagedLatch LO_SCNTR_VALUE;
		public ManagedLatch LO_STEP_STROBE_DWELL;
        public ManagedSclLatch LO_MODULUS_SELECT;
        public ManagedSclLatch LO_LOOP_CTRL_PFD_XOR;
        public ManagedSclLatch LO_LOOP_CTRL_NARROW_BW;
        public ManagedSclLatch LO_LOOP_CTRL_MID_BW;
        public ManagedSclLatch PostSwpPDACComp;
        public ManagedSclLatch LO_REFERENCE_DITHER;
		
		/// <summary>
		/// False until the first CalcFirstTransitionSegments call builds the fixed retrace; after
		/// that, the first transition is built from the frequency read back from the hardware.
		/// </summary>
		public bool m_tune = false;
		public bool ForcePFDMode = false;
		public bool ForceWidePLPF = false;
		/// <summary>
		/// Once set from m_tune in ProgramLOController, later calls skip m_FracN.SetupSweep unless
		/// ForcePFDMode is on.
		/// </summary>
		public bool m_SkipTune = false;
		
		protected bool m_DebugOutputFile = false;
		/// <summary>
		/// Written to LO_STEP_STROBE_DWELL only when LO gating is the gate method; otherwise that
		/// latch gets zero.
		/// </summary>
		protected int m_StepStrobeDwell = 250;
		/// <summary>
		/// Prefix put on the pretune range error by ScalePretuneCoeffs; InitializeFullSweep looks
		/// for it and rethrows at once instead of retrying.
		/// </summary>
		protected string m_PretuneDacErrorString = "Error in the LO Pretune DAC coefficients:";
		/// <summary>
		/// Time-constant multiplier used for the cycle-slip timer of non-transition segments;
		/// transition segments use 1.
		/// </summary>
		protected int m_nTimeConstants = 10;
		/// <summary>
		/// Index in the programmed segment list of the last PFD, TransitionHighSpeed transition
		/// before data acquisition; it is used as the hop start and start count, and as the target
		/// of the final retrace.
		/// </summary>
		protected int m_FirstSegmentIndex = 0;
		/// <summary>
		/// Fixed-point weights for pretune coefficients 0 to 3. For example, coefficient 1 is kept
		/// in sixteenths and coefficient 3 in units of 1/65536.
		/// </summary>
		protected static int[] m_TuningCoeffsScalingFactor = new int[]{1, 16, 512, 1<<(16)};
		/// <summary>
		/// Twelve cubic pretune coefficients, four per band for bands 1 to 3, filled one entry at a
		/// time by calibration-file row events.
		/// </summary>
		protected double[] m_PretuneCoefficients = new double[12];
		/// <summary>
		/// Step value for each gated backup data-acquisition segment, indexed in the same order
		/// InitNewSweep receives segment indices.
		/// </summary>
		protected ulong[] m_Steps;
		/// <summary>
		/// Index in the programmed list of each gated backup data-acquisition segment, compared
		/// against the hardware segment counter in InitNewSweep.
		/// </summary>
		protected ulong[] m_StartCounter;
		/// <summary>
		/// Scales the widest pretune low-pass constant: b3 = m_R0 * 3e-7, so the value 12 set in
		/// Init gives 3.6e-6.
		/// </summary>
		protected double m_R0;
		protected double m_refFreq;
		protected ulong m_RefDitherValue;
		/// <summary>
		/// Sweep rate assigned to retrace transition segments, set to 5e12 in Init.
		/// </summary>
		protected double m_RetraceSpeed;
		protected int m_NumberOfAttempts;
		/// <summary>
		/// Dwell frequency used for a change into band 1.
		/// </summary>
		protected static double sm_BandChangeFreq2to1 = 12e9;
		/// <summary>
		/// Dwell frequency used for a change into band 2; a frequency read back within 50 MHz of
		/// it, or of the band-1 value, marks an interrupted band switch.
		/// </summary>
		protected static double sm_BandChangeFreq1to2 = 12.2e9;
		protected bool m_SimulateUnlock = false;

		public CrusherVCOSynthesizer() : base()
		{
			AddFinalRetrace = true;
		}

		/// <summary>
		/// Start offset into the pretune calibration data used by the base class.
		/// </summary>
		public override int VCOPretuneCalFileOffset
		{
			get{ return 12; }
		}

		/// <summary>
		/// Stores a negative offset as its 16-bit two's-complement form: -1 becomes 0xFFFF (65535).
		/// Every set drives the DAC directly and allows up to 100 verify retries.
		/// </summary>
		public override int PretuneOffset
		{
			set
			{ 
				int offset = value; 
				if(value < 0)
				{
					offset = 0x10000 + value; 
				}
				m_iPretuneOffset = offset; 
				DirectSetPretuneDAC(100); 
			}
		}

		/// <summary>
		/// The assigned value is ignored, and the fast-lock latch is always cleared.
		/// </summary>
		protected override int ControlFastLock
		{
			set	{ ControlFastLockLatch.Set(0); }
		}

		/// <summary>
		/// The software state reset comes before the name check so that settings-prediction
		/// instances get it too. Only real instances go on to touch hardware.
		/// </summary>
		public override void Init()
		{
			BandLock = -1;
			LOBandLock = -1;

			ForcePFDMode = false;
			ForceWidePLPF = false;

			m_R0 = 12.0;
			m_SkipTune = false;
			m_RetraceSpeed = 5e12;

			m_Capabilities[2] = "SLW,SLN,SLM";
			m_Capabilities[0] = "VCO_EP2";

			// Instances whose name contains PredictSettings stop here and write no latches.
			if (Name.IndexOf("PredictSettings") >= 0)
				return;

			if (m_Ref4800MHzClock != null) 
				m_Ref4800MHzClock.SignalOn = true;	
			
			m_DefaultStartCounterValue = 0;
			// The DCM enable is pulsed low and then high before the step counters are cleared and
			// base.Init runs.
			ControlDCMEnable.Set(0);
			ControlDCMEnable.Set(1);

			StepRateCountLatch.Set(0);
			StepCountLatch.Set(0);
			StepCountMSBLatch.Set(0);
			base.Init();
			Debug.Set(0x0007);
		}

		/// <summary>
		/// The reference clock must be looked up before base.Bind. The latch binding and the
		/// calibration subscription are skipped for settings-prediction instances.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
			base.Bind(hwMgr);
			
			if (Name.IndexOf("PredictSettings") >= 0)
				return;
			
			ControlDCMEnable.Bind(hwMgr);
			ControlPrestoReset.Bind(hwMgr);
			
			LO_MODULUS_SELECT.Bind(hwMgr);
			LO_LOOP_CTRL_PFD_XOR.Bind(hwMgr);
			LO_LOOP_CTRL_NARROW_BW.Bind(hwMgr);
			LO_LOOP_CTRL_MID_BW.Bind(hwMgr);

            LO_PRETUNE_D2.Bind(hwMgr);
            LO_PRETUNE_D3.Bind(hwMgr);
			
			LO_STEP_STROBE_DWELL.Bind(hwMgr);
			
			LO_GATE_NUDGE_SSM.Bind(hwMgr);
			LO_SCNTR_VALUE.Bind(hwMgr);
			
			PostSwpPDACComp.Bind(hwMgr);
			
			LO_REFERENCE_DITHER.Bind(hwMgr);
			
			// A change to any row of this calibration file is copied into m_PretuneCoefficients by
			// VCOPretuneCalCrusher3PointRowChanged, so the pretune polynomials follow calibration
			// edits without a rebind.
			Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile bcf = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("VCOPretuneCalCrusher3Point") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			if(bcf != null)
				bcf.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(VCOPretuneCalCrusher3PointRowChanged);
		}

		/// <summary>
		/// Overridden for Crusher
		/// </summary>
		public override void CalculateFNPhaseShift()
		{
		}

		/// <summary>
		/// Reads the 12-bit ADC count and scales it to 2.5 V full scale before ADCConvert. For
		/// example, a count of 2048 gives 1.25 V going in.
		/// </summary>
		public override double LoopIntegratorVoltage
		{
			get
			{
				int analogLevel = 0;
				AdcLoopIntegratorVoltage.Get(ref analogLevel);
				double value = (double)analogLevel;
				value *= 2.5 / 4096.0;
				value = ADCConvert(value);
				return value;
			}
		}

		// =========================================================================================================

		public override void InitializeFullSweep(SweepSegmentInfo[] segments)
		{
			bool success = false;
			m_NumberOfAttempts = 0;
			// Three programming attempts are allowed normally, but only one when unlock reporting
			// is suppressed.
			int tries = SuppressUnlockReporting ? 1 : 3;
			PhysicsTrace.Trace(TraceEventType.Resume, "CrusherVCOSynthesizer::InitializeFullSweep");

			while (!success && m_NumberOfAttempts < tries )
			{
				LODataAcqSegment[] loSegments = null;
				try
				{
					// Latch writes are queued until SyncIo; the finally block disables the queue
					// and flushes it, whether the attempt succeeded or threw.
					m_BusCtrl.EnableBufferQueue();
					
					ReportClearUnlock();
					
					ControlPretuneMltReset.Set(0);
					// Interrupts are masked and cleared before programming so that stale status is
					// not seen when the sweep ends.
					InterruptEnableMask = 0;
					InterruptClear = 0; // Clr interrupts in now, so dont checked at end of the sweep.
					
					System.Collections.ArrayList arrLOSegments = new System.Collections.ArrayList(0);
					
					for (int iSeg = 0; iSeg < segments.Length; iSeg++)
					{
						SweepSegmentInfo segment = segments[iSeg];
						
						// Patch in the first LOSegment from the first transition, to make sure we have set LO current to right value
						// on each pass to prevent hops. Do not add for pass 1 though because there was no previous.
						bool firstDataAcqSegment = false;
						for (int iSubSeg = 0; iSubSeg < segment.LOSegments.Count; iSubSeg++)
						{
							LODataAcqSegment loSegment = (LODataAcqSegment)(segment.LOSegments[iSubSeg]);
							// On a retry, leading non-acquisition subsegments of the first sweep
							// segment, which are the old first transitions, are skipped. Once a
							// data-acquisition subsegment is seen, the flag keeps every later
							// subsegment. Other segments, and the first attempt, take everything.
							if ((m_NumberOfAttempts == 0) || (iSeg > 0) || 
								(loSegment.SegmentType == SegmentType.DataAcq) || firstDataAcqSegment)
							{
								loSegment.Apply();
								arrLOSegments.Add(loSegment);
								firstDataAcqSegment = true;
							}
						}
						
						// The transition segments have to be recalculated here.
						if ((iSeg == 0) && (m_NumberOfAttempts > 0))
						{
							LODataAcqSegment firstLoSegment = (LODataAcqSegment)arrLOSegments[0];
							LODataAcqSegment[] newSegments = CalcFirstTransitionSegments(firstLoSegment, true);
							for (int i=(newSegments.Length-1); i>=0; --i) // Insert back to front
							{
								LODataAcqSegment loSeg = newSegments[i];
								segments[0].LOSegments.Insert(0, loSeg);
								arrLOSegments.Insert(0, loSeg);
							}
							
							// The scan stops at the first data-acquisition segment. The last PFD
							// high-speed transition before it becomes m_FirstSegmentIndex, where
							// the hardware starts.
							for (int ii=0; ii<arrLOSegments.Count; ++ii)
							{
								LODataAcqSegment loSeg = (LODataAcqSegment)arrLOSegments[ii];
								if (loSeg.PLLMode == PLLMode.PFD && loSeg.LOMode == LOMode.TransitionHighSpeed &&
									loSeg.SegmentType == SegmentType.Transition)
								{
									m_FirstSegmentIndex = ii;
								}
								else if (loSeg.SegmentType == SegmentType.DataAcq)
								{
									break;
								}
							}
						}
					}
					
					// FinalLOsettings is run again only on retries, because the first pass
					// receives segments PostPreviewFullSweep has already finalized.
					if (m_NumberOfAttempts > 0)
					{
						FinalLOsettings(arrLOSegments);
					}
					
					loSegments = (LODataAcqSegment[])(arrLOSegments.ToArray(typeof(LODataAcqSegment)));
					
					DisableSSM();
					
					ProgramLOController(loSegments);
					m_LOSegments = loSegments;
					
					// When the first transitions are skipped, the hop start is set to the first
					// segment index times 5, and the start count is written again with that index
					// after the strobe.
					m_FracN.SetSegment(m_DefaultStartCounterValue + 1);
					if (m_FirstSegmentIndex > 0)
					{
						((Presto)(m_FracN)).HopStartLatch.Set(m_FirstSegmentIndex * 5);
					}

					StartCountLatch.Set(m_DefaultStartCounterValue);
					StrobeLatch.Set((byte)0x08);
					if (m_FirstSegmentIndex > 0)
					{
						StartCountLatch.Set(m_FirstSegmentIndex);
					}
					
					m_BusCtrl.SyncIo();
					
					success = true;
				}
				catch (Exception e)
				{
					// Pretune range errors carry m_PretuneDacErrorString, and are rethrown without
					// retrying because new attempts use the same coefficients. Any other failure
					// is logged, with the segments, before the next attempt.
					if (e.Message.IndexOf(m_PretuneDacErrorString) >= 0)
					{
						throw new Exception(e.Message); // Missing LO calibration, don't bother retrying
					}
					m_NumberOfAttempts++;
					DateTime time = DateTime.Now;
					StringBuilder sb = new StringBuilder();
					sb.Append(time.ToString());
					sb.AppendFormat(": Exception throw in InitFullSweep() after {0} try", m_NumberOfAttempts);
					sb.AppendFormat(": Exception message = {0}", e.Message);
					sb.Append(Environment.NewLine);
					System.IO.File.AppendAllText(m_DebugLogFileName, sb.ToString());
				
					WriteSegmentsToFile(loSegments);
				}
				finally
				{
					m_BusCtrl.DisableBufferQueue();
					m_BusCtrl.SyncIo();
				}
			}
			// When reporting is suppressed, running out of attempts is not an error.
			if (!success && !SuppressUnlockReporting)
			{//Fatal error, sweep not programmed sucessfully
				throw new Exception("LO Unlock");
			}

			// This undoes the suppression that CalcFirstTransitionSegments turned on after finding
			// the LO stopped mid band switch.
			if (m_AbortedDuringBand1n2Switching)
			{
				SuppressUnlockReporting = false;
			}

		}
		
		/// <summary>
		/// Clears any unlock report at the first segment, then loads that segment's gated backup
		/// step. Under LO gating, when the hardware counter shows the previous segment still
		/// active, it nudges the state machine and polls until the counter moves on.
		/// </summary>
		public override void InitNewSweep(SweepSegmentInfo sweepSegment)
		{
			if (sweepSegment.Index == 0)
				ReportClearUnlock();
			
			// m_Steps is indexed by the sweep segment index, so the segment index must fall within
			// the count of backup segments ProgramLOController found.
			if (m_Steps != null && m_Steps.Length > 0)
			{
				ulong step = m_Steps[sweepSegment.Index];
				((Presto)(m_FracN)).StepFreqLatch.Set(step);
			}
			
			if (GateMethod == GateMethod.LoGating)
			{
				// As part of attempt to work around g3035/g3036
				ulong frmCounter = LO_SCNTR_VALUE.Value;
				// The counter reads one past the segment it is on; the nudge applies only when it
				// still matches the previous backup segment's position.
				if (sweepSegment.Index > 0 && m_StartCounter.Length > sweepSegment.Index &&
					frmCounter - 1 == m_StartCounter[sweepSegment.Index - 1])
				{
					LO_GATE_NUDGE_SSM.Set(1); //can also be any value besides zero
					
					// Wait for the counter to roll over.
					bool done = false;
					int tries = 0;
					// The poll waits 10 microseconds per try for up to 100000 tries, about one
					// second. It also ends at once on the last backup segment, which has no
					// successor to reach.
					do 
					{
						frmCounter = LO_SCNTR_VALUE.Value;
						done = ((frmCounter - 1 == m_StartCounter[sweepSegment.Index]) || 
							((m_StartCounter.Length - 1) == sweepSegment.Index));
						SystemTimer.Tarry(0.00001);
						tries++;
					}while (!done && tries < 100000);
				}
			}
			PhysicsTrace.Trace(TraceEventType.Resume, "Synthesizer::SetupSweep");
		}

		
		/// <summary>
		/// Step sweeps are left unchanged. Otherwise a transition chain is inserted after every
		/// data-acquisition segment that is followed by another, the first transitions are
		/// prepended, a final retrace may be appended, and FinalLOsettings runs on the flattened
		/// list.
		/// </summary>
		public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
		{
			LODataAcqSegment firstLOSegment = null;
			
			if (segments[0].StepSweep)
				return;
			
			LODataAcqSegment lastLoSegment = null;
			LODataAcqSegment nextLOSegment;
			SweepSegmentInfo segment;

			bool needsFinalRetrace = false;
			bool needsInitialRetrace = false;

			for (int iSeg = 0; iSeg < segments.Length; iSeg++)
			{
				segment = segments[iSeg];
				for (int jSeg = 0; jSeg < segment.LOSegments.Count; jSeg++)
				{
					LODataAcqSegment loSegment = (LODataAcqSegment)(segment.LOSegments[jSeg]);
					
					if (iSeg == 0 && jSeg ==0)
						firstLOSegment = loSegment;
					
					
					if (loSegment.SegmentType == SegmentType.DataAcq)
					{
						// A final retrace is needed if any data-acquisition segment is a plain
						// swept, ungated, non-preselector-step, non-TG segment. A hardware list
						// sweep anywhere suppresses it.
						needsFinalRetrace |= (loSegment.SweepMode == LOSweepMode.Swept) 
							&& (GateMethod != GateMethod.LoGating) && !loSegment.RFPreselStepMode && !loSegment.TGState;
						needsInitialRetrace |= loSegment.HwAccListSweep;
						// The next segment is the following subsegment, or the first subsegment of
						// the next sweep segment. The very last subsegment only records
						// lastLoSegment and gets no transitions here.
						if (jSeg == segment.LOSegments.Count - 1)
						{
							if (iSeg == segments.Length - 1)
							{
								lastLoSegment = (LODataAcqSegment)(segment.LOSegments[jSeg]);
								continue;
							}
							else
							{
								SweepSegmentInfo nextSegment = segments[iSeg + 1];
								nextLOSegment = (LODataAcqSegment)(nextSegment.LOSegments[0]);
							}
						}
						else
						{
							nextLOSegment = (LODataAcqSegment)segment.LOSegments[jSeg + 1];
						}
						// Insert transition segments (if needed.  CalcTransitionSegment checks internally
						LODataAcqSegment[] transitionSegments = CalcTransitionSegments(loSegment, nextLOSegment);

						// Each inserted transition also advances jSeg, so the loop steps over
						// segments it has just inserted.
						foreach (LODataAcqSegment trans in transitionSegments)
						{
							segment.LOSegments.Insert(jSeg + 1, trans);
							++jSeg;
						}
					}
				}
			}

			{
				// The first transitions are prepended in reverse so that their order is kept; this
				// call also sets m_FirstSegmentIndex.
				LODataAcqSegment[] trans = CalcFirstTransitionSegments(firstLOSegment, false);
				for (int i = trans.Length - 1; i >= 0; --i)
				{
					LODataAcqSegment loSeg = trans[i];
					segments[0].LOSegments.Insert(0, loSeg);
				}
				
				SweepSegmentInfo firstSeg = segments[0];
				SweepSegmentInfo lastSegment = segments[segments.Length - 1];

				//only add final retrace if setting is active for the swept LO.  UseTransitionSegments=False
				//doesn't prohibit final retrace from being added.  JPanelLoSettings is required to set 
				//Add Final Retrace = True if you are in that mode.  This instance should respect the setting
				//of AddFinalRetrace and only add it when True.
				if (!needsInitialRetrace)
				{
					if (needsFinalRetrace && AddFinalRetrace)
					{
						// The retrace goes from the last data segment back to the segment at
						// m_FirstSegmentIndex, where the next pass starts in hardware.
						firstLOSegment = (LODataAcqSegment)firstSeg.LOSegments[m_FirstSegmentIndex];
						LODataAcqSegment[] segs = CalcTransitionSegments(lastLoSegment, firstLOSegment);
						int insertIndex = lastSegment.LOSegments.Count;
						for (int i=0; i<segs.Length; ++i)
						{
							LODataAcqSegment loSeg = segs[i];
							lastSegment.LOSegments.Insert(insertIndex, loSeg);
							insertIndex++;
						}
					}
				}

				System.Collections.ArrayList arrLOSegments = new System.Collections.ArrayList(0);
				for (int iseg = 0; iseg < segments.Length; ++iseg) // Add to segments
				{
					SweepSegmentInfo seg = segments[iseg];
					for (int jseg = 0; jseg < seg.LOSegments.Count; ++jseg) // Add to segments
					{
						LODataAcqSegment loSeg = (LODataAcqSegment)(seg.LOSegments[jseg]);
						arrLOSegments.Add(loSeg);
						if ((loSeg.GateMethod == GateMethod.LoGating) && (GateType == GateType.Backup) && (loSeg.SegmentType == SegmentType.DataAcq))
						{
							double biasStep = loSeg.GateBackupNFStep;
						}
					}
				}
				// The flattened list holds the segments of every sweep segment in order, inserted
				// transitions included, so that fast lock, dither and PLL mode can be set across
				// segment boundaries.
				FinalLOsettings (arrLOSegments);
				// Above trace level 2, each data-acquisition segment is formatted and its LO
				// limits are checked against its band break, both directly and with a 12.5 MHz
				// margin.
				if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
				{
					StringBuilder sbTest = new StringBuilder();
					sbTest = new StringBuilder();
					// Print segments
					for (int iseg = 0; iseg < arrLOSegments.Count; ++iseg)
					{
						LODataAcqSegment loSeg = (LODataAcqSegment)arrLOSegments[iseg];
						if (loSeg.SegmentType == SegmentType.DataAcq)
						{
							sbTest.Append(string.Format("RF:{0:e}", loSeg.Start.Freq));
							sbTest.Append(","); 
							sbTest.Append(string.Format("{0:e}", loSeg.Stop.Freq));
							sbTest.Append(","); 
							sbTest.Append(" DataAcq");
							sbTest.Length = 0;
							sbTest.Append(string.Format("LO:{0:e}", loSeg.Start.LOFreq));
							sbTest.Append(",");
							sbTest.Append(string.Format("{0:e}", loSeg.Stop.LOFreq));
							sbTest.Append(",");
							sbTest.Append(string.Format("{0:e}", loSeg.SweepTime));
							sbTest.Append(",");
							sbTest.Append(loSeg.LOBand);
							sbTest.Length = 0;
						}
					}
					
					for (int iseg = 0; iseg < arrLOSegments.Count; ++iseg)
					{
						LODataAcqSegment loSeg = (LODataAcqSegment)arrLOSegments[iseg];
						// Test for erroneous band edges
						if (loSeg.SegmentType == SegmentType.DataAcq)
						{
							// SpecifyLOFreqs is forced true while the band breaks are read and put
							// back afterwards.
							bool testSG = this.SpecifyLOFreqs;
							this.SpecifyLOFreqs = true;
							sbTest = new StringBuilder();
							BandBreakInfo bbi = (BandBreakInfo)this.BandBreaks[loSeg.LOBand.ToString()];
							
							if (loSeg.Start.LOFreq < bbi.Start)
								sbTest.Append(string.Format("Test Band Edges Start: {0}, {1}, {2:e}, \r\n", iseg, loSeg.LOBand, bbi.Start - loSeg.Start.LOFreq));
							if (loSeg.DataAcqStart.LOFreq < bbi.Start)
								sbTest.Append(string.Format("Test Band Edges DataAcq Start: {0}, {1}, {2:e}\r\n", iseg, loSeg.LOBand, bbi.Start - loSeg.DataAcqStart.LOFreq));
							if (loSeg.Stop.LOFreq > bbi.Stop)
								sbTest.Append(string.Format("Test Band Edges Stop: {0}, {1}, {2:e}\r\n", iseg, loSeg.LOBand, loSeg.Stop.LOFreq - bbi.Stop));
							if  (loSeg.DataAcqStop.LOFreq > bbi.Stop)
								sbTest.Append(string.Format("Test Band Edges DataAcq Stop: {0}, {1}, {2:e}\r\n", iseg, loSeg.LOBand, loSeg.DataAcqStop.LOFreq - bbi.Stop));
							
							// Check against > bucketWidth/2
							if (loSeg.DataAcqStart.LOFreq < bbi.Start - 12.5e6)
								sbTest.Append(string.Format("Test Band Edges Data Acq Start > bucketWidth/2: {0}, {1}, {2:e}, \r\n", iseg, loSeg.LOBand, bbi.Start - loSeg.Start.LOFreq));
							if  (loSeg.DataAcqStop.LOFreq > bbi.Stop + 12.5e6)
								sbTest.Append(string.Format("Test Band Edges DataAcq Stop > bucketWidth /2: {0}, {1}, {2:e}\r\n", iseg, loSeg.LOBand, loSeg.DataAcqStop.LOFreq - bbi.Stop));
							this.SpecifyLOFreqs = testSG;
						}
					}
				}
			}
		}

		// If this method returns true, then Sweep.cs will recalculate transition segments,
		// Program the LO, and Start the sweep all over.
		public override bool ReCalcTransitionSegmentsAfterAifFlatnessAlignment()
		{
			return true;
		}

		/// <summary>
		/// The second LO segment is the tune segment whenever there is more than one, because the
		/// first one is then taken to be a transition.
		/// </summary>
		public override LODataAcqSegment TuneSegment(SweepSegmentInfo[] segments)
		{
			if (segments[0].LOSegments.Count > 1)
			{
				return (LODataAcqSegment)(segments[0].LOSegments[1]);
			}
			return (LODataAcqSegment)segments[0].LOSegments[0];
		}
		
		/// <summary>
		/// Writes every segment into the controller one strobe at a time. For each it derives the
		/// cycle-slip time, pretune polynomial, delay compensation, post-sweep compensation, loop
		/// control and segment control, then commits with strobe 0x01. Afterwards it starts the
		/// fractional-N sweep and waits for lock.
		/// </summary>
		public override void ProgramLOController(LODataAcqSegment[] loSegments)
		{
			// Both control structures are reused for every segment. Fields not set on a given pass
			// keep the value from the previous segment: HoldPretune is never cleared, and the
			// bandwidth bits for other LO modes are left alone.
			VCOSynthesizer.SegmentControl segControl = new VCOSynthesizer.SegmentControl();
			var loopControl = new LoopControl();
			
			DisableSSM();
			
			StartCountLatch.Set((ushort)0);
			StrobeLatch.Set((byte)0x08);
			
			if (m_GateMethod == GateMethod.LoGating)
			{
				loopControl.GateEnable = 1;
                LO_STEP_STROBE_DWELL.Set(m_StepStrobeDwell);
			}
			else
			{
				loopControl.GateEnable = 0;
				LO_STEP_STROBE_DWELL.Set(0);
			}
			
			FracNSweepInfo[] fracNInfo = FracNSweepInfoArr(loSegments.Length);
			double loStep = 0;
			
			int backupSegments = 0;
			// Only account for backup correction if we are not doing RFPresel step
			for (int i = 0; i < loSegments.Length; i++)
			{
				VCOSynthLODataAcqSegment loSegment = (VCOSynthLODataAcqSegment)(loSegments[i]);
				if (GateMethod.LoGating == loSegment.GateMethod && GateType.Backup == GateType
					&& SegmentType.DataAcq == loSegment.SegmentType)
				{
					backupSegments++;
				}
			}

			m_Steps = new ulong[backupSegments];
			m_StartCounter = new ulong[backupSegments];

			backupSegments = 0;

			// Holds the effective coefficients of the previous segment, which an IgnoreCycleSlip
			// segment uses to continue the pretune from where that segment ended.
			double[] m_loCoeffs = new double[4];
			for (int i = 0; i < loSegments.Length; i++)
			{
				CrusherVCOSynthLODataAcqSegment loSegment = (CrusherVCOSynthLODataAcqSegment)(loSegments[i]);
				bool lastSegment = (i == loSegments.Length - 1);

				if (GateMethod.LoGating == loSegment.GateMethod && GateType.Backup == GateType
					&& SegmentType.DataAcq == loSegment.SegmentType)
				{
					loStep = loSegment.GateBackupNFStep;
				}
				else
				{
					loStep = 0;
				}

				fracNInfo[i] = FracNSweepInfoHelper(loSegment.RefFreq);
				ProgramFracNSweepInfo(fracNInfo[i], loSegment);
				fracNInfo[i].Step.NF = loStep;

				if (GateMethod.LoGating == loSegment.GateMethod && GateType.Backup == GateType
					&& SegmentType.DataAcq == loSegment.SegmentType)
				{
					m_StartCounter[backupSegments] = (ulong)i;
					ulong stepValue = fracNInfo[i].Step.Bits;
					m_Steps[backupSegments] = stepValue;
					backupSegments += 1;
				}

				// CycleSlip Timer/Filter Value
				int timeConstants = loSegment.SegmentType == SegmentType.Transition ? 1 : m_nTimeConstants;
				double cycleSlipTime = 0.0;
				if (loSegment.LOMode == LOMode.Normal || loSegment.LOMode == LOMode.TransitionCycleSlip)
				{
					cycleSlipTime = timeConstants / 6000.0;
				}
				else if (loSegment.LOMode == LOMode.TransitionHighSpeed)
				{
					cycleSlipTime = timeConstants / 75000.0;
				}
				else if (loSegment.LOMode == LOMode.Wide || loSegment.LOMode == LOMode.PreFilter)
				{
					cycleSlipTime = timeConstants / 400000.0;
				}
				else
				{
					throw new Exception("Invalid LO Mode");
				}
				
				if (loSegment.HwAccListSweep)
				{
					cycleSlipTime = 0;
				}
				
				// In sweep accuracy mode, non-transition cycle-slip times are twenty times longer.
				if (m_SweepAccuracyMode && (loSegment.SegmentType != SegmentType.Transition))
				{
					cycleSlipTime *= 20.0;	
				}
				
				CycleSlipTimerCountLatch.Set((int)(cycleSlipTime / 20e-9));
				double[] pretuneVoltageCoeffs = new double[4];
				FindPretuneCoeffs(loSegment.RefSelect, loSegment.LOBand, pretuneVoltageCoeffs);
				loSegment.LoopControlBandWidth = LoopControlBandWidth(loSegment);
				int delayDac = 0x800;
				// Delay compensation is solved in a loop. Each -1 from ComputeDelayCompensation
				// widens the loop bandwidth one step, and IncrementLoopControlBand throws after
				// the widest setting, so the loop always ends.
				double vcoDelta = Math.Abs(loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq);

				if ((loSegment.ApplyDelayCompensation) && (loSegment.SweepMode == LOSweepMode.Swept))
				{

					do 
					{
						delayDac = ComputeDelayCompensation(pretuneVoltageCoeffs, loSegment);
						if (delayDac == -1)
						{
							loSegment.LoopControlBandWidth = IncrementLoopControlBand(loSegment);
						}
					}while (delayDac == -1);

					DelayCompensationLatch.Set(delayDac);
					segControl.GatedSwpstatusEnable = 1;
				}
				else
				{
					DelayCompensationLatch.Set(0x800);
					segControl.GatedSwpstatusEnable = ((loSegment.SegmentType == SegmentType.DataAcq) && (GateMethod == GateMethod.LoGating))  ? (ushort)(1) : (ushort)(0);
				}

				// Low-pass constants selected by the bandwidth code (1, 2, 4, 8). The same table
				// appears in ComputeDelayCompensation and in the gated branch below.
				const double b0 = 0.01533363;
				const double b1 = 0.00153663;
				const double b2 = 0.00015693;
				double b3 = m_R0 * 0.00000030;

				double pretuneDACLPF;

                switch (loSegment.LoopControlBandWidth)
				{
				    case 0:
						throw new Exception("Pretune DAC LPF is disconnected");
				    case 1:
					    pretuneDACLPF = b0;
					    break;
				    case 2:
					    pretuneDACLPF = b1;
					    break;
				    case 4:
					    pretuneDACLPF = b2;
					    break;
				    case 8:
					    pretuneDACLPF = b3;
					    break;
				    default:
					    throw new Exception("Incorrect loop control bandwidth ");
				}

				double rampRate = 0;
				if (loSegment.SweepTime > 0.0)
				{
					// The pretune ramp slope is scaled by the LPF constant and normalized by the
					// reference frequency. It is zero for zero-time segments, which leaves the
					// coefficients uncorrected.
					rampRate = -4.0 * pretuneDACLPF * (loSegment.Start.VCOFreq - loSegment.Stop.VCOFreq) / loSegment.SweepTime / loSegment.RefFreq;
				}

				// Pretune polynomials are evaluated in fractional-N units of synthesizer frequency
				// over reference frequency.
				double start = loSegment.Start.FracNFreq / loSegment.RefFreq;
				double stop = loSegment.Stop.FracNFreq / loSegment.RefFreq;

				// Dividing by a smaller reference makes NF larger, so coefficient k is scaled by
				// (RefFreq/100 MHz)^k to give the same voltage at the same frequency. At 50 MHz,
				// coefficients 1, 2 and 3 are multiplied by 0.5, 0.25 and 0.125.
				if (CrusherVCOSynthLODataAcqSegment.UseRefFreqDither)
				{
					double scale = (loSegment.RefFreq / 100e6);
					pretuneVoltageCoeffs[1] *= scale;
					pretuneVoltageCoeffs[2] *= (scale * scale);
					pretuneVoltageCoeffs[3] *= (scale * scale * scale);
				}

				double[] effbCoeffsNormal = new double[4];
				int[] effbCoeffsScaled = new int[4];
				{
					// The lower-order terms are shifted by the ramp rate using the higher-order
					// terms; with coefficients 2 and 3 both zero, a linear pretune passes through
					// unchanged.
					effbCoeffsNormal[0] = pretuneVoltageCoeffs[0] - (3.0 * pretuneVoltageCoeffs[3] * start * start + 2.0 * pretuneVoltageCoeffs[2] * start) * rampRate;
					effbCoeffsNormal[1] = pretuneVoltageCoeffs[1] + 2.0 * pretuneVoltageCoeffs[2] * rampRate;
					effbCoeffsNormal[2] = pretuneVoltageCoeffs[2] + 3.0 * pretuneVoltageCoeffs[3] * rampRate;
					effbCoeffsNormal[3] = pretuneVoltageCoeffs[3];

                    // For gated, delay-compensated sweeps narrower than 12.5 MHz of VCO travel,
                    // the cubic is replaced by the straight line through its start and stop DAC
                    // values. The delay DAC is then recomputed from that slope and the gate
                    // timing.
                    if ((loSegment.ApplyDelayCompensation) && (loSegment.SweepMode == LOSweepMode.Swept) && (loSegment.SegmentType == SegmentType.DataAcq) && (GateMethod == GateMethod.LoGating) && (vcoDelta < 12.5e6))
					{
						int localFmOffset = CalcPDAC(effbCoeffsNormal, start);    //coarse
						int localFmEnding  = CalcPDAC(effbCoeffsNormal, stop);

						//  Frequency Modulation due to Slew occurring in one pretune 
						double localFmSlope = (localFmEnding - localFmOffset)/(stop-start);
						//  NormalizesFMSSlope = nomimal tune gate cycle/ nominal sweep cycle
						double normalizedFMSSlope = (stop - start) * (loSegment.GateLengthUISecs + loSegment.GatedBackupTime) / (loSegment.SweepTime);


						switch (loSegment.LoopControlBandWidth)
						{
							case 0:
								throw new Exception("Pretune DAC LPF is disconnected");
							case 1:
								pretuneDACLPF = b0;
								break;
							case 2:
								pretuneDACLPF = b1;
								break;
							case 4:
								pretuneDACLPF = b2;
								break;
							case 8:
								pretuneDACLPF = b3;
								break;
							default:
								throw new Exception("Incorrect loop control bandwidth ");
						}
                        double driftDelayDAC = -normalizedFMSSlope * localFmSlope * 0.0006103515625 * 2.371900826446281 / (1.0 - Math.Pow(2.71828182, -1 * (loSegment.GateLengthUISecs + loSegment.GatedBackupTime) / pretuneDACLPF));
                        driftDelayDAC = driftDelayDAC * 56.2/28.7;

						double delayDACRounded = driftDelayDAC * 2048.0 / 5.0 + 0.5;
						DelayCompensationLatch.Set(0x800 - (int)delayDACRounded);

						// Example: start 10, stop 12, DAC values 1000 and 1100 give slope 50 and
						// offset 500, so 500 + 50*10 = 1000 at the start.
						effbCoeffsNormal[0] = localFmOffset - localFmSlope * start;	//0th Coefficient = PDAC(NF=0)
						effbCoeffsNormal[1] = localFmSlope;										//1st Coefficient = SlewRate 
						effbCoeffsNormal[2] = 0;												//2nd coeff = 0 during gate segment
						effbCoeffsNormal[3] = 0;												//3rd coeff = 0 during gate segment

						loopControl.UpdatePretuneDACAtEndOfGates = 1;							 // update PDAC during gate holds
					}
					else
					{
						loopControl.UpdatePretuneDACAtEndOfGates = 0;							 // update PDAC during gate segments
					}
				}

				int loopPhaseShift = 0;
				// A segment that ignores cycle slips holds one constant pretune. The first segment
				// takes its own start value; later ones take the previous segment's coefficients
				// at its stop NF, so the voltage does not jump.
				if (loSegment.IgnoreCycleSlip == 1)
				{
					int newPretune;
					if( i == 0)
					{ // first segment
						newPretune = CalcPDAC(effbCoeffsNormal, start);
					}
					else
					{ // use the previous segment's pretune coefficients
						CrusherVCOSynthLODataAcqSegment preLoSegment = (CrusherVCOSynthLODataAcqSegment)(loSegments[i - 1]);
						loopPhaseShift = preLoSegment.LoopGain;
						double reflastNF = preLoSegment.Stop.FracNFreq / preLoSegment.RefFreq;
						newPretune = CalcPDAC(m_loCoeffs, reflastNF);
					}

					effbCoeffsNormal[0] = newPretune;
					effbCoeffsNormal[1] = 0;
					effbCoeffsNormal[2] = 0;
					effbCoeffsNormal[3] = 0;
				}
				else if (vcoDelta < 12.5e6 && vcoDelta > 0.0 && vcoDelta / loSegment.SweepTime < 6.25e9 
					&& m_AvoidSteppingPretune)
				{
					if (loSegment.SegmentType != SegmentType.DataAcq || GateMethod != GateMethod.LoGating)
					{
						int constPretune = CalcPDAC(effbCoeffsNormal, start);
						effbCoeffsNormal[0] = constPretune;
						effbCoeffsNormal[1] = 0;
						effbCoeffsNormal[2] = 0;
						effbCoeffsNormal[3] = 0;
					}
				}
				// ScalePretuneCoeffs throws if any scaled coefficient exceeds 17 bits plus sign.
				ScalePretuneCoeffs(effbCoeffsNormal, effbCoeffsScaled);
				PretuneOffsetLatch.Set(effbCoeffsScaled[0]);
				PretuneSlopeLatch.Set(effbCoeffsScaled[1]);
                LO_PRETUNE_D2.Set(effbCoeffsScaled[2]);
                LO_PRETUNE_D3.Set(effbCoeffsScaled[3]);

				// Compute PostSwp PDAC Comp Voltage and program it out

				int startDAC = CalcPDAC(effbCoeffsNormal, stop);
				int stopDAC = CalcPDAC(pretuneVoltageCoeffs, stop);
				
				int stopDACComp;
				if (start == stop || ((loSegment.SegmentType == SegmentType.DataAcq) && (GateMethod == GateMethod.LoGating)))
				{
					stopDAC = startDAC;
					stopDACComp = 0;
				}
				else
				{
					stopDACComp = stopDAC - startDAC;
					if (stopDACComp < 0)
						stopDACComp += 1 << 15;
				}
				PostSwpPDACComp.Set(stopDACComp);

				// The per-segment gate enable replaces the value set before the loop. It is on
				// only for gated data-acquisition segments that actually move, and not in
				// preselector step mode.
				if ((loSegment.SegmentType == SegmentType.DataAcq) && (GateMethod == GateMethod.LoGating) && (vcoDelta > 0.5) && !loSegment.RFPreselStepMode)
				{
					loopControl.GateEnable = 1;
				}
				else
				{
					loopControl.GateEnable = 0;
				}

				if (loSegment.LOMode == LOMode.Wide)
				{
					loopControl.NBW = 0;
					loopControl.MBW = 0;
					loopControl.WBW = 1;
				}
				else if (loSegment.LOMode == LOMode.TransitionHighSpeed)
				{
					loopControl.NBW = 0;
					loopControl.MBW = 1;
					loopControl.WBW = 0;
				}
				else if (loSegment.LOMode == LOMode.Normal)
				{
					loopControl.NBW = 1;
					loopControl.MBW = 0;
					loopControl.WBW = 0;
				}

				loopControl.LOBand = (ushort)(LoopControlBand(loSegment));
				// ForceWidePLPF overrides the segment's pretune bandwidth code with 8 in the latch
				// only; the delay compensation above still used the segment's own code.
				loopControl.PretuneLPF = (ushort)(ForceWidePLPF ? 8 : loSegment.LoopControlBandWidth);

				loopControl.SkipIntSwp = (ushort)(loSegment.SkipIntSwpCount != 0 ? 1 : 0);
				// Zero selects PFD; XOR is used unless the segment is in PFD mode or ForcePFDMode
				// is set.
				loopControl.PFD_XOR = (ushort)((loSegment.PLLMode == PLLMode.PFD || ForcePFDMode) ? 0 : 1);
				loopControl.PLLShortN = (ushort)loSegment.IgnoreCycleSlip;
				loopControl.IgnoreCycleSlip = (ushort)loSegment.IgnoreCycleSlip;
				
				LoopControlLatch.Set(loopControl.LatchValue);
				if (SkipIntSwpCount != null && SkipIntSwpCount.Bound == true)
				{
					SkipIntSwpCount.Set(loSegment.SkipIntSwpCount);
				}
				// When ignoring cycle slip, use the previous segment's loop gain
				LoopGainControlLatch.Set((loSegment.IgnoreCycleSlip == 1 && i > 0) ? loopPhaseShift : loSegment.LoopGain);

				PostSweepDelayCounterLatch.Set(loSegment.PostSweepDelay);

				// Strobe counts below 2 are written as 1.
				if (loSegment.StepStrobeCount > 1)
				{
					StepStrobeCountLatch.Set(loSegment.StepStrobeCount);
				}
				else
				{
					StepStrobeCountLatch.Set(1);
				}

				// Mode 6 is used for tune and zero span, mode 2 for stepped sweeps and for the
				// swept gated backup cases with TG, short gates or preselector stepping, and mode
				// 0 otherwise. On the last non-gated segment, bit 0 is then ORed in.
				if ((loSegment.SweepMode & LOSweepMode.Tune) != 0)
				{
					segControl.Mode = 6;

					// No need to hold pretune to end of segments for HwAccList sweeps, except for the last segment.
					if (!loSegment.HwAccListSweep || i == loSegments.Length - 1)
					{
						// if we dont do this, there is a bad step
						segControl.HoldPretune = 1;
					}
				}
				else if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
				{
					segControl.Mode = 6;
				}
				else if (loSegment.SweepMode == LOSweepMode.Stepped)
				{
					segControl.Mode = 2;
				}
				else if (loSegment.SweepMode == LOSweepMode.Swept)
				{
					if ((GateMethod == GateMethod.LoGating) && (loSegment.GateType == GateType.Backup) && !loSegment.HwAccListSweep &&
						(loSegment.TGState || loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint || loSegment.RFPreselStepMode) &&
						(loSegment.SegmentType == SegmentType.DataAcq))
					{
						segControl.Mode = 2;
					}
					else
					{
						segControl.Mode = 0;
					}
				}
				else
				{
					throw new Exception("Invalid sweep mode");
				}

				if ((GateMethod == GateMethod.LoGating) && (loSegment.GateType == GateType.Backup))
				{
					if (lastSegment)
					{
						segControl.HoldPretune = 1;
					}
				}

				if ((GateMethod != GateMethod.LoGating) && lastSegment)
				{ // only final segment, and only non gated
					segControl.Mode |= 1;
				}
				if (loSegment.Sync == HADS.Sync.Dither)
				{
					segControl.Sync = 0;
				}
				else
				{
					segControl.Sync = 3;
				}

				// The step and backup step of gated data-acquisition segments are kept; the last
				// such segment programmed wins.
				if ((loSegment.SegmentType == SegmentType.DataAcq) && (GateMethod == GateMethod.LoGating) && !loSegment.HwAccListSweep)
				{
					m_DataAcqStep = (NFDeltaInfo)(fracNInfo[i].Step);
					m_GateBackupStep = (NFDeltaInfo)(fracNInfo[i].GateBackupStep);
				}
				
				segControl.LOReadyEnable = (ushort)(loSegment.LOReadyEnable ? 1 : 0);
				segControl.SetSampleAndHold = 0;
				segControl.ErrorMode = (ushort)(loSegment.LOSegmentErrorMode);
				segControl.RefSelect = (ushort)(loSegment.RefSelect);
				segControl.PretuneEnable = 1;
				segControl.ExtendLOReady = (ushort)(loSegment.ExtendLOReady ? 1 : 0);
				segControl.FastLockEnable = (ushort)(loSegment.FastLockEnable ? 1 : 0);
				
				SegmentControlLatch.Set(segControl.LatchValue);
				
				// The load time is converted to 20 ns counts: the 20 microseconds of a transition
				// segment gives 1000.
				LoadTimerCountLatch.Set((ushort)(Math.Ceiling(loSegment.LoadTimer * 50e6)));

				LO_REFERENCE_DITHER.Set(loSegment.RefFreqDither);
				
				// In accuracy mode, tune and zero-span segments get a sweep delay of at least the
				// cycle-slip time in 100 ns units: 1.67 ms times 20 gives 333333. The counter
				// value is then scaled by RefFreq/100 MHz.
				if (SweepAccuracyMode && !loSegment.HwAccListSweep)
				{
					if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 || (loSegment.SweepMode & LOSweepMode.Tune) != 0)
					{
						uint tempSweepDelay = (uint)(cycleSlipTime / 100e-9);
						if (tempSweepDelay > loSegment.SweepDelay)
						{
							loSegment.SweepDelay = tempSweepDelay;
						}
					}
				}
				SweepDelayCounterLatch.Set((int)(loSegment.SweepDelay * loSegment.RefFreq / 100e6));
				
				// The strobe that follows commits everything written for this segment, so the
				// prescaler must be set before it.
				SetPrescaler(loSegment);  // this sends a programming message (saved with makeup phase/state)
				StrobeLatch.Set((byte)0x01);
				m_loCoeffs[0] = effbCoeffsNormal[0];
				m_loCoeffs[1] = effbCoeffsNormal[1];
				m_loCoeffs[2] = effbCoeffsNormal[2];
				m_loCoeffs[3] = effbCoeffsNormal[3];
			}
			
			// Segments are written to the debug log only when m_DebugOutputFile is set.
			if ((m_DebugOutputFile) )
			{
				WriteSegmentsToFile(loSegments);
			}
			
			m_FracN.DitherRun = 0x07;	// Fix for G3099 and G3096 below.
			
			StartCountLatch.Set(0);
			StrobeLatch.Set((byte)0x08);
			StrobeLatch.Set((byte)0x02);
			// The sweep is set up from the first segment's info on the first call. After m_tune
			// becomes true, later calls skip it unless PFD mode is forced.
			if (!m_SkipTune || ForcePFDMode)
			{
				m_FracN.SetupSweep(fracNInfo[0]);
				m_SkipTune = m_tune && !ForcePFDMode;
			}
			
			if (!SuppressUnlockReporting)
			{
				if (WaitForLock())
				{
				}
				else
				{ 	// Fatal error
					throw new Exception("LO Unlock");
				}
			}
			
			m_FracN.InitializeFullSweep(fracNInfo);
		}
		
		
		/// <summary>
		/// Copies the four coefficients of one band from the calibration table. Band 0 uses band
		/// 3's entries, so band 2 reads indices 4 to 7 and bands 0 and 3 read 8 to 11. Bands above
		/// 3 run past the 12-entry array.
		/// </summary>
		public void FindPretuneCoeffs(int refSelect, int band, double[] coeffs)
		{
			if (band == 0)
				band = 3;
			int i = 0;
			int seg = (band-1)*4;
			
			while (i < 4)	
			{
				coeffs[i] = m_PretuneCoefficients[seg];
				i++;
				seg++;
			}
		}
		
		/// <summary>
		/// Converts coefficients to 18-bit two's-complement latch values. Example: -3 for
		/// coefficient 0 becomes 262141, and 1.5 for coefficient 1 becomes 24. A result beyond
		/// ±131071 throws with the pretune error prefix that stops InitializeFullSweep from
		/// retrying.
		/// </summary>
		public void ScalePretuneCoeffs(double[] coeffs, int[] scaledCoeffs)
		{
			for (int i = 0 ; i < 4; i++)
			{
				int tmp = (int)Math.Round(coeffs[i] * m_TuningCoeffsScalingFactor[i]);
				int max = 131071;  // As specified in the presto spec (2^17 - 1)
				if (tmp > max || tmp < -max)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append(m_PretuneDacErrorString);
					sb.Append(string.Format("Index i = {0}, {1} is outside the range of +/- 2^17 - 1", i, tmp));
					throw new Exception(sb.ToString());
				}
				tmp = 	tmp >= 0 ? tmp : tmp + (1 << 18);
				scaledCoeffs[i] = tmp;
			}
		}
		
		// Using the output scaled coeffs might not work because they are in 2's complement
		public int CalcPDAC(double[] coeffs, double nf) 
		{
			double coeff0d = Math.Round(coeffs[0] * m_TuningCoeffsScalingFactor[0])/m_TuningCoeffsScalingFactor[0];
			double coeff1d = Math.Round(coeffs[1] * m_TuningCoeffsScalingFactor[1])/m_TuningCoeffsScalingFactor[1];
			double coeff2d = Math.Round(coeffs[2] * m_TuningCoeffsScalingFactor[2])/m_TuningCoeffsScalingFactor[2];
			double coeff3d = Math.Round(coeffs[3] * m_TuningCoeffsScalingFactor[3])/m_TuningCoeffsScalingFactor[3];

			double nf2 = nf * nf;
			double nf3 = nf2 * nf;
			double result = coeff0d + coeff1d * nf + coeff2d * nf2 + coeff3d * nf3;
			return (int)(result);
		}
		
		/// <summary>
		/// Clears the higher-order and slope terms, writes the stored offset, and strobes a direct
		/// pretune load with a settle wait. It then re-strobes while the measured tune voltage is
		/// more than 2.5 V from target, throwing once iNum has counted down to zero.
		/// </summary>
		public override void DirectSetPretuneDAC(int iNum)
		{
			DisableSSM();   //clear out any segment overrides the ssm might be doing
			if (LO_PRETUNE_D2 != null) LO_PRETUNE_D2.Set(0);
			if (LO_PRETUNE_D3 != null) LO_PRETUNE_D3.Set(0);
			PretuneSlopeLatch.Set(0);
			PretuneOffsetLatch.Set(m_iPretuneOffset);
			StrobeLatch.Set((byte)(0x04));
			DirectSetPretuneDACWait();
			
			if (iNum > 0)
			{
				double vError;
				double v = TuneVoltage;
				vError = VtuneTarget - v;
				PhysicsTrace.Trace(TraceEventType.Resume, string.Format("SetPDACDirect: PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
					m_iPretuneOffset, 10.0 * m_iPretuneOffset / (1 << 14),VtuneTarget,	v, vError));
				
				while ((Math.Abs(vError) > 2.5) && iNum > 0)
				{
					PretuneOffsetLatch.Set(m_iPretuneOffset);
					StrobeLatch.Set((byte)(0x04));
					var checkCfg = SegmentCtrlPretuneEnable.Value;
					DirectSetPretuneDACWait();
					iNum--;
					v = TuneVoltage;
					vError = VtuneTarget - v;
					PhysicsTrace.Trace(TraceEventType.Resume, string.Format("   dVtuneActual %4.1f ", v));
				}
				if (iNum == 0)
				{
					PhysicsTrace.Trace(TraceEventType.Critical, string.Format("PDAC=%d(%4.2fv), Target=%4.2f, Actual=%4.2f, Delta=%4.2f",
						m_iPretuneOffset, 10.0 * m_iPretuneOffset / (1 << 14),VtuneTarget,	v, vError));
					throw new Exception("Pretune DAC output voltage appears to be wrong!");
				}
			}
		}
		
		/// <summary>
		/// Polls the cycle-slip status every 50 microseconds and gives up after 1000 polls, about
		/// 50 ms.
		/// </summary>
		public override bool WaitForLock()
		{
			int tries = 0;
			while (StatusCycleSlip.Value != 0)
			{ // Polling until lock is achieved
				if (tries++ < 1000)
					SystemTimer.Tarry(5e-5);
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Fills the fractional-N start, stop, post-stop, increment and step for each sweep mode.
		/// Gated data-acquisition segments with TG, preselector stepping or short non-normal gates
		/// stop at their start frequency with no increment. Other swept segments stop at the end of
		/// data acquisition.
		/// </summary>
		protected override void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
		{
			fracNSweep.Start.Freq = loSegment.Start.FracNFreq;
			
			if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 || (loSegment.SweepMode & LOSweepMode.Tune) != 0)
			{
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep; // added to remove order dependency with segment programming.
				fracNSweep.PreStart.NF = 0;
			}
			else if (loSegment.SweepMode == LOSweepMode.Swept)
			{

				if ((GateMethod == GateMethod.LoGating) && !loSegment.HwAccListSweep &&
					(loSegment.SegmentType == SegmentType.DataAcq))
				{
					if (loSegment.TGState || loSegment.RFPreselStepMode ||
						(loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint) && (loSegment.GateType != GateType.Normal))
					{
						fracNSweep.Stop.Freq = loSegment.Start.FracNFreq;
						fracNSweep.PostStop.Freq = loSegment.Start.FracNFreq;	// avoid ss clock phase discontinuity
						fracNSweep.Increment.NF = 0;  // no gate segment NF increment = 0
					}
					else
					{
						fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
						fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;	// avoid ss clock phase discontinuity
						fracNSweep.Increment.SetNF(loSegment.NFIncrement);
					}
				}
				else
				{
					fracNSweep.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
					fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
					fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				}
				
				fracNSweep.PreStart.NF = 0;  
				fracNSweep.Step.NF = loSegment.GateBackupNFStep;
			}
			else if (loSegment.SweepMode == LOSweepMode.Stepped)
			{
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep;
				fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
				fracNSweep.PreStart.NF = 0;
			}
			else
			{
				throw new Exception("Invalid sweep mode");
			}
		}
		
		/// <summary>
		/// Requires at least one data-acquisition segment, because index 0 of the index list is
		/// read before the loop. Sets XOR on every data-acquisition segment and fast lock wherever
		/// the NF jumps between neighbors. Dither reset applies only to the first segment, and
		/// Apply runs on each segment after its flags are set.
		/// </summary>
		protected void FinalLOsettings(System.Collections.ArrayList loSegments)
		{
			System.Collections.ArrayList dataAcqInx = new System.Collections.ArrayList();
			for (int i = 0; i < loSegments.Count; i++)
			{
				LODataAcqSegment segment = (LODataAcqSegment)(loSegments[i]);
				if (segment.SegmentType == SegmentType.DataAcq)
				{
					dataAcqInx.Add(i);
				}
			}
			
			LODataAcqSegment prevLoSegment = null;
			int dataAcqinxInx = 0;
			int dataAcqSegmentInx = 0;
			bool afterSwitcher = false;
			dataAcqSegmentInx = (int)(dataAcqInx[0]);
			// The first data-acquisition segment supplies the dither used for every segment after
			// the last data-acquisition segment.
			CrusherVCOSynthLODataAcqSegment dataAcqSegment = (CrusherVCOSynthLODataAcqSegment)(loSegments[dataAcqSegmentInx]);
			dataAcqSegmentInx = 0;

			for (int i = 0; i < loSegments.Count; i++)
			{
				
				CrusherVCOSynthLODataAcqSegment loSegment = (CrusherVCOSynthLODataAcqSegment)(loSegments[i]);
				
				if (loSegment.SegmentType == SegmentType.DataAcq)
				{
					loSegment.PLLMode = PLLMode.XOR;
				}

				// this sets fast lock and dither reset in LODataAcq.apply()
				if (i > 0)
				{
					loSegment.FastLockEnable = prevLoSegment.Stop.FracNFreq != loSegment.Start.FracNFreq;
					loSegment.DitherResetEnable = false;
				}
				else
				{
					loSegment.DitherResetEnable = true;		// Reset on each sweep.
				}
				
				if (dataAcqInx.Count > 0)
				{
					if (CrusherVCOSynthLODataAcqSegment.UseRefFreqDither)
					{
						// First we set manual on gate modulation segment and close to tune segment.
						// If the segment locates transition from wide pll bandwidth to narrow bw, we don't enable dither at first!!!
						// Then we set all segments before next before backed up segment according to next backed up segment.
						// Then we find next arrow, and set all segment after this arrow according to this
						// arrow.
						dataAcqSegmentInx = (int)(dataAcqInx[dataAcqinxInx]);
						CrusherVCOSynthLODataAcqSegment switchLOsegment = (CrusherVCOSynthLODataAcqSegment)(loSegments[dataAcqSegmentInx]);
						
						// Segments starting at the band half-bandwidth point (3.6 GHz for band 0,
						// 7.2 GHz otherwise), or transitions ending there, get manual dither 0.
						double HALF_BW_LO_BAND = (loSegment.LOBand == 0) ? 3.6e9 : 7.2e9;
						if (loSegment.Start.LOFreq == (HALF_BW_LO_BAND) || 
							(loSegment.Stop.LOFreq == (HALF_BW_LO_BAND) && loSegment.SegmentType == SegmentType.Transition))
						{
							loSegment.ConfigureRefDither = ConfigureRefDither.Manual;
							loSegment.RefFreqDither = 0;
						}
						else if (i == 0)
						{ // first segment which is first transition segment needing tune segment
							loSegment.ConfigureRefDither = ConfigureRefDither.Manual;
							loSegment.RefFreqDither = m_RefDitherValue;
						}
						else if (i < dataAcqSegmentInx)
						{
							loSegment.ConfigureRefDither = ConfigureRefDither.Manual;
							loSegment.RefFreqDither = switchLOsegment.RefFreqDither;
						}
						else if (afterSwitcher)
						{
							loSegment.ConfigureRefDither = ConfigureRefDither.Manual;
							loSegment.RefFreqDither = dataAcqSegment.RefFreqDither;
						}
						else
						{
							if (dataAcqinxInx < (int)(dataAcqInx.Count - 1))
							{
								dataAcqinxInx++;
							}
							else
							{
								afterSwitcher = true;
							}
						}
					}
				}

				// Can only be applied after the m_DitherResetEnable and m_FastLockEnable are determined.
				// This must be applied for transition segment calc to know if the fast lock state machine is hit.
				loSegment.Apply();
				
				prevLoSegment = loSegment;
			}
		}
		
		/// <summary>
		/// Appends one line per segment to the debug log, with frequencies in MHz, sweep time in
		/// microseconds and the load timer in 20 ns counts. Every entry must be a Crusher segment
		/// or the cast throws.
		/// </summary>
		protected override void WriteSegmentsToFile(LODataAcqSegment[] loSegments)
		{
			for (int i = 0; i < loSegments.Length; ++i)
			{
				CrusherVCOSynthLODataAcqSegment loSegment = (CrusherVCOSynthLODataAcqSegment)loSegments[i];
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("LOSeg {0}: {1:F3} to {2:F3}, ", i,
					loSegment.Start.LOFreq / 1e6, loSegment.Stop.LOFreq / 1e6);
				sb.AppendFormat("(RF {0:F} to {1:F}) NBucket= {2} ", loSegment.DataAcqStart.Freq / 1e6, loSegment.DataAcqStop.Freq / 1e6, loSegment.NBuckets);
				sb.AppendFormat("ST= {0:F} us, SegType= {1}, ", loSegment.SweepTime * 1e6, loSegment.SegmentType);
				sb.AppendFormat("LORDYEn= {0}, ", loSegment.LOReadyEnable);
				sb.AppendFormat("RefDither= {0}, ", loSegment.RefFreqDither);
				sb.AppendFormat("LoadTimer= {0}, ", (int)Math.Ceiling(loSegment.LoadTimer * 50e6));
				sb.AppendFormat("PostSwpDly= {0}, ", loSegment.PostSweepDelay);
				sb.AppendFormat("LOMode= {0}, ", loSegment.LOMode);
				sb.AppendFormat("PLLMode= {0}, ", loSegment.PLLMode.ToString());
				sb.AppendFormat("LOBand= {0}, ModSel= {1}, ", loSegment.LOBand, loSegment.ModulusSelect);
				sb.AppendFormat("PFDXOR= {0}, ", (loSegment.PLLMode == PLLMode.PFD || ForcePFDMode) ? 0 : 1);
				sb.AppendFormat("LOBand= {0}, ESOTSel= {1}, ", loSegment.LOBand, loSegment.ModulusSelect);
				sb.AppendFormat("LPFMode= {0}, ", loSegment.LoopControlBandWidth);
				sb.AppendFormat("IgnCycSlip= {0}, ", loSegment.IgnoreCycleSlip);
				
				sb.Append(Environment.NewLine);
				System.IO.File.AppendAllText(m_DebugLogFileName, sb.ToString());
			}
		}

		/// <summary>
		/// Preselector step data uses m_PLPFRFPreselStepMode, TG and transition segments use 8, and
		/// static, stepped, tune and zero-span segments use 1. Swept segments pick 4, 2 or 1 from
		/// the DAC sweep rate, with thresholds halved for band 0.
		/// </summary>
		protected override int LoopControlBandWidth(LODataAcqSegment loSegment)
		{
			{
				if ((loSegment.RFPreselStepMode) && (loSegment.SegmentType == SegmentType.DataAcq))
				{
					return m_PLPFRFPreselStepMode;
				}
				else if (loSegment.TGState || (loSegment.SegmentType == SegmentType.Transition))
				{
					return 8;
				}
				else if ((loSegment.Stop.VCOFreq == loSegment.Start.VCOFreq) || 
					(loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 || 
					(loSegment.SweepMode & LOSweepMode.Tune) != 0 ||
					(loSegment.SweepMode == LOSweepMode.Stepped))
				{
					return 1;
				}

				// Update to "Pretune DAC Rate vs. LoopBW table"
				double vcoSweepRate = Math.Abs(loSegment.Stop.LOFreq - loSegment.Start.LOFreq) / loSegment.SweepTime;
				int loBand = 0;
				if (loSegment.LOBand == 0)
				{
					loBand = 3;
				}
				else
				{
					loBand = loSegment.LOBand;
				}
				double vcoSens = m_vcoSens[loBand];
				double dacSweepRate = vcoSens / (3.5e7);
				int loopControlBand;
				if  ((dacSweepRate * vcoSweepRate > 4.6575e11 && loSegment.LOBand != 0) || 
					(dacSweepRate * vcoSweepRate > 2.32875e11 && loSegment.LOBand == 0))
				{
					loopControlBand = 4;        
				}
				else if ((dacSweepRate * vcoSweepRate > 4.658e10 && loSegment.LOBand != 0) || 
					(dacSweepRate * vcoSweepRate > 2.329e10 && loSegment.LOBand == 0))
				{
					loopControlBand = 2; 
				}
				else 
				{
					loopControlBand = 1;
				}
				return loopControlBand;
			}
		}

		protected override void VCOPrestoSigmaDeltaOrderRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
		}

		
		/// <summary>
		/// Calibration row indices map directly onto the 12-entry coefficient array, so an index
		/// outside 0 to 11 throws.
		/// </summary>
		protected virtual void VCOPretuneCalCrusher3PointRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double val = e.Value;
			m_PretuneCoefficients[index] = val;
		}
		
		
		protected override void DirectSetPretuneDACWait()     // this does not work uless we program in a wait
		{
			SystemTimer.Tarry(.003); //minimum 2.5ms required after setting directPdac:G2996
		}
		
		protected override void SetPrescaler(VCOSynthLODataAcqSegment loSegment)
		{
            LO_MODULUS_SELECT.Set(loSegment.ModulusSelect);
		}
		
		/// <summary>
		/// Doubles the bandwidth code: 1 becomes 2, 2 becomes 4 and 4 becomes 8. Any other code,
		/// including 8, throws; this ends the widening loop in ProgramLOController.
		/// </summary>
		protected override int IncrementLoopControlBand(LODataAcqSegment loSegment)
		{
			// 1<<0 > 1<<1, 1<<1 > 1<<2, 1<<2 > 1<<3
			if (loSegment.LoopControlBandWidth == 1 << 0)
			{
				return 1 << 1;
			}
			else if (loSegment.LoopControlBandWidth == 1 << 1)
			{
				return 1 << 2;
			}
			else if (loSegment.LoopControlBandWidth == 1 << 2)
			{
				return 1 << 3;
			}
			else
			{
				PhysicsTrace.Trace(TraceEventType.Critical, "Unable to increment loop bandwidth");
				throw new Exception("Unable to increment loop bandwidth");
			}
		}
		
		/// <summary>
		/// Returns the delay DAC code centered on 0x800, or -1 when the compensation voltage
		/// exceeds ±5 V so the caller can widen the bandwidth. Under LO gating, the slope is taken
		/// at the segment midpoint.
		/// </summary>
		protected int ComputeDelayCompensation(double[] coeffs, LODataAcqSegment loSegment)
		{
			double rampRate;
			
			int loBand = 0;
			if (loSegment.LOBand == 0)
			{
				loBand = 3;
			}
			else
			{
				loBand = loSegment.LOBand;
			}
			double vcoSens = m_vcoSens[loBand];
			
			rampRate = 4.0 * (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / (loSegment.SweepTime );
			
			PhysicsTrace.Trace(TraceEventType.Resume, string.Format("Pretune Sweep Rate (VCO) = %3.2e v/sec", rampRate));
			
			double pretuneDACLPF;
			
			const double b0 = 0.01533363;
			const double b1 = 0.00153663;
			const double b2 = 0.00015693;
			double b3 = m_R0 * 0.00000030;
			
			switch (loSegment.LoopControlBandWidth)
			{
				case 0:
					throw new Exception("Pretune DAC LPF is disconnected");
				case 1:
					pretuneDACLPF = b0;
					break;
				case 2:
					pretuneDACLPF = b1;
					break;
				case 4:
					pretuneDACLPF = b2;
					break;
				case 8:
					pretuneDACLPF = b3;
					break;
				default:
					throw new Exception("Incorrect loop control bandwidth ");
			}

			double p1 = coeffs[1]; // slope from the pretune coefficients
			double p2 = coeffs[2]; // higher order coeffs to compute the drop across the segment
			double p3 = coeffs[3];
			double start = (loSegment.Start.FracNFreq) / (loSegment.RefFreq);
			double stop = (loSegment.Stop.FracNFreq) / (loSegment.RefFreq);
			if (GateMethod == GateMethod.LoGating)
			{
				// gate is centered on segment
				start = start + ((stop - start) / 2.0);
			}

			// This value is only traced.
			double localDeltaV = pretuneDACLPF * (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / (vcoSens * loSegment.SweepTime);
			double delayVoltage = -0.0014476933755165288 * rampRate * pretuneDACLPF * (p1 + 3.0 * p3 * start * start + 2.0 * p2 * start) / 1e8;
			
			PhysicsTrace.Trace(TraceEventType.Resume, string.Format("Pretune Sweep Rate = %3.2e Hz/sec, Delay = %3.2e sec\n Delay Voltage = %3.2e v",
				rampRate, pretuneDACLPF, delayVoltage));
			PhysicsTrace.Trace(TraceEventType.Resume, string.Format("Pretune Sweep Rate = %3.2e Hz/sec, Delay = %3.2e sec\n Old Delay Voltage = %3.2e v",
				rampRate, pretuneDACLPF, localDeltaV));

			delayVoltage = delayVoltage * 56.2 / 28.7;
			PhysicsTrace.Trace(TraceEventType.Error, string.Format("Delay Comp Voltage = %4.2fV ", delayVoltage));
			
			if (Math.Abs(delayVoltage) > 5.0) // comp clipping - need to reduce LPF or sweep rate
			{
				 PhysicsTrace.Trace(TraceEventType.Resume, string.Format("Delay Compensation Exceeds Limit - Please reduce sweep rate", new object[0]));
				 return -1;
			}

			// Example: 1.0 V gives (int)(409.6 + 0.5) = 410, so the DAC code is 2048 - 410 = 1638.
			int tmpInt = (int)(delayVoltage * (1 << 11) / 5.0 + 0.5);
									
			int delayDAC = 0x800 - (int)(tmpInt);
			PhysicsTrace.Trace(TraceEventType.Resume, string.Format("Delay DAC = %d (%4.2fV)", delayDAC, 10.0 * (delayDAC) / (1 << 12)));
			return delayDAC;
		}
		
		protected override int FreqBus(NFFreqInfo nfFreqInfo)
		{
			return nfFreqInfo.FreqBus;
		}
		
		protected override FracNSweepInfo[] FracNSweepInfoArr(int count)
		{
			return new DualLoopLOFracNSweepInfo[count];		
		}
		
		protected override FracNSweepInfo FracNSweepInfoHelper(double refFreq)
		{
			return new DualLoopLOFracNSweepInfo(refFreq);
		}

		protected override VCOSynthLODataAcqSegment DataAcqSegmentHelper(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
		{
			return new CrusherVCOSynthLODataAcqSegment(nBuckets, ifFreq, loHarmonic, vcoHarmonic, loMode);
		}
		
		///<summary>
		/// Calculates a transition segment at the retrace speed in wide mode
		/// with the PLL in PFD mode.
		///</summary>
		protected CrusherVCOSynthLODataAcqSegment CalcCrusherTransitionSegment(double startLOFreq, 
			double stopLOFreq, LODataAcqSegment fromLOSegment)
		{
			CrusherVCOSynthLODataAcqSegment loSegment =
				(CrusherVCOSynthLODataAcqSegment)(base.CalcTransitionSegment(startLOFreq, stopLOFreq, fromLOSegment));
			// The base segment is turned into a fast retrace: wide loop bandwidth, PFD mode, and a
			// load time of 20 microseconds.
			loSegment.SweepRate = m_RetraceSpeed;
			loSegment.LOMode = LOMode.Wide;
			loSegment.PLLMode = PLLMode.PFD;
			loSegment.LoadTimer = 20e-6; // run transition segments 20 usec
			
			return loSegment;
		}
		
		// Note: All the transition go through transition segments for Crusher
		// And we want to do some other things like ensure lock before going to dataacq segment
		// Also for Band1->band 2, add a dwell at the center of the band break before progressing to the transition
		// segment is required.
		protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
		{
			System.Collections.ArrayList arrTransSegments = new System.Collections.ArrayList();
			
			CrusherVCOSynthLODataAcqSegment transSeg;
			int bandFrom = loSegment.LOBand;
			int bandTo = nextLoSegment.LOBand;
			double fromStop = loSegment.Stop.LOFreq;
			double toStart = nextLoSegment.Start.LOFreq;
			double band1breakCenter = 5.6e9;
			
			// Path segments are added only when the frequency or band changes. A data-acquisition
			// target still gets the settling dwells at the end.
			if ((fromStop != toStart) || (bandFrom != bandTo))
			{
				if (bandFrom == bandTo)
				{ // Just has to make one retrace
					transSeg = CalcCrusherTransitionSegment(fromStop, toStart, loSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
				else if (((bandFrom == 1) || (bandFrom == 2)) && ((bandTo == 1) || (bandTo == 2)))
				{
					// When both ends lie within 5.4 to 5.8 GHz, one direct move is followed by a
					// cycle-slip-ignoring dwell at the band-change frequency of the target band.
					if ((fromStop >= 5.4e9 && fromStop <= 5.8e9) && (toStart >= 5.4e9 && toStart <= 5.8e9))
					{ // We are already in band1 break and going to next sweep which is also in band1 break
						transSeg = CalcCrusherTransitionSegment(fromStop, toStart, loSegment);
						transSeg.Apply();
						arrTransSegments.Add(transSeg);
						double newCenter = nextLoSegment.LOBand == 1 ? 
							sm_BandChangeFreq2to1 : 
									   sm_BandChangeFreq1to2;
						transSeg = CalcCrusherTransitionSegment(newCenter, newCenter, 
							nextLoSegment);
						transSeg.IgnoreCycleSlip = 1;
						transSeg.Apply();
						arrTransSegments.Add(transSeg);
					}
					else
					{
						// Hit the center, restep to the center freq, ignore cycle slip,
						// and finish the transition along a normal line.
						double transCenter = band1breakCenter;
						transSeg = CalcCrusherTransitionSegment(fromStop, transCenter, loSegment);
						transSeg.Apply();
						arrTransSegments.Add(transSeg);
						double newCenter = nextLoSegment.LOBand == 1 ? 
							sm_BandChangeFreq2to1 : 
									   sm_BandChangeFreq1to2;
						transSeg = CalcCrusherTransitionSegment(newCenter, newCenter, 
							nextLoSegment);
						transSeg.IgnoreCycleSlip = 1;
						transSeg.Apply();
						arrTransSegments.Add(transSeg);
						transSeg = CalcCrusherTransitionSegment(transCenter, toStart, 
							nextLoSegment);
						transSeg.Apply();
						arrTransSegments.Add(transSeg);
					}
				}							
				else if (((bandFrom == 0) || (bandFrom == 3)) && ((bandTo == 0) || (bandTo == 3)))
				{ // band0 to band3 or band3 to band0
					// Between bands 0 and 3 the start point is doubled or halved to the other
					// band's scale: a band 0 stop of 3.0 GHz becomes 6.0 GHz for band 3.
					double newFromStop = bandFrom == 0 ? (2 * fromStop) : (fromStop / 2);
					transSeg = CalcCrusherTransitionSegment(newFromStop, toStart, nextLoSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
				else if ((bandFrom != 1) && (bandTo != 1))
				{ // If we are not going to band 1, we go throug 1st LO points
					// For the other changes that involve neither band 1 nor a 1↔2 pair, the path
					// goes to the source center, dwells at the target center with manual modulus
					// select (1 when coming from band 2), then moves to the target start.
					double center = bandFrom == 0 ? 3.6e9 : 7.2e9;
					transSeg = CalcCrusherTransitionSegment(fromStop, center, loSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					center = bandTo == 0 ? 3.6e9 : 7.2e9;
					transSeg = CalcCrusherTransitionSegment(center, center, nextLoSegment);
					transSeg.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
					transSeg.ModulusSelect = (bandFrom == 2 ? 1 : 0);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					transSeg = CalcCrusherTransitionSegment(center, toStart, nextLoSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
				else if ((bandFrom == 1))
				{
					// Hit the center, restep to the center freq, ignore cycle slip,
					// step to new LO points in PFD mode and wide PLL BW, then finish a typical retrace
					double transCenter = band1breakCenter;
					transSeg = CalcCrusherTransitionSegment(fromStop, transCenter, loSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(sm_BandChangeFreq1to2, sm_BandChangeFreq1to2, loSegment, 2, loSegment.LOHarmonic, 8));
					transSeg.SweepRate = m_RetraceSpeed;
					transSeg.LOMode = LOMode.Wide;
					transSeg.PLLMode = PLLMode.PFD;
					transSeg.LoadTimer = 20e-6; // run transition segments 20 usec
					transSeg.IgnoreCycleSlip = 1;
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					double center = 7.2e9;
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(transCenter, center, loSegment, 2, loSegment.LOHarmonic, 8));
					transSeg.SweepRate = m_RetraceSpeed;
					transSeg.LOMode = LOMode.Wide;
					transSeg.PLLMode = PLLMode.PFD;
					transSeg.LoadTimer = 20e-6; // run transition segments 20 usec
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					center = bandTo == 0 ? 3.6e9 : 7.2e9;
					transSeg = CalcCrusherTransitionSegment(center, center, nextLoSegment);
					transSeg.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
					transSeg.ModulusSelect = 1;
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					transSeg = CalcCrusherTransitionSegment(center, toStart, nextLoSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
				else // band goes to band1
				{
					// Transition through first LO point
					double newStop;
					newStop = bandFrom == 0 ? 3.6e9 : 7.2e9;
					transSeg = CalcCrusherTransitionSegment(fromStop, newStop, loSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					
					newStop = 7.2e9;
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(newStop, newStop, loSegment, 2, loSegment.LOHarmonic, 8));
					
					transSeg.ConfigureModulusSelect = ConfigureModulusSelect.Manual;
					transSeg.ModulusSelect = 0;							
					transSeg.LOMode = LOMode.Wide;						
					transSeg.PLLMode = PLLMode.PFD;						
					transSeg.LoadTimer = 20e-6;
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					
					// Now adjust to the band1 break frequency
					double newStop2 = 5.6e9;
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(newStop, newStop2, loSegment, 2, loSegment.LOHarmonic, 8));
					transSeg.SweepRate = m_RetraceSpeed;		
					transSeg.LOMode = LOMode.Wide;							
					transSeg.PLLMode = PLLMode.PFD; 							
					transSeg.LoadTimer = 20e-6;     // run transition segments 20 usec     
					transSeg.Apply();
					arrTransSegments.Add(transSeg);

					// Band change dwell, ignoring cycle slip
					transSeg = CalcCrusherTransitionSegment(sm_BandChangeFreq2to1, sm_BandChangeFreq2to1, nextLoSegment);
					transSeg.IgnoreCycleSlip = 1;
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
					transSeg = CalcCrusherTransitionSegment(newStop2, toStart, nextLoSegment);
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
			}
			// Lock settling before data acquisition is a 100 microsecond PFD high-speed dwell,
			// then an XOR high-speed dwell, then an XOR dwell in the target's own mode when that
			// mode differs.
			if (nextLoSegment.SegmentType == SegmentType.DataAcq)
			{
				// Add settling segments at the new LO freq, first in PFD mode and then in XOR mode
				transSeg = CalcCrusherTransitionSegment(toStart, toStart, nextLoSegment);
				transSeg.LOMode = LOMode.TransitionHighSpeed;
				transSeg.LoadTimer = 100e-6;
				transSeg.Apply();
				arrTransSegments.Add(transSeg);
				
				transSeg = CalcCrusherTransitionSegment(toStart, toStart, nextLoSegment);
				transSeg.LOMode = LOMode.TransitionHighSpeed;
				transSeg.PLLMode = PLLMode.XOR;
				transSeg.Apply();
				arrTransSegments.Add(transSeg);
				
				if (nextLoSegment.LOMode != LOMode.TransitionHighSpeed)
				{
					transSeg = CalcCrusherTransitionSegment(toStart, toStart, nextLoSegment);
					transSeg.LOMode = nextLoSegment.LOMode;
					transSeg.PLLMode = PLLMode.XOR;
					transSeg.Apply();
					arrTransSegments.Add(transSeg);
				}
			}
			return (LODataAcqSegment[])(arrTransSegments.ToArray(typeof(LODataAcqSegment)));
		}
		

		/// <summary>
		/// Builds the retrace into the first data segment when transition segments are in use. The
		/// start is 7.2 GHz on the first call; after that it is a frequency measured from the
		/// hardware. Sets m_FirstSegmentIndex to the last PFD high-speed segment and throws if none
		/// exists or only one segment was made.
		/// </summary>
		protected virtual LODataAcqSegment[] CalcFirstTransitionSegments(LODataAcqSegment loSegment, bool resetAfterUnlock)
		{
			int ignoreCycleSlip = 0;
			System.Collections.ArrayList arrTransSegments = new System.Collections.ArrayList(0);
			
			if (UseTransitionSegments)
			{
				CrusherVCOSynthLODataAcqSegment transSeg;
				LODataAcqSegment[] returnSegs = base.CalcFirstTransitionSegments(loSegment);
				if (m_tune)
				{ // Need to be extra careful all the others are part of the sweep
					double startFreq = 0;
					double stopFreq = 0;
					// The frequency is computed as 2 × reference × (integer count +
					// fraction/65536), with the reference being SecondLOFreq/(48 + dither/16). Up
					// to ten reads are taken, stopping early when two in a row agree.
					for (int iBus = 0; iBus < 10; ++iBus)
					{
						m_RefDitherValue = LO_REFERENCE_DITHER.Value;
						m_refFreq = SecondLOFreq / (48 + (((double)(LO_REFERENCE_DITHER.Value)) / 16.0));
						
						((Presto)(m_FracN)).DiagnosticAddressLatch.Set(31);
						ulong count1 = ((Presto)(m_FracN)).DiagnosticReadLatch.Value;
						((Presto)(m_FracN)).DiagnosticAddressLatch.Set(30);
						ulong count2 = ((Presto)(m_FracN)).DiagnosticReadLatch.Value;
						double count = (double)(count1) + ((double)(count2) / (double)(1 << 16));
						
						SystemTimer.Tarry(.0001); // 100usec
						stopFreq = 2.0 * m_refFreq * count;
						if (iBus > 0 && stopFreq == startFreq)
						{ // We got 2 in a row
							break;
						}
						else
						{
							startFreq = stopFreq;
						}
					}
					
					int retraceBand;
					m_AbortedDuringBand1n2Switching = false;
					// A reading at or below 5.6 GHz starts from band 1, at or below 7.2 GHz from
					// band 2, and below 11 GHz from band 3. Readings near a band-change frequency,
					// or any retry after an unlock, restart at 5.6 GHz or 9 GHz ignoring cycle
					// slips.
					if (stopFreq <= 5.6e9 && !resetAfterUnlock)
					{
						retraceBand = 1;
					}
					else if (stopFreq <= 7.2e9 && !resetAfterUnlock)
					{
						retraceBand = 2;
					}
					else if (stopFreq < 11e9 && !resetAfterUnlock)
					{
						retraceBand = 3;
					}
					else if (Math.Abs(stopFreq - sm_BandChangeFreq1to2) < 50e6 && !resetAfterUnlock)
					{
						stopFreq = 5.6e9;
						retraceBand = 2;
						ignoreCycleSlip = 1;
						if (!SuppressUnlockReporting)
						{
							SuppressUnlockReporting = true;
							m_AbortedDuringBand1n2Switching = true;
						}
					}
					else if (Math.Abs(stopFreq - sm_BandChangeFreq2to1) < 50e6 && !resetAfterUnlock)
					{
						stopFreq = 5.6e9;
						retraceBand = 1;
						ignoreCycleSlip = 1;
						if (!SuppressUnlockReporting)
						{
							SuppressUnlockReporting = true;
							m_AbortedDuringBand1n2Switching = true;
						}
					}
					else
					{
						DateTime time = DateTime.Now;
						StringBuilder sb = new StringBuilder();
						sb.Append(time.ToString());
						sb.AppendFormat(": Read Freq Bus= {0:F3} MHz, Current SuppressUnlockReporting= {1}, forceResetAfterUnlock={2}", stopFreq / 1e6, SuppressUnlockReporting, resetAfterUnlock);
						sb.Append(Environment.NewLine);
						System.IO.File.AppendAllText(m_DebugLogFileName, sb.ToString());
						stopFreq = 9.0e9;
						retraceBand = 3;
						ignoreCycleSlip = 1;
						if (!SuppressUnlockReporting)
						{
							SuppressUnlockReporting = true;
							m_AbortedDuringBand1n2Switching = true;
						}
					}
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(stopFreq, stopFreq, loSegment, retraceBand, loSegment.LOHarmonic, 8));
					transSeg.LOMode = LOMode.Wide; 
					transSeg.PLLMode = PLLMode.PFD; 
					transSeg.Apply();
				}
				else
				{
					double stopFreq = 7.2e9;
					// LO bands above 2 take the first retrace in band 3; the others use band 2.
					int retraceBand = loSegment.LOBand > 2 ? 3 : 2;
					transSeg = (CrusherVCOSynthLODataAcqSegment)(CalcTransitionSegment(stopFreq, stopFreq, loSegment, retraceBand, loSegment.LOHarmonic, 8));
					transSeg.LOMode = LOMode.Wide; 
					transSeg.PLLMode = PLLMode.PFD; 
					transSeg.Apply();
					m_tune = true;
				}
				arrTransSegments.Add(transSeg);
				
				LODataAcqSegment[] segs = CalcTransitionSegments(transSeg, loSegment);
				for (int i=0; i<segs.Length; ++i)
				{
					arrTransSegments.Add(segs[i]);
				}
				
				// The ignore flag is set after the transitions from this segment are computed, so
				// it affects only this segment's own programming.
				transSeg.IgnoreCycleSlip = ignoreCycleSlip;
				
				for (int i=0; i<returnSegs.Length; ++i)
				{
					arrTransSegments.Add(returnSegs[i]);
				}
			}
			
			if (arrTransSegments.Count == 0)
			{
				m_FirstSegmentIndex = 0;
			}
			else if (arrTransSegments.Count > 1)
			{
				// Find the last PFD segment in transition high speed mode
				for (int i=arrTransSegments.Count-1; i>=0; --i)
				{
					LODataAcqSegment seg = (LODataAcqSegment)(arrTransSegments[i]);
					if (seg.PLLMode == PLLMode.PFD && seg.LOMode == LOMode.TransitionHighSpeed)
					{
						m_FirstSegmentIndex = i;
						break;
					}
					else if (i == 0)
					{
						throw new Exception("Index error calculating retrace.");
					}
				}
			}
			else
			{
				throw new Exception("Index error calculating retrace.");
			}
			return (LODataAcqSegment[])(arrTransSegments.ToArray(typeof(LODataAcqSegment)));
		}

		/// <summary>
		/// Fields of the loop control latch word, each packed into its own bit position by
		/// LatchValue.
		/// </summary>
		protected struct LoopControl
		{
			public ushort LOBand;
			public ushort PretuneLPF;
			public ushort WBW;
			public ushort PLLShortN;
			public ushort SkipIntSwp;
			public ushort GateEnable;
			public ushort PFD_XOR;
			public ushort MBW;
			public ushort NBW;
			public ushort IgnoreCycleSlip;
			public ushort UpdatePretuneDACAtEndOfGates;
			
			public uint LatchValue
			{
				get
				{
					// LOBand takes bits 0 to 3, PretuneLPF bits 4 to 7, and each flag one bit from
					// 8 to 16. Example: band 2, LPF code 8 and NBW 1 give 2 | 128 | 16384 = 16514.
					uint latch = (uint)(LOBand | (PretuneLPF << 4) | (WBW << 8) | (PLLShortN << 9) | (SkipIntSwp << 10) | (GateEnable << 11) | (PFD_XOR << 12) | (MBW << 13) | (NBW << 14) | (IgnoreCycleSlip << 15) | (UpdatePretuneDACAtEndOfGates << 16));
					return latch;
				}
			}
		}
	}
}
