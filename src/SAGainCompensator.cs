/*
 * Tracks the calibrated gain of a swept receiver path and turns it into IF attenuator settings and
 * path gain figures. Bind finds the hardware objects by name and subscribes row handlers to
 * align-data cal files. Each handler copies changed rows into fields, lists and hashtables keyed
 * by band, path and IF chain, and Init then loads the temperature-slope tables. Before a sweep,
 * ComputeAifAttenForAllSegments fills per-band attenuation tables; SetupSweep then picks the
 * current system gain from the live front-end routing and writes the rounded-up value into the
 * attenuator of the current IF type. The front-end and IF gain methods sum the same stored values,
 * and use reference attenuations when compensation is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SA.Morpheus;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFileItem;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    using AciClst;
    using HADS.SigAcq;

    /// <summary>
    /// LogicalHardware object that will manage Gain settings and corrections for the SA application
    /// </summary>

    public class SAGainCompensator : GainCompensator
    {
        #region Constructors
        /// <summary>
        /// Gives most alignment temperatures 25 °C, every external-mixer IF attenuation 15 dB and
        /// the per-IF system gains 0 dB, so the gain getters return these defaults until cal-file
        /// rows overwrite them. It also creates the hashtables, the headroom list and the two
        /// 11-slot offset arrays that the row handlers and Init write into. The low-noise high band
        /// temperature alone starts at 0.
        /// </summary>
        public SAGainCompensator()
        {
            //VBS does not contain these.
            //QA 2.0 uses these to write out the Amplitude_DriftCheckTest file.
            //ECal stuff requires their values to be set correctly.
            m_ReferenceMechAttenValueInDB = 10; // m_ReferenceMechAttenValueInDB
            // These references are what the Reference properties return. The IF one is replaced
            // when row 3 of ThirdConvAlignTools arrives; the mechanical and Dif40 ones are
            // assigned only here.
            m_ReferenceAifAttenValueInDB = 4; // m_ReferenceAifAttenValueInDB
            m_ReferenceDif40AifAttenValueInDB = 21; // For MBIF

            // VBS sets these.
            m_tempLowBandNominalSystGainInC = 25;
            // Each path keeps 25 °C as its alignment temperature until TempOfSystemGainRowChanged
            // stores the value for that path name.
            m_tempLowBandPreampSystGainInC = 25;
            m_tempLowBandEAttenSystGainInC = 25;
            m_tempHighBandNominalSystGainInC = 25;
            m_tempHighBandPreampSystGainInC = 25;
            m_tempHighBandPreselBypassSystGainInC = 25;
            m_tempHighBandPreampPreselBypassSystGainInC = 25;
            m_tempECalSystGainInC = 25;
            m_rfpTempLowBandNominalSystGainInC = 25;
            m_rfpTempLowBandEAttenSystGainInC = 25;
            m_CurrentSystemGainTempInC = 25;
            m_CurrentSysGainAifPathGainDelta = 0;

            // Path-gain snapshots start at 0, so GetCurrentAifRefPathGainDelta returns the whole
            // live AifPathGains value until a system-gain row and SetupSystemGain have set one.
            m_LowBandPreampSysGainAifPathGainDelta = 0;
            m_LowBandNominalSysGainAifPathGainDelta = 0;
            m_EAttenSysGainAifPathGainDelta = 0;
            m_ECalSysGainAifPathGainDelta = 0;
            m_HighBandNominalSysGainAifPathGainDelta = 0;
            m_HighBandPreampSysGainAifPathGainDelta = 0;
            m_HighBandPreselBypassSysGainAifPathGainDelta = 0;
            m_HighBandPreampPreselBypassSysGainAifPathGainDelta = 0;

            m_systemGainOffset = 0.0;

            //Multi Mode
            m_MBIF_EcalSystemGainInDB = 0;
            m_MBIF_LowBandNominalSystemGainInDB = 0;
            m_MBIF_LowBandPreampSystemGainInDB = 0;
            m_MBIF_LowBandElecAttenSystemGainInDB = 0;
            m_MBIF_HighBandNominalSystemGainInDB = 0;
            m_MBIF_HighBandPreampSystemGainInDB = 0;
            m_MBIF_HighBandPreselBypassSystemGainInDB = 0;
            m_MBIF_HighBandPreampPreselBypassSystemGainInDB = 0;

            // Wideband
            m_WBIF_EcalSystemGainInDB = 0;
            m_WBIF_LowBandNominalSystemGainInDB = 0;
            m_WBIF_LowBandPreampSystemGainInDB = 0;
            m_WBIF_LowBandElecAttenSystemGainInDB = 0;
            m_WBIF_HighBandNominalSystemGainInDB = 0;
            m_DualWBIF_HighBandNominalSystemGainInDB = 0;
            m_WBIF_HighBandPreampSystemGainInDB = 0;
            m_DualWBIF_HighBandPreampSystemGainInDB = 0;
            m_WBIF_HighBandPreselBypassSystemGainInDB = 0;
            m_DualWBIF_HighBandPreselBypassSystemGainInDB = 0;
            m_WBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
            m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB = 0;

            // Dual Acquisition WB
            m_DualWBIF_EcalSystemGainInDB = 0;
            m_DualWBIF_LowBandNominalSystemGainInDB = 0;
            m_DualWBIF_LowBandPreampSystemGainInDB = 0;
            m_DualWBIF_LowBandElecAttenSystemGainInDB = 0;

            m_WBAIFPathGainDelta = 0;

            m_lowNoiseHighBandNominal = 0;
            m_MBIF_LowNoiseHighBandNominal = 0;
            m_WBIF_LowNoiseHighBandNominal = 0;
            m_DualWBIF_LowNoiseHighBandNominal = 0;

            m_lowNoisePreselBypassHighBandNominal = 0;
            m_MBIF_LowNoisePreselBypassHighBandNominal = 0;
            m_WBIF_LowNoisePreselBypassHighBandNominal = 0;

            m_lowNoiseHighBandPathDelta = 0;

            m_tempLowNoiseHighBandNominalGainInC = 0;
            m_SysGainTempSlopeTableNum = 41;

            m_AlignMBIFPath = false;
            m_AlignWBIFPath = false;

            //RF  Preselector
            m_rfpreselLowBandNominalSystGainInDB = 0;
            m_MBIF_rfpreselLowBandNominalSystGainInDB = 0;
            m_WBIF_rfpreselLowBandNominalSystGainInDB = 0;
            m_rfpreselLowBandEAttenSystGainInDB = 0;

            // 15 dB is the IF attenuation that SetupSweepExtMix applies for external mixing until
            // rows of ExtMixIFParameters or ExtMix140IFParameters replace it.
            m_NBIF_VarAtten = 15.0;
            m_MBIF_VarAtten = 15.0;
            m_WBIF_VarAtten = 15.0;
            m_XWBIF_VarAtten = 15.0;

            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAGainCompensator object");
            // The list starts empty, so GetClippingHeadroomPerPathInDB returns 0 for every band
            // until ClippingHeadroom rows append entries.
            m_clippingHeadroomInDB = new List<double>();
            m_SystemGainOffsetHT = new System.Collections.Hashtable();
            m_SystemGainTempSlopeHT = new System.Collections.Hashtable();
            m_SystemGainTempSlopePAAHT = new System.Collections.Hashtable();
            // Eleven slots match the slope rows that are copied: rows 1, 5, 9 and so on up to 41
            // land in slots 0 to 10 through (index - 1) / 4.
            m_tcOffsetBxNorm = new double[11];
            m_tcOffsetBxNormPAA = new double[11];

            // One builder is reused by ComputeAifAttenForAllSegments and
            // PreviewAifAttenForAllSegments to form system-gain-offset keys, and each use clears
            // it first.
            m_HashIndex = new StringBuilder();

            // RF preselector filter-delta tables keyed by band-path strings; the conducted and the
            // radiated row handlers both write into these same three tables.
            m_RFPFilterDeltaP0Ht = new System.Collections.Hashtable();
            m_RFPFilterDeltaP1Ht = new System.Collections.Hashtable();
            m_RFPFilterDeltaEAttenP0Ht = new System.Collections.Hashtable();

            m_RFPreselSystemGainTempSlopeHT = new Hashtable();
            m_RFPreselBypassRf2SystemGainTempSlopeHT = new Hashtable();
        }
        #endregion

        #region HWCtl.GainCompensator implementation

        /// <summary>
        /// GetFEGainInDB pairs this reference with the measured AC-path value, adding back their
        /// difference when the front end is AC coupled.
        /// </summary>
        public override double ReferenceMechAttenValueInDB
        {
            get
            {
               return m_ReferenceMechAttenValueInDB;
            }
        }

        /// <summary>
        /// The electronic attenuator's minimum setting serves as its reference; without a bound
        /// attenuator the result is 0.
        /// </summary>
        public override double ReferenceElecAttenValueInDB
        {
            get
            {
                double retVal = 0.0;

                if (m_ElecAttenuator != null)
                {
                    retVal = m_ElecAttenuator.MinValueInDB;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Starts at 4 dB and follows row 3 of ThirdConvAlignTools. GetIFGainInDB subtracts it when
        /// compensation is off, and SetAIFReferenceState writes it into the IF attenuator.
        /// </summary>
        public override double ReferenceAifAttenValueInDB
        {
            get
            {
                return m_ReferenceAifAttenValueInDB;
            }
        }

        /// <summary>
        /// Current Band gain of the RF/UW path in DB
        /// </summary>
        public override double CurrentSystemGainInDB
        {
            get
            {
                // Value chosen by the last SetupSystemGain call; it stays 0 until the first sweep
                // setup.
                return m_CurrentSystemGainInDB;
            }
        }

        /// <summary>
        /// Current Band flatness loss of the RF/UW path in DB
        /// </summary>
        public override double CurrentFlatnessLossInDB
        {
            get
            {
                // Set in SetupSweepIntMix from the segment's minimum flatness loss and flatness
                // temperature compensation, each counted only when the response compensator
                // enables it.
                return m_CurrentFlatnessLossInDB;
            }
        }

        /// <summary>
        /// Current Clipping Headroom of the RF/UW path band in DB
        /// </summary>
        public override double CurrentClippingHeadroomInDB
        {
            get
            {
                // Set in SetupSweepIntMix from the headroom table entry of the current mixing
                // band.
                return m_CurrentClippingHeadroomInDB;
            }
        }

        /// <summary>
        /// Filled from row 1 of AifStepGain. The IF gain methods add it whenever the step-gain
        /// switch of the IF route is enabled.
        /// </summary>
        public override double MeasuredAifStepGainValueInDB
        {
            get
            {
                return m_MeasuredAifStepGainValueInDB;
            }
        }

        /// <summary>
        /// Row 37 of MechAttenMeasuredAttenuation (index 36 after the one-row shift) lands here
        /// rather than in the per-setting table.
        /// </summary>
        public override double MeasuredMechAttenACPathValueInDB
        {
            get
            {
                return m_MeasuredMechAttenACPathValueInDB;
            }
        }

        /// <summary>
        /// Counterpart of MeasuredMechAttenACPathValueInDB, taken from row 37 of the RF preselector
        /// mech-atten file.
        /// </summary>
        public double RFPreselMeasuredMechAttenACPathValueInDB
        {
            get
            {
                return m_rfpMeasuredMechAttenACPathValueInDB;
            }
        }

        /// <summary>
        /// Subtracted first in every front-end gain sum; the setter stores the value as given, with
        /// no range check.
        /// </summary>
        public override double ExternalAttenInDB
        {
            get
            {
                return m_ExternalAttenInDB;
            }
            set
            {
                m_ExternalAttenInDB = value;
            }
        }

        /// <summary>
        /// Reads the dither object's current fraction on each call, or 0 when no AdcDither is
        /// bound.
        /// </summary>
        public override double CurrentDitherLevelFractionInDB
        {
            get
            {
                double retVal = 0.0;

                if (m_AdcDither != null)
                {
                    retVal = m_AdcDither.CurrentDitherLevelFractionInDB;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Setting false immediately drives the IF attenuators back to their reference settings
        /// through SetAIFReferenceState. Setting true changes no hardware by itself; the next
        /// SetupSweepIntMix writes the computed attenuations.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;
                if (!m_CompensationState)
                {
                    SetAIFReferenceState();
                }
            }
        }

        /// <summary>
        /// Write-only. It selects the IF chain for the gain, attenuation and sweep methods, and
        /// must be set before ComputeAifAttenForAllSegments, because that method reads the limits
        /// of the matching attenuator.
        /// </summary>
        public override IFTypes IFType
        {
            set { m_IFType = value; }
        }

        /// <summary>
        /// Write-only. It picks the dual-acquisition gain fields for Wideband10Hz and, for an
        /// Aif255 wideband route, the Aif500 measured-attenuation file.
        /// </summary>
        public override bool IsDualAcquisition
        {
            set { m_IsDualAcquisition = value; }
        }

        /// <summary>
        /// An Aif140SignalRoute gives the value from row 2 of Aif140AlignTools. An
        /// Aif255SignalRoute asks the wideband attenuator for its RefValueInDB. Any other route, or
        /// none, gives 0.
        /// </summary>
        public override double ReferenceWBAifAttenValueInDB
        {
            get
            {
                if (m_WBAifSignalRoute is Aif140SignalRoute) //AIF 140
                {
                    return m_ReferenceWBAifAttenValueInDB;
                }
                else if (m_WBAifSignalRoute is Aif255SignalRoute) //Morpheus
                {
                    return m_WBAifVarAtten.RefValueInDB;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns the constructor's fixed value only when a Dif40 route was bound, otherwise 0.
        /// </summary>
        public override double ReferenceDif40AifAttenValueInDB
        {
            get
            {
                if (m_Dif40SignalRoute != null)
                {
                    return m_ReferenceDif40AifAttenValueInDB;
                }
                return 0;
            }
        }

        public int SysGainTempSlopeTableNum
        {
            get
            {
                return m_SysGainTempSlopeTableNum;
            }
            set
            {
                m_SysGainTempSlopeTableNum = value;
            }
        }

        /// <summary>
        /// Alignment temperature of the system gain that SetupSystemGain last selected. It is 25 °C
        /// for every bypass path and before the first setup.
        /// </summary>
        public double TempOfCurrentSystemGainAlignment
        {
            get
            {
                return m_CurrentSystemGainTempInC;
            }
        }

        /// <summary>
        /// RF Preselector low band path electronic attenuator gain as defined in the align data files
        /// </summary>
        protected double RFPreselLowBandElecAttenSystemGainInDB
        {
            // Set by any positive row of RFPreselLowBandAltPathsSystemGain;
            // GetRFPreselSystemGainInDBPerPath adds the e-atten filter delta to it.
            get
            {
                return m_rfpreselLowBandEAttenSystGainInDB;
            }
        }

        /// <summary>
        /// Looks up each hardware object by name; a result of another type leaves the field null
        /// through the 'as' cast. It then subscribes row handlers to the cal files that exist, adds
        /// the RF preselector, Dif40, wideband and external-mixer files only when that hardware is
        /// present, and sizes the attenuator tables. Must run before Init, which loads the PAA
        /// slope table only when this method found an EconomyPAACompensator.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Find our Logical Hardware
            m_MechAttenuator = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_WBAifVarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
            m_Dif40AifVarAttenuator = hwMgr.GetHardware("Dif40VarAttenuator") as Gain;
            m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_Dif40SignalRoute = hwMgr.GetHardware("MediumBandAifSignalRoute") as Dif40SignalRoute;
            m_WBAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
            m_freqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
            m_AdcDither = hwMgr.GetHardware("AdcDither") as AdcDither;
            m_RFPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
            m_ExternalMixLo = hwMgr.GetHardware("ExternalMixLo") as ExternalMixLo;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // Read only in Init, which skips the PAA slope table when this lookup gives null.
            m_PAACompensator = hwMgr.GetHardware("EconomyPAACompensator") as EconomyPAACompensator; //No error handling, optional


            // Created here from the AifPathGains file. Each system-gain handler copies its current
            // Value as that path's snapshot, and GetCurrentAifRefPathGainDelta later subtracts the
            // snapshot from the live Value, so nothing may read it before Bind.
            m_CurrentAifPathGainDelta = AlignDataFactory.Instance.CalFileDoubleItemFactory("AifPathGains", 3, false);

            // ADS calfiles
            BasicCalFile basicCalFile;
            // Each cal file is fetched and cast. When the file is absent or of another type, its
            // handler is not attached and the matching fields keep their constructor defaults.
            basicCalFile = AlignDataFactory.Instance.GetCalFile("LowBandNominalPathSystemGain") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += LowBandNominalPathSystemGainRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("LowBandAltPathsSystemGain") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += LowBandAltPathsSystemGainRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("HighBandNominalPathSystemGain") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += HighBandNominalPathSystemGainRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("ECalPathSystemGain") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += ECalPathSystemGainRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("ClippingHeadroom") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += ClippingHeadroomRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("ThirdConvAlignTools") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += ThirdConvAlignToolsRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("ElecAttenMeasuredAttenuation") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += ElecAttenMeasuredAttenuationRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("MechAttenMeasuredAttenuation") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += MechAttenMeasuredAttenuationRowChanged;
            }
            basicCalFile = AlignDataFactory.Instance.GetCalFile("AifAttenMeasuredAttenuation") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += AifAttenMeasuredAttenuationRowChanged;
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("AifStepGain") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += AifMeasuredStepGainRowChanged;
            }
            // This file is indexed by path names rather than row numbers, so it is cast to
            // StringIndexedCalFile and its handler takes string keys.
            StringIndexedCalFile stringIndexedCalFile = AlignDataFactory.Instance.GetCalFile("TempOfSystemGainAlignment") as StringIndexedCalFile;
            if (stringIndexedCalFile != null)
            {
                stringIndexedCalFile.ItemChanged += TempOfSystemGainRowChanged;
            }
            basicCalFile = AlignDataFactory.Instance.GetCalFile("SystemGainOffset") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += SystemGainOffsetRowChanged;
            }
            // The preselector files are subscribed only when an RF preselector exists; otherwise
            // their tables stay empty and lookups into them return 0.
            if (m_RFPreselector != null)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselLowBandNominalPathSystemGain") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselLowBandNominalPathSystemGainRowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselLowBandAltPathsSystemGain") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselLowBandAltPathsSystemGainRowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselMechAttenMeasuredAttenuation") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselMechAttenMeasuredAttenuationRowChanged;
                }
                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselElecAttenMeasuredAttenuation") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselElecAttenMeasuredAttenuationRowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaP0") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselConductedDeltaP0RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaEAttenP0") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselConductedDeltaEAttenP0RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaP1") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselConductedDeltaP1RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaP0") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselRadiatedDeltaP0RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaEAttenP0") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselRadiatedDeltaEAttenP0RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaP1") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselRadiatedDeltaP1RowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselSecondRfGainOffsetRowChanged;
                }
                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselSystemGainTempSlope") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselSystemGainTempSlopeRowChanged;
                }
                basicCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2SystemGainTempSlope") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += RFPreselBypassRf2SystemGainTempSlopeRowChanged;
                }
            }

            // Gains for the mech-atten and low-band-switch bypass paths, which SetupSystemGain
            // uses when either bypass is active.
            basicCalFile = AlignDataFactory.Instance.GetCalFile("BypassPathSystemGains") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += BypassPathSystemGainsRowChanged;
            }
            if (m_Dif40SignalRoute != null)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("Dif40AttenMeasuredAttenuation") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += Dif40AttenMeasuredAttenuationRowChanged;
                }
                // Marks the Dif40 IF path as present for alignment once its route has been found.
                m_AlignMBIFPath = true;
            }
            if (m_WBAifSignalRoute != null)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("WBAIFPathGains") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += WBAIFPathGainsRowChanged;
                }
                // The wideband route type decides where measured attenuation comes from. Aif140
                // rows fill m_measuredWBAifAttenValueInDB through a handler, while for Aif255 the
                // two cal files are kept and read directly on each lookup.
                if (m_WBAifSignalRoute is Aif140SignalRoute) //AIF 140
                {
                    basicCalFile = AlignDataFactory.Instance.GetCalFile("Aif140AttenMeasuredAttenuation") as BasicCalFile;
                    if (basicCalFile != null)
                    {
                        basicCalFile.ItemChanged += WBAifAttenMeasuredRowChanged;
                    }
                    basicCalFile = AlignDataFactory.Instance.GetCalFile("Aif140AlignTools") as BasicCalFile;
                    if (basicCalFile != null)
                    {
                        basicCalFile.ItemChanged += WBAifAlignToolsRowChanged;
                    }
                }
                else if (m_WBAifSignalRoute is Aif255SignalRoute)  //Morpheus
                {
                    // No handler is attached. GetMeasuredWBAifAttenValueInDB indexes these files
                    // at attenuation + 1 on every call, so later changes to them take effect
                    // without a copy.
                    m_Aif255AttenMeasuredAttenuationCalFile =
                        AlignDataFactory.Instance.GetCalFile("Aif255AttenMeasuredAttenuation") as BasicCalFile;
                    m_Aif500AttenMeasuredAttenuationCalFile =
                        AlignDataFactory.Instance.GetCalFile("Aif500AttenMeasuredAttenuation") as BasicCalFile;
                }
                m_AlignWBIFPath = true;
            }

            // Tables are created only when their attenuator exists. A null table makes the
            // matching lookup return 0 and its handler drop rows.
            if (m_ElecAttenuator != null)
            {
                // The length is the number of steps including both ends, e.g. max 70, min 0, step
                // 2 gives 70 / 2 + 1 = 36 entries. This is only the capacity; Count stays 0 until
                // rows arrive.
                int numMeasuredAtten = (int)((m_ElecAttenuator.MaxValueInDB - m_ElecAttenuator.MinValueInDB) / m_ElecAttenuator.StepValueInDB) + 1;
                m_measuredElecAttenValueInDB = new List<double>(numMeasuredAtten);
            }

            if (m_MechAttenuator != null)
            {
                int numMeasuredAtten = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) / m_MechAttenuator.StepValueInDB) + 1;
                m_measuredMechAttenValueInDB = new List<double>(numMeasuredAtten);
            }

            // The measured IF attenuator tables are made here, with the handlers that fill them,
            // so the rows raised before Init reach them. The attenuators may not be bound yet, so
            // their step count is no size hint here.
            if (m_AifVarAttenuator != null)
            {
                m_measuredAifAttenValueInDB = new List<double>();
            }

            if (m_WBAifVarAtten != null)
            {
                m_measuredWBAifAttenValueInDB = new List<double>();
            }

            if (m_Dif40AifVarAttenuator != null)
            {
                m_measuredDif40AifAttenValueInDB = new Dictionary<double, double>();
            }

            if (m_FESignalRoute != null)
            {
                // One slot for each mixing band, indexed by the band's enum value in
                // ComputeAifAttenForAllSegments, SetupSweepIntMix and
                // GetCalculatedAifAttenValueInDBPerPath.
                m_calculatedAifAttenValueInDBPerPath = new double[26];
            }
            if (m_RFPreselector != null && m_MechAttenuator != null)
            {
                // Sized like the plain mech table, but filled by the RF preselector mech-atten
                // handler.
                int numMeasuredAtten = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) / m_MechAttenuator.StepValueInDB) + 1;
                m_rfpMeasuredMechAttenValueInDB = new List<double>(numMeasuredAtten);
            }

            if (m_RFPreselector != null && m_ElecAttenuator != null)
            {
                int numMeasuredAtten = (int)((m_ElecAttenuator.MaxValueInDB - m_ElecAttenuator.MinValueInDB) / m_ElecAttenuator.StepValueInDB) + 1;
                m_rfpMeasuredElecAttenValueInDB = new List<double>(numMeasuredAtten);
            }

            if (m_FESignalRoute != null && m_RFPreselector != null)
            {
                // One slot for each RF preselector filter band option, indexed by the band lock
                // value.
                m_rfpCalculatedAifAttenValueInDBPerPath = new double[RFPreselector.FiltersBandRouteOptions.Length];
            }

            // External-mixer IF attenuations are followed only when an external mixer LO exists;
            // otherwise the 15 dB defaults stay.
            if (m_ExternalMixLo != null)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += ExtMixIFParametersRowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("ExtMix140IFParameters") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += ExtMix140IFParametersRowChanged;
                }
            }
        }

        /// <summary>
        /// Subscribes the high-band files chosen by AlignHighBandPaths. It then loads the
        /// temperature-slope tables from the rows already present in the files and subscribes
        /// handlers for later changes, so both the start-up contents and any later edits reach the
        /// hashtables.
        /// </summary>
        public override void Init()
        {
            BasicCalFile basicCalFile;
            // With aligned high-band paths, both files feed the per-IF high band gains through
            // their handlers. Otherwise only HighBandAltPathsSystemGain is used, and its rows 1
            // and 2 are read here so that the preamp and preselector-bypass gains are set even if
            // no change event follows.
            if (AlignHighBandPaths)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("HighBandNominalPathAlignedSystemGain") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += HighBandNominalPathAlignedSystemGainRowChanged;
                }

                basicCalFile = AlignDataFactory.Instance.GetCalFile("HighBandAltPathsAlignedSystemGain") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += HighBandAltPathsAlignedSystemGainRowChanged;
                }
            }
            else
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("HighBandAltPathsSystemGain") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += HighBandAltPathsSystemGainRowChanged;
                    m_highBandPreampSystGainInDB = basicCalFile[1];
                    m_highBandPreselBypassSystGainInDB = basicCalFile[2];
                }
            }

            basicCalFile = AlignDataFactory.Instance.GetCalFile("SystemGainTempSlope") as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += SystemGainTemperatureSlopeRowChanged;
            }

            // When the slope file is missing, the empty index list makes the loop do nothing, so
            // basicCalFile is never dereferenced while null.
            List<int> indices = basicCalFile != null ? basicCalFile.Indices : new List<int>();
            for (int i = 0; i < indices.Count; i++)
            {
                string key;
                int index = indices[i];
                double sysGainTempSlopePerPath;
                sysGainTempSlopePerPath = basicCalFile.GetValue(index);
                // Row 0 is stored under the key "DateTime"; other rows use the band-path key built
                // from the row number, which is the same key SystemGainTemperatureSlopeRowChanged
                // builds for later changes.
                if (index == 0)
                {
                    key = "DateTime";
                }
                else
                {
                    key = BandPathHashKey.BuildBandPathHashKey(index);

                    // Every fourth row from 1 up to 41 is also copied into m_tcOffsetBxNorm: row 1
                    // to slot 0, row 5 to slot 1, row 41 to slot 10. Row 45 fails the index <= 44
                    // test, which keeps writes inside the 11 slots.
                    if (((index - 1) % 4) == 0 && (index <= 44))
                    {
                        m_tcOffsetBxNorm[((index - 1) / 4)] = sysGainTempSlopePerPath;
                    }
                }
                m_SystemGainTempSlopeHT[key] = sysGainTempSlopePerPath;
            }

            // The PAA slope table is loaded the same way, but only when Bind found an
            // EconomyPAACompensator; its offsets go to their own 11-slot array.
            if(m_PAACompensator != null)
            {
                basicCalFile = AlignDataFactory.Instance.GetCalFile("SystemGainTempSlopePAA") as BasicCalFile;
                if (basicCalFile != null)
                {
                    basicCalFile.ItemChanged += SystemGainTemperatureSlopePAARowChanged;
                }

                indices = basicCalFile != null ? basicCalFile.Indices : new List<int>();
                for (int i = 0; i < indices.Count; i++)
                {
                    string key;
                    int index = indices[i];
                    double sysGainTempSlopePerPath;
                    sysGainTempSlopePerPath = basicCalFile.GetValue(index);
                    if (index == 0)
                    {
                        key = "DateTime";
                    }
                    else
                    {
                        key = BandPathHashKey.BuildBandPathHashKey(index);

                        if (((index - 1) % 4) == 0 && (index <= 44))
                        {
                            m_tcOffsetBxNormPAA[((index - 1) / 4)] = sysGainTempSlopePerPath;
                        }
                    }
                    m_SystemGainTempSlopePAAHT[key] = sysGainTempSlopePerPath;
                }
            }
        }

        public void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
        }

        /// <summary>
        /// Segments routed to any of the four external-mixer bands get only the fixed IF
        /// attenuation from the external-mixer align data. Every other band goes through system
        /// gain, flatness, headroom and computed attenuation.
        /// </summary>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX1
                 || segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2
                 || segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2A
                 || segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.ExMxBandX2B)
            {
                SetupSweepExtMix();
            }
            else
            {
                SetupSweepIntMix(segment);
            }
        }

        public virtual void SetupSweep(double startFrequency, double stopFrequency,
            double sweepTime, int nBuckets)
        {
            // This method must be overridden in the sub-classes when needed.
        }

        public virtual void Tune(double centerFrequency)
        {
            System.Diagnostics.Trace.Assert(false, "Not implememented");
        }

        /// <summary>
        /// Sum of front-end gain and IF gain for the present hardware state, both read from the
        /// routes as they are now. SetupSweep must have run for the current segment so that
        /// CurrentSystemGainInDB matches the routing.
        /// </summary>
        public override double GetTotalPathGainInDB()
        {
            double totalGain = GetFEGainInDB();
            totalGain += GetIFGainInDB();

            return totalGain;
        }

        /// <summary>
        /// Returns only the IF part: the measured or reference IF attenuation with step gain and
        /// dither, without the system gain or any front-end term.
        /// </summary>
        public override double GetTotalPathGainInDB(SweepSegmentInfo segment)
        {
            double totalGain = 0;

            totalGain = GetIFGainInDB(segment);

            return totalGain;
        }

        /// <summary>
        /// Total gain for a proposed setting. The e-atten, preamp route, mixing band and auto-FE
        /// gain come from the arguments, while the other switches are read from the current routes.
        /// </summary>
        public override double GetTotalPathGainInDB(bool eAtten, int eAttenValue,
                                                    FESignalRoute.PreampRouteSelectEnum preamp,
                                                    MixFreqBandRouteSelectEnum mixingBand, double autoFEGain)
        {
            double totalGain = GetFEGainInDB(eAtten, eAttenValue, preamp, mixingBand, autoFEGain);
            totalGain += GetIFGainInDB(eAtten, eAttenValue, preamp, mixingBand);

            return totalGain;
        }

        /// <summary>
        /// Builds the front-end gain in dB from the live route by subtracting losses and adding
        /// gains. Example in RF band 0 with ECal and auto gain off: external 10 dB, mech atten set
        /// to 10 dB and measured at 10.2 dB, e-atten 6 dB measured at 6.1 dB, preamp off, DC
        /// coupling and no RFIO control give -10 - 10.2 - 6.1 = -26.3 dB.
        /// </summary>
        public override double GetFEGainInDB()
        {
            // start with the negative of the external attenuation
            double feGainInDB = 0;
            MixFreqBandRouteSelectEnum mixingBand = MixFreqBandRouteSelectEnum.RFBand0;

            // Without a front-end route there is nothing to compensate, so 0 is returned and the
            // external attenuation is not applied either.
            if (m_FESignalRoute == null)
            {
                return feGainInDB;
            }

            feGainInDB -= ExternalAttenInDB;

            //If second rf input is selected then remove the path delta.
            if (m_RFPreselector != null && m_RFPreselector.RfSignalInput2Selected)
            {
                // The second-input offset comes from row 1 of RFPreselSecondRfGainOffset and is
                // removed only while that input is selected.
                feGainInDB -= m_rfpresel2ndInputOffsetInDB;
            }

            // add in the AutoFE offset 
            if ((m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal))
            {
                // On the ECal route the mech atten, auto gain, RFIO and AC-coupling terms are all
                // left out. Otherwise the mech setting is truncated to whole dB and its measured
                // loss is subtracted, so a nominal 10 dB that measured 10.2 dB lowers the gain by
                // 10.2.
                feGainInDB -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                feGainInDB += GetMeasuredAutoGainValueInDB(m_FESignalRoute.AutoFEGainValueInDB);

                if (m_RFIOControl != null)
                {
                    feGainInDB += m_RFIOControl.NominalRfioGainIndB;
                }
                // With AC coupling the loss measured on the AC path replaces the reference: with a
                // 10 dB reference and 10.8 dB measured, 10 - 10.8 adds -0.8 dB.
                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    feGainInDB += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;
                }

            }

            //Check band route
            mixingBand = m_FESignalRoute.MixFreqBandRoute;
            // In RF band 0 the e-atten and preamp terms apply only when the route is not ECal and
            // auto gain is off. Other bands use only the microwave preamp term.
            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if ((m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
                    && !m_FESignalRoute.AutoFEGainEnabled)
                {
                    double elecAttenValue;
                    if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                    {
                        elecAttenValue = m_FESignalRoute.ElecAttenValueInDB;
                        // Subtracting the setting and then adding (setting - measured) nets to
                        // subtracting the measured loss: -6 + (6 - 6.1) = -6.1 dB.
                        feGainInDB -= elecAttenValue;
                        feGainInDB += (elecAttenValue - GetMeasuredElecAttenValueInDB((int)elecAttenValue));
                    }

                    // add in the preamp gain in the appropriate table
                    if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                        || (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.AlwaysPreamp))
                    {
                        // Adds the RF preamp's current value from its Gain object, or nothing when
                        // no RF preamp was bound.
                        if (m_RFPreampGain != null) feGainInDB += m_RFPreampGain.CurrentValueInDB;
                    }
                }
            }
            else // UW
            {
                // add in the preamp gain in the appropriate table
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    // Only handling hardcoded values until UW system offset actually exist in MorpheusAlignData.xml
                    feGainInDB += GetPreampGain();
                }
            }
            return feGainInDB;
        }

        /// <summary>
        /// Front-end gain for a proposed setting. The e-atten flag and value, the preamp route, the
        /// mixing band and the auto-FE gain come from the arguments; ECal, coupling, mech atten and
        /// the auto-gain-enabled flag still come from the live route. Preamps add their maximum
        /// value rather than their current one.
        /// </summary>
        public double GetFEGainInDB(bool elecAtten, int elecAttenValue,
                                    FESignalRoute.PreampRouteSelectEnum preampRoute,
                                    MixFreqBandRouteSelectEnum mixingBand, double autoFEGain)
        {
            // start with the negative of the external attenuation
            double feGainInDB = 0;

            if (m_FESignalRoute == null)
            {
                return feGainInDB;
            }

            feGainInDB -= ExternalAttenInDB;

            //If second rf input is selected then remove the path delta.
            if (m_RFPreselector != null && m_RFPreselector.RfSignalInput2Selected)
            {
                feGainInDB -= m_rfpresel2ndInputOffsetInDB;
            }

            // add in the AutoFE offset 
            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                feGainInDB -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                feGainInDB += GetMeasuredAutoGainValueInDB(autoFEGain);

                if (m_RFIOControl != null)
                {
                    feGainInDB += m_RFIOControl.NominalRfioGainIndB;
                }
                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    feGainInDB += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;
                }
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal
                    && !m_FESignalRoute.AutoFEGainEnabled)
                {
                    if (elecAtten == true)
                    {
                        feGainInDB -= elecAttenValue;
                        feGainInDB += (elecAttenValue - GetMeasuredElecAttenValueInDB(elecAttenValue));
                    }

                    // add in the preamp gain in the appropriate table
                    if ((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                        || (preampRoute == FESignalRoute.PreampRouteSelectEnum.AlwaysPreamp))
                    {
                        if (m_RFPreampGain != null) feGainInDB += m_RFPreampGain.MaxValueInDB;
                    }
                }
            }
            else
            {
                // For microwave bands only the Preamp route counts, adding the microwave preamp's
                // maximum when one is bound.
                if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    // Only handling hardcoded values until UW system offset actually exist in MorpheusAlignData.xml
                    if (m_UWPreampGain != null) feGainInDB += m_UWPreampGain.MaxValueInDB;
                }
            }
            return feGainInDB;
        }

        /// <summary>
        /// RF-preselector version of GetFEGainInDB. It uses the preselector's own measured mech and
        /// e-atten tables, leaves out the auto-gain and RFIO terms, ignores the auto-gain-enabled
        /// flag, and takes the preamp contribution from the preselector state instead of from a
        /// preamp Gain object.
        /// </summary>
        public double GetRFPreselFEGainInDB()
        {
            // start with the negative of the external attenuation
            double feGainInDB = 0;
            MixFreqBandRouteSelectEnum mixingBand = MixFreqBandRouteSelectEnum.RFBand0;

            if (m_FESignalRoute == null)
            {
                return feGainInDB;
            }

            feGainInDB -= ExternalAttenInDB;

            //If second rf input is selected then remove the path delta.
            if (m_RFPreselector != null && m_RFPreselector.RfSignalInput2Selected)
            {
                feGainInDB -= m_rfpresel2ndInputOffsetInDB;
            }

            // add in the AutoFE offset 
            if ((m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal))
            {
                feGainInDB -= GetRFPreselMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    feGainInDB += ReferenceMechAttenValueInDB - RFPreselMeasuredMechAttenACPathValueInDB;
                }

            }

            //Check band route
            mixingBand = m_FESignalRoute.MixFreqBandRoute;
            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if ((m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal))
                {
                    double elecAttenValue;
                    if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                    {
                        elecAttenValue = m_FESignalRoute.ElecAttenValueInDB;
                        feGainInDB -= elecAttenValue;
                        feGainInDB += (elecAttenValue - GetRFPreselMeasuredElecAttenValueInDB((int)elecAttenValue));
                    }

                    //Check preselc. option for preamp
                    if (m_RFPreselector != null)
                    {
                        // The preamp contribution depends on whether the capability list contains
                        // the entry COND12,10E6,30E6. With it, RFPreselPreampState chooses 25 or 5
                        // dB when RFPreselUIState is set and 20 or 0 dB when it is not; without
                        // it, the choice is 20 or 0 dB.
                        if (m_HwCapabilities.RFPreselectorFilterFreqRange.Contains("COND12,10E6,30E6"))
                        {
                            if (m_RFPreselector.RFPreselUIState)
                            {
                                feGainInDB += m_RFPreselector.RFPreselPreampState ? 25 : 5;
                            }
                            else
                            {
                                feGainInDB += m_RFPreselector.RFPreselPreampState ? 20 : 0;
                            }
                        }
                        else
                        {
                            feGainInDB += m_RFPreselector.RFPreselPreampState ? 20 : 0;
                        }
                    }
                }
            }
            return feGainInDB;
        }

        /// <summary>
        /// Proposed-setting variant for the RF preselector path. The e-atten flag and value come
        /// from the arguments and are netted against the preselector's measured e-atten table in
        /// the same way as in GetFEGainInDB.
        /// </summary>
        public double GetRFPreselFEGainInDB(bool eAtten, int eAttenValue,
                                    FESignalRoute.PreampRouteSelectEnum preampRoute,
                                    MixFreqBandRouteSelectEnum mixingBand)
        {
            // start with the negative of the external attenuation
            double feGainInDB = 0;

            if (m_FESignalRoute == null)
            {
                return feGainInDB;
            }

            feGainInDB -= ExternalAttenInDB;

            //If second rf input is selected then remove the path delta.
            if (m_RFPreselector != null && m_RFPreselector.RfSignalInput2Selected)
            {
                feGainInDB -= m_rfpresel2ndInputOffsetInDB;
            }

            // add in the AutoFE offset 
            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                feGainInDB -= GetRFPreselMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    feGainInDB += ReferenceMechAttenValueInDB - RFPreselMeasuredMechAttenACPathValueInDB;
                }
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0
                && m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                if (eAtten == true)
                {
                    feGainInDB -= eAttenValue;
                    feGainInDB += (eAttenValue - GetRFPreselMeasuredElecAttenValueInDB(eAttenValue));
                }

                // add in the preamp gain in the appropriate table
                if ((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    || (preampRoute == FESignalRoute.PreampRouteSelectEnum.AlwaysPreamp))
                {
                    if (m_HwCapabilities.RFPreselectorFilterFreqRange.Contains("COND12,10E6,30E6"))
                    {
                        feGainInDB += 20;
                    }

                }
                if (m_RFPreselector.RFPreselPreampState
                    && m_HwCapabilities.RFPreselectorFilterFreqRange.Contains("COND12,10E6,30E6"))
                {
                    feGainInDB += 25;
                }
                else
                {
                    feGainInDB += 5;
                }

            }
            return feGainInDB;
        }

        /// <summary>
        /// Total gain when the RF preselector is in the path: the preselector front-end gain plus
        /// the current IF gain.
        /// </summary>
        public override double GetRFPreselTotalPathGainInDB()
        {
            double totalGain = 0;

            totalGain = GetRFPreselFEGainInDB();
            totalGain += GetIFGainInDB();

            return totalGain;
        }

        /// <summary>
        /// Proposed-setting total for the RF preselector path; both halves take the same e-atten,
        /// preamp route and band arguments.
        /// </summary>
        public override double GetRFPreselTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand)
        {
            double totalGain = 0;

            totalGain = GetRFPreselFEGainInDB(eAtten, eAttenValue, preampRoute, mixingBand);
            totalGain += GetIFGainInDB(eAtten, eAttenValue, preampRoute, mixingBand);

            return totalGain;
        }

        /// <summary>
        /// Get the current total gain of the IF path with the given settings.
        /// </summary>
        public override double GetIFGainInDB()
        {
            // start with zero
            double ifGainInDB = 0;

            // Without an IF route there is no IF gain model, so 0 is returned for every IF type.
            if (m_AifSignalRoute == null)
            {
                return ifGainInDB;
            }

            // Each IF type subtracts the attenuation of its own attenuator: the reference setting
            // with compensation off, or the measured loss at the current setting after adding the
            // current system gain with it on. Example for Normal with compensation on: system gain
            // 14 dB and attenuator at 15 dB measured 15.2 dB, with step gain and dither off, give
            // -1.2 dB.
            switch (m_IFType)
            {
                case IFTypes.Wideband10Hz:

                    if (CompensationState == false)
                    {
                        // Which reference is used depends on the wideband route type, as
                        // ReferenceWBAifAttenValueInDB shows.
                        ifGainInDB -= ReferenceWBAifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB += CurrentSystemGainInDB;

                        // Without a wideband route only the system gain is counted.
                        if (m_WBAifSignalRoute != null)
                        {
                            ifGainInDB -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB,
                                                                         m_IsDualAcquisition);
                        }
                    }

                    break;

                case IFTypes.TinySA40MHz:

                    if (CompensationState == false)
                    {
                        ifGainInDB -= ReferenceDif40AifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB += CurrentSystemGainInDB;
                        ifGainInDB -= GetMeasuredDif40AifAttenValueInDB(m_Dif40SignalRoute.AifVarAttenInDB);
                    }

                    break;

                // SuperWideband50Hz, Normal and any unlisted type share the main IF attenuator,
                // and only this branch adds step gain and ADC dither.
                case IFTypes.SuperWideband50Hz:

                case IFTypes.Normal:

                default:

                    if (CompensationState == false)
                    {
                        ifGainInDB -= ReferenceAifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB += CurrentSystemGainInDB;
                        // The attenuator setting is truncated to whole dB before the table lookup.
                        ifGainInDB -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
                    }

                    //slide gain
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                    {
                        // Step gain is added in both compensation states.
                        ifGainInDB += MeasuredAifStepGainValueInDB;
                    }

                    // The dither fraction is likewise added whether or not compensation is on.
                    if (m_AdcDither != null)
                    {
                        ifGainInDB += m_AdcDither.CurrentDitherLevelFractionInDB;
                    }

                    break;
            }

            return ifGainInDB;
        }

        /// <summary>
        /// Get the current total gain of the IF path with the given settings.
        /// </summary>
        public double GetIFGainInDB(SweepSegmentInfo segment)
        {
            // start with zero
            double ifGainInDB = 0;

            // Follows GetIFGainInDB() except that the current system gain is never added, so with
            // compensation on the result is only the negative measured attenuation plus any step
            // gain and dither.
            if (m_AifSignalRoute == null)
            {
                return ifGainInDB;
            }

            switch (m_IFType)
            {
                case IFTypes.Wideband10Hz:

                    if (CompensationState == false)
                    {
                        ifGainInDB -= ReferenceWBAifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB,
                                                                         m_IsDualAcquisition);
                    }

                    break;

                case IFTypes.TinySA40MHz:

                    if (CompensationState == false)
                    {
                        ifGainInDB -= ReferenceDif40AifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB -= GetMeasuredDif40AifAttenValueInDB(m_Dif40SignalRoute.AifVarAttenInDB);
                    }

                    break;

                case IFTypes.SuperWideband50Hz:

                case IFTypes.Normal:

                default:

                    if (CompensationState == false)
                    {
                        ifGainInDB -= ReferenceAifAttenValueInDB;
                    }
                    else
                    {
                        ifGainInDB -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
                    }

                    //slide gain
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                    {
                        ifGainInDB += MeasuredAifStepGainValueInDB;
                    }

                    if (m_AdcDither != null)
                    {
                        ifGainInDB += m_AdcDither.CurrentDitherLevelFractionInDB;
                    }

                    break;
            }

            return ifGainInDB;
        }

        /// <summary>
        /// Get the current total gain of the IF path with the given settings.
        /// </summary>
        public double GetIFGainInDB(bool eAtten, int eAttenValue,
                                    FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand)
        {
            // IF gain for a proposed setting. The system gain is looked up for the given band,
            // e-atten and preamp route, with the preselector route and low-band switch read from
            // hardware and dual acquisition off, instead of using CurrentSystemGainInDB.
            double ifGainInDB = 0;

            if (m_AifSignalRoute == null)
            {
                return ifGainInDB;
            }

            bool presel = false;
            bool preamp = false;

            // Only PreampBypass counts as preamp off; Preamp, AlwaysPreamp and any other route
            // count as on.
            if (preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
            {
                preamp = false;
            }
            else
            {
                preamp = true;
            }

            // A missing preselector is treated as bypassed here, which sends high bands to the
            // preselector-bypass gains.
            if (m_Preselector != null)
            {
                presel = (m_Preselector.PreselectorRoute == Preselector.PreselectorRouteSelectEnum.Presel);
            }

            //get the system gain from the AIF path for the current settings.
            double systemGainInDB;
            systemGainInDB = GetSystemGainInDBPerPath(mixingBand, presel, preamp,
                                                    eAtten, m_FESignalRoute.LowBandSwitchBypassed,
                                                    m_IFType, false);
            switch (m_IFType)
            {
                case IFTypes.Wideband10Hz:

                    if (CompensationState == true)
                    {
                        ifGainInDB += systemGainInDB;
                        ifGainInDB -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB,
                                                                     m_IsDualAcquisition);
                    }
                    else
                    {
                        ifGainInDB -= ReferenceWBAifAttenValueInDB;
                    }

                    break;

                case IFTypes.TinySA40MHz:

                    if (CompensationState == true)
                    {
                        ifGainInDB += systemGainInDB;
                        ifGainInDB -= GetMeasuredDif40AifAttenValueInDB((int)m_Dif40SignalRoute.AifVarAttenInDB);
                    }
                    else
                    {
                        ifGainInDB -= ReferenceDif40AifAttenValueInDB;
                    }

                    break;

                case IFTypes.SuperWideband50Hz:

                case IFTypes.Normal:

                default:

                    //slide gain
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                    {
                        ifGainInDB += MeasuredAifStepGainValueInDB;
                    }

                    if (CompensationState == true)
                    {
                        ifGainInDB += systemGainInDB;
                        ifGainInDB -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
                    }
                    else
                    {
                        ifGainInDB -= ReferenceAifAttenValueInDB;
                    }

                    if (m_AdcDither != null)
                    {
                        ifGainInDB += m_AdcDither.CurrentDitherLevelFractionInDB;
                    }

                    break;
            }
            return ifGainInDB;
        }

        /// <summary>
        /// Converts a setting in dB to a table slot by dividing by the attenuator step: 10 dB with
        /// a 2 dB step reads slot 5, which holds row 6 of the cal file. Returns 0 while the table
        /// is empty. It needs a step of at least 1 dB, because the step is cast to int, and a
        /// setting inside the rows received.
        /// </summary>
        public override double GetMeasuredMechAttenValueInDB(int attenValue)
        {
            double retVal = 0;
            if (m_measuredMechAttenValueInDB != null && m_measuredMechAttenValueInDB.Count > 0)
            {
                retVal = m_measuredMechAttenValueInDB[attenValue / (int)m_MechAttenuator.StepValueInDB];
            }
            return retVal;
        }

        public override double GetMeasuredAutoGainValueInDB(double gainValue)  // not setup correctly.
        {
            return 0;
        }

        /// <summary>
        /// Get the measured  preselector bypass mode value from table for RF mechanical attenuator
        /// </summary>
        public override double GetRFPreselMeasuredMechAttenValueInDB(int attenValue)
        {
            // Same lookup as GetMeasuredMechAttenValueInDB against the RF preselector's mech
            // table, still using the main mech attenuator's step.
            double retVal = 0;
            if (m_rfpMeasuredMechAttenValueInDB != null && m_rfpMeasuredMechAttenValueInDB.Count > 0)
            {
                retVal = m_rfpMeasuredMechAttenValueInDB[attenValue / (int)m_MechAttenuator.StepValueInDB];
            }
            return retVal;
        }

        /// <summary>
        /// Slot = setting / e-atten step, so 6 dB with a 1 dB step reads slot 6, filled from row 7.
        /// Returns 0 until rows arrive.
        /// </summary>
        public override double GetMeasuredElecAttenValueInDB(int attenValue)
        {
            double retVal = 0;
            if (m_measuredElecAttenValueInDB != null && m_measuredElecAttenValueInDB.Count > 0)
            {
                retVal = m_measuredElecAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return retVal;
        }

        public override double GetRFPreselMeasuredElecAttenValueInDB(int attenValue)
        {
            double retVal = 0;
            if (m_rfpMeasuredElecAttenValueInDB != null && m_rfpMeasuredElecAttenValueInDB.Count > 0)
            {
                retVal = m_rfpMeasuredElecAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return retVal;
        }

        /// <summary>
        /// Slot = setting / IF attenuator step. This table is created empty in Bind and grows only
        /// as rows arrive, so only settings inside the rows received have a slot.
        /// </summary>
        public override double GetMeasuredAifAttenValueInDB(int attenValue)
        {
            double retVal = 0;
            if (m_measuredAifAttenValueInDB != null && m_measuredAifAttenValueInDB.Count > 0)
            {
                retVal = m_measuredAifAttenValueInDB[attenValue / (int)m_AifVarAttenuator.StepValueInDB];
            }
            return retVal;

        }

        /// <summary>
        /// Returns the last attenuation ComputeAifAttenForAllSegments stored for the band, or 0
        /// when no front-end route caused the array to be allocated.
        /// </summary>
        public override double GetCalculatedAifAttenValueInDBPerPath(MixFreqBandRouteSelectEnum arg)
        {
            if (m_calculatedAifAttenValueInDBPerPath != null && m_calculatedAifAttenValueInDBPerPath.Length > 0)
            {
                return m_calculatedAifAttenValueInDBPerPath[(int)arg];
            }
            return 0;
        }

        /// <summary>
        /// Get the nominal system gain in db for the given band and array of settings.
        /// </summary>
        /// <param name="freqBand">band the system is set to.</param>
        /// <param name="preamp"> Preamp.</param>
        /// <param name="eAtten"> Electronic attenuator.</param>
        /// <param name="lowBandSwitchOff">Low/Mid band Switch Off.</param>
        public override double GetSystemGainInDBPerPath(
            MixFreqBandRouteSelectEnum freqBand, bool preselector, bool preamp, bool eAtten, bool lowBandSwitchOff, IFTypes ifType, bool isDualAcquisition)
        {
            // Picks one stored gain by priority. In RF band 0 preamp wins over e-atten, which wins
            // over nominal; in other bands e-atten is ignored and the choice follows preamp,
            // preselector and the low-band switch. The chosen getter then selects by IF type. E.g.
            // UWBand1 with preamp off, preselector on, switch on and Normal IF returns
            // m_highBandNominalSystGainInDB.
            double sysGainInDB = 0;

            // The conditions below are looking for the following settings:
            // 1 = 0.0001 - 3.0 GHz  Preamp On      * Defined by Preamp path
            // 2 = 0.0001 - 3.0 GHz  Preamp Off     * Defined by Nominal path
            // 3 = 0.0001 - 3.0 GHz  Electronic Atten. On   * Defined by E-Atten path
            // 4	> 3.0 GHz Preamp On Presel On * Defined by PreampPreselOn path
            // 5	> 3.0 GHz Preamp Off Presel On * Defined by HighBand Presel path   
            // 6	> 3.0 GHz Preamp On Presel Off * Defined by PreampPreselOff path
            // 7	> 3.0 GHz Preamp Off Presel Off * Defined by HighBand path

            if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // Preamp is tested first, so preamp plus e-atten still yields the preamp gain.
                if (preamp)
                {
                    sysGainInDB = LowBandPreampSystemGainInDB(ifType, isDualAcquisition);
                }
                else if (eAtten)
                {
                    sysGainInDB = LowBandElecAttenSystemGainInDB(ifType, isDualAcquisition);
                }
                else
                {
                    sysGainInDB = LowBandNominalSystemGainInDB(ifType, isDualAcquisition);
                }
            }
            else
            {
                // Above RF band 0 the e-atten flag has no effect; the preselector flag splits
                // preselected from bypassed gains.
                if (preamp)
                {
                    if (preselector)
                    {
                        sysGainInDB = HighBandPreampSystemGainInDB(ifType, isDualAcquisition);
                    }
                    else
                    {
                        sysGainInDB = HighBandPreampPreselBypassSystemGainInDB(ifType, isDualAcquisition);
                    }
                }
                else
                {
                    if (preselector)
                    {
                        // The low-noise variants are used only without preamp; with preamp the
                        // low-band switch flag is ignored.
                        if (lowBandSwitchOff)
                        {
                            sysGainInDB = LowNoiseHighBandNominal(ifType, isDualAcquisition);
                        }
                        else
                        {
                            sysGainInDB = HighBandNominalSystemGainInDB(ifType, isDualAcquisition);
                        }
                    }
                    else
                    {
                        if (lowBandSwitchOff)
                        {
                            // The low-noise preselector-bypass gain has no dual-acquisition
                            // variant, so isDualAcquisition is not passed on.
                            sysGainInDB = LowNoisePreselBypassHighBandNominal(ifType);
                        }
                        else
                        {
                            sysGainInDB = HighBandPreselBypassSystemGainInDB(ifType, isDualAcquisition);
                        }
                    }
                }
            }
            return sysGainInDB;
        }

        /// <summary>
        /// Asks RFIO control for the nominal gain of the input currently selected on the front-end
        /// route; 0 without either object.
        /// </summary>
        public override double GetNominalInputPortGainInDB()
        {
            double retVal = 0.0;
            if (m_RFIOControl != null && m_FESignalRoute != null)
            {
                retVal = m_RFIOControl.GetNominalInputPortGainInDB(m_FESignalRoute.SignalInput);
            }
            return retVal;
        }

        /// <summary>
        /// Same as the overload above for an input chosen by the caller; needs only RFIO control.
        /// </summary>
        public override double GetNominalInputPortGainInDB(SignalInput signalInput)
        {
            double retVal = 0.0;
            if (m_RFIOControl != null)
            {
                retVal = m_RFIOControl.GetNominalInputPortGainInDB(signalInput);
            }
            return retVal;
        }
        /// <summary>
        /// Fills the per-band IF attenuator tables that SetupSweepIntMix later applies. For
        /// segments that start a new band, or lie in an active RF preselector band, it computes
        /// system gain + headroom + e-atten error - flatness loss + system-gain offset - IF gain
        /// adjust and clamps the sum to the attenuator range. With compensation off the reference
        /// attenuation is stored instead. Both tables are zeroed first, so bands that no segment
        /// uses read 0.
        /// </summary>
        public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector,
                                                                bool eAtten, int eAttenValue,
                                                                bool lowBandSwitchOff, bool isDualAcquisition)
        {
            //Run through the segments and compute the AIF attenuation per band.

            //Clear out the array.
            int i;
            MixFreqBandRouteSelectEnum segBand = MixFreqBandRouteSelectEnum.InvalidBand;
            double flatnessLoss;
            double clippingHeadroom;
            double systemGain;
            double autogainValue;
            double aifAttenuator;
            bool preamp;
            // -1 stands for no preselector band seen yet, so the first active preselector segment
            // always differs from it.
            RFPresel_BandLockEnum rfpreselBand = (RFPresel_BandLockEnum)(-1);
            bool isRfBand = false;

            // Clearing first makes the tables describe only this segment list. The preselector
            // table is cleared only when an RF preselector exists.
            for (int b = 0; b < m_calculatedAifAttenValueInDBPerPath.Length; b++)
            {
                m_calculatedAifAttenValueInDBPerPath[b] = 0;
            }
            if (m_RFPreselector != null)
            {
                for (int b = 0; b < m_rfpCalculatedAifAttenValueInDBPerPath.Length; b++)
                {
                    m_rfpCalculatedAifAttenValueInDBPerPath[b] = 0;
                }
            }

            double AifAttenMaxValueInDB;
            double AifAttenMinValueInDB;
            double refAifAttenValueInDB;

            // Limits and the reference come from the attenuator of the current IF type;
            // SuperWideband50Hz, Normal and any other type use the main IF attenuator.
            switch (m_IFType)
            {
                case IFTypes.Wideband10Hz:
                    AifAttenMaxValueInDB = m_WBAifVarAtten.MaxValueInDB;
                    AifAttenMinValueInDB = m_WBAifVarAtten.MinValueInDB;
                    refAifAttenValueInDB = ReferenceWBAifAttenValueInDB;
                    break;
                case IFTypes.TinySA40MHz:
                    AifAttenMaxValueInDB = m_Dif40AifVarAttenuator.MaxValueInDB;
                    AifAttenMinValueInDB = m_Dif40AifVarAttenuator.MinValueInDB;
                    refAifAttenValueInDB = ReferenceDif40AifAttenValueInDB;
                    break;
                case IFTypes.Normal:
                case IFTypes.SuperWideband50Hz:
                default:
                    AifAttenMaxValueInDB = m_AifVarAttenuator.MaxValueInDB;
                    AifAttenMinValueInDB = m_AifVarAttenuator.MinValueInDB;
                    refAifAttenValueInDB = ReferenceAifAttenValueInDB;
                    break;
            }

            //loop through and apply the Aif attenuation in the segments.
            for (i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo segment = segments[i];
                MixFreqBandRouteSelectEnum currentBand = segment.MixFreqBandRoute;

                // A segment becomes a preselector band when the preselector is on its Preselected
                // route, the segment has preselector sub-segments, it lies in RF band 0, and its
                // first sub-segment is active in a band other than the last one. When the outer
                // conditions hold, a segment outside RF band 0 clears the flag; in every other
                // case the flag keeps its previous value.
                if (m_RFPreselector != null 
                    && m_RFPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected
                    && segment.RFPreselectorSegments.Count > 0)
                {

                    RFPreselectorSegment tempRfPreseSegment = segment.RFPreselectorSegments[0] as RFPreselectorSegment;
                    if (tempRfPreseSegment.Band != rfpreselBand
                        && currentBand == MixFreqBandRouteSelectEnum.RFBand0
                        && tempRfPreseSegment.RFPreselectorActive == true)
                    {
                        isRfBand = true;
                        rfpreselBand = tempRfPreseSegment.Band;
                    }
                    else
                    {
                        if(currentBand != MixFreqBandRouteSelectEnum.RFBand0)
                        {
                            isRfBand = false;
                        }
                    }
                }

                // Work is done once per run of segments in the same band: bands RFBand0, RFBand0,
                // UWBand1 compute for segments 0 and 2. A band that reappears after another is
                // computed again and overwrites its slot, and while isRfBand is set every segment
                // is computed.
                if (segBand != currentBand || isRfBand == true)
                {
                    segBand = currentBand;

                    if (CompensationState)
                    {

                        // Flatness loss adds the segment's minimum flatness loss and its
                        // temperature compensation, each only when the frequency response
                        // compensator enables it; with no compensator bound it is 0.
                        if (m_freqRespComp == null)
                            flatnessLoss = 0.0;
                        else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss + segment.FlatnessTempComp;
                        else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss;
                        else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.FlatnessTempComp;
                        else
                            flatnessLoss = 0.0;

                        if (isRfBand == true)
                        {

                            // In preselector bands the preamp state comes from the live
                            // preselector and the gain from GetRFPreselSystemGainInDBPerPath with
                            // that band's filter deltas.
                            if (m_RFPreselector.RFPreselPreampState)
                            {
                                preamp = true;
                            }
                            else
                            {
                                preamp = false;
                            }
                            systemGain = GetRFPreselSystemGainInDBPerPath(preamp, eAtten, rfpreselBand, m_IFType);
                        }
                        else
                        {

                            // For other segments the segment's preamp mode decides, and only
                            // Bypass means off.
                            if (segment.PreAmpModeSetting == AciVarcapAclip.VsHcCtlPreampPath.Bypass)
                            {
                                preamp = false;
                            }
                            else
                            {
                                preamp = true;
                            }
                            // The caller's preselector and low-band switch flags apply to every
                            // segment in the list.
                            systemGain = GetSystemGainInDBPerPath(segBand, preselector, preamp, eAtten,
                                                                lowBandSwitchOff,
                                                                m_IFType, isDualAcquisition);
                        }

                        // Headroom is looked up by mixing band, including for preselector bands.
                        clippingHeadroom = GetClippingHeadroomPerPathInDB(segBand);

                        autogainValue = 0.0;
                        // The e-atten error is the setting minus its measured loss, e.g. 6 - 6.1 =
                        // -0.1 dB, and it stays 0 outside RF band 0 or when no table exists.
                        if (isRfBand == true && m_rfpMeasuredElecAttenValueInDB != null)
                        {
                            autogainValue = eAttenValue - m_rfpMeasuredElecAttenValueInDB[eAttenValue];
                        }
                        else if (segBand == MixFreqBandRouteSelectEnum.RFBand0 && m_measuredElecAttenValueInDB != null)
                        {
                            autogainValue = eAttenValue - m_measuredElecAttenValueInDB[eAttenValue / (int)m_ElecAttenuator.StepValueInDB];
                        }
                        //depending on the AIF path - this call will change.
                        aifAttenuator = systemGain + clippingHeadroom + autogainValue - flatnessLoss;

                        m_HashIndex.Remove(0, m_HashIndex.Length);
                        m_HashIndex.Append(segBand);
                        if (preamp == true)
                        {
                            m_HashIndex.Append("PA1");
                        }
                        if (eAtten == true)
                        {
                            m_HashIndex.Append("EA1");
                        }

                        // Worked example: system gain 12, headroom 3, e-atten error -0.1, flatness
                        // 1 and offset 0.5 give 14.4 dB before the IF gain adjust.
                        aifAttenuator += Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);

                        double systemGainAdjust = 0;
                        // The IF route's IFGainAdjust is subtracted last; a missing wideband route
                        // leaves the adjustment at 0.
                        switch (m_IFType)
                        {
                            case IFTypes.Wideband10Hz:

                                if (m_WBAifSignalRoute != null)
                                {
                                    systemGainAdjust = m_WBAifSignalRoute.IFGainAdjust;
                                }

                                break;

                            case IFTypes.TinySA40MHz:

                                systemGainAdjust = m_Dif40SignalRoute.IFGainAdjust;
                                break;

                            case IFTypes.SuperWideband50Hz: 

                            case IFTypes.Normal:

                            default:

                                systemGainAdjust = m_AifSignalRoute.IFGainAdjust;
                                break;
                        }

                        aifAttenuator -= systemGainAdjust;

                        // Clamping keeps the value settable: with a range of 0 to 30 dB, 14.4
                        // stays 14.4 while 35 becomes 30.
                        if (aifAttenuator < AifAttenMinValueInDB)
                        {
                            aifAttenuator = AifAttenMinValueInDB;
                        }
                        else if (aifAttenuator > AifAttenMaxValueInDB)
                        {
                            aifAttenuator = AifAttenMaxValueInDB;
                        }

                        // Preselector bands fill the preselector table by band lock value; all
                        // other bands fill the mixing-band table.
                        if (isRfBand == true)
                        {
                            m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand] = aifAttenuator;
                        }
                        else
                        {
                            m_calculatedAifAttenValueInDBPerPath[(int)segBand] = aifAttenuator;
                        }
                    }
                    else
                    {
                        // With compensation off, every band that starts a run gets the reference
                        // attenuation of the current IF type.
                        if (isRfBand == true)
                        {
                            m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand] = refAifAttenValueInDB;
                        }
                        else
                        {
                            m_calculatedAifAttenValueInDBPerPath[(int)segBand] = refAifAttenValueInDB;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes per-band attenuation like ComputeAifAttenForAllSegments, into fresh arrays, for
        /// a proposed IF type and switch state, leaving the stored tables and hardware untouched.
        /// Flatness here always includes both the minimum loss and the temperature compensation, no
        /// IFGainAdjust is subtracted and the compensation state is not read. It returns the
        /// preselector array when the last segment processed was a preselector band, otherwise the
        /// mixing-band array.
        /// </summary>
        public override double[] PreviewAifAttenForAllSegments(
                                                        SweepSegmentInfo[] segments, bool preselector, bool eAtten,
                                                            int eAttenValue, bool lowNoisePath, IFTypes ifType,
                                                            bool useRfPreselector, bool isDualAcquisition)
        {
            int i;
            // Fresh arrays of the same sizes as the stored tables; bands that no segment reaches
            // stay 0.
            double[] netAtten = new double[26];
            double[] rfpNetAtten = new double[RFPreselector.FiltersBandRouteOptions.Length];

            MixFreqBandRouteSelectEnum segBand = MixFreqBandRouteSelectEnum.InvalidBand;
            bool isRfBand = false;
            bool preamp = false;
            double flatnessLoss;
            double clippingHeadroom;
            double systemGain;
            double autogainValue;
            double aifAttenuator;
            RFPresel_BandLockEnum rfpreselBand = (RFPresel_BandLockEnum)(-1);

            double AifAttenMaxValueInDB;
            double AifAttenMinValueInDB;
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    AifAttenMaxValueInDB = m_WBAifVarAtten.MaxValueInDB;
                    AifAttenMinValueInDB = m_WBAifVarAtten.MinValueInDB;
                    break;
                case IFTypes.TinySA40MHz:
                    AifAttenMaxValueInDB = m_Dif40AifVarAttenuator.MaxValueInDB;
                    AifAttenMinValueInDB = m_Dif40AifVarAttenuator.MinValueInDB;
                    break;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    AifAttenMaxValueInDB = m_AifVarAttenuator.MaxValueInDB;
                    AifAttenMinValueInDB = m_AifVarAttenuator.MinValueInDB;
                    break;
            }

            for (i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo segment = segments[i];
                MixFreqBandRouteSelectEnum currentBand = segment.MixFreqBandRoute;

                // Preselector bands are considered only when useRfPreselector is set, and the
                // preamp state then comes from the sub-segment's own preamp mode rather than from
                // the live preselector.
                if (m_RFPreselector != null && segment.RFPreselectorSegments.Count > 0)
                {
                    if (useRfPreselector == true)
                    {
                        RFPreselectorSegment tempSegment = segment.RFPreselectorSegments[0] as RFPreselectorSegment;
                        if (tempSegment.Band != rfpreselBand
                            && currentBand == MixFreqBandRouteSelectEnum.RFBand0
                            && tempSegment.RFPreselectorActive == true)
                        {
                            isRfBand = true;
                            rfpreselBand = tempSegment.Band;
                            if (tempSegment.RFPreselPreampMode)
                            {
                                preamp = true;
                            }
                            else
                            {
                                preamp = false;
                            }
                        }
                        else
                        {
                            if (currentBand != MixFreqBandRouteSelectEnum.RFBand0)
                            {
                                isRfBand = false;
                            }
                        }
                    }
                }

                if (isRfBand == false)
                {
                    if (useRfPreselector == true)
                        return rfpNetAtten;
                }

                //Only doing this for the first case - the others will just use the first computation...
                if (segBand != currentBand || isRfBand == true)
                {
                    segBand = currentBand;

                    // Unlike the stored computation, both flatness terms are counted whatever the
                    // compensator settings.
                    flatnessLoss = segment.MinFlatnessLoss + segment.FlatnessTempComp;

                    if (isRfBand == true)
                    {
                        systemGain = GetRFPreselSystemGainInDBPerPath(preamp, eAtten, rfpreselBand, ifType);
                    }
                    else
                    {
                        if (segment.PreAmpModeSetting == AciVarcapAclip.VsHcCtlPreampPath.Bypass)
                        {
                            preamp = false;
                        }
                        else
                        {
                            preamp = true;
                        }
                        systemGain = GetSystemGainInDBPerPath(segBand, preselector, preamp, eAtten,
                                                                lowNoisePath, ifType, isDualAcquisition);
                    }

                    clippingHeadroom = GetClippingHeadroomPerPathInDB(segBand);

                    autogainValue = 0.0;

                    if (isRfBand == true && m_rfpMeasuredElecAttenValueInDB != null)
                    {
                        autogainValue = eAttenValue - m_rfpMeasuredElecAttenValueInDB[eAttenValue];
                    }
                    else if (segBand == MixFreqBandRouteSelectEnum.RFBand0 && m_measuredElecAttenValueInDB != null)
                    {
                        autogainValue = eAttenValue - m_measuredElecAttenValueInDB[eAttenValue / (int)m_ElecAttenuator.StepValueInDB];
                    }

                    //depending on the AIF path - this call will change.
                    aifAttenuator = systemGain + clippingHeadroom + autogainValue - flatnessLoss;

                    m_HashIndex.Remove(0, m_HashIndex.Length);
                    m_HashIndex.Append(segBand);
                    if (preamp == true)
                    {
                        m_HashIndex.Append("PA1");
                    }
                    if (eAtten == true)
                    {
                        m_HashIndex.Append("EA1");
                    }

                    // The same offset key rules as in ComputeAifAttenForAllSegments apply; an
                    // unknown key adds 0.
                    aifAttenuator += Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);

                    if (aifAttenuator < AifAttenMinValueInDB)
                    {
                        aifAttenuator = AifAttenMinValueInDB;
                    }
                    else if (aifAttenuator > AifAttenMaxValueInDB)
                    {
                        aifAttenuator = AifAttenMaxValueInDB;
                    }

                    if (isRfBand == true)
                    {
                        rfpNetAtten[(int)rfpreselBand] = aifAttenuator;
                    }
                    else
                    {
                        netAtten[(int)segBand] = aifAttenuator;
                    }


                }

            }

            if (isRfBand == true)
            {
                return rfpNetAtten;
            }
            else
            {
                return netAtten;
            }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so callers see later recomputations
        /// and any write they make lands in the table.
        /// </summary>
        public override double[] GetCalculatedAifAttenForAllSegments()
        {
            return m_calculatedAifAttenValueInDBPerPath;
        }

        /// <summary>
        /// Also the live array, allocated only when both a front-end route and an RF preselector
        /// were bound.
        /// </summary>
        public override double[] GetRFPreselCalculatedAifAttenForAllSegments()
        {
            return m_rfpCalculatedAifAttenValueInDBPerPath;
        }

        /// <summary>
        /// Casting to uint turns any negative enum value into a large number, so it fails the bound
        /// check like an index past the list, and 0 dB is returned.
        /// </summary>
        public override double GetClippingHeadroomPerPathInDB(MixFreqBandRouteSelectEnum arg)
        {
            uint area = ((uint)arg);
            double retValue = 0;
            if (m_clippingHeadroomInDB != null && area < m_clippingHeadroomInDB.Count)
            {
                retValue = m_clippingHeadroomInDB[(int)area];
            }
            return retValue;
        }

        /// <summary>
        /// Get the temperature of the system gain for the given band and array of settings.
        /// </summary>
        /// <param name="band">band the system is set to.</param>
        /// <param name="preamp"> Preamp.</param>
        /// <param name="eatten"> Electronic attenuator.</param>
        public override double GetTemperatureOfSystemGain(MixFreqBandRouteSelectEnum band,
            bool preamp, bool eatten, bool preselector, bool preselectorAbsent, bool lowNoisePath)
        {
            // Follows the path choice of GetSystemGainInDBPerPath to report the alignment
            // temperature of the chosen gain, treating a missing preselector like the preselected
            // route. The e-atten flag counts only in RF band 0.
            double tempOfSystGainAlignement = 0;

            if (band == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (preamp == true)
                {
                    tempOfSystGainAlignement = m_tempLowBandPreampSystGainInC;
                }
                else if (eatten == true)
                {
                    tempOfSystGainAlignement = m_tempLowBandEAttenSystGainInC;
                }
                else
                {
                    tempOfSystGainAlignement = m_tempLowBandNominalSystGainInC;
                }
            }
            else
            {
                if (preamp == true)
                {
                    if (preselector || preselectorAbsent /*hasPreselector() is FALSE*/)
                    {
                        tempOfSystGainAlignement = m_tempHighBandPreampSystGainInC;
                    }
                    else
                    {
                        tempOfSystGainAlignement = m_tempHighBandPreampPreselBypassSystGainInC;
                    }
                }
                else
                {
                    if (preselector || preselectorAbsent /*hasPreselector() is FALSE*/)
                    {
                        // Low Noise Mode>3GHz HighBandNominal
                        if (lowNoisePath == false)
                        {
                            tempOfSystGainAlignement = m_tempHighBandNominalSystGainInC;
                        }
                        else
                        {
                            tempOfSystGainAlignement = m_tempLowNoiseHighBandNominalGainInC;
                        }
                    }
                    else
                    {
                        // With the preselector bypassed, only the normal path has a temperature;
                        // the low-noise case returns 0.
                        if (lowNoisePath == false)
                        {
                            tempOfSystGainAlignement = m_tempHighBandPreselBypassSystGainInC;
                        }
                    }
                }
            }

            return tempOfSystGainAlignement;
        }

        /// <summary>
        /// The RF preselector has two alignment temperatures, one for e-atten on and one for every
        /// other state.
        /// </summary>
        public override double GetRFPreselTemperatureOfSystemGain(bool eAtten)
        {
            double tempOfSystGainAlignement = 0;

            if (eAtten == true)
            {
                tempOfSystGainAlignement = m_rfpTempLowBandEAttenSystGainInC;
            }
            else
            {
                tempOfSystGainAlignement = m_rfpTempLowBandNominalSystGainInC;
            }

            return tempOfSystGainAlignement;
        }

        /// <summary>
        /// Keys are "DateTime" or the band-path keys written by Init and the slope handler; an
        /// unknown key or a null hashIndex gives 0.
        /// </summary>
        public override double GetSystemGainTemperatureSlope(String hashIndex)
        {
            double retValue = 0;
            if (m_SystemGainTempSlopeHT != null && hashIndex != null)
            {
                retValue = Convert.ToDouble(m_SystemGainTempSlopeHT[hashIndex]);
            }
            return retValue;
        }

        /// <summary>
        /// The PAA table stays empty unless Init found an EconomyPAACompensator, in which case
        /// every lookup returns 0.
        /// </summary>
        public override double GetSystemGainTemperatureSlopePAA(string hashIndex)
        {
            double retValue = 0;
            if (m_SystemGainTempSlopePAAHT != null && hashIndex != null)
            {
                retValue = Convert.ToDouble(m_SystemGainTempSlopePAAHT[hashIndex]);
            }
            return retValue;
        }

        /// <summary>
        /// Gets the RF preselector slope accoring to the given band key from hashtable.
        /// </summary>
        /// <param name="hashIndex">The band key.</param>
        /// <returns></returns>
        public override double GetRFPreselSystemGainTemperatureSlope(String hashIndex)
        {
            // Keys are built by BuildRFPreselInputPathHashKey in
            // RFPreselSystemGainTempSlopeRowChanged; a key with no row gives 0.
            double retValue = 0;
            if (m_RFPreselSystemGainTempSlopeHT != null && hashIndex != null)
            {
                retValue = Convert.ToDouble(m_RFPreselSystemGainTempSlopeHT[hashIndex]);
            }
            return retValue;
        }
        /// <summary>
        /// Gets the RF preselector bypassRf2 slope accoring to the given band key from hashtable.
        /// </summary>
        /// <param name="hashIndex">The band key.</param>
        /// <returns></returns>
        public override double GetRFPreselBypassRf2SystemGainTemperatureSlope(String hashIndex)
        {
            // Unlike the preselected slope table, this one is keyed by the plain band-path key and
            // also holds row 0 under "DateTime".
            double retValue = 0;
            if (m_RFPreselBypassRf2SystemGainTempSlopeHT != null && hashIndex != null)
            {
                retValue = Convert.ToDouble(m_RFPreselBypassRf2SystemGainTempSlopeHT[hashIndex]);
            }
            return retValue;
        }

        /// <summary>
        /// Gets the Aif varCap step gain state(0 or 1) 
        /// </summary>
        public override int GetAifStepGainState()
        {
            // Reports the step-gain switch as 1 or 0; requires a bound IF route.
            if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Gets the ADC dither level fraction(F:FullFrequencyRange , W:6MHz Dither Mode) in dB according to the given ADCDitherMode
        /// </summary>
        /// <param name="dither">Dither mode</param>
        /// <returns>Double value of the dither level fration in dB</returns>
        public override double GetDitherLevelFractionInDB(ADCDitherMode dither)
        {
            // Returns the dither object's preview value for the given mode, or 0 without dither
            // hardware.
            double retValue = 0.0;
            if (m_AdcDither != null)
            {
                retValue = m_AdcDither.PreviewDitherLevelFractionInDB(dither);
            }
            return retValue;
        }
        /// <summary>
        /// Gets the system gain in DB per path.
        /// </summary>
        /// <param name="preamp">if set to <c>true</c> [preamp on].</param>
        /// <param name="eAtten">if set to <c>true</c> [E.Atten on].</param>
        /// <param name="rfpreselBand">The rfpresel band.</param>
        /// <param name="ifType">Type of the if.</param>
        /// <returns></returns>
        public override double GetRFPreselSystemGainInDBPerPath(bool preamp, bool eAtten,
                                         RFPresel_BandLockEnum rfpreselBand, IFTypes ifType)
        {
            // Adds the preselector band's filter delta to a low-band base gain: preamp uses the P1
            // delta on the nominal gain, e-atten the e-atten P0 delta on the e-atten gain, and
            // otherwise the P0 delta on the nominal gain. Deltas are found by the band's enum name
            // and count as 0 when missing, e.g. nominal 12 dB with a P0 delta of -0.4 gives 11.6
            // dB.
            double sysGainInDB = 0;
            double rfpreselDelta = 0;

            // The conditions below are looking for the following settings:
            // 1 = 0.0001 - 3.0 GHz  Preamp On      * Defined by Preamp path
            // 2 = 0.0001 - 3.0 GHz  Preamp Off     * Defined by Nominal path
            // 3 = 0.0001 - 3.0 GHz  Electronic Atten. On   * Defined by E-Atten path

            if (preamp == true)
            {
                rfpreselDelta = Convert.ToDouble(m_RFPFilterDeltaP1Ht[rfpreselBand.ToString()]);
                sysGainInDB = RFPreselLowBandNominalSystemGainInDB(ifType) + rfpreselDelta;
            }
            else if (eAtten == true)
            {
                rfpreselDelta = Convert.ToDouble(m_RFPFilterDeltaEAttenP0Ht[rfpreselBand.ToString()]);
                sysGainInDB = RFPreselLowBandElecAttenSystemGainInDB + rfpreselDelta;
            }
            else
            {
                rfpreselDelta = Convert.ToDouble(m_RFPFilterDeltaP0Ht[rfpreselBand.ToString()]);
                sysGainInDB = RFPreselLowBandNominalSystemGainInDB(ifType) + rfpreselDelta;
            }
            return sysGainInDB;
        }
        #endregion

        #region COMMON INTERFACE METHODS
        /// <summary>
        /// Clamps to the e-atten range, truncating the limits to int: with 0 to 30 dB, 35 returns
        /// 30 and -2 returns 0. Without an e-atten the value passes through unchanged.
        /// </summary>
        public override int LimitEAtten(int eAtten)
        {
            if (m_ElecAttenuator != null)
            {
                if (eAtten < m_ElecAttenuator.MinValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MinValueInDB;
                }
                else if (eAtten > m_ElecAttenuator.MaxValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MaxValueInDB;
                }
            }
            return eAtten;
        }

        /// <summary>
        /// Same clamp for the mech attenuator: with 0 to 70 dB, 75 returns 70.
        /// </summary>
        public override int LimitMAtten(int mAtten)
        {
            if (m_MechAttenuator != null)
            {
                if (mAtten < m_MechAttenuator.MinValueInDB)
                {
                    mAtten = (int)m_MechAttenuator.MinValueInDB;
                }
                else if (mAtten > m_MechAttenuator.MaxValueInDB)
                {
                    mAtten = (int)m_MechAttenuator.MaxValueInDB;
                }
            }
            return mAtten;
        }

        /// <summary>
        /// Writes the reference attenuation into each IF attenuator that exists: the wideband
        /// route, the Dif40 route and the main IF attenuator. Called when compensation is switched
        /// off, so the hardware matches the reference values that GetIFGainInDB then assumes.
        /// </summary>
        public override void SetAIFReferenceState()
        {
            if (m_WBAifSignalRoute != null)
            {
                m_WBAifSignalRoute.AifVarAttenInDB = ReferenceWBAifAttenValueInDB;
            }

            if (m_Dif40SignalRoute != null)
            {
                m_Dif40SignalRoute.AifVarAttenInDB = ReferenceDif40AifAttenValueInDB;
            }

            if (m_AifVarAttenuator != null)
           {
                m_AifVarAttenuator.CurrentValueInDB = ReferenceAifAttenValueInDB;
            }
        }

        /// <summary>
        /// For Aif140 the table filled from Aif140AttenMeasuredAttenuation rows is indexed by the
        /// whole-dB setting and returns 0 past its end. For Aif255 the measured file is read live
        /// at setting + 1, past row 0: Aif255AttenMeasuredAttenuation for single acquisition and
        /// Aif500AttenMeasuredAttenuation for dual. Other routes return 0.
        /// </summary>
        public override double GetMeasuredWBAifAttenValueInDB(int attenValue, bool isDualAcquisition)
        {
            double retVal = 0;
            //AIF140
            if (m_WBAifSignalRoute is Aif140SignalRoute)
            {
                if (m_measuredWBAifAttenValueInDB != null)
                {
                    if (attenValue < m_measuredWBAifAttenValueInDB.Count)
                        retVal = m_measuredWBAifAttenValueInDB[attenValue];
                }
            }
            //Morpheus
            else if (m_WBAifSignalRoute is Aif255SignalRoute && isDualAcquisition == false)
            {
                if (m_Aif255AttenMeasuredAttenuationCalFile != null)
                {
                    // Rows start at 1, so a 10 dB setting reads row 11.
                    int attenIndex = attenValue + 1;
                    retVal = m_Aif255AttenMeasuredAttenuationCalFile[attenIndex];
                }
            }
            else if (m_WBAifSignalRoute is Aif255SignalRoute)
            {
                //Dual acquisition
                if (isDualAcquisition && m_Aif500AttenMeasuredAttenuationCalFile != null)
                {
                    int attenIndex = attenValue + 1;
                    retVal = m_Aif500AttenMeasuredAttenuationCalFile[attenIndex];
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks up the exact attenuator setting that Dif40AttenMeasuredAttenuationRowChanged
        /// derived from the row index; a setting with no row returns 0.
        /// </summary>
        public override double GetMeasuredDif40AifAttenValueInDB(double attenValue)
        {
            double retVal = 0;
            if (m_measuredDif40AifAttenValueInDB != null && m_measuredDif40AifAttenValueInDB.ContainsKey(attenValue))
            {
                retVal = m_measuredDif40AifAttenValueInDB[attenValue];
            }
            return retVal;
        }

        /// <summary>
        /// For the main IF types this returns how far the AifPathGains value has moved since the
        /// selected path's gain row was stored: with 0.3 dB now and 0.1 dB stored, it returns 0.2
        /// dB. Wideband10Hz and TinySA40MHz log a critical trace and return 0.
        /// </summary>
        public override double GetCurrentAifRefPathGainDelta()
        {
            if (m_IFType == IFTypes.Normal || m_IFType == IFTypes.SuperWideband50Hz || m_IFType == IFTypes.TinySA45MHz)
            {
                return m_CurrentAifPathGainDelta.Value - m_CurrentSysGainAifPathGainDelta;
            }
            else if(m_IFType == IFTypes.Wideband10Hz || m_IFType == IFTypes.TinySA40MHz)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "WB IF gain error has not been worked out yet.  Please revisit the SAGainCompensator.");
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Reads the offset stored from slope row 4 × band + 1, so band value 2 reads row 9's
        /// slope. Only enum values 0 to 10 have a slot.
        /// </summary>
        public override double GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum band)
        {
            return m_tcOffsetBxNorm[(int)band];
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Microwave preamp gain that GetFEGainInDB adds for the Preamp route; it is 0 here and
        /// derived classes may override it.
        /// </summary>
        protected virtual double GetPreampGain()
        {
            return 0;
        }
        #endregion

        #region Protected Methods Observer of CalFile Rows

        /// <summary>
        /// Rows by IF chain: 1 main IF, 2 MBIF, 3 WBIF, 4 dual WBIF. Only the main-IF row also
        /// snapshots the AifPathGains value for GetCurrentAifRefPathGainDelta.
        /// </summary>
        protected void LowBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double lbNomSystGainInDB = e.Value;

            // Row 0 and below are dropped before the switch, and rows without a case are ignored.
            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_lowBandNominalSystGainInDB = lbNomSystGainInDB;
                        m_LowBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_MBIF_LowBandNominalSystemGainInDB = lbNomSystGainInDB;
                        break;
                    }
                case 3:
                    {
                        m_WBIF_LowBandNominalSystemGainInDB = lbNomSystGainInDB;
                        break;
                    }
                case 4:
                    {
                        m_DualWBIF_LowBandNominalSystemGainInDB = lbNomSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rows 1 and 2 are the main-IF preamp and e-atten gains, each with a path-gain snapshot; 3
        /// and 4 are the MBIF pair, 5 and 6 the WBIF pair, and 7 and 8 the dual-WBIF pair.
        /// </summary>
        protected void LowBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double lbAltSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_lowBandPreampSystGainInDB = lbAltSystGainInDB;
                        m_LowBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_lowBandEAttenSystGainInDB = lbAltSystGainInDB;
                        m_EAttenSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 3:
                    {
                        m_MBIF_LowBandPreampSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                case 4:
                    {
                        m_MBIF_LowBandElecAttenSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                case 5:
                    {
                        m_WBIF_LowBandPreampSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                case 6:
                    {
                        m_WBIF_LowBandElecAttenSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                case 7:
                    {
                        m_DualWBIF_LowBandPreampSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                case 8:
                    {
                        m_DualWBIF_LowBandElecAttenSystemGainInDB = lbAltSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Only row 1 is used: the main-IF high band nominal gain and its snapshot. Per-IF high
        /// band nominal gains come from HighBandNominalPathAlignedSystemGain when
        /// AlignHighBandPaths is set.
        /// </summary>
        protected void HighBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double hbNomSystGainInDB = e.Value;
            if (index != 1)
            {
                return;
            }
            m_highBandNominalSystGainInDB = hbNomSystGainInDB;
            m_HighBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
        }


        /// <summary>
        /// Rows 1 and 2 set the main-IF high band preamp and preselector-bypass gains with
        /// snapshots. Init subscribes this only when high-band paths are not aligned.
        /// </summary>
        protected void HighBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double hbAltSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_highBandPreampSystGainInDB = hbAltSystGainInDB;
                        m_HighBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_highBandPreselBypassSystGainInDB = hbAltSystGainInDB;
                        m_HighBandPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rows 1 to 4 set the ECal gain for each IF chain, with a snapshot for row 1 only.
        /// SetupSystemGain uses these whenever the ECal route is selected.
        /// </summary>
        protected void ECalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double eCalSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_eCalSystGainInDB = eCalSystGainInDB;
                        m_ECalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_MBIF_EcalSystemGainInDB = eCalSystGainInDB;
                        break;
                    }
                case 3:
                    {
                        m_WBIF_EcalSystemGainInDB = eCalSystGainInDB;
                        break;
                    }
                case 4:
                    {
                        m_DualWBIF_EcalSystemGainInDB = eCalSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Row n stores the headroom for list slot n - 1, which GetClippingHeadroomPerPathInDB
        /// reads by band enum value. An existing slot is overwritten and a new one appended.
        /// </summary>
        protected void ClippingHeadroomRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int areaIndex = e.Index;
            if (areaIndex <= 0)
            {
                return;
            }
            if (m_clippingHeadroomInDB != null)
            {
                --areaIndex;
                double clippingHeadroom = e.Value;

                if (areaIndex < m_clippingHeadroomInDB.Count)
                {
                    m_clippingHeadroomInDB[areaIndex] = clippingHeadroom;
                }
                else
                {
                    // Insert at Count appends, but past Count List.Insert throws, so new rows must
                    // arrive in ascending order without gaps.
                    m_clippingHeadroomInDB.Insert(areaIndex, clippingHeadroom);
                }
            }
        }

        /// <summary>
        /// Only row 3 matters; it replaces the reference IF attenuation that is used when
        /// compensation is off.
        /// </summary>
        protected void ThirdConvAlignToolsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == 3)
            {
                double refAifAttenValueInDB = e.Value;
                m_ReferenceAifAttenValueInDB = refAifAttenValueInDB;
            }
        }

        /// <summary>
        /// Row n fills slot n - 1 with the measured loss, overwriting existing slots and appending
        /// new ones in order, with no gaps. Rows are dropped when no e-atten was bound.
        /// </summary>
        protected void ElecAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }
            if (m_measuredElecAttenValueInDB != null)
            {
                --attenValueIndex;
                double measuredAttenValueInDB = e.Value;

                if (attenValueIndex < m_measuredElecAttenValueInDB.Count)
                {
                    m_measuredElecAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_measuredElecAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Works like the e-atten handler but diverts one row to the AC-path value, which is stored
        /// even when no mech table exists.
        /// </summary>
        protected void MechAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }
            --attenValueIndex;
            double measuredAttenValueInDB = e.Value;
            // Row 37 of the file, index 36 after the shift, is the AC-path measurement and never
            // enters the per-setting table.
            if (attenValueIndex == 36)
            {
                m_MeasuredMechAttenACPathValueInDB = measuredAttenValueInDB;
            }
            else if (m_measuredMechAttenValueInDB != null)
            {
                if (attenValueIndex < m_measuredMechAttenValueInDB.Count)
                {
                    m_measuredMechAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_measuredMechAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Same row-to-slot rule for the main IF attenuator table, which Bind creates empty.
        /// </summary>
        protected void AifAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;

            if (attenValueIndex <= 0)
            {
                return;
            }
            if (m_measuredAifAttenValueInDB != null)
            {
                --attenValueIndex;
                double measuredAttenValueInDB = e.Value;

                if (attenValueIndex < m_measuredAifAttenValueInDB.Count)
                {
                    m_measuredAifAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_measuredAifAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Aif140 table: row n goes to slot n - 1, which GetMeasuredWBAifAttenValueInDB reads at
        /// the whole-dB setting.
        /// </summary>
        protected void WBAifAttenMeasuredRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }
            if (m_measuredWBAifAttenValueInDB != null)
            {
                --attenValueIndex;
                double measuredAttenValueInDB = e.Value;
                if (attenValueIndex < m_measuredWBAifAttenValueInDB.Count)
                {
                    m_measuredWBAifAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_measuredWBAifAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Row 2 of Aif140AlignTools gives the wideband reference attenuation that
        /// ReferenceWBAifAttenValueInDB returns for Aif140 routes.
        /// </summary>
        protected void WBAifAlignToolsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == 2)
            {
                double refWbAifAtttenValueInDB = e.Value;
                m_ReferenceWBAifAttenValueInDB = refWbAifAtttenValueInDB;
            }
        }

        /// <summary>
        /// Unlike the list tables, this one is keyed by attenuator setting, so rows can arrive in
        /// any order or repeat without an insert error.
        /// </summary>
        protected void Dif40AttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }

            if (m_measuredDif40AifAttenValueInDB != null)
            {
                // The Dif40 attenuator converts the row index to its setting; that setting is the
                // key GetMeasuredDif40AifAttenValueInDB must match exactly.
                double atten = m_Dif40AifVarAttenuator.GetAttenuatorSettingFromIndex(attenValueIndex);
                double measuredAttenValueInDB = e.Value;
                m_measuredDif40AifAttenValueInDB[atten] = measuredAttenValueInDB;
            }
        }

        /// <summary>
        /// Only row 1 is used, as the measured step gain.
        /// </summary>
        protected void AifMeasuredStepGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index != 1)
            {
                return;
            }
            double aifMeasuredStepGainInDB = e.Value;
            m_MeasuredAifStepGainValueInDB = aifMeasuredStepGainInDB;
        }

        /// <summary>
        /// Stores the temperature of the path whose name compares equal to the row key; unknown
        /// names are ignored and leave that path at its default.
        /// </summary>
        protected void TempOfSystemGainRowChanged(object sender, StringIndexedCalFileChangedEventArgs e)
        {
            String strIndex = e.Index;
            double tempOfSystGainAlignement = e.Value;

            if (strIndex.CompareTo("LowBandNominal") == 0)
            {
                m_tempLowBandNominalSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("LowBandPreamp") == 0)
            {
                m_tempLowBandPreampSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("LowBandElecAtten") == 0)
            {
                m_tempLowBandEAttenSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("HighBandNominal") == 0)
            {
                m_tempHighBandNominalSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("HighBandPreamp") == 0)
            {
                m_tempHighBandPreampSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("HighBandPreselectorBypass") == 0)
            {
                m_tempHighBandPreselBypassSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("ECal") == 0)
            {
                m_tempECalSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("LowNoiseHighBandPathNominal") == 0)
            {
                m_tempLowNoiseHighBandNominalGainInC = tempOfSystGainAlignement;
            }
            //RF  Preselector
            else if (strIndex.CompareTo("RFPreselLowBandNominal") == 0)
            {
                m_rfpTempLowBandNominalSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("RFPreselLowBandElecAtten") == 0)
            {
                m_rfpTempLowBandEAttenSystGainInC = tempOfSystGainAlignement;
            }
            else if (strIndex.CompareTo("HighBandPreselBypassPreamp") == 0)
            {
                m_tempHighBandPreampPreselBypassSystGainInC = tempOfSystGainAlignement;
            }
        }

        /// <summary>
        /// Keeps the slope table and offset array in step with later file changes, using the same
        /// key and every-fourth-row rule as Init.
        /// </summary>
        protected void SystemGainTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            string key;
            if (e.Index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(e.Index);

            }
            m_SystemGainTempSlopeHT[key] = e.Value;

            // Row 13, for instance, goes to slot 3; rows above 44 reach only the hashtable.
            if (((e.Index - 1) % 4) == 0 && e.Index <= 44)
                m_tcOffsetBxNorm[((e.Index - 1) / 4)] = e.Value;

        }

        /// <summary>
        /// Same handling for the PAA slope table and its offset array.
        /// </summary>
        protected void SystemGainTemperatureSlopePAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            string key;
            if (e.Index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(e.Index);

            }
            m_SystemGainTempSlopePAAHT[key] = e.Value;

            if (((e.Index - 1) % 4) == 0 && e.Index <= 44)
                m_tcOffsetBxNormPAA[((e.Index - 1) / 4)] = e.Value;

        }

        /// <summary>
        /// Maps rows onto offset keys: row % 5 picks the band (1 RFBand0, 2 UWBand1, 3 UWBand2, 4
        /// UWBand3, 0 UWBand4). E.g. row 7 gives "UWBand1PA1", row 11 "RFBand0EA1" and row 5
        /// "UWBand4".
        /// </summary>
        protected void SystemGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 0) return;

            StringBuilder hashIndex = new StringBuilder();
            double systemValue = e.Value;

            // Rows 6 to 10 are preamp and rows 11 and up e-atten, so rows past 15 reuse the EA1
            // keys; rows 1 to 5 have no suffix.
            bool preamp = index > 5 && index < 11;
            bool eAtten = index > 10;

            switch (index % 5)
            {
                case 0:
                    hashIndex.Append(MixFreqBandRouteSelectEnum.UWBand4);
                    break;
                case 1:
                    hashIndex.Append(MixFreqBandRouteSelectEnum.RFBand0);
                    break;
                case 2:
                    hashIndex.Append(MixFreqBandRouteSelectEnum.UWBand1);
                    break;
                case 3:
                    hashIndex.Append(MixFreqBandRouteSelectEnum.UWBand2);
                    break;
                case 4:
                    hashIndex.Append(MixFreqBandRouteSelectEnum.UWBand3);
                    break;
            }

            if (preamp)
            {
                hashIndex.Append("PA1");
            }
            else if (eAtten)
            {
                hashIndex.Append("EA1");
            }

            // A later row with the same key replaces the earlier value.
            m_SystemGainOffsetHT[hashIndex.ToString()] = systemValue;
        }
        /// <summary>
        /// Row 1 stores the wideband IF path gain delta.
        /// </summary>
        protected void WBAIFPathGainsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index == 1)
            {
                double wbaifpathgainInDB = e.Value;
                m_WBAIFPathGainDelta = wbaifpathgainInDB;
            }
        }

        /// <summary>
        /// Rows 1 to 3 are the MBIF, WBIF and dual-WBIF high band nominal gains; Init subscribes
        /// this only when AlignHighBandPaths is set.
        /// </summary>
        protected void HighBandNominalPathAlignedSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double hbNomSystGainInDB = e.Value;

            if (index <= 0) return;

            switch (index)
            {
                case 1:
                    {
                        m_MBIF_HighBandNominalSystemGainInDB = hbNomSystGainInDB;
                        break;
                    }
                case 2:
                    {
                        m_WBIF_HighBandNominalSystemGainInDB = hbNomSystGainInDB;
                        break;
                    }
                case 3:
                    {
                        m_DualWBIF_HighBandNominalSystemGainInDB = hbNomSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rows 1 to 4 are the main-IF preamp, preselector bypass, low-noise and low-noise
        /// preselector-bypass gains; 5 to 8 the MBIF set; 9 to 12 the WBIF set; 13 to 15 preamp
        /// with preselector bypass for main, MBIF and WBIF; 16 to 18 and 20 dual WBIF. Snapshots
        /// are stored for rows 1, 2, 3 and 13.
        /// </summary>
        protected void HighBandAltPathsAlignedSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double hbAltSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_highBandPreampSystGainInDB = hbAltSystGainInDB;
                        m_HighBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_highBandPreselBypassSystGainInDB = hbAltSystGainInDB;
                        m_HighBandPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 3:
                    {
                        m_lowNoiseHighBandNominal = hbAltSystGainInDB;
                        m_lowNoiseHighBandPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 4:
                    {
                        m_lowNoisePreselBypassHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 5:
                    {
                        m_MBIF_HighBandPreampSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 6:
                    {
                        m_MBIF_HighBandPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 7:
                    {
                        m_MBIF_LowNoiseHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 8:
                    {
                        m_MBIF_LowNoisePreselBypassHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 9:
                    {
                        m_WBIF_HighBandPreampSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 10:
                    {
                        m_WBIF_HighBandPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 11:
                    {
                        m_WBIF_LowNoiseHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 12:
                    {
                        m_WBIF_LowNoisePreselBypassHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 13:
                    {
                        m_highBandPreampPreselBypassSystGainInDB = hbAltSystGainInDB;
                        m_HighBandPreampPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 14:
                    {
                        m_MBIF_HighBandPreampPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 15:
                    {
                        m_WBIF_HighBandPreampPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 16:
                    {
                        m_DualWBIF_HighBandPreampSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 17:
                    {
                        m_DualWBIF_HighBandPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                case 18:
                    {
                        m_DualWBIF_LowNoiseHighBandNominal = hbAltSystGainInDB;
                        break;
                    }
                case 19:
                    {
                        break;
                    }
                case 20:
                    {
                        m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB = hbAltSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rows come in groups: 1 to 3 low-noise mech bypass, 11 to 13 low band preamp, 14 to 16
        /// high band preamp, 21 to 23 low band, 24 to 26 high band, 31 to 33 preamp with
        /// preselector bypass, 41 to 43 preselector bypass. Each group runs main IF, MBIF, WBIF,
        /// and only the main-IF row stores a snapshot. Other rows, including 0, fall to default.
        /// </summary>
        protected void BypassPathSystemGainsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double bypassPathSystemGainsInDB = e.Value;

            switch (index)
            {
                case 1:
                    {
                        m_lowNoiseMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        m_lowNoiseMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_MBIF_lowNoiseMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 3:
                    {
                        m_WBIF_lowNoiseMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 11:
                    {
                        m_lowBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        m_lowBandMechAttenBypassPreampPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 12:
                    {
                        m_MBIF_lowBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 13:
                    {
                        m_WBIF_lowBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 14:
                    {
                        m_highBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        m_highBandMechAttenBypassPreampPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 15:
                    {
                        m_MBIF_highBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 16:
                    {
                        m_WBIF_highBandMechAttenBypassPreampSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 21:
                    {
                        m_lowBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        m_lowBandMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 22:
                    {
                        m_MBIF_lowBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 23:
                    {
                        m_WBIF_lowBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 24:
                    {
                        m_highBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        m_highBandMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 25:
                    {
                        m_MBIF_highBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 26:
                    {
                        m_WBIF_highBandMechAttenBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 31:
                    {
                        m_highBandMechAttenBypassPreampPreselBypassSystGain = bypassPathSystemGainsInDB;
                        m_highBandMechAttenBypassPreampPreselBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 32:
                    {
                        m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 33:
                    {
                        m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 41:
                    {
                        m_highBandMechAttenBypassPreselBypassSystemGain = bypassPathSystemGainsInDB;
                        m_highBandMechAttenBypassPreselBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 42:
                    {
                        m_MBIF_highBandMechAttenBypassPreselBypassSystemGain = bypassPathSystemGainsInDB;
                        break;
                    }
                case 43:
                    {
                        m_WBIF_highBandMechAttenBypassPreselBypassSystemGain = bypassPathSystemGainsInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Rows 1 to 3 set the RF preselector nominal gain for the main, MBIF and WBIF chains. Row
        /// 1 writes the same snapshot field as row 1 of LowBandNominalPathSystemGain, so whichever
        /// arrives last sets it.
        /// </summary>
        protected void RFPreselLowBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double lbNomSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }
            switch (index)
            {
                case 1:
                    {
                        m_rfpreselLowBandNominalSystGainInDB = lbNomSystGainInDB;
                        m_LowBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                        break;
                    }
                case 2:
                    {
                        m_MBIF_rfpreselLowBandNominalSystGainInDB = lbNomSystGainInDB;
                        break;
                    }
                case 3:
                    {
                        m_WBIF_rfpreselLowBandNominalSystGainInDB = lbNomSystGainInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Any positive row sets the preselector e-atten gain and the e-atten snapshot, which it
        /// shares with row 2 of LowBandAltPathsSystemGain; later rows overwrite earlier ones.
        /// </summary>
        protected void RFPreselLowBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double lbAltSystGainInDB = e.Value;

            if (index <= 0)
            {
                return;
            }

            m_rfpreselLowBandEAttenSystGainInDB = lbAltSystGainInDB;
            m_EAttenSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
        }

        /// <summary>
        /// Same as MechAttenMeasuredAttenuationRowChanged, row 37 AC-path diversion included, but
        /// for the preselector tables.
        /// </summary>
        protected void RFPreselMechAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }
            --attenValueIndex;
            double measuredAttenValueInDB = e.Value;
            if (attenValueIndex == 36)
            {
                m_rfpMeasuredMechAttenACPathValueInDB = measuredAttenValueInDB;
            }
            else if (m_rfpMeasuredMechAttenValueInDB != null)
            {
                if (attenValueIndex < m_rfpMeasuredMechAttenValueInDB.Count)
                {
                    m_rfpMeasuredMechAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_rfpMeasuredMechAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Same row-to-slot rule for the preselector e-atten table, which exists only with both a
        /// preselector and an e-atten.
        /// </summary>
        protected void RFPreselElecAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int attenValueIndex = e.Index;
            if (attenValueIndex <= 0)
            {
                return;
            }
            if (m_rfpMeasuredElecAttenValueInDB != null)
            {
                --attenValueIndex;
                double measuredAttenValueInDB = e.Value;

                if (attenValueIndex < m_rfpMeasuredElecAttenValueInDB.Count)
                {
                    m_rfpMeasuredElecAttenValueInDB[attenValueIndex] = measuredAttenValueInDB;
                }
                else
                {
                    m_rfpMeasuredElecAttenValueInDB.Insert(attenValueIndex, measuredAttenValueInDB);
                }
            }
        }

        /// <summary>
        /// Rows 0 and 1 are skipped, and row n becomes conducted key number n - 2, so row 2 is key
        /// 0. Conducted and radiated handlers write the same P0, e-atten P0 and P1 tables, so a key
        /// built by both keeps the last value.
        /// </summary>
        protected void RFPreselConductedDeltaP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            // Shifting by two makes the first data row map to key index 0.
            index -= 2;
            strKey = BandPathHashKey.GetConductedBandPathKey(index);
            double deltaP0 = e.Value;
            m_RFPFilterDeltaP0Ht[strKey] = deltaP0;
        }

        protected void RFPreselConductedDeltaEAttenP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            index -= 2;
            strKey = BandPathHashKey.GetConductedBandPathKey(index);
            double deltaEAttenP0 = e.Value;
            m_RFPFilterDeltaEAttenP0Ht[strKey] = deltaEAttenP0;
        }

        protected void RFPreselConductedDeltaP1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            index -= 2;
            strKey = BandPathHashKey.GetConductedBandPathKey(index);
            double deltaP1 = e.Value;
            m_RFPFilterDeltaP1Ht[strKey] = deltaP1;
        }

        /// <summary>
        /// Radiated rows use the radiated key builder with the same two-row shift.
        /// </summary>
        protected void RFPreselRadiatedDeltaP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            index -= 2;
            strKey = BandPathHashKey.GetRadiatedBandPathKey(index); 
            double deltaP0 = e.Value;
            m_RFPFilterDeltaP0Ht[strKey] = deltaP0;
        }

        protected void RFPreselRadiatedDeltaEAttenP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            index -= 2;
            strKey = BandPathHashKey.GetRadiatedBandPathKey(index); 
            double deltaEAttenP0 = e.Value;
            m_RFPFilterDeltaEAttenP0Ht[strKey] = deltaEAttenP0;
        }

        protected void RFPreselRadiatedDeltaP1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            String strKey = "DateTime";
            int index = e.Index;

            if (index <= 1)
            {
                return;
            }
            index -= 2;
            strKey = BandPathHashKey.GetRadiatedBandPathKey(index); 
            double deltaP1 = e.Value;
            m_RFPFilterDeltaP1Ht[strKey] = deltaP1;
        }

        /// <summary>
        /// Row 1 is the offset the front-end gain methods subtract while the preselector's second
        /// input is selected.
        /// </summary>
        protected void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == 1)
            {
                double rfpresel2ndInputOffsetInDB = e.Value;
                m_rfpresel2ndInputOffsetInDB = rfpresel2ndInputOffsetInDB;
            }
        }

        /// <summary>
        /// Row 0 is skipped rather than stored; other rows are keyed by
        /// BuildRFPreselInputPathHashKey for GetRFPreselSystemGainTemperatureSlope.
        /// </summary>
        protected void RFPreselSystemGainTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double slopeValue = e.Value;

            if (index == 0)
            {
                return;
            }
            string key = BandPathHashKey.BuildRFPreselInputPathHashKey(index);

            m_RFPreselSystemGainTempSlopeHT[key] = slopeValue;
        }

        /// <summary>
        /// Uses the plain band-path key and stores row 0 under "DateTime".
        /// </summary>
        protected void RFPreselBypassRf2SystemGainTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double slopeValue = e.Value;

            String key;
            if (index == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(index);
            }

            m_RFPreselBypassRf2SystemGainTempSlopeHT[key] = slopeValue;

        }

        /// <summary>
        /// Row 1 sets the main IF attenuation, row 5 the MBIF one and row 13 the XWBIF one for
        /// external mixing; other rows are ignored.
        /// </summary>
        protected void ExtMixIFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double extMixInDB = e.Value;
            if (index <= 0)
                return;
            switch (index)
            {
                case 1:
                    {
                        m_NBIF_VarAtten = extMixInDB;
                        break;
                    }
                case 5:
                    {
                        m_MBIF_VarAtten = extMixInDB;
                        break;
                    }
                case 13:
                    {
                        m_XWBIF_VarAtten = extMixInDB;
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Row 1 of the 140 file sets the wideband IF attenuation for external mixing.
        /// </summary>
        protected void ExtMix140IFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double extMixInDB = e.Value;
            if (index <= 0)
                return;
            switch (index)
            {
                case 1:
                    {
                        m_WBIF_VarAtten = extMixInDB;
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The gain selectors below share one pattern: Wideband10Hz picks the WBIF or dual-WBIF
        /// field, TinySA40MHz the MBIF field, and every other type the main-IF field.
        /// </summary>
        protected double EcalSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == true)
                    {
                        return m_DualWBIF_EcalSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_EcalSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_EcalSystemGainInDB;
                case IFTypes.Normal:
                case IFTypes.SuperWideband50Hz:
                default:
                    return m_eCalSystGainInDB;
            }
        }

        /// <summary>
        /// Single-acquisition shorthand for the overload above.
        /// </summary>
        protected double EcalSystemGainInDB(IFTypes ifType)
        {
            return EcalSystemGainInDB(ifType, false);
        }

        /// <summary>
        /// Normal, SuperWideband50Hz and any unlisted type share the main-IF value; only
        /// Wideband10Hz reads isDualAcquisition.
        /// </summary>
        protected double LowBandNominalSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    {
                        if (isDualAcquisition == true)
                        {
                            return m_DualWBIF_LowBandNominalSystemGainInDB;
                        }
                        else
                        {
                            return m_WBIF_LowBandNominalSystemGainInDB;
                        }
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_LowBandNominalSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowBandNominalSystGainInDB;
            }
        }

        protected double LowBandNominalSystemGainInDB(IFTypes ifType)
        {
            return LowBandNominalSystemGainInDB(ifType, false);
        }

        protected double LowBandPreampSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == true)
                    {
                        return m_DualWBIF_LowBandPreampSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_LowBandPreampSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_LowBandPreampSystemGainInDB;
                case IFTypes.Normal:
                case IFTypes.SuperWideband50Hz:
                default:
                    return m_lowBandPreampSystGainInDB;
            }
        }
        protected double LowBandPreampSystemGainInDB(IFTypes ifType)
        {
            return LowBandPreampSystemGainInDB(ifType, false);
        }

        protected double LowBandElecAttenSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == true)
                    {
                        return m_DualWBIF_LowBandElecAttenSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_LowBandElecAttenSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_LowBandElecAttenSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowBandEAttenSystGainInDB;
            }
        }

        protected double LowBandElecAttenSystemGainInDB(IFTypes ifType)
        {
            return LowBandElecAttenSystemGainInDB(ifType, false);
        }

        /// <summary>
        /// Read by SetupSystemGain for the preselected, preamp-off high band path.
        /// </summary>
        protected double HighBandNominalSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == false)
                    {
                        return m_WBIF_HighBandNominalSystemGainInDB;
                    }
                    else
                    {
                        return m_DualWBIF_HighBandNominalSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_HighBandNominalSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandNominalSystGainInDB;

            }
        }

        protected double HighBandPreampSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == false)
                    {
                        return m_WBIF_HighBandPreampSystemGainInDB;
                    }
                    else
                    {
                        return m_DualWBIF_HighBandPreampSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_HighBandPreampSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandPreampSystGainInDB;

            }
        }

        protected double HighBandPreselBypassSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == false)
                    {
                        return m_WBIF_HighBandPreselBypassSystemGainInDB;
                    }
                    else
                    {
                        return m_DualWBIF_HighBandPreselBypassSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_HighBandPreselBypassSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandPreselBypassSystGainInDB;
            }
        }

        protected double HighBandPreampPreselBypassSystemGainInDB(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == false)
                    {
                        return m_WBIF_HighBandPreampPreselBypassSystemGainInDB;
                    }
                    else
                    {
                        return m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_HighBandPreampPreselBypassSystemGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandPreampPreselBypassSystGainInDB;
            }
        }


        /// <summary>
        /// Used when only the low-band switch is bypassed, or when the per-path lookup sees the
        /// switch off with preamp off.
        /// </summary>
        protected double LowNoiseHighBandNominal(IFTypes ifType, bool isDualAcquisition)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    if (isDualAcquisition == false)
                    {
                        return m_WBIF_LowNoiseHighBandNominal;
                    }
                    else
                    {
                        return m_DualWBIF_LowNoiseHighBandNominal;
                    }
                case IFTypes.TinySA40MHz:
                    return m_MBIF_LowNoiseHighBandNominal;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowNoiseHighBandNominal;

            }
        }

        /// <summary>
        /// No dual-WBIF value exists for this path, so Wideband10Hz always returns the
        /// single-acquisition value.
        /// </summary>
        protected double LowNoisePreselBypassHighBandNominal(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_LowNoisePreselBypassHighBandNominal;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_LowNoisePreselBypassHighBandNominal;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowNoisePreselBypassHighBandNominal;

            }
        }

        /// <summary>
        /// RF preselector nominal gain by IF chain, with no dual-acquisition variant.
        /// </summary>
        protected double RFPreselLowBandNominalSystemGainInDB(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_rfpreselLowBandNominalSystGainInDB;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_rfpreselLowBandNominalSystGainInDB;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_rfpreselLowBandNominalSystGainInDB;

            }
        }

        /// <summary>
        /// The mech-atten bypass selectors that follow pick among main, MBIF and WBIF values filled
        /// by BypassPathSystemGainsRowChanged; none of them has a dual-acquisition variant.
        /// </summary>
        protected double MechAttenBypassLowBand(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_lowBandMechAttenBypassSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_lowBandMechAttenBypassSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowBandMechAttenBypassSystGain;

            }
        }

        protected double MechAttenBypassHighBand(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_highBandMechAttenBypassSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_highBandMechAttenBypassSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandMechAttenBypassSystGain;

            }
        }

        protected double MechAttenAndLowBandSwitchBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_lowNoiseMechAttenBypassSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_lowNoiseMechAttenBypassSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowNoiseMechAttenBypassSystGain;

            }
        }

        protected double LowBandMechAttenBypassPreamp(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_lowBandMechAttenBypassPreampSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_lowBandMechAttenBypassPreampSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_lowBandMechAttenBypassPreampSystGain;

            }
        }

        protected double HighBandMechAttenBypassPreamp(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_highBandMechAttenBypassPreampSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_highBandMechAttenBypassPreampSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandMechAttenBypassPreampSystGain;

            }
        }

        protected double MechAttenBypassPreselBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_highBandMechAttenBypassPreselBypassSystemGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_highBandMechAttenBypassPreselBypassSystemGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandMechAttenBypassPreselBypassSystemGain;

            }
        }

        protected double MechAttenBypassPreampPreselBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.Wideband10Hz:
                    return m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
                case IFTypes.TinySA40MHz:
                    return m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
                case IFTypes.SuperWideband50Hz:
                case IFTypes.Normal:
                default:
                    return m_highBandMechAttenBypassPreampPreselBypassSystGain;

            }
        }

        /// <summary>
        /// Sets up the system gain, flatness, clipping headroom and IF attenuation for an internally mixed segment.
        /// </summary>
        protected virtual void SetupSweepIntMix(SweepSegmentInfo segment)
        {
            // Applies the values that ComputeAifAttenForAllSegments stored, so that method must
            // have run for the current segment list. It selects the system gain, records flatness
            // loss and headroom for the getters, and with compensation on writes the rounded-up
            // attenuation into the attenuator of the current IF type.
            if (m_FESignalRoute == null)
            {
                return;
            }

            // The system gain is set before anything reads CurrentSystemGainInDB for this segment.
            SetupSystemGain(segment);

            MixFreqBandRouteSelectEnum mixingBand = m_FESignalRoute.MixFreqBandRoute;
            bool useRfPreselector = false;
            RFPresel_BandLockEnum rfpreselBand = (RFPresel_BandLockEnum)(-1);

            // The preselector band comes from the first preselector sub-segment under the same
            // conditions SetupSystemGain uses, and only with compensation on.
            if (m_RFPreselector != null && CompensationState
                && m_RFPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected
                && segment.RFPreselectorSegments.Count > 0)
            {
                useRfPreselector = true;
                RFPreselectorSegment rfPreselSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[0];
                rfpreselBand = rfPreselSegment.Band;
            }

            // Uses the same enabled-corrections rule as ComputeAifAttenForAllSegments, but the sum
            // is only stored for the CurrentFlatnessLossInDB getter.
            m_CurrentFlatnessLossInDB = 0.0;
            if (m_freqRespComp != null)
            {
                if (m_freqRespComp.FlatnessCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.MinFlatnessLoss;
                }
                if (m_freqRespComp.TemperatureCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.FlatnessTempComp;
                }
            }

            // Headroom is looked up by mixing band even when a preselector band is active.
            m_CurrentClippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mixingBand);

            if (CompensationState)
            {
                // Wideband10Hz always uses the mixing-band slot, never the preselector slot.
                if (m_IFType == IFTypes.Wideband10Hz && m_WBAifSignalRoute != null)
                {
                    // Rounding up never sets less attenuation than computed: 14.4 gives 15, while
                    // a whole 14 stays 14.
                    m_WBAifSignalRoute.AifVarAttenInDB = Math.Ceiling(m_calculatedAifAttenValueInDBPerPath[(int)mixingBand]);
                }
                else if (m_IFType == IFTypes.TinySA40MHz && m_Dif40SignalRoute != null)
                {
                    if (useRfPreselector)
                    {
                        m_Dif40SignalRoute.AifVarAttenInDB = Math.Ceiling(m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand]);
                    }
                    else
                    {
                        m_Dif40SignalRoute.AifVarAttenInDB = Math.Ceiling(m_calculatedAifAttenValueInDBPerPath[(int)mixingBand]);
                    }
                }
                else if (m_AifVarAttenuator != null
                    && (m_IFType == IFTypes.Normal || m_IFType == IFTypes.TinySA45MHz
                        || m_IFType == IFTypes.SuperWideband50Hz || m_IFType == IFTypes.None))
                {
                    // The main IF attenuator serves Normal, TinySA45MHz, SuperWideband50Hz and
                    // None; other IF types without a matching route leave the hardware unchanged.
                    if (useRfPreselector)
                    {
                        m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand]);
                    }
                    else
                    {
                        m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(m_calculatedAifAttenValueInDBPerPath[(int)mixingBand]);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the current system gain, its alignment temperature and path gain delta for the current front end routing.
        /// </summary>
        protected virtual void SetupSystemGain(SweepSegmentInfo segment)
        {
            // Chooses the current system gain from the live front-end routing in priority order:
            // ECal first, then the mech-atten and low-band-switch bypass combinations, then band,
            // preamp, e-atten and preselector. Each branch also sets the alignment temperature and
            // the path-gain snapshot, except the RF preselector override, which changes only the
            // gain.
            if (m_FESignalRoute == null)
            {
                return;
            }

            FESignalRoute.PreampRouteSelectEnum preampRoute = m_FESignalRoute.PreampRoute;
            FESignalRoute.ElecAttenRouteSelectEnum elecAttenRoute = m_FESignalRoute.ElecAttenRoute;
            MixFreqBandRouteSelectEnum mixingBand = m_FESignalRoute.MixFreqBandRoute;
            FESignalRoute.ECalRouteSelectEnum eCalRoute = m_FESignalRoute.ECalRoute;
            bool lowBandSwitchBypassed = m_FESignalRoute.LowBandSwitchBypassed;
            bool mechAttenBypassed = m_FESignalRoute.MechAttenBypassed;
            Preselector.PreselectorRouteSelectEnum preselRoute;

            // Without a preselector the high band is treated as preselected.
            if (m_Preselector != null)
            {
                preselRoute = m_Preselector.PreselectorRoute;
            }
            else
            {
                preselRoute = Preselector.PreselectorRouteSelectEnum.Presel;
            }

            m_CurrentSystemGainInDB = 0;

            // ECal wins over every other setting and returns early.
            if (eCalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                m_CurrentSystemGainInDB = EcalSystemGainInDB(m_IFType, m_IsDualAcquisition);
                m_CurrentSystemGainTempInC = m_tempECalSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_ECalSysGainAifPathGainDelta;
                return;
            }

            // Every bypass path uses a fixed 25 °C. The low-band switch alone gives the low-noise
            // high band gain; the mech atten alone branches on band, preselector and preamp; both
            // together give the combined bypass gain.
            if (lowBandSwitchBypassed || mechAttenBypassed)
            {
                if (lowBandSwitchBypassed && !mechAttenBypassed)
                {
                    m_CurrentSystemGainInDB = LowNoiseHighBandNominal(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = 25;
                    m_CurrentSysGainAifPathGainDelta = m_lowNoiseHighBandPathDelta;
                }
                else if (!lowBandSwitchBypassed && mechAttenBypassed)
                {
                    if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        if (preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                        {
                            m_CurrentSystemGainInDB = MechAttenBypassLowBand(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_lowBandMechAttenBypassPathDelta;
                        }
                        else
                        {
                            m_CurrentSystemGainInDB = LowBandMechAttenBypassPreamp(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_lowBandMechAttenBypassPreampPathDelta;
                        }
                    }
                    else if (preselRoute == Preselector.PreselectorRouteSelectEnum.Presel)
                    {
                        if (preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                        {
                            m_CurrentSystemGainInDB = MechAttenBypassHighBand(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPathDelta;
                        }
                        else
                        {
                            m_CurrentSystemGainInDB = HighBandMechAttenBypassPreamp(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreampPathDelta;
                        }
                    }
                    else
                    {
                        if (preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                        {
                            m_CurrentSystemGainInDB = MechAttenBypassPreselBypass(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreselBypassPathDelta;
                        }
                        else
                        {
                            m_CurrentSystemGainInDB = MechAttenBypassPreampPreselBypass(m_IFType);
                            m_CurrentSystemGainTempInC = 25;
                            m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreampPreselBypassPathDelta;
                        }
                    }
                }
                else
                {
                    m_CurrentSystemGainInDB = MechAttenAndLowBandSwitchBypass(m_IFType);
                    m_CurrentSystemGainTempInC = 25;
                    m_CurrentSysGainAifPathGainDelta = m_lowNoiseMechAttenBypassPathDelta;
                }
                return;
            }

            // In RF band 0, preamp (Preamp or AlwaysPreamp) wins over e-atten, which wins over
            // nominal.
            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if ((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    || (preampRoute == FESignalRoute.PreampRouteSelectEnum.AlwaysPreamp))
                {
                    m_CurrentSystemGainInDB = LowBandPreampSystemGainInDB(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = m_tempLowBandPreampSystGainInC;
                    m_CurrentSysGainAifPathGainDelta = m_LowBandPreampSysGainAifPathGainDelta;
                }
                else if (elecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                {
                    m_CurrentSystemGainInDB = LowBandElecAttenSystemGainInDB(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = m_tempLowBandEAttenSystGainInC;
                    m_CurrentSysGainAifPathGainDelta = m_EAttenSysGainAifPathGainDelta;
                }
                else
                {
                    m_CurrentSystemGainInDB = LowBandNominalSystemGainInDB(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
                    m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
                }

                // With an active preselector band the gain is replaced by the preselector gain for
                // that filter band, e-atten first and then the sub-segment's preamp mode; the
                // temperature and snapshot stay those of the low band path chosen above.
                if (m_RFPreselector != null && CompensationState
                    && m_RFPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected
                    && segment.RFPreselectorSegments.Count > 0)
                {
                    RFPreselectorSegment rfPreselSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[0];
                    if (elecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                    {
                        m_CurrentSystemGainInDB = GetRFPreselSystemGainInDBPerPath(false, true, rfPreselSegment.Band, m_IFType);
                    }
                    else if (rfPreselSegment.RFPreselPreampMode)
                    {
                        m_CurrentSystemGainInDB = GetRFPreselSystemGainInDBPerPath(true, false, rfPreselSegment.Band, m_IFType);
                    }
                    else
                    {
                        m_CurrentSystemGainInDB = GetRFPreselSystemGainInDBPerPath(false, false, rfPreselSegment.Band, m_IFType);
                    }
                }
            }
            else
            {
                // Above RF band 0 only the Preamp route counts as preamp, so AlwaysPreamp falls to
                // the preselector-bypass or nominal gain.
                if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    if (preselRoute == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                    {
                        m_CurrentSystemGainInDB = HighBandPreampPreselBypassSystemGainInDB(m_IFType, m_IsDualAcquisition);
                        m_CurrentSystemGainTempInC = m_tempHighBandPreampPreselBypassSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_HighBandPreampPreselBypassSysGainAifPathGainDelta;
                    }
                    else
                    {
                        m_CurrentSystemGainInDB = HighBandPreampSystemGainInDB(m_IFType, m_IsDualAcquisition);
                        m_CurrentSystemGainTempInC = m_tempHighBandPreampSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_HighBandPreampSysGainAifPathGainDelta;
                    }
                }
                else if (preselRoute == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                {
                    m_CurrentSystemGainInDB = HighBandPreselBypassSystemGainInDB(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = m_tempHighBandPreselBypassSystGainInC;
                    m_CurrentSysGainAifPathGainDelta = m_HighBandPreselBypassSysGainAifPathGainDelta;
                }
                else
                {
                    m_CurrentSystemGainInDB = HighBandNominalSystemGainInDB(m_IFType, m_IsDualAcquisition);
                    m_CurrentSystemGainTempInC = m_tempHighBandNominalSystGainInC;
                    m_CurrentSysGainAifPathGainDelta = m_HighBandNominalSysGainAifPathGainDelta;
                }
            }
        }

        /// <summary>
        /// Applies the IF attenuation from the external mixer align data.
        /// </summary>
        protected void SetupSweepExtMix()
        {
            // External mixing uses the fixed attenuations from the external-mixer files, 15 dB by
            // default, instead of computed per-band values, and only when compensation is on and
            // an external mixer LO exists.
            if (m_ExternalMixLo != null && CompensationState)
            {
                if (m_IFType == IFTypes.Wideband10Hz && m_WBAifSignalRoute != null)
                {
                    m_WBAifSignalRoute.AifVarAttenInDB = m_WBIF_VarAtten;
                }
                else if (m_IFType == IFTypes.TinySA40MHz && m_Dif40SignalRoute != null)
                {
                    m_Dif40SignalRoute.AifVarAttenInDB = m_MBIF_VarAtten;
                }
                else if (m_AifVarAttenuator != null
                    && (m_IFType == IFTypes.Normal || m_IFType == IFTypes.TinySA45MHz
                        || m_IFType == IFTypes.SuperWideband50Hz || m_IFType == IFTypes.None))
                {
                    m_AifVarAttenuator.CurrentValueInDB = m_NBIF_VarAtten;
                }
            }
        }

        #endregion


        #region Protected Data
        protected static int m_conductedTotalFileNumber = 15;
        protected static int m_radiatedTotalFileNumber = 8;
        protected SAAifSignalRoute m_AifSignalRoute;
        protected AifSignalRoute m_WBAifSignalRoute;
        protected Dif40SignalRoute m_Dif40SignalRoute;
        /// <summary>
        /// Selects the IF chain in every gain and attenuation method; set through the write-only
        /// IFType property and the enum's default value until then.
        /// </summary>
        protected IFTypes m_IFType;
        /// <summary>
        /// Chooses the dual-acquisition gain fields and the Aif500 measured file; false until the
        /// property is set.
        /// </summary>
        protected bool m_IsDualAcquisition;
        protected Gain m_RFPreampGain;
        protected Gain m_UWPreampGain;
        protected Gain m_MechAttenuator;
        protected Gain m_AifVarAttenuator;
        protected FESignalRoute m_FESignalRoute;
        protected FreqRespCompensator m_freqRespComp;
        protected RFIOControl m_RFIOControl;
        protected Gain m_ElecAttenuator;
        protected EconomyPAACompensator m_PAACompensator;
        protected UInt32 NUM_FREQ_BANDS = 5;
        protected double m_CurrentClippingHeadroomInDB = 0;
        /// <summary>
        /// Set by SetupSystemGain and read by CurrentSystemGainInDB and GetIFGainInDB().
        /// </summary>
        protected double m_CurrentSystemGainInDB = 0;
        protected double m_CurrentSystemGainTempInC = 0;
        /// <summary>
        /// Snapshot of AifPathGains for the currently selected path; GetCurrentAifRefPathGainDelta
        /// subtracts it from the live value.
        /// </summary>
        protected double m_CurrentSysGainAifPathGainDelta = 0;
        protected double m_lowBandNominalSystGainInDB = 0;
        protected double m_tempLowBandNominalSystGainInC = 0;
        protected double m_LowBandNominalSysGainAifPathGainDelta = 0;
        protected double m_lowBandPreampSystGainInDB = 0;
        protected double m_tempLowBandPreampSystGainInC = 0;
        protected double m_LowBandPreampSysGainAifPathGainDelta = 0;
        /// <summary>
        /// Reported through CurrentFlatnessLossInDB; reset to 0 on each internally mixed sweep
        /// setup.
        /// </summary>
        protected double m_CurrentFlatnessLossInDB = 0.0;


        /// <summary>
        /// Null until Bind creates it; the gain-row handlers and GetCurrentAifRefPathGainDelta read
        /// its Value.
        /// </summary>
        protected CalFileDoubleItem m_CurrentAifPathGainDelta = null;




        //Cal values.
        protected double m_MeasuredMechAttenACPathValueInDB;
        //RF Presel
        protected double m_rfpMeasuredMechAttenACPathValueInDB;
        /// <summary>
        /// Per-band computed IF attenuation; null when no front-end route was bound.
        /// </summary>
        protected double[] m_calculatedAifAttenValueInDBPerPath;
        //RF Presel
        protected double[] m_rfpCalculatedAifAttenValueInDBPerPath;
        /// <summary>
        /// Headroom by band enum value, filled in row order by ClippingHeadroomRowChanged.
        /// </summary>
        protected List<double> m_clippingHeadroomInDB;
        protected List<double> m_measuredElecAttenValueInDB;
        protected List<double> m_measuredAutoGainValueInDB;
        //RF Presel
        protected List<double> m_rfpMeasuredElecAttenValueInDB;
        /// <summary>
        /// Measured mech attenuation per step slot; the AC-path measurement is kept in its own
        /// field.
        /// </summary>
        protected List<double> m_measuredMechAttenValueInDB;
        //RF Presel
        protected List<double> m_rfpMeasuredMechAttenValueInDB;
        protected StringBuilder m_HashIndex;
        /// <summary>
        /// System-gain offsets keyed like "UWBand1PA1", filled by SystemGainOffsetRowChanged and
        /// added during attenuation computation.
        /// </summary>
        protected Hashtable m_SystemGainOffsetHT;
        protected Gain m_WBAifVarAtten;
        protected Gain m_Dif40AifVarAttenuator;
        protected Preselector m_Preselector;
        protected AdcDither m_AdcDither;

        protected double m_lowBandEAttenSystGainInDB = 0;
        protected double m_highBandNominalSystGainInDB = 0;
        protected double m_highBandPreampSystGainInDB = 0;
        protected double m_highBandPreselBypassSystGainInDB = 0;
        protected double m_highBandPreampPreselBypassSystGainInDB = 0;
        protected double m_lowNoiseHighBandNominal = 0;
        protected double m_lowNoisePreselBypassHighBandNominal = 0;
        protected double m_eCalSystGainInDB = 0;
        protected double m_lowBandMechAttenBypassSystGain = 0;
        protected double m_highBandMechAttenBypassSystGain = 0;
        protected double m_lowNoiseMechAttenBypassSystGain = 0;
        protected double m_lowBandMechAttenBypassPreampSystGain = 0;
        protected double m_highBandMechAttenBypassPreampSystGain = 0;
        protected double m_highBandMechAttenBypassPreampPreselBypassSystGain = 0;
        protected double m_highBandMechAttenBypassPreselBypassSystemGain = 0;

        //MBIF
        protected double m_MBIF_EcalSystemGainInDB = 0;
        protected double m_MBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_MBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_MBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_MBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_MBIF_LowNoiseHighBandNominal = 0;
        protected double m_MBIF_LowNoisePreselBypassHighBandNominal = 0;

        protected double m_MBIF_lowBandMechAttenBypassSystGain = 0;
        protected double m_MBIF_highBandMechAttenBypassSystGain = 0;
        protected double m_MBIF_lowNoiseMechAttenBypassSystGain = 0;
        protected double m_MBIF_lowBandMechAttenBypassPreampSystGain = 0;
        protected double m_MBIF_highBandMechAttenBypassPreampSystGain = 0;
        protected double m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain = 0;
        protected double m_MBIF_highBandMechAttenBypassPreselBypassSystemGain = 0;

        //WBIF
        protected double m_WBIF_EcalSystemGainInDB = 0;
        protected double m_WBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_WBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_WBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_WBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_WBIF_LowNoiseHighBandNominal = 0;
        protected double m_DualWBIF_LowNoiseHighBandNominal = 0;
        protected double m_WBIF_LowNoisePreselBypassHighBandNominal = 0;

        protected double m_WBIF_lowBandMechAttenBypassSystGain = 0;
        protected double m_WBIF_highBandMechAttenBypassSystGain = 0;
        protected double m_WBIF_lowNoiseMechAttenBypassSystGain = 0;
        protected double m_WBIF_lowBandMechAttenBypassPreampSystGain = 0;
        protected double m_WBIF_highBandMechAttenBypassPreampSystGain = 0;
        protected double m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain = 0;
        protected double m_WBIF_highBandMechAttenBypassPreselBypassSystemGain = 0;

        //Dual WBIF 
        protected double m_DualWBIF_EcalSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandElecAttenSystemGainInDB = 0;

        protected double m_lowNoiseHighBandPathDelta = 0;
        protected double m_lowBandMechAttenBypassPathDelta = 0;
        protected double m_highBandMechAttenBypassPathDelta = 0;
        protected double m_lowNoiseMechAttenBypassPathDelta = 0;
        protected double m_lowBandMechAttenBypassPreampPathDelta = 0;
        protected double m_highBandMechAttenBypassPreampPathDelta = 0;
        protected double m_highBandMechAttenBypassPreampPreselBypassPathDelta = 0;
        protected double m_highBandMechAttenBypassPreselBypassPathDelta = 0;
        //RF Presel
        protected RFPreselector m_RFPreselector;
        //RF Presel
        protected double m_rfpreselLowBandNominalSystGainInDB = 0;
        protected double m_MBIF_rfpreselLowBandNominalSystGainInDB = 0;
        protected double m_WBIF_rfpreselLowBandNominalSystGainInDB = 0;
        protected double m_rfpreselLowBandEAttenSystGainInDB = 0;

        //RF Presel
        protected Hashtable m_RFPFilterDeltaP0Ht;
        /// <summary>
        /// Keys are built by the conducted or radiated key builders and read through the band's
        /// enum name in GetRFPreselSystemGainInDBPerPath.
        /// </summary>
        protected Hashtable m_RFPFilterDeltaP1Ht;
        protected Hashtable m_RFPFilterDeltaEAttenP0Ht;
        /// <summary>
        /// Row 1 of RFPreselSecondRfGainOffset; 0 until it arrives.
        /// </summary>
        protected double m_rfpresel2ndInputOffsetInDB = 0.0;
        //RF Presel
        protected double m_rfpTempLowBandNominalSystGainInC = 0;
        protected double m_rfpTempLowBandEAttenSystGainInC = 0;

        /// <summary>
        /// Keyed by preselector input path; row 0 is not stored here.
        /// </summary>
        protected Hashtable m_RFPreselSystemGainTempSlopeHT;
        protected Hashtable m_RFPreselBypassRf2SystemGainTempSlopeHT;

        protected bool m_AlignMBIFPath = false;
        protected bool m_AlignWBIFPath = false;

        protected double m_tempLowBandEAttenSystGainInC = 0;
        protected double m_tempHighBandNominalSystGainInC = 0;
        protected double m_tempHighBandPreampSystGainInC = 0;
        protected double m_tempHighBandPreselBypassSystGainInC = 0;
        protected double m_tempHighBandPreampPreselBypassSystGainInC = 0;
        protected double m_tempECalSystGainInC = 0;
        protected double m_tempLowNoiseHighBandNominalGainInC = 0;

        //AIF values.
        protected double m_ReferenceMechAttenValueInDB;
        /// <summary>
        /// Starts at 4 dB and is replaced by row 3 of ThirdConvAlignTools.
        /// </summary>
        protected double m_ReferenceAifAttenValueInDB;
        protected double m_ReferenceWBAifAttenValueInDB;
        protected double m_ReferenceDif40AifAttenValueInDB;
        protected double m_ExternalAttenInDB;
        protected List<double> m_measuredAifAttenValueInDB;
        protected List<double> m_measuredWBAifAttenValueInDB;
        /// <summary>
        /// Keyed by attenuator setting rather than slot, so lookups need the exact setting value.
        /// </summary>
        protected Dictionary<double, double> m_measuredDif40AifAttenValueInDB;
        protected double m_MeasuredAifStepGainValueInDB;
        protected double m_EAttenSysGainAifPathGainDelta = 0;
        protected double m_ECalSysGainAifPathGainDelta = 0;
        protected double m_HighBandNominalSysGainAifPathGainDelta = 0;
        protected double m_HighBandPreampSysGainAifPathGainDelta = 0;
        protected double m_HighBandPreselBypassSysGainAifPathGainDelta = 0;
        protected double m_HighBandPreampPreselBypassSysGainAifPathGainDelta = 0;
        protected double m_WBAIFPathGainDelta = 0;

        protected double m_systemGainOffset;
        protected int m_SysGainTempSlopeTableNum = 41;
        protected int m_startFlatnessIndexForCurrSegment;
        protected int m_stopFlatnessIndexForCurrSegment;
        protected Hashtable m_SystemGainTempSlopeHT;
        /// <summary>
        /// Offsets taken from every fourth slope row: slot k comes from row 4k + 1.
        /// </summary>
        protected double[] m_tcOffsetBxNorm;
        protected Hashtable m_SystemGainTempSlopePAAHT;
        protected double[] m_tcOffsetBxNormPAA;

        /// <summary>
        /// Default 15 dB IF attenuations for external mixing, replaced by rows of the
        /// external-mixer files.
        /// </summary>
        protected double m_NBIF_VarAtten = 15.0;
        //MBIF
        protected double m_MBIF_VarAtten = 15.0;
        protected double m_WBIF_VarAtten = 15.0;
        protected double m_XWBIF_VarAtten = 15.0;
        protected ExternalMixLo m_ExternalMixLo;

        //Aif values for location varying attenuation compensation

        protected BasicCalFile m_Aif255AttenMeasuredAttenuationCalFile;
        /// <summary>
        /// Kept as live cal files rather than copied; null unless the wideband route is an
        /// Aif255SignalRoute.
        /// </summary>
        protected BasicCalFile m_Aif500AttenMeasuredAttenuationCalFile;
        
        /// <summary>
        /// Capability container from Bind; the RF preselector front-end gain checks its filter
        /// range list.
        /// </summary>
        protected HWCapabilitiesContainer m_HwCapabilities;
        #endregion
    }
}
