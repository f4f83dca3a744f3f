/*
 * Plans LO tuning for a YTO synthesizer. It chooses band-break and synthesizer-factor tables by
 * mode and IF frequency, and maps band indexes to harmonic bands under band lock, LO nulling and
 * PS offsets. It also splits wide dual-loop sweeps into smaller segments and builds one LO
 * data-acquisition segment per sweep segment. Calibration data lives in static tables shared by
 * every instance; they are filled by cal-file ItemChanged handlers that the first instance to Bind
 * subscribes and only that instance removes in Shutdown. Init must run before spur lookups can
 * return anything, because it creates the sorted spur tables; spur and MLIF-limit reads lock those
 * lists or a handler delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS {
    /// <summary>
    /// Instances share the static calibration state; per-instance state is the gating settings, the
    /// locks and the tables that BindDataTables points m_bandBreakHt and m_InternalHt at.
    /// </summary>
    public class YTOSynthesizer : Synthesizer {
        #region Construction
        /// <summary>
        /// Allocates each shared static table only while it is still null, so the first constructed
        /// instance creates them and later instances reuse the same objects; the check-then-assign
        /// pairs take no lock. The three capability strings fill slots 0 to 2 of m_Capabilities.
        /// </summary>
        public YTOSynthesizer() {
            // This object must support nonthreadsafe synchronous operations
            if (null == sm_NarrowBandBreaksHt) {
                sm_NarrowBandBreaksHt = new Hashtable();
            }
            if (null == sm_40MHzIFBWBandBreaksHt) {
                sm_40MHzIFBWBandBreaksHt = new Hashtable();
            }
            if (null == sm_WideBandBreaksHt) {
                sm_WideBandBreaksHt = new Hashtable();
            }
            if (null == sm_UltraWideBandBreaksHt) {
                sm_UltraWideBandBreaksHt = new Hashtable();
            }
            if (null == sm_DualUltraWideBandBreaksHt) {
                sm_DualUltraWideBandBreaksHt = new Hashtable();
            }
            if (null == sm_LOBandBreaksHt) {
                sm_LOBandBreaksHt = new Hashtable();
            }
            if (null == sm_SynthFactorsHt) {
                sm_SynthFactorsHt = new Hashtable();
            }
            if (null == sm_SynthFactorsLOFreqHt) {
                sm_SynthFactorsLOFreqHt = new Hashtable();
            }
            if (null == sm_MLIFreqSpurs) {
                sm_MLIFreqSpurs = new List<FreqSpurData>();
            }
            if (null == sm_LOFreqSpurs) {
                sm_LOFreqSpurs = new List<FreqSpurData>();
            }
            if (null == sm_NarrowBandBreaksWithPSHt) {
                sm_NarrowBandBreaksWithPSHt = new Hashtable();
            }
            if (null == sm_SynthFactorsWithPSHt) {
                sm_SynthFactorsWithPSHt = new Hashtable();
            }

            m_Capabilities[0] = "YTO_EP1";
            m_Capabilities[1] = "FixedTuned,Swept";
            m_Capabilities[2] = "SLW,SLN,DLW,DLN";
        }
        #endregion

        /// <summary>
        /// The setter discards the assigned value and stores -1 in the base property, so assigning
        /// any lock leaves it at -1, the same value Init assigns; the getter passes the base value
        /// through.
        /// </summary>
        public override int LOBandLock {
            get {return base.LOBandLock;}
            set {base.LOBandLock = -1;}
        }
        /// <summary>
        /// This getter and the ones below throw whenever read on this class; only a subclass that
        /// overrides them returns a value.
        /// </summary>
        public virtual short MLPretuneDAC {
            get {throw new Exception("YTOSynthesizer::get_MLPretuneDAC() Cannot execute on this object");}
        }
        public virtual int MLPretuneSlopeDivisor {
            get {throw new Exception("YTOSynthesizer::get_MLPretuneSlopeDivisor() Cannot execute on this object");}
        }
        public virtual int SrdBiasDacMidRange {
            get {throw new Exception("YTOSynthesizer::get_SrdBiasDacMidRange() Cannot execute on this object");}
        }
        public virtual uint SrdBiasDacMinCount {
            get {
                // These two shouldn't be necessary to implement
                throw new Exception("YTOSynthesizer::get_SrdBiasDacMinCount() Cannot execute on this object");
            }
        }
        public virtual uint SrdBiasDacMaxCount {
            get {
                // See note, above
                throw new Exception("YTOSynthesizer::get_SrdBiasDacMaxCount() Cannot execute on this object");
            }
        }
        public virtual int SrdBiasDacFreqSetting {
            get {throw new Exception("YTOSynthesizer::get_SrdBiasDacFreqSetting() Cannot execute on this object");}
        }
        /// <summary>
        /// Reports whether mlif times sm_MLIFCardinalTestFactor lies within
        /// sm_MLIFFractionTestLimit of a whole number. Both values default to 6e-8 and are replaced
        /// by rows of YTOLOPhaseAccumulatorPreset. With the defaults, 50e6 gives 3.0, distance 0,
        /// so true; 50.5e6 gives 3.03, distance 0.03, so false.
        /// </summary>
        public static bool MLIFCardinalTest(double mlif) {
            bool retVal = false;
            double result = mlif * sm_MLIFCardinalTestFactor;
            // Floor(result + 0.5) rounds to the nearest integer with halves going up, so
            // resultTest is the distance to that integer, from 0 to 0.5.
            double resultTest = Math.Abs(result - Math.Floor(result + 0.5));
            if (resultTest <= sm_MLIFFractionTestLimit) {
                retVal = true;
            }

            return retVal;
        }

        #region STATIC PROPERTIES
        public static double SsmClockFreq {
            get {return SSM_CLK;}
        }
        /// <summary>
        /// Returns the 25 MHz YTOLOMinMLIFreq constant, which also seeds the MLIF spur bounds.
        /// </summary>
        public static double OffsetLoopStepClock {
            get {return YTOLOMinMLIFreq;}
        }
        /// <summary>
        /// The clip limits start at 3.5e9 and 9.0e9 and are replaced by rows of
        /// LO_DLoopBandBreaksLOFreq in LOBandBreaksRowChanged.
        /// </summary>
        public static double MinLOFreq {
            get {return sm_ClipMinLOFreq;}
        }
        public static double MaxLOFreq {
            get {return sm_ClipMaxLOFreq;}
        }
        /// <summary>
        /// 65535 is the largest value a 16-bit unsigned count can hold, returned here as a uint.
        /// </summary>
        public static uint MaxStepCount {
            get {return 65535;}
        }
        /// <summary>
        /// The shared table is allocated by Bind only when external mixing is supported; it stays
        /// null otherwise, and Shutdown of the connecting instance sets it back to null.
        /// </summary>
        protected override System.Collections.Hashtable ExternalMixingBandTables
        {
            get
            {
                return sm_ExternalMixingBandTableHt;
            }
        }
        #endregion

        /// <summary>
        /// Binds to the hardware manager. Then, only while no connecter is set, it subscribes to
        /// the ItemChanged event of each calibration file. Each delegate is kept in a static field
        /// so that Shutdown can remove that exact delegate. A file that GetCalFile returns as null,
        /// or as another type, is skipped and its handler field stays null. The handlers are
        /// instance methods of the connecter but write static tables, so every instance sees the
        /// data.
        /// </summary>
        public override void Bind(HardwareManager hwMgr) {
            base.Bind(hwMgr);

            // This is a hack
            SpecifyLOFreqs = false;

            // sm_DataTableEventsConnecter doubles as the guard: a later Bind on any instance finds
            // it set and subscribes nothing, so no file gets a second copy of its handler.
            if (null == sm_DataTableEventsConnecter) {
                sm_DataTableEventsConnecter = this;

                if (ExternalMixingSupported) {
                    // Mixing signal is injected
                    // This must be allocated before the event is connected
                    sm_ExternalMixingBandTableHt = new Hashtable();
                }

                BasicCalFile dbtable;

                // Narrow band
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile;
                if (null != dbtable) {
                    // The assignment inside += stores the new delegate in the static field and
                    // subscribes it in a single expression, so the field is set before the file
                    // can call the handler.
                    dbtable.ItemChanged += sm_NarrowIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
                }

                // FortyMHz IFBW band
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_40MHzIFBWBandBreaks = new BasicCalFile.ItemChangedEventHandler(FortyMHzIFBWBandBreaksRowChanged);
                }

                // Wide band
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_WideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(WideBandBreaksRowChanged);
                }

                // Ultra-wide band
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_UltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(UltraWideBandBreaksRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_DualUltraWideIFBandBreaks = new BasicCalFile.ItemChangedEventHandler(DualUltraWideBandBreaksRowChanged);
                }

                // LO frequencies for the LO band breaks(not supported)
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile;
                // Rows of this file also set the MinLOFreq and MaxLOFreq clip values; see
                // LOBandBreaksRowChanged.
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_SynthBandBreaksLOFreq = new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
                }

                // Synthesizer factors
                SynthCalFile synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile;
                // SynthCalFile has its own event handler type, so the factor files go through a
                // separate variable and delegate type.
                if (null != synthDbtable) {
                    synthDbtable.ItemChanged += sm_SynthInternalFactors = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
                }
                synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile;
                if (null != synthDbtable) {
                    synthDbtable.ItemChanged += sm_SynthInternalFactorsLOFreq = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsLOFreqRowChanged);
                }

                // Dual Loop enable and max rates
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_DualLoopEnableHandler = new BasicCalFile.ItemChangedEventHandler(DualLoopEnableRowChanged);
                }
                dbtable =
                    AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRates") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_MaxSweepRatesHandler = new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOMLIFOffsetLimits") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_MLIFOffsetFreqHandler = new BasicCalFile.ItemChangedEventHandler(MLIFOffsetFreqRowChanged);
                }
                // The MLI spur file fills sm_MLIFreqSpurs; the two LO spur files below share
                // sm_LOFreqSpurs at different record offsets.
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOMLIFreqSpurTable") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_MLIFreqSpurHandler = new BasicCalFile.ItemChangedEventHandler(MLIFreqSpurTableRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOFreqSpurTable") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_LOFreqSpurHandler = new BasicCalFile.ItemChangedEventHandler(LOFreqSpurTableRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOFreq4800MHzSpurData") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_LO4800MHzSpurHandler = new BasicCalFile.ItemChangedEventHandler(LO4800MHzSpurDataRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOPreSweepTimes") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_PreSweepTimeHandler = new BasicCalFile.ItemChangedEventHandler(PreSweepTimeDataRowChanged);
                }
                dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOPhaseAccumulatorPreset") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_PhaseAccumPresetHandler = new BasicCalFile.ItemChangedEventHandler(PhaseAccumPresetDataRowChanged);
                }

                // PS Narrow band
                dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaksWithPS") as BasicCalFile;
                if (null != dbtable) {
                    dbtable.ItemChanged += sm_NarrowIFBandBreaksWithPS = new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksWithPSRowChanged);
                }

                // PS Synthesizer factors
                synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactorsWithPS") as SynthCalFile;
                if (null != synthDbtable) {
                    synthDbtable.ItemChanged += sm_SynthInternalFactorsWithPS = new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsWithPSRowChanged);
                }
            }
        }
        /// <summary>
        /// Resets the band locks and gating state of this instance. It then creates each sorted
        /// spur table once, sorting the spur rows already delivered. Until these tables exist, spur
        /// row handlers only fill the master lists and skip sorting, and GetMLIFLimits and
        /// MLIFinSpurRange return null.
        /// </summary>
        public override void Init() {
            BandLock = -1;

            // State for this object
            LOBandLock = -1;
            GateMethod = Agilent.Physics.GateMethod.HardwareGate;
            GateType = Agilent.Physics.GateType.None;
            TGState = false;
            RFPreselStepMode = false;
           
            // Creating and sorting the table together means later row changes find it non-null and
            // re-sort it themselves.
            if(sm_MLIFreqSpurTable == null)
            {
                sm_MLIFreqSpurTable = new List<FreqSpurData>();
                SortMLIFreqSpurTable();
            }

            if(sm_LOFreqSpurTable == null)
            {
                sm_LOFreqSpurTable = new List<FreqSpurData>();
                SortLOFreqSpurTable();
            }
        }
        /// <summary>
        /// Only the instance that subscribed in Bind unsubscribes; any other instance goes straight
        /// to base.Shutdown. Each file is fetched again by name, so removal depends on GetCalFile
        /// returning the object it returned in Bind. The static band, factor and spur tables keep
        /// their contents; only the external mixing table is dropped.
        /// </summary>
        public override void Shutdown() {
            if (this == sm_DataTableEventsConnecter) {
                BasicCalFile dbtable;

                if(sm_NarrowIFBandBreaks != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaks") as BasicCalFile;
                    dbtable.ItemChanged -= sm_NarrowIFBandBreaks;
                    sm_NarrowIFBandBreaks = null;
                }

                if (sm_40MHzIFBWBandBreaks != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoop40MHzIFBWBandBreaks") as BasicCalFile;
                    dbtable.ItemChanged -= sm_40MHzIFBWBandBreaks;
                    sm_40MHzIFBWBandBreaks = null;
                }

                if (sm_WideIFBandBreaks != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopWideIFBandBreaks") as BasicCalFile;
                    dbtable.ItemChanged -= sm_WideIFBandBreaks;
                    sm_WideIFBandBreaks = null;
                }

                if (sm_UltraWideIFBandBreaks != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopUltraWideIFBandBreaks") as BasicCalFile;
                    dbtable.ItemChanged -= sm_UltraWideIFBandBreaks;
                    sm_UltraWideIFBandBreaks = null;
                }

                if (sm_DualUltraWideIFBandBreaks != null)
                {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopDualUltraWideIFBandBreaks") as BasicCalFile;
                    dbtable.ItemChanged -= sm_DualUltraWideIFBandBreaks;
                    sm_DualUltraWideIFBandBreaks = null;
                }

                if (sm_SynthBandBreaksLOFreq != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopBandBreaksLOFreq") as BasicCalFile;
                    dbtable.ItemChanged -= sm_SynthBandBreaksLOFreq;
                    sm_SynthBandBreaksLOFreq = null;
                }

                if (null != sm_SynthInternalFactors) {
                    SynthCalFile synthDbtable;

                    synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactors") as SynthCalFile;
                    synthDbtable.ItemChanged -= sm_SynthInternalFactors;
                    sm_SynthInternalFactors = null;
                }

                if (null != sm_SynthInternalFactorsLOFreq) {
                    SynthCalFile synthDbtable;

                    synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalLOFreq") as SynthCalFile;
                    synthDbtable.ItemChanged -= sm_SynthInternalFactorsLOFreq;
                    sm_SynthInternalFactorsLOFreq = null;
                }
                if(sm_DualLoopEnableHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile;
                    dbtable.ItemChanged -= sm_DualLoopEnableHandler;
                    sm_DualLoopEnableHandler = null;
                }
                if(sm_MaxSweepRatesHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRates") as BasicCalFile;
                    dbtable.ItemChanged -= sm_MaxSweepRatesHandler;
                    sm_MaxSweepRatesHandler = null;
                }
                if(sm_MLIFOffsetFreqHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOMLIFOffsetLimits") as BasicCalFile;
                    dbtable.ItemChanged -= sm_MLIFOffsetFreqHandler;
                    sm_MLIFOffsetFreqHandler = null;
                }
                if(sm_MLIFreqSpurHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOMLIFreqSpurTable") as BasicCalFile;
                    dbtable.ItemChanged -= sm_MLIFreqSpurHandler;
                    sm_MLIFreqSpurHandler = null;
                }
                if(sm_LOFreqSpurHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOFreqSpurTable") as BasicCalFile;
                    dbtable.ItemChanged -= sm_LOFreqSpurHandler;
                    sm_LOFreqSpurHandler = null;
                }
                if(sm_LO4800MHzSpurHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOFreq4800MHzSpurData") as BasicCalFile;
                    dbtable.ItemChanged -= sm_LO4800MHzSpurHandler;
                    sm_LO4800MHzSpurHandler = null;
                }
                if(sm_PreSweepTimeHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOPreSweepTimes") as BasicCalFile;
                    dbtable.ItemChanged -= sm_PreSweepTimeHandler;
                    sm_PreSweepTimeHandler = null;
                }
                if(sm_PhaseAccumPresetHandler != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("YTOLOPhaseAccumulatorPreset") as BasicCalFile;
                    dbtable.ItemChanged -= sm_PhaseAccumPresetHandler;
                    sm_PhaseAccumPresetHandler = null;
                }

                // With the reference gone, LockExternalMixingBandTables and
                // UnlockExternalMixingBandTables do nothing until a later Bind allocates a new
                // table.
                if (null != sm_ExternalMixingBandTableHt)
                {
                    sm_ExternalMixingBandTableHt = null;
                }

                if(sm_NarrowIFBandBreaksWithPS != null) {
                    dbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaksWithPS") as BasicCalFile;
                    dbtable.ItemChanged -= sm_NarrowIFBandBreaksWithPS;
                    sm_NarrowIFBandBreaksWithPS = null;
                }
                if (null != sm_SynthInternalFactorsWithPS) {
                    SynthCalFile synthDbtable;

                    synthDbtable = AlignDataFactory.Instance.GetCalFile("LO_DLoopSynthInternalFactorsWithPS") as SynthCalFile;
                    synthDbtable.ItemChanged -= sm_SynthInternalFactorsWithPS;
                    sm_SynthInternalFactorsWithPS = null;
                }

                // Clearing the connecter lets the next Bind, on this or any instance, subscribe
                // every handler again.
                sm_DataTableEventsConnecter = null;
            }

            base.Shutdown();
        }
        public override bool DualLoopCapable() {
            return true;
        }
        /// <summary>
        /// Treats each base capability entry as the start of a range that ends at the next entry.
        /// For dual-loop modes with a user span over 2.5 MHz, it adds extra break points inside the
        /// part of each range that overlaps the user span, cut into equal segments. Example: base
        /// {3.0e9, 3.1e9} and a user span of 3.02e9 to 3.05e9 overlap by 30 MHz, which is over 15
        /// MHz. Ceiling(30/5) gives 6 segments of 5 MHz, so the output is 3.0e9, 3.025e9, 3.03e9,
        /// 3.035e9, 3.04e9, 3.045e9, 3.1e9.
        /// </summary>
        public override double[] CalculateCapability(Agilent.Physics.LOMode mode, Agilent.Physics.PreAmpMode preamp) {
            // Split Dual loop segments
            if (Synthesizer.DualLoop(mode)
                    && Math.Abs(UserStopCenterFreq - UserStartCenterFreq) > DualLoopOneSegmentSpanLimit) {
                ArrayList capList = new ArrayList();

                double[] fullCap = base.CalculateCapability(mode, preamp);
                for (int x = 0; x < fullCap.Length; x++) {
                    double start = fullCap[x];

                    // Deal with the end of the region
                    double stop;
                    // The last entry has no successor, so its range has zero width. Even when it
                    // passes the overlap tests, span is then 0 and only its start is added.
                    if (x < fullCap.Length - 1) {
                        stop = fullCap[x + 1];
                    }
                    else {
                        // Add the last index
                        stop = fullCap[x];
                    }

                    // Every branch adds the range start exactly once, so each base entry appears
                    // in the output; ranges outside the user span contribute nothing else.
                    if (UserStartCenterFreq >= stop) {
                        // Useless range
                        capList.Add(start);
                    }
                    else if (UserStopCenterFreq <= start) {
                        // Useless range
                        capList.Add(start);
                    }
                    else {
                        // Add the range
                        capList.Add(start);

                        // Determine the total length of the overlapping region
                        int numSeg;
                        // span covers only the overlap, so a user span that begins inside this
                        // range is split from the user start, not from the range start.
                        double span = Math.Min(UserStopCenterFreq, stop)
                            - Math.Max(UserStartCenterFreq, start);
                        // Spans up to 2.5, 7, 13 and 15 MHz take 1 to 4 segments. Wider spans use
                        // Ceiling(span / 5 MHz) pieces, e.g. 22 MHz gives Ceiling(4.4) = 5. Adding
                        // 0.5 before the int cast leaves the whole-numbered Ceiling result
                        // unchanged.
                        if (span <= DualLoopOneSegmentSpanLimit) {
                            // Min number of segments is 1
                            numSeg = 1;
                        }
                        else if (span <= DualLoopTwoSegmentSpanLimit) {
                            numSeg = 2;
                        }
                        else if (span <= DualLoopThreeSegmentSpanLimit) {
                            numSeg = 3;
                        }
                        else if (span <= DualLoopFourSegmentSpanLimit) {
                            numSeg = 4;
                        }
                        else {
                            // Determine the least number of segments (rounded up)
                            numSeg = (int)(Math.Ceiling(span / DualLoopMaximumSingleSegmentSpan) + 0.5);
                        }

                        // Now divide the region
                        double segWidth = span / (double)numSeg;
                        // Adds numSeg - 1 inner points; the range start is already in the list,
                        // and the next entry's start closes the last segment.
                        for (int divLoop = 1; divLoop < numSeg; divLoop++) {
                            capList.Add(Math.Max(UserStartCenterFreq, start)
                                + divLoop * segWidth);
                        }
                    }
                }

                // ArrayList.ToArray(typeof(double)) returns a typed Array, so the cast to double[]
                // succeeds.
                return (double[])capList.ToArray(typeof(double));
            }

            return base.CalculateCapability(mode, preamp);
        }
        /// <summary>
        /// Turns a band-break index into an RF harmonic band from 0 to 6, or -1. Without a band
        /// lock, external mixing reads RFBand from its internal table, and index 0 maps to itself.
        /// Other indexes drop one when LONullingSupported and a further 14 or 15 when
        /// PSFreqsInEffect. Examples: with nulling and no PS, index 3 gives 2; with nulling and PS,
        /// index 16 gives 16 - 1 - 14 = 1. A BandLock from 0 to 6 is returned whatever the index.
        /// </summary>
        public override int MapLOBandToHarmonicBand(int bandBreakIndex) {
            int returnVal = -1;

            // BandLock -1 means no lock, so the result depends on the index; any other BandLock
            // decides the result alone.
            if (-1 == BandLock) {
                // In YTO Synthesizer Band 0 is the Multi-band LO
                // Bands 1-6 are YIG Sweeper 1st LO bands
                if (bandBreakIndex < 0) {
                    returnVal = -1;
                }
                else if (ExternalMixingEnabled && m_ExtMixBandInfo != null) {
                    try {
                        // A key missing from the table, or any other failure while reading it, is
                        // caught and gives -1.
                        InternalTable item = (InternalTable)m_ExtMixBandInfo.IntTableInfo[bandBreakIndex.ToString()];
                        returnVal = item.RFBand;
                    }
                    catch {
                        returnVal = -1;
                    }
                }
                else if (0 == bandBreakIndex) {
                    returnVal = bandBreakIndex;
                }
                else {
                    // sm_bandBreaksHt is missing the Multi-Band LO
                    returnVal = bandBreakIndex - (LONullingSupported ? 1 : 0);
                    // The PS offset is 14 with LO nulling and 15 without, the same pair
                    // SetPriority and the two BandLockAdjust methods use for their index
                    // arithmetic.
                    if (PSFreqsInEffect && LONullingSupported) {
                        returnVal = returnVal - 14;
                    } else if (PSFreqsInEffect && !LONullingSupported) {
                        returnVal = returnVal - 15;
                    }

                    // This is really checking if bandBreakIndex < 1 || bandBreakIndex > 6
                    if (0 > returnVal || 6 < returnVal) {
                        returnVal = -1;
                    }

                    // With PS in effect, any index that fell outside 0 to 6, and so was just set
                    // to -1, becomes 0 instead.
                    if (PSFreqsInEffect && returnVal < 0) {
                        returnVal = 0;
                    }
                }
            }
            else if (BandLock < 0 || BandLock > 6) {
                returnVal = -1;
            }
            else {
                returnVal = BandLock;
            }

            return returnVal;
        }
        /// <summary>
        /// For a split dual-loop sweep, breakCount indexes the split list from CalculateCapability,
        /// whose entries are not base band indexes. This method maps the split point back to the
        /// base range that contains it. All other cases defer to the base method.
        /// </summary>
        public override int GetBandBreakIndex(SweepSegmentInfo segment, int breakCount) {
            if (Synthesizer.DualLoop(segment.LOMode)
                && Math.Abs(UserStopCenterFreq - UserStartCenterFreq) > DualLoopOneSegmentSpanLimit) {

                // Both lists are rebuilt on each call from the current user start and stop
                // frequencies.
                double[] fullCap = CalculateCapability(segment.LOMode, segment.PreAmpModeSetting);
                double[] rawFullCap = base.CalculateCapability(segment.LOMode, segment.PreAmpModeSetting);

                double stopCenterFreq = fullCap[breakCount];

                // NOTE: ODD - The last band (6) probably doesn't
                // have it's stop 'center freq' set correctly
                // Just return it.

                for (int x = 0; x < rawFullCap.Length - 1; ++x) {
                    // Continuing the CalculateCapability example, split point 3.035e9 lies in
                    // [3.0e9, 3.1e9) and returns index 0. A point equal to a base entry belongs to
                    // the range that entry starts.
                    if (rawFullCap[x] <= stopCenterFreq
                        && rawFullCap[x + 1] > stopCenterFreq) {
                        return x;
                    }
                }

                // If you hit this then there is a bug in binary
                return rawFullCap.Length - 1;
            }
            else {
                return base.GetBandBreakIndex(segment, breakCount);
            }
        }
        /// <summary>
        /// Plans the LO of each sweep segment: one data-acquisition LO segment over the segment's
        /// span and sweep time, on the LO harmonic of its band break and limited to the YTO's
        /// sweep rate in the segment's LO mode; Apply works out its sweep and fractional-N
        /// settings. The transitions between the segments are added by PostPreviewFullSweep.
        /// </summary>
        public override void PreviewFullSweep(ArrayList segments) {
            foreach (SweepSegmentInfo segment in segments) {
                // m_InternalHt is the factor table that BindDataTables chose, keyed by band-break
                // index as a string; a missing key throws with the index in the message.
                InternalTable factors = (InternalTable)m_InternalHt[segment.BandBreakIndex.ToString()];
                if (null == factors) {
                    throw new Exception(string.Format("YTOSynthesizer::PreviewFullSweep(): no LO band {0}", segment.BandBreakIndex));
                }
                // The rate limit set below uses the absolute value of LOHarmonic, so harmonic -2
                // and harmonic 2 both turn the default SLW 2e12 Hz/s into 4e12 Hz/s.
                YTOSynthLODataAcqSegment loSegment = new YTOSynthLODataAcqSegment(segment.NBuckets, CurrentIFreq, factors.LOHarmonic, segment.LOMode);
                loSegment.SegmentType = SegmentType.DataAcquisition;
                loSegment.LOBand = segment.BandBreakIndex;
                // A data segment starts on the internal sweep trigger.
                loSegment.Sync = HADS.Sync.IntSweep;
                // RFBand goes through MapLOBandToHarmonicBand, so it reflects BandLock, external
                // mixing and the PS offsets in force while planning.
                loSegment.RFBand = MapLOBandToHarmonicBand(segment.BandBreakIndex);
                loSegment.DataAcqStart.Freq = segment.StartFreq;
                loSegment.DataAcqStop.Freq = segment.StopFreq;
                loSegment.DataAcqSweepTime = segment.SweepTime;
                // Apply replaces this with the segment's own time unless the segment is a tune
                // (no data time), which keeps the defaulted time to step its FracN over.
                loSegment.SetSweepTime(DefaultedSegmentSweepTime);
                // The rate limits are the YTO's own (fundamental); on harmonic n the RF sweeps n times as fast.
                loSegment.MaximumSweepRate = MaxFundamentalSweepRate(segment.LOMode) * Math.Abs(factors.LOHarmonic);
                loSegment.GateMethod = GateMethod;
                loSegment.GateType = GateType;
                loSegment.GateLengthUISecs = segment.GateLengthSecs;
                loSegment.TGState = TGState;
                loSegment.RFPreselStepMode = RFPreselStepMode;
                // Apply reads every field set above, so it comes last; the segment joins the list
                // only after Apply returns.
                loSegment.Apply();
                segment.LOSegments.Add(loSegment);
            }
        }
        /// <summary>
        /// Fastest YTO sweep (Hz/s) in a loop mode, from YTOLOMaxFundamentalSweepRates; a pulse
        /// gated single-loop sweep uses the gated rate.
        /// </summary>
        double MaxFundamentalSweepRate(Agilent.Physics.LOMode loMode) {
            // Only GateMethod.Pulsed selects a gated rate; the HardwareGate value that Init sets
            // selects the ungated ones. The dual-loop cases ignore gating.
            bool gated = Agilent.Physics.GateMethod.Pulsed == GateMethod;
            switch (loMode) {
                case Agilent.Physics.LOMode.SingleLoopNarrow:
                    return gated ? sm_MaxFundamentalGatedLOSweepRateSLN : sm_MaxFundamentalSweepRateSLN;
                case Agilent.Physics.LOMode.DualLoopNarrow:
                    return sm_MaxFundamentalSweepRateDLN;
                case Agilent.Physics.LOMode.DualLoopWide:
                    return sm_MaxFundamentalSweepRateDLW;
                // Any mode not named above, SingleLoopWide included, takes the SLW pair, which
                // defaults to 2e12 Hz/s ungated and 1e11 Hz/s gated.
                default:
                    return gated ? sm_MaxFundamentalGatedLOSweepRateSLW : sm_MaxFundamentalSweepRateSLW;
            }
        }
        /// <summary>
        /// The single-segment sweep and tune entry points throw unconditionally on this class.
        /// </summary>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets) {
            throw new Exception("YTOSynthesizer::SetupSweep() Cannot execute on this object");
        }
        public override void Tune(double centerFrequency) {
            throw new Exception("YTOSynthesizer::Tune() Cannot execute on this object");
        }
        public override void Tune(double centerFrequency, Agilent.Physics.LOMode loMode) {
            throw new Exception("YTOSynthesizer::Tune() Cannot execute on this object");
        }
        /// <summary>
        /// These offset-loop and SRD bias DAC members throw on this class before touching any ref
        /// argument, so the caller's values stay as they were.
        /// </summary>
        public virtual YTOSynthLODataAcqSegment OffsetLoopTuneAndLock(double LOTuneFreq, int SRDBiasDACval) {
            throw new Exception("YTOSynthesizer::OffsetLoopTuneAndLock() Cannot execute on this object");
        }
        public virtual void OffsetLoopRestore() {
            throw new Exception("YTOSynthesizer::OffsetLoopRestore() Cannot execute on this object");
        }
        public virtual int ZeroMLIntegratorVoltage() {
            throw new Exception("YTOSynthesizer::ZeroMLIntegratorVoltage() Cannot execute on this object");
        }
        public virtual ushort SRDBiasDACPeakNext(
                int vector, int dacCenter, int dacInc, ref double volts) {
            throw new Exception("YTOSynthesizer::SRDBiasDACPeakNext() Cannot execute on this object");
        }
        public virtual ushort CenterSRDBiasDAC(
                int dacIncrement, // 'increment'
                ref ushort dacMid,
                ref double centerOlIfVolts) {
            throw new Exception("YTOSynthesizer::CenterSRDBiasDAC() Cannot execute on this object");
        }
        public virtual ushort PeakSRDBiasDAC(
                int dacVal, // 'DAC_Val'
                int dacExcursion,
                ref double maxOlIfVolts) {
            throw new Exception("YTOSynthesizer::PeakSRDBiasDAC() Cannot execute on this object");
        }
        public virtual ushort PitSRDBiasDAC(
                int dacVal,
                int dacExcursion,
                ref double minOlIfVolts) {
            throw new Exception("YTOSynthesizer::PitSRDBiasDAC() Cannot execute on this object");
        }
        public virtual ushort SRDBiasDACRoughPit(int dacInc) {
            throw new Exception("YTOSynthesizer::SRDBiasDACRoughPit() Cannot execute on this object");
        }
        public virtual byte SRDBiasDACValue(double offsetFreq) {
            throw new Exception("YTOSynthesizer::SRDBiasDACValue() Cannot execute on this object");
        }
        public virtual bool SRDBiasDACCoefficientsValid(
                double[] dacValues,
                bool searchRight) {
            throw new Exception("YTOSynthesizer::SRDBiasDACCoefficientsValid() Cannot execute on this object");
        }
        public virtual double CalculateTuneVoltage() {
            throw new Exception("YTOSynthesizer::CalculateTuneVoltage() Cannot execute on this object");
        }
        /// <summary>
        /// Loads the default MLIF limits first. Then, if spur avoidance is on and the sorted LO
        /// spur table exists, it takes the first spur whose start-to-stop range overlaps loStart to
        /// loStop. A spur limit of 0 or more replaces the default, while a negative one (the -1 of
        /// an unset field) keeps it. Returns that spur's control settings, or null with the limits
        /// left at their defaults.
        /// </summary>
        public static LOSpurCtrl GetMLIFLimits(double loStart, double loStop, ref double lowerLimit, ref double upperLimit) {
            LOSpurCtrl returnVal = null;

            GetDefaultedMLIFLimits(ref lowerLimit, ref upperLimit);
            if(sm_SpurAvoidance && sm_LOFreqSpurTable != null) {
                Monitor.Enter(sm_LOFreqSpurTable);
                try {
                    // The cached lowest start and last stop give a quick reject before the scan;
                    // SortLOFreqSpurTable rebuilds them.
                    if(sm_MaxLOSpurFreq >= loStart && sm_MinLOSpurFreq <= loStop) {
                        for(int index = 0; index < sm_LOFreqSpurTable.Count; index++) {
                            FreqSpurData spurData = sm_LOFreqSpurTable[index];
                            // The table is sorted by start frequency, so the match is the
                            // overlapping spur with the lowest start; among equal starts it is the
                            // record the sort processed later.
                            if(spurData.stopSpurFreq >= loStart
                                && spurData.startSpurFreq <= loStop) {
                                    if(spurData.loMLIFlimit >= 0d) {
                                        lowerLimit = spurData.loMLIFlimit;
                                    }
                                    if(spurData.hiMLIFlimit >= 0d) {
                                        upperLimit = spurData.hiMLIFlimit;
                                    }
                                    returnVal = InitNewSpurCtrl(spurData);
                                    break;
                                }
                        }
                    }
                }
                finally {
                    Monitor.Exit(sm_LOFreqSpurTable);
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Copies the MLIF limits under a lock on the offset-limit handler delegate, the same
        /// object MLIFOffsetFreqRowChanged locks while writing them.
        /// </summary>
        public static void GetDefaultedMLIFLimits(ref double lowerLimit, ref double upperLimit) {
            try {
                // When the handler field is null, before Bind or after Shutdown, Monitor.Enter
                // throws ArgumentNullException and the catch copies the values without a lock.
                Monitor.Enter(sm_MLIFOffsetFreqHandler);
                lowerLimit = sm_MLIFLowerLimit;
                upperLimit = sm_MLIFUpperLimit;
                Monitor.Exit(sm_MLIFOffsetFreqHandler);
            }
            // Don't interlock. This should provide sane values at program exit
            catch {
                lowerLimit = sm_MLIFLowerLimit;
                upperLimit = sm_MLIFUpperLimit;
            }
        }
        /// <summary>
        /// Checks the window from mlifCenter - halfSpan to mlifCenter + halfSpan against the sorted
        /// MLI spur table. Example: center 40e6 with halfSpan 5e6 tests 35 to 45 MHz, which a spur
        /// from 44 to 46 MHz overlaps. Unlike GetMLIFLimits, it does not load defaults first: with
        /// no match, or a negative limit in the match, the caller's lowerLimit and upperLimit pass
        /// through unchanged.
        /// </summary>
        public static LOSpurCtrl MLIFinSpurRange(double mlifCenter, double halfSpan,
                ref double lowerLimit, ref double upperLimit) {
            LOSpurCtrl spurData = null;
            if(sm_SpurAvoidance && sm_MLIFreqSpurTable != null) {
                Monitor.Enter(sm_MLIFreqSpurTable);
                try {
                    if(sm_MaxMLIFSpurFreq >= mlifCenter-halfSpan &&
                        sm_MinMLIFSpurFreq <= mlifCenter+halfSpan) {
                        for(int index=0; index < sm_MLIFreqSpurTable.Count; index++) {
                            FreqSpurData data = sm_MLIFreqSpurTable[index];
                            if(data.stopSpurFreq >= mlifCenter-halfSpan &&
                                data.startSpurFreq <= mlifCenter+halfSpan) {
                                    if(data.loMLIFlimit >= 0d) {
                                        lowerLimit = data.loMLIFlimit;
                                    }
                                    if(data.hiMLIFlimit >= 0d) {
                                        upperLimit = data.hiMLIFlimit;
                                    }
                                    spurData = InitNewSpurCtrl(data);
                                    break;
                                }
                        }
                    }
                }
                finally {
                    Monitor.Exit(sm_MLIFreqSpurTable);
                }
            }
            return spurData;
        }
        /// <summary>
        /// Builds a control record with every setting at -1, the marker InitNewSpurData gives unset
        /// spur fields, and returns the default MLIF limits. Unlike GetDefaultedMLIFLimits, it
        /// reads the limits without the lock.
        /// </summary>
        public static LOSpurCtrl GetNoControlSpurData(ref double lowerLimit, ref double upperLimit) {
            LOSpurCtrl spurData = new LOSpurCtrl();

            spurData.MLIFfilter = -1;
            spurData.MLLockAngle = -1;
            spurData.OLLockAngle = -1;
            spurData.MLPhaseDetGainDLN = -1;
            spurData.MLPhaseDetGainDLW = -1;
            lowerLimit = sm_MLIFLowerLimit;
            upperLimit = sm_MLIFUpperLimit;

            return spurData;
        }
        /// <summary>
        /// Returns the pre-sweep time for the four named locked modes, which default to 420, 140,
        /// 20 and 20 microseconds and are replaced by YTOLOPreSweepTimes rows; any other mode
        /// returns 0.
        /// </summary>
        public static double GetPreSweepTime(Agilent.Physics.LOMode loMode) {
            double returnVal = 0d;
            switch(loMode) {
                case Agilent.Physics.LOMode.SingleLockedNarrow:
                    returnVal = sm_PreSweepTimeSLN;
                    break;
                case Agilent.Physics.LOMode.SingleLockedWideband:
                    returnVal = sm_PreSweepTimeSLW;
                    break;
                case Agilent.Physics.LOMode.DualLockedNarrow:
                    returnVal = sm_PreSweepTimeDLN;
                    break;
                case Agilent.Physics.LOMode.DualLockedWideband:
                    returnVal = sm_PreSweepTimeDLW;
                    break;
            }
            return returnVal;
        }
        public virtual void SetupAlignmentEventHandler(YTOSynthAlignments alignment) {
            throw new Exception("YTOSynthesizer::SetupAlignmentEventHandler() Cannot execute on this object");
        }

        #region Constants
        /// <summary>
        /// Row indexes into the calibration files. Each group belongs to its own file, so the same
        /// number recurs: 0 is the SLW sweep rate in one file, the dual-loop enable flag in another
        /// and the SLN pre-sweep time in a third.
        /// </summary>
        class DualLoopConsts {
            /// <summary>
            /// Rows of YTOLOMaxFundamentalSweepRates, read by MaxSweepRatesRowChanged.
            /// </summary>
            public const int SLW_SweepRateIndex = 0;
            public const int SLW_GateSweepRateIndex = 1;

            public const int SLN_SweepRateIndex = 2;
            public const int SLN_GateSweepRateIndex = 3;

            public const int DLW_SweepRateIndex = 4;
            public const int DLW_GateSweepRateIndex = 5;

            public const int DLN_SweepRateIndex = 6;
            public const int DLN_GateSweepRateIndex = 7;

            /// <summary>
            /// Rows 0 and 3 belong to YTOLODualLoopEnable; rows 1 and 2 belong to
            /// YTOLOMLIFOffsetLimits.
            /// </summary>
            public const int DualLoopEnabledIndex = 0;
            public const int MLIFLowerLimitIndex = 1;
            public const int MLIFUpperLimitIndex = 2;
            public const int SpurAvoidanceIndex = 3;

            /// <summary>
            /// Field positions within each nine-value spur record; SpurTableRowChanged uses
            /// FreqSpurElements to split a row index into record number and field.
            /// </summary>
            public const int SpurStartIndex = 0;
            public const int SpurStopIndex = 1;
            public const int SpurMLIFLoIndex = 2;
            public const int SpurMLIFHiIndex = 3;
            public const int SpurMLFilterIndex = 4;
            public const int SpurMLLADACIndex = 5;
            public const int SpurOLLADACIndex = 6;
            public const int SpurSRDBiasDACIndex = 7;
            /// <summary>
            /// SpurTableRowChanged matches field 7 (the SpurSRDBiasDACIndex position) as this
            /// constant minus one and stores it in MLPhaseDetGainDLN; field 8 goes to
            /// MLPhaseDetGainDLW.
            /// </summary>
            public const int SpurMLPhaseDetGainDACIndex = 8;
            public const int FreqSpurElements = 9;

            /// <summary>
            /// Rows of YTOLOPreSweepTimes.
            /// </summary>
            public const int SLNPreSweepTimeIndex = 0;
            public const int SLWPreSweepTimeIndex = 1;
            public const int DLNPreSweepTimeIndex = 2;
            public const int DLWPreSweepTimeIndex = 3;

            /// <summary>
            /// Rows of YTOLOPhaseAccumulatorPreset: the multiplier and tolerance used by
            /// MLIFCardinalTest.
            /// </summary>
            public const int PhaseAccumPresetMLIFFactorIndex = 0;
            public const int PhaseAccumPresetFractionIndex = 1;
        }
        #endregion
        /// <summary>
        /// Alignment kinds passed to SetupAlignmentEventHandler, which throws on this class.
        /// </summary>
        public enum YTOSynthAlignments {
            MainLoopYTOPretuneDAC,
            OffsetLoopVCOPretuneDAC,
            OffsetLoopSRDBiasDACAlign,
            OffsetLoopSRDBiasDACAdjust
        }
        /// <summary>
        /// Points m_bandBreakHt and m_InternalHt at the tables for the current mode, checking in
        /// priority order: LO-frequency specification, external mixing, PS, then the IF frequency.
        /// External mixing with no table for the current setup leaves both fields as they were.
        /// Every IF-selected case shares sm_SynthFactorsHt for the factors.
        /// </summary>
        protected override void BindDataTables()
        {
            // Bind sets SpecifyLOFreqs to false, so this branch runs only if something sets it
            // true afterwards.
            if (SpecifyLOFreqs) {
                m_bandBreakHt = sm_LOBandBreaksHt;
                m_InternalHt = sm_SynthFactorsLOFreqHt;
            }
            else if (ExternalMixingEnabled)
            {
                // The retrieved config is kept in m_ExtMixBandInfo, where MapLOBandToHarmonicBand
                // and BandBreaksHt read it.
                Synthesizer.ExtMixBandInfo extInConfig = RetrieveMixerBandTable(ExternalMixerSetup, CurrentIFreq, ReverseMixingMode);

                if (extInConfig != null)
                {
                    m_ExtMixBandInfo = extInConfig;
                    m_bandBreakHt = m_ExtMixBandInfo.FreqBandInfo;
                    m_InternalHt = m_ExtMixBandInfo.IntTableInfo;
                }
            }
            else {
                // PS uses a single narrow band-break table and its own factor table, whatever the
                // IF frequency.
                if (PSFreqsInEffect) {
                    m_bandBreakHt = sm_NarrowBandBreaksWithPSHt;
                    m_InternalHt = sm_SynthFactorsWithPSHt;
                }
                else {
                    // The IF tests are exact floating-point equality, so m_CurrentIFreq has to
                    // hold one of the five named constants exactly.
                    if (NarrowBandIFreq == m_CurrentIFreq) {
                        m_bandBreakHt = sm_NarrowBandBreaksHt;
                    }
                    else if (FortyMHzIFBWIFFreq == m_CurrentIFreq) {
                        m_bandBreakHt = sm_40MHzIFBWBandBreaksHt;
                    }
                    else if (WideBandIFreq == m_CurrentIFreq) {
                        m_bandBreakHt = sm_WideBandBreaksHt;
                    }
                    else if (UltraWideBandIFreq == m_CurrentIFreq) {
                        m_bandBreakHt = sm_UltraWideBandBreaksHt;
                    }
                    else if (DualUltraWideBandIFreq == m_CurrentIFreq){
                        m_bandBreakHt = sm_DualUltraWideBandBreaksHt;
                    }
                    else {
                        // Illegal value, reset to a good state
                        PhysicsTrace.Trace(TraceEventType.Critical,
                            string.Format("YTOSynthesizer::BindDataTables(), Illegal value: m_CurrentIFreq = {0}\n", m_CurrentIFreq));

                        // m_CurrentIFreq is reset along with the table, so the IF and the chosen
                        // table stay in step.
                        m_CurrentIFreq = NarrowBandIFreq;
                        m_bandBreakHt = sm_NarrowBandBreaksHt;
                    }
                    m_InternalHt = sm_SynthFactorsHt;
                }
            }
        }
        /// <summary>
        /// Scans keys "0" to Count - 1 of m_InternalHt in order and returns the lowest index whose
        /// RFBand equals rfBand, or -1. It expects consecutive keys from 0, which is how
        /// SynthFactorsRowChanged creates them when rows arrive in order.
        /// </summary>
        protected override int FirstIndexForRFBand(int rfBand) {
            int index = -1;
            for (int x = 0; x < m_InternalHt.Count; x++) {
                InternalTable item = (InternalTable)m_InternalHt[x.ToString()];

                if (rfBand == item.RFBand) {
                    index = x;
                    break;
                }
            }

            return index;
        }
        /// <summary>
        /// The same scan without the early break, so the last match wins and the highest index with
        /// that RFBand is returned.
        /// </summary>
        protected override int LastIndexForRFBand(int rfBand) {
            int index = -1;
            for (int x = 0; x < m_InternalHt.Count; x++) {
                InternalTable item = (InternalTable)m_InternalHt[x.ToString()];

                if (rfBand == item.RFBand) {
                    index = x;
                }
            }

            return index;
        }
        /// <summary>
        /// Follows the same order as BindDataTables, but for a given IF and without the
        /// LO-frequency branch. It returns null for external mixing without a retrieved config, or
        /// for an IF that matches none of the five constants; it does not reset the IF.
        /// </summary>
        protected override Hashtable BandBreaksHt(double IFFreq) {
            Hashtable returnValue = null;

            if (ExternalMixingEnabled)
            {

                if (m_ExtMixBandInfo != null)
                {
                    returnValue = m_ExtMixBandInfo.FreqBandInfo;
                }
            }
            else if (PSFreqsInEffect) {
                returnValue = sm_NarrowBandBreaksWithPSHt;
            }
            else if (NarrowBandIFreq == IFFreq) {
                returnValue = sm_NarrowBandBreaksHt;
            }
            else if (FortyMHzIFBWIFFreq == IFFreq) {
                returnValue = sm_40MHzIFBWBandBreaksHt;
            }
            else if (WideBandIFreq == IFFreq) {
                returnValue = sm_WideBandBreaksHt;
            }
            else if (UltraWideBandIFreq == IFFreq) {
                returnValue = sm_UltraWideBandBreaksHt;
            }
            else if (DualUltraWideBandIFreq == IFFreq){
                returnValue = sm_DualUltraWideBandBreaksHt;
            }

            return returnValue;
        }
        /// <summary>
        /// Accepts a band-break index up to a cap set by the first installed option in this order:
        /// 550 allows 7, 540 allows 6, 526 allows 5, 513 or 514 allows 3, 506 to 508 allow 2, and
        /// 503 or 504 allows 1. With none of these the cap is 7. Example: an instrument with both
        /// 526 and 503 gets a cap of 5.
        /// </summary>
        protected override bool CheckBandBreaksAgainstOptions(int index, String tableName) {
            bool returnValue = true;

            PathModelOptions options = PathModelOptions.Instance;
            if(options.IsOption("550")) {
                returnValue = index <= 7;
            }
            else if (options.IsOption("540")) {
                returnValue = index <= 6;
            }
            else if (options.IsOption("526")) {
                returnValue = index <= 5;
            }
            else if (options.IsOption("513") || options.IsOption("514")) {
                returnValue = index <= 3;
            }
            else if (options.IsOption("508") || options.IsOption("507")
                                    || options.IsOption("506")) {
                returnValue = index <= 2;
            }
            else if (options.IsOption("503") || options.IsOption("504")) {
                returnValue = index <= 1;
            }
            else {
                returnValue = index <= 7;
            }

            return returnValue;
        }
        /// <summary>
        /// Adjusts priorities only when a band is locked and external mixing is off. The target
        /// index is the lock number, plus one with LO nulling and plus 14 or 15 with PS. The index
        /// just below the lock is raised by one when its priority equals its index. Example:
        /// BandLock 3, nulling, no PS: index 3 at priority 3 becomes 4, and index 4 at priority 3
        /// becomes 2.
        /// </summary>
        protected override int SetPriority(int index, int priority) {
            int returnVal = priority;

            if (-1 != BandLock && !ExternalMixingEnabled) {
                int multiBandOffset = LONullingSupported ? 1 : 0;
                int psOffset = 0;

                if (PSFreqsInEffect && LONullingSupported) {
                    psOffset = 14;
                }
                else if (PSFreqsInEffect && !LONullingSupported) {
                    psOffset = 15;
                }

                if ((1 == BandLock && index == 0 + multiBandOffset + psOffset)
                        || (2 == BandLock && index == 1 + multiBandOffset + psOffset)
                        || (3 == BandLock && index == 2 + multiBandOffset + psOffset)
                        || (4 == BandLock && index == 3 + multiBandOffset + psOffset)
                        || (5 == BandLock && index == 4 + multiBandOffset + psOffset)
                        || (6 == BandLock && index == 5 + multiBandOffset + psOffset)) {
                    if (index == priority) {
                        returnVal = priority + 1;
                    }
                }
                else if ((0 == BandLock && index == 0 + multiBandOffset + psOffset)
                        || (1 == BandLock && index == 1 + multiBandOffset + psOffset)
                        || (2 == BandLock && index == 2 + multiBandOffset + psOffset)
                        || (3 == BandLock && index == 3 + multiBandOffset + psOffset)
                        || (4 == BandLock && index == 4 + multiBandOffset + psOffset)
                        || (5 == BandLock && index == 5 + multiBandOffset + psOffset)) {
                    // The locked band's own index is lowered by one when its priority is one less
                    // than the index. BandLock 6 has no case here and BandLock 0 none in the group
                    // above.
                    if (index == priority + 1) {
                        returnVal = priority - 1;
                    }
                }
            }

            return returnVal;
        }
        /// <summary>
        /// For BandLock 0 to 5, the locked band's own index (same offsets as SetPriority) gets a 50
        /// MHz SSM_CLK stop adjustment. Every other index, BandLock 6, no lock and external mixing
        /// get 0.
        /// </summary>
        protected override double BandLockAdjustStopHz(int index) {
            double offset = 0d;

            if (-1 != BandLock && !ExternalMixingEnabled) {
                int multiBandOffset = LONullingSupported ? 1 : 0;
                int psOffset = 0;

                if (PSFreqsInEffect && LONullingSupported) {
                    psOffset = 14;
                }
                else if (PSFreqsInEffect && !LONullingSupported) {
                    psOffset = 15;
                }

                if ((0 == BandLock && index == 0 + multiBandOffset + psOffset)
                    || (1 == BandLock && index == 1 + multiBandOffset + psOffset)
                    || (2 == BandLock && index == 2 + multiBandOffset + psOffset)
                    || (3 == BandLock && index == 3 + multiBandOffset + psOffset)
                    || (4 == BandLock && index == 4 + multiBandOffset + psOffset)
                    || (5 == BandLock && index == 5 + multiBandOffset + psOffset)) {
                    offset = SSM_CLK;
                }
            }
            return offset;
        }
        /// <summary>
        /// Start adjustment for the locked band's index: 100 MHz (YTOLOMaxMLIFreq) for BandLock 1
        /// and 50 MHz (SSM_CLK) for 2 to 6. BandLock 0, other indexes, no lock and external mixing
        /// get 0. Example: BandLock 3 with nulling and no PS adjusts index 4 by 50 MHz at both
        /// start and stop.
        /// </summary>
        protected override double BandLockAdjustStartHz(int index) {
            double offset = 0d;
            if (-1 != BandLock && !ExternalMixingEnabled) {
                int multiBandOffset = LONullingSupported ? 1 : 0;
                int psOffset = 0;


                if (PSFreqsInEffect && LONullingSupported) {
                    psOffset = 14;
                    }
                else if (PSFreqsInEffect && !LONullingSupported)
                        {
                    psOffset = 15;
                        }

                if (1 == BandLock && index == 1 + multiBandOffset + psOffset) {
                    offset = YTOLOMaxMLIFreq;
                }
                else if ((2 == BandLock && index == 2 + multiBandOffset + psOffset)
                    || (3 == BandLock && index == 3 + multiBandOffset + psOffset)
                    || (4 == BandLock && index == 4 + multiBandOffset + psOffset)
                    || (5 == BandLock && index == 5 + multiBandOffset + psOffset)
                    || (6 == BandLock && index == 6 + multiBandOffset + psOffset)) {
                    offset = SSM_CLK;
                }
            }
            return offset;
        }
        /// <summary>
        /// Extra reach in Hz when external mixing is off. It is 700 MHz by default, 1.2 GHz for 526
        /// or 550, 200 MHz for 513 or 514, and 100 MHz for 508, 503 or 504. 526 is tested first, so
        /// it wins over the rest; external mixing gives 0.
        /// </summary>
        protected override double ExtraReachForOption() {
            double returnVal = 0d;

            if (!ExternalMixingEnabled)
            {
                returnVal = 7e8;

                PathModelOptions pmOptions = PathModelOptions.Instance;
                if (pmOptions.IsOption("526")) {
                    returnVal = 1.2e9;
                }
                else if (pmOptions.IsOption("550")) {
                    returnVal = 1.2e9;
                }
                else if (pmOptions.IsOption("513") || pmOptions.IsOption("514")) {
                    returnVal = 2e8;
                }
                else if (pmOptions.IsOption("508") || pmOptions.IsOption("503")
                        || pmOptions.IsOption("504")) {
                    returnVal = YTOLOMaxMLIFreq;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Creates a fresh config tagged with the IF and holding empty band and internal tables,
        /// then has BuildYTOPLLBandTables fill them for the setup and mixing direction;
        /// GetDefaultedMixerSetup is applied to the setup first.
        /// </summary>
        protected override Synthesizer.ExtMixBandInfo BuildExternalMixerBandTable(Synthesizer.DerivedMixerSetup mixerSetup,
            double ifFreq, bool reverseMixing)
        {
            Synthesizer.ExtMixBandInfo extInConfig = new Synthesizer.ExtMixBandInfo();
            extInConfig.IFreqInfo = ifFreq;
            extInConfig.FreqBandInfo = new Hashtable();
            extInConfig.IntTableInfo= new Hashtable();

            this.GetDefaultedMixerSetup(mixerSetup);
            this.BuildYTOPLLBandTables(mixerSetup, extInConfig, reverseMixing);
            return extInConfig;
        }

        /// <summary>
        /// This function locks the ExternalMixingBandTables variable for synchronization
        /// </summary>
        protected override void LockExternalMixingBandTables()
        {
            // Both methods act only while the table exists, so paired calls stay balanced provided
            // the table is not cleared between them; Monitor.Exit must run on the thread that
            // entered.
            if (null != sm_ExternalMixingBandTableHt)
            {
                System.Threading.Monitor.Enter(sm_ExternalMixingBandTableHt);
            }
        }
        /// <summary>
        /// This function unlocks the ExternalMixingBandTables variable for synchronization
        /// </summary>
        protected override void UnlockExternalMixingBandTables()
        {
            if (null != sm_ExternalMixingBandTableHt)
            {
                System.Threading.Monitor.Exit(sm_ExternalMixingBandTableHt);
            }

        }

        #region CALFILE_HANDLERS
        /// <summary>
        /// Passes 0 as the last argument whatever LONullingSupported is, unlike the non-PS
        /// band-break handlers.
        /// </summary>
        protected void NarrowBandBreaksWithPSRowChanged(Object sender,
                CalFileChangedEventArgs e) {
            BandBreaksRowChanged(sm_NarrowBandBreaksWithPSHt, e, "LO_DLoopNarrowIFBandBreaksWithPS", false, 0);
        }
        /// <summary>
        /// With 0, factor row 0 is discarded and later rows shift down one, whether or not LO
        /// nulling is supported.
        /// </summary>
        protected void SynthInternalFactorsWithPSRowChanged(Object sender,
                SynthCalFileChangedEventArgs e) {
            //Set 'deleteBand' to 0 for LO Mode
            SynthFactorsRowChanged(sm_SynthFactorsWithPSHt, e, 0);
        }
        #endregion

        #region CALFILE_HANDLERS
        /// <summary>
        /// Stores one synthesizer factor row in ht, keyed by its index as a string. The row whose
        /// index equals deleteBand is discarded, and rows above it move down one so the keys stay
        /// consecutive; -1 keeps every row. Example with deleteBand 0: row 3 lands under key "2".
        /// An existing entry is updated in place, a new one gets its Index set, and
        /// m_newInternalTable is set in both cases.
        /// </summary>
        void SynthFactorsRowChanged(Hashtable ht,
            SynthCalFileChangedEventArgs e, int deleteBand)
        {
            int index = e.Index;

            //Shift tables down past band to delete
            if (deleteBand != index)
                {
                // The 0 <= deleteBand test stops -1 from decrementing every index above it.
                if (0 <= deleteBand && index > deleteBand) {
                    index--;
                }

                InternalTable table;
                string key = index.ToString();
                // ContainsKey lets a repeated row update its entry instead of having Hashtable.Add
                // throw on the duplicate key.
                if(ht.ContainsKey(key))
                    {
                    table = (InternalTable)ht[key];
                    } else {
                    table = new InternalTable();
                    ht.Add(key, table);
                    table.Index = index;
                    }
                
                // Add new internal table row to existing table
                table.LOHarmonic = e.Value.getLOHarmonic();
                table.RFBand = e.Value.getRFBand();

                m_newInternalTable = true;
            }
        }

        /// <summary>
        /// The IF band-break handlers differ only in target table and file name; each passes -1 as
        /// the last argument with LO nulling and 0 without.
        /// </summary>
        void NarrowBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_NarrowBandBreaksHt, e, "LO_DLoopNarrowIFBandBreaks", false,
                LONullingSupported ? -1 : 0);
        }
        void FortyMHzIFBWBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_40MHzIFBWBandBreaksHt, e,
                "LO_DLoop40MHzIFBWBandBreaks", false,
                LONullingSupported ? -1 : 0);
        }
        void WideBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_WideBandBreaksHt, e,
                "LO_DLoopWideIFBandBreaks", false,
                LONullingSupported ? -1 : 0);
        }
        void UltraWideBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            BandBreaksRowChanged(sm_UltraWideBandBreaksHt, e,
                "LO_DLoopUltraWideIFBandBreaks", false,
                LONullingSupported ? -1 : 0);
        }
        void DualUltraWideBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            // Each of the ultra-wide and dual-ultra-wide cal files has its own handler and
            // hashtable.
            BandBreaksRowChanged(sm_DualUltraWideBandBreaksHt, e,
                "LO_DLoopDualUltraWideIFBandBreaks", false,
                LONullingSupported ? -1 : 0);
        }
        /// <summary>
        /// If rows arrive in order, row 0 and every third row after it set the minimum clip
        /// frequency, and row 1 and every third after it set the maximum. Rows 2, 5 and so on only
        /// reach the band-break table. Example: rows 0 to 5 leave the minimum from row 3 and the
        /// maximum from row 4, since later rows overwrite earlier ones.
        /// </summary>
        void LOBandBreaksRowChanged(Object sender,
                CalFileChangedEventArgs e)
        {
            int index = e.Index % 3;
            switch(index) {
                  case 0 :
                        sm_ClipMinLOFreq = e.Value;
                        break;

                  case 1 :
                        sm_ClipMaxLOFreq = e.Value;
                        break;
            }

            // This file passes true and -1, unlike the IF band-break files.
            BandBreaksRowChanged(sm_LOBandBreaksHt, e,
                "LO_DLoopBandBreaksLOFreq", true, -1);
        }
        /// <summary>
        /// Non-PS factors keep every row with LO nulling (-1) and drop row 0 without it.
        /// </summary>
        void SynthInternalFactorsRowChanged(Object sender,
                SynthCalFileChangedEventArgs e)
        {
            SynthFactorsRowChanged(sm_SynthFactorsHt, e,
                LONullingSupported ? -1 : 0);
        }
        void SynthInternalFactorsLOFreqRowChanged(Object sender,
                SynthCalFileChangedEventArgs e)
        {
            //Set 'deleteBand' to -1 for LO Specs mode
            SynthFactorsRowChanged(sm_SynthFactorsLOFreqHt, e, -1);
        }
        /// <summary>
        /// Sets the dual-loop flag and the spur-avoidance flag on for any nonzero value and off for
        /// zero; the MLIF limit rows 1 and 2 come from a different file and are not handled here.
        /// </summary>
        void DualLoopEnableRowChanged(Object sender, CalFileChangedEventArgs e) {
            switch(e.Index) {
                case DualLoopConsts.DualLoopEnabledIndex :
                    if(sm_DualLoopEnabled && e.Value == 0d) {
                        sm_DualLoopEnabled = false;
                    }
                    else if(sm_DualLoopEnabled == false && e.Value != 0d) {
                        sm_DualLoopEnabled = true;
                    }
                    break;

                case DualLoopConsts.SpurAvoidanceIndex :
                    if(sm_SpurAvoidance && e.Value == 0d) {
                        sm_SpurAvoidance = false;
                    }
                    else if(sm_SpurAvoidance == false && e.Value != 0d) {
                        sm_SpurAvoidance = true;
                    }

                    break;
            }
        }
        /// <summary>
        /// Stores the gated and ungated single-loop rates and the ungated dual-loop rates that
        /// MaxFundamentalSweepRate reads.
        /// </summary>
        void MaxSweepRatesRowChanged(Object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double newValue = e.Value;

            switch(index) {
                case DualLoopConsts.SLW_SweepRateIndex :
                    sm_MaxFundamentalSweepRateSLW = newValue;
                    // The hop break point follows the SLW rate: the default 2e12 Hz/s times 0.0015
                    // gives 3e9, matching the field's initializer.
                    sm_SweepHopBreakPoint = newValue * LoadTimerHopValue;
                    break;

                case DualLoopConsts.SLW_GateSweepRateIndex :
                    sm_MaxFundamentalGatedLOSweepRateSLW = newValue;
                    break;

                case DualLoopConsts.SLN_SweepRateIndex :
                    sm_MaxFundamentalSweepRateSLN = newValue;
                    break;

                case DualLoopConsts.SLN_GateSweepRateIndex :
                    sm_MaxFundamentalGatedLOSweepRateSLN = newValue;
                    break;

                case DualLoopConsts.DLW_SweepRateIndex :
                    sm_MaxFundamentalSweepRateDLW = newValue;
                    break;

                case DualLoopConsts.DLN_SweepRateIndex :
                    sm_MaxFundamentalSweepRateDLN = newValue;
                    break;
            }
        }
        /// <summary>
        /// Writes each limit under a lock on the handler delegate, pairing with
        /// GetDefaultedMLIFLimits; Bind assigns that field before subscribing, so it is set when
        /// this runs.
        /// </summary>
        void MLIFOffsetFreqRowChanged(Object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double newValue = e.Value;

            switch(index) {
                case DualLoopConsts.MLIFLowerLimitIndex :
                    Monitor.Enter(sm_MLIFOffsetFreqHandler);
                    sm_MLIFLowerLimit = newValue;
                    Monitor.Exit(sm_MLIFOffsetFreqHandler);
                    break;

                case DualLoopConsts.MLIFUpperLimitIndex :
                    Monitor.Enter(sm_MLIFOffsetFreqHandler);
                    sm_MLIFUpperLimit = newValue;
                    Monitor.Exit(sm_MLIFOffsetFreqHandler);
                    break;
            }
        }
        /// <summary>
        /// MLI spur rows fill sm_MLIFreqSpurs from record 0.
        /// </summary>
        void MLIFreqSpurTableRowChanged(Object sender, CalFileChangedEventArgs e) {
            SpurTableRowChanged(sm_MLIFreqSpurs, 0, e);
            if(sm_MLIFreqSpurTable != null) {
                // This was called by PhysicsFramework initialization
                SortMLIFreqSpurTable();
            }
        }
        /// <summary>
        /// Rows of this file start at record 1 of sm_LOFreqSpurs, so row 9 is field 0 (the start)
        /// of record 2.
        /// </summary>
        void LOFreqSpurTableRowChanged(Object sender, CalFileChangedEventArgs e) {
            SpurTableRowChanged(sm_LOFreqSpurs, 1, e);
            if(sm_LOFreqSpurTable != null) {
                // This was called by PhysicsFramework initialization
                SortLOFreqSpurTable();
            }
        }
        /// <summary>
        /// Offset 0 makes this file's first nine rows fill record 0 of the LO spur list.
        /// </summary>
        void LO4800MHzSpurDataRowChanged(Object sender, CalFileChangedEventArgs e) {
            SpurTableRowChanged(sm_LOFreqSpurs, 0, e);
            if(sm_LOFreqSpurTable != null) {
                // This was called by PhysicsFramework initialization
                SortLOFreqSpurTable();
            }
        }
        /// <summary>
        /// Rows 0 to 3 replace the SLN, SLW, DLN and DLW pre-sweep times read by GetPreSweepTime;
        /// other rows are ignored.
        /// </summary>
        void PreSweepTimeDataRowChanged(Object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double newValue = e.Value;

            switch(index) {
                case DualLoopConsts.SLNPreSweepTimeIndex :
                    sm_PreSweepTimeSLN = newValue;
                    break;

                case DualLoopConsts.SLWPreSweepTimeIndex :
                    sm_PreSweepTimeSLW = newValue;
                    break;

                case DualLoopConsts.DLNPreSweepTimeIndex :
                    sm_PreSweepTimeDLN = newValue;
                    break;

                case DualLoopConsts.DLWPreSweepTimeIndex :
                    sm_PreSweepTimeDLW = newValue;
                    break;
            }
        }
        /// <summary>
        /// Row 0 sets the multiplier and row 1 the tolerance used by MLIFCardinalTest; other rows
        /// are ignored.
        /// </summary>
        void PhaseAccumPresetDataRowChanged(Object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double newValue = e.Value;

            if(index == DualLoopConsts.PhaseAccumPresetMLIFFactorIndex) {
                sm_MLIFCardinalTestFactor = newValue;
            }
            else if(DualLoopConsts.PhaseAccumPresetFractionIndex == index) {
                sm_MLIFFractionTestLimit = newValue;
            }
        }
        #endregion

        #region Sorting Routines
        /// <summary>
        /// Rebuilds the sorted MLI spur table from the master list by insertion sort on start
        /// frequency, under the table's lock. It caches the first start and the last stop for the
        /// quick reject in MLIFinSpurRange. The sorted table holds the same FreqSpurData objects as
        /// the master list.
        /// </summary>
        void SortMLIFreqSpurTable() {
            // The bounds are seeded inverted (minimum at 100 MHz, maximum at 25 MHz). With an
            // empty list, the quick reject passes only for a window reaching below 25 MHz and
            // above 100 MHz at once, and even then the scan finds nothing.
            double minLoSpur = (double)YTOLOMaxMLIFreq;
            double maxLoSpur = (double)YTOLOMinMLIFreq;

            Monitor.Enter(sm_MLIFreqSpurTable);
            try {
                sm_MLIFreqSpurTable.Clear();
                for(int spurIndex=0; spurIndex < sm_MLIFreqSpurs.Count; spurIndex++) {
                    FreqSpurData spurData = (FreqSpurData)sm_MLIFreqSpurs[spurIndex];

                    // ADS is mislabling some values
                    if(spurData.stopSpurFreq < spurData.startSpurFreq) {
                        // A record whose stop lies below its start turns spur avoidance off for
                        // both lookups; only a nonzero row 3 of YTOLODualLoopEnable sets it back
                        // on.
                        sm_SpurAvoidance = false;
                    }

                    int addIndex = 0;
                    // Walks past entries with a smaller start and inserts before the first entry
                    // whose start is equal or larger, so among equal starts the record processed
                    // later comes first. Example: records a, b, c with starts 5, 2, 5 sort to b,
                    // c, a.
                    while(addIndex < sm_MLIFreqSpurTable.Count) {
                        if(!(spurData.startSpurFreq
                            > ((FreqSpurData)sm_MLIFreqSpurTable[addIndex]).startSpurFreq)) {
                            break;
                        }
                        addIndex++;
                    }

                    sm_MLIFreqSpurTable.Insert(addIndex, spurData);
                    // The bounds are recomputed after each insert. The final pass leaves the
                    // minimum as the smallest start and the maximum as the stop of the entry with
                    // the largest start.
                    spurData = (FreqSpurData)sm_MLIFreqSpurTable[0];
                    minLoSpur = spurData.startSpurFreq;
                    spurData = (FreqSpurData)sm_MLIFreqSpurTable[sm_MLIFreqSpurTable.Count - 1];
                    maxLoSpur = spurData.stopSpurFreq;
                }

                sm_MinMLIFSpurFreq = minLoSpur;
                sm_MaxMLIFSpurFreq = maxLoSpur;
                // TrimExcess releases spare capacity left after Clear and the inserts.
                sm_MLIFreqSpurTable.TrimExcess();
            }
            finally {
                Monitor.Exit(sm_MLIFreqSpurTable);
            }
        }
        /// <summary>
        /// Same procedure for the LO spur table, seeded with the inverted 9.0 GHz and 3.5 GHz pair
        /// and feeding the quick reject in GetMLIFLimits.
        /// </summary>
        void SortLOFreqSpurTable() {
            double minLoSpur = (double)MaxYTOLOFreq;
            double maxLoSpur = (double)MinYTOLOFreq;

            Monitor.Enter(sm_LOFreqSpurTable);
            try {
                sm_LOFreqSpurTable.Clear();
                for(int spurIndex=0; spurIndex < sm_LOFreqSpurs.Count; spurIndex++) {
                    FreqSpurData spurData = (FreqSpurData)sm_LOFreqSpurs[spurIndex];

                    // ADS is mislabling some values
                    if(spurData.stopSpurFreq < spurData.startSpurFreq) {
                        sm_SpurAvoidance = false;
                    }

                    int addIndex = 0;
                    while(addIndex < sm_LOFreqSpurTable.Count) {
                        if(!(spurData.startSpurFreq
                            > ((FreqSpurData)sm_LOFreqSpurTable[addIndex]).startSpurFreq)) {
                            break;
                        }
                        addIndex++;
                    }

                    sm_LOFreqSpurTable.Insert(addIndex, spurData);
                    spurData = (FreqSpurData)sm_LOFreqSpurTable[0];
                    minLoSpur = spurData.startSpurFreq;
                    spurData = (FreqSpurData)sm_LOFreqSpurTable[sm_LOFreqSpurTable.Count - 1];
                    maxLoSpur = spurData.stopSpurFreq;
                }

                sm_MinLOSpurFreq = minLoSpur;
                sm_MaxLOSpurFreq = maxLoSpur;
                sm_LOFreqSpurTable.TrimExcess();
            }
            finally {
                Monitor.Exit(sm_LOFreqSpurTable);
            }
        }
        #endregion

        #region SPUR_CONTROL
        /// <summary>
        /// Sets the limits and control settings to -1, which the lookups treat as unset limits;
        /// start and stop stay 0 until their rows arrive.
        /// </summary>
        FreqSpurData InitNewSpurData() {
            FreqSpurData newSpurData = new FreqSpurData();

            newSpurData.loMLIFlimit = newSpurData.hiMLIFlimit = -1d;
            newSpurData.MLIFfilter = newSpurData.MLLockAngle = newSpurData.OLLockAngle
                = newSpurData.MLPhaseDetGainDLN = newSpurData.MLPhaseDetGainDLW = -1;

            return newSpurData;
        }
        /// <summary>
        /// Copies only the five control settings; callers receive the limits through their ref
        /// parameters.
        /// </summary>
        static LOSpurCtrl InitNewSpurCtrl(FreqSpurData spurData) {
            LOSpurCtrl newSpurCtrl = new LOSpurCtrl();
            newSpurCtrl.MLIFfilter = spurData.MLIFfilter;
            newSpurCtrl.MLLockAngle = spurData.MLLockAngle;
            newSpurCtrl.OLLockAngle = spurData.OLLockAngle;
            newSpurCtrl.MLPhaseDetGainDLN = spurData.MLPhaseDetGainDLN;
            newSpurCtrl.MLPhaseDetGainDLW = spurData.MLPhaseDetGainDLW;
            return newSpurCtrl;
        }
        /// <summary>
        /// Maps a flat row index onto a record and a field: record = index / 9 + listOffset, field
        /// = index % 9. Example with offset 0: row 20 is record 2, field 2, the low MLIF limit. The
        /// list grows with -1-filled records, so rows can arrive in any order.
        /// </summary>
        void SpurTableRowChanged(List<FreqSpurData> spurList, int listOffset,
                CalFileChangedEventArgs e) {
            int index = e.Index;
            int spurDataIndex = (index / DualLoopConsts.FreqSpurElements) + listOffset;
            index %= DualLoopConsts.FreqSpurElements;

            FreqSpurData thisData;
            while(spurList.Count <= spurDataIndex) {
                thisData = InitNewSpurData();
                spurList.Add(thisData);
            }
            // thisData is the same object the sorted table holds, so the new value shows there at
            // once; the caller's re-sort then refreshes the order and bounds.
            thisData = (FreqSpurData) spurList[spurDataIndex];

            double newValue = e.Value;
            switch(index) {
                case DualLoopConsts.SpurStartIndex :
                    thisData.startSpurFreq = newValue;
                    break;

                case DualLoopConsts.SpurStopIndex :
                    thisData.stopSpurFreq = newValue;
                    break;

                case DualLoopConsts.SpurMLIFLoIndex :
                    thisData.loMLIFlimit = newValue;
                    break;

                case DualLoopConsts.SpurMLIFHiIndex :
                    thisData.hiMLIFlimit = newValue;
                    break;

                case DualLoopConsts.SpurMLFilterIndex :
                    thisData.MLIFfilter = (int)newValue;
                    break;

                case DualLoopConsts.SpurMLLADACIndex :
                    thisData.MLLockAngle = (int)newValue;
                    break;

                case DualLoopConsts.SpurOLLADACIndex :
                    thisData.OLLockAngle = (int)newValue;
                    break;

                case DualLoopConsts.SpurMLPhaseDetGainDACIndex - 1 :
                    thisData.MLPhaseDetGainDLN = (int)newValue;
                    break;

                case DualLoopConsts.SpurMLPhaseDetGainDACIndex :
                    thisData.MLPhaseDetGainDLW = (int)newValue;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// One spur record: a frequency range, optional MLIF limits and control settings, with -1
        /// meaning unset. Because it is a class, the master and sorted lists share each instance.
        /// </summary>
        class FreqSpurData{
            public double startSpurFreq;
            public double stopSpurFreq;
            public double loMLIFlimit;
            public double hiMLIFlimit;
            public int MLIFfilter;
            public int MLLockAngle;
            public int OLLockAngle;
            public int MLPhaseDetGainDLN;
            public int MLPhaseDetGainDLW;
        }

        #region STATIC read-only VARIABLES
        /// <summary>
        /// 50 MHz, exposed as SsmClockFreq and used as the band-lock start and stop adjustment.
        /// </summary>
        private const double SSM_CLK = 50e6;
        /// <summary>
        /// Span limits in Hz for one to four dual-loop segments in CalculateCapability; wider spans
        /// are cut into pieces no wider than DualLoopMaximumSingleSegmentSpan. The 2.5 MHz limit
        /// also decides whether splitting applies at all.
        /// </summary>
        private const double DualLoopOneSegmentSpanLimit = 2.5e6;
        private const double DualLoopTwoSegmentSpanLimit = 7e6;
        private const double DualLoopThreeSegmentSpanLimit = 1.3e7;
        private const double DualLoopFourSegmentSpanLimit = 15000000.000E0;
        private const double DualLoopMaximumSingleSegmentSpan = 5e6;
        /// <summary>
        /// MLIF bounds of 25 and 100 MHz. The minimum is the offset-loop step clock, and the
        /// maximum is used as a band-lock start adjustment and as an option reach.
        /// </summary>
        private const double YTOLOMinMLIFreq = 2.5e7;
        private const double YTOLOMaxMLIFreq = 1.0e8;
        private const double MinYTOLOFreq = 3.5e9;
        private const double MaxYTOLOFreq = 9.0e9;

        /// <summary>
        /// Multiplied by the SLW sweep rate to give sm_SweepHopBreakPoint.
        /// </summary>
        protected const double LoadTimerHopValue = 0.0015;
        #endregion
        #region STATIC VARIABLES
        protected static bool sm_DualLoopEnabled = true;
        protected static double sm_MLIFLowerLimit = 30e6;
        protected static double sm_MLIFUpperLimit = 53e6;
        private static double sm_PreSweepTimeSLN = 420e-6;
        private static double sm_PreSweepTimeSLW = 140e-6;
        private static double sm_PreSweepTimeDLN = 20e-6;
        private static double sm_PreSweepTimeDLW = 20e-6;
        protected static bool sm_SpurAvoidance = true;
        /// <summary>
        /// The spur bounds start inverted until a sort sets them, so the quick reject fails for any
        /// window lying inside the YTO or MLIF range.
        /// </summary>
        protected static double sm_MinLOSpurFreq = MaxYTOLOFreq;
        protected static double sm_MaxLOSpurFreq = MinYTOLOFreq;
        protected static double sm_MinMLIFSpurFreq = YTOLOMaxMLIFreq;
        protected static double sm_MaxMLIFSpurFreq = YTOLOMinMLIFreq;

        /// <summary>
        /// The time each LO segment gets before Apply; PreviewFullSweep passes it to SetSweepTime.
        /// </summary>
        protected const double DefaultedSegmentSweepTime = 1e-3;
        private static double sm_ClipMinLOFreq = MinYTOLOFreq;
        private static double sm_ClipMaxLOFreq = MaxYTOLOFreq;
        /// <summary>
        /// Default fundamental sweep rates in Hz/s, replaced by rows of
        /// YTOLOMaxFundamentalSweepRates.
        /// </summary>
        protected static double sm_MaxFundamentalSweepRateSLW = 2e12;
        protected static double sm_MaxFundamentalGatedLOSweepRateSLW = 1e11;
        protected static double sm_MaxFundamentalSweepRateSLN = 5e11;
        protected static double sm_MaxFundamentalGatedLOSweepRateSLN = 1e11;
        protected static double sm_MaxFundamentalSweepRateDLW = 5e9;
        protected static double sm_MaxFundamentalSweepRateDLN = 2e9;
        /// <summary>
        /// Initialized from the default SLW rate; later SLW rows recompute it.
        /// </summary>
        protected static double sm_SweepHopBreakPoint = LoadTimerHopValue * sm_MaxFundamentalSweepRateSLW;

        /// <summary>
        /// Defaults for MLIFCardinalTest, replaced by rows of YTOLOPhaseAccumulatorPreset.
        /// </summary>
        private static double sm_MLIFCardinalTestFactor = 6e-8;
        private static double sm_MLIFFractionTestLimit = 6e-8;
        #endregion
        #region ADS_STATIC VARIABLES
        //This object is the 'event conecter' that is responsible for connecting and disconnecting
        //from the ADS PN Configuration que
        static YTOSynthesizer sm_DataTableEventsConnecter = null;
        /// <summary>
        /// Subscribed delegates, kept so Shutdown can remove them; a null field means the file was
        /// not subscribed. sm_MLIFOffsetFreqHandler also serves as the lock object for the MLIF
        /// limits.
        /// </summary>
        static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaks = null;
        static BasicCalFile.ItemChangedEventHandler sm_40MHzIFBWBandBreaks = null;
        static BasicCalFile.ItemChangedEventHandler sm_WideIFBandBreaks = null;
        static BasicCalFile.ItemChangedEventHandler sm_UltraWideIFBandBreaks = null;
        static BasicCalFile.ItemChangedEventHandler sm_DualUltraWideIFBandBreaks = null;
        static BasicCalFile.ItemChangedEventHandler sm_SynthBandBreaksLOFreq = null;
        static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactors = null;
        static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsLOFreq = null;
        static BasicCalFile.ItemChangedEventHandler sm_DualLoopEnableHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_MaxSweepRatesHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_MLIFOffsetFreqHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_MLIFreqSpurHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_LOFreqSpurHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_LO4800MHzSpurHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_PreSweepTimeHandler = null;
        static BasicCalFile.ItemChangedEventHandler sm_PhaseAccumPresetHandler = null;
        #endregion
        #region STATIC VARIABLES
        // Band break table
        static Hashtable sm_NarrowBandBreaksHt = null;
        /// <summary>
        /// Band-break tables per IF, created by the constructor, filled by the cal-file handlers
        /// and selected by BindDataTables and BandBreaksHt.
        /// </summary>
        static Hashtable sm_40MHzIFBWBandBreaksHt = null;
        static Hashtable sm_WideBandBreaksHt = null;
        static Hashtable sm_UltraWideBandBreaksHt = null;
        static Hashtable sm_DualUltraWideBandBreaksHt = null;
        static Hashtable sm_LOBandBreaksHt = null;

        // Synthesizer factors table
        static Hashtable sm_SynthFactorsHt = null;
        /// <summary>
        /// Factor tables keyed by band-break index string; m_InternalHt points at one of them after
        /// BindDataTables.
        /// </summary>
        static Hashtable sm_SynthFactorsLOFreqHt = null;

        // PS
        static BasicCalFile.ItemChangedEventHandler sm_NarrowIFBandBreaksWithPS = null;
        static SynthCalFile.ItemChangedEventHandler sm_SynthInternalFactorsWithPS = null;
        /// <summary>
        /// The PS tables are used whenever PSFreqsInEffect, whatever the IF frequency.
        /// </summary>
        static Hashtable sm_NarrowBandBreaksWithPSHt = null;
        static Hashtable sm_SynthFactorsWithPSHt = null;

        // External Mixing state
        static Hashtable sm_ExternalMixingBandTableHt = null;

        // Hashtables that store master spur record on tunings
        static List<FreqSpurData> sm_MLIFreqSpurs = null;
        /// <summary>
        /// sm_MLIFreqSpurs and sm_LOFreqSpurs are master lists indexed by record number. The two
        /// sorted lists stay null until Init and serve as the lock objects for their lookups.
        /// </summary>
        static List<FreqSpurData> sm_MLIFreqSpurTable = null;
        static List<FreqSpurData> sm_LOFreqSpurs = null;
        static List<FreqSpurData> sm_LOFreqSpurTable = null;
        #endregion
    }
}
