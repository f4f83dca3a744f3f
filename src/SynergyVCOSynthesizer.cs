/*
 * Drives a VCO-based local-oscillator synthesizer: it turns sweep requests into band-break arrays,
 * per-segment latch rows and a fractional-N sweep, and picks the loop filter, loop gain and
 * second-LO frequency for each segment. CalculateCapability stores the band-break arrays that
 * MapLOBandToHarmonicBand and GetBandBreakByCenterFreqForInternalTG read, so it must run first.
 * Calibration-file handlers are attached by the first instance to claim
 * sm_DataTableEventsConnecter, and they fill static hashtables that every instance shares.
 * InitializeFreqInLOSpurAndRFResidualResponse turns those tables into per-band frequency lists,
 * which GetSecondLOFreq and GetCurrentSegmentFreqArrOfMoving2ndLO check against each segment.
 * ProgramLOController writes one latch row per segment, then starts the frac-N sweep and waits for
 * lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Supplies the hardware-specific parts of VCOLiteBaseSynthesizer: fixed band tables,
    /// per-segment latch programming, retrace splitting and band-lock index arithmetic. Instances
    /// share static calibration hashtables and handler references, so the object that bound the
    /// tables must also be the one that unbinds them.
    /// </summary>
    public class SynergyVCOSynthesizer : VCOLiteBaseSynthesizer
    {
        /// <summary>
        /// Same value that the NarrowBandIfFreq property returns as a literal; changing one does
        /// not change the other.
        /// </summary>
        private const double SynergyNarrowBandIFreq = 322500000.0;
        private const double SynergyWideBandIFreq = 250000000.0;
        /// <summary>
        /// Reference frequency passed to every DualLoopLOFracNSweepInfo built in
        /// ProgramLOController; InitialReferenceFrequency returns the same number as a separate
        /// literal.
        /// </summary>
        private const double InitialRefFreq = 50000000.0;
        /// <summary>
        /// Width passed to FreqToFreqBandWidthOfMoving2ndLO for each LO spur frequency, in any
        /// segment.
        /// </summary>
        private const double m_Move2ndLOWidth_InLOSpur = 1e6;
        /// <summary>
        /// Width used for RF residual responses in every segment except segment 1.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFResidualResp = 2e6;
        /// <summary>
        /// Wider residual width used only when the segment index is 1, in place of the 2 MHz value
        /// above.
        /// </summary>
        private const double m_Move2ndLOWidth_In1651M = 3.5e6;
        /// <summary>
        /// Returned by GetMaxBandBasedOnOptions when option 503 or 504 is present but 507 is not.
        /// </summary>
        private const int SynergyVCOBandNumber_Option503 = 3;
        /// <summary>
        /// Returned when option 507 is present, and also when none of 503, 504 or 507 is.
        /// </summary>
        private const int SynergyVCOBandNumber_Option507 = 9;

        /// <summary>
        /// Bound to hardware in Bind, except in PredictSettings instances, and set to 1 or 0 in
        /// ProgramLOController according to InternalTGState.
        /// </summary>
        public ManagedLatch TGDelayCtrLatch;

        /// <summary>
        /// Each handler reference is kept in a static field so UnbindTables can detach the very
        /// delegate instance that BindTables attached; a new delegate would not match and -= would
        /// leave the old one attached.
        /// </summary>
        private static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks;
        private static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;
        private static BasicCalFile.ItemChangedEventHandler sm_SweptResidualsFreq;
        private static BasicCalFile.ItemChangedEventHandler sm_FftResidualsFreq;
        private static BasicCalFile.ItemChangedEventHandler sm_AlterableSweptResidualsFreq;
        private static BasicCalFile.ItemChangedEventHandler sm_AlterableFftResidualsFreq;
        private static BasicCalFile.ItemChangedEventHandler sm_InternalTgAttenuatorBreaks;
        /// <summary>
        /// The two SynthCalFile handlers use that class's own delegate type rather than the
        /// BasicCalFile one.
        /// </summary>
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;
        private static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq;

        /// <summary>
        /// Residual frequency tables filled by the residual row-changed handlers and read by
        /// InitializeFreqInLOSpurAndRFResidualResponse. Being static, they are shared by every
        /// instance and survive instance disposal.
        /// </summary>
        private static Hashtable sm_SweptResidualsFreqHt;
        private static Hashtable sm_FftResidualsFreqHt;
        /// <summary>
        /// The alterable tables are merged behind the fixed ones at initialization, so their keys
        /// must run "0" to Count-1 as MergeAlterableResiduals expects.
        /// </summary>
        private static Hashtable sm_AlterableSweptResidualsFreqHt;
        private static Hashtable sm_AlterableFftResidualsFreqHt;

        /// <summary>
        /// Creates the shared tables lazily: the first instance allocates them and later instances
        /// reuse the same objects, so rows loaded earlier by the handlers stay visible to new
        /// instances.
        /// </summary>
        public SynergyVCOSynthesizer()
        {
            // RemoveNull means the second LO is never moved: GetSecondLOFreq returns its default
            // and GetBandBreakByCenterFreqForInternalTG searches m_BandBreakArr instead of the
            // extended array.
            m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveNull;
            // Stays null until Bind resolves it, and PredictSettings instances never resolve it.
            m_AifSignalRoute = null;

            if (sm_SweptResidualsFreqHt == null)
            {
                sm_SweptResidualsFreqHt = new Hashtable();
            }
            if (sm_FftResidualsFreqHt == null)
            {
                sm_FftResidualsFreqHt = new Hashtable();
            }
            if (sm_AlterableSweptResidualsFreqHt == null)
            {
                sm_AlterableSweptResidualsFreqHt = new Hashtable();
            }
            if (sm_AlterableFftResidualsFreqHt == null)
            {
                sm_AlterableFftResidualsFreqHt = new Hashtable();
            }

            // SaveSynthesizerState adds to this table with Hashtable.Add, so it has to exist
            // before the first save.
            if (m_SynthesizerState == null)
            {
                m_SynthesizerState = new Hashtable();
            }
            if (sm_InternalTGAttenuatorBreaksHt == null)
            {
                sm_InternalTGAttenuatorBreaksHt = new Hashtable();
            }

            // Three capability strings overwrite the first three entries of m_Capabilities; the
            // array itself comes from the base class and must have room for them.
            m_Capabilities[0] = "SynergyVCO_PN1";
            m_Capabilities[1] = "FixedTuned,Swept";
            m_Capabilities[2] = "SLW";
        }

        #region VCOLiteBaseSynthesizer Abstract Member Implementation

        /// <summary>
        /// The IF frequency used in NarrowBand mode.
        /// </summary>
        protected override double NarrowBandIfFreq { get { return 322500000.0; } }

        /// <summary>
        /// The IF frequency used in WideBand mode.
        /// </summary>
        protected override double WideBandIfFreq { get { return 250000000.0; } }

        /// <summary>
        /// The frequency of the reference used by the VCOLite.
        /// </summary>
        protected override double InitialReferenceFrequency { get { return 50000000.0; } }

        /// <summary>
        /// Binds to hardware devices, call-backs etc. 
        /// </summary>
        /// <param name="hwMgr"> In post W3 APP approach, current HW Manager is passed as parameter.This becomes handy in
        /// storing/retrieving active LO instance.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first so that the name check below sees a set Name and the
            // shared latches are already bound.
            base.Bind(hwMgr);
            // Instances whose Name contains "PredictSettings" only compute settings; they bind
            // none of the hardware below, so TGDelayCtrLatch stays unbound and m_AifSignalRoute
            // stays null for them.
            if (Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }
            TGDelayCtrLatch.Bind(hwMgr);
            // The "as" cast yields null when the hardware entry is missing or has another type,
            // leaving m_AifSignalRoute null instead of throwing.
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteLite;
        }

        /// <summary>
        /// Saves the base synthesizer state and additionally the TGState.
        /// </summary>
        public override void SaveSynthesizerState()
        {
            // The base saves its own keys first. Hashtable.Add throws ArgumentException when
            // "TGState" is already present, so a second save works only if the table was cleared
            // in between.
            base.SaveSynthesizerState();
            // Stored as a boxed bool; RecallSynthesizerState unboxes it with a (bool) cast, which
            // requires exactly that type.
            m_SynthesizerState.Add("TGState", TGState);
        }

        /// <summary>
        /// Recalls these previously saved fields of VCOSynthesizer Lite:
        /// - LOBandLock
        /// - BandLock
        /// - TGState
        /// - Moving2ndLOSelect
        /// - SegmentsInfo
        /// </summary>
        public void RecallSynthesizerState()
        {
            // An empty or missing state table leaves every field unchanged. Each key is restored
            // only if present, so a partial save restores only part of the state.
            if (m_SynthesizerState != null && m_SynthesizerState.Count != 0)
            {
                // Unboxing casts need the stored object to be exactly int, bool or
                // Moving2ndLOSelectEnum; a value stored with any other type throws
                // InvalidCastException here.
                if (m_SynthesizerState.ContainsKey("LOBandLock")) LOBandLock = (int)m_SynthesizerState["LOBandLock"];
                if (m_SynthesizerState.ContainsKey("BandLock")) BandLock = (int)m_SynthesizerState["BandLock"];
                if (m_SynthesizerState.ContainsKey("TGState")) TGState = (bool)m_SynthesizerState["TGState"];
                if (m_SynthesizerState.ContainsKey("Moving2ndLOSelect")) m_moving2ndLOSelect = (Moving2ndLOSelectEnum)m_SynthesizerState["Moving2ndLOSelect"];

                // Restoring segments reprograms the sweep: the full segment list is initialized
                // before the first segment starts a new sweep, and single-sweep mode is enabled
                // last.
                if (m_SynthesizerState.ContainsKey("SegmentsInfo"))
                {
                    // The "as" cast gives null for any other stored type; the calls below then
                    // receive null.
                    m_SegmentsInfo = m_SynthesizerState["SegmentsInfo"] as SweepSegmentInfo[];
                    InitializeFullSweep(m_SegmentsInfo);
                    // Indexes element 0, so the saved array must hold at least one segment.
                    InitNewSweep(m_SegmentsInfo[0]);
                    EnableSSM();
                }
            }
        }

        /// <summary>
        /// Calculates the harmonic bands for given conditions of LOMode and PreampMode.
        /// </summary>
        /// <param name="mode">Current LOMode</param>
        /// <param name="preamp">Current PreampMode</param>
        /// <returns>An array containing the band frequency information.</returns>
        public override double[] CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            // Three stages build the result: the base band breaks, extra breaks for the moving
            // second LO, then extra breaks for the tracking generator. Both the first and the
            // final arrays are kept in fields because later lookups read each of them.
            m_BandBreakArr = base.CalculateCapability(mode, preamp);

            double[] tempArr = CalculateAdditionalBreakForMoving2ndLO(m_BandBreakArr);
            // The final, most finely split array is what callers receive and what
            // MapLOBandToHarmonicBand indexes into.
            m_BandBreakArrForLOSpurAndRFResidResp = CalculateCapabilityForTG(tempArr);
            
            return m_BandBreakArrForLOSpurAndRFResidResp;
        }

        /// <summary>
        /// Maps a bandbreak index that is passed in to one of the Synergy bands.
        /// The bandbreak index is the element postion in the bandbreaked frequency
        /// array generated by the CalculateCapability call.
        /// </summary>
        /// <param name="bandBreakIndex">Index of the bandbreak in the array that was
        /// generated by the previous call to the CalculateCapability method.</param>
        /// <returns>A number from 0 to 6 that represents a Synergy band, or -1.</returns>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            // Reads elements bandBreakIndex and bandBreakIndex + 1 of the array stored by the last
            // CalculateCapability, so the index must be below its Length - 1; AdjustBandBreakIndex
            // turns that sub-range back into an index of the RF band layout.
            bandBreakIndex = AdjustBandBreakIndex(m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex],
                                                  m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex + 1], bandBreakIndex);

            // After adjustment only indices 0 through 8 are accepted, matching the nine bands of
            // GetInitialBandBreakArrays; anything else throws.
            if (bandBreakIndex < 0 || bandBreakIndex > 8)
            {
                throw new System.Exception(string.Format("SynergyVCOSynthesizer::MapLOBandToHarmonicBand(): Invalid bandBreakIndex = {0}", bandBreakIndex));
            }

            int Band = 0;
            // A BandLock of -1 means no lock, so the band follows the adjusted index; otherwise
            // the locked band is returned whatever index was passed.
            if (BandLock == -1)
            {
                if (bandBreakIndex < 0)
                {
                    Band = -1;
                }
                else
                {
                    // This part of function is used to map the given 'bandBreakIndex'
                    // to the band breaks for RF.
                    //(m_BandBreakArr or other internal breaks are not used here)
                    if (bandBreakIndex <= 2)
                    {
                        // Indices 0, 1 and 2 all map to band 0; from index 3 on the band is the
                        // index minus 2. For example index 5 maps to band 3 and index 8 to band 6.
                        Band = 0;
                    }
                    else if (bandBreakIndex <= 8) //Synergy has 7 RF bands
                    {
                        Band = bandBreakIndex - 2;
                    }
                    else
                    {
                        Band = -1;
                    }
                }
            }
            else
            {
                // A locked band outside 0 through 6 yields -1 rather than an exception.
                if (BandLock < 0 || BandLock > 6) //Synergy has 7 RF bands
                {
                    Band = -1;
                }
                else
                {
                    Band = BandLock;
                }
            }
            return Band;
        }

        /// <summary>
        /// Finds the interval of the band-break array that holds centerFrequency, with each
        /// interval closed at its start and open at its stop. With breaks {1780e6, 3080e6, 3800e6},
        /// 3.5e9 returns 1 and 3.08e9 also returns 1. A frequency below the first break or at or
        /// above the last one returns 0, the same as a match in the first interval.
        /// </summary>
        public override int GetBandBreakByCenterFreqForInternalTG(double centerFrequency)
        {
            int tgBandIndex = 0;
            // With a moving second LO active the extended array from CalculateCapability is
            // searched; with RemoveNull the base array is, so the same frequency can yield
            // different indices in the two modes.
            if (m_moving2ndLOSelect != Moving2ndLOSelectEnum.RemoveNull)
            {
                for (int i = 0; i < m_BandBreakArrForLOSpurAndRFResidResp.Length - 1; i++)
                {
                    double startFreq = m_BandBreakArrForLOSpurAndRFResidResp[i];
                    double stopFreq = m_BandBreakArrForLOSpurAndRFResidResp[i + 1];
                    if (centerFrequency >= startFreq && centerFrequency < stopFreq)
                    {
                        tgBandIndex = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_BandBreakArr.Length - 1; i++)
                {
                    double startFreq = m_BandBreakArr[i];
                    double stopFreq = m_BandBreakArr[i + 1];
                    if (centerFrequency >= startFreq && centerFrequency < stopFreq)
                    {
                        tgBandIndex = i;
                        break;
                    }
                }
            }
            return tgBandIndex;
        }

        /// <summary>
        /// Picks the loop-gain code from the VCO frequencies at the segment's data-acquisition
        /// start and stop. Data segments use the midpoint, while retrace and transition segments
        /// require both endpoints to fall inside one range.
        /// </summary>
        protected int LoopGain(LODataAcqSegment loSegment)
        {
            ushort gain = 0;

            // create the synth freq information for the start and stop frequencies
            SynergySynthLOFreqInfo start = new SynergySynthLOFreqInfo(loSegment);
            start.Freq = loSegment.DataAcqStart.Freq;
            double startVCOFreq = start.VCOFreq;

            SynergySynthLOFreqInfo stop = new SynergySynthLOFreqInfo(loSegment);
            stop.Freq = loSegment.DataAcqStop.Freq;
            double stopVCOFreq = stop.VCOFreq;

            // Midpoint of start and stop: a segment from 2.00e9 to 2.10e9 gives 2.05e9, which
            // falls in the 2.050e9 to 2.120e9 range and selects VCOLoopGainSegment3_Ctrl.
            double vcoFreq = (startVCOFreq + ((stopVCOFreq - startVCOFreq) / 2.0));

            // Data segments use half-open ranges that run contiguously from below 1.94e9 up to
            // 3.9e9; a midpoint at or above 3.9e9 throws.
            if (loSegment.SegmentType == SegmentType.Data)
            {
                if (vcoFreq < 1.94e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment0_Ctrl;
                }
                else if (vcoFreq >= 1.94e9 && vcoFreq < 1.984e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment1_Ctrl;
                }
                else if (vcoFreq >= 1.984e9 && vcoFreq < 2.050e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment2_Ctrl;
                }
                else if (vcoFreq >= 2.050e9 && vcoFreq < 2.120e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment3_Ctrl;
                }
                else if (vcoFreq >= 2.120e9 && vcoFreq < 2.180e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment4_Ctrl;
                }
                else if (vcoFreq >= 2.180e9 && vcoFreq < 2.25e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment5_Ctrl;
                }
                else if (vcoFreq >= 2.25e9 && vcoFreq < 2.34e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment6_Ctrl;
                }
                else if (vcoFreq >= 2.34e9 && vcoFreq < 2.42e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment7_Ctrl;
                }
                else if (vcoFreq >= 2.42e9 && vcoFreq < 2.51e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment8_Ctrl;
                }
                else if (vcoFreq >= 2.51e9 && vcoFreq < 2.6e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment9_Ctrl;
                }
                else if (vcoFreq >= 2.6e9 && vcoFreq < 2.840e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment10_Ctrl;
                }
                else if (vcoFreq >= 2.840e9 && vcoFreq < 3.3e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment11_Ctrl;
                }
                else if (vcoFreq >= 3.300e9 && vcoFreq < 3.9e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment12_Ctrl;
                }
                else
                {
                    throw new System.Exception(string.Format("LoopGain(): Invalid VCOFreq = {0}", vcoFreq));
                }
            }
            else if (loSegment.SegmentType == SegmentType.Retrace ||
                     loSegment.SegmentType == SegmentType.Transition)
            {

                // Ranges are closed at both ends, so an endpoint at exactly 2.0e9 passes the first
                // test, which is checked first. When the endpoints straddle ranges, or lie above
                // SweptMinYTOLOFreq, no branch matches and the gain stays 0.
                if (startVCOFreq >= 1.9e9 && startVCOFreq <= 2.0e9 && stopVCOFreq >= 1.9e9 && stopVCOFreq <= 2.0e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment13_Ctrl;
                }
                else if (startVCOFreq >= 2.0e9 && startVCOFreq <= 2.6e9 && stopVCOFreq >= 2.0e9 && stopVCOFreq <= 2.6e9)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment14_Ctrl;
                }
                else if (startVCOFreq >= 2.6e9 && startVCOFreq <= SweptMinYTOLOFreq && stopVCOFreq >= 2.6e9 &&
                         stopVCOFreq <= SweptMinYTOLOFreq)
                {
                    gain = (ushort)LOControlValues.VCOLoopGainSegment15_Ctrl;
                }
            }

            // Any other segment type also returns 0.
            return gain;
        }

        /// <summary>
        /// Does the work to setup the LO Controller.
        /// </summary>
        /// <param name="loSegments">The LO Segments to program.</param>
        protected override void ProgramLOController(LODataAcqSegment[] loSegments)
        {
            // Programs the list latches with one row per segment and then starts the sweep. The
            // order matters: single-sweep mode is disabled and the table opened before rows are
            // written, each row is strobed in after its latches are set, and the frac-N sweep is
            // started before the lock wait and full-sweep initialization.
            LOMode loMode = LOMode.SASweep;
            SegmentControl sc;

            // One frac-N record per segment; element 0 sets up the first sweep and the whole array
            // is handed to InitializeFullSweep at the end.
            FracNSweepInfo[] fracNSweepInfo = new DualLoopLOFracNSweepInfo[loSegments.Length];

            // there can be many segments, but we will only use 1 Sigma Delta Order.
            int dither = 0;

            // disable single sweep mode before setting the sweep list.
            DisableSSM();

            // Sets the start count to 0 before the first row is written; it is set to 0 again
            // after the last row.
            StartCountLatch.Set((ushort)0);

            // DataModelInfo enable list latch data
            StrobeLatch.Set((byte)8);

            // Only GateMethod.LO sets the gate bit; it is written into a row only when the segment
            // is not a hardware-accelerated list sweep.
            uint gateLOEnable;

            if (GateMethod == GateMethod.LO)
            {
                gateLOEnable = 0x01;
            }
            else
            {
                gateLOEnable = 0x00;
            }

            // The delay-control latch is set once for the whole list from InternalTGState, not per
            // segment.
            if (InternalTGState)
            {
                TGDelayCtrLatch.Set((ushort)1);
            }
            else
            {
                TGDelayCtrLatch.Set((ushort)0);
            }

            // Each pass sets the per-segment latches and then strobes them into the next row of
            // the list table, so every latch value must be written before the strobes at the end
            // of the loop body.
            for (int s = 0; s < loSegments.Length; s++)
            {
                //build the segment control
                sc = new SegmentControl();

                LODataAcqSegment segment = loSegments[s];

                loMode = segment.LOMode;

                // Every segment gets its own record built from the 50 MHz reference and filled
                // from the segment by ProgramFracNSweepInfo.
                fracNSweepInfo[s] = new DualLoopLOFracNSweepInfo(InitialRefFreq);

                // update the frac-n latches
                ProgramFracNSweepInfo(fracNSweepInfo[s], segment);

                // setup the gateLOEnable bit
                if (!segment.HwAccListSweep)
                {
                    sc.LOGateEnable = (byte)gateLOEnable;
                }

                // The sweep and measure modes currently yield the same InitFullSweepDelay; any
                // other LO mode throws before anything of this segment is written.
                double delay;
                if (loMode == LOMode.SASweep || LOMode.SASweepHiSpeed == loMode)
                {
                    delay = InitFullSweepDelay;
                }
                else if (LOMode.Measure == loMode || LOMode.MeasureHiSpeed == loMode)
                {
                    delay = InitFullSweepDelay;
                }
                else
                    throw new System.Exception("Invalid LO Mode");

                // Converts the delay into 100 ns ticks: a delay of 1 ms becomes 10000 counts.
                CycleSlipTimerCountLatch.Set((int)(delay / 1e-7));

                // Filter band, loop bandwidth and loop gain are derived from this segment;
                // LoopControlBand throws for an LO band outside 0 through 3.
                LoVcoBandsFilterSwitchLatch.Set(LoopControlBand(segment));
                LoSLW_SLN_LoopBWSelectLatch.Set(LoopControlBandWidth(segment));
                LoLoopGainControlLatch.Set(LoopGain(segment));

                // setup the dither
                if (segment.SegmentType == SegmentType.Data)
                {
                    // The order is taken from m_SigmaDeltaOrder whenever any segment is a data
                    // segment; with no data segment the dither stays 0 and is written as 0 after
                    // the loop.
                    dither = m_SigmaDeltaOrder;
                }
                // setup the skip flag, which is used both for ZeroSpan and Transition
                if (segment.SkipIntSwpCount != 0)
                {
                    // A nonzero SkipIntSwpCount sets the skip flag for any segment type.
                    sc.IntSwpSkipEnable = 1;
                }

                // setup the post sweep delay latch
                PostSweepDelayCounterLatch.Set(segment.PostSweepDelay);

                // setup the Step Strobe Delay latch
                StepStrobeCountLatch.Set((byte)segment.StepStrobeCount);

                // Cleared for every segment; only the edge-gated tracking-generator case below
                // sets it.
                sc.GateStepEnable = 0;

                // Tune is tested before ZeroSpan, so a mode with both flags takes the Tune branch.
                // Swept needs an exact match, and any other value throws.
                if ((segment.SweepMode & LOSweepMode.Tune) != 0)
                {
                    sc.ZeroSpan = 1;
                    if (!segment.HwAccListSweep)
                    {
                        sc.StopFreqHold = 1;
                    }
                }
                else if ((segment.SweepMode & LOSweepMode.ZeroSpan) != 0)
                {
                    sc.ZeroSpan = 1;
                }
                else if (segment.SweepMode == LOSweepMode.Swept)
                {
                    // The two holds below apply only to LO-gated, edge-gated segments that are not
                    // hardware-accelerated list sweeps: a tracking-generator segment also enables
                    // gate stepping, and a gate shorter than ShortGateLengthSwitchPoint only sets
                    // the holds.
                    if (GateMethod == GateMethod.LO &&
                        segment.GateType == GateType.Edge &&
                        !segment.HwAccListSweep)
                    {
                        if (segment.TGState)
                        {
                            sc.ZeroSpan = 1; //RefPointHold
                            sc.StopFreqHold = 1; //OffsetFreqHold
                            sc.GateStepEnable = 1;
                        }

                        if (segment.GateLengthUISecs < segment.ShortGateLengthSwitchPoint)
                        {
                            sc.ZeroSpan = 1;
                            sc.StopFreqHold = 1;
                        }
                    }
                }
                else
                {
                    throw new Exception("SynergySynthesizer::ProgramLOController: Invalid sweep mode");
                }

                // setup the last segment flag
                if (s >= loSegments.Length - 1)
                {
                    // Only the final segment of the array is flagged as the last one.
                    sc.LastSegment = 1;
                }

                // setup the List latch Sync enable
                if (segment.Sync == HADS.Sync.None)
                {
                    // Any sync setting other than None writes 3; the kind of sync does not change
                    // the value.
                    sc.SyncMode = 0;
                }
                else
                {
                    sc.SyncMode = 3;
                }

                // Sets the hold flag for every LO-gated segment that is not a list sweep, whatever
                // its sweep mode.
                if (GateMethod == GateMethod.LO && !segment.HwAccListSweep)
                {
                    sc.StopFreqHold = 1; //OffsetFreqHold
                }

                if (segment.LOReadyEnable)
                {
                    sc.LOReadyEnable = 1;
                }

                if (segment.LOSegmentErrorMode == LOSegmentErrorMode.LockError)
                {
                    sc.ErrorMode = 1;
                }

                if (segment.DitherResetEnable)
                {
                    sc.DitherResetEnable = 1;
                }

                if (segment.ExtendLOReady)
                {
                    sc.ExtendLOReady = 1;
                }

                if (segment.FastLockEnable)
                {
                    sc.FastLockEnable = 1;
                }

                // setup the List latch segment control
                SegmentControlLatch.Set(sc.LatchValue);

                // setup the load timer latch
                LoadTimerCountLatch.Set((ushort)System.Math.Ceiling(segment.LoadTimer * 50e6));

                // In sweep-accuracy mode, zero-span and tune segments that are not list sweeps get
                // a sweep delay of at least the initial delay in 100 ns ticks; a larger existing
                // value is kept.
                if (SweepAccuracyMode)
                {
                    if (!segment.HwAccListSweep)
                    {
                        // Synergy always load settling.
                        if (((segment.SweepMode & LOSweepMode.ZeroSpan) != 0) ||
                            ((segment.SweepMode & LOSweepMode.Tune) != 0))
                        {
                            uint inittialLoadTimerInTicks =
                                    (uint)(delay / 1e-7);
                            if (inittialLoadTimerInTicks > segment.SweepDelay)
                            {
                                // Writes back into the caller's segment object, so the raised
                                // delay persists after this method.
                                segment.SweepDelay = inittialLoadTimerInTicks;
                            }
                        }
                    }
                }

                // setup the sweep delay latch
                SweepDelayCounterLatch.Set(segment.SweepDelay);

                // DataModelInfo build the new List latch table
                StrobeLatch.Set((byte)4);

                // Strobe 4 and then 1 close each row; they come after every per-segment latch
                // write.
                StrobeLatch.Set((byte)1);
            }

            // setup the Sigma Delta Order
            if (m_FracN != null)
            {
                // Dither applies to the whole list, so it is set once after all rows are written.
                m_FracN.DitherRun = dither;
            }

            // After the rows, the start count is cleared again and the table is updated and then
            // instantiated, in that order.
            StartCountLatch.Set((ushort)0);

            // DataModelInfo update the List latch data
            StrobeLatch.Set((byte)8);

            // DataModelInfo instantiate the List latches
            StrobeLatch.Set((byte)2);

            if (m_FracN != null)
            {
                // The frac-N sweep starts from the first segment's record; the loSegments array is
                // assumed non-empty here.
                m_FracN.SetupSweep(fracNSweepInfo[0]);
            }

            // Waits up to 2.0 for lock. On failure it throws unless SuppressUnlockReporting is
            // set, in which case the full-sweep setup still runs.
            if (!WaitForLock(2.0))
            {
                if (!SuppressUnlockReporting)
                    throw new System.Exception("LO Unlock");
            }

            // Initialize Full Sweep
            if (m_FracN != null)
            {
                m_FracN.InitializeFullSweep(fracNSweepInfo);
            }
        }

        #endregion

        #region VCOLiteBaseSynthesizer Virtual Member Implementation

        /// <summary>
        /// Gets the synthesizer's initial band break array.
        /// </summary>
        /// <returns>Array of initial band break values.</returns>
        protected override double[] GetInitialBandBreakArrays()
        {
            // Hard coded Synergy band conditions.
            // Bands: LO, 1, 2, 3, 4, 5, 6, 7, 8, BAND_BREAK_MAX
            List<double> bandBreakArray = new List<double> {
                                                            -80e6,
                                                            1080e6,
                                                            1780e6,
                                                            3080e6, 
                                                            3800e6, 
                                                            4550e6, 
                                                            5300e6, 
                                                            6050e6, 
                                                            6800e6, 
                                                            7580e6
                                                            };
            // Ten break values define nine adjacent bands (the LO band plus bands 1 to 8);
            // MapLOBandToHarmonicBand rejects indices above 8 for the same reason. The first break
            // is negative.
            return bandBreakArray.ToArray();
        }

        /// <summary>
        /// Bind Data tables and event handlers.
        /// </summary>
        protected override void BindTables()
        {
            //only the first PLG_Synergy to successfully bind table events will do so.
            if (sm_DataTableEventsConnecter == null)
            {
                // Claims the static connector before attaching, so later instances skip the whole
                // block and each calibration file gets these handlers at most once. Only the
                // instance stored here detaches them in UnbindTables.
                sm_DataTableEventsConnecter = this;

                // A missing calibration file, or one of another class, makes the cast yield null
                // and that handler is skipped while the others are still attached.
                BasicCalFile tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCONarrowIFBandBreaks") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    // The assignment inside += stores the same delegate in the static field that
                    // is attached, so UnbindTables can later detach it.
                    tempBasicCalFile.ItemChanged += (sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged));
                }
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOWideIFBandBreaks") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_WideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideBandBreaksRowChanged));
                }
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthBandBreaksLOFreq") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged));
                }
                // These two files are SynthCalFile, so the cast and the delegate type differ from
                // the BasicCalFile entries.
                SynthCalFile tempSynthCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthInternalFactors") as SynthCalFile;
                if (tempSynthCalFile != null)
                {
                    tempSynthCalFile.ItemChanged += (sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged));
                }
                tempSynthCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthInternalLOFreq") as SynthCalFile;
                if (tempSynthCalFile != null)
                {
                    tempSynthCalFile.ItemChanged += (sm_SynthInternalFactorsLOFreq = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsLOFreqRowChanged));
                }
                // The four residual handlers feed the static residual hashtables that
                // InitializeFreqInLOSpurAndRFResidualResponse reads.
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SweptResidualsFreq") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_SweptResidualsFreq = new BasicCalFile.ItemChangedEventHandler(SweptResidualsFreqRowChanged));
                }
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("FftResidualsFreq") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_FftResidualsFreq = new BasicCalFile.ItemChangedEventHandler(FftResidualsFreqRowChanged));
                }
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("AlterableSweptResidualsFreq") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_AlterableSweptResidualsFreq = new BasicCalFile.ItemChangedEventHandler(AlterableSweptResidualsFreqRowChanged));
                }
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("AlterableFftResidualsFreq") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_AlterableFftResidualsFreq = new BasicCalFile.ItemChangedEventHandler(AlterableFftResidualsFreqRowChanged));
                }
                // Its handler comes from the base class and fills the internal tracking-generator
                // attenuator table.
                tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("TrackingGeneratorAttenuatorBreaks") as BasicCalFile;
                if (tempBasicCalFile != null)
                {
                    tempBasicCalFile.ItemChanged += (sm_InternalTgAttenuatorBreaks = new BasicCalFile.ItemChangedEventHandler(TGAttenuatorBreaksRowChanged));
                }
            }
        }

        /// <summary>
        /// Unbind Data tables and event handlers.
        /// </summary>
        protected override void UnbindTables()
        {
            // Any instance other than the connector does nothing here, so unbinding a later
            // instance leaves the handlers attached.
            if (this == sm_DataTableEventsConnecter)
            {
                // Each block re-fetches the file by name, removes the stored delegate, and nulls
                // the field so a repeated call does nothing.
                if (sm_NarrowIFBandBreaks != null)
                {
                    BasicCalFile tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCONarrowIFBandBreaks") as BasicCalFile;
                    if (tempBasicCalFile != null)
                    {
                        tempBasicCalFile.ItemChanged -= sm_NarrowIFBandBreaks;
                    }
                    sm_NarrowIFBandBreaks = null;
                }
                if (sm_WideIFBandBreaks != null)
                {
                    BasicCalFile tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOWideIFBandBreaks") as BasicCalFile;
                    if (tempBasicCalFile != null)
                    {
                        tempBasicCalFile.ItemChanged -= sm_WideIFBandBreaks;
                    }
                    sm_WideIFBandBreaks = null;
                }
                if (sm_SynthBandBreaksLOFreq != null)
                {
                    BasicCalFile tempBasicCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthBandBreaksLOFreq") as BasicCalFile;
                    if (tempBasicCalFile != null)
                    {
                        tempBasicCalFile.ItemChanged -= sm_SynthBandBreaksLOFreq;
                    }
                    sm_SynthBandBreaksLOFreq = null;
                }
                if (sm_SynthInternalFactors != null)
                {
                    SynthCalFile tempSynthCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthInternalFactors") as SynthCalFile;
                    if (tempSynthCalFile != null)
                    {
                        tempSynthCalFile.ItemChanged -= sm_SynthInternalFactors;
                    }
                    sm_SynthInternalFactors = null;
                }
                if (sm_SynthInternalFactorsLOFreq != null)
                {
                    SynthCalFile tempSynthCalFile = AlignDataFactory.Instance.GetCalFile("SynergyVCOSynthInternalLOFreq") as SynthCalFile;
                    if (tempSynthCalFile != null)
                    {
                        tempSynthCalFile.ItemChanged -= sm_SynthInternalFactorsLOFreq;
                    }
                    sm_SynthInternalFactorsLOFreq = null;
                }
                // Releasing the connector lets the next BindTables call, from any instance, attach
                // handlers again.
                sm_DataTableEventsConnecter = null;
            }
        }

        /// <summary>
        /// An internal method to create a segment to send to the LO Controller based on some calcs.
        /// </summary>
        /// <param name="segment">A Supplied SweepSegmentInfo to use in creating the segment.</param>
        /// <param name="currentBand">A Supplied current band info to use in creating the segment</param>
        /// <param name="ifFreq">A Supplied frequency to use in creating the newly "created" segment.</param>
        /// <param name="loFreqOffset">A Supplied modifier that states if there is an LO Freq offset</param>
        /// <returns>The Newly created Data Acquisition Segment for use with the LOController</returns>
        protected override LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, InternalTable currentBand, double ifFreq, bool loFreqOffset)
        {
            // Builds the hardware-specific segment from the bucket count, the given IF and the
            // band's LO and VCO harmonics and the segment's LO mode.
            return new SynergySynthLODataAcqSegment(segment.NBuckets, ifFreq, currentBand.LOHarmonic, currentBand.VCOHarmonic, segment.LOMode);
        }

        /// <summary>
        /// Linear search for the first table entry whose RF and LO bands both equal the locks. When
        /// nothing matches, currentBand is left holding the last entry examined and
        /// realBandBreakIndex keeps its incoming value; with an empty table both are unchanged.
        /// </summary>
        protected override void FindBandInfoWhenBandLocked(ref InternalTable currentBand, ref int realBandBreakIndex)
        {
            int segIndex;
            for (segIndex = 0; segIndex < m_InternalArr.Count; segIndex++)
            {
                currentBand = (InternalTable)m_InternalArr[segIndex];
                if (currentBand.RFBand == BandLock && currentBand.LOBand == LOBandLock)
                {
                    realBandBreakIndex = segIndex;
                    break;
                }
            }
        }

        /// <summary>
        /// Inverts the index-to-band mapping of MapLOBandToHarmonicBand for a single locked band.
        /// BandLock 0 uses the LO band lock, so LOBandLock 1 gives index 0 and 3 gives index 2;
        /// BandLock 3 gives index 5, which MapLOBandToHarmonicBand maps back to band 3.
        /// </summary>
        protected override void GetStartStopIndicesWhenBandLocked(int LOBandLock, int BandLock,
                                                                  ref int startSegIndex, ref int stopSegIndex)
        {
            if (BandLock == 0)
            {
                startSegIndex = LOBandLock - 1;
                stopSegIndex = LOBandLock - 1;
            }
            else
            {
                startSegIndex = BandLock + 2;
                stopSegIndex = BandLock + 2;
            }
        }

        /// <summary>
        /// Adjusts priority only while a band is locked. With lock k, index k+1 raises a priority
        /// equal to the index by one; index k+2 lowers a priority equal to index + 1 by one. For
        /// example, lock 2, index 3, priority 3 gives 4; lock 2, index 4, priority 5 gives 4.
        /// </summary>
        protected override int SetPriority(int index, int priority)
        {
            int priorityIndex = priority;

            if (BandLock != -1)
            {
                // This first group covers locks 1 through 6 and is tested first; lock 0 appears
                // only in the second group.
                if (
                    ((BandLock == 1) && (index == 2)) ||
                    ((BandLock == 2) && (index == 3)) ||
                    ((BandLock == 3) && (index == 4)) ||
                    ((BandLock == 4) && (index == 5)) ||
                    ((BandLock == 5) && (index == 6)) ||
                    ((BandLock == 6) && (index == 7))
                    )
                {
                    if (index == priority)
                    {
                        priorityIndex = priority + 1;
                    }
                }
                else if (((BandLock == 0) && (index == 2)) ||
                         ((BandLock == 1) && (index == 3)) ||
                         ((BandLock == 2) && (index == 4)) ||
                         ((BandLock == 3) && (index == 5)) ||
                         ((BandLock == 4) && (index == 6)) ||
                         ((BandLock == 5) && (index == 7)))
                {
                    if (priority == index + 1)
                    {
                        priorityIndex = (priority - 1);
                    }
                }
            }
            // Every case not listed returns the incoming priority unchanged.
            return priorityIndex;
        }

        /// <summary>
        /// While a band is locked, returns 50 MHz (50000000) only for index BandLock + 2, the break
        /// index that GetStartStopIndicesWhenBandLocked picks for locks 1 to 6; all other cases
        /// return 0.
        /// </summary>
        protected override double BandLockAdjustStopHz(int index)
        {
            double adjustStopHz = 0;
            if (BandLock != -1)
            {
                if (
                    ((BandLock == 0) && (index == 2)) ||
                    ((BandLock == 1) && (index == 3)) ||
                    ((BandLock == 2) && (index == 4)) ||
                    ((BandLock == 3) && (index == 5)) ||
                    ((BandLock == 4) && (index == 6)) ||
                    ((BandLock == 5) && (index == 7)) ||
                    ((BandLock == 6) && (index == 8))
                    )
                {
                    adjustStopHz = 50000000;
                }
            }
            return adjustStopHz;
        }

        /// <summary>
        /// Uses exactly the same condition as BandLockAdjustStopHz, so start and stop are widened
        /// together by the same 50 MHz.
        /// </summary>
        protected override double BandLockAdjustStartHz(int index)
        {
            double adjustStartHz = 0;
            if (BandLock != -1)
            {
                if (
                    ((BandLock == 0) && (index == 2)) ||
                    ((BandLock == 1) && (index == 3)) ||
                    ((BandLock == 2) && (index == 4)) ||
                    ((BandLock == 3) && (index == 5)) ||
                    ((BandLock == 4) && (index == 6)) ||
                    ((BandLock == 5) && (index == 7)) ||
                    ((BandLock == 6) && (index == 8))
                    )
                {
                    adjustStartHz = 50000000;
                }
            }
            return adjustStartHz;
        }

        /// <summary>
        /// Maps the segment's LO band to a filter programming code; only bands 0 through 3 exist,
        /// and any other value throws rather than returning the initial 0.
        /// </summary>
        protected int LoopControlBand(LODataAcqSegment loSegment)
        {
            ushort lobpfProgrammingCode = 0; // invalid
            switch (loSegment.LOBand)
            {
                case 0:
                    lobpfProgrammingCode = (ushort)LOControlValues.LOBPF_3200_4000M; // 3.2-4.0 Ghz filter
                    break;
                case 1:
                    lobpfProgrammingCode = (ushort)LOControlValues.LOBPF_3950_5050M; // 3.95-5.05 Ghz filter
                    break;
                case 2:
                    lobpfProgrammingCode = (ushort)LOControlValues.LOBPF_4700_5800M; // 4.7-5.8 Ghz filter
                    break;
                case 3:
                    lobpfProgrammingCode = (ushort)LOControlValues.LOBPF_5400_7000M; // 5.4-7.0 Ghz filter
                    break;
                default:
                    throw new Exception("Invalid loop control band");
            }

            return lobpfProgrammingCode;
        }

        /// <summary>
        /// Returns the same code for every segment; the segment is not read.
        /// </summary>
        protected int LoopControlBandWidth(LODataAcqSegment loSegment)
        {
            //hardcoded loopwidth setting because plugin is always setting the same loopwidth
            int loopControlBandWidth = (int)LOControlValues.LoopBandWidth_SLW; 

            return loopControlBandWidth;
        }

        /// <summary>
        /// Returns null when the current segment ends at the exact LO frequency where the next one
        /// starts and both share an LO band, because no move is needed.
        /// </summary>
        protected override LODataAcqSegment CalcTransitionSegment(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment, bool retraceSegment)
        {
            if (loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq && loSegment.LOBand == nextLoSegment.LOBand)
            {
                return null;
            }

            LODataAcqSegment transitionSegment = null;

            // A change of LO band or IF frequency always gets a transition segment. Otherwise one
            // is built only for retraces, and non-retrace calls return null.
            if (loSegment.LOBand != nextLoSegment.LOBand || loSegment.IFFreq != nextLoSegment.IFFreq)
            {
                transitionSegment = GetTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
            }
            else
            {
                if (retraceSegment)
                {
                    transitionSegment = GetTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
                }
                else
                {
                    return transitionSegment;
                }
            }

            // The returned segment has already been applied inside GetTransitionSegment; it is
            // applied again here after creation.
            transitionSegment.Apply();

            return transitionSegment;
        }

        /// <summary>
        /// Clones the source segment so every setting except the endpoints and sweep rate is
        /// copied. The base setup runs before the rate is forced to 2e12, so the setup cannot
        /// override the rate.
        /// </summary>
        protected override LODataAcqSegment GetTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
        {
            LODataAcqSegment transitionSegment = (LODataAcqSegment) fromLOSegment.Clone();
            transitionSegment.Start.LOFreq = startLOFreq;
            transitionSegment.Stop.LOFreq = stopLOFreq;

            SetupInitialTransitionSegment(ref transitionSegment);

            transitionSegment.SweepRate = 2e12;
            transitionSegment.Apply();

            return transitionSegment;
        }

        /// <summary>
        /// Splits a retrace into hops that cross the 5.2e9 and InitialStartFreq boundaries one at a
        /// time. The boundaries form three regions: below InitialStartFreq, from InitialStartFreq
        /// up to 5.2e9, and from 5.2e9 up to 7.5e9.
        /// </summary>
        protected override LODataAcqSegment[] CalcRetraceSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            // Any entry can be null when CalcTransitionSegment finds nothing to move, and null
            // entries are kept in the returned array.
            ArrayList retraceSegments = new ArrayList();
            LODataAcqSegment transitionSegment;

            // Each case temporarily rewrites the endpoints so that every hop ends on a boundary,
            // for example 6.0e9 to 1.0e9 becomes 6.0e9 to 5.2e9, then 5.2e9 to 1.0e9 when 1.0e9 is
            // not below InitialStartFreq.
            if (loSegment.Stop.LOFreq >= 5.2e9 && loSegment.Stop.LOFreq < 7.5e9)
            {
                if (nextLoSegment.Start.LOFreq >= 5.2e9 && nextLoSegment.Start.LOFreq < 7.5e9)
                {
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq >= InitialStartFreq && nextLoSegment.Start.LOFreq < 5.2e9)
                {
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    // nextLoSegment's start is saved in tempFreq and restored before the last hop,
                    // but loSegment's stop is not restored: after the call it holds the last
                    // boundary used.
                    nextLoSegment.Start.LOFreq = 5.2e9;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = 5.2e9;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq < InitialStartFreq)
                {
                    // A target below InitialStartFreq needs three hops: down to 5.2e9, then to
                    // InitialStartFreq, then to the original start.
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    nextLoSegment.Start.LOFreq = 5.2e9;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = 5.2e9;
                    nextLoSegment.Start.LOFreq = InitialStartFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = InitialStartFreq;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
            }
            else if (loSegment.Stop.LOFreq >= InitialStartFreq && loSegment.Stop.LOFreq < 5.2e9)
            {
                // Within the middle region one direct transition suffices; crossing upward goes
                // through 5.2e9 first.
                if (nextLoSegment.Start.LOFreq >= InitialStartFreq && nextLoSegment.Start.LOFreq < 5.2e9)
                {
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq >= 5.2e9 && nextLoSegment.Start.LOFreq < 7.5e9)
                {
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    nextLoSegment.Start.LOFreq = 5.2e9;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = 5.2e9;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq < InitialStartFreq)
                {
                    // Going below InitialStartFreq from the middle region stops at
                    // InitialStartFreq first.
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    nextLoSegment.Start.LOFreq = InitialStartFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = InitialStartFreq;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
            }
            else if (loSegment.Stop.LOFreq < InitialStartFreq)
            {
                // From below InitialStartFreq, an upward move passes InitialStartFreq and, when
                // the target is at or above 5.2e9, also 5.2e9.
                if (nextLoSegment.Start.LOFreq < InitialStartFreq)
                {
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq >= InitialStartFreq && nextLoSegment.Start.LOFreq < 5.2e9)
                {
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    nextLoSegment.Start.LOFreq = InitialStartFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = InitialStartFreq;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
                else if (nextLoSegment.Start.LOFreq >= 5.2e9 && nextLoSegment.Start.LOFreq < 7.5e9)
                {
                    double tempFreq = nextLoSegment.Start.LOFreq;
                    nextLoSegment.Start.LOFreq = InitialStartFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = InitialStartFreq;
                    nextLoSegment.Start.LOFreq = 5.2e9;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);

                    loSegment.Stop.LOFreq = 5.2e9;
                    nextLoSegment.Start.LOFreq = tempFreq;
                    transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                    retraceSegments.Add(transitionSegment);
                }
            }
            else
            {
                // A stop frequency at or above 7.5e9, or a target outside the regions above, falls
                // through to one direct transition with no splitting.
                transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
                retraceSegments.Add(transitionSegment);
            }

            return (LODataAcqSegment[])retraceSegments.ToArray(typeof(LODataAcqSegment));
        }

        /// <summary>
        /// Sets up the LO spur points and the RF residual response frequencies of each band.
        /// </summary>
        protected override void InitializeFreqInLOSpurAndRFResidualResponse()
        {
            // Each band's spur range starts below the previous band's upper break, so neighbouring
            // ranges overlap: band 1 starts at 1002.5 MHz while band 0 runs to 1080 MHz. The same
            // 50e6 is passed for every band.
            SetupLoSpurPoints(-47.5e6, 1080e6, 50e6, ref m_LOSpurFreqPointInBand0);
            SetupLoSpurPoints(1002.5e6, 1780e6, 50e6, ref m_LOSpurFreqPointInBand1);
            SetupLoSpurPoints(1702.5e6, 3080e6, 50e6, ref m_LOSpurFreqPointInBand2);
            SetupLoSpurPoints(2971.25e6, 3800e6, 50e6, ref m_LOSpurFreqPointInBand3);
            SetupLoSpurPoints(3721.25e6, 4550e6, 50e6, ref m_LOSpurFreqPointInBand4);
            SetupLoSpurPoints(4471.25e6, 5300e6, 50e6, ref m_LOSpurFreqPointInBand5);
            SetupLoSpurPoints(5228.75e6, 6050e6, 50e6, ref m_LOSpurFreqPointInBand6);
            SetupLoSpurPoints(5978.75e6, 6800e6, 50e6, ref m_LOSpurFreqPointInBand7);
            SetupLoSpurPoints(6728.75e6, 7580e6, 50e6, ref m_LOSpurFreqPointInBand8);

            // The residual lists must exist before they are paired with band ranges and filled
            // below.
            InstantiateResidualsLists();

            // swept residual responses
            List<Tuple<ArrayList, Tuple<double, double>>> sweptBands = BuildResidualBandRanges(new ArrayList[] {
                m_SweptRFResiRespFreqInBand0, m_SweptRFResiRespFreqInBand1, m_SweptRFResiRespFreqInBand2,
                m_SweptRFResiRespFreqInBand3, m_SweptRFResiRespFreqInBand4, m_SweptRFResiRespFreqInBand5,
                m_SweptRFResiRespFreqInBand6, m_SweptRFResiRespFreqInBand7, m_SweptRFResiRespFreqInBand8 });
            // Alterable residuals are appended to a copy of the fixed table before the per-band
            // lists are filled, so both sets are sorted together.
            Hashtable sweptResidualsHt = (Hashtable)sm_SweptResidualsFreqHt.Clone();
            // Works on a clone so appending the alterable entries does not grow the shared static
            // table on each call.
            MergeAlterableResiduals(sweptResidualsHt, sm_AlterableSweptResidualsFreqHt);
            AddFrequenciesAndSort(sweptBands, sweptResidualsHt);
            // ArrayList.Contains and Remove compare boxed doubles exactly, so only a value of
            // exactly 2.98e9 is removed, and Remove deletes only its first occurrence. Band 2's
            // range, 1680 to 3080 MHz, also covers 2.98e9, and its list is left as filled.
            if (m_SweptRFResiRespFreqInBand3.Contains(2.98e9))
            {
                m_SweptRFResiRespFreqInBand3.Remove(2.98e9);
            }

            // FFT residual responses
            List<Tuple<ArrayList, Tuple<double, double>>> fftBands = BuildResidualBandRanges(new ArrayList[] {
                m_FftRFResiRespFreqInBand0, m_FftRFResiRespFreqInBand1, m_FftRFResiRespFreqInBand2,
                m_FftRFResiRespFreqInBand3, m_FftRFResiRespFreqInBand4, m_FftRFResiRespFreqInBand5,
                m_FftRFResiRespFreqInBand6, m_FftRFResiRespFreqInBand7, m_FftRFResiRespFreqInBand8 });
            // The FFT path repeats the swept steps on its own tables and lists.
            Hashtable fftResidualsHt = (Hashtable)sm_FftResidualsFreqHt.Clone();
            MergeAlterableResiduals(fftResidualsHt, sm_AlterableFftResidualsFreqHt);
            AddFrequenciesAndSort(fftBands, fftResidualsHt);
            if (m_FftRFResiRespFreqInBand3.Contains(2.98e9))
            {
                m_FftRFResiRespFreqInBand3.Remove(2.98e9);
            }
        }

        /// <summary>
        /// Pairs each band's residual list with the frequency range of that band.
        /// </summary>
        private static List<Tuple<ArrayList, Tuple<double, double>>> BuildResidualBandRanges(ArrayList[] bandLists)
        {
            // These starts lie below the previous band's stop, as with the spur points, so a
            // frequency near a break can belong to two ranges. The nine pairs align with list
            // positions 0 to 8.
            double[] bandStarts = { -80e6, 980e6, 1680e6, 2950e6, 3700e6, 4450e6, 5200e6, 5950e6, 6700e6 };
            double[] bandStops = { 1080e6, 1780e6, 3080e6, 3800e6, 4550e6, 5300e6, 6050e6, 6800e6, 7580e6 };

            List<Tuple<ArrayList, Tuple<double, double>>> bandRanges = new List<Tuple<ArrayList, Tuple<double, double>>>();
            // bandLists must not hold more than nine lists, or the range arrays are indexed past
            // their end.
            for (int band = 0; band < bandLists.Length; band++)
            {
                bandRanges.Add(new Tuple<ArrayList, Tuple<double, double>>(bandLists[band],
                                                                           new Tuple<double, double>(bandStarts[band], bandStops[band])));
            }
            return bandRanges;
        }

        /// <summary>
        /// Appends the alterable residual frequencies behind the fixed ones.
        /// </summary>
        private static void MergeAlterableResiduals(Hashtable residualsHt, Hashtable alterableHt)
        {
            // Alterable keys must run "0" to Count-1; a missing key returns null and the unboxing
            // cast throws. With 5 fixed and 2 alterable entries, the new keys are "5" and "6".
            int fixedCount = residualsHt.Count;
            for (int i = 0; i < alterableHt.Count; i++)
            {
                double freq = (double)alterableHt[i.ToString()];
                // Hashtable.Add throws ArgumentException if the fixed table already uses one of
                // the new keys, so the fixed keys are expected to run "0" to fixedCount-1 as well.
                residualsHt.Add((fixedCount + i).ToString(), freq);
            }
        }

        /// <summary>
        /// Builds the sorted frequency bands the second LO must avoid in one segment. Segment 1
        /// uses the 3.5 MHz residual width and drops 1652.5e6 from its spurs in the combined case;
        /// segments 0 and 2 to 8 use 2 MHz. Any other index, or RemoveNull, returns an empty array.
        /// </summary>
        protected override double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg)
        {
            ArrayList freqList = new ArrayList();
            ArrayList loSpurFreqs = GetLOSpurFreqList(segIndex);
            ArrayList residualFreqs = GetRFResidualResponseFreqList(segIndex);

            if (segIndex == 1)
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqs, m_Move2ndLOWidth_InLOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(residualFreqs, m_Move2ndLOWidth_In1651M);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    // Remove acts on the list object that GetLOSpurFreqList returned, not on a
                    // copy made here.
                    freqList = loSpurFreqs;
                    freqList.Remove(1652.5e6);
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(freqList, m_Move2ndLOWidth_InLOSpur);
                    // Spur bands are widened first and residual bands appended before one sort, so
                    // the result is ordered across both kinds.
                    freqList.AddRange(FreqToFreqBandWidthOfMoving2ndLO(residualFreqs, m_Move2ndLOWidth_In1651M));
                    freqList.Sort();
                }
            }
            else if (segIndex == 0 || (segIndex > 1 && segIndex <= 8))
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqs, m_Move2ndLOWidth_InLOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(residualFreqs, m_Move2ndLOWidth_InRFResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    freqList = FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqs, m_Move2ndLOWidth_InLOSpur);
                    freqList.AddRange(FreqToFreqBandWidthOfMoving2ndLO(residualFreqs, m_Move2ndLOWidth_InRFResidualResp));
                    freqList.Sort();
                }
            }

            return (double[])freqList.ToArray(typeof(double));
        }

        /// <summary>
        /// Picks the second LO frequency; it is moved when a spur or residual falls into the segment.
        /// </summary>
        protected override double GetSecondLOFreq(double segmentStartFreq, double segmentStopFreq, Moving2ndLOSelectEnum arg, int segmentIndex)
        {
            // Default second-LO frequency; it drops to 3.62e9, 5 MHz lower, when a listed
            // frequency touches the segment.
            double secondLOFreq = 3.625e9;
            ArrayList freqList = new ArrayList();

            // PredictSettings instances and RemoveNull mode never move the second LO.
            if (arg == Moving2ndLOSelectEnum.RemoveNull || Name.IndexOf("PredictSettings") >= 0)
            {
                return secondLOFreq;
            }

            // A zero-width segment, such as zero span, is widened by SegmentEdgeAdjustment on each
            // side so a nearby spur can still fall inside it.
            if (Math.Abs(segmentStopFreq - segmentStartFreq) < 1e-6)
            {
                segmentStartFreq -= SegmentEdgeAdjustment;
                segmentStopFreq += SegmentEdgeAdjustment;
            }

            ArrayList loSpurFreqs = GetLOSpurFreqList(segmentIndex);
            ArrayList residualFreqs = GetRFResidualResponseFreqList(segmentIndex);

            if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
            {
                freqList = loSpurFreqs;
            }
            else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
            {
                freqList = residualFreqs;
            }
            else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
            {
                // Combined mode appends to the list returned for spurs, so that list object gains
                // the residual entries; 1652.5e6 is dropped only for segment 1.
                freqList = loSpurFreqs;
                if (segmentIndex == 1)
                {
                    freqList.Remove(1652.5e6);
                }
                freqList.AddRange(residualFreqs);
                freqList.Sort();
            }

            double[] freqs = (double[])freqList.ToArray(typeof(double));
            for (int i = 0; i < freqs.Length; i++)
            {
                // Strictly inside, or within 1e-6 Hz of either edge, counts as a hit. For a
                // segment of 1000e6 to 1100e6, a spur at 1050e6 or at exactly 1100e6 selects
                // 3.62e9; one at 1100.1e6 does not.
                bool insideSegment = freqs[i] > segmentStartFreq && freqs[i] < segmentStopFreq;
                bool onSegmentEdge = Math.Abs(segmentStartFreq - freqs[i]) < 1e-6 || Math.Abs(segmentStopFreq - freqs[i]) < 1e-6;
                if (insideSegment || onSegmentEdge)
                {
                    secondLOFreq = 3.62e9;
                    break;
                }
            }
            return secondLOFreq;
        }

        /// <summary>
        /// Option 507 is tested first, so it wins when 503 or 504 is also present; with none of the
        /// three the larger band count is used.
        /// </summary>
        protected override int GetMaxBandBasedOnOptions()
        {
            int maxBand;
            PathModelOptions options = PathModelOptions.Instance;
            if (options.IsOption("507"))
            {
                maxBand = SynergyVCOBandNumber_Option507;
            }
            else if (options.IsOption("503") || options.IsOption("504"))
            {
                maxBand = SynergyVCOBandNumber_Option503;
            }
            else
            {
                maxBand = SynergyVCOBandNumber_Option507;
            }
            return maxBand;
        }

        /// <summary>
        /// Writes a fixed filter band, loop gain and bandwidth into the switch control latch;
        /// ProgramLOController later sets the per-segment latches from each segment.
        /// </summary>
        protected override void InitializeLoopLatches()
        {
            LoopControl loopControl = new LoopControl();
            loopControl.VcoFilterBand = 7;
            loopControl.LoopGain = 100;
            loopControl.LoopBandWidth = 0;
            LoSwitchCtrlLatch.Set(loopControl.LatchValue);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each handler forwards the changed row to a base helper with its target table and
        /// calibration file name; only the LO band-break handler passes true.
        /// </summary>
        private void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksHt, e, "SynergyVCONarrowIFBandBreaks", false, -1);
        }

        private void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WideBandBreaksHt, e, "SynergyVCOWideIFBandBreaks", false, -1);
        }

        private void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_LOBandBreaksHt, e, "SynergyVCOSynthBandBreaksLOFreq", true, -1);
        }

        /// <summary>
        /// Residual rows land in the static tables, which take effect at the next
        /// InitializeFreqInLOSpurAndRFResidualResponse.
        /// </summary>
        private void SweptResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_SweptResidualsFreqHt, e);
        }

        private void FftResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_FftResidualsFreqHt, e);
        }

        private void AlterableSweptResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_AlterableSweptResidualsFreqHt, e);
        }

        private void AlterableFftResidualsFreqRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ResidualsFreqRowChanged(sm_AlterableFftResidualsFreqHt, e);
        }

        #endregion

        /// <summary>
        /// Hardware codes written to latches. Several names share a value, such as 0x67 for
        /// loop-gain segments 0, 1 and 13, so casting a code back to this enum may give another
        /// name.
        /// </summary>
        protected enum LOControlValues
        {
            LOBPF_3200_4000M = 120,
            LOBPF_3950_5050M = 7,
            LOBPF_4700_5800M = 67,
            LOBPF_5400_7000M = 97,
            /// <summary>
            /// Loop-gain entries 0 to 12 are chosen for data segments by VCO midpoint, and 13 to 15
            /// for retrace and transition segments.
            /// </summary>
            VCOLoopGainSegment0_Ctrl   = 0x67,
            VCOLoopGainSegment1_Ctrl   = 0x67,
            VCOLoopGainSegment2_Ctrl   = 100, //0x64,
            VCOLoopGainSegment3_Ctrl   = 118, //0x76,
            VCOLoopGainSegment4_Ctrl   = 70,  //0x46,
            VCOLoopGainSegment5_Ctrl   = 38,  //0x26,
            VCOLoopGainSegment6_Ctrl   = 101, //0x65,
            VCOLoopGainSegment7_Ctrl   = 98,  //0x62,
            VCOLoopGainSegment8_Ctrl   = 111, //0x6F,
            VCOLoopGainSegment9_Ctrl   = 114, //0x72,
            VCOLoopGainSegment10_Ctrl  = 36,  //0x24,
            VCOLoopGainSegment11_Ctrl  = 122, //0x7A,
            VCOLoopGainSegment12_Ctrl  = 94,  //0x5E,
            VCOLoopGainSegment13_Ctrl  = 0x67,
            VCOLoopGainSegment14_Ctrl  = 118, //0x76,
            VCOLoopGainSegment15_Ctrl  = 122, //0x7A,
            VCOLoopGainSegment16_Ctrl  = 94,  //0x5E,
            VCOLoopGain_2000M   = 100, //0x64,
            LoopBandWidth_SLN = 1, //0x01,
            /// <summary>
            /// LoopControlBandWidth always returns this code.
            /// </summary>
            LoopBandWidth_SLW = 0, //0x00,
        };
    }
}
