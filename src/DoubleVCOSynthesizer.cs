/*
 * Sets up a double-VCO swept synthesizer. It supplies the band-break plan, the nominal IF
 * frequencies and the band-lock rules that the base synthesizer uses to split a sweep into
 * segments. It also builds, for each segment, the lists of LO spur and RF residual response
 * frequencies around which the second LO is moved. CalculateCapability extends the base band
 * breaks with extra moving-2nd-LO breaks, and MapLOBandToHarmonicBand reads that extended array,
 * so CalculateCapability must run first. InitializeFreqInLOSpurAndRFResidualResponse fills static
 * lists shared by every instance; GetLOSpurFreqList and GetRFResidualResponseFreqList hand out
 * copies of them, and GetCurrentSegmentFreqArrOfMoving2ndLO turns those frequencies into move
 * zones. The first instance to bind attaches the calibration-table change handlers, and only that
 * instance detaches them.
 */
namespace HADS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Agilent.Physics;
    using Agilent.SA.BackusDSP;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.SAPhysics.Interfaces;

    /// <summary>
    /// Holds this model's band plan of 22 sweep segments, indices 0–21, and the matching
    /// harmonic-band rules. It extends the shared residual and spur tables from segment 13 upward,
    /// while segments 0–12 are looked up through the base classes.
    /// </summary>
    public class DoubleVCOSynthesizer : DoubleVCOBaseSynthesizer
    {
        #region Static class constants

        /// <summary>
        /// The move2nd LOWidth in RF band1 residual resp.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFBand1ResidualResp = 5e6;

        /// <summary>
        /// The move2nd LOWidth in R F residual resp.
        /// </summary>
        private const double m_Move2ndLOWidth_InRFResidualResp = 1.2e6;

        /// <summary>
        /// The move2nd LOWidth in LO spur
        /// </summary>
        private const double m_Move2ndLOWidth_InLOSpur = 3.2e6;

        /// <summary>
        /// Constant values for if freq
        /// </summary>
        private const double DOUBLENARROWBANDIFFREQ = 8.225e+08;

        /// <summary>
        /// The double wide band if freq
        /// </summary>
        private const double DOUBLEWIDEBANDIFFREQ = 8.5e+08;

        /// <summary>
        /// DoubleVCO band numbers.
        /// </summary>
        private const int DoubleVCOBandNumber_Option513 = 15;

        /// <summary>
        /// The double VCO band number_ option526
        /// </summary>
        private const int DoubleVCOBandNumber_Option526 = 22;
        #endregion Static class constants

        #region Static class fields
        
        /// <summary>
        /// Table connected to file "DoubleVCONarrowIFBandBreaks.cal"
        /// </summary>
        protected static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks;

        /// <summary>
        /// Table connected to file "DoubleVCOWideIFBandBreaks.cal"
        /// </summary>
        protected static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks;

        /// <summary>
        /// Table connected to file "DoubleVCOSynthBandBreaksLOFreq.cal"
        /// </summary>
        protected static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq;

        /// <summary>
        /// Table connected to file "DoubleVCOSynthInternalFactors.cal"
        /// </summary>
        protected static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors;

        /// <summary>
        /// Table connected to file "DoubleVCOSynthInternalFactorsLOFreq.cal
        /// </summary>
        protected static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq;

        /// <summary>
        /// External Mixer LO spur freq in band 13.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand13;

        /// <summary>
        /// External Mixer LO spur freq in band 14.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand14;

        /// <summary>
        /// External Mixer LO spur freq in band 15.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand15;

        /// <summary>
        /// External Mixer LO spur freq in band 16.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand16;

        /// <summary>
        /// External Mixer LO spur freq in band 17.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand17;

        /// <summary>
        /// External Mixer LO spur freq in band 18.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand18;

        /// <summary>
        /// External Mixer LO spur freq in band 19.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand19;

        /// <summary>
        /// External Mixer LO spur freq in band 20.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand20;

        /// <summary>
        /// External Mixer LO spur freq in band 21.
        /// </summary>
        private static ArrayList m_LOSpurFreqPointInBand21;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 13.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand13;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 14.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand14;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 15.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand15;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 16.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand16;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 17.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand17;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 18.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand18;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 19.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand19;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 20.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand20;

        /// <summary>
        /// External Mixer range response freq on swept sweep in band 21.
        /// </summary>
        private static ArrayList m_SweptRFResiRespFreqInBand21;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand13;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand14;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand15;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand16;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand17;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand18;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand19;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand20;

        /// <summary>
        /// External Mixer range response freq on FFT.
        /// </summary>
        private static ArrayList m_FftRFResiRespFreqInBand21;
        #endregion

        #region Base class property overrides
        /// <summary>
        /// Gets the default value for the second LO.
        /// </summary>
        protected override double Default2ndLoFreq
        {
            // The second LO starts at the path synthesizer's initial start frequency rather than
            // at a value of its own.
            get { return PathSynthesizer.InitialStartFreq; }
        }

        /// <summary>
        /// Gets the segment edge adjustment for DoubleVCO.
        /// </summary>
        protected override double SegmentEdgeAdjustment
        {
            // A fixed 0.43 MHz edge adjustment is applied to every sweep segment, whatever the
            // band.
            get { return 0.43e6; }
        }

        /// <summary>
        /// Gets a value indicating whether [enable dither reset].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable dither reset]; otherwise, <c>false</c>.
        /// </value>
        protected override bool EnableDitherReset
        {
            // Dither reset is always on for this synthesizer.
            get { return true; }
        }

        /// <summary>
        /// Gets the nominal "Narrow" (normal and high band) IF Frequency, average of wide and narrow if freqs.
        /// </summary>
        protected override double NarrowBandIfFreq
        {
            get
            {
                // 822.5 MHz, which is 27.5 MHz below the 850 MHz returned by WideBandIfFreq.
                return DOUBLENARROWBANDIFFREQ;
            }
        }

        /// <summary>
        /// Gets the nominal "Wide" (normal and high band) IF frequency.
        /// </summary>
        protected override double WideBandIfFreq
        {
            get
            {
                // The 850 MHz nominal wide-band IF.
                return DOUBLEWIDEBANDIFFREQ;
            }
        }
        #endregion

        #region Base class methods overrides

        /// <summary>
        /// Finds the necessary hardware interfaces.
        /// </summary>
        /// <param name="hwMgr">Reference to the <see cref="HardwareManager"/>.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base class binds its own hardware first, so the early return below only skips
            // this class's own lookup.
            base.Bind(hwMgr);

            // Synthesizer PredictSettings dont use SAAIF.
            if (this.Name.IndexOf("PredictSettings") >= 0)
            {
                // Instances whose name contains PredictSettings leave m_AifSignalRoute as it was
                // and never query the AIF signal route.
                return;
            }

            // The as cast stores null if the hardware manager returns nothing or an object of
            // another type.
            this.m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteEconUW;
        }

        /// <summary>
        /// Maps a position in the extended break array to a harmonic band 0–10, or -1. Both
        /// bandBreakIndex and bandBreakIndex + 1 must be valid positions in
        /// m_BandBreakArrForLOSpurAndRFResidResp, which CalculateCapability sets. The index that
        /// AdjustBandBreakIndex returns is then range-checked and mapped.
        /// </summary>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex)
        {
            // Adjust bandBreakIndex to real one.
            bandBreakIndex = this.AdjustBandBreakIndex(
                this.m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex],
                this.m_BandBreakArrForLOSpurAndRFResidResp[bandBreakIndex + 1],
                bandBreakIndex);

            // Check if bandIndex is wrong
            if (bandBreakIndex < 0 || bandBreakIndex > DoubleVCOBandNumber_Option526)
            {
                // Adjusted indices outside 0–22 throw; 22 passes this check but falls through to
                // -1 in the unlocked table below.
                throw new Exception(String.Format("DoubleVCOSynthesizer::MapLOBandToHarmonicBand(): Invalid bandBreakIndex = {0}", bandBreakIndex));
            }

            int returnBand = 0;
            // When not band locked, the band comes from the adjusted index. When locked, the index
            // is ignored and the locked band itself is reported.
            if (BandLock == BandLockState.NotBandLocked)
            {
                if (bandBreakIndex < 0)
                {
                    returnBand = -1;
                }

                // Fixed index ranges give the band: 0–3 → 0, 4–7 → 1, 8–10 → 2, 11–12 → 3, 13–14 →
                // 4, 15 → 5, 16–17 → 6, then 18, 19, 20 and 21 → 7, 8, 9 and 10. For example,
                // index 9 is above 7 and at most 10, so it maps to band 2. SetPriority and the
                // BandLockAdjust methods use the same segment edges.
                if (bandBreakIndex <= 3)
                {
                    returnBand = 0;
                }
                else if (bandBreakIndex <= 7)
                {
                    returnBand = 1;
                }
                else if (bandBreakIndex <= 10)
                {
                    returnBand = 2;
                }
                else if (bandBreakIndex <= 12)
                {
                    returnBand = 3;
                }
                else if (bandBreakIndex <= 14)
                {
                    returnBand = 4;
                }
                else if (bandBreakIndex <= DoubleVCOBandNumber_Option513)
                {
                    returnBand = 5;
                }
                else if (bandBreakIndex <= 17)
                {
                    returnBand = 6;
                }
                else if (bandBreakIndex <= 18)
                {
                    returnBand = 7;
                }
                else if (bandBreakIndex <= 19)
                {
                    returnBand = 8;
                }
                else if (bandBreakIndex <= 20)
                {
                    returnBand = 9;
                }
                else if (bandBreakIndex <= 21)
                {
                    returnBand = 10;
                }
                else
                {
                    returnBand = -1;
                }
            }
            else
            {
                // A locked band is returned as is if it lies in 0–10, the same range the unlocked
                // table produces; any other lock value gives -1.
                if (BandLock < 0 || BandLock > 10)
                {
                    returnBand = -1;
                }
                else
                {
                    returnBand = BandLock;
                }
            }

            return returnBand;
        }

        public override void SaveSynthesizerState()
        {
            // The base fills m_SynthesizerState first. TGState is then stored next to those
            // entries so RecallSynthesizerState can restore it under the same key.
            base.SaveSynthesizerState();

            m_SynthesizerState.Add("TGState", TGState);
        }
        public void RecallSynthesizerState()
        {
            // Nothing is restored when no state was saved or the store is empty. Each key below is
            // restored only if present, so a partial store leaves the other settings as they are.
            if (m_SynthesizerState != null && m_SynthesizerState.Count != 0)
            {
                if (m_SynthesizerState.ContainsKey("LOBandLock"))
                {
                    // These unboxing casts need the stored object to be exactly an int, the enum
                    // or a bool; any other boxed type throws InvalidCastException.
                    LOBandLock = (int)m_SynthesizerState["LOBandLock"];
                }
                if (m_SynthesizerState.ContainsKey("BandLock"))
                {
                    BandLock = (int)m_SynthesizerState["BandLock"];
                }
                if (m_SynthesizerState.ContainsKey("Moving2ndLOSelect"))
                {
                    m_moving2ndLOSelect = (Moving2ndLOSelectEnum)m_SynthesizerState["Moving2ndLOSelect"];
                }
                if (m_SynthesizerState.ContainsKey("TGState"))
                {
                    TGState = (bool)m_SynthesizerState["TGState"];
                }
                if (m_SynthesizerState.ContainsKey("SegmentsInfo"))
                {
                    m_SegmentsInfo = m_SynthesizerState["SegmentsInfo"] as SweepSegmentInfo[];
                    // Restoring the segments rebuilds the sweep in a fixed order:
                    // InitializeFullSweep gets the whole array, InitNewSweep then starts at the
                    // first segment, and EnableSSM comes last. The array must hold at least one
                    // segment for the [0] access.
                    this.InitializeFullSweep(m_SegmentsInfo);
                    this.InitNewSweep(m_SegmentsInfo[0]);
                    this.EnableSSM();
                }
            }
        }

        public override double[] CalculateCapability(LOMode mode, PreAmpMode preamp)
        {
            // The base break array is kept unchanged in m_BandBreakArr. The array with the extra
            // moving-2nd-LO breaks goes to m_BandBreakArrForLOSpurAndRFResidResp, which
            // MapLOBandToHarmonicBand indexes, and the caller also receives this extended array.
            this.m_BandBreakArr = base.CalculateCapability(mode, preamp);
            double[] segmentBreakArray = this.CalculateAdditionalBreakForMoving2ndLO(this.m_BandBreakArr);
            this.m_BandBreakArrForLOSpurAndRFResidResp = segmentBreakArray;
            return segmentBreakArray;
        }
        #endregion

        #region Base class method overrides

        /// <summary>
        /// Binds to the tables.
        /// </summary>
        protected override void BindTables()
        {
            // Through the static connector guard, only the first instance to bind attaches the
            // handlers. Each cal-file event therefore reaches one handler on that instance,
            // however many synthesizers exist.
            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;

                // Each table is optional. If the factory returns nothing or a file of another
                // type, no handler is attached and that static handler field is not assigned.
                var tableID = AlignDataFactory.Instance.GetCalFile("DoubleVCONarrowIFBandBreaks") as BasicCalFile;
                if (tableID != null)
                {
                    // The delegate is stored in the static field in the same statement that
                    // subscribes it, so UnbindTables can later remove that exact delegate.
                    tableID.ItemChanged += sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(this.NarrowBandBreaksRowChanged);
                }

                tableID = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthBandBreaksLOFreq") as BasicCalFile;
                if (tableID != null)
                {
                    tableID.ItemChanged += sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(this.LOBandBreaksRowChanged);
                }

                var tableIFF = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthInternalFactors") as SynthCalFile;
                if (tableIFF != null)
                {
                    tableIFF.ItemChanged += sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(this.SynthInternalFactorsRowChanged);
                }
                
                tableID = AlignDataFactory.Instance.GetCalFile("EconUWSweptResidualsFreq") as BasicCalFile;
                if (tableID != null)
                {
                    tableID.ItemChanged += sm_EconUWSweptResidualsFreq = new BasicCalFile.ItemChangedEventHandler(this.EconUWSweptResidualsFreqRowChanged);
                }

                tableID = AlignDataFactory.Instance.GetCalFile("EconUWFftResidualsFreq") as BasicCalFile;
                if (tableID != null)
                {
                    tableID.ItemChanged += sm_EconUWFftResidualsFreq = new BasicCalFile.ItemChangedEventHandler(this.EconUWFftResidualsFreqRowChanged);
                }
            }
        }

        /// <summary>
        /// Unbinds from the tables.
        /// </summary>
        protected override void UnbindTables()
        {
            // Only the instance that attached the handlers detaches them; any other instance
            // returns without touching the shared subscriptions.
            if (this == sm_DataTableEventsConnecter)
            {
                if (sm_NarrowIFBandBreaks != null)
                {
                    (AlignDataFactory.Instance.GetCalFile("DoubleVCONarrowIFBandBreaks") as BasicCalFile).ItemChanged -= sm_NarrowIFBandBreaks;
                    // Each field is cleared after removal, so a handler is only removed while it
                    // is still recorded.
                    sm_NarrowIFBandBreaks = null;
                }
                if (sm_SynthBandBreaksLOFreq != null)
                {
                    (AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthBandBreaksLOFreq") as BasicCalFile).ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }
                if (sm_SynthInternalFactors != null)
                {
                    (AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthInternalFactors") as SynthCalFile).ItemChanged -= sm_SynthInternalFactors;
                    sm_SynthInternalFactors = null;
                }

                // Clearing the connector lets the next BindTables call, from any instance, attach
                // the handlers again.
                sm_DataTableEventsConnecter = null;
            }
        }

        /// <summary>
        /// Gets the initial band break arrays when no option is enabled.
        /// </summary>
        /// <returns>Initial breaks values</returns>
        protected override double[] GetInitialBandBreakArrays()
        {
            // These 23 ascending edges in Hz define 22 segments, with segment i running from entry
            // i to entry i + 1. That gives the segment indices 0–21 used throughout this class.
            // FindStartStopIndices depends on the ascending order, because it scans for the first
            // edge at or above a frequency.
            List<double> ib = new List<double>()
            {
                -80e6,
                740e6,
                1250e6,
                2050e6,
                3080e6,
                3650e6,
                5100e6,
                7000e6,
                7580e6,
                8150e6,
                8950e6,
                9550e6,
                10850e6,
                12600e6,
                13050e6,
                13800e6,
                15500e6,
                17050e6,
                19350e6,
                21050e6,
                22850e6,
                24250e6,
                26550e6,
            };
            return ib.ToArray();
        }

        /// <summary>
        /// Gets the priority index
        /// </summary>
        /// <param name="index">Index of the vco band</param>
        /// <param name="priority">Priority of band</param>
        /// <returns>Returns the priority index</returns>
        protected override int SetPriority(int index, int priority)
        {
            // Returns the priority passed in unless the synthesizer is band locked and the index
            // sits on the boundary between two harmonic bands.
            int returnPriority = priority;
            if (BandLock != BandLockState.NotBandLocked)
            {
                // First group: the index is the last segment of the band just below the locked one
                // (3 ends band 0, 7 ends band 1, and so on as in MapLOBandToHarmonicBand). A
                // priority equal to that index moves up by one, into the locked band. For example,
                // BandLock 1, index 3 and priority 3 return 4, and segment 4 maps to band 1.
                if ((BandLock == 1 && index == 3)
          || (BandLock == 2 && index == 7)
          || (BandLock == 3 && index == 10)
          || (BandLock == 4 && index == 12)
          || (BandLock == 5 && index == 14)
          || (BandLock == 6 && index == DoubleVCOBandNumber_Option513)
          || (BandLock == 7 && index == 17)
          || (BandLock == 8 && index == 18)
          || (BandLock == 9 && index == 19)
          || (BandLock == 10 && index == 20))
                {
                    if (index == priority)
                    {
                        returnPriority = priority + 1;
                    }
                }
                else if ((BandLock == 0 && index == 3)
               || (BandLock == 1 && index == 7)
               || (BandLock == 2 && index == 10)
               || (BandLock == 3 && index == 12)
               || (BandLock == 4 && index == 14)
               || (BandLock == 5 && index == DoubleVCOBandNumber_Option513)
               || (BandLock == 6 && index == 17)
               || (BandLock == 7 && index == 18)
               || (BandLock == 8 && index == 19)
               || (BandLock == 9 && index == 20))
                {
                    // Second group: the index is the last segment of the locked band itself, and a
                    // priority pointing one past it is pulled back. For example, BandLock 0, index
                    // 3 and priority 4 return 3, which keeps the choice inside band 0.
                    if (priority == (index + 1))
                    {
                        returnPriority = priority - 1;
                    }
                }
            }

            return returnPriority;
        }

        /// <summary>
        /// Gets the value to adjust the stop freqency when we are in Band lock.
        /// </summary>
        /// <param name="index">Index of the vco band.</param>
        /// <returns>Returns the optimistic value to adjust stop frequency.</returns>
        protected override double BandLockAdjustStopHz(int index)
        {
            double returnFreqHz = 0.0;
            if (BandLock != BandLockState.NotBandLocked)
            {
                // Returns 10 MHz only when locked and the index is the last segment of the locked
                // band (3 for band 0, 7 for band 1, up to 20 for band 9). These are the same pairs
                // as the second SetPriority group. Locks to band 10 and all other indices get 0.
                if ((BandLock == 0 && index == 3)
          || (BandLock == 1 && index == 7)
          || (BandLock == 2 && index == 10)
          || (BandLock == 3 && index == 12)
          || (BandLock == 4 && index == 14)
          || (BandLock == 5 && index == DoubleVCOBandNumber_Option513)
          || (BandLock == 6 && index == 17)
          || (BandLock == 7 && index == 18)
          || (BandLock == 8 && index == 19)
          || (BandLock == 9 && index == 20))
                {
                    returnFreqHz = 10e6;
                }
            }

            return returnFreqHz;
        }

        /// <summary>
        /// Gets the value to adjust the start freqency when we are in Band lock.
        /// </summary>
        /// <param name="index">Index of the vco band.</param>
        /// <returns>Returns the optimistic value to adjust start frequency.</returns>
        protected override double BandLockAdjustStartHz(int index)
        {
            double returnFreqHz = 0.0;
            if (BandLock != BandLockState.NotBandLocked)
            {
                // The start-side counterpart gives 10 MHz when the index is the first segment of
                // the locked band (4 for band 1, 8 for band 2, up to 21 for band 10); band 0 has
                // no pair. Band 5 covers only segment 15, so both adjust methods return 10 MHz for
                // BandLock 5 at index 15.
                if ((BandLock == 1 && index == 4)
          || (BandLock == 2 && index == 8)
          || (BandLock == 3 && index == 11)
          || (BandLock == 4 && index == 13)
          || (BandLock == 5 && index == DoubleVCOBandNumber_Option513)
          || (BandLock == 6 && index == 16)
          || (BandLock == 7 && index == 18)
          || (BandLock == 8 && index == 19)
          || (BandLock == 9 && index == 20)
          || (BandLock == 10 && index == 21))
                {
                    returnFreqHz = 10e6;
                }
            }

            return returnFreqHz;
        }

        /// <summary>
        /// Gets the maximum band number based on the options available.
        /// </summary>
        /// <returns>Maximum band number in the VCO band.</returns>
        protected override int GetMaxBandBasedOnOptions()
        {
            PathModelOptions pmOptions = PathModelOptions.Instance;
            int retVal;
            // Option 526 is checked first, so it wins when 513 or 514 is also present. 513 or 514
            // alone caps the value at 15. With none of these options, the cap is the same 22 as
            // with 526.
            if (pmOptions.IsOption("526"))
            {
                retVal = DoubleVCOBandNumber_Option526;
            }
            else if (pmOptions.IsOption("513") || pmOptions.IsOption("514"))
            {
                retVal = DoubleVCOBandNumber_Option513;
            }
            else
            {
                retVal = DoubleVCOBandNumber_Option526;
            }

            return retVal;
        }

        /// <summary>
        /// Calculates the transition segments between LO segments
        /// </summary>
        /// <param name="loSegment">The lo segment.</param>
        /// <param name="nextLoSegment">The next lo segment.</param>
        /// <returns>
        /// Multiple LODataAcqSegment source
        /// </returns>
        protected override LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            // Transitions between consecutive LO segments are always built as retrace segments.
            return this.CalcRetraceSegments(loSegment, nextLoSegment);
        }

        /// <summary>
        /// Creates the LOSegment.
        /// </summary>
        /// <param name="segment">SweepSegmentInfo</param>
        /// <param name="currentBand">Current Band.</param>
        /// <param name="ifFreq">IF frequency.</param>
        /// <param name="loFreqOffset">A value indicating whether LO freq need to be offset or not.</param>
        /// <returns>New instance of DoubleVCOSynthLODataAcqSegment.</returns>
        protected override LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, Synthesizer.InternalTable currentBand, double ifFreq, bool loFreqOffset)
        {
            // The bucket count and LO mode come from the sweep segment. The LO and VCO harmonics
            // come from the band's internal-table row.
            return new DoubleVCOSynthLODataAcqSegment(
                segment.NBuckets,
                ifFreq,
                currentBand.LOHarmonic,
                currentBand.VCOHarmonic,
                segment.LOMode,
                loFreqOffset);
        }
        #endregion

        #region Static class methods
        /// <summary>
        /// Called when the narrow band breaks cal file changes.
        /// </summary>
        /// <param name="sender">Reference to the object that sent the event.</param>
        /// <param name="e">Arguments of the event.</param>
        protected virtual void NarrowBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Updates the shared narrow band-break cache held by VCOLiteBaseSynthesizer. The three
            // row-changed handlers differ only in the cache, the file name and the boolean, which
            // is true only for the LO-frequency table.
            BandBreaksRowChanged(
                VCOLiteBaseSynthesizer.sm_NarrowBandBreaksHt,
                e,
                "DoubleVCONarrowIFBandBreaks",
                false,
                -1);
        }

        /// <summary>
        /// Called when the wide band breaks cal file changes.
        /// </summary>
        /// <param name="sender">Reference to the object that sent the event.</param>
        /// <param name="e">Arguments of the event.</param>
        protected void WideBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same as NarrowBandBreaksRowChanged, but for the shared wide-IF cache and its file.
            BandBreaksRowChanged(
                VCOLiteBaseSynthesizer.sm_WideBandBreaksHt,
                e,
                "DoubleVCOWideIFBandBreaks",
                false,
                -1);
        }

        /// <summary>
        /// This function is called when LO band breaks file are changed and the value is updated in the the cache.
        /// </summary>
        /// <param name="sender">sender of the event.</param>
        /// <param name="e">allows access to the modified row.</param>
        protected virtual void LOBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // LO-frequency band breaks go to their own shared cache, with the boolean set to true.
            BandBreaksRowChanged(
                VCOLiteBaseSynthesizer.sm_LOBandBreaksHt,
                e,
                "DoubleVCOSynthBandBreaksLOFreq",
                true,
                -1);
        }

        /// <summary>
        /// Enumerates the LO spur and the RF residual response on the swept sweep and the FFT.
        /// </summary>
        protected override void InitializeFreqInLOSpurAndRFResidualResponse()
        {
            // initilaize LOSpurFreq array.
            SetupLoSpurPoints(-22.5e6, 740e6, 200e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand0);
            // Each call passes a start, a stop and a step in Hz, plus the list to fill by
            // reference. The step is 200 MHz for bands 0–3, 400 MHz for bands 4–13 and 800 MHz for
            // bands 14–21. Lists for bands 0–8 are VCOLiteBaseSynthesizer fields and those for
            // 9–12 are DoubleVCOBaseSynthesizer fields, all static and shared by every instance.
            SetupLoSpurPoints(777.5e6, 1250e6, 200e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand1);
            SetupLoSpurPoints(1177.5e6, 2050e6, 200e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand2);
            SetupLoSpurPoints(1977.5e6, 3080e6, 200e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand3);
            SetupLoSpurPoints(3177.5e6, 3650e6, 400e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand4);
            SetupLoSpurPoints(3577.5e6, 5100e6, 400e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand5);
            SetupLoSpurPoints(5177.5e6, 7000e6, 400e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand6);
            SetupLoSpurPoints(7177.5e6, 7580e6, 400e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand7);
            SetupLoSpurPoints(7622.5e6, 8150e6, 400e6, ref VCOLiteBaseSynthesizer.m_LOSpurFreqPointInBand8);
            SetupLoSpurPoints(8422.5e6, 8950e6, 400e6, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand9);
            SetupLoSpurPoints(9222.5e6, 9550e6, 400e6, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand10);
            SetupLoSpurPoints(9622.5e6, 10850e6, 400e6, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand11);
            SetupLoSpurPoints(10822.5e6, 12600e6, 400e6, ref DoubleVCOBaseSynthesizer.m_LOSpurFreqPointInBand12);
            // From band 13 on, the lists are this class's own static fields, which
            // GetLOSpurFreqList returns for segment indices 13–21.
            SetupLoSpurPoints(12822.5e6, 13050e6, 400e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand13);
            SetupLoSpurPoints(13622.5e6, 13800e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand14);
            SetupLoSpurPoints(13622.5e6, 15500e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand15);
            SetupLoSpurPoints(16022.5e6, 17050e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand16);
            SetupLoSpurPoints(17622.5e6, 19350e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand17);
            SetupLoSpurPoints(19977.5e6, 20777.5e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand18);
            SetupLoSpurPoints(21622.5e6, 22850e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand19);
            SetupLoSpurPoints(23222.5e6, 24250e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand20);
            SetupLoSpurPoints(24822.5e6, 26550e6, 800e6, ref DoubleVCOSynthesizer.m_LOSpurFreqPointInBand21);

            // initiailize RF Band1 and the others band responses on the swept sweep
            this.InstantiateResidualsLists();

            // Each residual list is paired with an RF range. Every range ends at the matching edge
            // of GetInitialBandBreakArrays and starts below the previous edge, so neighbouring
            // ranges overlap; for example, segment 0 ends at 740 MHz while segment 1 starts at 640
            // MHz.
            List<Tuple<ArrayList, Tuple<double, double>>> sweepFreqs = new List<Tuple<ArrayList, Tuple<double, double>>>();
            Tuple<double, double> t1 = new Tuple<double, double>(-80e+06, 740e+06);
            Tuple<double, double> t2 = new Tuple<double, double>(640e+06, 1250e+06);
            Tuple<double, double> t3 = new Tuple<double, double>(1150e+06, 2050e+06);
            Tuple<double, double> t4 = new Tuple<double, double>(1950e+06, 3080e+06);
            // Hook 26400 as low end vco from 26400 to 28000
            Tuple<double, double> t5 = new Tuple<double, double>(HighEndVCOFreqL, 3650e+06);
            Tuple<double, double> t6 = new Tuple<double, double>(3550e+06, 5.1e+09);
            Tuple<double, double> t7 = new Tuple<double, double>(5000e+06, 7000e+06);
            Tuple<double, double> t8 = new Tuple<double, double>(6900e+06, 7580e+06);
            Tuple<double, double> t9 = new Tuple<double, double>(7450e+06, 8150e+06);
            Tuple<double, double> t10 = new Tuple<double, double>(8050e+06, 8950e+06);
            Tuple<double, double> t11 = new Tuple<double, double>(8850e+06, 9550e+06);
            Tuple<double, double> t12 = new Tuple<double, double>(9450e+06, 10.85e+09);
            Tuple<double, double> t13 = new Tuple<double, double>(10750e+06, 12.6e+09);
            Tuple<double, double> t14 = new Tuple<double, double>(12500e+06, 13.05e+09);
            Tuple<double, double> t15 = new Tuple<double, double>(12950e+06, 13.8e+09);
            Tuple<double, double> t16 = new Tuple<double, double>(13400e+06, 15.5e+09);
            Tuple<double, double> t17 = new Tuple<double, double>(15450e+06, 17.05e+09);
            Tuple<double, double> t18 = new Tuple<double, double>(16950e+06, 19.35e+09);
            Tuple<double, double> t19 = new Tuple<double, double>(19250e+06, 21.05e+09);
            Tuple<double, double> t20 = new Tuple<double, double>(20950e+06, 22.85e+09);
            Tuple<double, double> t21 = new Tuple<double, double>(22750e+06, 24.25e+09);
            Tuple<double, double> t22 = new Tuple<double, double>(24150e+06, 26.55e+09);
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand0, t1));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand1, t2));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand2, t3));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand3, t4));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand4, t5));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand5, t6));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand6, t7));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand7, t8));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_SweptRFResiRespFreqInBand8, t9));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand9, t10));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand10, t11));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand11, t12));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOBaseSynthesizer.m_SweptRFResiRespFreqInBand12, t13));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand13, t14));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand14, t15));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand15, t16));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand16, t17));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand17, t18));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand18, t19));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand19, t20));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand20, t21));
            sweepFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand21, t22));

            // The swept lists are built from the swept residuals cache. The FFT lists below use
            // the same ranges but the FFT cache, and GetRFResidualResponseFreqList chooses between
            // the two sets depending on whether the user span is zero.
            this.AddFrequenciesAndSort(sweepFreqs, sm_EconUWSweptResidualsFreqHt);

            // initialize RF Band1 and the others band responses on FFT
            List<Tuple<ArrayList, Tuple<double, double>>> fftFreqs = new List<Tuple<ArrayList, Tuple<double, double>>>();
            // The FFT ranges repeat the swept ranges value for value, including the
            // HighEndVCOFreqL lower bound of the fifth range.
            Tuple<double, double> fftT1 = new Tuple<double, double>(-80e+06, 740e+06);
            Tuple<double, double> fftT2 = new Tuple<double, double>(640e+06, 1250e+06);
            Tuple<double, double> fftT3 = new Tuple<double, double>(1150e+06, 2050e+06);
            Tuple<double, double> fftT4 = new Tuple<double, double>(1950e+06, 3080e+06);
            // Hook 26400 as low end vco from 26400 to 28000
            Tuple<double, double> fftT5 = new Tuple<double, double>(HighEndVCOFreqL, 3650e+06);
            Tuple<double, double> fftT6 = new Tuple<double, double>(3550e+06, 5.1e+09);
            Tuple<double, double> fftT7 = new Tuple<double, double>(5000e+06, 7000e+06);
            Tuple<double, double> fftT8 = new Tuple<double, double>(6900e+06, 7580e+06);
            Tuple<double, double> fftT9 = new Tuple<double, double>(7450e+06, 8150e+06);
            Tuple<double, double> fftT10 = new Tuple<double, double>(8050e+06, 8950e+06);
            Tuple<double, double> fftT11 = new Tuple<double, double>(8850e+06, 9550e+06);
            Tuple<double, double> fftT12 = new Tuple<double, double>(9450e+06, 10.85e+09);
            Tuple<double, double> fftT13 = new Tuple<double, double>(10750e+06, 12.6e+09);
            Tuple<double, double> fftT14 = new Tuple<double, double>(12500e+06, 13.05e+09);
            Tuple<double, double> fftT15 = new Tuple<double, double>(12950e+06, 13.8e+09);
            Tuple<double, double> fftT16 = new Tuple<double, double>(13400e+06, 15.5e+09);
            Tuple<double, double> fftT17 = new Tuple<double, double>(15450e+06, 17.05e+09);
            Tuple<double, double> fftT18 = new Tuple<double, double>(16950e+06, 19.35e+09);
            Tuple<double, double> fftT19 = new Tuple<double, double>(19250e+06, 21.05e+09);
            Tuple<double, double> fftT20 = new Tuple<double, double>(20950e+06, 22.85e+09);
            Tuple<double, double> fftT21 = new Tuple<double, double>(22750e+06, 24.25e+09);
            Tuple<double, double> fftT22 = new Tuple<double, double>(24150e+06, 26.55e+09);
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand0, fftT1));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand1, fftT2));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand2, fftT3));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand3, fftT4));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand4, fftT5));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand5, fftT6));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand6, fftT7));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand7, fftT8));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(VCOLiteBaseSynthesizer.m_FftRFResiRespFreqInBand8, fftT9));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand9, fftT10));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand10, fftT11));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand11, fftT12));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand12, fftT13));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand13, fftT14));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand14, fftT15));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand15, fftT16));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand16, fftT17));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand17, fftT18));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand18, fftT19));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand19, fftT20));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand20, fftT21));
            fftFreqs.Add(new Tuple<ArrayList, Tuple<double, double>>(m_FftRFResiRespFreqInBand21, fftT22));
            this.AddFrequenciesAndSort(fftFreqs, DoubleVCOSynthesizer.sm_EconUWFftResidualsFreqHt);
        }

        /// <summary>
        /// Gets the RF residual response freq list for given segment index including the LO harmonic and the VCO harmonic.
        /// </summary>
        /// <param name="segIndex">Segment Index.</param>
        /// <returns>ArrayList of the frequencies at which the RF residual response occurs.</returns>
        protected override ArrayList GetRFResidualResponseFreqList(int segIndex)
        {
            // Only segment indices 0–21, the 22 segments of the band plan, are accepted; anything
            // else throws.
            if (segIndex < 0 || segIndex > 21)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::GetRFResidualResponseFreqList(): Invalid segIndex = {0}", segIndex));
            }

            // Segments 0–12 use the base-class lists; only segments 13–21 are resolved here.
            if (segIndex < 13)
            {
                return base.GetRFResidualResponseFreqList(segIndex);
            }

            ArrayList freqList = new ArrayList();

            // A zero user span (start and stop within 1e-6 Hz) selects the FFT residual lists; any
            // other span selects the swept ones. The chosen list's entries are copied into a new
            // ArrayList, so callers can append to or sort the result without altering the shared
            // static lists.
            if (Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1e-6)
            {
                switch (segIndex)
                {
                    case 13:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand13);
                        break;
                    case 14:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand14);
                        break;
                    case 15:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand15);
                        break;
                    case 16:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand16);

                        break;
                    case 17:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand17);

                        break;
                    case 18:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand18);

                        break;
                    case 19:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand19);

                        break;
                    case 20:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand20);

                        break;
                    case 21:
                        freqList.AddRange(DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand21);
                        break;
                }
            }
            else
            {
                switch (segIndex)
                {
                    case 13:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand13);
                        break;
                    case 14:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand14);
                        break;
                    case 15:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand15);
                        break;
                    case 16:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand16);

                        break;
                    case 17:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand17);

                        break;
                    case 18:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand18);

                        break;
                    case 19:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand19);

                        break;
                    case 20:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand20);

                        break;
                    case 21:
                        freqList.AddRange(DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand21);
                        break;
                }
            }

            return freqList;
        }

        /// <summary>
        /// Finds start and stop indices.
        /// </summary>
        /// <param name="segmentBreak">Segment break values.</param>
        /// <param name="currentStartCenterFreq">Current start frequency.</param>
        /// <param name="currentStopCenterFreq">Current stop frequency.</param>
        /// <param name="startSegIndex">Start segment index.</param>
        /// <param name="stopSegIndex">Stop segment index.</param>
        protected override void FindStartStopIndices(double[] segmentBreak, double currentStartCenterFreq, double currentStopCenterFreq, ref int startSegIndex, ref int stopSegIndex)
        {
            // Each index is written only while it is still -1, so callers must pass -1 to have it
            // found; any other value passed in is kept. The scan takes the first edge at or above
            // each frequency and uses the segment just below it. With the initial edges, a 1 GHz
            // start first meets 1250 MHz at i = 2, which gives segment 1.
            int i = 0;
            for (i = 0; i < segmentBreak.Length; i++)
            {
                if (currentStartCenterFreq <= segmentBreak[i] && startSegIndex == -1)
                {
                    startSegIndex = i - 1;
                    if (startSegIndex < 0)
                    {
                        // A start at or below the first edge would give -1, so it is clamped to
                        // segment 0; the stop index has no such clamp.
                        startSegIndex = 0;
                    }
                }

                if (currentStopCenterFreq <= segmentBreak[i] && stopSegIndex == -1)
                {
                    stopSegIndex = i - 1;
                }
            }

            // After the loop, i equals segmentBreak.Length, so the array must not be empty. A stop
            // above the last edge is still -1 at this point and is placed in the last segment,
            // Length - 2. With the 23 initial edges, a 27 GHz stop gives 21, while a stop at or
            // below the first edge stays -1.
            if (stopSegIndex < 0 && currentStopCenterFreq > segmentBreak[i - 1])
            {
                stopSegIndex = i - 2;
            }
        }

        /// <summary>
        /// Sets the up moving2nd LO value - which will determine which residuals to move 2nd lo.
        /// </summary>
        /// <param name="ResBW">RBW.</param>
        /// <param name="span">Span.</param>
        /// <param name="currentStartCenterFreq">Current start frequency.</param>
        /// <param name="currentStopCenterFreq">Current stop frequency.</param>
        protected override void SetupMoving2ndLOValue(double ResBW, double span, ref double currentStartCenterFreq, ref double currentStopCenterFreq)
        {
            // The thresholds are a 500 kHz RBW and a 75 MHz span. A narrow RBW with a wider span
            // moves the 2nd LO only around RF residuals, and a narrow RBW with a span up to 75 MHz
            // handles LO spurs too. An RBW above 500 kHz leaves m_moving2ndLOSelect and both
            // frequencies as they were.
            if (ResBW <= 500000 && span > 75000000)
            {
                m_moving2ndLOSelect = Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse;
            }
            else if (span <= 75000000 && ResBW <= 500000)
            {
                m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse;
                // A non-zero narrow span is widened by 2.5 MHz on each side; for example,
                // 1.000–1.050 GHz becomes 0.9975–1.0525 GHz. A zero span keeps its single
                // frequency, so the FFT residual choice based on a zero span still applies.
                if (Math.Abs(span) >= 1e-6)
                {
                    currentStartCenterFreq = currentStartCenterFreq - 2500000;
                    currentStopCenterFreq = currentStopCenterFreq + 2500000;
                }
            }
        }

        /// <summary>
        /// Calculates the IF frequency.
        /// </summary>
        /// <param name="rfBand">RF Band.</param>
        /// <param name="SecondLOFreq">Second Lo Frequency.</param>
        /// <returns>
        /// Calculated IF freq.
        /// </returns>
        protected override double CalculateIFFreq(int rfBand, double SecondLOFreq)
        {
            double ifFreq;
            // Bands 0, 8 and 10 add the 2nd LO to m_CurrentIFreq, band 1 adds twice the 2nd LO,
            // and every other band subtracts m_CurrentIFreq from the 2nd LO. With m_CurrentIFreq
            // at 100 MHz and a 50 MHz 2nd LO, bands 0, 8 and 10 give 150 MHz, band 1 gives 200 MHz
            // and band 2 gives -50 MHz.
            if (rfBand == 0 || rfBand == 10 || rfBand == 8)
            {
                ifFreq = this.m_CurrentIFreq + SecondLOFreq;
            }
            else if (rfBand == 1)
            {
                ifFreq = this.m_CurrentIFreq + (2 * SecondLOFreq);
            }
            else
            {
                ifFreq = -this.m_CurrentIFreq + SecondLOFreq;
            }

            return ifFreq;
        }

        /// <summary>
        /// Gets Current Segment freq array to move 2ndLO.
        /// </summary>
        /// <param name="segIndex">Segment Index.</param>
        /// <param name="arg">Move2ndSelect argument.</param>
        /// <returns>Frequency segments that are determined to move 2ndLO</returns>
        protected override double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg)
        {
            double[] currentSegmentFreqArr;
            ArrayList move2ndLOFreqArrList = new ArrayList();

            // Both lookups return fresh copies and throw for a segIndex outside 0–21, so the zone
            // lists built below can be merged and sorted without touching the shared tables.
            ArrayList loSpurFreqList = this.GetLOSpurFreqList(segIndex);
            ArrayList rfResidRespFreqList = this.GetRFResidualResponseFreqList(segIndex);

            // In segments 4–7, RF residual zones are 5 MHz wide instead of the 1.2 MHz used
            // elsewhere; LO spur zones are 3.2 MHz wide in every segment.
            if (segIndex == 4 || segIndex == 5 || segIndex == 6 || segIndex == 7)      //these bands are for doubleVCO RF band 1.
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }
                else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(rfResidRespFreqList, m_Move2ndLOWidth_InRFBand1ResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    move2ndLOFreqArrList = loSpurFreqList;
                    // In the combined case, spur zones and residual zones are appended into one
                    // list and sorted ascending, so the two kinds are interleaved by frequency in
                    // the returned array.
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(move2ndLOFreqArrList, m_Move2ndLOWidth_InLOSpur);
                    move2ndLOFreqArrList.AddRange(this.FreqToFreqBandWidthOfMoving2ndLO(rfResidRespFreqList, m_Move2ndLOWidth_InRFBand1ResidualResp));
                    move2ndLOFreqArrList.Sort();
                }
            }
            else
            {
                if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
                {
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                }

                if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
                {
                    // Outside segments 4–7, residual zones use the narrower 1.2 MHz width in both
                    // the residual-only and the combined selection.
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(rfResidRespFreqList, m_Move2ndLOWidth_InRFResidualResp);
                }
                else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
                {
                    move2ndLOFreqArrList = this.FreqToFreqBandWidthOfMoving2ndLO(loSpurFreqList, m_Move2ndLOWidth_InLOSpur);
                    move2ndLOFreqArrList.AddRange(this.FreqToFreqBandWidthOfMoving2ndLO(rfResidRespFreqList, m_Move2ndLOWidth_InRFResidualResp));
                    move2ndLOFreqArrList.Sort();
                }
            }

            // Any other selection leaves the list empty and gives a zero-length array.
            // ToArray(typeof(double)) needs every element to be a double, or it throws
            // InvalidCastException.
            currentSegmentFreqArr = (double[])move2ndLOFreqArrList.ToArray(typeof(double));

            return currentSegmentFreqArr;
        }

        /// <summary>
        /// Gets the LO spur freq list for given segment index.
        /// </summary>
        /// <param name="segIndex">Segment Index.</param>
        /// <returns>
        /// Array list of the Frequencies at which the LO spur occurs.
        /// </returns>
        protected override ArrayList GetLOSpurFreqList(int segIndex)
        {
            // Uses the same 0–21 range check and the same base delegation for 0–12 as
            // GetRFResidualResponseFreqList. LO spur lists have no swept or FFT split.
            if (segIndex < 0 || segIndex > 21)
            {
                throw new Exception(string.Format("DoubleVCOSynthesizer::GetLOSpurFreqList(): Invalid segIndex = {0}", segIndex));
            }

            if (segIndex < 13)
            {
                return base.GetLOSpurFreqList(segIndex);
            }

            // Copying into a new list keeps the static spur list unchanged when callers add to or
            // sort the result.
            ArrayList freqList = new ArrayList();
            switch (segIndex)
            {
                case 13:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand13);
                    break;
                case 14:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand14);
                    break;
                case 15:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand15);
                    break;
                case 16:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand16);

                    break;
                case 17:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand17);

                    break;
                case 18:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand18);

                    break;
                case 19:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand19);

                    break;
                case 20:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand20);

                    break;
                case 21:
                    freqList.AddRange(DoubleVCOSynthesizer.m_LOSpurFreqPointInBand21);
                    break;
            }

            return freqList;
        }

        /// <summary>
        /// Instantiate the residual lists ( Response and LOSpur Frequency Lists).
        /// </summary>
        protected override void InstantiateResidualsLists()
        {
            // The base creates the lists for the lower segments first; this class then adds the
            // lists for its segments 13–21.
            base.InstantiateResidualsLists();

            // A list is created only while its field is still null, so a repeated call keeps the
            // existing object and whatever it already holds.
            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand13 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand13 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand14 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand14 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand15 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand15 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand16 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand16 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand17 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand17 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand18 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand18 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand19 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand19 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand20 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand20 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand21 == null)
            {
                DoubleVCOSynthesizer.m_SweptRFResiRespFreqInBand21 = new ArrayList();
            }

            // The FFT lists follow the same lazy rule. The LO spur lists for these bands are not
            // created here but are passed by reference to SetupLoSpurPoints.
            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand13 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand13 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand14 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand14 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand15 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand15 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand16 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand16 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand17 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand17 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand18 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand18 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand19 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand19 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand20 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand20 = new ArrayList();
            }

            if (DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand21 == null)
            {
                DoubleVCOSynthesizer.m_FftRFResiRespFreqInBand21 = new ArrayList();
            }
        }

        /// <summary>
        /// Gets the cycle slip from lo mode.
        /// </summary>
        /// <param name="loMode">Mode selected by user.</param>
        /// <returns>
        /// Returns cycle slip. (Double).
        /// </returns>
        protected override double GetCycleSlipFromLoMode(LOMode loMode)
        {
            double cycleSlip;
            // Low and LowImage modes get a cycle slip of 1e-4, and High and HighImage get 2e-5,
            // five times smaller. Any other LO mode throws, so callers must pass one of these
            // four.
            if (loMode == LOMode.Low || LOMode.LowImage == loMode)
            {
                cycleSlip = 1.0e-4;
            }
            else if (LOMode.High == loMode || LOMode.HighImage == loMode)
            {
                cycleSlip = 2.0e-5;
            }
            else
            {
                throw new Exception("Invalid LO Mode");
            }

            return cycleSlip;
        }

        #endregion
    }
}
