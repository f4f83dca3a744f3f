/*
 * Drives a swept local-oscillator synthesizer through named hardware latches, a FracN part and a
 * bus controller. Bind attaches the latches and finds the FracN and bus parts, and Init programs
 * default control, interrupt and timer values. A sweep request is cut at band breaks into
 * SweepSegmentInfo segments. PreviewFullSweep turns each into an LO data-acquisition segment with
 * a chosen second LO, PostPreviewFullSweep adds transition, retrace and initial segments and
 * dither-reset flags, and InitializeFullSweep programs the controller and strobes the start
 * counter, retrying after exceptions. Static tables, filled by the row-change handlers and shared
 * by all instances, hold synthesis factors and attenuator breaks; BindDataTables picks the tables
 * this instance reads. The SRQ handler switches the enabled interrupts between watching for unlock
 * and watching for relock, while subclasses supply band limits, the second-LO choice and
 * controller programming.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Collections;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using HADS;

namespace HADS
{
    /// <summary>
    /// Expected call order is Bind, then Init, then SetupSweep or Tune for each sweep, then
    /// Shutdown. An instance whose Name contains "PredictSettings" binds only its tables and skips
    /// every latch, interrupt and FracN step in Bind, Init and Shutdown.
    /// </summary>
    public abstract class VCOLiteBaseSynthesizer : Synthesizer
    {
        // Segment Information
        public SweepSegmentInfo[] m_SegmentsInfo;
        
        // Hardware Constants
        protected const double ADCRefVoltage        = 5.0;
        protected const double LoadTimerClockRate   = 50e6;

        // Initialize Full Sweep Settling Time
        protected const double InitFullSweepDelay = 0.0005;
        /// <summary>
        /// Static, so every instance writes to one table. PreviewFullSweep stores each segment's
        /// chosen second-LO frequency here under the segment's Index, overwriting any earlier value
        /// for that index.
        /// </summary>
        public static Hashtable m_secondLOFreqForAllSegmentHt;

        // Event Latches
        public ManagedLatch SafeStateLatch              = new ManagedLatch("IO_SafeStateCurrentModeCSC");
        /// <summary>
        /// Bind attaches each latch to the hardware manager. Get and Set are only meaningful after
        /// that, and prediction instances never bind them.
        /// </summary>
        public ManagedLatch InterruptsStatusLatch       = new ManagedLatch("IO_LOInterruptsStatusCSC");
        public ManagedLatch SRQ_StatusLatch             = new ManagedLatch("IO_LOSRQStatusCSC");
        public ManagedLatch InterruptsEnableLatch       = new ManagedLatch("IO_LOInterruptsEnableCSC");
        public ManagedLatch SRQ_EnableLatch             = new ManagedLatch("IO_LOSRQEnableCSC");
        /// <summary>
        /// Each of these single-bit enables is driven by the LOInterruptEnableMask setter from one
        /// bit of the requested mask.
        /// </summary>
        public ManagedLatch LockError_EnableLatch       = new ManagedLatch("IO_LOLockErrorEnableCSC");
        public ManagedLatch FailToLockError_EnableLatch = new ManagedLatch("IO_LOFailTOLockErrorEnableCSC");
        public ManagedLatch Relock_EnableLatch          = new ManagedLatch("IO_LORelockEnableCSC");
        /// <summary>
        /// The LOInterruptClear setter writes here. Bit 0 is always masked off before the write.
        /// </summary>
        public ManagedLatch InterruptsClearLatch        = new ManagedLatch("IO_LOInterruptsClearCSC");


        /// <summary>
        /// Read-only status and sensor latches. The ADC-based ones are scaled by LOPower,
        /// FirstLOTuneVoltage and LOTemperature.
        /// </summary>
        public ManagedLatch StatusLatch = new ManagedLatch("LO_MY_NewStatusCSC");
        public ManagedLatch StatusMLCycleSlipLatch = new ManagedLatch("IO_StatusMLCycleSlipCSC");
        public ManagedLatch StatusDCM50MPSErrorLatch = new ManagedLatch("IO_Status50MPSErrorCSC");
        public ManagedLatch StatusDCM10MX5ErrorLatch = new ManagedLatch("IO_Status10MPSErrorCSC");
        public ManagedLatch StatusUnlockTimerLatch = new ManagedLatch("IO_StatusUnlockTimerCSC");
        public ManagedLatch LoPowerDetectLatch = new ManagedLatch("IO_LoPowerDetectVCSC");
        public ManagedLatch LoTuneVoltLatch = new ManagedLatch("IO_LoTuneVoltVCSC");
        public ManagedLatch TempSensorLatch = new ManagedLatch("IO_LOTempSensorVCSC");
        /// <summary>
        /// Init writes the SCL/SCD latch strobe here, and InitializeFullSweep and ResetStartCounter
        /// write the start-counter strobe.
        /// </summary>
        public ManagedLatch StrobeLatch = new ManagedLatch("IO_StrobeCSC");
        public ManagedLatch StartCountLatch = new ManagedLatch("IO_StartCountCSC");


        // Control Latches
        public ManagedLatch ControlLatch = new ManagedLatch("IO_LOLightingSlewerControlCSC");
        /// <summary>
        /// EnableSSM and DisableSSM compare this latch's Value against 0 (SSM_Enabled) and 1
        /// (SSM_Reset), so each call skips the write when the latch already holds the target state.
        /// </summary>
        public ManagedLatch ControlSSM = new ManagedLatch("IO_SSMCSC");
        public ManagedLatch ControlIntSwpEnableLatch = new ManagedLatch("IO_IntSwpDCEnableCSC");
        public ManagedLatch ControlIntSwpDCLatch = new ManagedLatch("IO_IntSwpDCCSC");
        public ManagedLatch ControlLoadCountersLatch = new ManagedLatch("IO_LoadCountersDCCSC");
        public ManagedLatch ControlFastLockLatch = new ManagedLatch("IO_FastLockDCCSC");
        public ManagedLatch ControlPrestoResetLatch = new ManagedLatch("IO_PrestoResetCSC");
        public ManagedLatch StepRateCountLatch = new ManagedLatch("IO_StepRateCountCSC");
        public ManagedLatch StepCountLatch = new ManagedLatch("IO_StepCountCSC");
        public ManagedLatch StepStrobeCountLatch = new ManagedLatch("IO_StepStrobeCountCSC");
        public ManagedLatch SegmentControlLatch = new ManagedLatch("IO_SegmentControlCSC");
        public ManagedLatch SweepDelayCounterLatch = new ManagedLatch("IO_SweepDelayCounterCSC");
        public ManagedLatch LoadTimerCountLatch = new ManagedLatch("IO_LoadTimerCountCSC");
        public ManagedLatch CycleSlipTimerCountLatch = new ManagedLatch("IO_CycleSlipTimerCountCSC");
        public ManagedLatch UnlockTimerLatch = new ManagedLatch("IO_UnlockTimerCSC");
        public ManagedLatch AutoRefPhaseShift = new ManagedLatch("IO_AutoRefPhaseShiftV");
        public ManagedLatch AutoFNRefPhaseShift = new ManagedLatch("LO_AutoFnRefPhaseShiftCSC");
        public ManagedLatch FNRefPhaseShift = new ManagedLatch("LO_FnRefPhaseShiftCSC");
        public ManagedLatch ReadFNRefPhaseShift = new ManagedLatch("LO_ReadFnRefPhaseShiftCSC");
        public ManagedLatch PostSweepDelayCounterLatch = new ManagedLatch("IO_PostSweepDelayCounterCSC");
        public ManagedLatch StepCountMSBLatch           = new ManagedLatch("IO_StepCountMSBCSC");
        public ManagedLatch LoSwitchCtrlLatch = new ManagedLatch("LO_SwitchCtrlCSC");
        public ManagedLatch LoVcoBandsFilterSwitchLatch = new ManagedLatch("LO_VcoBandsFilterSwitchCSC");
        public ManagedLatch LoLoopGainControlLatch = new ManagedLatch("LO_LoopGainControlCSC");
        public ManagedLatch LoSLW_SLN_LoopBWSelectLatch = new ManagedLatch("LO_SLW_SLN_LoopBWSelectCSC");
        /// <summary>
        /// Held as an EEPROM latch so that UpdateAssembly can pass it to the bus controller's
        /// assembly update; IsProgramable also needs it bound.
        /// </summary>
        public ManagedEepromLatch LoJTAGioPort      = new ManagedEepromLatch("LO_JTAGioPortV");
        /// <summary>
        /// ControlCodeVersion reads this latch and returns 0 while it is unbound.
        /// </summary>
        public ManagedLatch SynthesizerFpgaCodeRev      = new ManagedLatch("IO_SynthRevCSC");

        /// <summary>
        /// Init sets this latch to 1 only when SaveBandBreakAndVCOBandInSegment is true.
        /// </summary>
        public ManagedLatch VcoBandCtrlLatch = new ManagedLatch("LO_VCOBandCtrlCSC");

        /// <summary>
        /// The constructor sets this to 7.
        /// </summary>
        protected int m_SigmaDeltaOrder;

        //Find out the second LO of the segment within the relative second LO VCO frequency band 
        protected enum Moving2ndLOSelectEnum
        {
            /// <summary>
            /// RemoveNull leaves the segment breaks unchanged and asks for no second-LO move. The
            /// other three values select which avoidance lists
            /// CalculateAdditionalBreakForMoving2ndLO searches.
            /// </summary>
            RemoveNull,
            OnlyRemoveLOSpur,
            OnlyRemoveRFResidualResponse,
            RemoveLOSpurAndRFResidualResponse
        };
        /// <summary>
        /// Written by CalculateAdditionalBreakForMoving2ndLO and reset by Init. PreviewFullSweep
        /// passes it to GetSecondLOFreq, and SaveSynthesizerState records it.
        /// </summary>
        protected Moving2ndLOSelectEnum m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveNull;

        // Synthesizer Specific Functions and Properties
        protected abstract double NarrowBandIfFreq { get; }
        protected abstract double WideBandIfFreq { get; }
        protected abstract double InitialReferenceFrequency { get; }

        /// <summary>
        /// Init calls this after the segment control latch is written and before the cycle-slip and
        /// delay counters are set.
        /// </summary>
        protected abstract void InitializeLoopLatches();
        /// <summary>
        /// Bind calls this before its prediction-instance return, and Shutdown calls UnbindTables
        /// before its own, so prediction instances bind and unbind their tables as well.
        /// </summary>
        protected abstract void BindTables();
        protected abstract void UnbindTables();
        protected abstract void InitializeFreqInLOSpurAndRFResidualResponse();
        /// <summary>
        /// AdjustBandBreakIndex reads m_BandBreakArr[band + 1] for every band below this count, so
        /// the break array needs at least this many entries plus one.
        /// </summary>
        protected abstract int GetMaxBandBasedOnOptions();
        /// <summary>
        /// Init calls this twice, so m_BandBreakArr and m_BandBreakArrForLOSpurAndRFResidResp each
        /// get their own array from a separate call.
        /// </summary>
        protected abstract double[] GetInitialBandBreakArrays();
        protected double[] m_BandBreakArr;
        protected double[] m_BandBreakArrForLOSpurAndRFResidResp;
        protected abstract void ProgramLOController(LODataAcqSegment[] loSegments);
        protected abstract LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, Synthesizer.InternalTable currentBand, double ifFreq, bool loFreqOffset);
        /// <summary>
        /// PreviewFullSweep uses this in place of AdjustBandBreakIndex whenever both LOBandLock and
        /// BandLock are set. It must return a non-null row, or the preview throws.
        /// </summary>
        protected abstract void FindBandInfoWhenBandLocked(ref Synthesizer.InternalTable currentBand, ref int realBandBreakIndex);
        protected abstract void GetStartStopIndicesWhenBandLocked(int LOBandLock, int BandLock, ref int startSegIndex, ref int stopSegIndex);
        /// <summary>
        /// PreviewFullSweep calls this twice per segment: once with the current mode and once with
        /// RemoveNull. A different result marks the segment as having a moved second LO.
        /// </summary>
        protected abstract double GetSecondLOFreq(double segmentStartFreq, double segmentStopFreq, Moving2ndLOSelectEnum arg, int segmentIndex);
        protected abstract LODataAcqSegment[] CalcRetraceSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment);
        /// <summary>
        /// The retraceSegment flag is passed as false by every call in CalcTransitionSegments.
        /// </summary>
        protected abstract LODataAcqSegment CalcTransitionSegment(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment, bool retraceSegment);
        protected abstract LODataAcqSegment GetTransitionSegment(double startFreq, double stopFreq, LODataAcqSegment fromLOSegment);
        /// <summary>
        /// Returns the candidate extra breaks for one band index.
        /// CalculateAdditionalBreakForMoving2ndLO expects them in ascending order, because it scans
        /// from both ends for values between two breaks.
        /// </summary>
        protected abstract double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg);

        // Calculate second LO spurs and RF residual response that inside LOStart or LOStop
        protected static ArrayList m_LOSpurFreqPointInBand0;
        /// <summary>
        /// Nine lists per kind, for bands 0 to 8. GetLOSpurFreqList and
        /// GetRFResidualResponseFreqList index them by segment and return an empty list for indices
        /// 9 to 12. SetupLoSpurPoints fills the spur lists; InstantiateResidualsLists creates the
        /// residual lists.
        /// </summary>
        protected static ArrayList m_LOSpurFreqPointInBand1;
        protected static ArrayList m_LOSpurFreqPointInBand2;
        protected static ArrayList m_LOSpurFreqPointInBand3;
        protected static ArrayList m_LOSpurFreqPointInBand4;
        protected static ArrayList m_LOSpurFreqPointInBand5;
        protected static ArrayList m_LOSpurFreqPointInBand6;
        protected static ArrayList m_LOSpurFreqPointInBand7;
        protected static ArrayList m_LOSpurFreqPointInBand8;
        /// <summary>
        /// These swept-residual lists are used when the user span is nonzero.
        /// </summary>
        protected static ArrayList m_SweptRFResiRespFreqInBand0;
        protected static ArrayList m_SweptRFResiRespFreqInBand1;
        protected static ArrayList m_SweptRFResiRespFreqInBand2;
        protected static ArrayList m_SweptRFResiRespFreqInBand3;
        protected static ArrayList m_SweptRFResiRespFreqInBand4;
        protected static ArrayList m_SweptRFResiRespFreqInBand5;
        protected static ArrayList m_SweptRFResiRespFreqInBand6;
        protected static ArrayList m_SweptRFResiRespFreqInBand7;
        protected static ArrayList m_SweptRFResiRespFreqInBand8;
        /// <summary>
        /// These FFT residual lists are used when the user start and stop center frequencies match
        /// within 1e-6 Hz.
        /// </summary>
        protected static ArrayList m_FftRFResiRespFreqInBand0;
        protected static ArrayList m_FftRFResiRespFreqInBand1;
        protected static ArrayList m_FftRFResiRespFreqInBand2;
        protected static ArrayList m_FftRFResiRespFreqInBand3;
        protected static ArrayList m_FftRFResiRespFreqInBand4;
        protected static ArrayList m_FftRFResiRespFreqInBand5;
        protected static ArrayList m_FftRFResiRespFreqInBand6;
        protected static ArrayList m_FftRFResiRespFreqInBand7;
        protected static ArrayList m_FftRFResiRespFreqInBand8;

        /// <summary>
        /// While this is null, CalculateAdditionalBreakForMoving2ndLO keeps its 1 MHz default RBW,
        /// which is above the 500 kHz limit, so no second-LO move is planned.
        /// </summary>
        protected SAAifSignalRouteLite m_AifSignalRoute = null;
        /// <summary>
        /// Set in Bind. When it is null, each wait falls back to SystemTimer.Tarry or Thread.Sleep
        /// instead of IoWait and SyncIo, and StatusInterrupt is never subscribed.
        /// </summary>
        protected ILBControl m_BusCtrl = null;
        /// <summary>
        /// Found in Bind under the name "LOFracN_" plus Suffix. Init, InitializeFullSweep and
        /// ResetStartCounter skip the FracN calls when it is null.
        /// </summary>
        protected IFracN m_FracN = null;
        protected HWCapabilitiesContainer m_hwCapability = null;

        /// <summary>
        /// Keeps the exact delegate added to SRQnInterrupt, so that Shutdown can remove that same
        /// delegate.
        /// </summary>
        protected EventHandler m_EventHandler = null;
        /// <summary>
        /// Holds the enabled interrupt bits, limited to bits 1 to 7. StatusInterrupt does nothing
        /// while it is zero.
        /// </summary>
        protected ushort m_SRQnMask = 0x0000;

        /// <summary>
        /// Used as the FracN start frequency in Init and as the lowest LO region edge in
        /// CalcTransitionSegments.
        /// </summary>
        protected const double InitialStartFreq         = 4.0E9;
        /// <summary>
        /// WaitForLock polls the cycle-slip status once per this interval.
        /// </summary>
        protected const double LockWaitPeriod           = 200E-6;

        protected static VCOLiteBaseSynthesizer sm_DataTableEventsConnecter = null;
        /// <summary>
        /// These static tables are shared by every instance. The constructor creates the first five
        /// when they are null; the TG attenuator table is not created there.
        /// </summary>
        protected static Hashtable sm_NarrowBandBreaksHt = null;
        protected static Hashtable sm_WideBandBreaksHt = null;
        protected static Hashtable sm_LOBandBreaksHt = null;
        protected static Hashtable sm_SynthFactorsHt = null;
        protected static Hashtable sm_SynthFactorsLOFreqHt = null;
        /// <summary>
        /// TGAttenuatorBreaksRowChanged fills this table, keyed by row index divided by three.
        /// </summary>
        protected static Hashtable sm_InternalTGAttenuatorBreaksHt = null;

        // State Save Table
        public static Hashtable m_SynthesizerState = null;

        // Locking
        protected virtual void FindStartStopIndices(double[] segmentBreak, double currentStartCenterFreq, double currentStopCenterFreq, ref int startSegIndex, ref int stopSegIndex)
        {
            // Scans the ascending breaks once. Each index is set only while it is still -1, at the
            // first break at or above its frequency, and becomes the segment below that break,
            // floored at 0. For example, with breaks {0, 3.6e9, 8.4e9}, a start of 2e9 gives index
            // 0 and a stop of 5e9 gives index 1. A frequency above the last break leaves its index
            // at -1, so callers must pass -1 in.
            for (int breakIndex = 0; breakIndex < segmentBreak.Length; breakIndex++)
            {
                if ((currentStartCenterFreq <= segmentBreak[breakIndex]) && (startSegIndex == -1))
                {
                    startSegIndex = Math.Max(breakIndex - 1, 0);
                }
                if ((currentStopCenterFreq <= segmentBreak[breakIndex]) && (stopSegIndex == -1))
                {
                    stopSegIndex = Math.Max(breakIndex - 1, 0);
                }
            }
        }

        // Moving Second LO function
        // Remove LO Spurs and RF Residual Response from 2 additional segments + each segment
        // Move second LO frequency to remove
        protected double[] CalculateAdditionalBreakForMoving2ndLO(double[] segmentBreak)
        {
            // Returns segmentBreak unchanged unless some LO spur or residual response falls in the
            // user's range. Otherwise it returns a longer array, with each visited band's
            // avoidance breaks inserted after that band's lower break. It also leaves
            // m_moving2ndLOSelect set to the mode that PreviewFullSweep will use, or to
            // RemoveNull.
            ArrayList tempSegmentBreaksArrayList = new ArrayList();
            ArrayList combinedLOSpursAndRFResidRespList = new ArrayList();
            double[] LOSpursAndRFResidRespArray;
            double localStartCenterFreq = UserStartCenterFreq;
            double localStopCenterFreq = UserStopCenterFreq;
            bool NeedToMove2ndLO = false;

            double CenterFreqDiffValue = localStopCenterFreq - localStartCenterFreq;
            // This default is used only when there is no signal route. Being above 500 kHz, it
            // triggers the early return below.
            double ResBW = 1E6;
            int startSegIndex = -1;
            int stopSegIndex = -1; 
            if (m_AifSignalRoute != null)
            {
                ResBW = m_AifSignalRoute.CurrentIFBWInHz;
            }

            // CF
            if (Math.Abs(CenterFreqDiffValue) < 1E-06)
            {
                // In zero span the RBW is capped at 180 Hz, which puts it in the lowest RBW class.
                // The range is also widened by SegmentEdgeAdjustment on each side: with the
                // default of 600 kHz, a center of 1e9 is checked from 999.4e6 to 1000.6e6.
                if (ResBW > 180.0)
                {
                    ResBW = 180.0;
                }
                localStartCenterFreq = localStartCenterFreq - SegmentEdgeAdjustment;
                localStopCenterFreq = localStopCenterFreq + SegmentEdgeAdjustment;
            }

            // Default setting - Not remove anything
            m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveNull;


            // List sweeps and RBWs above 500 kHz return before any search, with the mode already
            // reset to RemoveNull.
            if ((this.ListSweepState) || (ResBW > 500000.0))
            {
                return segmentBreak;
            }

            // RBW 1 MHz and 300 kHz ~ 500 kHz
            SetupMoving2ndLOValue(ResBW, CenterFreqDiffValue, ref localStartCenterFreq, ref localStopCenterFreq);

            // The base SetupMoving2ndLOValue sets a removal mode for every RBW up to 500 kHz, so
            // RemoveNull here can only come from an override.
            if (m_moving2ndLOSelect != Moving2ndLOSelectEnum.RemoveNull)
            {

                // Retrieve segment frequencies
                //If Band is locked by FNS, calculate start and stop segment frequency use cached information
                if ((LOBandLock != -1) && (BandLock != -1))
                {
                    // Under a band lock, the start and stop segment indices come from the
                    // subclass's cached band information instead of the break array.
                    GetStartStopIndicesWhenBandLocked(LOBandLock, BandLock, ref startSegIndex, ref stopSegIndex);
                }
                // For tune, sweep, Eco Sweep
                else
                {
                    FindStartStopIndices(segmentBreak, localStartCenterFreq, localStopCenterFreq, ref startSegIndex, ref stopSegIndex);
                }

                // Retrieve LO Spurs and RF Residual Response information for given segment
                // Determine if segment contains LO Spurs and RF Residual Response within it
                for (int segIndex = startSegIndex; segIndex <= stopSegIndex; segIndex++)
                {
                    // Builds the frequencies to avoid in this segment. GetLOSpurFreqList returns a
                    // fresh list, so adding the residual responses and sorting does not change the
                    // static lists.
                    if (m_moving2ndLOSelect == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                    {
                        combinedLOSpursAndRFResidRespList = GetLOSpurFreqList(segIndex);
                    }
                    else if (m_moving2ndLOSelect == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                    {
                        combinedLOSpursAndRFResidRespList = GetRFResidualResponseFreqList(segIndex);
                    }
                    else if (m_moving2ndLOSelect == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                    {
                        combinedLOSpursAndRFResidRespList = GetLOSpurFreqList(segIndex);
                        combinedLOSpursAndRFResidRespList.AddRange(GetRFResidualResponseFreqList(segIndex));
                        combinedLOSpursAndRFResidRespList.Sort();
                    }
                    //Support to do sweep mode second LO
                    LOSpursAndRFResidRespArray = (double[])combinedLOSpursAndRFResidRespList.ToArray(typeof(double));
                    // A frequency strictly inside the range, or within 1e-6 Hz of either end, asks
                    // for a move. For example, with a range of 999.4e6 to 1000.6e6, a spur at
                    // 1000e6 matches. The break ends only this segment's scan; the outer loop
                    // still visits the later segments.
                    for (int j = 0; j < LOSpursAndRFResidRespArray.Length; j++)
                    {
                        if ((localStartCenterFreq < LOSpursAndRFResidRespArray[j]) && (localStopCenterFreq > LOSpursAndRFResidRespArray[j]))
                        {
                            NeedToMove2ndLO = true;
                            break;
                        }
                        // equal LO Spur or RF reside response
                        else if ((Math.Abs(localStartCenterFreq - LOSpursAndRFResidRespArray[j]) < 1E-06) || (Math.Abs(localStopCenterFreq - LOSpursAndRFResidRespArray[j]) < 1E-06))
                        {
                            NeedToMove2ndLO = true;
                            break;
                        }
                    }
                }
            }

            // If no segment held a match, the mode is reset so that PreviewFullSweep keeps the
            // unmoved second LO.
            if (!NeedToMove2ndLO)
            {
                m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveNull;
                return segmentBreak;
            }

            // Calculate additional segment for removing LO Spurs & RF Residual Response
            int maxIndex = GetMaxBandBasedOnOptions();
            int[] indexArr;
            ArrayList indexList = new ArrayList();

            // Chooses the band indices to visit. Under a band lock there is a single index:
            // LOBandLock - 1 when BandLock is 0, otherwise BandLock + 2, so BandLock 2 gives index
            // 4. Without a lock the indices are 0 to maxIndex - 1.
            if ((LOBandLock != -1) && (BandLock != -1))
            {
                if (BandLock == 0)
                {
                    indexList.Add(LOBandLock - 1);
                }
                else
                {
                    indexList.Add(BandLock + 2);
                }
            }
            else
            {
                for (int i = 0; i < maxIndex; i++)
                {
                    indexList.Add(i);
                }
            }
            indexList.Sort();
            indexArr = (int[])indexList.ToArray(typeof(int));

                    
            // Any exception inside this loop ends it, and the closing break is still appended
            // below.
            try
            {
                // starting from segmentBreak -> 
                // add "i-th(i=0,1,..., max) segmentbreak" to  segmentBreak indexes
                // if i-th segmentBreak index is in start and stop segment index
                // insert those startStop indices from "i-th segmentBreak index" to "i+1th segmentBreak index"
                for (int i = 0; i < indexArr.Length; i++)
                {
                    // The break value is taken from position i of segmentBreak, while the range
                    // test and the candidate list use indexArr[i]. Without a band lock, the two
                    // are the same number.
                    tempSegmentBreaksArrayList.Add(segmentBreak[i]);
                    //startSegIndex   i   stopSegIndex
                    if (indexArr[i] >= startSegIndex && indexArr[i] <= stopSegIndex)
                    {
                        // Retrieve segment frequencies for current segment 
                    double[] currentSegmentSetArrayMoving2ndLO = GetCurrentSegmentFreqArrOfMoving2ndLO(indexArr[i], m_moving2ndLOSelect);

                        int insertStart = -1;
                        int insertStop = -1;
                        // Start to find the freq value belong to the "i-th(i=0,1,..., max) segmentbreak" to "i+1th segmentbreak index"
                        for (int oneOfSegmentBreak = 0; oneOfSegmentBreak < currentSegmentSetArrayMoving2ndLO.Length; oneOfSegmentBreak++)
                        {
                            // insertStart is the first candidate above the lower break; insertStop
                            // comes from scanning backward for the last candidate at or below the
                            // upper break. For example, with breaks 3.6e9 and 5e9 and candidates
                            // {3.5e9, 4.0e9, 4.2e9, 5.1e9}, the second pass gives start 1 and stop
                            // 2, so 4.0e9 and 4.2e9 are appended.
                            if ((currentSegmentSetArrayMoving2ndLO[oneOfSegmentBreak] > segmentBreak[i]) && (insertStart == -1))
                            {
                                insertStart = oneOfSegmentBreak;
                            }
                            if ((currentSegmentSetArrayMoving2ndLO[(currentSegmentSetArrayMoving2ndLO.Length - 1) - oneOfSegmentBreak] <= (segmentBreak[i + 1])) && (insertStop == -1))
                            {
                                insertStop = currentSegmentSetArrayMoving2ndLO.Length - 1 - oneOfSegmentBreak;
                            }

                            // Once both ends are found and ordered, the candidates between them
                            // are appended in order, and scanning of this band stops.
                            if ((insertStart != -1) && (insertStop != -1) && (insertStop >= insertStart) && (insertStop < currentSegmentSetArrayMoving2ndLO.Length))
                            {
                                for (int j = insertStart; j <= insertStop; j++)
                                {
                                    tempSegmentBreaksArrayList.Add(currentSegmentSetArrayMoving2ndLO[j]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // The original last break is appended after the loop, so the result always closes at
            // the original upper edge, whatever the loop added.
            tempSegmentBreaksArrayList.Add(segmentBreak[segmentBreak.Length - 1]);
            segmentBreak = (double[])tempSegmentBreaksArrayList.ToArray(typeof(double));
            return segmentBreak;
        }

        protected double[] CalculateCapabilityForTG(double[] baseBreak)
        {
            // Acts only with the tracking generator on, a nonzero span and an amplitude ramp. A
            // frequency break is added wherever the ramp crosses an attenuator break amplitude,
            // found by linear interpolation.
            if (InternalTGState && (UserStartCenterFreq != UserStopCenterFreq) && (UserStartCenterAmpl != UserStopCenterAmpl))
            {
                ArrayList breakList = new ArrayList(baseBreak);

                // Collect the attenuator break amplitudes
                ArrayList attenBreakList = new ArrayList();
                // The table is read by keys "0" up to Count - 1. The first entry contributes its
                // start and stop, and later entries contribute only their stop, so contiguous
                // breaks give Count + 1 amplitudes.
                for (int index = 0; index < m_internalTgAttenuatorBreakHt.Count; index++)
                {
                    AttenuatorBreakInfo attenBreak = (AttenuatorBreakInfo)m_internalTgAttenuatorBreakHt[index.ToString()];
                    if (index == 0)
                    {
                        attenBreakList.Add(attenBreak.Start);
                    }
                    attenBreakList.Add(attenBreak.Stop);
                }

                // Map each attenuator break inside the amplitude ramp onto a frequency break
                foreach (double ampl in attenBreakList)
                {
                    // The test is inclusive at both ends, whichever way the ramp runs. Equal start
                    // and stop amplitudes never reach this point.
                    bool inRamp = (UserStartCenterAmpl < UserStopCenterAmpl)
                        ? ((ampl >= UserStartCenterAmpl) && (ampl <= UserStopCenterAmpl))
                        : ((UserStartCenterAmpl > UserStopCenterAmpl) && (ampl >= UserStopCenterAmpl) && (ampl <= UserStartCenterAmpl));
                    if (inRamp)
                    {
                        // Example: 1e9 at -10 dB to 2e9 at -30 dB, with a break at -20 dB, gives
                        // (-20 + 10) * 1e9 / (-30 + 10) + 1e9 = 1.5e9.
                        breakList.Add((ampl - UserStartCenterAmpl) * (UserStopCenterFreq - UserStartCenterFreq) / (UserStopCenterAmpl - UserStartCenterAmpl) + UserStartCenterFreq);
                    }
                }
                // The sort merges the new breaks with the base breaks. A crossing that lands
                // exactly on an existing break stays as a duplicate value.
                breakList.Sort();
                return (double[])breakList.ToArray(typeof(double));
            }
            return baseBreak;
        }

        protected virtual double CalculateIFFreq(int rfBand, double SecondLOFreq)
        {
            double ifFreq;
            // RF band 0 adds the whole second LO to the current IF, and other bands add a quarter
            // of it. For example, with an IF of 300e6 and a second LO of 4.8e9, band 0 gives 5.1e9
            // and band 1 gives 1.5e9.
            if (rfBand == 0)
            {
                ifFreq = m_CurrentIFreq + SecondLOFreq;
            }
            else
            {
                ifFreq = m_CurrentIFreq + (SecondLOFreq / 4);
            }
            return ifFreq;
        }

        protected virtual void SetupMoving2ndLOValue(double ResBW, double span, ref double currentStartCenterFreq, ref double currentStopCenterFreq)
        {
            // A span above 48 MHz with RBW up to 500 kHz, or a span up to 48 MHz with RBW above
            // 300 kHz and up to 500 kHz, removes only residual responses. A span up to 48 MHz with
            // RBW up to 300 kHz removes both. Any other case leaves the field unchanged, and the
            // ref range is not modified here.
            if ((span > 48E6 && ResBW <= 500E3) || ((span <= 48E6) && (ResBW > 300E3) && (ResBW <= 500E3)))
            {
                m_moving2ndLOSelect = Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse;
            }
            else if ((span <= 48E6) && (ResBW <= 300E3))
            {
                m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse;
            }
        }

        protected ArrayList FreqToFreqBandWidthOfMoving2ndLO(ArrayList FreqList, double BandWidth)
        {
            // Each frequency becomes a pair of edges at plus and minus half the bandwidth, kept in
            // input order: 1e9 with 2e6 gives 999e6 and 1001e6. The output is ascending only when
            // the input is ascending and the bands do not overlap.
            ArrayList bandEdgeList = new ArrayList();
            double[] freqs = (double[])FreqList.ToArray(typeof(double));
            foreach (double freq in freqs)
            {
                bandEdgeList.Add(freq - (BandWidth / 2));
                bandEdgeList.Add(freq + (BandWidth / 2));
            }
            return bandEdgeList;
        }

        protected int AdjustBandBreakIndex(double startFreq, double stopFreq, int PreSegmentBandIndex)
        {
            // PreviewFullSweep uses this to find a segment's plain band from its frequencies,
            // because the segment's own BandBreakIndex may count extra avoidance breaks.
            // Prediction instances always get band 0.
            int bandIndex = -1;
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return 0;
            }

            int maxBand = GetMaxBandBasedOnOptions();
            for (int band = 0; band < maxBand; band++)
            {
                double upperBreak = m_BandBreakArr[band + 1];
                // In zero span the first band whose upper break is at or above the frequency wins.
                // Otherwise both the start and the midpoint must lie below the upper break. With
                // breaks {0, 3.6e9, 8.4e9}, a segment from 3.5e9 to 3.8e9 has its midpoint at
                // 3.65e9, so it gets band 1 even though it starts in band 0.
                if (Math.Abs(stopFreq - startFreq) < 1E-06)
                {
                    if (startFreq <= upperBreak)
                    {
                        bandIndex = band;
                        break;
                    }
                }
                else if ((startFreq < upperBreak) && (startFreq + (stopFreq - startFreq) / 2 < upperBreak))
                {
                    bandIndex = band;
                    break;
                }
            }

            // If no band in range matched, it throws rather than return -1.
            if (bandIndex == -1)
            {
                throw new Exception(String.Format("VCOLiteBaseSynthesizer::AdjustBandBreakIndex(): Invalid startFreq = {0} and stopFreq = {1}", startFreq, stopFreq));
            }
            return bandIndex;
        }

        protected virtual ArrayList GetLOSpurFreqList(int segIndex)
        {
            // Indices 0 to 12 are accepted, but only 0 to 8 have lists, so 9 to 12 return an empty
            // list. The copy lets callers add to and sort the result freely.
            if ((segIndex < 0) || (segIndex > 12))
            {
                throw new Exception(String.Format("DoubleVCOBaseSynthesizer::GetLOSpurFreqList(): Invalid segIndex = {0}", segIndex));
            }

            ArrayList[] bandLists = { m_LOSpurFreqPointInBand0, m_LOSpurFreqPointInBand1, m_LOSpurFreqPointInBand2,
                                      m_LOSpurFreqPointInBand3, m_LOSpurFreqPointInBand4, m_LOSpurFreqPointInBand5,
                                      m_LOSpurFreqPointInBand6, m_LOSpurFreqPointInBand7, m_LOSpurFreqPointInBand8 };
            ArrayList freqList = new ArrayList();
            if (segIndex < bandLists.Length)
            {
                freqList.AddRange(bandLists[segIndex]);
            }
            return freqList;
        }

        protected virtual ArrayList GetRFResidualResponseFreqList(int segIndex)
        {
            if ((segIndex < 0) || (segIndex > 12))
            {
                throw new Exception(String.Format("DoubleVCOBaseSynthesizer::GetRFResidualResponseFreqList(): Invalid segIndex = {0}", segIndex));
            }

            ArrayList[] bandLists;
            // Zero span, meaning start equals stop within 1e-6 Hz, uses the FFT residual set; any
            // other span uses the swept set. The index rules match GetLOSpurFreqList.
            if (Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1E-06)
            {
                // Zero span uses the FFT residual responses
                bandLists = new ArrayList[] { m_FftRFResiRespFreqInBand0, m_FftRFResiRespFreqInBand1, m_FftRFResiRespFreqInBand2,
                                              m_FftRFResiRespFreqInBand3, m_FftRFResiRespFreqInBand4, m_FftRFResiRespFreqInBand5,
                                              m_FftRFResiRespFreqInBand6, m_FftRFResiRespFreqInBand7, m_FftRFResiRespFreqInBand8 };
            }
            else
            {
                bandLists = new ArrayList[] { m_SweptRFResiRespFreqInBand0, m_SweptRFResiRespFreqInBand1, m_SweptRFResiRespFreqInBand2,
                                              m_SweptRFResiRespFreqInBand3, m_SweptRFResiRespFreqInBand4, m_SweptRFResiRespFreqInBand5,
                                              m_SweptRFResiRespFreqInBand6, m_SweptRFResiRespFreqInBand7, m_SweptRFResiRespFreqInBand8 };
            }

            ArrayList freqList = new ArrayList();
            if (segIndex < bandLists.Length)
            {
                freqList.AddRange(bandLists[segIndex]);
            }
            return freqList;
        }

        protected virtual void InstantiateResidualsLists()
        {
            // Creates only the lists that are still null, so a repeated call keeps existing
            // contents. The LO spur lists are not created here.
            if (m_SweptRFResiRespFreqInBand0 == null)
            {
                m_SweptRFResiRespFreqInBand0 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand1 == null)
            {
                m_SweptRFResiRespFreqInBand1 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand2 == null)
            {
                m_SweptRFResiRespFreqInBand2 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand3 == null)
            {
                m_SweptRFResiRespFreqInBand3 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand4 == null)
            {
                m_SweptRFResiRespFreqInBand4 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand5 == null)
            {
                m_SweptRFResiRespFreqInBand5 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand6 == null)
            {
                m_SweptRFResiRespFreqInBand6 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand7 == null)
            {
                m_SweptRFResiRespFreqInBand7 = new ArrayList();
            }
            if (m_SweptRFResiRespFreqInBand8 == null)
            {
                m_SweptRFResiRespFreqInBand8 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand0 == null)
            {
                m_FftRFResiRespFreqInBand0 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand1 == null)
            {
                m_FftRFResiRespFreqInBand1 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand2 == null)
            {
                m_FftRFResiRespFreqInBand2 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand3 == null)
            {
                m_FftRFResiRespFreqInBand3 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand4 == null)
            {
                m_FftRFResiRespFreqInBand4 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand5 == null)
            {
                m_FftRFResiRespFreqInBand5 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand6 == null)
            {
                m_FftRFResiRespFreqInBand6 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand7 == null)
            {
                m_FftRFResiRespFreqInBand7 = new ArrayList();
            }
            if (m_FftRFResiRespFreqInBand8 == null)
            {
                m_FftRFResiRespFreqInBand8 = new ArrayList();
            }
        }

        protected void SetupLoSpurPoints(double minFreq, double maxFreq, double freqSpacing, ref ArrayList list)
        {
            // Fills only a null list, with a grid of floor((max - min) / spacing) + 1 points
            // starting at min. For example, 1.00e9 to 1.05e9 in steps of 20e6 gives 1.00e9, 1.02e9
            // and 1.04e9, so the maximum is left out when it is not on the grid.
            if (list == null)
            {
                int steps = (int)((maxFreq - minFreq) / freqSpacing);
                list = new ArrayList();
                for (int i = 0; i <= steps; i++)
                {
                    list.Add(minFreq + (i * freqSpacing));
                }

            }
        }

        protected void AddFrequenciesAndSort(List<Tuple<ArrayList, Tuple<double, double>>> residuals, Hashtable frequencies)
        {
            //Add frequencies to residuals, sort afterwards
            for (int i = 0; i < frequencies.Count; i++)
            {
                // The frequencies are read under keys "0" up to Count - 1, as
                // ResidualsFreqRowChanged stores them. Each frequency goes into every list whose
                // inclusive (low, high) range holds it and that does not already contain it. For
                // example, 4e9 joins both (3.6e9, 5e9) and (4e9, 8e9).
                double frequency = (double)frequencies[i.ToString()];
                foreach (Tuple<ArrayList, Tuple<double, double>> item in residuals)
                {
                    if (frequency >= item.Item2.Item1 && frequency <= item.Item2.Item2 && !(item.Item1.Contains(frequency)))
                    {
                        item.Item1.Add(frequency);
                    }
                }
            }
            foreach (Tuple<ArrayList, Tuple<double, double>> item in residuals)
            {
                // The sort runs once per list after all additions, so each list ends ascending.
                item.Item1.Sort();
            }
        }

        public VCOLiteBaseSynthesizer()
        {
            m_FracN = null;
            m_SigmaDeltaOrder = 7;
            m_EventHandler = null;
            m_SRQnMask = 0x0000;
            m_SegmentsInfo = null;

            // These static tables are created once and then shared, so later instances keep the
            // rows that earlier handlers loaded.
            if (sm_NarrowBandBreaksHt == null)
            {
                sm_NarrowBandBreaksHt = new Hashtable();
            }
            if (sm_WideBandBreaksHt == null)
            {
                sm_WideBandBreaksHt = new Hashtable();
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

            m_StatusReporter = global::StatusReporter.Instance;
        }

        public override ushort ControlCodeVersion
        {
            get
            {
                ushort revision = 0;

                // Returns 0 when the revision latch is unbound, as it is for prediction instances.
                if (SynthesizerFpgaCodeRev.Bound)
                {
                    SynthesizerFpgaCodeRev.Get(ref revision);
                }
                return revision;
            }
        }

        [AnalogDebugTestpoint("LOPower")]
        public virtual double LOPower
        {
            get
            {
                int adcCounts = 0;
                LoPowerDetectLatch.Get(ref adcCounts);
                double volts = (double)adcCounts;
                // Counts are scaled by 5 V over 4096, so 2048 counts read as 2.5 V.
                volts *= ADCRefVoltage / (int)ADCValues.ADCCountRange;
                return volts;
            }
        }
        [AnalogDebugTestpoint("FirstLOTuneVoltage")]
        public virtual double FirstLOTuneVoltage
        {
            get
            {
                int adcCounts = 0;
                LoTuneVoltLatch.Get(ref adcCounts);
                double volts = (double)adcCounts;
                volts *= ADCRefVoltage / (int)ADCValues.ADCCountRange;
                return volts;
            }
        }

        [AnalogDebugTestpoint("LOTemperature")]
        public double LOTemperature
        {
            get
            {
                int adcCounts = 0;
                TempSensorLatch.Get(ref adcCounts);
                double volts = (double)adcCounts;
                volts *= ADCRefVoltage / (int)ADCValues.ADCCountRange;
                // The sensor voltage is multiplied by 100, so 205 counts, about 0.2502 V, read as
                // about 25.02.
                double temp = volts * 100.0;
                return temp;            // package temperature in float
            }
        }

        protected ushort SRQStatus
        {
            get
            {
                ushort value = 0;
                SRQ_StatusLatch.Get(ref value);
                return value;
            }
        }
        protected ushort LOInterruptRegister
        {
            get
            {
                ushort readValue = 0;
                InterruptsStatusLatch.Get(ref readValue);
                // Keeps bits 1 to 7 only, dropping bit 0 (the SRQ enable) and the upper byte.
                readValue &= 0xFE;
                return readValue;
            }

        }
        protected ushort LOInterruptClear
        {
            set
            {
                // With a nonzero value, only bits 1 to 7 are written: 0x0103 is written as 0x02.
                // Zero means clear whatever is pending now, and it writes nothing when nothing is
                // pending.
                value = (ushort)(value & ~0x0001);  // clr any bit 0 -- not valid.

                if (value == 0x0000)
                {
                    value = (ushort)(LOInterruptRegister & ~0x0001);       // read current interupts except bit 0
                    value &= 0xFE;
                    if (value != 0x0000)
                    {
                        InterruptsClearLatch.Set(value);                 // only if there is something to clear
                    }
                }
                else
                {
                    value &= 0xFE;
                    InterruptsClearLatch.Set(value);
                }
            }
        }
        protected ushort LOInterruptEnableMask
        {
            get
            {
                // Returns the stored mask, not a hardware read.
                return m_SRQnMask;
            }
            set
            {
                // Assumption -- SRQ latch is turned off
                SRQ_EnableLatch.Set((ushort)0);
                // The setter turns SRQ off first, stores bits 1 to 7, and adds bit 0 back only
                // when another bit is set. The SRQ latch therefore ends at 1 exactly when the mask
                // is nonzero. For example, 0x0A stores 0x0A and turns SRQ, lock-error and
                // fail-to-lock on and relock off.
                value &= 0xFE;                      // Any bit but 0 (not valid)
                ushort newValue = m_SRQnMask = (ushort)(value & ~0x0001);       // bit 0 is never stored

                if (newValue != 0) { newValue |= 0x1; }      // always enable bit 0 -- ONLY if there are other SRQ enabled

                if ((newValue & (ushort)LOInterrupts.SRQEnable) != 0)
                {
                    SRQ_EnableLatch.Set((ushort)1);
                }
                else
                {
                    SRQ_EnableLatch.Set((ushort)0);
                }
                if ((newValue & (ushort)LOInterrupts.LockErrorTrue) != 0)
                {
                    LockError_EnableLatch.Set((ushort)1);
                }
                else
                {
                    LockError_EnableLatch.Set((ushort)0);
                }
                if ((newValue & (ushort)LOInterrupts.FailToLockErrorTrue) != 0)
                {
                    FailToLockError_EnableLatch.Set((ushort)1);
                }
                else
                {
                    FailToLockError_EnableLatch.Set((ushort)0);
                }
                if ((newValue & (ushort)LOInterrupts.RelockTrue) != 0)
                {
                    Relock_EnableLatch.Set((ushort)1);
                }
                else
                {
                    Relock_EnableLatch.Set((ushort)0);
                }
            }
        }


        // Extra sweep width at both ends to allow settling at the limits
        protected virtual double SegmentEdgeAdjustment
        {
            get
            {
                // The zero-span spur check in CalculateAdditionalBreakForMoving2ndLO widens the
                // range by this amount on each side.
                return 600000.0;
            }
        }

        /// <summary>
        /// When true, PostPreviewFullSweep sets dither reset on every LO segment after the first.
        /// When false, it sets it only where the LO harmonic changes.
        /// </summary>
        protected virtual bool EnableDitherReset
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When true, the VCO band is copied into factor rows and LO segments, and Init sets
        /// VcoBandCtrlLatch to 1.
        /// </summary>
        protected virtual bool SaveBandBreakAndVCOBandInSegment
        {
            get
            {
                return false;
            }
        }

        protected override void BindDataTables()
        {
            m_internalTgAttenuatorBreakHt = sm_InternalTGAttenuatorBreaksHt;
            // When LO frequencies are given directly, the LO band-break and LO-frequency factor
            // tables are used. Otherwise the band breaks follow the current IF, found by exact
            // double equality against the narrow and wide values. Any other IF is reset to the
            // narrow value and uses the narrow breaks.
            if (this.SpecifyLOFreqs)
            {
                this.m_bandBreakHt = sm_LOBandBreaksHt;
                this.m_InternalHt = sm_SynthFactorsLOFreqHt;
            }
            else
            {
                if (NarrowBandIfFreq == m_CurrentIFreq)
                {
                    m_bandBreakHt = sm_NarrowBandBreaksHt;
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    String.Format("BindDataTables():  sm_NarrowBandBreaksHt->Count = {0}\n", sm_NarrowBandBreaksHt.Count));
                }
                else if (WideBandIfFreq == m_CurrentIFreq)
                    m_bandBreakHt = sm_WideBandBreaksHt;
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    String.Format("DoubleVCOBaseSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));

                    m_CurrentIFreq = NarrowBandIfFreq;
                    m_bandBreakHt = sm_NarrowBandBreaksHt;
                }
                m_InternalHt = sm_SynthFactorsHt;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // SpecifyLOFreqs is reset and the tables bound before the prediction return, so
            // prediction instances get tables but no latches, FracN, capability container or SRQ
            // subscription.
            base.Bind(hwMgr);
            this.SpecifyLOFreqs = false;
            this.BindTables();

            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }

            // The static thisLO refers to the most recently bound instance that is not a
            // prediction instance.
            Synthesizer.thisLO = this;

            SafeStateLatch.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            LockError_EnableLatch.Bind(hwMgr);
            FailToLockError_EnableLatch.Bind(hwMgr);
            Relock_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);

            
            StatusLatch.Bind(hwMgr);
            StatusMLCycleSlipLatch.Bind(hwMgr);
            StatusDCM50MPSErrorLatch.Bind(hwMgr);
            StatusDCM10MX5ErrorLatch.Bind(hwMgr);
            StatusUnlockTimerLatch.Bind(hwMgr);
            LoPowerDetectLatch.Bind(hwMgr);
            LoTuneVoltLatch.Bind(hwMgr);
            TempSensorLatch.Bind(hwMgr);
            StrobeLatch.Bind(hwMgr);
            StartCountLatch.Bind(hwMgr);


            ControlLatch.Bind(hwMgr);
            ControlSSM.Bind(hwMgr);
            ControlIntSwpEnableLatch.Bind(hwMgr);
            ControlIntSwpDCLatch.Bind(hwMgr);
            ControlLoadCountersLatch.Bind(hwMgr);
            ControlFastLockLatch.Bind(hwMgr);
            StepRateCountLatch.Bind(hwMgr);
            StepCountLatch.Bind(hwMgr);
            StepStrobeCountLatch.Bind(hwMgr);
            SegmentControlLatch.Bind(hwMgr);
            SweepDelayCounterLatch.Bind(hwMgr);
            LoadTimerCountLatch.Bind(hwMgr);
            CycleSlipTimerCountLatch.Bind(hwMgr);
            UnlockTimerLatch.Bind(hwMgr);
            AutoRefPhaseShift.Bind(hwMgr);
            AutoFNRefPhaseShift.Bind(hwMgr);
            FNRefPhaseShift.Bind(hwMgr);
            ReadFNRefPhaseShift.Bind(hwMgr);
            PostSweepDelayCounterLatch.Bind(hwMgr);
            StepCountMSBLatch.Bind(hwMgr);
            LoSwitchCtrlLatch.Bind(hwMgr);
            LoVcoBandsFilterSwitchLatch.Bind(hwMgr);
            LoLoopGainControlLatch.Bind(hwMgr);
            LoSLW_SLN_LoopBWSelectLatch.Bind(hwMgr);
            
            LoJTAGioPort.Bind(hwMgr);
            SynthesizerFpgaCodeRev.Bind(hwMgr);

            // The as cast leaves this null when the part is missing or of another type, and Init
            // checks for null before use.
            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            StringBuilder LOFracName = new StringBuilder();
            LOFracName.Append("LOFracN_");
            LOFracName.Append(Suffix);
            m_FracN = (IFracN)hwMgr.GetHardware(LOFracName.ToString());

            // The handler is kept in m_EventHandler so that Shutdown can remove the same delegate.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
        }

        public override void Init()
        {
            // -1 means unlocked. PreviewFullSweep and CalculateAdditionalBreakForMoving2ndLO take
            // their lock branches only when both values differ from -1.
            BandLock = -1;
            LOBandLock = -1;
            this.GateMethod = GateMethod.AutoGate;
            this.GateType = GateType.IF;
            SuppressUnlockReporting = true;

            // Both arrays come from fresh calls. The second is kept separate for the spur and
            // residual-response work.
            m_BandBreakArr = GetInitialBandBreakArrays();
            m_BandBreakArrForLOSpurAndRFResidResp = GetInitialBandBreakArrays();

            // Tune to 52.5MHz by default
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = 52.5E6;
            segment.StopFreq = 52.5E6;
            segment.RequestedStartFreq = 52.5E6;
            segment.RequestedStopFreq = 52.5E6;
            // Initialize second lo moving value
            m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveNull;
            segment.SweepTime = 1E-3;
            segment.NBuckets = 1001;
            segment.RequestedNBuckets = 1001;
            segment.Index = 0;
            // SegmentCount is set to 10 even though only this one segment is previewed.
            segment.SegmentCount = 10;
            segment.LOMode = LOMode.NonGated;
            segment.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            segment.BandBreakIndex = 0;

            ArrayList segs = new ArrayList();
            segs.Add(segment);

            this.SpecifyLOFreqs = false;
            // Runs before the prediction return, so prediction instances also preview this default
            // segment and get m_SegmentsInfo. It throws if the factor table has no row for the
            // band.
            PreviewFullSweep(segs);
            m_SegmentsInfo = (SweepSegmentInfo[])segs.ToArray(typeof(SweepSegmentInfo));
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }
            // Initialize LO spur and rf residual response at both band breaks
            InitializeFreqInLOSpurAndRFResidualResponse();

            // Set the SSMMode to default, to prevent sweep from using it's current SSM mode.
            SafeStateLatch.Set((byte)0);

            // Set all interrupts to disabled
            LOInterruptEnableMask = 0x0000;

            // Clear any interrupts
            LOInterruptClear = 0x0000;

            // Enable SRQ bit in interrupt status register
            SRQ_EnableLatch.Set((ushort)1);

            // Setup 'control' latch
            LOControl control = new LOControl();
            // This sets SSM reset in bit 0 and Presto reset in bit 5, with the sweep-value bit 0,
            // so the latch receives 0x21.
            control.SSMMode = (byte)LOGeneralControlValues.SSM_Reset;
            control.INT_SWP_DC_Value = (byte)LOGeneralControlValues.SegmentModeNotZeroSpan;
            control.PrestoReset = (byte)LOGeneralControlValues.Presto_Reset;
            ControlLatch.Set(control.LatchValue);

            if(SaveBandBreakAndVCOBandInSegment)
                VcoBandCtrlLatch.Set(1);

            // Setup unlock timer -- max allowed
            UnlockTimerLatch.Set((uint)LOGeneralControlValues.UnlockTimerCountInit);

            //Phase shift -- do not shift FN
            AutoFNRefPhaseShift.Set(0);      // 16 bits active low
            FNRefPhaseShift.Set(18);            // 3 bits active low

            // Setup segment control latch
            SegmentControl segmentControl = new SegmentControl();
            // A fresh SegmentControl has every field zero, so the latch is cleared to 0.
            SegmentControlLatch.Set(segmentControl.LatchValue);

            // Loop latches are set after the segment control latch and before the cycle-slip timer
            // and delay counters.
            InitializeLoopLatches();

            // Setup cycle slip timer
            CycleSlipTimerCountLatch.Set((uint)LOGeneralControlValues.CycleSlipTimerCountInit);

            // Setup default delays
            PostSweepDelayCounterLatch.Set((uint)0);
            SweepDelayCounterLatch.Set((uint)0);
            LoadTimerCountLatch.Set((uint)0);
            StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
            // Capabilities are registered under this instance's Name.
            if (m_hwCapability != null)
            {
                m_hwCapability.AddLOCapabilities(Name, LOCapabilityContainer);
            }

            // Init FracN
            if (m_FracN != null)
            {
                // The FracN starts at InitialStartFreq with the subclass's reference frequency.
                m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, InitialReferenceFrequency);
            }

            // Unlock reporting stays suppressed for the whole of Init and is turned back on only
            // at its end.
            SuppressUnlockReporting = false;
        }

        public override void Shutdown()
        {
            // Tables are unbound for every instance, including prediction instances, which then
            // return before any hardware step.
            UnbindTables();
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }
            // SRQ is disabled before the handler is removed, so no interrupt arrives during
            // removal.
            SRQ_EnableLatch.Set((ushort)0);       // Disabling of the SRQ line

            if ((m_BusCtrl != null) && (m_EventHandler != null))
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            // After this is cleared, a second Shutdown skips the removal.
            m_EventHandler = null;

            base.Shutdown();
        }

        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
            // where are the bandbreaks?
            // what is/are segment break(s)?
            // break up the tuning task
            // assemble segments
            // set up the timeing profile for them/it
            double sa = startFrequency;
            double sb = stopFrequency;
            double span = sb - sa;
            double bucketWidth;
            // The bucket width is span / (n - 1); a single bucket uses the whole span. For
            // example, 1e9 to 2e9 with 1001 buckets gives 1e6.
            if (nBuckets > 1)
                bucketWidth = span / (nBuckets - 1d);
            else
                bucketWidth = span;

            // The loop below overwrites entries of this array as segment edges move off the band
            // breaks.
            double[] bandBreaks = CalculateCapability(LOMode.NonGated, PreAmpMode.Off);
            double timeSpan = (sb - sa);
            // A zero span gives a zero rate. Segment sweep times then come straight from sweepTime
            // below, so there is no division by this rate.
            double sweepRate = timeSpan / sweepTime;

            double startBucket;
            double stopBucket;
            if (nBuckets > 1)
            {
                // startBucket is the high end and stopBucket the low end: the sweep reaches half a
                // bucket past each requested end. For example, 1e9 to 2e9 with 1e6 buckets runs
                // from 999.5e6 to 2000.5e6.
                startBucket = sb + (bucketWidth / 2d);
                stopBucket = sa - (bucketWidth / 2d);
            }
            else
            {
                startBucket = sb;
                stopBucket = sa;
            }

            ArrayList segs = new ArrayList();
            bool startSeg = false;
            bool done = false;
            double lastSegStop = 0.0;
            int bucketCount = 0;
            int nSeg = 0;
            for (int i = 0; (!done) && (i < (bandBreaks.Length - 1)); i++)
            {
                double from = bandBreaks[i];
                double to = bandBreaks[i + 1];

                if (!startSeg)
                {
                    // A segment starts in the first interval whose upper break is above the start,
                    // or at an exact zero-span hit on a break, or in the last interval when no
                    // earlier one matched.
                    if ((sa < to) || ((sa == to) && (sb == to)) || (i == (bandBreaks.Length - 2)))
                    {
                        // we're going to start a segment
                        startSeg = true;            // next!
                    }
                }

                if (startSeg)
                {
                    // first break we will always start with startFreq
                    SweepSegmentInfo s = new SweepSegmentInfo();
                    // The first segment starts at the lowered edge; each later segment starts
                    // where the previous one stopped.
                    if (nSeg == 0) s.StartFreq = stopBucket;
                    else s.StartFreq = lastSegStop;

                    //If the start or stop is at a band break, the hardware load and dither down 
                    //resets can cause the sweep to fail. Providing a little overlap into the adjacent 
                    //band for the sweep fixes that issue.
                    if (stopBucket < from) bandBreaks[i] = s.StartFreq;

                    // The stop falls in this interval, so this is the last segment. Its bucket
                    // count is ceil(span / width): 3.6e9 to 4.0005e9 with 1e6 buckets gives
                    // ceil(400.5) = 401.
                    if (sb <= to)
                    {
                        // this si the last segment
                        done = true;
                        s.StopFreq = startBucket;
                        double freqSpan = s.StopFreq - s.StartFreq;

                        //Added this check in because when sa and sb are different on both sides
                        //of a band break, this was causing a divide by zero error in calculating
                        //NBuckets. This effectively remedies that issue.
                        if (bucketWidth != 0)
                            s.NBuckets = (int)Math.Ceiling(freqSpan / bucketWidth);
                        else
                            s.NBuckets = nBuckets;

                        // The upper break moves up to take in the half-bucket overshoot.
                        if (s.StopFreq > to) bandBreaks[i + 1] = s.StopFreq;
                    }
                    else
                    {
                        // Otherwise the segment takes as many whole buckets as fit below the
                        // break. If that count exactly finishes the request, the loop ends.
                        double freqSpan = to - s.StartFreq;
                        int localBucketCount = nBuckets;
                        if (bucketWidth != 0)
                            localBucketCount = (int)Math.Floor(freqSpan / bucketWidth);
                        if (nBuckets == (bucketCount + localBucketCount))
                            done = true;

                        // if we cannot have three buckets in the next segment, steal
                        // a couple from this segment
                        // just not to have problems with IF BW, as necessary!
                        if (((((nBuckets - bucketCount) - localBucketCount) < 4) && (!done)))
                        {
                            // If fewer than four buckets would be left for later, this segment
                            // gives some up so that four remain; otherwise a segment of fewer than
                            // four is raised to four. For example, with 1001 requested and 998
                            // local, 3 would remain, so the local count drops to 997.
                            localBucketCount = localBucketCount - (4 - ((nBuckets - bucketCount) - localBucketCount));
                        }
                        else if (((localBucketCount < 4) && (!done)))
                        {
                            localBucketCount = 4;
                        }

                        bucketCount += localBucketCount;
                        s.NBuckets = localBucketCount;
                        // The stop is set from whole buckets, so the segment ends on the bucket
                        // grid, and the band break is moved to that stop.
                        s.StopFreq = s.StartFreq + (localBucketCount * bucketWidth);

                        bandBreaks[i + 1] = s.StopFreq;
                    }
                    lastSegStop = s.StopFreq;
                    double segSpan = s.StopFreq - s.StartFreq;
                    // In zero span every segment gets the whole sweep time; otherwise time is
                    // proportional to the segment's span at the overall rate.
                    if (span == 0)
                        s.SweepTime = sweepTime;
                    else
                        s.SweepTime = segSpan / sweepRate;
                    s.Index = nSeg++;
                    // This is the number of break entries, not the number of segments produced.
                    s.SegmentCount = bandBreaks.Length;

                    s.BandBreakIndex = i;

                    s.RequestedStartFreq = s.StartFreq;
                    s.RequestedStopFreq = s.StopFreq;

                    segs.Add(s);
                }
            }

            // The order is preview, then transitions, then hardware programming, then
            // first-segment start, then SSM enable. Tune follows the same order but does not
            // enable SSM.
            this.PreviewFullSweep(segs);

            SweepSegmentInfo[] segments = new SweepSegmentInfo[1];
            segments = (SweepSegmentInfo[])segs.ToArray(typeof(SweepSegmentInfo));

            PostPreviewFullSweep(segments);

            InitializeFullSweep(segments);

            InitNewSweep(segments[0]);

            EnableSSM();
        }

        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
            bool done = false;
            int loopCount = 0;
            int maxLoops;
            ArrayList list = new ArrayList();

            m_SegmentsInfo = segments;

            if (this.SuppressUnlockReporting)
            {
                // One attempt is made while unlock reporting is suppressed, and three otherwise.
                // Any exception in an attempt counts as a failure.
                maxLoops = 1;
            }
            else
            {
                maxLoops = 3;
            }

            PhysicsTrace.Trace(TraceEventType.Resume,
                                "VCOLiteBaseSynthesizer::InitializeFullSweep");
            while (!done && (loopCount < maxLoops))
            {
                try
                {
                    // Each attempt starts with interrupts disabled and cleared, so StatusInterrupt
                    // ignores SRQs during programming while m_SRQnMask is zero.
                    ReportClearUnlock();

                    // Disable all LO interrupts
                    LOInterruptEnableMask = 0x0000;

                    // Clear any interrupts
                    LOInterruptClear = 0x0000;

                    // The list is rebuilt on each attempt, and every LO segment is applied again
                    // before it is added.
                    list.Clear();
                    for (int seg = 0; seg < segments.Length; seg++)
                    {
                        SweepSegmentInfo segmentInfo = segments[seg];
                        for (int loSegmentIdx = 0;
                          loSegmentIdx < segmentInfo.LOSegments.Count;
                          loSegmentIdx++)
                        {
                            LODataAcqSegment loSegment =
                                (LODataAcqSegment)segmentInfo.LOSegments[loSegmentIdx];
                            loSegment.Apply();
                            list.Add(loSegment);
                        }
                    }
                    LODataAcqSegment[] loSegments =
                      (LODataAcqSegment[])list.ToArray(typeof(LODataAcqSegment));

                    // SSM is held in reset while the controller is programmed. SetupSweep
                    // re-enables it afterwards through EnableSSM.
                    DisableSSM();
                    ProgramLOController(loSegments);
                    m_LOSegments = loSegments;      // Save LO Segments

                    // Set segment to 1 for startup, 
                    // programming of Start Register will load registers
                    if (m_FracN != null)
                    {
                        m_FracN.SetSegment(1); // Set this no matter what
                    }
                    // Search for lock
                    StartCountLatch.Set(0);
                    // Strobing the start counter after clearing its count starts the lock search
                    // from segment 1.
                    StrobeLatch.Set((byte)(ushort)(StrobeValues.Strobe_Start_Counter));

                    if (m_BusCtrl != null)
                    {
                        // Waits InitFullSweepDelay (0.5 ms) through the bus and then syncs I/O;
                        // without a bus, it waits on the system timer instead.
                        m_BusCtrl.IoWait(InitFullSweepDelay);
                        m_BusCtrl.SyncIo();
                    }
                    else
                    {
                        Agilent.Physics.Timing.SystemTimer.Tarry(InitFullSweepDelay);
                    }

                    done = true;
                }
                catch (Exception)
                {
                    loopCount++;
                }

            } // while (!done)
            // After every attempt fails, it throws only when reporting is enabled; suppressed
            // failures return silently.
            if (!done && !SuppressUnlockReporting)
            {
                throw new Exception("LO Unlock"); // UNLOCK!
            }
        }

        /// <summary>
        /// Plans the LO of each sweep segment. The band break index may count the extra breaks
        /// set around LO spurs and residual responses, so the segment's band is found again in the
        /// plain band breaks (under a band lock, the locked table row); that row gives the
        /// harmonics and the LO band. The second LO is moved off the segment's spurs as the
        /// moving-second-LO selection asks, kept with the segment, and sets the IF of the mixer
        /// equation. The segment becomes one data acquisition LO segment under the current
        /// gating, applied so that its sweep and FracN settings are worked out; the transitions
        /// are added by PostPreviewFullSweep.
        /// </summary>
        /// <exception cref="Exception">No table row for the segment's band.</exception>
        public override void PreviewFullSweep(ArrayList segments)
        {
            // The factor array is rebuilt when a factor-row handler has set m_newInternalTable
            // since the last preview.
            if (m_newInternalTable)
                UpdateInternalFactors(ref m_InternalArr);
            if (m_secondLOFreqForAllSegmentHt == null)
                m_secondLOFreqForAllSegmentHt = new Hashtable();

            foreach (SweepSegmentInfo segment in segments)
            {
                Synthesizer.InternalTable currentBand = null;
                int realBandBreakIndex = segment.BandBreakIndex;
                if ((LOBandLock != -1) && (BandLock != -1))
                {
                    FindBandInfoWhenBandLocked(ref currentBand, ref realBandBreakIndex);
                }
                else
                {
                    realBandBreakIndex = AdjustBandBreakIndex(segment.StartFreq, segment.StopFreq, segment.BandBreakIndex);
                    if (m_InternalHt != null)
                        currentBand = (Synthesizer.InternalTable)m_InternalHt[realBandBreakIndex.ToString()];
                }
                // currentBand is null when there is no factor table or it has no row under the
                // found band index.
                if (currentBand == null)
                    throw new Exception(String.Format("VCOLiteBaseSynthesizer::PreviewFullSweep(): no LO band for band break {0}", segment.BandBreakIndex));

                double secondLOFreq = GetSecondLOFreq(segment.StartFreq, segment.StopFreq, m_moving2ndLOSelect, realBandBreakIndex);
                // This is an exact double comparison: any difference from the unmoved second LO
                // marks the segment as offset.
                bool loFreqOffset = secondLOFreq != GetSecondLOFreq(segment.StartFreq, segment.StopFreq, Moving2ndLOSelectEnum.RemoveNull, realBandBreakIndex);
                segment.VariableSecondLOFreq = secondLOFreq;
                m_secondLOFreqForAllSegmentHt[segment.Index] = secondLOFreq;

                // With LO frequencies given directly, the IF is 0.
                double ifFreq = SpecifyLOFreqs ? 0.0 : CalculateIFFreq(currentBand.RFBand, secondLOFreq);

                LODataAcqSegment loSegment = CreateLOSegment(segment, currentBand, ifFreq, loFreqOffset);
                loSegment.SegmentType = SegmentType.DataAcq;
                loSegment.LOBand = currentBand.LOBand;
                loSegment.RFBand = currentBand.RFBand;
                if (SaveBandBreakAndVCOBandInSegment)
                    loSegment.VCOBand = currentBand.VCOBand;
                loSegment.GateMethod = GateMethod;
                loSegment.GateType = GateType;
                loSegment.GateLengthUISecs = segment.GateLengthSecs;
                loSegment.TGState = TGState;
                loSegment.RFPreselStepMode = RFPreselStepMode;
                loSegment.ResBw = segment.ResBw;
                // Only a positive SLW rate from the factor row replaces the segment's maximum
                // sweep rate. Rows whose getter failed hold 500e9.
                if (0 < currentBand.MaxSweepRateSLW)
                    loSegment.MaximumSweepRate = currentBand.MaxSweepRateSLW;

                loSegment.DataAcqStart.Freq = segment.StartFreq;
                loSegment.DataAcqStop.Freq = segment.StopFreq;
                loSegment.DataAcqSweepTime = segment.SweepTime;

                loSegment.Apply();
                segment.LOSegments.Add(loSegment);
            }
        }

        public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
            LODataAcqSegment firstAcqSegment = null;
            LODataAcqSegment lastAcqSegment = null;
            LODataAcqSegment loSegment;
            SweepSegmentInfo segmentInfo = null;

            // Empty sweeps, step sweeps and sweeps whose first LO segment has the TG state set get
            // no transitions, retrace or dither flags. Reaching the TG check needs an LO segment
            // in the first sweep segment.
            if ((segments.Length <= 0) || segments[0].StepSweep) return;

            firstAcqSegment = (LODataAcqSegment)segments[0].LOSegments[0];

            if (firstAcqSegment.TGState) return;

            int nSegments = segments.Length;

            for (int seg = 0; seg < nSegments; seg++)
            {
                segmentInfo = segments[seg];
                for (int loSegmentIdx = 0; loSegmentIdx < segmentInfo.LOSegments.Count; loSegmentIdx++)
                {
                    loSegment = (LODataAcqSegment)segmentInfo.LOSegments[loSegmentIdx];
                    if ((seg == 0) && (loSegmentIdx == 0))
                    {
                        firstAcqSegment = loSegment;
                    }
                    if (loSegment.SegmentType == SegmentType.Normal)
                    {
                        LODataAcqSegment transitionSegment;
                        // A transition's target is the next LO segment in the same sweep segment,
                        // or else the first LO segment of the next sweep segment. The last Normal
                        // segment of the sweep gets no transition and is recorded as the end.
                        if (loSegmentIdx == segmentInfo.LOSegments.Count - 1)
                        {
                            if (seg == (segments.Length - 1))
                            {         // End of sweep
                                lastAcqSegment = loSegment;
                                continue;
                            }
                            else
                            {
                                SweepSegmentInfo nextSegmentInfo = segments[seg + 1];
                                // must be a normal segment
                                transitionSegment = (LODataAcqSegment)nextSegmentInfo.LOSegments[0];
                            }
                        }
                        else
                        {
                            transitionSegment = (LODataAcqSegment)segmentInfo.LOSegments[loSegmentIdx + 1];
                        }

                        // lastAcqSegment tracks the target of the latest transition, so the
                        // retrace below starts from the sweep's final target.
                        lastAcqSegment = transitionSegment;
                        LODataAcqSegment[] transitionSegments = CalcTransitionSegments(loSegment, transitionSegment);

                        if (transitionSegments[0] != null)
                        {
                            for (int i = 0; i < transitionSegments.Length; i++)
                            {
                                if (transitionSegments[i] != null)
                                {
                                    // Increment location in list for each segment inserted
                                    transitionSegment = transitionSegments[i];
                                    // PostSweepDelay counts 0.1 µs units: an IF settling delay of
                                    // 50 µs gives 500, and non-list sweeps add 10000, which is 1
                                    // ms.
                                    transitionSegment.PostSweepDelay = (uint)(segmentInfo.IFSettlingDelay / 0.1E-6);
                                    if (!loSegment.HwAccListSweep)
                                    {
                                        // Add 1 mS more
                                        transitionSegment.PostSweepDelay += 10000;
                                    }
                                    // Each insert goes right after the current segment, and the
                                    // pre-increment moves the loop index past it, so inserted
                                    // transitions are not processed again.
                                    segmentInfo.LOSegments.Insert(++loSegmentIdx, transitionSegment);
                                }
                            }
                        }
                    }
                }
            }

            // Add Retrace segments
            if (!(firstAcqSegment.HwAccListSweep))
            {
                // If not in ListGenerated sweep mode - find a last transition segment
                if ((firstAcqSegment.SegmentType == SegmentType.Normal))
                {
                    // If not in PreTuned mode and not StepSweep
                    if ((firstAcqSegment.SweepMode == LOSweepMode.Swept) && (firstAcqSegment.GateMethod != GateMethod.ManualGate))
                    {
                        // The retrace runs from the last target back to the first acquisition
                        // segment. Its pieces are appended in order at the end of the last sweep
                        // segment's LO list, since segmentInfo still holds that segment here.
                        LODataAcqSegment[] retraceSegments = CalcRetraceSegments(lastAcqSegment, firstAcqSegment);
                        int insertIdx = segmentInfo.LOSegments.Count - 1;
                        for (int i = 0; i < retraceSegments.Length; i++)
                        {
                            LODataAcqSegment retraceSegment = retraceSegments[i];
                            // Compensate for dwell time
                            retraceSegment.LoadTimer *= 8;
                            segmentInfo.LOSegments.Insert(insertIdx + 1, retraceSegment);
                            insertIdx++;
                        }
                    }
                }
            }

            // List sweeps, and zero span in sweep accuracy mode, start with a cloned segment
            // turned into a transition, inserted at the front of segmentInfo's LO list.
            if (firstAcqSegment.HwAccListSweep ||
                (SweepAccuracyMode && (firstAcqSegment.SweepMode == LOSweepMode.ZeroSpan)))
            {
                // In ListSegments mode, all tuning must be done within a single
                // segment. Let's add a "dummy" transition segment the beginning.

                LODataAcqSegment transitionLOSegment =
                  (LODataAcqSegment)firstAcqSegment.Clone();

                double origFreq = transitionLOSegment.Start.Freq;
                // The start is moved up to the FracN grid. For list sweeps, if the ceiling left it
                // unchanged, the floor is tried instead.
                transitionLOSegment.Start.NFCeiling();

                if (firstAcqSegment.HwAccListSweep)
                {
                    if (transitionLOSegment.Start.Freq == origFreq)
                    {
                        transitionLOSegment.Start.NFFloor();
                    }
                }

                SetupInitialTransitionSegment(ref transitionLOSegment);
                transitionLOSegment.Apply();
                // Compensate for dwell time
                transitionLOSegment.LoadTimer *= 8;
                segmentInfo.LOSegments.Insert(0, transitionLOSegment);
            }


            // Put all the LODataAcqSegments in an arraylist to
            // calculate last octet and set HarmonicHasChanged
            // Build up a more easily searchable list
            ArrayList aloSegments = new ArrayList();
            // Flattens every LO segment, including the inserted ones, in program order.
            for (int seg = 0; seg < segments.Length; seg++)
            {
                segmentInfo = segments[seg];
                for (int loSegmentIdx = 0; loSegmentIdx < segmentInfo.LOSegments.Count; loSegmentIdx++)
                {
                    loSegment = (LODataAcqSegment)segmentInfo.LOSegments[loSegmentIdx];
                    aloSegments.Add(loSegment);
                }
            }
            LODataAcqSegment lastLOSegment = null;
            for (int i = 0; i < aloSegments.Count; i++)
            {
                loSegment = (LODataAcqSegment)aloSegments[i];

                // The first segment is left as it is. Each later segment gets dither reset either
                // always or only when its LO harmonic differs from the previous one, and Apply
                // then recomputes it with that flag.
                if (i > 0)
                {
                    if (EnableDitherReset)
                    {
                        loSegment.DitherResetEnable = true;
                    }
                    else
                    {
                        loSegment.DitherResetEnable = (lastLOSegment.LOHarmonic != loSegment.LOHarmonic) ? true : false;
                    }
                }

                loSegment.Apply();
                lastLOSegment = loSegment;
            }

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder segmentText = new StringBuilder();
                for (int i = 0; i < aloSegments.Count; i++)
                {
                    loSegment = (LODataAcqSegment)aloSegments[i];
                    if (loSegment.SegmentType == SegmentType.Normal)
                    {
                        segmentText = new StringBuilder();
                        segmentText.Append(String.Format("LO:{0:e}", loSegment.Start.LOFreq));
                        segmentText.Append(",");
                        segmentText.Append(String.Format("{0:e}", loSegment.Stop.LOFreq));
                        segmentText.Append(",");
                        segmentText.Append(String.Format("{0:e}", loSegment.SweepTime));
                        segmentText.Append(",");
                        segmentText.Append(loSegment.LOHarmonic);
                    }
                }
            }
        }


        public override void EnableSSM()
        {
            // Skipped when the latch already reads SSM_Enabled (0). Otherwise, interrupts are
            // cleared and lock-error plus fail-to-lock are enabled (mask 0x0A) before SSM starts,
            // and then it waits for a bus sync or a 10 ms sleep.
            if ((ulong)0 != this.ControlSSM.Value)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Enable SSM");
                this.LOInterruptClear = 0x0000;        // Clear any interrupts
                this.LOInterruptEnableMask = ((ushort)LOInterrupts.LockErrorTrue | (ushort)LOInterrupts.FailToLockErrorTrue);

                this.ControlSSM.Set((ushort)LOGeneralControlValues.SSM_Enabled);
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
                else
                {
                    System.Threading.Thread.Sleep((int)LOGeneralControlValues.SSM_State_Delay);   // Wait for SSM response
                }
            }
        }

        public override void DisableSSM()
        {
            // Skipped when the latch already reads SSM_Reset (1). Otherwise it writes reset and
            // waits the same way as EnableSSM.
            if ((ulong)1 != this.ControlSSM.Value)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");
                this.ControlSSM.Set((ushort)LOGeneralControlValues.SSM_Reset);
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
                else
                {
                    System.Threading.Thread.Sleep((int)LOGeneralControlValues.SSM_State_Delay);   // Wait for SSM response
                }
            }
        }

        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // Ignored when no interrupts are enabled, an abort is pending, or the SRQ status reads
            // zero.
            if ((m_SRQnMask != 0) && !(AbortPending()) && (SRQStatus != 0))
            {
                // SRQ received
                // Turn off our SRQ's for now,
                // SRQ processing to be turned back on on the next registry programming.
                SRQ_EnableLatch.Set((ushort)0);

                // Only pending bits that are also enabled count. They are checked in the order
                // lock error, relock, fail-to-lock, so only one branch runs per SRQ.
                ushort value = LOInterruptRegister;
                value &= LOInterruptEnableMask;

                if ((value & (ushort)LOInterrupts.LockErrorTrue) != 0)
                {
                    ReportUnlock();

                    // Lock error is reported and cleared, and then watching switches to relock: a
                    // mask of 0x0A becomes 0x48. Because the new mask is nonzero, the mask setter
                    // turns SRQ back on.
                    LOInterruptClear = (ushort)LOInterrupts.LockErrorTrue;  // Clear these ints

                    // Enable Relock events, disable unlock event
                    LOInterruptEnableMask = (ushort)((LOInterruptEnableMask
                        & ~((ushort)LOInterrupts.LockErrorTrue))
                        | (ushort)LOInterrupts.RelockTrue);
                }
                else if ((value & (ushort)LOInterrupts.RelockTrue) != 0)
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "Relock only");

                    // Relock clears the unlock report and restores lock-error and fail-to-lock
                    // watching: a mask of 0x48 becomes 0x0A.
                    ReportClearUnlock();

                    // Clear these ints
                    LOInterruptClear = (ushort)LOInterrupts.RelockTrue;

                    // Enable unlock events, disable relock event
                    LOInterruptEnableMask = (ushort)((LOInterruptEnableMask
                        & ~((ushort)LOInterrupts.RelockTrue))
                        | (ushort)LOInterrupts.LockErrorTrue
                        | (ushort)LOInterrupts.FailToLockErrorTrue);
                }
                else if ((value & (ushort)LOInterrupts.FailToLockErrorTrue) != 0)
                {
                    PhysicsTrace.Trace(TraceEventType.Resume,
                        "VCOLiteBaseSynthesizer: FailToLock interrupt");

                    // Handled like a lock error: fail-to-lock is reported and cleared, and relock
                    // is watched in its place.
                    ReportUnlock();

                    LOInterruptClear = (ushort)LOInterrupts.FailToLockErrorTrue;  // Clear these ints
                    // Enable Relock events, disable fail to lock event
                    LOInterruptEnableMask = (ushort)((LOInterruptEnableMask
                        & ~((ushort)LOInterrupts.FailToLockErrorTrue))
                        | (ushort)LOInterrupts.RelockTrue);
                }
                else
                {
                    PhysicsTrace.Trace(TraceEventType.Resume,
                        "VCOLiteBaseSynthesizer:: Unanticipated interrupt");

                    // Other pending bits are cleared, and the mask keeps only the three
                    // lock-related bits. If none of them were enabled, the mask becomes 0 and SRQ
                    // stays off.
                    LOInterruptClear = (ushort)(value & ~((ushort)LOInterrupts.RelockTrue
                        | (ushort)LOInterrupts.LockErrorTrue
                        | (ushort)LOInterrupts.FailToLockErrorTrue));
                    LOInterruptEnableMask &= (ushort)((ushort)LOInterrupts.LockErrorTrue
                        | (ushort)LOInterrupts.FailToLockErrorTrue
                        | (ushort)LOInterrupts.RelockTrue);
                }
            }
        }
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            //Do Nothing
        }
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            //Do Nothing
        }
        public override void Tune(double centerFrequency)
        {
            Tune(centerFrequency, LOMode.NonGated);
        }
        public override void Tune(double centerFrequency, LOMode loMode)
        {
            ArrayList segments = new ArrayList();
            SweepSegmentInfo segment = new SweepSegmentInfo();

            // Start / Stop Frequency
            segment.StartFreq = centerFrequency;
            segment.StopFreq = centerFrequency;
            segment.RequestedStartFreq = centerFrequency;
            segment.RequestedStopFreq = centerFrequency;

            segment.SweepTime = 0.0;

            segment.LOMode = loMode;

            // Find BreakIndex
            BandBreakInfo breakInfo;
            int breakIndex = 0;
            // Finds the first band-break entry, keyed "0" upward, that contains the frequency
            // inclusively, and throws when none does. An empty BandBreaks table leaves the index
            // at 0.
            while (breakIndex < this.BandBreaks.Count)
            {
                breakInfo = (BandBreakInfo)this.BandBreaks[breakIndex.ToString()];
                if ((breakInfo.Start <= centerFrequency) && (breakInfo.Stop >= centerFrequency))
                {
                    break;
                }

                if (this.BandBreaks.Count == ++breakIndex)
                {
                    throw (new Exception("VCOLiteBaseSynthesizer::Tune()"));
                }
            }
            segment.BandBreakIndex = breakIndex;

            // Actually do a preview/initfullsweep/tune
            segments.Add(segment);
            PreviewFullSweep(segments);

            SweepSegmentInfo[] segs = new SweepSegmentInfo[1];
            segs = (SweepSegmentInfo[])segments.ToArray(typeof(SweepSegmentInfo));

            PostPreviewFullSweep(segs);

            InitializeFullSweep(segs);
            // Unlike SetupSweep, Tune does not enable SSM afterwards.
            InitNewSweep(segs[0]);
        }

        public override void ResetStartCounter()
        {
            // Acts only when the start counter needs a reset. SSM is held in reset, the FracN
            // returns to segment 1, and the counter is cleared and strobed.
            if (StartCounterNeedsReset)
            {
                // Start counter is being used
                DisableSSM();
                if (m_FracN != null)
                {
                    m_FracN.SetSegment(1);
                }
                StartCountLatch.Set((ushort)0);
                StrobeLatch.Set((byte)(StrobeValues.Strobe_Start_Counter));

                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
            }
        }

        public override bool IsProgramable()
        {
            bool programable = false;
            if (m_BusCtrl != null)
            {
                // Programmable only with a JTAG-capable bus controller and a bound JTAG port
                // latch.
                programable = m_BusCtrl.JTAGcapable() && LoJTAGioPort.Bound;
            }
            return programable;
        }

        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                // The bus controller updates through the JTAG port; otherwise the base class
                // handles the update.
                m_BusCtrl.AssemblyUpdate(srcFile, LoJTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }

        public override int GetBandBreakIndex(SweepSegmentInfo segment, int breakCount)
        {
            // The break count is returned unchanged as the band break index.
            return breakCount;
        }

        public virtual void SaveSynthesizerState()
        {
            // A single static table is shared by all instances, so each save replaces the previous
            // one. The segments array is stored by reference.
            if (m_SynthesizerState == null)
            {
                m_SynthesizerState = new Hashtable();
            }
            else
            {
                m_SynthesizerState.Clear();
            }

            m_SynthesizerState.Add("SegmentsInfo", m_SegmentsInfo);
            m_SynthesizerState.Add("Moving2ndLOSelect", m_moving2ndLOSelect);
            m_SynthesizerState.Add("BandLock", BandLock);
            m_SynthesizerState.Add("LOBandLock", LOBandLock);
        }

        // Split a transition at every LO band edge it crosses
        protected virtual LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            // LO frequencies fall in four regions: below 4 GHz, 4 to 5.2 GHz, 5.2 to 7.5 GHz, and
            // 7.5 GHz and up. A transition that starts in the top region, or stays within one
            // region, gets a single segment.
            const double MidLOBandFreq = 5.2E9;
            const double UpperLOBandFreq = 7.5E9;
            double[] regionEdges = { InitialStartFreq, MidLOBandFreq, UpperLOBandFreq };
            ArrayList transitionList = new ArrayList();

            Func<double, int> regionOf = freq => (freq < InitialStartFreq) ? 0
                                              : (freq < MidLOBandFreq) ? 1
                                              : (freq < UpperLOBandFreq) ? 2
                                              : 3;

            int fromRegion = regionOf(loSegment.Stop.LOFreq);
            int toRegion = regionOf(nextLoSegment.Start.LOFreq);

            if ((fromRegion == 3) || (fromRegion == toRegion))
            {
                transitionList.Add(CalcTransitionSegment(loSegment, nextLoSegment, false));
            }
            else
            {
                double nextStartFreq = nextLoSegment.Start.LOFreq;
                double loStopFreq = loSegment.Stop.LOFreq;
                int region = fromRegion;
                while (region != toRegion)
                {
                    // The edge is crossed one region at a time. For example, going up from 4.5e9
                    // to 8e9 gives transitions to 5.2e9, to 7.5e9 and then to 8e9; going down from
                    // 6e9 to 3e9 passes 5.2e9 and then 4e9.
                    double edge = (toRegion > region) ? regionEdges[region] : regionEdges[region - 1];
                    // The two caller segments are edited in place so that CalcTransitionSegment
                    // sees the edge as its endpoint. Both edited values are restored below.
                    nextLoSegment.Start.LOFreq = edge;
                    transitionList.Add(CalcTransitionSegment(loSegment, nextLoSegment, false));
                    loSegment.Stop.LOFreq = edge;
                    region += (toRegion > region) ? 1 : -1;
                }
                nextLoSegment.Start.LOFreq = nextStartFreq;
                transitionList.Add(CalcTransitionSegment(loSegment, nextLoSegment, false));
                loSegment.Stop.LOFreq = loStopFreq;
            }
            return (LODataAcqSegment[])transitionList.ToArray(typeof(LODataAcqSegment));
        }

        protected virtual LODataAcqSegment GetTransitionSegment(double startFreq, double stopFreq, LODataAcqSegment fromLOSegment, int loBand, int loHarmonic, int vcoHarmonic)
        {
            // The band and harmonics are set after the subclass builds the segment, so these
            // values replace any it set.
            LODataAcqSegment transitionSegment = GetTransitionSegment(startFreq, stopFreq, fromLOSegment);
            transitionSegment.LOBand = loBand;
            transitionSegment.LOHarmonic = loHarmonic;
            transitionSegment.VCOHarmonic = vcoHarmonic;
            return transitionSegment;
        }

        protected virtual void SetupInitialTransitionSegment(ref LODataAcqSegment transitionLOSegment)
        {
            // The initial transition sweeps at 500e9 with automatic sync, no delays and no
            // LO-ready or error handling.
            transitionLOSegment.SweepRate = 500e9;
            transitionLOSegment.Sync = HADS.Sync.Auto;
            transitionLOSegment.ApplyDelayCompensation = true;
            transitionLOSegment.LOReadyEnable = false;
            transitionLOSegment.LOMode = LOMode.NonGated;
            transitionLOSegment.SegmentType = SegmentType.Transition;
            transitionLOSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
            transitionLOSegment.PostSweepDelay = 0;
            transitionLOSegment.SweepDelay = 0;
            transitionLOSegment.SkipIntSwpCount = 0;
        }

        protected override int FirstIndexForRFBand(int rfBand)
        {
            // Returns the lowest row index whose RF band matches, reading keys "0" up to Count -
            // 1, or -1 when no row matches.
            for (int index = 0; index < m_InternalHt.Count; index++)
            {
                Synthesizer.InternalTable table = (Synthesizer.InternalTable)m_InternalHt[index.ToString()];
                if (rfBand == table.RFBand)
                {
                    return index;
                }
            }
            return -1;
        }

        protected override int LastIndexForRFBand(int rfBand)
        {
            int lastIndex = -1;
            // Returns the highest matching row index, or -1 when no row matches.
            for (int index = 0; index < m_InternalHt.Count; index++)
            {
                Synthesizer.InternalTable table = (Synthesizer.InternalTable)m_InternalHt[index.ToString()];
                if (rfBand == table.RFBand)
                {
                    lastIndex = index;
                }
            }
            return lastIndex;
        }

        protected override Hashtable BandBreaksHt(double IFFreq)
        {
            // Returns null for an IF that exactly matches neither the narrow nor the wide value.
            Hashtable bandBreaks = null;
            if (NarrowBandIfFreq == IFFreq)
            {
                bandBreaks = sm_NarrowBandBreaksHt;
            }
            else if (WideBandIfFreq == IFFreq)
            {
                bandBreaks = sm_WideBandBreaksHt;
            }
            return bandBreaks;
        }

        protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
        {
            return index < GetMaxBandBasedOnOptions();
        }

        protected override double ExtraReachForOption()
        {
            return 0.0;
        }

        protected bool WaitForLock(double timeoutSeconds)
        {
            ushort cycleSlipStatus = 0;
            bool locked = false;
            int attempts = 0;
            // The number of polls is ceil(|timeout| / 200 µs): 0.9 ms gives 5 polls. A zero
            // timeout gives no polls, reports an unlock and returns false.
            int maxAttempts = (int)Math.Ceiling(Math.Abs(timeoutSeconds) / LockWaitPeriod);

            while (attempts++ < maxAttempts)
            {
                StatusMLCycleSlipLatch.Get(ref cycleSlipStatus);
                if (cycleSlipStatus == 0)
                {
                    locked = true;
                    break;
                }
                SystemTimer.Tarry(LockWaitPeriod);
            }

            if (!locked)
            {
                ReportUnlock();
            }
            return locked;
        }

        protected void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
        {
            fracNSweep.Start.Freq = loSegment.Start.FracNFreq;

            // Zero-span or tune bits hold at the stop settings. A swept segment is handled by
            // gating mode. Stepped adds a gate backup step. Any other mode throws.
            if (((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0) || ((loSegment.SweepMode & LOSweepMode.Tune) != 0))
            {
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
                fracNSweep.PreStart.NF = 0.0;
            }
            else if (loSegment.SweepMode == LOSweepMode.Swept)
            {
                if ((GateMethod == GateMethod.ManualGate) && !loSegment.HwAccListSweep)
                {
                    // With manual gating outside list sweep, the LO sweeps through the gate only
                    // when TG is off and the gate is long enough or video-gated. Otherwise it
                    // holds at the start with zero increment.
                    bool sweepThroughGate = !loSegment.TGState
                        && ((loSegment.GateLengthUISecs >= loSegment.ShortGateLengthSwitchPoint) || (loSegment.GateType == GateType.Video));
                    if (sweepThroughGate)
                    {
                        fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                        fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                        fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                    }
                    else
                    {
                        // Hold the LO at the start frequency
                        fracNSweep.Stop.Freq = loSegment.Start.FracNFreq;
                        fracNSweep.PostStop.Freq = loSegment.Start.FracNFreq;
                        fracNSweep.Increment.NF = 0.0;
                    }
                }
                else
                {
                    // Other swept cases stop acquisition at the data-acquisition stop and
                    // post-stop at the segment stop.
                    fracNSweep.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
                    fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                }
                fracNSweep.PreStart.NF = 0.0;
                fracNSweep.Step.NF = loSegment.GateBackupNFStep;
            }
            else if (loSegment.SweepMode == LOSweepMode.Stepped)
            {
                fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
                fracNSweep.Increment.SetNF(loSegment.NFIncrement);
                fracNSweep.Step.NF = loSegment.NFStep;
                fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
                fracNSweep.PreStart.NF = 0.0;
            }
            else
            {
                throw new Exception("Invalid sweep mode");
            }
        }

        protected void SynthFactorsRowChangedForNoLONulling(Hashtable ht, SynthCalFileChangedEventArgs e)
        {
            int index = e.Index;

            Synthesizer.InternalTable newInternalTable;

            string key = index.ToString();
            // An existing row is updated in place; a new index adds a row.
            if (ht.ContainsKey(key))
            {
                newInternalTable = (Synthesizer.InternalTable)ht[key];
            }
            else
            {
                newInternalTable = new Synthesizer.InternalTable();
                ht.Add(key, newInternalTable);
            }
            newInternalTable.Index = index;
            newInternalTable.LOHarmonic = e.Value.getLOHarmonic();
            newInternalTable.VCOHarmonic = e.Value.getVCOHarmonic();
            newInternalTable.LOBand = e.Value.getLOBand();
            if (SaveBandBreakAndVCOBandInSegment)
                newInternalTable.VCOBand = e.Value.getVCOBand();
            try
            {
                // If the RF band getter throws, the row keeps its previous RF band, which is 0 for
                // a new row.
                newInternalTable.RFBand = e.Value.getRFBand();
            }
            catch
            {
            }
            try
            {
                newInternalTable.MaxSweepRateSLN = e.Value.getMaximumSweepRateSLN();
            }
            catch
            {
                // Fall back to the default maximum sweep rate
                newInternalTable.MaxSweepRateSLN = 500e9;
            }
            try
            {
                newInternalTable.MaxSweepRateSLW = e.Value.getMaximumSweepRateSLW();
            }
            catch
            {
                // Fall back to the default maximum sweep rate
                newInternalTable.MaxSweepRateSLW = 500e9;

            }
            // Flags PreviewFullSweep to rebuild its factor array on its next run.
            m_newInternalTable = true;
        }

        protected void ResidualsFreqRowChanged(Hashtable ht, CalFileChangedEventArgs e)
        {
            string key = e.Index.ToString();
            double value = e.Value;
            // Each value is added or replaced under its row index, matching the keys that
            // AddFrequenciesAndSort reads.
            if (!ht.ContainsKey(key))
            {
                ht.Add(key, value);
            }
            else
            {
                ht[key] = value;
            }
        }

        protected void SynthInternalFactorsLOFreqRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChangedForNoLONulling(sm_SynthFactorsLOFreqHt, e);
        }

        // Each attenuator break uses three consecutive rows: start, stop and priority
        protected void TGAttenuatorBreaksRowChangedForNoTGNulling(Hashtable ht, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
            // Row 7, for example, goes to key "2" and sets Stop, since 7 % 3 is 1. The priority is
            // truncated to an integer.
            string key = (index / 3).ToString();
            AttenuatorBreakInfo breakInfo;
            if (!ht.ContainsKey(key))
            {
                breakInfo = new AttenuatorBreakInfo();
                ht.Add(key, breakInfo);
            }
            else
            {
                breakInfo = (AttenuatorBreakInfo)ht[key];
            }

            switch (index % 3)
            {
                case 0:
                    breakInfo.Start = value;
                    break;
                case 1:
                    breakInfo.Stop = value;
                    break;
                case 2:
                    breakInfo.Priority = (int)value;
                    break;
            }
        }

        protected void TGAttenuatorBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            TGAttenuatorBreaksRowChangedForNoTGNulling(sm_InternalTGAttenuatorBreaksHt, e);
        }

        protected void SynthInternalFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChangedForNoLONulling(sm_SynthFactorsHt, e);
        }

        protected enum LOGeneralControlValues
        {
            /// <summary>
            /// Several names share the values 0 and 1 because they describe different latch fields.
            /// SSM_State_Delay serves as a sleep in milliseconds, and UnlockTimerCountInit is all
            /// ones in 24 bits.
            /// </summary>
            SSM_Enabled = 0,
            SSM_Reset = 1,
            INT_SWP_DirectControl_Enable = 1,
            INT_SWP_SSM = 0,
            FastLock_DirectControl = 1,
            FastLock_SSM = 0,
            Presto_Enabled = 0,
            Presto_Reset = 1,
            LOGateMode = 1,
            NonGateMode = 0,
            SegmentModeNotZeroSpan = 0,
            SegmentModeZeroSpan = 1,
            SyncModeAuto = 0,
            SyncModeSync = 1,
            SyncModeDitherReset = 2,
            SyncModeIntSwp = 3,
            SSM_State_Delay = 10,
            CycleSlipTimerCountInit = 5000,
            UnlockTimerCountInit = 16777215,
            DitherOrder3 = 7
        }

        protected enum ADCValues
        {
            ADCCountRange = 4096        // 12 bit adc
        }

        protected class StrobeValues
        {
            /// <summary>
            /// One bit per strobe action. Init uses the SCL/SCD latch strobe, and the start-counter
            /// strobe begins the lock search.
            /// </summary>
            public const byte Strobe_SCL_RAM_Write = 0x01;
            public const byte Strobe_SCL_RAM_Read = 0x02;
            public const byte Strobe_SCL_SCD_Latch = 0x04;
            public const byte Strobe_Start_Counter = 0x08;
        }

        protected class LockAngleControl
        {
            public ushort DacValue;
            public byte PowerDownMode;

            public ushort LatchValue
            {
                get
                {
                    // The DAC uses the low 12 bits and the power-down mode bits 12 and 13: DAC
                    // 0x800 with mode 1 gives 0x1800.
                    return (ushort)((DacValue & 0xfff) | ((PowerDownMode & 0x03) << 12));
                }
            }
        }

        protected class SegmentControl
        {
            public byte LastSegment;        // Last segment, 0 => more segments follow
            public byte LOGateEnable;
            public byte ZeroSpan;
            public byte SyncMode;
            public byte SetSampHold;
            public byte ErrorMode;
            public byte IntSwpSkipEnable;
            public byte LOReadyEnable;
            public byte FastLockEnable;
            public byte GatedSwpstatusEnable;
            public byte DitherResetEnable;  //set to TRUE when B5 (SyncMode)==2);
            public byte ExtendLOReady;
            public byte StopFreqHold;
            public byte GateStepEnable;

            public uint LatchValue
            {
                get
                {
                    // Each field is one bit except SyncMode, which takes bits 3 and 4. For
                    // example, SyncMode 2 with DitherResetEnable 1 gives 0x10 | 0x800 = 0x810.
                    return (uint)(((LastSegment & 0x01))
                                 | ((LOGateEnable & 0x01) << 1)
                                 | ((ZeroSpan & 0x01) << 2)
                                 | ((SyncMode & 0x03) << 3)
                                 | ((SetSampHold & 0x01) << 5)
                                 | ((ErrorMode & 0x01) << 6)
                                 | ((IntSwpSkipEnable & 0x01) << 7)
                                 | ((LOReadyEnable & 0x01) << 8)
                                 | ((FastLockEnable & 0x01) << 9)
                                 | ((GatedSwpstatusEnable & 0x01) << 10)
                                 | ((DitherResetEnable & 0x01) << 11)
                                 | ((ExtendLOReady & 0x01) << 12)
                                 | ((StopFreqHold & 0x01) << 13)
                                 | ((GateStepEnable & 0x01) << 14));
                }
            }
        };

        protected class LOInterrupts
        {
            /// <summary>
            /// Bit 0 is the SRQ enable, not an event. The 0xFE masks used above equal
            /// MaskRefIntBits and drop it.
            /// </summary>
            public const ushort SRQEnable = 0x0001;
            public const ushort LockErrorTrue = 0x0002;
            public const ushort LOReadyTrue = 0x0004;
            public const ushort FailToLockErrorTrue = 0x0008;
            public const ushort DCM50MHzPSError = 0x0010;
            public const ushort DCM10MHzX5Error = 0x0020;
            public const ushort RelockTrue = 0x0040;
            public const ushort CycleSlipTrue = 0x0080;
            public const ushort MaskRefIntBits = 0x00fe;
        }

        protected class LOControl
        {
            public byte SSMMode;
            public byte INT_SWP_DC_Enable;
            public byte INT_SWP_DC_Value;
            public byte LoadCountersDC;
            public byte FastLockDC;
            public byte PrestoReset;

            public ushort LatchValue
            {
                get
                {
                    // Six single-bit fields in bits 0 to 5. Init's reset setup produces 0x21.
                    ushort value = (ushort)((SSMMode & 0x01)
                                          | ((INT_SWP_DC_Enable & 0x01) << 1)
                                          | ((INT_SWP_DC_Value & 0x01) << 2)
                                          | ((LoadCountersDC & 0x01) << 3)
                                          | ((FastLockDC & 0x01) << 4)
                                          | ((PrestoReset & 0x01) << 5));
                    return value;
                }
            }
        }

        protected class LoopControl
        {
            public byte VcoFilterBand;
            public byte LoopGain;
            public byte LoopBandWidth;
            public uint LatchValue
            {
                get
                {
                    // The filter band takes 7 bits, the gain 7 bits at 7 to 13, and the bandwidth
                    // select bit 14. For example, band 5, gain 3 and bandwidth 1 give 0x4185.
                    return (uint)((VcoFilterBand & 0x7f) | ((LoopGain & 0x7f) << 7) | ((LoopBandWidth & 0x01) << 14));
                }
            }
        }
    }

}
