/*
 * Adds auto front-end gain handling to the gain compensator. Bind looks up the capabilities
 * container and gain scheduler, subscribes to two calibration files and sizes three gain tables
 * with one slot per scheduler step; Init, which needs Bind first, registers a 1 dB-step electronic
 * attenuator of 0 to 31 dB. When the front-end route has auto gain enabled, system gain, its
 * temperature and AIF attenuation come from the low-band tables filled by the cal-file handlers
 * instead of the base class path. ComputeAifAttenForAllSegments and PreviewAifAttenForAllSegments
 * share one core that picks attenuator limits by IF type and writes one clamped value per band run
 * into the array it is given.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.DataTypeEnums;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SAGainCompensatorExtC : SAGainCompensator
    {
        #region Methods

        public SAGainCompensatorExtC()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // A direct cast, so a container of another type throws InvalidCastException; it is set
            // before the scheduler check, so Init can use it even without a scheduler.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            if (m_GainScheduler == null)
            {
                // Without a GainScheduler the auto-gain lists are not bound and stay null.
                return;
            }
            BasicCalFile autoFEGainMeasuredGainCalFile = AlignDataFactory.Instance.GetCalFile(
                "AutoFEGainMeasuredGain") as BasicCalFile;
            if (autoFEGainMeasuredGainCalFile != null)
            {
                autoFEGainMeasuredGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(
                    AutoGainMeasuredGainRowChanged);
            }
            BasicCalFile lowBandAutoFrontEndSystemGainCalFile = AlignDataFactory.Instance.GetCalFile(
                "LowBandAutoFrontEndSystemGain") as BasicCalFile;
            if (lowBandAutoFrontEndSystemGainCalFile != null)
            {
                lowBandAutoFrontEndSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(
                    LowBandAutoFrontEndSystemGainRowChanged);
            }
            // One slot per scheduler step, e.g. a 0 to 30 dB range in 2 dB steps gives 16 slots.
            // The low-band lists are sized up front; the measured-gain list fills as cal rows arrive.
            int numValues = (int)
                ((m_GainScheduler.MaxValueInDB - m_GainScheduler.MinValueInDB) / m_GainScheduler.StepValueInDB) + 1;
            m_measuredAutoGainValueInDB_extC = new List<double>(numValues);
            // Zero-filled so Count equals numValues from the start; the low-band handler uses that
            // Count to split rows between the two tables.
            m_lowBandAutoFrontEndSystemGain = new List<double>(new double[numValues]);
            m_MBIF_lowBandAutoFrontEndSystemGain = new List<double>(new double[numValues]);
        }

        public void Init()
        {
            base.Init();
            // Uses the container set in Bind, so calling Init before Bind throws
            // NullReferenceException.
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorPresent, true);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorStepInDB, 1.0);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorMin, 0.0);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorMax, 31.0);
        }

        public override double GetMeasuredAutoGainValueInDB(double gainValue)
        {
            double retVal = 0.0;
            if (m_measuredAutoGainValueInDB_extC != null)
            {
                // Counts down from the maximum: with 0 to 30 dB in 2 dB steps, 26 dB maps to slot
                // 2. That slot must already be filled by the measured-gain handler, or the list
                // throws ArgumentOutOfRangeException.
                int index = (int)((m_GainScheduler.MaxValueInDB - gainValue) / m_GainScheduler.StepValueInDB);
                retVal = m_measuredAutoGainValueInDB_extC[index];
            }
            return retVal;
        }

        public virtual double LowBandAutoFrontEndSystemGainInDB(IFTypes ifType, double gainValue)
        {
            // Rounds toward zero to a step index. A row not yet loaded from the cal file reads 0.
            int index = (int)((gainValue - m_GainScheduler.MinValueInDB) / m_GainScheduler.StepValueInDB);
            // Example: 26 dB over a 0 dB minimum with 2 dB steps reads slot 13. DIF_40MHZ reads
            // the MBIF table; AIF_250 and every other IF type read the main table.
            switch (ifType)
            {
                case IFTypes.DIF_40MHZ:
                    {
                        return m_MBIF_lowBandAutoFrontEndSystemGain[index];
                    }
                case IFTypes.AIF_250:
                default:
                    {
                        return m_lowBandAutoFrontEndSystemGain[index];
                    }
            }
        }

        public override double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand, bool preselector,
            bool preamp, bool eAtten, bool lowBandSwitchOff, IFTypes ifType, bool isDualAcquisition)
        {
            // The low band system gain consists of two components, insertion loss of presel band 0 for
            // both RF Input 1 and RF Input 2, and insertion loss difference between presel band 1, and
            // the corresponding presel band 0 band edge.

            if (m_FESignalRoute != null && m_FESignalRoute.AutoFEGainEnabled)
            {
                // With auto gain on, the band, preselector and preamp arguments are ignored and
                // the low-band table value for the route's auto gain is returned; otherwise the
                // base path runs with dual acquisition forced off.
                return LowBandAutoFrontEndSystemGainInDB(ifType, m_FESignalRoute.AutoFEGainValueInDB);
            }
            return base.GetSystemGainInDBPerPath(freqBand, preselector, preamp, eAtten, lowBandSwitchOff, ifType, false);
        }

        public override double GetTemperatureOfSystemGain(MixFreqBandRouteSelectEnum signalPath,
                                                          bool preamp, bool eatten, bool preselector,
                                                          bool preselectorAbsent, bool lowNoisePath)
        {
            if (m_FESignalRoute != null && m_FESignalRoute.AutoFEGainEnabled)
            {
                // Auto gain uses one low-band nominal temperature for every path.
                return m_tempLowBandNominalSystGainInC;
            }
            return base.GetTemperatureOfSystemGain(signalPath, preamp, eatten, preselector,
                                                   preselectorAbsent, lowNoisePath);

        }

        public override double[] PreviewAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector,
                                                bool eAtten, int eAttenValue, bool lowNoisePath,
                                                IFTypes ifType, bool useRfPreselector, bool isDualAcquisition)
        {
            // A fresh 26-slot array leaves the cached per-path values untouched; bands absent from
            // the segments stay 0, and each band's int value must be below 26.
            double[] previewArray = new double[26];
            // trackIFGain is false, so the preview leaves out the route's IF gain adjustment; a
            // null frequency-response object turns both corrections off.
            ComputeAifAttenForAllSegments(segments, preselector, eAtten, eAttenValue, lowNoisePath, false, ifType,
                m_freqRespComp != null && m_freqRespComp.FlatnessCorrections, m_freqRespComp != null && m_freqRespComp.TemperatureCorrections, previewArray);
           
            return previewArray;
        }

        /// <summary>
        /// Computes AIF atten for a group of sweep segments.
        /// </summary>
        /// <param name="segments">A group of sweep segments.</param>
        /// <param name="preselector">If true, RF preselector is used.</param>
        /// <param name="eAtten">If true, electronic atten is used for this group of segments.</param>
        /// <param name="eAttenValue">The electronic atten value.</param>
        /// <param name="lowBandSwitchOff">If true, the low band switch is off.</param>
        /// <param name="isDualAcquisition">If true, dual acquisition is enabled</param>
        public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector,
                bool eAtten, int eAttenValue, bool lowBandSwitchOff, bool isDualAcquisition)
        {
            // Clearing first means bands absent from this segment set read 0 rather than a value
            // from an earlier sweep.
            for (int index = 0; index < m_calculatedAifAttenValueInDBPerPath.Length; index++)
            {
                m_calculatedAifAttenValueInDBPerPath[index] = 0;   // initialize to zero
            }
            // Unlike the preview, this subtracts the route's IF gain adjustment and uses the
            // current IF type.
            ComputeAifAttenForAllSegments(segments, preselector, eAtten, eAttenValue, lowBandSwitchOff, true,
                m_IFType, m_freqRespComp != null && m_freqRespComp.FlatnessCorrections, m_freqRespComp != null && m_freqRespComp.TemperatureCorrections,
                m_calculatedAifAttenValueInDBPerPath);
        }


        protected virtual void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector,
                bool eAtten, int eAttenValue, bool lowBandSwitchOff, bool trackIFGain, IFTypes ifType,
                bool flatnessCorrections, bool temperatureCorrections, double[] destinationArray)
        {
            MixFreqBandRouteSelectEnum currFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;
            double totalFlatnessComp = 0.0;
            double systemGain = 0.0, clippingHeadroom = 0.0;
            // Declared outside the loop and reset for each band.
            double autoGainMeasuredGain = 0.0;

            double maxAifAttenValue, minAifAttenValue, referenceAifAtten;
            // Limits and the fallback reference come from the attenuator for the IF type: the
            // wideband one, the DIF_40MHZ one, or the standard AIF one for AIF_250 and any other
            // type.
            switch (ifType)
            {
                case IFTypes.AIF_250_WIDEBAND:
                    {
                        maxAifAttenValue = m_WBAifVarAtten.MaxValueInDB;
                        minAifAttenValue = m_WBAifVarAtten.MinValueInDB;
                        referenceAifAtten = ReferenceWBAifAttenValueInDB;
                        break;
                    }
                case IFTypes.DIF_40MHZ:
                    {
                        maxAifAttenValue = m_Dif40AifVarAttenuator.MaxValueInDB;
                        minAifAttenValue = m_Dif40AifVarAttenuator.MinValueInDB;
                        referenceAifAtten = ReferenceDif40AifAttenValueInDB;
                        break;
                    }
                case IFTypes.AIF_250:
                default:
                    {
                        maxAifAttenValue = m_AifVarAttenuator.MaxValueInDB;
                        minAifAttenValue = m_AifVarAttenuator.MinValueInDB;
                        referenceAifAtten = ReferenceAifAttenValueInDB;
                        break;
                    }
            }

            for (int i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo currSegment = segments[i];
                MixFreqBandRouteSelectEnum freqBand = currSegment.MixFreqBandRoute;

                // The first segment of each run of one band decides its value; a band met again
                // later is recomputed and overwrites its slot.
                if (currFreqBand != freqBand)
                {
                    currFreqBand = freqBand;
                    if (CompensationState)
                    {
                        totalFlatnessComp = 0.0;
                        autoGainMeasuredGain = 0.0;
                        // Flatness is the minimum loss, the temperature compensation or both, each
                        // only when its flag is set; no PAA term is used here.
                        if (flatnessCorrections)
                        {
                            totalFlatnessComp = currSegment.MinFlatnessLoss;
                        }
                        if (temperatureCorrections)
                        {
                            totalFlatnessComp += currSegment.FlatnessTempComp;
                        }
                        // System gain is looked up with the preamp flag fixed to false and dual
                        // acquisition off.
                        systemGain = GetSystemGainInDBPerPath(currFreqBand, preselector, false, eAtten,
                            lowBandSwitchOff, ifType, false);
                        clippingHeadroom = GetClippingHeadroomPerPathInDB(currFreqBand);
                        
                        if (currSegment.AutoFEGainEnabled)
                        {
                            // With auto gain, the requested-minus-measured gain is subtracted and
                            // flatness is dropped: 20 dB requested and 18 dB measured gives 2 dB,
                            // so 10 dB headroom plus 4 dB system gain yields 12 dB.
                            autoGainMeasuredGain = currSegment.AutoFEGain - GetMeasuredAutoGainValueInDB(currSegment.AutoFEGain);
                            totalFlatnessComp = 0;
                        }
                        double computedAifAtten = clippingHeadroom + systemGain - autoGainMeasuredGain - totalFlatnessComp;
                        if (trackIFGain)
                        {
                            // DIF_40MHZ subtracts its own route's IF gain adjustment; AIF_250,
                            // wideband and other types use the AIF route's.
                            switch (ifType)
                            {
                                case IFTypes.DIF_40MHZ:
                                    {
                                        computedAifAtten -= m_Dif40SignalRoute.IFGainAdjust;
                                        break;
                                    }
                                case IFTypes.AIF_250:
                                case IFTypes.AIF_250_WIDEBAND:
                                default:
                                    {
                                        computedAifAtten -= m_AifSignalRoute.IFGainAdjust;
                                        break;
                                    }
                            }
                        }
                        // Clamped to the range of the attenuator chosen for this IF type.
                        if (computedAifAtten < minAifAttenValue)
                        {
                            computedAifAtten = minAifAttenValue;
                        }
                        else if (computedAifAtten > maxAifAttenValue)
                        {
                            computedAifAtten = maxAifAttenValue;
                        }

                        destinationArray[(int)currFreqBand] = computedAifAtten;
                    }
                    else
                    {
                        // With compensation off, each band gets the reference attenuation of the
                        // chosen IF type.
                        destinationArray[(int)currFreqBand] = referenceAifAtten;
                    }
                }
            }
        }

        protected override void SetupSystemGain(SweepSegmentInfo segment)
        {
            // The route is read without a null check, so a front-end route must be set before
            // sweep setup.
            bool autoGain = m_FESignalRoute.AutoFEGainEnabled;

            if (!autoGain)
            {
                base.SetupSystemGain(segment);
                return;
            }

            // Auto gain takes system gain from the low-band table for the current IF type,
            // together with the low-band nominal temperature and AIF path gain delta.
            m_CurrentSystemGainInDB = LowBandAutoFrontEndSystemGainInDB(m_IFType, m_FESignalRoute.AutoFEGainValueInDB);
            m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
            m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
        }

        #endregion // Methods

        #region Event Handlers

        protected void AutoGainMeasuredGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Row 0 is skipped; row n lands in slot n-1.
            if (index <= 0)
            {
                return;
            }
            if (m_measuredAutoGainValueInDB_extC != null)
            {
                index -= 1;
                double value = e.Value;

                // An existing slot is overwritten; otherwise Insert adds it, which works only when
                // the slot equals Count, so rows must arrive in order: rows 1, 2, 3 fill slots 0,
                // 1, 2, while row 5 right after row 3 throws ArgumentOutOfRangeException.
                if (index < m_measuredAutoGainValueInDB_extC.Count)
                {
                    m_measuredAutoGainValueInDB_extC[index] = value;
                }
                else
                {
                    m_measuredAutoGainValueInDB_extC.Insert(index, value);
                }
            }
        }

        protected void LowBandAutoFrontEndSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 0)
            {
                return;
            }

            // The lists exist only when Bind found a scheduler.
            if (m_GainScheduler != null)
            {
                index -= 1;

                int count = m_lowBandAutoFrontEndSystemGain.Count;
                double value = e.Value;

                // Rows split by table length: with 16 slots, rows 1 to 16 fill the main table,
                // rows 17 to 32 the MBIF table, and later rows are ignored.
                if (index < count)
                {
                    m_lowBandAutoFrontEndSystemGain[index] = value;
                }
                else if (index < 2 * count)
                {
                    m_MBIF_lowBandAutoFrontEndSystemGain[index - count] = value;
                }
            }
        }

        #endregion // Event Handlers

        /// <summary>
        /// Its range and step set the size of all three tables and the slot mapping in both
        /// lookups.
        /// </summary>
        protected GainScheduler m_GainScheduler;
        protected FECapabilitiesContainer m_FECapabilitiesContainer;

        /// <summary>
        /// Measured auto gain per step, with slot 0 at the maximum gain.
        /// </summary>
        protected List<double> m_measuredAutoGainValueInDB_extC;
        /// <summary>
        /// Low-band system gain per step, with slot 0 at the minimum gain, read for AIF_250 and
        /// other IF types.
        /// </summary>
        protected List<double> m_lowBandAutoFrontEndSystemGain;
        /// <summary>
        /// Same layout as the main low-band table, read for DIF_40MHZ.
        /// </summary>
        protected List<double> m_MBIF_lowBandAutoFrontEndSystemGain;
    }
}
