/*
 * Builds RF frequency-response (flatness) correction vectors for the current front-end
 * configuration and answers flatness queries against the vector currently held in m_Flatness. Bind
 * stores the hardware manager, subscribes to calibration-file change events, wraps the RFIO
 * loopback tables and fetches the peer compensators. Init then loads the temperature-slope and PAA
 * alignment tables and builds the shared flatness pieces from XML. GenerateRFFlatnessCorrection
 * combines reference, relative, coupling, port, RFIO loopback, temperature and PAA terms into one
 * CorrectionVector and caches single-band results. The row-changed handlers keep the hashtables
 * current and empty the cache when RF flatness data changes. The code expects Bind before Init,
 * and a GetRFFlatnessCorrection call before any point query, because m_Flatness starts out null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Agilent.Physics;
using Agilent.PhysicsWrapper;
using Agilent.CommonBaseband.HWControl;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;


namespace HADS
{
    /// <summary>
    /// The attribute registers the class as an RF compensator that corrects in software rather than
    /// in hardware.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class FreqRespCompensator : CompensatorHw
    {
        /// <summary>
        /// This is the capacity of the m_FlatnessCorrectionsHT cache. When the cache holds this
        /// many vectors, GenerateRFFlatnessCorrection clears it completely before adding the next
        /// one, so no single old entry is evicted.
        /// </summary>
        protected const int MaxNumFlatnessVecton = 100;

        /// <summary>
        /// This is the layout of one record in the PAAAlignmentData cal file. Each record takes
        /// ElementCount (40) consecutive rows, so row i belongs to record i / 40 and field i % 40.
        /// For example, row 83 gives record 2, field 3, which is PreampOn_30dB.
        /// </summary>
        public enum PAACalDataInformationEnum
        {
            /// <summary>
            /// Position 0 starts a record. Init creates a new PAACalibrationDataInformation
            /// whenever its running row position lands here.
            /// </summary>
            Frequency = 0,
            BandValue = 1,
            DACValue = 2,
            /// <summary>
            /// This is the only entry for the preamp-on route. GetIndex selects it whenever the
            /// preamp is in the path.
            /// </summary>
            PreampOn_30dB = 3,
            /// <summary>
            /// The preamp-off entries run in 2 dB steps from 0 dB through 70 dB and take positions
            /// 4 to 39.
            /// </summary>
            PreampOff_0dB = 4,
            PreampOff_2dB = 5,
            PreampOff_4dB = 6,
            PreampOff_6dB = 7,
            PreampOff_8dB = 8,
            PreampOff_10dB = 9,
            PreampOff_12dB = 10,
            PreampOff_14dB = 11,
            PreampOff_16dB = 12,
            PreampOff_18dB = 13,
            PreampOff_20dB = 14,
            PreampOff_22dB = 15,
            PreampOff_24dB = 16,
            PreampOff_26dB = 17,
            PreampOff_28dB = 18,
            PreampOff_30dB = 19,
            PreampOff_32dB = 20,
            PreampOff_34dB = 21,
            PreampOff_36dB = 22,
            PreampOff_38dB = 23,
            PreampOff_40dB = 24,
            PreampOff_42dB = 25,
            PreampOff_44dB = 26,
            PreampOff_46dB = 27,
            PreampOff_48dB = 28,
            PreampOff_50dB = 29,
            PreampOff_52dB = 30,
            PreampOff_54dB = 31,
            PreampOff_56dB = 32,
            PreampOff_58dB = 33,
            PreampOff_60dB = 34,
            PreampOff_62dB = 35,
            PreampOff_64dB = 36,
            PreampOff_66dB = 37,
            PreampOff_68dB = 38,
            PreampOff_70dB = 39,
            /// <summary>
            /// ElementCount is not a field of the record. It is the record length, used as both
            /// divisor and modulus when a row index is split into record and field.
            /// </summary>
            ElementCount = 40,
        }

        /// <summary>
        /// This flag is set by the owner before Init. When it is false, Init switches off high-band
        /// calibrator use. The flag is also copied into cache keys and into
        /// TemperatureCompensation.AlignedHighBand.
        /// </summary>
        public bool AlignHighBandPaths;
        /// <summary>
        /// Holds the PAA alignment records in file order. Init fills the list and
        /// DeltaPAARowChanged updates entries in place. A row's record is found by list position
        /// row / 40.
        /// </summary>
        ArrayList PAACalDataList = new ArrayList();
        /// <summary>
        /// This flag is reported by FlatnessCorrections and CompensationState, and it is saved and
        /// recalled with the state table.
        /// </summary>
        protected bool m_FlatnessCorrections;
        protected CorrectionVector m_Flatness;
        /// <summary>
        /// This flag is reported by TemperatureCorrections and CompensationState, and it is saved
        /// and recalled under the "_Temperature" key.
        /// </summary>
        protected bool m_TemperatureCorrections;
        /// <summary>
        /// Bind sets this to true only when an EconomyPAACompensator is found. The point queries
        /// pass it to the temperature offset and slope terms.
        /// </summary>
        protected bool m_PAACorrections;
        /// <summary>
        /// Point queries use this temperature. It starts at 25 and is replaced by row 1 of the
        /// SystemTemperature cal file whenever that row changes.
        /// </summary>
        protected double m_CurrentTemperature;
        protected System.Collections.Hashtable m_TempAtTimeOfFlatnessHT;
        /// <summary>
        /// Holds the flatness temperature slope per band-path key. Init seeds it and
        /// FlatnessTemperatureSlopeRowChanged keeps it current.
        /// </summary>
        protected System.Collections.Hashtable m_FlatnessTempSlopeHT;
        /// <summary>
        /// Holds the PAA flatness temperature slope per band-path key. It is loaded only when a PAA
        /// compensator was bound, and it is read only on the PAA branch of
        /// GenerateRFFlatnessCorrection.
        /// </summary>
        protected System.Collections.Hashtable m_FlatnessTempSlopePAAHT;
        /// <summary>
        /// A scratch reference to the PAA record being written. Init and DeltaPAARowChanged both
        /// use it.
        /// </summary>
        private PAACalibrationDataInformation PAAAlignData;
        /// <summary>
        /// Holds the reference-path temperature at time of flatness for each band, in 11 slots. It
        /// is filled from TempAtTimeOfFlatness rows 1, 5, 9 … 41 and read as slot (int)mixingBand.
        /// </summary>
        protected double[] m_TempAtTimeOfFlantessReferencePathPerBand;
        /// <summary>
        /// When this is false and the band is UWBand1, ConfigureRefSystGainTemp takes the reference
        /// temperature from the flatness table instead of from system gain. The flag is also copied
        /// into TemperatureCompensation.HighBandCalibrator and into the cache key.
        /// </summary>
        protected bool m_UseHighBandCalibrator;
        /// <summary>
        /// This value is fed from row 1 of the ACCouplingCorner cal file. This class only stores
        /// and exposes it.
        /// </summary>
        protected double m_ACCouplingCorner;
        /// <summary>
        /// This value is fed from row 1 of the ACCoupling4800MHz cal file. It is added to flatness
        /// values for AC-coupled bands other than RFBand0 and InvalidBand.
        /// </summary>
        protected double m_ACCoupling4800MHz;

        /// <summary>
        /// Caches single-band correction vectors keyed by RFFlatnessCorrectionKey, up to
        /// MaxNumFlatnessVecton entries. It is emptied whenever RF flatness cal data changes.
        /// </summary>
        protected System.Collections.Hashtable m_FlatnessCorrectionsHT;
        
        /// <summary>
        /// This value comes from row 1 of the LowFreqDataBucket cal file and stays 0 until that row
        /// changes.
        /// </summary>
        protected double m_LowFreqForDataBucket;
        protected DataBucket.LowFreqMeasurePosition m_LowFreqMeasurePosition;

        /// <summary>
        /// GainCompensator supplies system-gain temperatures, slopes and per-band normalization
        /// offsets for the temperature terms.
        /// </summary>
        protected GainCompensator m_GainComp;
        protected RFIOControl m_RFIOControl;
        /// <summary>
        /// CalSignals supplies the drift and adjustment temperature of the 50 MHz and 4800
        /// calibrator sources to ConfigureTemperatureCompensation.
        /// </summary>
        protected CalSignals m_CalSignals;

        /// <summary>
        /// When present and auto front-end gain mode is on, the GainScheduler turns AutoFeGain into
        /// the band-path index used in hash keys.
        /// </summary>
        protected GainScheduler m_GainScheduler;
        /// <summary>
        /// Its presence alone switches on PAA corrections, PAA table loading in Init and the PAA
        /// branch of flatness generation.
        /// </summary>
        protected EconomyPAACompensator m_PAACompensator;
        /// <summary>
        /// ConfigurePAADelta resets this object's PAAAlignmentFinished flag.
        /// </summary>
        protected SigAcq.PAASwitchingGain m_PAASwitchGain;

        /// <summary>
        /// When RFIOControl is absent, Bind and the RFIOLoopbackCorrections getter force this flag
        /// to false, and the RFIO toggles leave it unchanged.
        /// </summary>
        protected bool m_RFIOLoopbackCorrections;
        /// <summary>
        /// These are RFIO loopback tables wrapped by Bind. The flatness tables are indexed by
        /// frequency, electronic attenuation and mechanical attenuation positions, and the config
        /// tables list the values those positions stand for.
        /// </summary>
        protected CalFileSmartArray m_RfioLoopbackFlatnessFile;
        protected CalFileSmartArray m_RfioLoopbackFrequencyFile;
        protected CalFileSmartArray m_RfioLoopbackMechAttenFile;
        protected CalFileSmartArray m_RfioLoopbackElecAttenFile;
        protected CalFileSmartArray m_RfioLoopbackElecAttenFile2;
        protected CalFileSmartArray m_RfioLoopbackPreampFlatnessFile;

        /// <summary>
        /// Kept by Bind so that Init can read the hardware names that IsPathValid tests against.
        /// </summary>
        protected HardwareManager m_hardwareManagerRef;
        /// <summary>
        /// Holds the hardware object names used by IsPathValid. While it is null, every non-empty
        /// Requires condition fails.
        /// </summary>
        protected string[] m_LHWONames;
        
        /// <summary>
        /// Sets the defaults: flatness, temperature and RFIO loopback corrections are on and the
        /// high-band calibrator is used. PAA corrections stay off until Bind finds a PAA
        /// compensator. m_Flatness stays null until a GetRFFlatnessCorrection call.
        /// </summary>
        public FreqRespCompensator()
        {
            m_Flatness = null;
            m_FlatnessCorrections = true;
            m_TemperatureCorrections = true;
            m_RFIOLoopbackCorrections = true;
            m_UseHighBandCalibrator = true;
            
            m_TempAtTimeOfFlatnessHT = new Hashtable();
            m_FlatnessTempSlopeHT = new Hashtable();

            // The hashtable is created with the same capacity at which
            // GenerateRFFlatnessCorrection clears it.
            m_FlatnessCorrectionsHT = new Hashtable(FreqRespCompensator.MaxNumFlatnessVecton);

            m_FlatnessTempSlopePAAHT = new Hashtable();
            
            m_LowFreqMeasurePosition = DataBucket.LowFreqMeasurePosition.RightSide;

            // There are 11 slots because TemperatureAtTimeOfFlatnessRowChanged writes slot (row −
            // 1) / 4 only for rows below 44, which gives at most slot 10.
            m_TempAtTimeOfFlantessReferencePathPerBand = new double[11];

            m_CurrentTemperature = 25;
        }

        /// <summary>
        /// This is the current correction vector read by the point queries. Writing it replaces
        /// what the last GetRFFlatnessCorrection call produced.
        /// </summary>
        public CorrectionVector Flatness
        {
            get { return m_Flatness; }
            set { m_Flatness = value; }
        }

        public override bool CompensationState
        {
            // Reports true if any of the four corrections is on. Reading RFIOLoopbackCorrections
            // here can also latch the loopback flag to false.
            get { return (FlatnessCorrections | TemperatureCorrections | RFIOLoopbackCorrections | PAACorrections); }
            // Applies one value to all four corrections. The RFIO part has no effect when no
            // RFIOControl was bound.
            set {   ToggleFlatnessCorrections(value);
                    ToggleTemperatureCompensation(value);
                    ToggleRFIOLoopbackCompensation(value);
                    TogglePAACompensation(value); 
            }
        }
        
        public bool FlatnessCorrections
        {
            get{return m_FlatnessCorrections;}
        }

        public bool TemperatureCorrections
        {
            get { return m_TemperatureCorrections; }
        }

        public bool PAACorrections
        {
            get { return m_PAACorrections; }
        }

        public bool VideoShiftCorrections
        {
            // Always reports true. The video-shift toggles do nothing.
            get { return true; }
        }

        public bool RFIOLoopbackCorrections
        {
            get 
            {
                // This getter has a side effect. Without RFIOControl it clears the stored flag, so
                // a later toggle cannot switch loopback corrections back on.
                if (m_RFIOControl == null)
                {
                    m_RFIOLoopbackCorrections = false;
                    return m_RFIOLoopbackCorrections;
                }

                // The loopback tables must have been wrapped by Bind, because their indices are
                // read directly here.
                int flatnessFileCount = m_RfioLoopbackFlatnessFile.indices.Length;
                int freqFileCount = m_RfioLoopbackFrequencyFile.indices.Length;
                int mechAttenFileCount = m_RfioLoopbackMechAttenFile.indices.Length;
                int elecAttenFileCount = m_RfioLoopbackElecAttenFile.indices.Length;

                // If any of the four required tables has no rows, the flag is cleared for good,
                // though a later toggle may set it again until the next read. The second
                // electronic attenuation table and the preamp flatness table are not checked.
                if (flatnessFileCount == 0 || 
                    freqFileCount == 0 || 
                    mechAttenFileCount == 0 ||
                    elecAttenFileCount == 0)
                {
                    m_RFIOLoopbackCorrections = false;
                }

                return m_RFIOLoopbackCorrections; 
            }
        }

        public virtual double CurrentTemperature
        {
            get { return m_CurrentTemperature; }
            set
            {
                // The new value is only stored. Cached correction vectors are not affected,
                // because point queries read this property each time.
                if (m_CurrentTemperature != value)
                {
                    m_CurrentTemperature = value;
                }
            }
        }

        public bool UseHighBandTempComp
        {
            // This property can only be written. Init clears it when AlignHighBandPaths is false.
            set { m_UseHighBandCalibrator = value; }
        }

        public double ACCouplingCorner
        {
            get { return m_ACCouplingCorner; }
            set
            {
                // Only stores the value; nothing else reacts to the change.
                if (m_ACCouplingCorner != value)
                {
                    m_ACCouplingCorner = value;
                }
            }
        }

        public double ACCoupling4800MHz
        {
            get { return m_ACCoupling4800MHz; }
            set
            {
                // Point queries read this value on every call, so a change takes effect
                // immediately without rebuilding m_Flatness.
                if (value != m_ACCoupling4800MHz)
                {
                    m_ACCoupling4800MHz = value;
                }
            }
        }

        public double LowFreqForDataBucket
        {
            // This value is read-only here and changes only through the LowFreqDataBucket handler.
            get { return m_LowFreqForDataBucket; }
        }

        public DataBucket.LowFreqMeasurePosition LowFreqMeasurePosition
        {
            // Defaults to RightSide. This class only stores the value.
            get { return m_LowFreqMeasurePosition; }
            set { m_LowFreqMeasurePosition = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Init later uses the stored reference to read the hardware names.
            m_hardwareManagerRef = hwMgr;

            base.Bind(hwMgr);
            // Each cal file that exists gets its row-changed handler. A missing file is skipped,
            // and its value keeps its default.
            BasicCalFile cf = AlignDataFactory.Instance.GetCalFile("ACCouplingCorner") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ACCouplingCornerRowChanged);
            }
            cf = AlignDataFactory.Instance.GetCalFile("ACCoupling4800MHz") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ACCoupling4800MHzRowChanged);
            }
            cf = AlignDataFactory.Instance.GetCalFile("TempAtTimeOfFlatness") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(TemperatureAtTimeOfFlatnessRowChanged);
            }
            cf = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);
            }
            cf = AlignDataFactory.Instance.GetCalFile("LowFreqDataBucket") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(LowFreqDataBucketRowChanged);
            }

            // RF flatness rows use their own event type. Any change there clears the correction
            // cache and the shared flatness pieces.
            FlatnessCalFile fcf = AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile;
            if (fcf != null)
            {
                fcf.ItemChanged += new FlatnessCalFile.ItemChangedEventHandler(RFFlatnessValuesRowChanged);
            }
            
            // The loopback tables are wrapped even if the cal-file lookup does not return a
            // BasicCalFile. RFIOLoopbackCorrections and ConfigureRFIOLoopbackCompensation read
            // them.
            m_RfioLoopbackFlatnessFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_Flatness") as BasicCalFile);
            m_RfioLoopbackFrequencyFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_FreqConfig") as BasicCalFile);
            m_RfioLoopbackMechAttenFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_MechAttenConfig") as BasicCalFile);
            m_RfioLoopbackElecAttenFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_ElecAttenConfig") as BasicCalFile);
            m_RfioLoopbackElecAttenFile2 = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_ElecAttenConfig2") as BasicCalFile);
            m_RfioLoopbackPreampFlatnessFile = new CalFileSmartArray(AlignDataFactory.Instance.GetCalFile("RFIO_Loopback_PreampFlatness") as BasicCalFile);

            // GenerateRFFlatnessCorrection and the temperature configuration call into m_GainComp
            // and m_CalSignals directly.
            m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_CalSignals = hwMgr.GetHardware("CalSignals") as CalSignals;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
            // Without RFIO control hardware, loopback corrections are off from the start.
            if (m_RFIOControl == null)
            {
                m_RFIOLoopbackCorrections = false;
            }

            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            m_PAACompensator = hwMgr.GetHardware("EconomyPAACompensator") as EconomyPAACompensator;

            // The PAA corrections flag simply mirrors whether the compensator was found.
            // RecallState or the toggles can change it later.
            if (m_PAACompensator != null)
            {
                m_PAACorrections = true;
            }
            else
            {
                m_PAACorrections = false;
            }

            // Looked up last. ConfigurePAADelta dereferences it on every call, so it must be bound
            // whenever PAA deltas are configured.
            m_PAASwitchGain = hwMgr.GetHardware("PAASwitchingGain") as SigAcq.PAASwitchingGain;
        }

        /// <summary>
        /// Must run after Bind, because it depends on m_PAACompensator and m_hardwareManagerRef. It
        /// also builds the flatness pieces that GenerateRFFlatnessCorrection relies on.
        /// </summary>
        public override void Init()
        {
            // High-band temperature compensation uses the high-band calibrator only when high-band
            // paths are being aligned.
            if (!AlignHighBandPaths)
            {
                UseHighBandTempComp = false;
            }

            // The handler is subscribed first, and the table is then seeded from the file's
            // current content.
            BasicCalFile cf = AlignDataFactory.Instance.GetCalFile("FlatnessTemperatureSlope") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FlatnessTemperatureSlopeRowChanged);
            }

            // A missing file produces an empty index list and no entries, so later slope lookups
            // read 0.
            List<int> indices = (cf != null) ? cf.Indices : new List<int>();
            string key;
            for (int m = 0; m < indices.Count; m++)
            {
                // Index 0 is stored under "DateTime". Every other index is turned into the same
                // band-path key that GenerateRFFlatnessCorrection builds.
                if (indices[m] == 0)
                {
                    key = "DateTime";
                    m_FlatnessTempSlopeHT[key] = cf[indices[m]];
                }

                else
                {
                    key = BandPathHashKey.BuildBandPathHashKey(indices[m]);
                    m_FlatnessTempSlopeHT[key] = cf[indices[m]];
                }
            }


            // PAA slope and alignment tables are loaded only when a PAA compensator is bound.
            if (m_PAACompensator != null)
            {
                cf = AlignDataFactory.Instance.GetCalFile("FlatnessTemperatureSlopePAA") as BasicCalFile;
                if (cf != null)
                {
                    cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(FlatnessTemperatureSlopePAARowChanged);

                    indices = cf.Indices;
                    for (int m = 0; m < indices.Count; m++)
                    {
                        // The key scheme is the same as for the plain slope table, so a band-path
                        // key finds the matching entry in both tables.
                        if (indices[m] == 0)
                        {
                            key = "DateTime";
                        }

                        else
                        {
                            key = BandPathHashKey.BuildBandPathHashKey(indices[m]);
                        }
                        m_FlatnessTempSlopePAAHT[key] = cf[indices[m]];
                    }
                }
                // The alignment file is flat. Its rows are grouped into 40-row records in the
                // order in which they are read.
                cf = AlignDataFactory.Instance.GetCalFile("PAAAlignmentData") as BasicCalFile;
                if (cf != null)
                {
                    cf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DeltaPAARowChanged);

                    // The loop reads cf[i] by position 0 … Count − 1 and does not use the values
                    // in cf.Indices. For example, i = 45 gives record 1, field 5, which is
                    // PreampOff_2dB of the second record.
                    for (int i = 0; i < cf.Indices.Count; i++)
                    {
                        int tblCount = i / (int)PAACalDataInformationEnum.ElementCount;
                        int currentRowIndex = i % (int)PAACalDataInformationEnum.ElementCount;
                        // Because i rises in order, field 0 of each group is reached first, so the
                        // record for that group exists before its other fields are written.
                        if (currentRowIndex == (int)PAACalDataInformationEnum.Frequency)
                        {
                            PAAAlignData = new PAACalibrationDataInformation();
                            PAACalDataList.Add(PAAAlignData);
                        }
                        else
                        {
                            // Record tblCount was created when this group's frequency row was
                            // read.
                            PAAAlignData = (PAACalibrationDataInformation)PAACalDataList[tblCount];
                        }
                        // Each field is copied into the matching property. Band and DACValue are
                        // truncated to int.
                        switch (currentRowIndex)
                        {
                            case (int)PAACalDataInformationEnum.Frequency:
                                {
                                    PAAAlignData.Frequency = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.BandValue:
                                {
                                    PAAAlignData.Band = (int)cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.DACValue:
                                {
                                    PAAAlignData.DACValue = (int)cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOn_30dB:
                                {
                                    PAAAlignData.PreampOn_30dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_0dB:
                                {
                                    PAAAlignData.PreampOff_0dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_2dB:
                                {
                                    PAAAlignData.PreampOff_2dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_4dB:
                                {
                                    PAAAlignData.PreampOff_4dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_6dB:
                                {
                                    PAAAlignData.PreampOff_6dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_8dB:
                                {
                                    PAAAlignData.PreampOff_8dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_10dB:
                                {
                                    PAAAlignData.PreampOff_10dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_12dB:
                                {
                                    PAAAlignData.PreampOff_12dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_14dB:
                                {
                                    PAAAlignData.PreampOff_14dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_16dB:
                                {
                                    PAAAlignData.PreampOff_16dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_18dB:
                                {
                                    PAAAlignData.PreampOff_18dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_20dB:
                                {
                                    PAAAlignData.PreampOff_20dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_22dB:
                                {
                                    PAAAlignData.PreampOff_22dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_24dB:
                                {
                                    PAAAlignData.PreampOff_24dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_26dB:
                                {
                                    PAAAlignData.PreampOff_26dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_28dB:
                                {
                                    PAAAlignData.PreampOff_28dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_30dB:
                                {
                                    PAAAlignData.PreampOff_30dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_32dB:
                                {
                                    PAAAlignData.PreampOff_32dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_34dB:
                                {
                                    PAAAlignData.PreampOff_34dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_36dB:
                                {
                                    PAAAlignData.PreampOff_36dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_38dB:
                                {
                                    PAAAlignData.PreampOff_38dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_40dB:
                                {
                                    PAAAlignData.PreampOff_40dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_42dB:
                                {
                                    PAAAlignData.PreampOff_42dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_44dB:
                                {
                                    PAAAlignData.PreampOff_44dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_46dB:
                                {
                                    PAAAlignData.PreampOff_46dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_48dB:
                                {
                                    PAAAlignData.PreampOff_48dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_50dB:
                                {
                                    PAAAlignData.PreampOff_50dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_52dB:
                                {
                                    PAAAlignData.PreampOff_52dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_54dB:
                                {
                                    PAAAlignData.PreampOff_54dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_56dB:
                                {
                                    PAAAlignData.PreampOff_56dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_58dB:
                                {
                                    PAAAlignData.PreampOff_58dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_60dB:
                                {
                                    PAAAlignData.PreampOff_60dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_62dB:
                                {
                                    PAAAlignData.PreampOff_62dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_64dB:
                                {
                                    PAAAlignData.PreampOff_64dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_66dB:
                                {
                                    PAAAlignData.PreampOff_66dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_68dB:
                                {
                                    PAAAlignData.PreampOff_68dB = cf[i];
                                    break;
                                }
                            case (int)PAACalDataInformationEnum.PreampOff_70dB:
                                {
                                    PAAAlignData.PreampOff_70dB = cf[i];
                                    break;
                                }
                        }
                    }
                }
            }

            // Without a hardware manager the name list stays null, and IsPathValid then rejects
            // every major path or piece that has a Requires condition.
            if (m_hardwareManagerRef != null)
            {
                m_LHWONames = m_hardwareManagerRef.GetHardwareNames();
            }
            // This runs last, so that m_LHWONames is available for the Requires checks.
            BuildFlatnessMajorPaths();
        }

        /// <summary>
        /// Reports whether the current vector is usable. m_Flatness must already be set.
        /// </summary>
        public bool ValidCorrection()
        {
            return m_Flatness.ValidCorrectionVector;
        }

        /// <summary>
        /// Writes four entries keyed "&lt;Name&gt;_Flatness", "_Temperature", "_RFIOLoopback" and
        /// "_PAA". Hashtable.Add throws if the table already holds one of these keys.
        /// </summary>
        public override void SaveState(Hashtable stateTable)
        {
            StringBuilder hashKey = new StringBuilder();
            hashKey.AppendFormat("{0}_Flatness", this.Name);
            stateTable.Add(hashKey.ToString(), this.FlatnessCorrections);

            // Replace swaps the suffix and keeps the Name prefix. It acts on every occurrence, so
            // the keys assume Name does not itself contain a suffix.
            hashKey.Replace("_Flatness", "_Temperature");
            stateTable.Add(hashKey.ToString(), this.TemperatureCorrections);

            hashKey.Replace("_Temperature", "_RFIOLoopback");
            // Reading the loopback property here can latch the flag to false before it is saved.
            stateTable.Add(hashKey.ToString(), this.RFIOLoopbackCorrections);

            hashKey.Replace("_RFIOLoopback", "_PAA");
            stateTable.Add(hashKey.ToString(), this.PAACorrections);
        }

        /// <summary>
        /// Applies only the entries that are present and leaves the rest unchanged. Each value must
        /// be a boxed bool, or the cast throws.
        /// </summary>
        public override void RecallState(Hashtable stateTable)
        {
            StringBuilder hashKey = new StringBuilder();
            hashKey.AppendFormat("{0}_Flatness", this.Name);
            if (stateTable.ContainsKey(hashKey.ToString()))
            {
                this.ToggleFlatnessCorrections((bool)stateTable[hashKey.ToString()]);
            }

            hashKey.Replace("_Flatness", "_Temperature");
            if (stateTable.ContainsKey(hashKey.ToString()))
            {
                this.ToggleTemperatureCompensation((bool)stateTable[hashKey.ToString()]);
            }

            hashKey.Replace("_Temperature", "_RFIOLoopback");
            if (stateTable.ContainsKey(hashKey.ToString()))
            {
                // The value goes through the toggle, so it is dropped when no RFIOControl was
                // bound.
                this.ToggleRFIOLoopbackCompensation((bool)stateTable[hashKey.ToString()]);
            }

            hashKey.Replace("_RFIOLoopback", "_PAA");
            if (stateTable.ContainsKey(hashKey.ToString()))
            {
                this.TogglePAACompensation((bool)stateTable[hashKey.ToString()]);
            }
        }

        public void ToggleFlatnessCorrections(bool arg)
        {
            // The new value is stored only if it differs.
            if (m_FlatnessCorrections != arg)
            {
                m_FlatnessCorrections = arg;
            }
        }

        public void ToggleFlatnessCorrections()
        {
            // Inverts the flag regardless of its current value.
            m_FlatnessCorrections = !m_FlatnessCorrections;
        }

        /// <summary>
        /// Does nothing, because VideoShiftCorrections always reports true.
        /// </summary>
        public void ToggleVideoShiftCorrections(bool arg)
        {
        }

        public void ToggleVideoShiftCorrections()
        {
        }

        public void ToggleTemperatureCompensation(bool arg)
        {
            // Sets the flag reported by TemperatureCorrections. The same value is also saved under
            // "_Temperature" by SaveState.
            if (m_TemperatureCorrections != arg)
            {
                m_TemperatureCorrections = arg;
            }
        }

        public void ToggleTemperatureCompensation()
        {
            m_TemperatureCorrections = !m_TemperatureCorrections;
        }

        /// <summary>
        /// This flag is passed to the temperature offset and slope terms in GetFlatnessPoint and
        /// GetCalFlatnessPoints.
        /// </summary>
        public void TogglePAACompensation(bool arg)
        {
            if (m_PAACorrections != arg)
            {
                m_PAACorrections = arg;
            }
        }

        public void TogglePAACompensation()
        {
            m_PAACorrections = !m_PAACorrections;
        }

        public void ToggleRFIOLoopbackCompensation(bool arg)
        {
            // Without RFIO control hardware the request is ignored and the flag stays false.
            if (m_RFIOControl != null)
            {
                if (m_RFIOLoopbackCorrections != arg)
                {
                    m_RFIOLoopbackCorrections = arg;
                }
            }
        }

        public void ToggleRFIOLoopbackCompensation()
        {
            // Inverts the flag only when RFIO control hardware is present.
            if (m_RFIOControl != null)
            {
                m_RFIOLoopbackCorrections = !m_RFIOLoopbackCorrections;
            }
        }

        // Get the individidual flatness point value for the sweep list generation
        public double GetFlatnessPoint(double freq, MixFreqBandRouteSelectEnum band, bool dcCoupled)
        {
            // Gets the FreqRespUtility singleton, which evaluates the flatness curve at the
            // requested frequency.
            FreqRespUtility frUtility = FreqRespUtility.Instance;

            // Copies the current curve into arrays. m_Flatness must be set, and both lists must
            // hold doubles, or ToArray throws.
            double[] freqList = (double[])m_Flatness.FrequencyList.ToArray(typeof(double));
            double[] ampList = (double[])m_Flatness.AmplitudeList.ToArray(typeof(double));
            
            // Frequencies below 50 MHz return 0 with no correction at all, so the temperature and
            // PAA terms are skipped as well.
            if (freq < 50E06)
            {
                return 0;
            }

            // DetermineValue evaluates the stored curve at freq from the paired frequency and
            // amplitude arrays.
            double currentArray = frUtility.DetermineValue(freqList, ampList, freq);
            // The offset depends on temperature, band and the PAA flag. The slope term also
            // depends on frequency, and the PAA delta depends on frequency and band.
            double tempOffset = m_Flatness.GetTemperatureOffsetCompensation(this.CurrentTemperature, band, this.PAACorrections);
            double tempSlope = m_Flatness.GetTemperatureSlopeCompensation(this.CurrentTemperature, freq, band, this.PAACorrections);
            double deltaPAA = m_Flatness.GetDeltPAACompensation(freq, band);

            // When AC coupled, the 4800 MHz coupling correction is added for every band except
            // RFBand0 and InvalidBand. For example, curve 1.2 + AC 0.4, then offset 0.1, slope
            // −0.05 and PAA 0.3 give 1.95.
            if (!dcCoupled && band != MixFreqBandRouteSelectEnum.RFBand0 && band != MixFreqBandRouteSelectEnum.InvalidBand)
            {
                currentArray += this.ACCoupling4800MHz;
            }

            return currentArray + tempOffset + tempSlope + deltaPAA;
        }

        /// <summary>
        /// Returns the corrected flatness at each stored curve frequency, in the same order as the
        /// curve. Unlike GetFlatnessPoint, it applies no 50 MHz cutoff and no curve evaluation.
        /// </summary>
        public double[] GetCalFlatnessPoints(MixFreqBandRouteSelectEnum band, bool dcCoupled)
        {
            double[] freqList = (double[])m_Flatness.FrequencyList.ToArray(typeof(double));
            double[] ampList = (double[])m_Flatness.AmplitudeList.ToArray(typeof(double));

            // The offset does not depend on frequency, so it is computed once for all points.
            double tempOffset = m_Flatness.GetTemperatureOffsetCompensation(this.CurrentTemperature, band, this.PAACorrections);
            double[] calFlatness = new double[freqList.Length];

            for (int i = 0; i < freqList.Length; i++)
            {
                // Slope and PAA terms are evaluated at each stored frequency. ampList is indexed
                // in step with freqList, so both must be the same length.
                double tempSlope = m_Flatness.GetTemperatureSlopeCompensation(this.CurrentTemperature, freqList[i], band, this.PAACorrections);
                double deltaPAA = m_Flatness.GetDeltPAACompensation(freqList[i], band);

                // Each point is the stored amplitude plus the offset, slope and PAA terms. For
                // example, 0.8 + 0.1 − 0.02 + 0.0 gives 0.88.
                calFlatness[i] = ampList[i] + tempOffset + tempSlope + deltaPAA;

                // Uses the same AC-coupling rule as GetFlatnessPoint, reading the field directly.
                if (!dcCoupled && band != MixFreqBandRouteSelectEnum.RFBand0 && band != MixFreqBandRouteSelectEnum.InvalidBand)
                {
                    calFlatness[i] += m_ACCoupling4800MHz;
                }
            }

            return calFlatness;
        }

        /********************************************************************************/
        // Parse Cal Files, called once before measurement
        public virtual void GetRFFlatnessCorrection(bool Presel, bool Preamp, int EAttenSetting,
                                                    int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff,
                                                    MixFreqBandRouteSelectEnum band, bool PreselectorAbsent, SignalInput Port,
                                                    bool MechAttenBypass)
        {
            // Wraps the single band as FreqRespBand(band, 0, 0) and the preamp state as a
            // one-element array. The result becomes the current m_Flatness.
            ArrayList bands = new ArrayList();
            bool[] preamps = new bool[1];
            bands.Add(new FreqRespBand(band, 0, 0));
            preamps[0] = Preamp;
            m_Flatness = GenerateRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps, PreselectorAbsent, Port, MechAttenBypass);
        }

        // Parse Cal Files, called once before measurement
        public virtual void GetRFFlatnessCorrection(bool Presel, bool Preamp, int EAttenSetting,
                                                    int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff,
                                                    MixFreqBandRouteSelectEnum band, bool PreselectorAbsent, SignalInput Port,
                                                    bool MechAttenBypass, bool AutoFeGainMode, int AutoFeGain)
        {
            // This is the same single-band wrapping, but it passes on auto front-end gain mode and
            // the gain value.
            ArrayList bands = new ArrayList();
            bool[] preamps = new bool[1];
            bands.Add(new FreqRespBand(band, 0, 0));
            preamps[0] = Preamp;
            m_Flatness = GenerateRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps, PreselectorAbsent, Port, MechAttenBypass, AutoFeGainMode, AutoFeGain);
        }

        // Parse Cal Files, called once before measurement
        public virtual void GetRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten, bool Coupling, bool LowBandSwitchOff,  ArrayList bands, bool[] preamps, bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass)
        {
            // Multi-band form. bands holds FreqRespBand items, and preamps[i] gives the preamp
            // state for bands[i].
            m_Flatness = GenerateRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps, PreselectorAbsent, Port, MechAttenBypass);
        }
        
        // Parse Cal Files, called once before measurement
        public virtual void GetRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten, 
            bool Coupling, bool LowBandSwitch, ArrayList bands, bool[] preamps, bool PreselectorAbsent, 
            SignalInput Port, bool MechAttenBypass, bool AutoFeGainMode, int AutoFeGain)
        {
            // This is the multi-band form with auto front-end gain. The result replaces
            // m_Flatness.
            m_Flatness = GenerateRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitch, bands, preamps, PreselectorAbsent, Port, MechAttenBypass, AutoFeGainMode, AutoFeGain);
        }

        public CorrectionVector GenerateRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, 
            bool EAtten, bool Coupling, bool LowBandSwitchOff, ArrayList bands, bool[] preamps, 
            bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass)
        {
            // Builds a vector with auto front-end gain off and gain 0. It does not change
            // m_Flatness.
            return GenerateRFFlatnessCorrection(Presel, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, bands, preamps,PreselectorAbsent, Port, MechAttenBypass, false, 0);
        }

        /// <summary>
        /// For each band, this collects flatness pieces, RFIO loopback, temperature and PAA terms
        /// into one vector, then parses the collected pairs and builds the final curve. Single-band
        /// calls are looked up in and stored to the cache. bands must not be empty.
        /// </summary>
        public virtual CorrectionVector GenerateRFFlatnessCorrection(bool Presel, int EAttenSetting, int MAttenSetting, bool EAtten,
                bool Coupling, bool LowBandSwitchOff, ArrayList bands, bool[] preamps,
                bool PreselectorAbsent, SignalInput Port, bool MechAttenBypass, bool AutoFeGainMode, int AutoFeGain)
        {
            // A new vector is built on each call, unless a cached one is returned.
            CorrectionVector theFlatness = new CorrectionVector();
            // FlatnessPieces fills these lists with alternating frequency and amplitude values,
            // which ParseCalFileVector splits after the band loop.
            ArrayList referenceCorrection = new ArrayList();
            ArrayList relativeCorrection = new ArrayList();
            ArrayList couplingCorrection = new ArrayList();
            ArrayList portCorrection = new ArrayList();

            string atten;
            // Auto front-end gain forces the mechanical path and clears EAtten, so every key and
            // lookup below uses the non-electronic route.
            if (AutoFeGainMode)
            {
                atten = "mech";
                EAtten = false;
            }
            else if (EAtten)
            {
                atten = "elec";
            }
            else
            {
                atten = "mech";
            }

            bool portFlag = false;
            // portFlag is true only for the RF-plus-preselector input. It goes into the cache key
            // and the flatness parameters.
            if (Port == SignalInput.INPUT_RFPLUSPRESELECTOR)
            {
                portFlag = true;
            }

            // cbr starts as a copy of the first band. From the second band on, it is overwritten
            // with the previous band, so each band is configured against its predecessor.
            FreqRespBand cbr = new FreqRespBand();
            cbr.CopyParameters((FreqRespBand)bands[0]);

            // Coupling is inverted here, so keys, FlatnessParameters and ConfigurePAADelta all
            // receive the negation of the argument.
            Coupling = !Coupling;

            FreqRespBand prev = null;
            RFFlatnessCorrectionKey corrKey = null;
            bool currPresState = Presel;
            bool currPresAbsState = PreselectorAbsent;
            
            for (int i = 0; i < bands.Count; i++)
            {
                // prev is assigned on every iteration, so from i = 1 on this always copies the
                // previous band.
                if (i > 0 && prev != null)
                {
                    cbr.CopyParameters(prev);
                }

                FreqRespBand b = (FreqRespBand)bands[i];
                prev = b;
                // RFBand0 forces preselector true and preselector-absent false. Other bands take
                // their states from the arguments.
                currPresState = this.ConfigurePreselectorState(b.MixingBand, Presel, PreselectorAbsent);
                currPresAbsState = this.ConfigurePreselectorAbsentState(b.MixingBand, PreselectorAbsent);

                bool preamp = false;
                // preamps is read only outside auto front-end gain mode, where the preamp is
                // treated as off.
                if (!AutoFeGainMode)
                {
                    preamp = preamps[i];
                }

                // An exception while handling a band is caught and ignored. Pieces already added
                // for that band stay in the lists, and the loop moves on to the next band.
                try
                {
                    string hashKey;
                    // With auto gain and a scheduler, the key combines the band with the
                    // scheduler's band-path index. Otherwise it combines band, preselector,
                    // preamp, electronic attenuation and low-band switch state.
                    if (AutoFeGainMode && m_GainScheduler != null)
                    {
                        hashKey = BandPathHashKey.BuildBandPathHashKey(b.MixingBand, m_GainScheduler.GetBandPathIndex(AutoFeGain));
                    }
                    else
                    {
                        hashKey = BandPathHashKey.BuildBandPathHashKey(b.MixingBand, currPresState, preamp, EAtten, LowBandSwitchOff);
                    }

                    double refSystGainTempSlope = 0.0;
                    double refSystGainTemp = 0.0;
                    double refSlopeRefTemp = 0.0;
                    double systGainTemp = 0;

                    MixFreqBandRouteSelectEnum refBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                    // The reference route is RFBand0 for band 0 and UWBand1 for all other bands.
                    // Its key is built the same way as the band's own key.
                    refBandRoute = this.ConfigureTemCompRefBandRoute(b.MixingBand);

                    string refHashKey;
                    if (AutoFeGainMode && m_GainScheduler != null)
                    {
                        refHashKey = BandPathHashKey.BuildBandPathHashKey(refBandRoute, m_GainScheduler.GetBandPathIndex(AutoFeGain));
                    }
                    else
                    {
                        refHashKey = BandPathHashKey.BuildBandPathHashKey(refBandRoute, currPresState, preamp, EAtten, LowBandSwitchOff);
                    }
                    // The reference path's system-gain temperature slope is looked up by the
                    // reference key.
                    refSystGainTempSlope = m_GainComp.GetSystemGainTemperatureSlope(refHashKey);

                    MixFreqBandRouteSelectEnum curBand = b.MixingBand;
                    // See ConfigureRefSystGainTemp: UWBand1 without the high-band calibrator uses
                    // the flatness temperature instead.
                    refSystGainTemp = this.ConfigureRefSystGainTemp(curBand, hashKey, refBandRoute, preamp, EAtten, currPresState, currPresAbsState, LowBandSwitchOff);

                    // The reference path's flatness temperature reads 0 when the key is missing.
                    refSlopeRefTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[refHashKey]);

                    // Reads the temperature at which system gain was measured for this band's own
                    // path.
                    systGainTemp = m_GainComp.GetTemperatureOfSystemGain(b.MixingBand, preamp, EAtten, currPresState, currPresAbsState, LowBandSwitchOff);

                    // Temperature compensation check
                    double flatnessTempSlope = Convert.ToDouble(m_FlatnessTempSlopeHT[hashKey]);
                    // Slope and flatness temperature for this band's own key. Both read 0 when the
                    // key is absent.
                    double tempAtTimeOfFlatness = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[hashKey]);

                    double systemGainTempSlope = Convert.ToDouble(m_GainComp.GetSystemGainTemperatureSlope(hashKey));

                    // Only single-band calls are cached. The key includes every input and every
                    // cal value read above, so changed slopes or temperatures give a new key
                    // rather than a stale hit.
                    if (bands.Count == 1)
                    {
                        corrKey = new RFFlatnessCorrectionKey(EAtten, EAttenSetting, MAttenSetting, Coupling, preamps[0], b.MixingBand, Port, currPresState, currPresAbsState, LowBandSwitchOff, MechAttenBypass, portFlag, AutoFeGainMode, AutoFeGain, this.RFIOLoopbackCorrections,
                                flatnessTempSlope, tempAtTimeOfFlatness, systGainTemp, refSystGainTemp, systemGainTempSlope, refSystGainTempSlope, refSlopeRefTemp,
                                m_UseHighBandCalibrator, AlignHighBandPaths);

                        // On a hit, the stored instance itself is returned. Later changes made
                        // through the returned vector also change the cache entry.
                        if (this.m_FlatnessCorrectionsHT.ContainsKey(corrKey))
                        {
                            theFlatness = (CorrectionVector)m_FlatnessCorrectionsHT[corrKey];
                            if (m_PAACompensator != null)
                            {
                                // PAA deltas are cleared and rebuilt on a hit, so they follow the
                                // current PAA data, attenuation and preamp state even though the
                                // rest of the vector is reused.
                                theFlatness.DeltaPAACompensation.Clear();
                                ConfigurePAADelta(theFlatness, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, curBand, preamp);
                            }

                            return theFlatness;
                        }
                    }

                    // Bundles the path state for this band. The band is passed as an int, the two
                    // extra flags are false and the band lock is Arbitrary.
                    FlatnessParameters FPs = new FlatnessParameters(currPresState, preamp, EAttenSetting, MAttenSetting, EAtten, Coupling,
                            LowBandSwitchOff, (int)b.MixingBand,
                            currPresAbsState, Port, MechAttenBypass, portFlag, false, false, RFPresel_BandLockEnum.Arbitrary, AutoFeGainMode, AutoFeGain);

                    // Adds this band's pieces to the four pair lists and to theFlatness, using cbr
                    // as the previous band and b as the current one.
                    FlatnessPieces.ConfigureRFFlatnessCompensaton(FPs, theFlatness, cbr, b, referenceCorrection, relativeCorrection, couplingCorrection, portCorrection);

                    // Loopback correction applies only on these three inputs, only when it is
                    // available, and only when the preamp or electronic attenuation is in use.
                    if (Port == SignalInput.INPUT_LO_IF_DIRECTOR || Port == SignalInput.INPUT_7GHZLOPATH || Port == SignalInput.INPUT_IFNOLO)
                    {
                        if (this.RFIOLoopbackCorrections)
                        {
                            if (preamp || atten.CompareTo("elec") == 0)
                            {
                                ConfigureRFIOLoopbackCompensation(theFlatness, MAttenSetting, EAttenSetting, preamp);
                            }
                        }
                    }

                    // With a PAA compensator, the PAA slope terms go into temperature compensation
                    // and the PAA deltas are added. Otherwise the plain overload is used, with its
                    // PAA terms at zero.
                    if (m_PAACompensator != null)
                    {
                        ConfigureTemperatureCompensation(theFlatness, Convert.ToDouble(m_FlatnessTempSlopeHT[hashKey]), Convert.ToDouble(m_TempAtTimeOfFlatnessHT[hashKey]), systGainTemp, refSystGainTemp, Convert.ToDouble(m_GainComp.GetSystemGainTemperatureSlope(hashKey)), refSystGainTempSlope, refSlopeRefTemp, b.MixingBand, Presel, preamp, LowBandSwitchOff, Convert.ToDouble(m_FlatnessTempSlopePAAHT[hashKey]), Convert.ToDouble(m_GainComp.GetSystemGainTemperatureSlopePAA(hashKey)));
                        ConfigurePAADelta(theFlatness, EAttenSetting, MAttenSetting, EAtten, Coupling, LowBandSwitchOff, curBand, preamp);
                    }
                    else
                    {
                        ConfigureTemperatureCompensation(theFlatness, Convert.ToDouble(m_FlatnessTempSlopeHT[hashKey]), Convert.ToDouble(m_TempAtTimeOfFlatnessHT[hashKey]), systGainTemp, refSystGainTemp, Convert.ToDouble(m_GainComp.GetSystemGainTemperatureSlope(hashKey)), refSystGainTempSlope, refSlopeRefTemp, b.MixingBand, Presel, preamp, LowBandSwitchOff);
                    }

                }
                catch
                {
                }
            }

            // The pair lists are parsed once after all bands. Each list is split into frequencies
            // and amplitudes and added to the matching correction.
            this.ParseCalFileVector(theFlatness, referenceCorrection, FlatnessCorrFactors.ReferenceData);
            this.ParseCalFileVector(theFlatness, relativeCorrection, FlatnessCorrFactors.RelativeData);
            this.ParseCalFileVector(theFlatness, couplingCorrection, FlatnessCorrFactors.CouplingData);
            // Port data is parsed only for the LO/IF director and IF-no-LO inputs, not for the 7
            // GHz LO path.
            if (Port == SignalInput.INPUT_LO_IF_DIRECTOR || Port == SignalInput.INPUT_IFNOLO)
            {
                this.ParseCalFileVector(theFlatness, portCorrection, FlatnessCorrFactors.PortData);
            }

            // Builds the final correction curve from the pieces gathered above.
            theFlatness.CreateFlatnessCorrection();
            // The vector is stored only when a single band reached key creation. If an exception
            // came before the key was built, corrKey stays null and nothing is cached.
            if (bands.Count == 1 && corrKey != null)
            {
                // A full cache is emptied completely before the new entry is added.
                if (m_FlatnessCorrectionsHT.Count >= MaxNumFlatnessVecton)
                {
                    m_FlatnessCorrectionsHT.Clear();
                }

                // This check prevents Hashtable.Add from throwing when the key is already present.
                if (m_FlatnessCorrectionsHT.ContainsKey(corrKey) == false)
                {
                    m_FlatnessCorrectionsHT.Add(corrKey, theFlatness);
                }
            }

            return theFlatness;
        }

        /// <summary>
        /// Returns record field 3 (PreampOn_30dB) for the preamp route and field 9 (PreampOff_10dB)
        /// otherwise. The result depends only on PreampRoute.
        /// </summary>
        int GetIndex(bool PreampRoute, double AttenuatorValue)
        {
            int Index = (int)PAACalDataInformationEnum.PreampOn_30dB;  // PreamRoute - true

            if (PreampRoute == false)
            {
                Index = (int)PAACalDataInformationEnum.PreampOff_10dB;  // PreamRoute - false
            }

            return Index;
        }

        /// <summary>
        /// Appends one PAA delta point for every alignment record whose Band equals band. Each
        /// point carries the record's frequency and the delta from the field chosen by GetIndex.
        /// The method always returns true.
        /// </summary>
        public bool ConfigurePAADelta(CorrectionVector flatness, int EAttenSetting, int MAttenSetting, bool EAtten,
             bool Coupling, bool LowBandSwitchOff, MixFreqBandRouteSelectEnum band, bool preamp)
        {
            // The records are copied to an array, and the loop reads that copy.
            PAACalibrationDataInformation[] PAADataList = (PAACalibrationDataInformation[])PAACalDataList.ToArray(typeof(PAACalibrationDataInformation));
            int Index = GetIndex(preamp, MAttenSetting);
            ArrayList PAADelta = new ArrayList();
            // Any completed PAA alignment flag is reset here. m_PAASwitchGain must be bound,
            // because it is dereferenced on every call.
            if (m_PAASwitchGain.PAAAlignmentFinished == true)
            {
                m_PAASwitchGain.PAAAlignmentFinished = false;
            }

            for (int i = 0; i < PAADataList.Length; i++)
            {
                PAACompensationPointInformation compesationPointInfo = new PAACompensationPointInformation();
                // Records for other bands are skipped, so a band with no records adds nothing.
                if (PAADataList[i].Band == (int)band)
                {
                    compesationPointInfo.Frequency = PAADataList[i].Frequency;
                    compesationPointInfo.Band = PAADataList[i].Band;

                    // Because GetIndex returns only 3 or 9, only the PreampOn_30dB and
                    // PreampOff_10dB cases are reached from here.
                    switch (Index)
                    {
                        case (int)PAACalDataInformationEnum.PreampOn_30dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOn_30dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_0dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_0dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_2dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_2dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_4dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_4dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_6dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_6dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_8dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_8dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_10dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_10dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_12dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_12dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_14dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_14dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_16dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_16dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_18dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_18dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_20dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_20dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_22dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_22dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_24dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_24dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_26dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_26dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_28dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_28dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_30dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_30dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_32dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_32dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_34dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_34dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_36dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_36dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_38dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_38dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_40dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_40dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_42dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_42dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_44dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_44dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_46dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_46dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_48dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_48dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_50dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_50dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_52dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_52dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_54dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_54dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_56dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_56dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_58dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_58dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_60dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_60dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_62dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_62dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_64dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_64dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_66dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_66dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_68dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_68dB;
                                break;
                            }
                        case (int)PAACalDataInformationEnum.PreampOff_70dB:
                            {

                                compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_70dB;
                                break;
                            }
                    }
                    PAADelta.Add(compesationPointInfo);
                }
            }
            // The points are added after the existing deltas. Callers that rebuild the list clear
            // it first.
            if (PAADelta.Count > 0)
            {
                flatness.DeltaPAACompensation.AddRange(PAADelta);
            }

            return true;
        }

        public virtual bool ConfigurePreselectorAbsentState(MixFreqBandRouteSelectEnum MixingBand, bool PreselectorAbsent)
        {
            // RFBand0 never counts as preselector-absent. Every other band takes the caller's
            // flag.
            bool preselectorAbsentState = false;
            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                preselectorAbsentState = false;
            }
            else
            {
                preselectorAbsentState = PreselectorAbsent;
            }
            return preselectorAbsentState;
        }
        public virtual bool ConfigurePreselectorState(MixFreqBandRouteSelectEnum MixingBand, bool Presel, bool PreselectorAbsent)
        {
            // RFBand0 always counts as preselected. Other bands are unpreselected when the
            // preselector is absent, and otherwise follow Presel. For example, UWBand1 with absent
            // = true and Presel = true gives false.
            bool preselState = false;
            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                preselState = true;
            }
            else
            {
                if (PreselectorAbsent)
                {
                    preselState = false;
                }
                else
                {
                    preselState = Presel;
                }
            }
            return preselState;
        }
        public virtual MixFreqBandRouteSelectEnum ConfigureTemCompRefBandRoute(MixFreqBandRouteSelectEnum MixingBand)
        {
            // Temperature compensation for band 0 is referenced to band 0. Every other band is
            // referenced to UWBand1.
            MixFreqBandRouteSelectEnum refBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            if (MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                refBandRoute = MixFreqBandRouteSelectEnum.RFBand0;  // with same precedence (B0)
            }
            else
            {
                refBandRoute = MixFreqBandRouteSelectEnum.UWBand1; // with same precedence (B1)
            }
            return refBandRoute;
        }
        public virtual double ConfigureRefSystGainTemp(MixFreqBandRouteSelectEnum curBand, string key,
                                                    MixFreqBandRouteSelectEnum refBandRoute, bool Preamp, 
                                                    bool EAtten, bool preselectorState, bool preselectorAbsentState, bool LowBandSwitchOff)
        {
            // UWBand1 without the high-band calibrator uses the flatness temperature stored under
            // the band's own key. Every other case uses the reference route's system-gain
            // temperature.
            double refSystGainTemp;
            if (curBand == MixFreqBandRouteSelectEnum.UWBand1 && !m_UseHighBandCalibrator)
            {
                refSystGainTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[key]);
            }
            else
            {
                refSystGainTemp = m_GainComp.GetTemperatureOfSystemGain(refBandRoute, Preamp, EAtten, preselectorState, preselectorAbsentState, LowBandSwitchOff);
            }
            
            return refSystGainTemp;
        }
        /// <summary>
        /// index serves both as the position in PAACalDataList and as the field selector. It must
        /// be below the record count. The point is placed in a CorrectionVector that exists only
        /// inside this call, and the method returns true.
        /// </summary>
        public bool ConfigurePAADelta(int index)
        {
            PAACalibrationDataInformation[] PAADataList = (PAACalibrationDataInformation[])PAACalDataList.ToArray(typeof(PAACalibrationDataInformation));
            ArrayList paaDelta = new ArrayList();
            CorrectionVector theFlatness;
            int i = index;
            PAACompensationPointInformation compesationPointInfo = new PAACompensationPointInformation();
            compesationPointInfo.Frequency = PAADataList[i].Frequency;
            compesationPointInfo.Band = PAADataList[i].Band;

            // For example, index 3 takes record 3's PreampOn_30dB. Index 0 to 2 matches no case,
            // so AmplitudeDelta keeps its default value.
            switch (index)
            {
                case (int)PAACalDataInformationEnum.PreampOn_30dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOn_30dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_0dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_0dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_2dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_2dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_4dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_4dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_6dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_6dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_8dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_8dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_10dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_10dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_12dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_12dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_14dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_14dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_16dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_16dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_18dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_18dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_20dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_20dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_22dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_22dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_24dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_24dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_26dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_26dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_28dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_28dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_30dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_30dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_32dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_32dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_34dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_34dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_36dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_36dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_38dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_38dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_40dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_40dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_42dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_42dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_44dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_44dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_46dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_46dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_48dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_48dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_50dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_50dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_52dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_52dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_54dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_54dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_56dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_56dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_58dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_58dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_60dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_60dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_62dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_62dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_64dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_64dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_66dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_66dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_68dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_68dB;
                        break;
                    }
                case (int)PAACalDataInformationEnum.PreampOff_70dB:
                    {

                        compesationPointInfo.AmplitudeDelta = PAADataList[i].PreampOff_70dB;
                        break;
                    }
            }
            paaDelta.Add(compesationPointInfo);
            if (paaDelta.Count > 0)
            {
                theFlatness = new CorrectionVector();
                theFlatness.DeltaPAACompensation = paaDelta;
            }

            return true;
        }

        /********************************************************************************/
        // Cal File Change Events
        public virtual bool AcCouplingExist()
        {
            // Reports that AC coupling exists. Derived classes can override this.
            return true;
        }

        public virtual void ACCoupling4800MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // this is currently set to row = 1
            int row = e.Index;
            // This event raises the ACCoupling4800MHz property, which point queries read
            // immediately.
            double val = e.Value;
            if (row == 1)
            {
                ACCoupling4800MHz = val;
            }
        }

        protected void ACCouplingCornerRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // this is currently set to row = 1
            int row = e.Index;
            // Changes to rows other than 1 are ignored.
            if (row == 1)
            {
                double val = e.Value;
                ACCouplingCorner = val;
            }
        }

        protected void TemperatureAtTimeOfFlatnessRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0 goes to "DateTime" and every other row to its band-path key. A value changed
            // later appears in the next cache key, so no stale cached vector is reused.
            int row = e.Index;
            double val = e.Value;

            string key;
            if (row == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(row);
            }

            m_TempAtTimeOfFlatnessHT[key] = val;

            // Rows 1, 5, 9 … 41 also fill the per-band reference slot (row − 1) / 4. For example,
            // row 9 goes to slot 2. For row 0, (0 − 1) % 4 is −1 in C#, so it is skipped, and row
            // < 44 keeps the slot within the 11-slot array.
            if ((row - 1) % 4 == 0 && row < 44)
            {
                m_TempAtTimeOfFlantessReferencePathPerBand[(row - 1) / 4] = val;
            }
        }

        protected void FlatnessTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Keeps the slope table in step with the cal file, using the same key scheme as Init.
            int row = e.Index;
            double val = e.Value;
            
            string key;
            if (row == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(row);
            }

            m_FlatnessTempSlopeHT[key] = val;
        }

        protected void FlatnessTemperatureSlopePAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Uses the same key scheme for the PAA slope table. It is subscribed only when a PAA
            // compensator was bound.
            int row = e.Index;
            double val = e.Value;

            string key;
            if (row == 0)
            {
                key = "DateTime";
            }

            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(row);
            }

            m_FlatnessTempSlopePAAHT[key] = val;
        }

        protected void DeltaPAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Splits the changed row into record and field exactly as Init does. The record must
            // already be in PAACalDataList, or the indexer throws.
            int currentTbl = e.Index / (int)PAACalDataInformationEnum.ElementCount;
            int currentRowIndex = e.Index % (int)PAACalDataInformationEnum.ElementCount;

            PAAAlignData = new PAACalibrationDataInformation();
            PAAAlignData = (PAACalibrationDataInformation)PAACalDataList[currentTbl];
            
            
                // A cached vector picks up the new value the next time it is served, because cache
                // hits rebuild their PAA deltas.
                switch (currentRowIndex)
                {
                    case (int)PAACalDataInformationEnum.Frequency:
                        {
                            PAAAlignData.Frequency = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.BandValue:
                        {
                            PAAAlignData.Band = (int)e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.DACValue:
                        {
                            PAAAlignData.DACValue = (int)e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOn_30dB:
                        {
                            PAAAlignData.PreampOn_30dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_0dB:
                        {
                            PAAAlignData.PreampOff_0dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_2dB:
                        {
                            PAAAlignData.PreampOff_2dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_4dB:
                        {
                            PAAAlignData.PreampOff_4dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_6dB:
                        {
                            PAAAlignData.PreampOff_6dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_8dB:
                        {
                            PAAAlignData.PreampOff_8dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_10dB:
                        {
                            PAAAlignData.PreampOff_10dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_12dB:
                        {
                            PAAAlignData.PreampOff_12dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_14dB:
                        {
                            PAAAlignData.PreampOff_14dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_16dB:
                        {
                            PAAAlignData.PreampOff_16dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_18dB:
                        {
                            PAAAlignData.PreampOff_18dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_20dB:
                        {
                            PAAAlignData.PreampOff_20dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_22dB:
                        {
                            PAAAlignData.PreampOff_22dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_24dB:
                        {
                            PAAAlignData.PreampOff_24dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_26dB:
                        {
                            PAAAlignData.PreampOff_26dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_28dB:
                        {
                            PAAAlignData.PreampOff_28dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_30dB:
                        {
                            PAAAlignData.PreampOff_30dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_32dB:
                        {
                            PAAAlignData.PreampOff_32dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_34dB:
                        {
                            PAAAlignData.PreampOff_34dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_36dB:
                        {
                            PAAAlignData.PreampOff_36dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_38dB:
                        {
                            PAAAlignData.PreampOff_38dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_40dB:
                        {
                            PAAAlignData.PreampOff_40dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_42dB:
                        {
                            PAAAlignData.PreampOff_42dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_44dB:
                        {
                            PAAAlignData.PreampOff_44dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_46dB:
                        {
                            PAAAlignData.PreampOff_46dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_48dB:
                        {
                            PAAAlignData.PreampOff_48dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_50dB:
                        {
                            PAAAlignData.PreampOff_50dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_52dB:
                        {
                            PAAAlignData.PreampOff_52dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_54dB:
                        {
                            PAAAlignData.PreampOff_54dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_56dB:
                        {
                            PAAAlignData.PreampOff_56dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_58dB:
                        {
                            PAAAlignData.PreampOff_58dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_60dB:
                        {
                            PAAAlignData.PreampOff_60dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_62dB:
                        {
                            PAAAlignData.PreampOff_62dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_64dB:
                        {
                            PAAAlignData.PreampOff_64dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_66dB:
                        {
                            PAAAlignData.PreampOff_66dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_68dB:
                        {
                            PAAAlignData.PreampOff_68dB = e.Value;
                            break;
                        }
                    case (int)PAACalDataInformationEnum.PreampOff_70dB:
                        {
                            PAAAlignData.PreampOff_70dB = e.Value;
                            break;
                        }
                }

             
        }

        protected void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 1 sets the temperature used by GetFlatnessPoint and GetCalFlatnessPoints. Other
            // rows are ignored.
            int row = e.Index;
            double val = e.Value;
            
            if (row == 1)
            {
                CurrentTemperature = val;
            }
        }

        protected void LowFreqDataBucketRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double val = e.Value;

            // Only row 1 is used. Other rows leave the stored frequency unchanged.
            if (row == 1)
            {
                m_LowFreqForDataBucket = val;
            }
        }

        protected void RFFlatnessValuesRowChanged(object sender, FlatnessCalFileChangedEventArgs e)
        {
            // Any RF flatness change empties the correction cache and the shared pieces table, so
            // the next generation rebuilds from current data.
            if (m_FlatnessCorrectionsHT.Count > 0)
            {
                this.m_FlatnessCorrectionsHT.Clear();
            }

            FlatnessPieces.ClearFlatnessPiecesHT();
        }

        /********************************************************************************/
        // Build Cal File Vectors
        protected void ParseCalFileVector(CorrectionVector correction, ArrayList list, FlatnessCorrFactors flatnessType)
        {
            // list holds alternating frequency and amplitude values. For example, [1e9, 0.5, 2e9,
            // 0.7] gives frequencies [1e9, 2e9] and amplitudes [0.5, 0.7].
            ArrayList freqArray = new ArrayList();
            ArrayList ampArray = new ArrayList();

            // An empty or odd-length list adds nothing at all, rather than adding a partial pair.
            if ((list.Count % 2 != 0) || (list.Count == 0))
            {
                return;
            }

            for (int i = 0; i < list.Count; i += 2)
            {
                freqArray.Add(list[i]);
                ampArray.Add(list[i + 1]);
            }

            // Appends to the pair selected by flatnessType. Any other type leaves the vector
            // unchanged.
            switch (flatnessType)
            {
                case FlatnessCorrFactors.ReferenceData:
                    {
                        correction.ReferenceCorrectionFreq.AddRange(freqArray);
                        correction.ReferenceCorrectionAmp.AddRange(ampArray);
                    }
                    break;
                case FlatnessCorrFactors.RelativeData:
                    {
                        correction.RelativeCorrectionFreq.AddRange(freqArray);
                        correction.RelativeCorrectionAmp.AddRange(ampArray);
                    }
                    break;
                case FlatnessCorrFactors.CouplingData:
                    {
                        correction.CouplingCorrectionFreq.AddRange(freqArray);
                        correction.CouplingCorrectionAmp.AddRange(ampArray);
                    }
                    break;
                case FlatnessCorrFactors.PortData:
                    {
                        correction.PortCorrectionFreq.AddRange(freqArray);
                        correction.PortCorrectionAmp.AddRange(ampArray);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds one TemperatureCompensation with its PAA terms at zero and appends it to
        /// flatness.TempCompensation. Note the constructor order: systGainTempSlope comes before
        /// systGainTemp, unlike this method's own parameter order.
        /// </summary>
        protected void ConfigureTemperatureCompensation(CorrectionVector flatness, double slopeCorr,
            double slopeRefTemp, double systGainTemp, double refSystGainTemp, double systGainTempSlope,
            double refSystGainTempSlope, double refSlopeRefTemp,
            MixFreqBandRouteSelectEnum mixingBand, bool preselectedTempComp,
            bool preampTempComp, bool lowNoiseTempComp)
        {
            ArrayList tempCorrection = new ArrayList();

            TemperatureCompensation tempComp = new TemperatureCompensation(slopeCorr,
                    slopeRefTemp, systGainTempSlope, systGainTemp, refSystGainTempSlope, refSystGainTemp,
                    refSlopeRefTemp, mixingBand, preselectedTempComp, preampTempComp, 
                    lowNoiseTempComp, 0, 0);

            // HighBandCalibrator follows the current setting. AlignedHighBand is set only when
            // high-band paths are aligned and keeps its default otherwise.
            tempComp.HighBandCalibrator = m_UseHighBandCalibrator;
            if (this.AlignHighBandPaths)
            {
                tempComp.AlignedHighBand = true;
            }

            // check for internal 50 MHz cal path
            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // Band 0 uses the 50 MHz source's drift and adjustment temperature. All other
                // bands use the 4800 source.
                tempComp.DriftOfCalibrator = m_CalSignals.Cal50MHzDriftDBperDegC;
                tempComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal50MHzTemperature;
            }
            else
            {
                tempComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal4800Temperature;
                tempComp.DriftOfCalibrator = m_CalSignals.Cal4800DriftDBperDegC;
            }

            // The external mixing bands X1, X2, X2A and X2B get zero normalization. For the
            // others, (int)mixingBand selects one of the 11 per-band slots, so those enum values
            // must lie between 0 and 10.
            if (mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX1 &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2 &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2A &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2B)
            {
                tempComp.TempFlatBxNorm = m_TempAtTimeOfFlantessReferencePathPerBand[(int)mixingBand];
                // The B1 offset is always taken from UWBand1, the common reference used for
                // non-zero bands in ConfigureTemCompRefBandRoute.
                tempComp.TempOffsetB1Norm = m_GainComp.GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum.UWBand1);
                tempComp.TempOffsetBxNorm = m_GainComp.GetTcOffsetBxNorm(mixingBand);
            }
            else
            {
                tempComp.TempFlatBxNorm = 0;
                tempComp.TempOffsetB1Norm = 0;
                tempComp.TempOffsetBxNorm = 0;
            }

            tempCorrection.Add(tempComp);
            flatness.TempCompensation.AddRange(tempCorrection);
        }

        /// <summary>
        /// This overload passes the PAA slope terms when a PAA compensator exists and zeros
        /// otherwise. The last two constructor arguments are systGainTempSlopePAA and then
        /// slopeCorrPAA, which is reversed from the parameter order.
        /// </summary>
        protected void ConfigureTemperatureCompensation(CorrectionVector flatness, double slopeCorr,
            double slopeRefTemp, double systGainTemp, double refSystGainTemp, double systGainTempSlope,
            double refSystGainTempSlope, double refSlopeRefTemp,
            MixFreqBandRouteSelectEnum mixingBand, bool preselectedTempComp,
            bool preampTempComp, bool lowNoiseTempComp, double slopeCorrPAA, double systGainTempSlopePAA)
        {
            ArrayList tempCorrection = new ArrayList();

            TemperatureCompensation tempComp;
            if (m_PAACompensator != null)
            {
                tempComp = new TemperatureCompensation(slopeCorr,
                     slopeRefTemp, systGainTempSlope, systGainTemp, refSystGainTempSlope, refSystGainTemp,
                     refSlopeRefTemp, mixingBand, preselectedTempComp, preampTempComp, lowNoiseTempComp,
                     systGainTempSlopePAA, slopeCorrPAA);
            }
            else
            {
                tempComp = new TemperatureCompensation(slopeCorr,
                     slopeRefTemp, systGainTempSlope, systGainTemp, refSystGainTempSlope, refSystGainTemp,
                     refSlopeRefTemp, mixingBand, preselectedTempComp, preampTempComp, lowNoiseTempComp, 0, 0);
            }

            tempComp.HighBandCalibrator = m_UseHighBandCalibrator;
            if (this.AlignHighBandPaths)
            {
                tempComp.AlignedHighBand = true;
            }

            // check for internal 50 MHz cal path
            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                tempComp.DriftOfCalibrator = m_CalSignals.Cal50MHzDriftDBperDegC;
                tempComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal50MHzTemperature;
            }
            else
            {
                tempComp.TempAtTimeOfCalibratorAdjust = m_CalSignals.Cal4800Temperature;
                tempComp.DriftOfCalibrator = m_CalSignals.Cal4800DriftDBperDegC;
            }

            if (mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX1 &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2 &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2A &&
                mixingBand != MixFreqBandRouteSelectEnum.ExMxBandX2B)
            {
                tempComp.TempFlatBxNorm = m_TempAtTimeOfFlantessReferencePathPerBand[(int)mixingBand];
                tempComp.TempOffsetB1Norm = m_GainComp.GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum.UWBand1);
                tempComp.TempOffsetBxNorm = m_GainComp.GetTcOffsetBxNorm(mixingBand);
            }
            else
            {
                tempComp.TempFlatBxNorm = 0;
                tempComp.TempOffsetB1Norm = 0;
                tempComp.TempOffsetBxNorm = 0;
            }

            tempCorrection.Add(tempComp);
            flatness.TempCompensation.AddRange(tempCorrection);            
        }

        /// <summary>
        /// Finds the loopback flatness rows for the given mechanical and electronic attenuation and
        /// appends their frequencies and amplitudes to the vector. The finally block runs on every
        /// exit, including the early returns, where both lists are still empty and nothing is
        /// added.
        /// </summary>
        protected void ConfigureRFIOLoopbackCompensation(CorrectionVector theFlatness, int mechAttValue, int elecAttValue, bool preamp)
        {
            ArrayList freqList = new ArrayList();
            ArrayList normalizedAmp = new ArrayList();

            try
            {
                int freqFileElements = m_RfioLoopbackFrequencyFile.indices.Length;
                int mechAttenFileElements = m_RfioLoopbackMechAttenFile.indices.Length;
                int elecAttenFileElements = m_RfioLoopbackElecAttenFile.indices.Length;
                int elecAttenFile2Elements = m_RfioLoopbackElecAttenFile2.indices.Length;

                // The search starts at element 1, so element 0 of the mechanical table never
                // matches. An unmatched value returns without adding any correction.
                int mechAttenIndex = -1;
                // get the mech atten element that is equal to passed in value
                for (int i = 1; i < mechAttenFileElements; i++)
                {
                    if (mechAttValue == ((CalFileBasicArray)m_RfioLoopbackMechAttenFile)[i])
                    {
                        mechAttenIndex = i;
                        break;
                    }
                }

                if (mechAttenIndex == -1)
                {
                    return;
                }

                // An element is kept when both electronic tables agree at that position, or when
                // the position lies beyond the second table. For example, file 1 [0, 2, 4, 6] and
                // file 2 [0, 3, 4] give [0, 4, 6].
                double[] combinedElecAttenArray = new double[elecAttenFileElements];
                int combinedElecAttenIndex = 0;
                for (int m = 0; m < elecAttenFileElements; m++)
                {
                    if (m < elecAttenFile2Elements)
                    {
                        if ( ((CalFileBasicArray)m_RfioLoopbackElecAttenFile)[m] == ((CalFileBasicArray)m_RfioLoopbackElecAttenFile2)[m] )
                        {
                            combinedElecAttenArray[combinedElecAttenIndex] = ((CalFileBasicArray)m_RfioLoopbackElecAttenFile)[m];
                            combinedElecAttenIndex++;
                        }
                    }
                    else
                    {
                        combinedElecAttenArray[combinedElecAttenIndex] = ((CalFileBasicArray)m_RfioLoopbackElecAttenFile)[m];
                        combinedElecAttenIndex++;
                    }
                }

                // The combined list is trimmed to the count actually kept.
                double[] finalElecAttenArray = new double[combinedElecAttenIndex];
                for (int i = 0; i < combinedElecAttenIndex; i++)
                {
                    finalElecAttenArray[i] = combinedElecAttenArray[i];
                }

                // The requested value is found in file 1 and replaced by file 2's value at the
                // same position. A value not found stays as given. For example, request 4 maps to
                // 4, which is index 1, request 6 has no file 2 entry and gives index 2, and
                // request 2 maps to 3, which is not in the list.
                int finalElecAttenValueSetting = elecAttValue;
                // Using the index value of the resulted combined collection compare between the setting values
                // if the value matches, use the index value to determine the elements
                for (int i = 0; i < elecAttenFileElements; i++)
                {
                    if (elecAttValue == ((CalFileBasicArray)m_RfioLoopbackElecAttenFile)[i])
                    {
                        if (i < elecAttenFile2Elements)
                        {
                            // read from the combination
                            finalElecAttenValueSetting = (int)((CalFileBasicArray)m_RfioLoopbackElecAttenFile2)[i];
                        }
                        else
                        {
                            // otherwise take the original value from Elect atten file 1
                            finalElecAttenValueSetting = (int)((CalFileBasicArray)m_RfioLoopbackElecAttenFile)[i];
                        }
                        break;
                    }
                }
                

                int elecAttenIndex = -1;
                // get the elec atten element that is equal to passed in value
                for (int i = 0; i < combinedElecAttenIndex; i++)
                {
                    if (finalElecAttenValueSetting == finalElecAttenArray[i])
                    {
                        elecAttenIndex = i;
                        break;
                    }
                }

                // Without the preamp, an unmatched electronic attenuation adds no correction. The
                // preamp table does not depend on electronic attenuation.
                if ((elecAttenIndex == -1) && (preamp == false))
                {
                    return;
                }
                
                
                // Row index is i + mech × F on the preamp path, and i + elec × F + mech × E × F
                // otherwise, where F is the frequency count and E the combined count. For example,
                // F = 5, E = 3, mech 2 and elec 1 give rows 35 to 39.
                double[] flatnessData = new double[freqFileElements];
                int[] flatnessDataIndex = new int[freqFileElements];

                for (int i = 0; i < freqFileElements; i++)
                {
                    if (preamp == true)
                    {
                        flatnessDataIndex[i] = i + mechAttenIndex * freqFileElements;
                    }
                    else
                    {
                        flatnessDataIndex[i] = i + elecAttenIndex * freqFileElements + mechAttenIndex * combinedElecAttenIndex * freqFileElements;
                    }
                }
                CalFileSmartArray flatnessDataFile;
                // The preamp path reads its own flatness table. The other path reads the main
                // loopback table.
                if (preamp == true)
                {
                    flatnessDataFile = m_RfioLoopbackPreampFlatnessFile;
                }
                else
                {
                    flatnessDataFile = m_RfioLoopbackFlatnessFile;
                }

                for (int j = 0; j < flatnessDataIndex.Length; j++)
                {
                    flatnessData[j] = ((CalFileBasicArray)flatnessDataFile)[flatnessDataIndex[j]];
                }


                // Frequencies are read from the frequency table's own row indices, one per row, so
                // their count matches freqFileElements and pairs with the amplitudes by position.
                int[] rows = m_RfioLoopbackFrequencyFile.indices;
                foreach (int row in rows)
                {
                    freqList.Add(((CalFileBasicArray)m_RfioLoopbackFrequencyFile)[row]);
                }
                for (int j = 0; j < freqFileElements; j++)
                {
                    normalizedAmp.Add(flatnessData[j]);
                }
            }
            catch
            {
            }
            finally
            {
               // Whatever was collected is appended, on every exit path.
               theFlatness.RFIOLoopbackCorrectionFreq.AddRange(freqList);
               theFlatness.RFIOLoopbackCorrectionAmp.AddRange(normalizedAmp);
            }
        }

        /********************************************************************************/
        // Build Flatness Path List for the generation of flatness curves
        protected virtual void BuildFlatnessMajorPaths()
        {
            // Each FlatnessMajorPath element whose Requires condition holds has its FlatnessPieces
            // children built once per listed band into the shared FlatnessPieces table. The
            // table's keys are then published as an array.
            XmlSerializer xsMajorPath = new XmlSerializer(typeof(FlatnessMajorPath));
            XmlSerializer xsFlatnessPieces = new XmlSerializer(typeof(FlatnessPieces));

            XmlDocument doc = new XmlDocument();
            // With a null resolver, external resources referenced by the document are not fetched.
            doc.XmlResolver = null;
            // The XML file is read from the parent of the install align-data path. A missing or
            // malformed file throws out of Init.
            doc.Load(AlignDataFactory.Instance.getInstallAlignDataPath() + "../GenovaFlatnessPieces.xml");
            XmlNode root = doc.DocumentElement;

            XmlNodeList nodeListMajorPath = root.SelectNodes("FlatnessMajorPath");
            int count = 0;
            if (nodeListMajorPath != null)
            {
                count = nodeListMajorPath.Count;
            }

            FlatnessMajorPath[] majorPaths = new FlatnessMajorPath[count];
            for (int x = 0; x < count; x++)
            {
                XmlElement node = nodeListMajorPath.Item(x) as XmlElement;

                // Every major path is deserialized, but its pieces are built only if the path's
                // Requires condition passes.
                majorPaths[x] = xsMajorPath.Deserialize(new XmlNodeReader(node)) as FlatnessMajorPath;
                bool pathValid = IsPathValid(node.GetAttribute("Requires"));

                if (pathValid)
                {
                    XmlNodeList nodeListFlatnessPieces = node.SelectNodes("FlatnessPieces");
                    for (int y = 0; y < nodeListFlatnessPieces.Count; y++)
                    {
                        XmlElement flatnessPieceNode = nodeListFlatnessPieces.Item(y) as XmlElement;

                        // Each piece has its own Requires condition, checked in addition to its
                        // parent's.
                        bool pathValidPieces = IsPathValid(flatnessPieceNode.GetAttribute("Requires"));
                        if (pathValidPieces)
                        {

                            string strBands = flatnessPieceNode.GetAttribute("Bands");
                            // Bands is a pipe-separated list of integers, for example "1|2|5".
                            // Every entry must parse, or int.Parse throws.
                            string[] strBandsArray = strBands.Split("|".ToCharArray());

                            FlatnessPieces fp = xsFlatnessPieces.Deserialize(new XmlNodeReader(flatnessPieceNode)) as FlatnessPieces;
                            for (int i = 0; i < strBandsArray.Length; i++)
                            {
                                int currBand = int.Parse(strBandsArray[i]);
                                // Each band gets its own copy of the major path's parameters with
                                // Band overridden, so the builds do not share one object.
                                FlatnessParameters fpTemp = new FlatnessParameters(majorPaths[x].FlatnessParams);
                                fpTemp.Band = currBand;
                                fp.BuildFlatnessPieces(fpTemp);
                            }
                        }
                    }
                }
            }

            // check the items in the hashtable
            Array arr = Array.CreateInstance(typeof(FlatnessParameters), FlatnessPieces.getFlatnessPiecesHT().Count);
            // The keys are snapshotted after all builds. Pieces added to the table later are not
            // in this array.
            FlatnessPieces.getFlatnessPiecesHT().Keys.CopyTo(arr, 0);
            FlatnessPieces.setFlatnessPiecesHTKeys(arr);
        }

        /// <summary>
        /// Returns true for an empty or null condition. Otherwise it splits on '+' and requires
        /// every term to hold. A plain term holds if some hardware name contains it, and a '!' term
        /// holds if none does. For example, "X+!Y" passes only with an X name and no Y name.
        /// </summary>
        protected bool IsPathValid(string sReqValues)
        {
            bool result = true;
            if (sReqValues == null || sReqValues.Length == 0)
            {
                return result;
            }

            // Parse for any alternative required cases
            string[] searchStrings = sReqValues.Split("+".ToCharArray());
            bool[] searchResult = new bool[searchStrings.Length];
            for (int i = 0; i < searchStrings.Length; i++)
            {
                searchResult[i] = false;
            }

            // When the name list is null, every term stays false, so any non-empty condition
            // fails, even one made only of negations.
            if (m_LHWONames != null)
            {
                for (int j = 0; j < searchStrings.Length; j++)
                {
                    string search = searchStrings[j];
                    bool match = false;
                    bool searchState = false;

                    // Only a leading '!' marks negation. TrimStart removes every leading '!', so
                    // "!!X" is read the same as "!X".
                    if (searchStrings[j].IndexOf("!") == 0)
                    {
                        search = search.TrimStart(new char[] { '!' });
                        searchState = true;
                    }

                    for (int k = 0; k < m_LHWONames.Length; k++)
                    {
                        // This is an ordinal, case-sensitive substring test against each hardware
                        // name.
                        if (m_LHWONames[k].Contains(search))
                        {
                            match = true;
                            break;
                        }
                    }

                    // A plain term needs a match, and a negated term needs no match.
                    if (match != searchState)
                    {
                        searchResult[j] = true;
                    }

                }
            }

            // All terms are combined with AND, so a single false term makes the whole condition
            // false.
            for (int j = 0; j < searchStrings.Length; j++)
            {
                result = result && searchResult[j];
            }

            return result;
        }
    }
}
