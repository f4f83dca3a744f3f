/*
 * Builds flatness (frequency-response) correction vectors for the RF preselector signal paths from
 * calibration tables and hands them back as CorrectionVector objects. Bind subscribes to
 * calibration-file change events, which fill temperature and slope tables and drop cached results,
 * and Init loads the R-band passband tables. After both, GetRFFlatnessCorrection walks the
 * requested bands, gathers flat frequency/amplitude lists, adds temperature compensation and
 * R-band factors, folds in the inherited range 1 correction when needed, and caches single-band
 * linear results. ComputeRBandCompensationFactors stores the passband index that
 * ApplyRFPreselCenteringforTDS reads later, so it must run first.
 */
namespace HADS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using PhysicsServices;
    using Agilent.Physics;
    using Agilent.PhysicsServices;
    using SAPFactories;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;

    /// <summary>
    /// Extends FreqRespCompensator for paths through the RF preselector, and calls the base
    /// GetRFFlatnessCorrection for the range 1 part of a sweep.
    /// </summary>
    public class RFPreselFreqRespCompensator: FreqRespCompensator
    {
        #region member Variables

        /// <summary>
        /// Upper bound on cached correction vectors and the initial capacity of the cache table;
        /// once the count reaches it, the whole cache is cleared before the next insert.
        /// </summary>
        protected const int RFPreselMaxNumFlatnessVecton = 2800;

        /// <summary>
        /// Set through CurrentTemperature by the SystemTemperature change handler, starting at 25;
        /// GetRFFlatnessCorrection in this class takes its temperatures from the gain compensator
        /// instead.
        /// </summary>
        double m_rfpCurrentTemperature;
        /// <summary>
        /// Reset to true by the RFFlatness change handler and set to false right after both
        /// input-thru lists are reloaded, so the calibration file is read once per change.
        /// </summary>
        private bool m_getInputThruFlatness = true;    //Get the RF1 and RF2 path thru flatness correction values
        /// <summary>
        /// Lower frequency border of each R-band passband; ComputeRBandIndex treats the next entry,
        /// or 1e9 for the last passband, as the upper border, so the entries are expected in
        /// ascending order.
        /// </summary>
        double[] m_rfpRBandBorders;
        /// <summary>
        /// Width of each passband, used to clamp the compensated region to plus or minus half this
        /// value around the center frequency.
        /// </summary>
        double[] m_rfpRBandRBW;
        double[] m_rfpRBandCenterFreq;
        /// <summary>
        /// Per-passband coefficients of a fourth-order polynomial in frequency, alpha0 being the
        /// constant term and alpha4 the fourth-power term.
        /// </summary>
        double[] m_alpha0;
        double[] m_alpha1;
        double[] m_alpha2;
        double[] m_alpha3;
        double[] m_alpha4;
        /// <summary>
        /// Per-passband reference frequency: the polynomial is evaluated here to get the zero point
        /// of the compensation, and the same value is sent to the preselector for centering.
        /// </summary>
        double[] m_rfpAdjustedRBandCenterFreq;

        /// <summary>
        /// Read only when deciding whether caller-supplied R-band factors are parsed into the
        /// correction vector.
        /// </summary>
        bool m_RBandCorrectionState; //Tells whether R-Band compensation is Enabled(True) or (False)
        /// <summary>
        /// Written by ComputeRBandCompensationFactors and read by ApplyRFPreselCenteringforTDS and
        /// RBandIndex, so the shared value belongs to the last center frequency computed.
        /// </summary>
        int m_RBandIndex;
        /// <summary>
        /// Sizes every R-band array; the default holds only until Init reads the count from its
        /// calibration file.
        /// </summary>
        int m_RBandPassbandsNumber; //Number r-band passbands

        /// <summary>
        /// Target of the centering calls in ApplyRFPreselCenteringforTDS; null if Bind found no
        /// hardware of this type.
        /// </summary>
        RFPreselector m_RFPreselector;

        /// <summary>
        /// Cached input-thru flatness as flat frequency/amplitude pairs, one list per input,
        /// refilled only while m_getInputThruFlatness is true.
        /// </summary>
        private ArrayList m_rfPreselRF1InputThruFlatness;
        private ArrayList m_rfPreselRF2InputThruFlatness;

        private Hashtable m_rfpTempAtTimeOfFlatnessHT;//Get the temperature at the timeOfFlatness
        private Hashtable m_rfpFlatnessTempSlopeHT;
        /// <summary>
        /// Same layout as the preselected-path tables, but keyed by band-path keys for the RF2
        /// input when the preselector is bypassed.
        /// </summary>
        private Hashtable m_rfpBypassRf2TempAtTimeOfFlatnessHT;//Get the temperature at the timeOfFlatness
        private Hashtable m_rfpBypassRf2FlatnessTempSlopeHT;

        /// <summary>
        /// Maps RFPreselFlatnessCorrectionKey to finished CorrectionVector results for single-band
        /// linear sweeps; cleared on any RFFlatness change or when full.
        /// </summary>
        protected Hashtable m_RFPreselFlatnessCorrectionsHT;

        #endregion

        /// <summary>
        /// Sets defaults that later calls override: 135 passbands until Init runs, 25 degrees until
        /// a SystemTemperature event arrives, and R-band correction enabled.
        /// </summary>
        public RFPreselFreqRespCompensator()
            : base()
        {
            m_rfpTempAtTimeOfFlatnessHT = new Hashtable();
            m_rfpFlatnessTempSlopeHT = new Hashtable();
            m_rfpBypassRf2TempAtTimeOfFlatnessHT = new Hashtable();
            m_rfpBypassRf2FlatnessTempSlopeHT = new Hashtable();
            m_rfPreselRF1InputThruFlatness = new ArrayList();
            m_rfPreselRF2InputThruFlatness = new ArrayList();
            m_rfpCurrentTemperature = 25;
            m_getInputThruFlatness = true;
            m_RBandCorrectionState = true;
            m_RBandIndex = 0;
            m_RBandPassbandsNumber = 135;
            // Capacity argument only pre-sizes the table; the size limit itself is enforced in
            // GetRFFlatnessCorrection.
            m_RFPreselFlatnessCorrectionsHT = new Hashtable(RFPreselMaxNumFlatnessVecton);
        }

        #region interface Properties/Methods

        public override double CurrentTemperature
        {
            get
            {
                return m_rfpCurrentTemperature;
            }
            set
            {
                if (m_rfpCurrentTemperature != value)
                {
                    m_rfpCurrentTemperature = value;
                }
            }
        }

        /// <summary>
        /// Turning this off leaves the other flatness pieces unchanged and only skips the R-band
        /// factors passed into GetRFFlatnessCorrection.
        /// </summary>
        public virtual bool RBandCorrectionState
        {
            get
            {
                return m_RBandCorrectionState;
            }
            set
            {
                if (m_RBandCorrectionState != value)
                {
                    m_RBandCorrectionState = value;
                }
            }
        }

        /// <summary>
        /// Holds whatever the last ComputeRBandCompensationFactors call computed, including -1 when
        /// no passband matched; an early return for a frequency below the first border or above 1e9
        /// leaves the previous value in place.
        /// </summary>
        public virtual int RBandIndex
        {
            get
            {
                return m_RBandIndex;
            }
        }

        /// <summary>
        /// Initialize the HardwareManager.
        /// </summary>
        /// <param name="hwMgr">The Hardware Manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding runs first, then the preselector hardware is looked up and each change
            // handler is attached.
            base.Bind(hwMgr);

            // The as-cast yields null when the registered object is not an RFPreselector.
            m_RFPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;

            // Each subscription is skipped when its file is missing or not a BasicCalFile, and the
            // matching table then stays empty, so lookups in GetRFFlatnessCorrection convert to 0.
            BasicCalFile bcf1 =
                                    AlignDataFactory.Instance.GetCalFile("RFPreselTempAtTimeOfFlatness") as
                                    BasicCalFile;
                                if (bcf1 != null)
                                     bcf1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselTempAtTimeOfFlatnessRowChanged);
                                bcf1 =
                                    AlignDataFactory.Instance.GetCalFile("RFPreselFlatnessTemperatureSlope") as
                                    BasicCalFile;
                                if (bcf1 != null)
                                    bcf1.ItemChanged +=
                                        new BasicCalFile.ItemChangedEventHandler(
                                            this.RFPreselFlatnessTemperatureSlopeRowChanged);
                                bcf1 =
                                    AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2TempAtTimeOfFlatness") as
                                    BasicCalFile;
                                if (bcf1 != null)
                                     bcf1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselBypassRf2TempAtTimeOfFlatnessRowChanged);
                                bcf1 =
                                    AlignDataFactory.Instance.GetCalFile("RFPreselBypassRF2FlatnessTemperatureSlope") as
                                    BasicCalFile;
                                if (bcf1 != null)
                                    bcf1.ItemChanged +=
                                        new BasicCalFile.ItemChangedEventHandler(
                                            this.RFPreselBypassRf2FlatnessTemperatureSlopeRowChanged);
                                // Changes to this file feed CurrentTemperature through
                                // SystemTemperatureRowChanged.
                                bcf1 =
                                    AlignDataFactory.Instance.GetCalFile("SystemTemperature") as
                                    BasicCalFile;
                                if (bcf1 != null)
                                    bcf1.ItemChanged +=
                                        new BasicCalFile.ItemChangedEventHandler(
                                            this.SystemTemperatureRowChanged);

                                //Add calFile eventHandler for Range 1 flatness cal file
                                FlatnessCalFile flatnessCalFile = AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile;
                                // A change to the RFFlatness file forces the input-thru lists to
                                // be reloaded and empties the correction cache.
                                if (flatnessCalFile != null)
                                    flatnessCalFile.ItemChanged += RFFlatnessValuesRowChanged;
        }

        /// <summary>
        /// Initialize and then Load the  calData file.
        /// </summary>
        public override void Init()
        {
            // Base initialisation runs before the R-band tables load.
            base.Init();
    
            // The direct cast throws InvalidCastException if the file is another type, and a
            // missing file throws FileNotFoundException, so Init fails without a passband count;
            // the count is read from item 1.
            BasicCalFile RBandFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPreselRBandNumOfPassbands");
            if (RBandFile == null)
                    throw new System.IO.FileNotFoundException("Unable to load RFPreselRBandNumOfPassbands cal file");
            m_RBandPassbandsNumber = System.Convert.ToInt32(RBandFile[1]);
    
            // If this file is missing the three arrays keep their earlier contents, which are null
            // on first use, and ComputeRBandCompensationFactors then has no borders to test
            // against.
            RBandFile = AlignDataFactory.Instance.GetCalFile("RFPreselRBandCompensationFactors") as BasicCalFile;
                    if (RBandFile != null)
                    {
                        // Items are read from index 1 in triples of border, bandwidth and center
                        // frequency: passband 0 reads items 1 to 3 and passband 1 reads items 4 to
                        // 6.
                        int loc = 1;
                        m_rfpRBandBorders = new double[m_RBandPassbandsNumber];
                        m_rfpRBandRBW = new double[m_RBandPassbandsNumber];
                        m_rfpRBandCenterFreq = new double[m_RBandPassbandsNumber];
                        for (int i = 0; i < m_RBandPassbandsNumber; i++)
                        {
                            m_rfpRBandBorders[i] = RBandFile[loc];
                            m_rfpRBandRBW[i] = RBandFile[loc + 1];
                            m_rfpRBandCenterFreq[i] = RBandFile[loc + 2];
                            loc += 3;
                        }
                    }
            // Runs after the count is known because the exponent arrays are sized by
            // m_RBandPassbandsNumber.
            LoadRBandCompensationExponents();
        }

        /// <summary>
        /// Load the appropriate correction vector.
        /// </summary>
        /// <param name="Presel"></param>
        /// <param name="EAttenSetting"></param>
        /// <param name="EAtten"></param>
        /// <param name="Coupling"></param>
        /// <param name="LowBandSwitchOff"></param>
        /// <param name="bands"></param>
        /// <param name="preamps"></param>
        /// <param name="PreselectorAbsent"></param>
        /// <param name="Port"></param>
        /// <param name="MechAttenBypass"></param>
        /// <param name="RfPreselPreamps"></param>
        /// <param name="rfPreselSecondInputSelected"></param>
        /// <param name="rfPreselected"></param>
        /// <param name="rfFilterPaths"></param>
        /// <returns></returns>
        public virtual CorrectionVector GetRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten,
            bool Coupling, bool LowBandSwitchOff, ArrayList bands, bool[] preamps, bool PreselectorAbsent,
            SignalInput Port, bool MechAttenBypass, bool[] RfPreselPreamps,
            bool rfPreselSecondInputSelected, bool rfPreselected, ArrayList rfFilterPaths, 
            ArrayList rfPreselRBandCompensationFactors, int SweptMode, double CenterFrequency)
        {
            // Collects six flat frequency/amplitude lists band by band, each piece trimmed against
            // the previous band by FlatnessPieces.TrimFlatnessData. It then parses the lists into
            // the vector's slots, adds R-band factors, and lets the vector build itself. Range 1
            // data from the base class is merged in for preselected sweeps, and the finished
            // vector is cached when the request is a single linear band.
            CorrectionVector sweepFlatnessCorrection = new CorrectionVector();
            RFPreselFreqRespBand previousNonOverlappedBand = new RFPreselFreqRespBand();
            ArrayList refCorrFreq = new ArrayList();
            ArrayList refCorrAmp = new ArrayList();
            ArrayList relCorrFreq = new ArrayList();
            ArrayList relCorrAmp = new ArrayList();
            ArrayList presCorrFreq = new ArrayList();
            ArrayList presCorrAmp = new ArrayList();
            ArrayList rfPreselThruPresCorrFreq = new ArrayList();
            ArrayList rfPreselThruPresCorrAmp = new ArrayList();
            ArrayList rfPreselRefEAttenCorrFreq = new ArrayList();
            ArrayList rfPreselRefEAttenCorrAmp = new ArrayList();
            ArrayList rfPreselRelEAttenCorrFreq = new ArrayList();
            ArrayList rfPreselRelEAttenCorrAmp = new ArrayList();
            ArrayList tempData = new ArrayList();
            StringBuilder sb = new StringBuilder();
            // From here on Coupling is the inverse of the argument, and the cache key, the
            // coupling branch below and the base-class calls all receive the inverted value.
            Coupling = !Coupling;

            string attenType; //"mech" or "elec"
            int atten;
            bool MWAcombTune = false;

            // attenType picks one of the three gathering branches inside the band loop.
            if (EAtten)
            {
                attenType = "elec";
                atten = EAttenSetting;
            }
            else
            {
                attenType = "mech";
                atten = MAttenSetting;
            }

            // Reused across iterations and copied into with CopyParameters rather than
            // reallocated.
            RFPreselFreqRespBand currentNonOverlappedBand = new RFPreselFreqRespBand();

            int bandsCount = 0;
            //Select the number of bands to extract
            if (!rfPreselected)
            {
                // Requires at least one entry in bands. Previous starts as a copy of the first
                // band, so on the first pass the trim compares the band with itself.
                previousNonOverlappedBand.CopyParameters((FreqRespBand)bands[0]);
                bandsCount = bands.Count;
            }
            else
                if (rfFilterPaths.Count > 0)
                {
                    previousNonOverlappedBand.CopyParameters((RFPreselFreqRespBand)rfFilterPaths[0]);
                    bandsCount = rfFilterPaths.Count;
                }

            //Creating Caching key for EditScreenTrace (span/block)
            RFPreselFlatnessCorrectionKey preselKey = null;
            for (int bandIndex = 0; bandIndex < bandsCount; bandIndex++)
            {
                // Shifts the last band into previous before overwriting current, so trimming
                // always compares consecutive bands.
                if (bandIndex > 0)
                    previousNonOverlappedBand.CopyParameters(currentNonOverlappedBand);
                if (!rfPreselected)
                    currentNonOverlappedBand.CopyParameters((FreqRespBand)bands[bandIndex]);
                else
                    currentNonOverlappedBand.CopyParameters((RFPreselFreqRespBand)rfFilterPaths[bandIndex]);//converting to RFPreselFreqRespBand to access FilterBand here.

                //Overlap bypass used for range 1 sweep case only
                if ((bandIndex > 0 && previousNonOverlappedBand.FilterBand == currentNonOverlappedBand.FilterBand) && previousNonOverlappedBand.FilterBand == RFPresel_BandLockEnum.Bypass)
                {
                    // Gathering stops at the second consecutive Bypass filter band; later bands
                    // contribute only through the range 1 step after the loop.
                    break;
                }

                // If in span vs. frequency view, no band cut is required
                // this is cache to take care of zero span and check to make sure there is not a band cut
                // This makes sure we only cache flatness correction under that cases.
                if (bands.Count == 1 && SweptMode == (int)SweepMode.Linear)
                {
                    // Key includes the inverted Coupling, the first preamp and the center
                    // frequency; it is rebuilt on every pass, and the key from the last pass is
                    // the one used for storing at the end.
                    preselKey = new RFPreselFlatnessCorrectionKey(EAtten, EAttenSetting, MAttenSetting, Coupling,
                        preamps[0], currentNonOverlappedBand.FreqRespBand.MixingBand, Port, MWAcombTune, false,
                        LowBandSwitchOff, rfPreselSecondInputSelected, rfPreselected,
                        (int)currentNonOverlappedBand.FilterBand, CenterFrequency);

                    // A hit returns the stored vector at once, skipping data gathering,
                    // temperature compensation, R-band factors and range 1 handling.
                    if (m_RFPreselFlatnessCorrectionsHT.ContainsKey(preselKey))
                    {
                        sweepFlatnessCorrection = (CorrectionVector)m_RFPreselFlatnessCorrectionsHT[preselKey];

                        return sweepFlatnessCorrection;
                    }
                }

                // The first band not in RFBand0 ends gathering, so only a leading run of RFBand0
                // bands is read from the flatness file here.
                if (currentNonOverlappedBand.FreqRespBand.MixingBand != MixFreqBandRouteSelectEnum.RFBand0)
                {
                    if (bandIndex > 0 && currentNonOverlappedBand.FreqRespBand.MixingBand ==
                        MixFreqBandRouteSelectEnum.UWBand1) //for UWB1 we trim the appropriate data
                    {
                        // For a later UWBand1 band each list gets the result of trimming against
                        // an empty new segment before the loop ends.
                        ArrayList overlapBand = new ArrayList();
                        refCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(refCorrFreq, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                        refCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(refCorrAmp, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                        relCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(relCorrFreq, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                        relCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(relCorrAmp, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                        presCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(presCorrFreq, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                        presCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(presCorrAmp, previousNonOverlappedBand.FreqRespBand, overlapBand, currentNonOverlappedBand.FreqRespBand));
                    }
                    break;
                }

                // Any band that reaches this line is RFBand0, because the others broke out above,
                // so MWAcombTune is true for every flatness query below.
                if (currentNonOverlappedBand.FreqRespBand.MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
                    MWAcombTune = true;

                // RfPreselPreamps needs at least bandsCount entries; this index sits outside the
                // try, so a short array throws to the caller.
                bool preampsopt = RfPreselPreamps[bandIndex];
                // Any exception while reading this band's data is caught and discarded below, the
                // lists keep whatever was appended before it, and the loop goes on to the next
                // band.
                try
                {
                    // Non-preselected electronic path: electronic data at EAttenSetting becomes
                    // the reference list and mechanical data at MAttenSetting the relative list,
                    // both queried with the first input selected, the preselected flag set and the
                    // Bypass filter.
                    if (!rfPreselected && attenType.CompareTo("elec") == 0)
                    {
                        refCorrFreq.AddRange(GetRFPreselFlatnessData("elec", false, preampsopt, MWAcombTune,
                            LowBandSwitchOff, false
                            , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, EAttenSetting, true, false,
                            (int)RFPresel_BandLockEnum.Bypass));
                        refCorrAmp.AddRange(GetRFPreselFlatnessData("mech", true, preampsopt, MWAcombTune,
                            LowBandSwitchOff, false
                            , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, MAttenSetting, true, false,
                            (int)RFPresel_BandLockEnum.Bypass));
                    }
                    else if (attenType.CompareTo("elec") == 0)
                    {
                        //ref-rf1
                        tempData.Clear();
                        // Preselected electronic path, first piece: the Bypass filter with no
                        // preamp and atten 0 for the selected input; it is appended only when
                        // FlatnessPieces.VectorIsNonZero accepts it.
                        tempData.AddRange(GetRFPreselFlatnessData(attenType, false, false, MWAcombTune,
                            LowBandSwitchOff, false
                            , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 0, rfPreselSecondInputSelected,
                            true, (int)RFPresel_BandLockEnum.Bypass));

                        if (FlatnessPieces.VectorIsNonZero(tempData))
                        {
                            refCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(refCorrAmp,
                                previousNonOverlappedBand.FreqRespBand, tempData,
                                currentNonOverlappedBand.FreqRespBand));
                        }

                        //ref-rf1
                        tempData.Clear();
                        // Same query with selector 99 and the band's own filter, appended to the
                        // reference frequency list.
                        tempData.AddRange(GetRFPreselFlatnessData(attenType, false, preampsopt, MWAcombTune,
                            LowBandSwitchOff, false
                            , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 99, rfPreselSecondInputSelected,
                            rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                        if (FlatnessPieces.VectorIsNonZero(tempData))
                        {
                            refCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(refCorrFreq,
                                previousNonOverlappedBand.FreqRespBand, tempData,
                                currentNonOverlappedBand.FreqRespBand));
                        }

                        //ref-ref atten 
                        if (currentNonOverlappedBand.FilterBand != RFPresel_BandLockEnum.Bypass)
                        {
                            tempData.Clear();
                            // Only for a real filter band: the electronic setting's data goes to
                            // presCorrFreq.
                            tempData.AddRange(GetRFPreselFlatnessData(attenType, false, preampsopt, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, EAttenSetting,
                                rfPreselSecondInputSelected, rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                            if (FlatnessPieces.VectorIsNonZero(tempData))
                            {
                                presCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(presCorrFreq,
                                    previousNonOverlappedBand.FreqRespBand, tempData,
                                    currentNonOverlappedBand.FreqRespBand));
                            }
                        }

                        //ref-rel atten
                        tempData.Clear();
                        // Mechanical data at MAttenSetting, with MWAcombTune also passed as the
                        // preselector flag, is added to the relative list.
                        tempData.AddRange(GetRFPreselFlatnessData("mech", MWAcombTune, preampsopt, MWAcombTune,
                            LowBandSwitchOff, false
                            , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, MAttenSetting,
                            rfPreselSecondInputSelected, rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                        if (FlatnessPieces.VectorIsNonZero(tempData))
                        {
                            refCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(refCorrAmp,
                                previousNonOverlappedBand.FreqRespBand, tempData,
                                currentNonOverlappedBand.FreqRespBand));
                        }
                    }
                    else
                    {
                        //Get the input thru correction

                        if (rfPreselected) 
                        {
                        // Loaded lazily: both inputs are fetched together so switching inputs
                        // later needs no file access until the RFFlatness file changes.
                        if (m_getInputThruFlatness)
                        {                          
                            m_rfPreselRF2InputThruFlatness.Clear();
                            // RF2 input thru data, selector 10, no preamp, Bypass filter; the RF1
                            // query below differs only in the second-input flag.
                            m_rfPreselRF2InputThruFlatness.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, false, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 10, true, true, (int)RFPresel_BandLockEnum.Bypass));

                            m_rfPreselRF1InputThruFlatness.Clear();
                            m_rfPreselRF1InputThruFlatness.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, false, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 10, false, true, (int)RFPresel_BandLockEnum.Bypass));
                            // Cleared only after both loads; if a load throws, the flag stays true
                            // and the next request tries again.
                            m_getInputThruFlatness = false;
                        }
                        
                            // Selects the cached input-thru list that matches the active input;
                            // copying into tempData leaves the cache intact.
                            tempData.Clear();
                            if (rfPreselSecondInputSelected)
                                tempData.AddRange(m_rfPreselRF2InputThruFlatness);
                            else
                                tempData.AddRange(m_rfPreselRF1InputThruFlatness);

                        if (FlatnessPieces.VectorIsNonZero(tempData))
                        {
                            presCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(presCorrFreq,
                                previousNonOverlappedBand.FreqRespBand, tempData,
                                currentNonOverlappedBand.FreqRespBand));
                        }
                    }
                        //Get the ref freq
                        tempData.Clear();
                       // Selector 99 reference data uses the band's filter when preselected and
                       // the Bypass filter otherwise.
                       if (rfPreselected) 
                            tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 99,
                                rfPreselSecondInputSelected, rfPreselected, (int) currentNonOverlappedBand.FilterBand));
                        else
                            tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 99,
                                rfPreselSecondInputSelected, rfPreselected, (int)RFPresel_BandLockEnum.Bypass));
                        //trim overlaps and append tempdata
                        if (SweptMode == (int)SweepMode.Linear)
                            RemoveOverlapRegionCorrection(tempData, currentNonOverlappedBand.FilterBand);
                        // tempData is rebound to the trimmed result, and the later Clear empties
                        // that list only after AddRange has copied its elements into refCorrFreq.
                        tempData = FlatnessPieces.TrimFlatnessData(refCorrFreq, previousNonOverlappedBand.FreqRespBand,
                            tempData, currentNonOverlappedBand.FreqRespBand);
                        if (tempData.Count > 0)
                        {
                            refCorrFreq.AddRange(tempData);
                        }

                        // Get the ref freq
                        tempData.Clear();
                        // The second piece for this branch is read at EAttenSetting even on the
                        // mechanical path and goes to refCorrAmp.
                        if (rfPreselected) 
                            tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, EAttenSetting,
                                rfPreselSecondInputSelected, rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                        else
                            tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, MWAcombTune,
                                LowBandSwitchOff, false
                                , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, EAttenSetting,
                                rfPreselSecondInputSelected, rfPreselected, (int)RFPresel_BandLockEnum.Bypass));
                        
                        //Trim overlaps and append tempdata
                        if (tempData.Count > 0)
                        {
                            // In linear sweeps a LowSPA filter band keeps amplitudes only between
                            // 1.8 MHz and 5.5 MHz before trimming.
                            if (SweptMode == (int)SweepMode.Linear)
                                RemoveOverlapRegionCorrection(tempData, currentNonOverlappedBand.FilterBand);
                            refCorrAmp.AddRange(FlatnessPieces.TrimFlatnessData(refCorrAmp,
                                previousNonOverlappedBand.FreqRespBand, tempData,
                                currentNonOverlappedBand.FreqRespBand));
                        }
                    }
                    
                        // Coupling data is read for every atten branch, and both coupling cases
                        // feed rfPreselThruPresCorrFreq.
                        tempData.Clear();
                        // The inverted flag chooses selector 98 when true and 97 when false, and
                        // is also passed as the ac argument in place of MWAcombTune.
                        if (Coupling) //coupling
                        {
                            if (rfPreselected) 
                                tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, Coupling,
                                    LowBandSwitchOff, false
                                    , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 98,
                                    rfPreselSecondInputSelected, rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                            else
                                tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, Coupling,
                                    LowBandSwitchOff, false
                                    , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 98,
                                    rfPreselSecondInputSelected, rfPreselected, (int)RFPresel_BandLockEnum.Bypass));
                            // Empty or all-zero data is skipped, so a missing calibration entry
                            // adds nothing for this band.
                            if (FlatnessPieces.VectorIsNonZero(tempData))
                            {
                                if (SweptMode == (int)SweepMode.Linear)
                                    RemoveOverlapRegionCorrection(tempData, currentNonOverlappedBand.FilterBand);
                                rfPreselThruPresCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(
                                    rfPreselThruPresCorrFreq, previousNonOverlappedBand.FreqRespBand, tempData,
                                    currentNonOverlappedBand.FreqRespBand));
                                tempData.Clear();
                            }
                        }
                        else
                        {
                            if (rfPreselected) 
                                tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, Coupling,
                                    LowBandSwitchOff, false
                                    , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 97,rfPreselSecondInputSelected, 
                            rfPreselected, (int)currentNonOverlappedBand.FilterBand));
                            else
                                tempData.AddRange(GetRFPreselFlatnessData(attenType, MWAcombTune, preampsopt, Coupling,
                                    LowBandSwitchOff, false
                                    , (int)currentNonOverlappedBand.FreqRespBand.MixingBand, 97,rfPreselSecondInputSelected, 
                            rfPreselected, (int)RFPresel_BandLockEnum.Bypass));
                            // Same handling as the other case, including the LowSPA overlap
                            // masking in linear sweeps.
                            if (FlatnessPieces.VectorIsNonZero(tempData))
                            {
                                if (SweptMode == (int)SweepMode.Linear)
                                    RemoveOverlapRegionCorrection(tempData, currentNonOverlappedBand.FilterBand);
                                rfPreselThruPresCorrFreq.AddRange(FlatnessPieces.TrimFlatnessData(
                                    rfPreselThruPresCorrFreq, previousNonOverlappedBand.FreqRespBand, tempData,
                                    currentNonOverlappedBand.FreqRespBand));
                            }
                        }
            
                //The New data need to be compensated for Temperature drift
                double rfpRefTemperature;
                double rfpCurrentTemperature;
                double rfpTemperatureSlope;
                double rfpRefTemperatureSlope;
                double AmbTempSlope;
                double AmbTempAtTimeOfFlatness = 0.0;
                MixFreqBandRouteSelectEnum rfBand;
                rfBand = MixFreqBandRouteSelectEnum.RFBand0;
                rfBand = MixFreqBandRouteSelectEnum.RFBand0;
                // The input-path key depends only on EAtten and the selected input, so every band
                // in the sweep uses the same slope and temperature entries.
                string key = BandPathHashKey.BuildRFPreselInputPathHashKey(
                    EAtten, rfPreselSecondInputSelected);
                // This ambient slope is replaced inside the bypass RF2 branch below; the
                // preselected branch uses the value read here.
                AmbTempSlope = m_GainComp.GetRFPreselSystemGainTemperatureSlope(key);
                // Temperature compensation is configured once per gathered band on the shared
                // vector, for preselected paths and for the bypassed RF2 input only; bypassed RF1
                // gets none.
                if (rfPreselected) 
                {
                    string rfPreselInputPathHashKeyString = BandPathHashKey.BuildRFPreselInputPathHashKey(EAtten, rfPreselSecondInputSelected);
                    // The reference temperature is the one stored with the system gain for
                    // RFBand0, electronic attenuator state and comb-tune flag, with no preamp.
                    rfpRefTemperature = m_GainComp.GetTemperatureOfSystemGain(rfBand, false, EAtten, MWAcombTune, false, false);
                    // Both values come from the change-event tables; a key never received converts
                    // to 0.
                    rfpTemperatureSlope = Convert.ToDouble(m_rfpFlatnessTempSlopeHT[rfPreselInputPathHashKeyString]);
                    AmbTempAtTimeOfFlatness = Convert.ToDouble(m_rfpTempAtTimeOfFlatnessHT[rfPreselInputPathHashKeyString]);
                    rfpRefTemperatureSlope = m_GainComp.GetRFPreselSystemGainTemperatureSlope(rfPreselInputPathHashKeyString);
                    // Current and reference temperature are set equal here, so
                    // m_rfpCurrentTemperature does not enter this calculation.
                    rfpCurrentTemperature = rfpRefTemperature;
                    // AmbTempAtTimeOfFlatness fills both the flatness-temperature and the
                    // ambient-temperature argument positions.
                    ConfigureTemperatureCompensation(sweepFlatnessCorrection, rfpTemperatureSlope, 
                        AmbTempAtTimeOfFlatness, rfpCurrentTemperature, rfpRefTemperature, 
                        rfpRefTemperatureSlope, AmbTempSlope, AmbTempAtTimeOfFlatness,
                        currentNonOverlappedBand.FreqRespBand.MixingBand, Presel, preampsopt, LowBandSwitchOff);
                }
                else
                    if (!rfPreselected)
                    {
                        if (rfPreselSecondInputSelected)
                        {
                            // The bypass tables are keyed by band path, built from RFBand0, comb
                            // tune, this band's preamp and EAtten.
                            string rfPreselectorBypassRf2Key = BandPathHashKey.BuildBandPathHashKey(rfBand, MWAcombTune, preampsopt,EAtten, false);
                            AmbTempSlope = m_GainComp.GetRFPreselBypassRf2SystemGainTemperatureSlope(rfPreselectorBypassRf2Key);
                            rfpRefTemperature = m_GainComp.GetTemperatureOfSystemGain(rfBand, preampsopt, EAtten, MWAcombTune, false, false);
                            AmbTempAtTimeOfFlatness = Convert.ToDouble(m_rfpBypassRf2TempAtTimeOfFlatnessHT[rfPreselectorBypassRf2Key]);
                            // Current temperature and reference slope are fetched again from the
                            // gain compensator inline, and MWAcombTune and the preamp are passed
                            // in the positions used for Presel and preamp in the preselected call.
                            ConfigureTemperatureCompensation(sweepFlatnessCorrection, Convert.ToDouble(m_rfpBypassRf2FlatnessTempSlopeHT[rfPreselectorBypassRf2Key]),
                                Convert.ToDouble(m_rfpBypassRf2TempAtTimeOfFlatnessHT[rfPreselectorBypassRf2Key]), Convert.ToDouble(m_GainComp.GetTemperatureOfSystemGain(rfBand, preampsopt, EAtten, MWAcombTune, false, false)),
                                rfpRefTemperature, Convert.ToDouble(m_GainComp.GetRFPreselBypassRf2SystemGainTemperatureSlope(rfPreselectorBypassRf2Key)), AmbTempSlope, AmbTempAtTimeOfFlatness,
                                rfBand, MWAcombTune, preampsopt, false);                            
                        }
                    }
                    }
                catch
                {
                }
            }

            // Parse the cal file load up the correction variable
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, refCorrFreq, FlatnessCorrFactors.ReferenceData);
            // Slot mapping: refCorrFreq fills the reference slot, refCorrAmp the relative slot,
            // relCorrAmp the coupling slot, then the thru-path and both e-atten lists; empty or
            // odd lists are ignored by the parser.
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, refCorrAmp, FlatnessCorrFactors.RelativeData);
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, relCorrAmp, FlatnessCorrFactors.CouplingData);
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, rfPreselThruPresCorrFreq, FlatnessCorrFactors.RFPreselThruPathData);
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, rfPreselRefEAttenCorrFreq, FlatnessCorrFactors.RFPreselRefEAttenData);
            ParseRFPreselCalFileVector(sweepFlatnessCorrection, rfPreselRelEAttenCorrFreq, FlatnessCorrFactors.RFPreselRelEAttenData);
            // R-band factors from ComputeRBandCompensationFactors are applied only when the caller
            // passed some and the correction state is on.
            if (rfPreselRBandCompensationFactors.Count != 0 && m_RBandCorrectionState)
            {
                ParseRFPreselCalFileVector(sweepFlatnessCorrection, rfPreselRBandCompensationFactors,
                    FlatnessCorrFactors.RFPreselRBandCompensationData);
            }
            // Create the Correction
            try
            {
                // Failures while building the vector are swallowed, and the partly filled vector
                // is still returned.
                sweepFlatnessCorrection.CreateRFPreselFlatnessCorrection();
            }
            catch { }

            //Apply range 1 correction in overlapping region, where range1 block overlaps range 0
            
            FreqRespBand Range1Band = new FreqRespBand();
            // Holds the base-class range 1 result when the merge below needs it.
            CorrectionVector Range1Correction = new CorrectionVector();
            //Check that the range 1 block AND range0 are active
            bandsCount = bands.Count;
            bool Range0Active = false;
            bool Range1Active = false;
            bool bypassCombo = false;
            for (int i = 0; i < bandsCount; i++)
            {
                Range1Band.CopyParameters((FreqRespBand)bands[i]);
                if (Range1Band.MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
                    Range0Active = true;
                else
                    Range1Active = true;
            }
            // True only when the sweep mixes RFBand0 with at least one other mixing band.
            bypassCombo = (Range0Active && Range1Active);
            if ( rfPreselected && bypassCombo != false)
            {

                //Apply normal range 1 correction from previous behavior
                base.GetRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps, PreselectorAbsent, Port, MechAttenBypass);
                // The inherited Flatness value after the base call is taken as the range 1
                // correction.
                Range1Correction = Flatness;

                // Counts the points below the start of the last band the loop copied;
                // currentNonOverlappedBand is the band that ended gathering, or the last band
                // read.
                int trimStartElem = 0;
                //Trim the Range 1 correction, such that data only applies to the overlapped region (i.e. where rfpresel block is active)
                //Correction must be less than the rfpresel block stop freq to be trimmed
                for (int i = 0; i < Range1Correction.FrequencyList.Count; i++)
                {
                    // Removing the count from the front drops exactly the points below Start when
                    // FrequencyList is ascending; for example, points at 3, 4 and 5 GHz with Start
                    // at 4 GHz give a count of 1 and keep 4 and 5 GHz.
                    if (Convert.ToDouble(Range1Correction.FrequencyList[i]) < currentNonOverlappedBand.FreqRespBand.Start)
                    {
                        trimStartElem++;
                    }
                }
                // Frequency and amplitude lists are trimmed by the same count, so their pairs stay
                // aligned.
                Range1Correction.FrequencyList.RemoveRange(0, trimStartElem );
                Range1Correction.AmplitudeList.RemoveRange(0, trimStartElem);
                // Only the first temperature compensation entry is dropped, whatever the trim
                // count was.
                Range1Correction.TempCompensation.RemoveRange(0, 1);

                //append the range 1 trimmed correction data to the overlap sweep data
                sweepFlatnessCorrection.FrequencyList.AddRange(Range1Correction.FrequencyList);
                // Range 1 points are appended after the preselected data, so the merged lists are
                // ordered by band rather than re-sorted.
                sweepFlatnessCorrection.AmplitudeList.AddRange(Range1Correction.AmplitudeList);
                sweepFlatnessCorrection.TempCompensation.AddRange(Range1Correction.TempCompensation);
            }
            //Range1 block is not on, use only the range 1 correction
            else if( rfPreselected)
            {
            {
                // A preselected sweep with no RFBand0 band discards the gathered vector and
                // returns the base range 1 correction alone; a sweep of only RFBand0 keeps the
                // gathered vector.
                if (Range1Active ) //Apply normal Range 1 flatness. 
                {
                    // Same base call as the merge case; its result replaces the vector that is
                    // cached and returned.
                    base.GetRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps, PreselectorAbsent, Port, MechAttenBypass);
                    sweepFlatnessCorrection = Flatness;
                }
            }
            }
            //Cache span versus frequency into hash table
            // Caching calculated correction factor is only valid for span vs. freq because its valid over the entire sensor range.
            // The vector is stored as it is returned, after the range 1 handling above may have
            // replaced it, so a repeated request gets the same correction.
            if (bands.Count == 1 && SweptMode == (int)SweepMode.Linear)
            {
                // When the cache holds the limit of entries it is emptied entirely rather than
                // evicting single entries.
                if (m_RFPreselFlatnessCorrectionsHT.Count >= RFPreselMaxNumFlatnessVecton)
                    m_RFPreselFlatnessCorrectionsHT.Clear();
                if (!m_RFPreselFlatnessCorrectionsHT.ContainsKey(preselKey))
                    m_RFPreselFlatnessCorrectionsHT.Add(preselKey, sweepFlatnessCorrection);
            }
            return sweepFlatnessCorrection;
        }

        /// <summary>
        /// Get RFPresel flatness correction for the interface to the sweeper.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="Presel"></param>
        /// <param name="EAttenSetting"></param>
        /// <param name="EAtten"></param>
        /// <param name="Coupling"></param>
        /// <param name="LowBandSwitchOff"></param>
        /// <param name="PreselectorAbsent"></param>
        /// <param name="Port"></param>
        /// <param name="MechAttenBypass"></param>
        /// <returns></returns>
        public virtual CorrectionVector GetRFFlatnessCorrection(double frequency, bool Presel, bool Preamp, int EAttenSetting, int MAttenSetting, bool EAtten,
            bool Coupling, bool LowBandSwitchOff, MixFreqBandRouteSelectEnum band, bool PreselectorAbsent,
            SignalInput Port, bool MechAttenBypass, bool RfPreselPreamp, bool rfPreselSecondInputSelected,
            bool rfPreselected, RFPresel_BandLockEnum rfPreselFilterPath, ArrayList rfPreselRBandCompensationFactors, int SweptMode)
        {
            // Wraps one frequency as a single band whose start and stop are both that frequency
            // and passes the frequency as center, so with SweepMode.Linear the request goes
            // through the cache.
            ArrayList FreqBands = new ArrayList();
            bool[] preamps = new bool[1];
            bool[] rfPreselPreamps = new bool[1];
            ArrayList rfPreselSweepBands = new ArrayList();

            // The preamp flags become one-element arrays, matching the single band that the main
            // overload indexes.
            FreqBands.Add(new FreqRespBand(band, frequency, frequency));
            preamps[0] = Preamp;
            rfPreselPreamps[0] = RfPreselPreamp;
            rfPreselSweepBands.Add(new RFPreselFreqRespBand(rfPreselFilterPath, band, frequency, frequency));
            return GetRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, 
                                            EAtten, Coupling, LowBandSwitchOff, FreqBands, 
                                            preamps, PreselectorAbsent, Port, MechAttenBypass, rfPreselPreamps, 
                                            rfPreselSecondInputSelected, rfPreselected, 
                                            rfPreselSweepBands, rfPreselRBandCompensationFactors, SweptMode,
                                            frequency);
        }

        /// <summary>
        /// RFPresels Parse the amplitude and frequency correction ArrayLists from CalData files.
        /// </summary>
        /// <param name="correction"></param>
        /// <param name="list"></param>
        /// <param name="flatnessType"></param>
        public void ParseRFPreselCalFileVector(CorrectionVector correction, ArrayList list, FlatnessCorrFactors flatnessType)
        {
            // Splits a flat list laid out as frequency, amplitude, frequency, amplitude into two
            // lists; for example [1e6, 0.2, 2e6, 0.3] gives frequencies [1e6, 2e6] and amplitudes
            // [0.2, 0.3].
            ArrayList freq = new ArrayList();
            ArrayList amp = new ArrayList();
    
            // An empty list or an odd count cannot form pairs, so nothing is added.
            if ((list.Count % 2 != 0) || list.Count == 0)
                    return;
                for (int i = 0; i < list.Count; i += 2)
                    {
                        freq.Add(list[i]);
                        amp.Add(list[i + 1]);
                    }
    
                    // Values are appended to the chosen slot, so repeated calls with the same type
                    // add up; a type with no case here is ignored.
                    switch (flatnessType)
                    {
                case FlatnessCorrFactors.ReferenceData:
                        correction.ReferenceCorrectionFreq.AddRange(freq);
                        correction.ReferenceCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.RelativeData:
                        correction.RelativeCorrectionFreq.AddRange(freq);
                        correction.RelativeCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.CouplingData:
                        correction.CouplingCorrectionFreq.AddRange(freq);
                        correction.CouplingCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.RFPreselThruPathData:
                        correction.RFPreselThruPathCorrectionFreq.AddRange(freq);
                        correction.RFPreselThruPathCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.RFPreselRefEAttenData:
                        correction.RFPreselReferenceEAttenCorrectionFreq.AddRange(freq);
                        correction.RFPreselReferenceEAttenCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.RFPreselRelEAttenData:
                        correction.RFPreselRelativeEAttenCorrectionFreq.AddRange(freq);
                        correction.RFPreselRelativeEAttenCorrectionAmp.AddRange(amp);
                        break;
                case FlatnessCorrFactors.RFPreselRBandCompensationData:
                        correction.RFPreselRadiatedBandCorrectionFreq.AddRange(freq);
                        correction.RFPreselRadiatedBandCorrectionAmp.AddRange(amp);
                        break;
        }
        }

        //This function calculates the calibrated data based on center frequency,
        //span and the fft size of the incoming data buffer
        /// <summary>
        /// Computes the R-band compensation factors (frequency/amplitude pairs)
        /// for the given center frequency, span and FFT size.
        /// </summary>
        /// <param name="CenterFreq"></param>
        /// <returns></returns>
        public ArrayList ComputeRBandCompensationFactors(double CenterFreq, double Span, int FFTSize)
        {
            // Output is the same flat frequency/amplitude pair layout that
            // ParseRFPreselCalFileVector expects; an empty list means no R-band compensation.
            // Requires Init to have loaded the border array.
            ArrayList RFPreselSofCalFactor = new ArrayList();
            //Check for low band
            if (CenterFreq < m_rfpRBandBorders[0] || CenterFreq > 1e9)
            {
                // Frequencies below the first passband border or above 1e9 return the empty list
                // and leave m_RBandIndex unchanged.
                return RFPreselSofCalFactor;
            }

            double freqPoint;
            double y = 0.0;
            // One bin per FFT point; for example a 1 MHz span with 1000 points gives 1 kHz steps.
            double spanDist = Span / FFTSize;  

            // Stored before the -1 check, so a frequency that matches no passband sets RBandIndex
            // to -1.
            m_RBandIndex = ComputeRBandIndex(CenterFreq);
            
            if (m_RBandIndex == -1)
            {
                return RFPreselSofCalFactor;
            }
            
            // The span is first reduced to its central 80 percent: center 100 MHz and span 1 MHz
            // give 99.6 to 100.4 MHz.
            freqPoint = CenterFreq - Span * 0.8 / 2;
            double tempStart = freqPoint;
            double tempStop = CenterFreq + Span * 0.8 / 2;

            // Half the passband width on each side; with a 200 kHz width, 100 MHz gives 99.9 to
            // 100.1 MHz.
            double rfpRFC = CenterFreq - m_rfpRBandRBW[m_RBandIndex] /2;
            double rfpRFC2 = CenterFreq + m_rfpRBandRBW[m_RBandIndex] / 2;

            //The following sets cal factor
            if (tempStart < rfpRFC)
            {
                // Start and stop are clamped to whichever range is narrower, so the example above
                // gives 99.9 to 100.1 MHz.
                tempStart = rfpRFC;
            }

            if (tempStop > rfpRFC2)
            {
                tempStop = rfpRFC2;
            }
            freqPoint = tempStart;

            //  Compute the RBand compensation factors for this band based on the exponent equation
            //  This function calculates current RBand Atten factor and adds 5-right and 5-left pts
            double factor = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * m_rfpAdjustedRBandCenterFreq[m_RBandIndex] + 
                    m_alpha2[m_RBandIndex] * System.Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 2) + 
                    m_alpha3[m_RBandIndex] * System.Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 3) + 
                    m_alpha4[m_RBandIndex] * System.Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 4);

            //add 5 points left
            for (int i = 5; i > 0; i--)
            {
                // Five points step left of the start, 5 to 1 bins away, all carrying the value
                // evaluated at tempStart; after this loop freqPoint sits one bin below the start.
                freqPoint = tempStart - spanDist * i;
                RFPreselSofCalFactor.Add(freqPoint);
                y = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * tempStart + m_alpha2[m_RBandIndex] * System.Math.Pow(tempStart, 2) + 
                    m_alpha3[m_RBandIndex] * System.Math.Pow(tempStart, 3) + m_alpha4[m_RBandIndex] * System.Math.Pow(tempStart, 4);
                
                y = factor - y;
                RFPreselSofCalFactor.Add(y);
            }

            // The start itself repeats the last left value.
            RFPreselSofCalFactor.Add(tempStart);
            RFPreselSofCalFactor.Add(y);

            int j = 1;
            // Keeps adding points until one passes the stop; that point is still added. In the
            // example, 1 kHz steps from 99.9 MHz run j from 1 to 201 and end at 100.101 MHz.
            while (freqPoint <= tempStop)
            {
                freqPoint = tempStart + spanDist * j;
                RFPreselSofCalFactor.Add(freqPoint);
                y = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * freqPoint + m_alpha2[m_RBandIndex] * System.Math.Pow(freqPoint, 2) +
                    m_alpha3[m_RBandIndex] * System.Math.Pow(freqPoint, 3) + m_alpha4[m_RBandIndex] * System.Math.Pow(freqPoint, 4);
               
                y = factor - y;
                RFPreselSofCalFactor.Add(y);
                j++;
            }

            //5 points right
            for (int i = 1; i < 6; i++)
            {
                // Spacing grows because freqPoint accumulates, so the right points sit 1, 3, 6, 10
                // and 15 bins past the last one, all with the last computed value.
                freqPoint += spanDist * i;
                RFPreselSofCalFactor.Add(freqPoint);
                RFPreselSofCalFactor.Add(y);
            }

            return RFPreselSofCalFactor;
        }

        /// <summary>
        /// Calculate the bandIndex based on the input CenterFreq.
        /// </summary>
        /// <param name="CenterFreq"></param>
        /// <returns>RBandIndex</returns>
        public int ComputeRBandIndex(double CenterFreq)
        {
            // Passband i covers its border up to the next border inclusive, so a frequency exactly
            // on a shared border goes to the lower index; for borders 10, 20 and 30 MHz, 20 MHz
            // returns 0. The last passband extends to 1e9.
            double maxFreq = 1e9;

            //need to find Rband index
            for (int i = 0; i < m_rfpRBandBorders.Length; i++)
            {
                if (i == m_rfpRBandBorders.Length - 1)
                {
                    if (CenterFreq >= m_rfpRBandBorders[i] && CenterFreq <= maxFreq)
                        return i;
                }
                else
                    if (CenterFreq >= m_rfpRBandBorders[i] && CenterFreq <= m_rfpRBandBorders[i + 1])
                        return i;
            }
            // Also returned when the border array is empty.
            return -1;
        }

        /// <summary>
        /// Load the RBandCompensationExponents.
        /// </summary>
        public void LoadRBandCompensationExponents()
        {
            // Uses the passband count read in Init; if the file is missing the arrays keep their
            // earlier contents.
            BasicCalFile RBandFile =
                        AlignDataFactory.Instance.GetCalFile("RFPreselRBandCompensationExponents") as
                        BasicCalFile;
                        if (RBandFile != null)
                        {
                            // Six items per passband from index 1: adjusted center, then alpha0
                            // through alpha4, so passband 0 reads items 1 to 6 and passband 1
                            // reads items 7 to 12.
                            int loc = 1;
                            m_alpha0 = new double[m_RBandPassbandsNumber];
                            m_alpha1 = new double[m_RBandPassbandsNumber];
                            m_alpha2 = new double[m_RBandPassbandsNumber];
                            m_alpha3 = new double[m_RBandPassbandsNumber];
                            m_alpha4 = new double[m_RBandPassbandsNumber];
                            m_rfpAdjustedRBandCenterFreq = new double[m_RBandPassbandsNumber];
                            for (int i = 0; i < m_RBandPassbandsNumber; i++)
                            {
                                m_rfpAdjustedRBandCenterFreq[i] = RBandFile[loc];
                                m_alpha0[i] = RBandFile[loc + 1];
                                m_alpha1[i] = RBandFile[loc + 2];
                                m_alpha2[i] = RBandFile[loc + 3];
                                m_alpha3[i] = RBandFile[loc + 4];
                                m_alpha4[i] = RBandFile[loc + 5];
                                loc += 6;
                            }
                        }
        }

        /// <summary>
        /// Configures the rfpresel filter to have center frequencies tuned to the
        /// value read from the RFPreselRBandCompensationExponents cal file for the particular
        /// frequency point. Also configures the overload detector all folders.
        /// </summary>
        public void ApplyRFPreselCenteringforTDS()
        {
            //At LBand applying center freq will not be required 
            if (m_RBandIndex == 0 && m_RFPreselector.RadiatedFilterTuningFrequency > 1e9)
            {
                // Skips centering only when the stored index is 0 and the preselector is tuned
                // above 1e9.
                return;
            }
            // Uses the index from the last ComputeRBandCompensationFactors call, so that call must
            // come first for the same frequency.
            m_RFPreselector.MapRBandRFPreselectorCenterFrequency(m_rfpAdjustedRBandCenterFreq[m_RBandIndex]);
            // The overload detector is configured at the same adjusted center, with the fixed
            // value 120000.0 as the second argument.
            m_RFPreselector.ConfigurePreselOverloadDACforTDS(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 120000.0);
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// RFPreselFreqRespCompensator::GetRFPreselFlatnessData
        /// </summary>
        /// <param name="attenType">"elec" or "mech" as string</param>
        /// <param name="preselector"></param>
        /// <param name="pa">preamp on</param>
        /// <param name="ac"></param>
        /// <param name="LowBandSwitchOff"></param>
        /// <param name="preselectorAbsent"></param>
        /// <param name="band"></param>
        /// <param name="atten"></param>
        /// <param name="rfPreselSecondInputSelected"></param>
        /// <param name="rfPreselected"></param>
        /// <param name="rfPreselFilterPath"></param>
        /// <returns></returns>
        private ArrayList GetRFPreselFlatnessData(string attenType, bool preselector, bool pa, bool ac,
            bool LowBandSwitchOff, bool preselectorAbsent, int band, int atten, bool rfPreselSecondInputSelected,
            bool rfPreselected, int rfPreselFilterPath)
        {
            // Path indication and L-band mode are always off in the queries from this class.
            bool usePathIndication = false;
            bool useLbandMode = false;
            FlatnessCalFile file = AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile;
            List<RFFlatnessValue> entityFlatData;
            // The query takes attenType, the path flags, the mixing band, the atten selector, the
            // selected input, the preselected flag and the filter path.
            entityFlatData = file.FlatnessEntityQuery(FlatnessCalFile.GetEntityParameters(
                attenType, 
                preselector,
                pa, 
                ac, 
                LowBandSwitchOff, 
                preselectorAbsent, 
                band, 
                atten, 
                useLbandMode,
                usePathIndication,
                rfPreselSecondInputSelected,
                rfPreselected, 
                rfPreselFilterPath));
            ArrayList returnVal = new ArrayList();
            // An empty query result returns an empty list, which callers treat as no data.
            if (entityFlatData.Count > 0)
            {
                for( int i = 0; i < entityFlatData.Count; i++ )
                {
                    returnVal.Add(entityFlatData[i].Value);
                }
                bool LoopOn = true;
                // Trailing -9999.0 markers are removed from the end only; a -9999.0 in the middle
                // stays.
                int iRemove = returnVal.Count - 1;
                //trim off the -9999 values (there should be at least one)
                while (LoopOn && returnVal.Count > 0)
                {
                    // For example [f1, a1, f2, a2, -9999, -9999] becomes four values; the Count
                    // check stops the loop if every value was a marker.
                    if ( Convert.ToDouble(returnVal[iRemove]) == -9999.0 )
                    {
                        returnVal.RemoveAt(iRemove);
                        iRemove--;
                    }
                    else
                    {
                        LoopOn = false;
                    }
                }
                //make sure response list is non empty and correct
                if (returnVal.Count > 0 && returnVal.Count % 2 != 0)
                {
                    returnVal.Clear();
                }
            }
            return returnVal;
        }

        /// <summary>
        /// An event handler for any changes in the data file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselTempAtTimeOfFlatnessRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            // Row 0 is stored under "DateTime"; every other row under the preselected input-path
            // key derived from its index, read later by GetRFFlatnessCorrection.
            int index = e.Index;
            double value = e.Value;
            string key;
            if (index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildRFPreselInputPathHashKey(index);
            }
            m_rfpTempAtTimeOfFlatnessHT[key] = value;
        }

        /// <summary>
        /// An event handler for any changes in the data file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselFlatnessTemperatureSlopeRowChanged(object sender,
            Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            // Same row-to-key rule as the temperature table, filling the slope table.
            int index = e.Index;
            double value = e.Value;
            string key;
            if (index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildRFPreselInputPathHashKey(index);
            }
            m_rfpFlatnessTempSlopeHT[key] = value;
        }

        /// <summary>
        /// An event handler for any changes in the data file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only row 2 of the system temperature file is used; other rows are ignored.
            int index = e.Index;
            double value = e.Value;
            if (index == 2)
            {
                CurrentTemperature = value;
            }
        }

        /// <summary>
        /// An event handler for any changes in the data file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselBypassRf2TempAtTimeOfFlatnessRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Rows other than 0 use band-path keys, matching the keys GetRFFlatnessCorrection
            // builds for the bypassed RF2 input.
            int index = e.Index;
            double value = e.Value;
            string key;
            if (index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_rfpBypassRf2TempAtTimeOfFlatnessHT[key] = value;
        }

        /// <summary>
        /// An event handler for any changes in the data file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselBypassRf2FlatnessTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same band-path keying as the bypass temperature table, filling the bypass slope
            // table.
            int index = e.Index;
            double value = e.Value;
            string key;
            if (index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_rfpBypassRf2FlatnessTempSlopeHT[key] = value;
        }
        /// <summary>
        /// Reset the user flatness Variable based on the event and values.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">FlatnessCalFileChangedEventArgs</param>
        private void RFFlatnessValuesRowChanged(object sender, FlatnessCalFileChangedEventArgs e)
        {
            // The flag is set and the cached corrections are dropped here. The reload happens in
            // the next GetRFFlatnessCorrection on a preselected non-electronic path.
            if (m_getInputThruFlatness == false)
                m_getInputThruFlatness = true;
            // Emptying the cache means no request can return a vector built from the old flatness
            // data.
            m_RFPreselFlatnessCorrectionsHT.Clear();

        }

        /// <summary>
        /// For the LowSPA filter path, zero the correction amplitudes outside the overlapped region (1.8-5.5 MHz)
        /// </summary>
        /// <param name="list">The Flatness Correction Freq and Amp list</param>
        /// <param name="rfPreselFilterPath">The RFPresel filter path</param>
        private void RemoveOverlapRegionCorrection(ArrayList list, RFPresel_BandLockEnum rfPreselFilterPath)
        {
            // Both bounds stay 0 for any other filter path, and the list is then left untouched.
            double rfPreselLbandSPAOverlapEnd = 0.0;
            double rfPreselLbandSPAOverlapStart = 0.0;
            
            if (rfPreselFilterPath == RFPresel_BandLockEnum.LowSPA)
            {
                rfPreselLbandSPAOverlapStart = 1.8e6;
                rfPreselLbandSPAOverlapEnd = 5.5e6;
                double freqVal = 0.0;
                // Walks frequency entries two at a time and zeroes the amplitude that follows; for
                // example 1.0 MHz gets amplitude 0 while 3 MHz keeps its value. Both bounds are
                // inclusive, and frequencies are never removed.
                for (int i = 0; i < list.Count; i = i + 2)
                {
                    freqVal = Convert.ToDouble(list[i]);
                    if (freqVal < rfPreselLbandSPAOverlapStart || freqVal > rfPreselLbandSPAOverlapEnd)
                    {
                        list[i + 1] = 0.0;
                    }
                }
            }
        }

        #endregion

        }
}
