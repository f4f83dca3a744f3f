using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Base of the double-VCO first LOs: two VCOs (a low-end and a high-end one, the segment's
    /// VCO band) locked by a FracN to a 100 MHz reference. It adds four bands (9..12) to the LO
    /// spur and residual response lists of the lite base, keeps the residual frequencies of the
    /// economy microwave tables, moves the second LO off the spurs and residuals of a segment, and
    /// programs the LO controller: per segment the VCO, the loop gain and a cycle slip time that
    /// depends on the loop mode.
    /// </summary>
    public abstract class DoubleVCOBaseSynthesizer : VCOLiteBaseSynthesizer
    {
        /// <summary>
        /// VCO frequencies (Hz): the low-end VCO's loop gain changes at LowEndVCOBreakF; the
        /// high-end VCO runs from HighEndVCOFreqL to HighEndVCOFreqH and its loop gain changes at
        /// HighEndVCOBreakF, which is also the RF band break between the two VCO bands.
        /// </summary>
        protected const double LowEndVCOBreakF = 2.7e9;
        protected const double HighEndVCOFreqL = 3.0e9;
        protected const double HighEndVCOBreakF = 3.8e9;
        protected const double HighEndVCOFreqH = 4.5e9;

        /// <summary>The FracN reference of the double-VCO LOs.</summary>
        private const double DoubleVCORefFreq = 100.0e6;

        /// <summary>Second LO offset (Hz) that moves it off a spur or residual of the segment.</summary>
        private const double Moved2ndLOOffset = -5.0e6;

        /// <summary>Time (s) the programmed LO gets to lock.</summary>
        private const double LockTimeout = 2.0;

        /// <summary>Transitions between segments sweep at this rate (Hz/s).</summary>
        private const double TransitionSweepRate = 2e12;

        /// <summary>Loop gains of the two VCOs when no revision sets them by frequency.</summary>
        private const int LowEndVCOLoopGain = 5;
        private const int HighEndVCOLoopGain = 14;

        /// <summary>
        /// Loop modes of the double-VCO LOs that the host passes by number (cast to LOMode): Stop
        /// is the host's non-gated mode, in which the LO tunes (VCOLiteBaseSynthesizer.Tune); the
        /// fast stepping modes follow the last LOMode.
        /// </summary>
        protected enum LOMode2
        {
            Stop = LOMode.NonGated,
            StepFast = LOMode.ZeroSpan + 1,
            StepFast2 = LOMode.ZeroSpan + 2
        }

        /// <summary>Constants of the synthesizer of the signal path.</summary>
        protected static class PathSynthesizer
        {
            /// <summary>LO frequency (Hz) the synthesizer starts at.</summary>
            public const double InitialStartFreq = 4.0e9;
        }

        protected static ArrayList m_LOSpurFreqPointInBand9;
        protected static ArrayList m_LOSpurFreqPointInBand10;
        protected static ArrayList m_LOSpurFreqPointInBand11;
        protected static ArrayList m_LOSpurFreqPointInBand12;
        protected static ArrayList m_SweptRFResiRespFreqInBand9;
        protected static ArrayList m_SweptRFResiRespFreqInBand10;
        protected static ArrayList m_SweptRFResiRespFreqInBand11;
        protected static ArrayList m_SweptRFResiRespFreqInBand12;
        protected static ArrayList m_FftRFResiRespFreqInBand9;
        protected static ArrayList m_FftRFResiRespFreqInBand10;
        protected static ArrayList m_FftRFResiRespFreqInBand11;
        protected static ArrayList m_FftRFResiRespFreqInBand12;

        /// <summary>Residual frequencies of the economy microwave tables, keyed "0", "1", ...</summary>
        protected static Hashtable sm_EconUWSweptResidualsFreqHt;
        protected static Hashtable sm_EconUWFftResidualsFreqHt;
        protected static BasicCalFile.ItemChangedEventHandler sm_EconUWSweptResidualsFreq;
        protected static BasicCalFile.ItemChangedEventHandler sm_EconUWFftResidualsFreq;

        protected DoubleVCOBaseSynthesizer()
            : base()
        {
            if (sm_EconUWSweptResidualsFreqHt == null)
                sm_EconUWSweptResidualsFreqHt = new Hashtable();
            if (sm_EconUWFftResidualsFreqHt == null)
                sm_EconUWFftResidualsFreqHt = new Hashtable();
            if (m_SynthesizerState == null)
                m_SynthesizerState = new Hashtable();
        }

        /// <summary>Second LO frequency (Hz) while no spur or residual has to be avoided.</summary>
        protected abstract double Default2ndLoFreq { get; }

        protected override double InitialReferenceFrequency
        {
            get { return DoubleVCORefFreq; }
        }

        /// <summary>The segments keep the VCO (band) of their table row.</summary>
        protected override bool SaveBandBreakAndVCOBandInSegment
        {
            get { return true; }
        }

        /// <summary>Cycle slip time (s) of a loop mode; a mode the LO has no loop for throws.</summary>
        protected virtual double GetCycleSlipFromLoMode(LOMode loMode)
        {
            throw new Exception("Invalid LO Mode");
        }

        /// <summary>Loop gain code of a segment: one per VCO.</summary>
        protected virtual int LoopGain(LODataAcqSegment loSegment)
        {
            return (0 == loSegment.VCOBand) ? LowEndVCOLoopGain : HighEndVCOLoopGain;
        }

        /// <summary>The LO spurs and the residual responses of a band, in one ascending list.</summary>
        protected virtual ArrayList GetLOAndRFResidualSpurList(ArrayList LOSpurFreqList, ArrayList RFResidualResponseFreqList, int segmentIndex)
        {
            ArrayList freqList = new ArrayList(LOSpurFreqList);
            freqList.AddRange(RFResidualResponseFreqList);
            freqList.Sort();
            return freqList;
        }

        protected override ArrayList GetLOSpurFreqList(int segIndex)
        {
            ArrayList freqList = base.GetLOSpurFreqList(segIndex);
            ArrayList[] upperBands = { m_LOSpurFreqPointInBand9, m_LOSpurFreqPointInBand10, m_LOSpurFreqPointInBand11, m_LOSpurFreqPointInBand12 };
            if (segIndex >= 9 && upperBands[segIndex - 9] != null)
                freqList.AddRange(upperBands[segIndex - 9]);
            return freqList;
        }

        protected override ArrayList GetRFResidualResponseFreqList(int segIndex)
        {
            ArrayList freqList = base.GetRFResidualResponseFreqList(segIndex);
            if (segIndex >= 9)
            {
                ArrayList[] upperBands = (Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1E-06)
                    ? new ArrayList[] { m_FftRFResiRespFreqInBand9, m_FftRFResiRespFreqInBand10, m_FftRFResiRespFreqInBand11, m_FftRFResiRespFreqInBand12 }
                    : new ArrayList[] { m_SweptRFResiRespFreqInBand9, m_SweptRFResiRespFreqInBand10, m_SweptRFResiRespFreqInBand11, m_SweptRFResiRespFreqInBand12 };
                freqList.AddRange(upperBands[segIndex - 9]);
            }
            return freqList;
        }

        protected override void InstantiateResidualsLists()
        {
            base.InstantiateResidualsLists();
            if (m_SweptRFResiRespFreqInBand9 == null) m_SweptRFResiRespFreqInBand9 = new ArrayList();
            if (m_SweptRFResiRespFreqInBand10 == null) m_SweptRFResiRespFreqInBand10 = new ArrayList();
            if (m_SweptRFResiRespFreqInBand11 == null) m_SweptRFResiRespFreqInBand11 = new ArrayList();
            if (m_SweptRFResiRespFreqInBand12 == null) m_SweptRFResiRespFreqInBand12 = new ArrayList();
            if (m_FftRFResiRespFreqInBand9 == null) m_FftRFResiRespFreqInBand9 = new ArrayList();
            if (m_FftRFResiRespFreqInBand10 == null) m_FftRFResiRespFreqInBand10 = new ArrayList();
            if (m_FftRFResiRespFreqInBand11 == null) m_FftRFResiRespFreqInBand11 = new ArrayList();
            if (m_FftRFResiRespFreqInBand12 == null) m_FftRFResiRespFreqInBand12 = new ArrayList();
        }

        protected void EconUWSweptResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_EconUWSweptResidualsFreqHt, e);
        }

        protected void EconUWFftResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_EconUWFftResidualsFreqHt, e);
        }

        /// <summary>
        /// The default second LO, moved down by 5 MHz when a spur or residual (as the selection
        /// asks) lies inside the segment or on its edge; a zero span is widened by the segment
        /// edge adjustment first.
        /// </summary>
        protected override double GetSecondLOFreq(double segmentStartFreq, double segmentStopFreq, Moving2ndLOSelectEnum arg, int segmentIndex)
        {
            double secondLOFreq = Default2ndLoFreq;
            if (arg == Moving2ndLOSelectEnum.RemoveNull || Name.IndexOf("PredictSettings") >= 0)
                return secondLOFreq;

            if (Math.Abs(segmentStopFreq - segmentStartFreq) < 1e-6)
            {
                segmentStartFreq -= SegmentEdgeAdjustment;
                segmentStopFreq += SegmentEdgeAdjustment;
            }

            ArrayList freqList;
            if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                freqList = GetLOSpurFreqList(segmentIndex);
            else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                freqList = GetRFResidualResponseFreqList(segmentIndex);
            else
                freqList = GetLOAndRFResidualSpurList(GetLOSpurFreqList(segmentIndex), GetRFResidualResponseFreqList(segmentIndex), segmentIndex);

            foreach (double freq in freqList)
            {
                bool insideSegment = freq > segmentStartFreq && freq < segmentStopFreq;
                bool onSegmentEdge = Math.Abs(segmentStartFreq - freq) < 1e-6 || Math.Abs(segmentStopFreq - freq) < 1e-6;
                if (insideSegment || onSegmentEdge)
                    return secondLOFreq + Moved2ndLOOffset;
            }
            return secondLOFreq;
        }

        /// <summary>Under a band lock: the table row of the locked RF and LO bands.</summary>
        protected override void FindBandInfoWhenBandLocked(ref Synthesizer.InternalTable currentBand, ref int realBandBreakIndex)
        {
            for (int index = 0; index < m_InternalArr.Count; index++)
            {
                Synthesizer.InternalTable row = (Synthesizer.InternalTable)m_InternalArr[index];
                if (row.RFBand == BandLock && row.LOBand == LOBandLock)
                {
                    currentBand = row;
                    realBandBreakIndex = index;
                    return;
                }
            }
        }

        /// <summary>Under a band lock: the first and last table rows of the locked RF and LO bands.</summary>
        protected override void GetStartStopIndicesWhenBandLocked(int LOBandLock, int BandLock, ref int startSegIndex, ref int stopSegIndex)
        {
            for (int index = 0; index < m_InternalArr.Count; index++)
            {
                Synthesizer.InternalTable row = (Synthesizer.InternalTable)m_InternalArr[index];
                if (row.RFBand == BandLock && row.LOBand == LOBandLock)
                {
                    if (startSegIndex == -1)
                        startSegIndex = index;
                    stopSegIndex = index;
                }
            }
        }

        /// <summary>
        /// A transition to the next segment: none when the LO already stops where the next one
        /// starts in the same band, a retrace when asked, otherwise one from this stop to the next
        /// start.
        /// </summary>
        protected override LODataAcqSegment CalcTransitionSegment(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment, bool retraceSegment)
        {
            if (loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq && loSegment.LOBand == nextLoSegment.LOBand && !retraceSegment)
                return null;

            LODataAcqSegment transitionSegment = GetTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
            if (retraceSegment)
            {
                transitionSegment.SegmentType = SegmentType.Retrace;
                transitionSegment.Apply();
            }
            return transitionSegment;
        }

        /// <summary>
        /// A transition between two LO frequencies, cloned from the segment it leads to: set up as
        /// the initial transition (no lock reporting), swept at 2e12 Hz/s. It keeps the loop mode
        /// of that segment, as the double-VCO LOs have a cycle slip time only for their own modes.
        /// </summary>
        protected override LODataAcqSegment GetTransitionSegment(double startFreq, double stopFreq, LODataAcqSegment fromLOSegment)
        {
            LODataAcqSegment transitionSegment = (LODataAcqSegment)fromLOSegment.Clone();
            transitionSegment.Start.LOFreq = startFreq;
            transitionSegment.Stop.LOFreq = stopFreq;
            SetupInitialTransitionSegment(ref transitionSegment);
            transitionSegment.LOMode = fromLOSegment.LOMode;
            transitionSegment.SweepRate = TransitionSweepRate;
            transitionSegment.Apply();
            return transitionSegment;
        }

        /// <summary>The retrace from the last segment back to the first, as one segment.</summary>
        protected override LODataAcqSegment[] CalcRetraceSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            return new LODataAcqSegment[] { CalcTransitionSegment(loSegment, nextLoSegment, true) };
        }

        protected override void InitializeLoopLatches()
        {
            LoopControl loopControl = new LoopControl();
            loopControl.VcoFilterBand = 0;
            loopControl.LoopGain = LowEndVCOLoopGain;
            loopControl.LoopBandWidth = 0;
            LoSwitchCtrlLatch.Set(loopControl.LatchValue);
        }

        /// <summary>
        /// Writes the segment list to the LO controller: per segment the FracN sweep, the VCO, the
        /// loop gain, the cycle slip time of its loop mode, the delays and the segment control,
        /// each strobed into the list; then the list is instantiated, the FracN set to the first
        /// sweep, the lock awaited (an unlock throws unless unlock reporting is suppressed) and the
        /// whole sweep loaded into the FracN.
        /// </summary>
        protected override void ProgramLOController(LODataAcqSegment[] loSegments)
        {
            FracNSweepInfo[] fracNSweepInfo = new DualLoopLOFracNSweepInfo[loSegments.Length];
            int dither = 0;

            DisableSSM();
            StartCountLatch.Set((ushort)0);
            StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);

            for (int s = 0; s < loSegments.Length; s++)
            {
                LODataAcqSegment segment = loSegments[s];
                SegmentControl sc = new SegmentControl();

                fracNSweepInfo[s] = new DualLoopLOFracNSweepInfo(segment.RefFreq);
                ProgramFracNSweepInfo(fracNSweepInfo[s], segment);

                double cycleSlip = GetCycleSlipFromLoMode(segment.LOMode);
                CycleSlipTimerCountLatch.Set((int)(cycleSlip / 1e-7));

                LoVcoBandsFilterSwitchLatch.Set(segment.VCOBand);
                LoSLW_SLN_LoopBWSelectLatch.Set(0);
                LoLoopGainControlLatch.Set(LoopGain(segment));

                if (segment.SegmentType == SegmentType.DataAcq)
                    dither = m_SigmaDeltaOrder;

                if (segment.SkipIntSwpCount != 0)
                    sc.IntSwpSkipEnable = 1;

                PostSweepDelayCounterLatch.Set(segment.PostSweepDelay);
                StepStrobeCountLatch.Set((byte)segment.StepStrobeCount);

                if ((segment.SweepMode & LOSweepMode.Tune) != 0)
                {
                    sc.ZeroSpan = 1;
                    if (!segment.HwAccListSweep)
                        sc.StopFreqHold = 1;
                }
                else if ((segment.SweepMode & LOSweepMode.ZeroSpan) != 0)
                {
                    sc.ZeroSpan = 1;
                }
                else if (segment.SweepMode == LOSweepMode.Swept)
                {
                    // A stepped gate holds the LO and steps it at each gate.
                    if (GateMethod == GateMethod.Sweep && segment.GateType == GateType.Stepped && !segment.HwAccListSweep)
                    {
                        sc.LOGateEnable = 1;
                        sc.GateStepEnable = 1;
                        sc.StopFreqHold = 1;
                    }
                }
                else
                {
                    throw new Exception("DoubleVCOBaseSynthesizer::ProgramLOController: Invalid sweep mode");
                }

                if (s >= loSegments.Length - 1)
                    sc.LastSegment = 1;
                sc.SyncMode = (byte)((segment.Sync == HADS.Sync.None) ? 0 : 3);
                sc.LOReadyEnable = (byte)(segment.LOReadyEnable ? 1 : 0);
                sc.ErrorMode = (byte)((segment.LOSegmentErrorMode & LOSegmentErrorMode.LockError) != 0 ? 1 : 0);
                sc.DitherResetEnable = (byte)(segment.DitherResetEnable ? 1 : 0);
                sc.ExtendLOReady = (byte)(segment.ExtendLOReady ? 1 : 0);
                sc.FastLockEnable = (byte)(segment.FastLockEnable ? 1 : 0);
                SegmentControlLatch.Set(sc.LatchValue);

                LoadTimerCountLatch.Set((ushort)Math.Ceiling(segment.LoadTimer * LoadTimerClockRate));

                // In sweep accuracy mode a tuned segment waits at least its cycle slip time.
                if (SweepAccuracyMode && !segment.HwAccListSweep
                    && ((segment.SweepMode & (LOSweepMode.ZeroSpan | LOSweepMode.Tune)) != 0))
                {
                    uint cycleSlipTicks = (uint)(cycleSlip / 1e-7);
                    if (cycleSlipTicks > segment.SweepDelay)
                        segment.SweepDelay = cycleSlipTicks;
                }
                SweepDelayCounterLatch.Set(segment.SweepDelay);

                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_RAM_Write);
            }

            if (m_FracN != null)
                m_FracN.DitherRun = dither;

            StartCountLatch.Set((ushort)0);
            StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);
            StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_RAM_Read);

            if (m_FracN != null)
                m_FracN.SetupSweep(fracNSweepInfo[0]);

            if (!WaitForLock(LockTimeout) && !SuppressUnlockReporting)
                throw new Exception("LO Unlock");

            if (m_FracN != null)
                m_FracN.InitializeFullSweep(fracNSweepInfo);
        }
    }
}
