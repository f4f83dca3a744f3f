/*
 * Computes a noise correction in dB for each trace bucket and writes it into the bucket's
 * per-detector noise correction fields. Bind stores the hardware manager and the gain and
 * frequency-response compensators and subscribes to alignment-info changes; ReBind picks up the
 * optional external USB preamp compensator; Init, which needs the manager from Bind, records
 * preselector-bypass presence and, if alignment is complete, loads per-path noise model parameters
 * from cal files into a table keyed by band-path hash key. CalculateDANL then walks the buckets,
 * refetching path parameters whenever the band changes, sums linear noise terms, converts the sum
 * to dB with a -150 offset and adds temperature and attenuation terms. Alignment state, last
 * timestamp and the temperature-correction switch are static, so all instances share them.
 * NoiseModelParamsG2 holds one path's model values and NoiseCorrectionCompensatorParams carries
 * the instrument settings for one calculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class NoiseCorrectionCompensatorG2 : NoiseCorrectionCompensatorBase
    {
        // CalFile generated table items
        protected static double m_LastAlignTimeStamp = -1.0;
        /// <summary>
        /// Static and shared by all instances; while false, CalculateDANL posts a warning and
        /// leaves every bucket untouched.
        /// </summary>
        protected static bool m_Aligned = false;
        /// <summary>
        /// When true, the temperature slope is forced to zero in CalculateDANL, so the temperature
        /// term becomes 0 dB.
        /// </summary>
        protected static bool m_NotApplyTC = false;
        /// <summary>
        /// Set in Init from the hardware capabilities and read by LoadNoiseModelParameters to
        /// decide whether the bypass slope adjustments are added.
        /// </summary>
        static protected bool m_PreselBypassExist = false;
        /// <summary>
        /// This is null when the alignment info cal file is missing. Bind then skips the event
        /// subscription, and Init skips the alignment-complete check.
        /// </summary>
        protected BasicCalFile AlignmentInfo;
        // Alignment obtained noise model parameters
        protected Hashtable m_NoiseModelParameters;
        // Hardware components
        protected HardwareManager m_HwMgr;
        protected GainCompensator m_GainComp;
        protected FreqRespCompensator m_FreqRespComp;
        /// <summary>
        /// Assigned on every ReBind and null when that hardware is absent; only when it is non-null
        /// does CalculateDANL refer the correction through the external preamp.
        /// </summary>
        protected ExternalUsbPreampCompensator m_ExtUsbComp;
 
        /// <summary>
        /// Constructor
        /// </summary>
        public NoiseCorrectionCompensatorG2()
        {
            // Keys are integer band-path hash keys and values are NoiseModelParamsG2; entries are
            // created only by LoadNoiseModelParameters.
            m_NoiseModelParameters = new Hashtable();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_HwMgr = hwMgr;
            // The "as" casts yield null when the manager returns another type; CalculateDANL
            // dereferences both compensators without checking.
            m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_FreqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
            AlignDataFactory calFactory = AlignDataFactory.Instance;
            AlignmentInfo = calFactory.GetCalFile("SystemNoiseModelAlignmentInfo") as BasicCalFile;
            if (AlignmentInfo != null)
            {
                // After this, changes to timestamp, completion or temperature-correction rows
                // update the static state and can reload the parameters.
                AlignmentInfo.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemNoiseModelAlignmentInfoRowChanged);
            }
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            // Refetched on every rebind, so plugging or unplugging the external preamp takes
            // effect at the next rebind.
            m_ExtUsbComp = hwMgr.GetHardware("ExternalUsbPreampCompensator") as ExternalUsbPreampCompensator;

            return base.ReBind(hwMgr);
        }

        override public void Init()
        {
            base.Init();
            // Uses m_HwMgr stored by Bind, so Bind must run before Init.
            HWCapabilitiesContainer hwCaps = m_HwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            if (hwCaps.PreselectorBypassPresent)
            {
                m_PreselBypassExist = true;
            }
            else
            {
                m_PreselBypassExist = false;
            }
            // Only an exact 1.0 in the completion row sets the flag here; otherwise m_Aligned
            // keeps its existing static value, which the change handler may already have set.
            if (AlignmentInfo != null && AlignmentInfo[(int)NoiseModelAlg_Item.Alignment_Complete] == 1.0)
            {
                m_Aligned = true;
                LoadNoiseModelParameters();
            }
        }

        /// <summary>
        /// Noise Correction Compensator G2 version (10 Hz)
        /// - μPan T(EAt, Tp)Σ{ L(EAt, Tp, GL, EPr) + Pn(RBW) + ( ( aCi*P(Fi) + bCi ) * cCi ) * Gi }
        /// + { E(FRIi) + E(FRPi) }
        /// + { D(EAt, Tp) * dM }
        /// + { R(Fi) * dC * eM }
        /// + ( T(EAt, Tp, Fi) - T0(EAt, Tp, Fi) ) * S(EAt, Tp)
        /// - ΣGi - ΣEPr - EAt - Tp - μIl + 150
        /// </summary>
        /// <param name="parms">Instrument analysis parameters except Marker noise correction settings.</param>
        /// <param name="bucketList">Peak search & trace data</param>
        /// <param name="startIdx">Array index of the bucketList from which the noise correction is applied.</param>
        override public void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, int startIdx)
        {
            double flatness = 0.0;
            double subTotal = 0.0;
            double subTotalLin = 0.0;
            double backEndNoise = 0.0;
            double frontEndNoise = 0.0;
            double excessADCNoise = 0.0;
            double ditherNoise = 0.0;
            double prefilterNoise = 0.0;
            double totalNoiseNPRU = 0.0;
            double excessADCElecAtten_dB = 0.0;
            double prefilterAtten_dB = 0.0;
            double tempNoiseCorrection = 0.0;
            double systemGain_dB = 0.0;
            double preAmplGain = 0.0;
            double preamp_Lin = 0.0;
            int searchHint = 0;
            int setting; // Index into the dither noise table, -1 when not applicable
            int rbwIdx; // Index into the prefilter noise table by RBW, -1 when not applicable

            if (!m_Aligned)
            {
                HadsErrorBuilder.Instance.insertReport(ReportEnumType.W_16, "Please run the SystemNoiseDensityModelAlignment before turning on the Noise Reduction feature");
                return;
            }
            if (bucketList.Count < 1)
            {
                return;
            }

            // Index 0 carries mechanical plus electronic attenuation and is used for Band0; index
            // 1 carries mechanical attenuation alone for the other bands.
            double[] attenCorrectionFactor = CalculateAttenuationCorrection(parms);
            double[] markerNoiseCorrection = CalculateMarkerNoiseCorrection(parms);
            // Maps dither mode and IF step gain onto the four dither table entries: On with step
            // gain is 0, Off with step gain is 1, On without is 2, Off without is 3; Auto and any
            // other mode give -1, which drops the dither term.
            switch (parms.ADCDither)
            {
                case ADCDitherMode.On:
                    if (parms.IFStepGainState)
                    {
                        setting = 0;
                    }
                    else
                    {
                        setting = 2;
                    }
                    break;
                case ADCDitherMode.Off:
                    if (parms.IFStepGainState)
                    {
                        setting = 1;
                    }
                    else
                    {
                        setting = 3;
                    }
                    break;
                case ADCDitherMode.Auto:
                default:
                    setting = -1;
                    break;
            }

            // Picks the prefilter noise entry from RBW: up to 4008 gives 3, up to 28816 gives 2,
            // up to 167360 gives 1, up to 411920 gives -1 (no prefilter term), and anything larger
            // gives 0. Example: an RBW of 10000 selects index 2.
            if (parms.RBW <= 4008.0)
            {
                rbwIdx = 3;
            }
            else if (parms.RBW <= 28816.0)
            {
                rbwIdx = 2;
            }
            else if (parms.RBW <= 167360.0)
            {
                rbwIdx = 1;
            }
            else if (parms.RBW <= 411920.0)
            {
                rbwIdx = -1;
            }
            else
            {
                rbwIdx = 0;
            }

            // currentBand starts as InvalidBand, so the first bucket whose band is not InvalidBand
            // enters the per-band block and replaces this key-0 entry.
            NoiseModelParamsG2 NoiseModel = m_NoiseModelParameters[0] as NoiseModelParamsG2;
            MixFreqBandRouteSelectEnum currentBand = MixFreqBandRouteSelectEnum.InvalidBand;
            for (int i = startIdx; i < bucketList.Count; i++)
            {
                DataBucket bucket = bucketList[i];
                // only update these parameters when the MixBand setting changes
                if (currentBand != bucket.MixFreqBand)
                {
                    // Buckets are compared only with the previous one, so a band that reappears
                    // after another band is looked up again.
                    currentBand = bucket.MixFreqBand;
                    // Rounds the AIF attenuation up to an integer index before converting it to a
                    // measured dB value; for example, 2.3 becomes index 3.
                    int mechAttenIdx = (int)Math.Ceiling(parms.GetAifAtten(currentBand));
                    excessADCElecAtten_dB = m_GainComp.GetMeasuredAifAttenValueInDB(mechAttenIdx);
                    if (currentBand == MixFreqBandRouteSelectEnum.Band0)
                    {
                        prefilterAtten_dB = attenCorrectionFactor[0];
                    }
                    else
                    {
                        prefilterAtten_dB = attenCorrectionFactor[1];
                    }

                    // The preamp counts as on for this band whenever its stored gain is nonzero;
                    // this flag feeds both the hash key and the gain lookup.
                    bool preampOn = parms.GetPreampGain(currentBand) != 0;
                    {
                        //Get system noise model
                        bool preSelected = parms.PreSelectorState;
                        bool eAttenState = parms.EAttenState;
                        bool lowBandSwitchOff = parms.LowBandSwitchOff;
                        // The key must match one built when the back-end table was loaded, because
                        // NoiseModel is dereferenced below without a null check.
                        int key = BandPathHashKey.BuildBandPathHashKeyInt(currentBand, preSelected, preampOn, eAttenState, lowBandSwitchOff);
                        NoiseModel = m_NoiseModelParameters[key] as NoiseModelParamsG2;

                        // Excess ADC noise is counted only when IF step gain is off.
                        if (parms.IFStepGainState == false)
                        {
                            excessADCNoise = NoiseModel.ExcessADCNoiseNPRU;
                        }
                        else
                        {
                            excessADCNoise = 0.0;
                        }

                        backEndNoise = NoiseModel.BackEndNoiseNPRU;
                        {
                            if (setting >= 0)
                                ditherNoise = NoiseModel.DitherNoiseNPRU[setting];
                            else
                                ditherNoise = 0.0;
                        }
                        {
                            if (rbwIdx >= 0)
                                prefilterNoise = NoiseModel.PrefilterNoiseNPRU[rbwIdx];
                            else
                                prefilterNoise = 0.0;
                        }

                        // Temperature Correction
                        // (T(EAt, Tp, Fi) - T0(EAt, Tp, Fi)) * S(EAt, Tp)
                        {
                            double alignTemp = NoiseModel.TempOfAlign;
                            double currTemp = m_FreqRespComp.CurrentTemperature;
                            double alignTempSlope = NoiseModel.TempSlope;
                            // Example: current temperature 35, alignment temperature 25 and slope
                            // 0.02 give +0.2 dB; with m_NotApplyTC set the result is 0.
                            if (m_NotApplyTC == true)
                                alignTempSlope = 0.0;

                            tempNoiseCorrection = ((currTemp - alignTemp) * alignTempSlope);
                        }

                        //  - ( ΣGi + ΣEPr )
                        if (currentBand < MixFreqBandRouteSelectEnum.UWBand2)
                        {
                            systemGain_dB = m_GainComp.GetSystemGainInDBPerPath(currentBand, preSelected, preampOn, eAttenState
                                                                            , lowBandSwitchOff, IFTypes.ResBwIndependent, false);
                        }
                        else
                        {
                            systemGain_dB = m_GainComp.GetSystemGainInDBPerPath(currentBand, preSelected, preampOn, eAttenState
                                                                            , lowBandSwitchOff, IFTypes.ResBwIndependent, false);
                        }
                        preAmplGain = parms.GetPreampGain(currentBand);
                        // Converts preamp gain from dB to a power ratio, so 20 dB gives 100; the
                        // summed noise is divided by it below.
                        preamp_Lin = Math.Pow(10.0, preAmplGain / 10.0);
                        // The search hint only moves forward and is reset when a band change may
                        // bring a different front-end table; within a band it assumes bucket
                        // frequencies ascend.
                        searchHint = 0;
                    }
                }
                // Starts from zero for each bucket so the flatness, temperature and gain terms are
                // not carried over from the previous bucket.
                subTotal = 0.0;

                // μPan
                if (m_FreqRespComp.FlatnessCorrections == true)
                {
                    subTotal += bucket.FlatnessCorrection;
                }
                if (m_FreqRespComp.TemperatureCorrections == true)
                {
                    subTotal += bucket.TemperatureCorrection;
                }
                // Keeps the flatness and temperature sum before the gain is subtracted, because
                // the front-end noise is scaled by it alone.
                flatness = subTotal;

                //  - ( ΣGi + ΣEPr ) - EAt
                subTotal -= systemGain_dB;
                // Example: 0 dB flatness, 30 dB system gain and 10 dB measured AIF attenuation
                // give -20 dB, which is 0.01 linear.
                subTotalLin = Math.Pow(10, (subTotal + excessADCElecAtten_dB) / 10.0);

                // E(FRIi) + E(FRPi)
                frontEndNoise = ComputeFrontEndNoiseDensity(bucket.Frequency, NoiseModel.FrontEndNoiseNPRU, ref searchHint);
                // The front-end term is scaled by flatness only; the system gain and AIF
                // attenuation apply just to the back-end group.
                frontEndNoise = frontEndNoise * Math.Pow(10, flatness / 10.0);

                // { Back-End Noise + Excess ADC Noise + Pn + P(RBW_Prefilter0) + Dither Noise }
                totalNoiseNPRU = (backEndNoise + excessADCNoise + ditherNoise + prefilterNoise) * subTotalLin;
                // Dividing by the linear preamp gain refers the summed noise power to the input.
                double noiseCorrection = (frontEndNoise + totalNoiseNPRU)/preamp_Lin;

                // with an external USB preamp, adjust the noiseCorrection value by its gain and noise density
                if (m_ExtUsbComp != null)
                    noiseCorrection = (noiseCorrection - 0.005) / m_ExtUsbComp.GetPreampGainAsPower(bucket.Frequency) + m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);

                noiseCorrection = Math.Max(noiseCorrection, 0.001); // normalize so log value is not negative
                // The 0.001 floor makes -180 dB the lowest possible result (-30 - 150); a linear
                // value of 1.0 gives -150 dB.
                noiseCorrection = (10.0 * Math.Log10(noiseCorrection)) + (-150.0);

                // + T(EAt, Tp, Fi) - T0(EAt, Tp, Fi)
                // + μIl
                noiseCorrection += tempNoiseCorrection;
                // Adds the attenuation chosen per band above: mechanical plus electronic for
                // Band0, mechanical only otherwise.
                noiseCorrection += prefilterAtten_dB;

                // Detector 1 is always written, even when NumDetectors is 0; detectors 2 and 3 are
                // written only when the count reaches them, each adding its own marker offset.
                bucket.NoiseCorrectionForDetector1 = noiseCorrection + markerNoiseCorrection[0];
                if (parms.NumDetectors >= 2)
                {
                    bucket.NoiseCorrectionForDetector2 = noiseCorrection + markerNoiseCorrection[1];
                }
                if (parms.NumDetectors >= 3)
                {
                    bucket.NoiseCorrectionForDetector3 = noiseCorrection + markerNoiseCorrection[2];
                }
            }
        }

        /// <summary>
        /// freqAmpl is a flat array of frequency/value pairs with values in linear power. The
        /// search steps two entries at a time from the caller's hint, then interpolates linearly in
        /// dB between the two neighbouring pairs and returns the result in linear power.
        /// </summary>
        protected double ComputeFrontEndNoiseDensity(double freq, double[] freqAmpl, ref int startSearchIdx)
        {
            int idx = startSearchIdx;
            double temp = 0.0, freq2 = 0.0, freq1 = 0.0, ampl2_dB = 0.0, ampl1_dB = 0.0;
            try
            {
                // Stops at the first pair whose frequency is not below freq; running past the last
                // pair throws IndexOutOfRangeException, which the catch below handles.
                while (freq > freqAmpl[idx])
                {
                    idx += 2;
                }
                // A frequency at or below the first table frequency takes the first value without
                // interpolating.
                if (idx == 0)
                {
                    temp = freqAmpl[1];
                }
                else
                {
                    freq2 = freqAmpl[idx];
                    freq1 = freqAmpl[idx - 2];
                    ampl2_dB = 10.0 * Math.Log10(freqAmpl[idx + 1]);
                    ampl1_dB = 10.0 * Math.Log10(freqAmpl[idx - 1]);
                    // Example: pairs (1e9, 2) and (2e9, 8) at 1.5e9 give 3.01 dB and 9.03 dB
                    // endpoints, a midpoint of 6.02 dB and a returned value of 4.0.
                    temp = ampl1_dB + (freq - freq1) * (ampl2_dB - ampl1_dB) / (freq2 - freq1);
                    temp = Math.Pow(10.0, (temp / 10.0));
                }
                startSearchIdx = idx;
            }
            catch
            {
                startSearchIdx = idx;
                // Past the end of the table, idx points one pair beyond the last, so idx - 1 is
                // the last value and it is held constant.
                temp = freqAmpl[idx - 1];
            }
            return temp;
        }

        // In Look-up Table, all the table index are relative to the mech attn setting only when elec attn is off.
        // So if this function returns non-zero value, you need to lookup the excessADCNoise table based on the newly returned value
        // This function needs to be executed before executing this.CalculateDANL(), 
        // otherwise the marker noise level will be the wrong one.
        protected virtual double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] attenCorrection = new double[2];
            double preselectorBypassedAtten = m_GainComp.GetMeasuredMechAttenValueInDB((int)parms.MechAttenSetting);
            // The mechanical-only value is stored first because the electronic attenuation is
            // added to the same variable next.
            attenCorrection[1] = preselectorBypassedAtten;
            if (parms.EAttenState == true)
            {
                preselectorBypassedAtten += m_GainComp.GetMeasuredElecAttenValueInDB((int)parms.EAttenSetting);
            }
            attenCorrection[0] = preselectorBypassedAtten;

            return attenCorrection;
        }

        /// <summary>
        /// This function fires every time when there is a change in SystemNoiseModelAlignmentInfo.(Alignment Done)
        /// </summary>
        protected void SystemNoiseModelAlignmentInfoRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;
            double newValue = e.Value;

            // e.Index names the changed row, which is cast to NoiseModelAlg_Item; other rows are
            // ignored.
            switch (rowIndex)
            {
                case (int)NoiseModelAlg_Item.Alignment_Timestamp:
                    // Reloads only when a timestamp has already been recorded and the new one
                    // exceeds 1.0; the value is recorded in either case.
                    if (newValue > 1.0 && m_LastAlignTimeStamp >= 0.0)
                    {
                        LoadNoiseModelParameters();
                    }
                    m_LastAlignTimeStamp = newValue;
                    break;
                case (int)NoiseModelAlg_Item.Alignment_Complete:
                    // Any value of 1.0 or more marks the alignment complete, and lower values
                    // clear it, so a new alignment run can turn the calculation off.
                    m_Aligned = newValue >= 1.0 ? true : false;
                    break;
                case (int)NoiseModelAlg_Item.Not_Apply_TemperatureCorrection:
                    m_NotApplyTC = newValue >= 1.0 ? true : false;
                    break;
            }
        }

        /// <summary>
        /// The back-end table decides which path keys exist and creates their entries; every later
        /// table indexes those entries and expects its keys to be among them. Only the two
        /// temperature-slope loops catch lookups of missing keys.
        /// </summary>
        private void LoadNoiseModelParameters()
        {
            NoiseModelParamsG2 NoiseParam;
            AlignDataFactory calFactory = AlignDataFactory.Instance;

            // BackEndNoiseDensity
            BasicCalFile calFile = calFactory.GetCalFile("SystemNoiseModelBackEndNoiseDensity") as BasicCalFile;
            Dictionary<int, double> backEndNoise = calFile.GetTable();

            // Excess ADC Noise
            calFile = calFactory.GetCalFile("SystemNoiseModelExcessADCNoiseDensity") as BasicCalFile;
            Dictionary<int, double> excessADCNoise = calFile.GetTable();

            // Dither Noise
            calFile = calFactory.GetCalFile("SystemNoiseModelDitherNoiseDensity") as BasicCalFile;
            Dictionary<int, double> ditherNoise = calFile.GetTable();

            // Prefilter Noise
            calFile = calFactory.GetCalFile("SystemNoiseModelPrefilterNoiseDensity") as BasicCalFile;
            Dictionary<int, double> prefilterNoise = calFile.GetTable();

            // Noise Temperature of Alignment (Tcal)
            calFile = calFactory.GetCalFile("TempOfSystemNoiseModelAlignment") as BasicCalFile;
            Dictionary<int, double> noiseTempOfAlign = calFile.GetTable();

            // Noise Temperature Slope (S(BandPath))
            calFile = calFactory.GetCalFile("SystemNoiseTemperatureSlope") as BasicCalFile;
            Dictionary<int, double> noiseTempSlope = calFile.GetTable();

            // Noise Temperature Slope Adjust (SPreAdj(BandPath))
            calFile = calFactory.GetCalFile("SystemNoiseTemperatureSlopeMPBAdjust") as BasicCalFile;
            Dictionary<int, double> noiseTempSlopePreAdj = calFile.GetTable();

            foreach (KeyValuePair<int, double> pair in backEndNoise)
            {
                if (m_NoiseModelParameters.ContainsKey(pair.Key))
                {
                    NoiseParam = m_NoiseModelParameters[pair.Key] as NoiseModelParamsG2;
                }
                else
                {
                    NoiseParam = new NoiseModelParamsG2();
                    m_NoiseModelParameters.Add(pair.Key, NoiseParam);
                }
                NoiseParam.BackEndNoiseNPRU = pair.Value;

                System.Text.StringBuilder calFileName = new System.Text.StringBuilder();
                // Each path has its own front-end cal file named with the key as two digits; key 7
                // reads SystemNoiseModelFrontEndNoiseDensity07.
                calFileName.AppendFormat("SystemNoiseModelFrontEndNoiseDensity{0:D2}", pair.Key);
                calFile = calFactory.GetCalFile(calFileName.ToString()) as BasicCalFile;
                Dictionary<int, double> tempTable = calFile.GetTable();
                NoiseParam.FrontEndNoiseNPRU = new double[tempTable.Count];
                // The values are copied in the order the table's Values enumerate, and
                // ComputeFrontEndNoiseDensity reads them as alternating frequency and value
                // entries.
                tempTable.Values.CopyTo(NoiseParam.FrontEndNoiseNPRU, 0);
            }
            foreach (KeyValuePair<int, double> pair in excessADCNoise)
            {
                {
                    NoiseParam = m_NoiseModelParameters[pair.Key] as NoiseModelParamsG2;
                    NoiseParam.ExcessADCNoiseNPRU = pair.Value;
                }
            }
            foreach (KeyValuePair<int, double> pair in ditherNoise)
            {
                // Keys are split into a setting (thousands) and a path key (remainder): 2005 gives
                // path 5 and setting 2. The setting must be below 4 to fit the four-entry arrays.
                int key = pair.Key % 1000; //Removing ADC Setting 
                int ADCSett = pair.Key / 1000; //Removing Band and Path Info
                {
                    NoiseParam = m_NoiseModelParameters[key] as NoiseModelParamsG2;
                    NoiseParam.DitherNoiseNPRU[ADCSett] = pair.Value;
                }
            }
            foreach (KeyValuePair<int, double> pair in prefilterNoise)
            {
                int key = pair.Key % 1000; //Removing ADC Setting 
                int ADCSett = pair.Key / 1000; //Removing Band and Path Info
                {
                    NoiseParam = m_NoiseModelParameters[key] as NoiseModelParamsG2;
                    NoiseParam.PrefilterNoiseNPRU[ADCSett] = pair.Value;
                }
            }
            foreach (KeyValuePair<int, double> pair in noiseTempOfAlign)
            {
                {
                    NoiseParam = m_NoiseModelParameters[pair.Key] as NoiseModelParamsG2;
                    NoiseParam.TempOfAlign = pair.Value;
                }
            }
            foreach (KeyValuePair<int, double> pair in noiseTempSlope)
            {
                // The slope table's keys are converted to the band-path key form first; a key with
                // no entry makes NoiseParam null, and the exception is caught so that row is
                // skipped.
                int key = BandPathHashKey.BuildBandPathHashKeyInt(pair.Key);
                try
                {
                    NoiseParam = m_NoiseModelParameters[key] as NoiseModelParamsG2;
                    NoiseParam.TempSlope = pair.Value;
                }
                catch
                {
                }
            }
            // If the HW has the Preselector bypass, we need to adjust temp slope for the preselector bypass cases
            if (m_PreselBypassExist)
            {
                // These adjustments add to the slopes set by the loop above, so they must run
                // after it, and only when bypass hardware was found in Init.
                foreach (KeyValuePair<int, double> pair in noiseTempSlopePreAdj)
                {
                    // Removing the key while eliminating the pre-selector state .. as it should be to the end
                    int key = BandPathHashKey.BuildBandPathHashKeyInt(pair.Key);
                    try
                    {
                        NoiseParam = m_NoiseModelParameters[key] as NoiseModelParamsG2;
                        NoiseParam.TempSlope = NoiseParam.TempSlope + pair.Value;
                    }
                    catch
                    {
                    }
                }     
            }
        }
    }

    /// <summary>
    /// One band-path's noise model as loaded from the alignment cal files. The back-end, excess
    /// ADC, dither and prefilter values are linear densities that CalculateDANL sums; the
    /// temperature fields set the dB temperature term.
    /// </summary>
    public class NoiseModelParamsG2
    {
        private double[] m_frontEndNoiseNPRU;
        private double m_backEndNoiseNPRU;
        private double m_excessADCNoiseNPRU;
        private double[] m_ditherNoiseNPRU;
        private double[] m_prefilterNoiseNPRU;
        private double m_tempOfAlign;
        private double m_tempSlope;
        public NoiseModelParamsG2()
        {
            // The front-end array stays null until LoadNoiseModelParameters reads this path's
            // file.
            m_frontEndNoiseNPRU = null;
            m_backEndNoiseNPRU = 0.0;
            m_excessADCNoiseNPRU = 0.0;
            // Four entries each, indexed by the dither setting (0-3) and the RBW prefilter index
            // (0-3) chosen in CalculateDANL.
            m_ditherNoiseNPRU = new double[4];
            m_prefilterNoiseNPRU = new double[4];
            m_tempOfAlign = 0.0;
            m_tempSlope = 0.0;
        }
        public double[] FrontEndNoiseNPRU
        {
            get { return m_frontEndNoiseNPRU; }
            set { m_frontEndNoiseNPRU = value; }
        }
        public double BackEndNoiseNPRU
        {
            get { return m_backEndNoiseNPRU; }
            set { m_backEndNoiseNPRU = value; }
        }
        public double ExcessADCNoiseNPRU
        {
            get { return m_excessADCNoiseNPRU; }
            set { m_excessADCNoiseNPRU = value; }
        }
        public double[] DitherNoiseNPRU
        {
            get { return m_ditherNoiseNPRU; }
            set { m_ditherNoiseNPRU = value; }
        }
        public double[] PrefilterNoiseNPRU
        {
            get { return m_prefilterNoiseNPRU; }
            set { m_prefilterNoiseNPRU = value; }
        }
        public double TempOfAlign
        {
            get { return m_tempOfAlign; }
            set { m_tempOfAlign = value; }
        }
        public double TempSlope
        {
            get { return m_tempSlope; }
            set { m_tempSlope = value; }
        }
    }

    /// <summary>
    /// Holds the instrument settings that one CalculateDANL call reads: attenuation, detectors,
    /// RBW, dither and path states, plus per-band preamp gain, flatness variation and AIF
    /// attenuation arrays.
    /// </summary>
    public class NoiseCorrectionCompensatorParams
    {
        private int m_MechAttenSetting;
        private int m_EAttenSetting;
        private bool m_EAttenState;
        private int m_SweptMode;
        private int m_NumDetectors;
        private DetectorMode m_Detector1;
        private DetectorMode m_Detector2;
        private DetectorMode m_Detector3;
        private DetectorMode m_Detector4;
        private VBWAverageType m_AvgType; 
        private double m_VBW;
        private double m_RBW;
        private RBWType m_RBWType;
        private double m_NBWFactor;
        private double m_Span;
        private double m_SweepTime;
        private int m_SweepPoints;
        private bool m_IFStepGainState;
        private bool m_PreSelectorState;
        private bool m_LowBandSwitchOff;
        private ADCDitherMode m_ADCDither;

        // Stored as integer dB's, 26 bands across all models
        private double[] m_FlatnessVariation;
        private double[] m_PreampGain;
        private double[] m_AifAtten;
        private double m_NoiseCorrectionLimit;

        public NoiseCorrectionCompensatorParams()
        {
            m_MechAttenSetting = 0;
            m_EAttenSetting = 0;
            m_NumDetectors = 0;
            m_IFStepGainState = false;
            // The preselector is assumed in path by default, and that state becomes part of the
            // band-path key.
            m_PreSelectorState = true;
            m_EAttenState = false;
            m_LowBandSwitchOff = false;
            m_ADCDither = ADCDitherMode.Auto;

            // The per-band arrays are sized by the Mixed enum value, so every band numerically
            // below Mixed has a slot.
            m_PreampGain = new double[(int)MixFreqBandRouteSelectEnum.Mixed]; // Used for SetPreampGain, GetPreampGain
            m_FlatnessVariation = new double[(int)MixFreqBandRouteSelectEnum.Mixed]; // used for Average Noice Level
            m_AifAtten = new double[(int)MixFreqBandRouteSelectEnum.Mixed];

            for (int index = 0; index < (int)MixFreqBandRouteSelectEnum.Mixed; index++)
            {
                m_PreampGain[index] = 0.0;
                m_FlatnessVariation[index] = 0.0;
                m_AifAtten[index] = 0.0;  // Do not set the m_AifAtten setting to full attenuation value
            }

        }
        public int MechAttenSetting
        {
            get { return m_MechAttenSetting; }
            set { m_MechAttenSetting = value; }
        }
        public int EAttenSetting
        {
            get { return m_EAttenSetting; }
            set { m_EAttenSetting = value; }
        }
        public bool EAttenState
        {
            get { return m_EAttenState; }
            set { m_EAttenState = value; }
        }
        public int SweptMode
        {
            get { return m_SweptMode; }
            set { m_SweptMode = value; }
        }
        public int NumDetectors
        {
            get { return m_NumDetectors; }
            set { m_NumDetectors = value; }
        }
        public int SweepPoints
        {
            get { return m_SweepPoints; }
            set { m_SweepPoints = value; }
        }
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }
        public double  Span
        {
            get { return m_Span; }
            set { m_Span = value; }
        }
        public double RBW
        {
            get { return m_RBW; }
            set { m_RBW = value; }
        }
        public double VBW
        {
            get { return m_VBW; }
            set { m_VBW = value; }
        }
        public double NBWFactor
        {
            get { return m_NBWFactor; }
            set { m_NBWFactor = value; }
        }
        public RBWType RBWType
        {
            get { return m_RBWType; }
            set { m_RBWType = value; }
        }
        public VBWAverageType AvgType
        {
            get { return m_AvgType; }
            set { m_AvgType = value; }
        }
        public DetectorMode Detector1
        {
            get { return m_Detector1; }
            set { m_Detector1 = value; }
        }
        public DetectorMode Detector2
        {
            get { return m_Detector2; }
            set { m_Detector2 = value; }
        }
        public DetectorMode Detector3
        {
            get { return m_Detector3; }
            set { m_Detector3 = value; }
        }
        public DetectorMode Detector4
        {
            get { return m_Detector4; }
            set { m_Detector4 = value; }
        }
        public bool IFStepGainState
        {
            get { return m_IFStepGainState; }
            set { m_IFStepGainState = value; }
        }
        public double NoiseCorrectionLimit
        {
            get { return m_NoiseCorrectionLimit; }
            set { m_NoiseCorrectionLimit = value; }
        }
        public bool PreSelectorState
        {
            get { return m_PreSelectorState; }
            set { m_PreSelectorState = value; }
        }
        public bool LowBandSwitchOff
        {
            get { return m_LowBandSwitchOff; }
            set { m_LowBandSwitchOff = value; }
        }
        public ADCDitherMode ADCDither
        {
            get { return m_ADCDither; }
            set { m_ADCDither = value; }
        }

        /// <summary>
        /// Copies the scalar settings only; the per-band preamp gain, flatness variation and AIF
        /// attenuation arrays keep their current values.
        /// </summary>
        public void CopyFrom(NoiseCorrectionCompensatorParams source)
        {
            this.m_MechAttenSetting = source.m_MechAttenSetting;
            this.m_EAttenSetting = source.m_EAttenSetting;
            this.m_EAttenState = source.m_EAttenState;
            this.m_SweptMode = source.m_SweptMode;
            this.m_NumDetectors = source.m_NumDetectors;
            this.m_SweepPoints = source.m_SweepPoints;
            this.m_SweepTime = source.m_SweepTime;
            this.m_Span = source.m_Span;
            this.m_RBW = source.m_RBW;
            this.m_VBW = source.m_VBW;
            this.m_NBWFactor = source.m_NBWFactor;
            this.m_RBWType = source.RBWType;
            this.m_AvgType = source.AvgType;
            this.m_Detector1 = source.Detector1;
            this.m_Detector2 = source.Detector2;
            this.m_Detector3 = source.Detector3;
            this.m_Detector4 = source.Detector4;
            this.m_IFStepGainState = source.IFStepGainState;
            this.m_NoiseCorrectionLimit = source.NoiseCorrectionLimit;
            this.m_PreSelectorState = source.m_PreSelectorState;
            this.m_LowBandSwitchOff = source.m_LowBandSwitchOff;
            this.m_ADCDither = source.m_ADCDither;
        }

        public void SetPreampGain(MixFreqBandRouteSelectEnum band, double preampInDB)
        {
            // Setters index directly, so a band at or above the array length throws, while the
            // matching getter returns 0.0.
            m_PreampGain[(int)band] = preampInDB;
        }
        public double GetPreampGain(MixFreqBandRouteSelectEnum band)
        {
            if ((int)band < m_PreampGain.Length)
            {
                return m_PreampGain[(int)band];
            }
            else
            {
                return 0.0;
            }
        }
        public void SetFlatnessVariation(MixFreqBandRouteSelectEnum band, double flatnessVar)
        {
            m_FlatnessVariation[(int)band] = flatnessVar;
        }
        public double GetFlatnessVariation(MixFreqBandRouteSelectEnum band)
        {
            if ((int)band < m_FlatnessVariation.Length)
            {
                return m_FlatnessVariation[(int)band];
            }
            else
            {
                return 0.0;
            }
        }

        public void SetAifAttenValue(double[] aifAtten)
        {
            // Stores the caller's array itself, so later changes by the caller are visible here,
            // and its length sets which bands GetAifAtten returns 0.0 for.
            m_AifAtten = aifAtten;
        }
        public double GetAifAtten(MixFreqBandRouteSelectEnum band)
        {
            if ((int)band < m_AifAtten.Length)
            {
                return m_AifAtten[(int)band];
            }
            else
            {
                return 0.0;
            }
        }
    }
}
