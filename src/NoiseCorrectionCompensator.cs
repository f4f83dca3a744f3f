/*
 * Computes per-bucket displayed noise floor corrections for up to three detectors from
 * calibration-loaded noise models, measured gains and attenuator values. Cal file row-change
 * handlers fill a Hashtable of NoiseModelParameters keyed by band path, a table of band stop
 * frequencies and an excess ADC noise density, and CalculateDANL reads all of them, so Bind must
 * run and the rows must have arrived before DANL is calculated. For each bucket it sums linear
 * noise terms, scaling each by a gain derived from flatness, temperature and system gain. It then
 * converts the total to dBm in a 1 Hz bandwidth and adds temperature, attenuator and per-detector
 * marker offsets. An economy subclass swaps the band break table, and a separate gain compensator
 * takes its preamp gain from the mmWave input switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Secondary mm-wave Gain Compensator
    /// </summary>
    public class mmWaveSAGainCompensator : SAGainCompensator
    {
        /// <summary>
        /// Set in Bind; the as cast leaves it null if the hardware returned is not an
        /// mmWaveInputSwitch, and GetPreampGain dereferences it.
        /// </summary>
        private mmWaveInputSwitch m_mmWaveInputSwitch;

        /// <summary>
        /// The base binding runs first so the inherited hardware references exist before the switch
        /// is looked up.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_mmWaveInputSwitch = hwMgr.GetHardware("mmWaveInputSwitch") as mmWaveInputSwitch;
        }

        /// <summary>
        /// Calculates the User Preamp Gain
        /// </summary>
        protected override double GetPreampGain()
        {
            // The preamp gain here is only the switch's route gain added to zero, so Bind must
            // have run before this is called.
            double preampGain = 0.0;
            preampGain += m_mmWaveInputSwitch.PreampRouteGain;
            return preampGain;
        }
    }

    /// <summary>
    /// Abstract base class, to provide clients with handle to the singleton
    /// noise correction compensator.  This allows multiple implementations such as
    /// the default NoiseCorrectionCompensator class.
    /// </summary>
    public abstract class NoiseCorrectionCompensatorBase : CompensatorHw
    {
        public const int MAXDETECTORS = 3;
        public const int FREQBANDGROUPS = 2; // for zero span and nonzero span

        /// <summary>
        /// This method calculates the DANL based on the gain and noise floor
        /// compensation values.  It then sets the detector noise compensation fields in the
        /// data buckets passed in.
        /// </summary>
        /// <param name="parms">Instrument parameters.</param>
        /// <param name="bucketList">The data buckets for which to calculate DANL.</param>
        /// <param name="startIdx">The starting index in the bucketList.</param>
        public abstract void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, Int32 startIdx);

        /// <summary>
        /// Returns one dB offset per detector, sized MAXDETECTORS; entries at or beyond
        /// NumDetectors stay 0. Each entry is a detector- and averaging-specific offset plus
        /// 10·log10(NBW factor × RBW).
        /// </summary>
        protected virtual double[] CalculateMarkerNoiseCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] retVal = new double[MAXDETECTORS];
            double deltaDb = 0.0;
            double bin_BW = 0.0;
            double g1_LINEAR = 0.0, g2_LINEAR = 0.0, Mk_LOGAVG = 0.0;
            double simple_denom = 0.0;
            double r3D_Db = 0.0;
            double piVal = Math.PI;
            double sweepSpeed, nbwFactor = 0.0;
            double logRes;
            int aType;
            double x;
            double sweepTime;
            DetectorMode det;
            VBWAverageType averageType = VBWAverageType.Rms;

            double BW = parms.RBW;
            double VBW = parms.VBW;
            averageType = parms.AvgType;
            aType = parms.SweptMode;
            double span = parms.Span;
            sweepTime = parms.SweepTime;


            // The number of intervals between sweep points divides sweep time and span below; for
            // example, 1001 points give x = 1000, and 1 point gives 0, which is raised to 1.
            x = parms.SweepPoints - 1;
            if (x < 1.0)
            {
                // This prevents division by zero errors
                x = 1.0;
            }

            // determine NBW and detector DANL offsets
            if (aType == 1 || aType == 2)
            {
                // Swept modes 1 and 2 take the NBW factor from the parameters. In all other modes
                // it is fixed by the RBW filter type: 1.0559 for Gaussian, 1.0130 for Flatten and
                // 1.0 otherwise.
                nbwFactor = parms.NBWFactor;
            }
            else if (parms.RBWType == RBWType.Gaussian)
            {
                //nonzero span gaussian
                nbwFactor = 1.0559;
            }
            else if (parms.RBWType == RBWType.Flatten)
            {
                //nonzero span coarse gaussian
                nbwFactor = 1.0130;
            }
            else
            {
                //nonzero span and not gaussian
                nbwFactor = 1.0;
            }

            //convert nbwfactor to db
            r3D_Db = 10.0 * Math.Log10(nbwFactor * BW);

            // The bandwidth term added to every detector is 10·log10(nbwFactor × RBW); for
            // example, a Gaussian filter at 1 kHz in a mode other than 1 or 2 gives
            // 10·log10(1055.9) ≈ 30.24 dB.
            for (int i = 0; i < parms.NumDetectors; i++)
            {
                // Index 0 uses Detector1, index 1 uses Detector2 and any later index uses
                // Detector3.
                if (i == 0)
                {
                    det = parms.Detector1;
                }
                else if (i == 1)
                {
                    det = parms.Detector2;
                }
                else
                {
                    det = parms.Detector3;
                }

                // determine kiLog
                switch (det)
                {
                    // Averaging-style detectors pick three constants by averaging type. An
                    // averaging type outside Log, Power and Rms leaves them at the previous
                    // detector's values, or at zero on the first pass.
                    case DetectorMode.Ave:
                    case DetectorMode.Log:
                    case DetectorMode.LinNoOver:
                    case DetectorMode.SaPlus:
                        switch (averageType)
                        {
                            case VBWAverageType.Log:
                                g1_LINEAR = 2.71828;
                                g2_LINEAR = 4.35;
                                Mk_LOGAVG = 0.0;
                                break;
                            case VBWAverageType.Power:
                                g1_LINEAR = 2.19332;
                                g2_LINEAR = 4.86;
                                Mk_LOGAVG = -1.049;
                                break;
                            case VBWAverageType.Rms:
                                g1_LINEAR = 1.75381;
                                g2_LINEAR = 5.57;
                                Mk_LOGAVG = -2.506;
                                break;
                        }

                        if (aType == 1 || aType == 2)
                        {
                            // marker at CW frequency or in video bw determined mode
                            bin_BW = 2.0 * piVal * 1.499 * BW;
                            // The first estimate is 10·log10 of the natural log of (g1 + bin
                            // bandwidth × time per point), so it grows with the number of
                            // independent samples per point.
                            logRes = 10.0 * Math.Log10(Math.Log(g1_LINEAR + bin_BW * sweepTime / x));
                            // The norminv argument is 1 − 1/(2 + 3·VBW·sweepTime/x). For example,
                            // VBW·sweepTime/x = 1 gives p = 0.8, which falls in norminv's central
                            // region, and larger products push p toward 1.
                            simple_denom = g2_LINEAR / Math.Sqrt(1.0 + 1.056 * BW / (VBW * piVal)) * norminv(1.0 - 1.0 / (2.0 + 3.0 * VBW * sweepTime / x));
                            // The two estimates are merged as (a⁻⁴ + b⁻⁴)^(−1/4) around the offset
                            // Mk, which stays close to the smaller of the two magnitudes, so
                            // whichever limit is tighter dominates.
                            deltaDb = Mk_LOGAVG + 1.0 / Math.Pow((Math.Pow(logRes - Mk_LOGAVG, -4) + Math.Pow(simple_denom, -4)), 0.25);
                        }
                        else
                        {
                            //in nonzero span
                            sweepSpeed = Math.Truncate((1.30 + .38 * BW / VBW));
                            // In nonzero span, sweepSpeed truncates 1.30 + 0.38·RBW/VBW. For
                            // example, RBW = VBW gives 1 and RBW/VBW = 10 gives 5, and it scales
                            // the span covered per point relative to RBW.
                            deltaDb = 10.0 * Math.Log10(Math.Log(g1_LINEAR + 1.35 * span * sweepSpeed / (BW * x)));
                        }
                        break;
                    // Sample-style detectors use 10·log10(−ln(1 − 1/(2·d))). For example, Log
                    // averaging with no sweep term gives d = 0.79099, then 1 − 0.632 = 0.368, −ln
                    // of that ≈ 1, and so about 0 dB.
                    case DetectorMode.Sample:
                    case DetectorMode.LinOver:
                        switch (averageType)
                        {
                            case VBWAverageType.Log:
                                g1_LINEAR = .79099;
                                break;
                            case VBWAverageType.Power:
                                g1_LINEAR = .919;
                                break;
                            case VBWAverageType.Rms:
                                g1_LINEAR = 1.16365;
                                break;
                        }
                        if (aType == 1 || aType == 2)
                        {
                            // Combines the two bandwidths as 1/sqrt(1/A² + 1/B²) with A =
                            // 2π·1.499·RBW and B = π·VBW/2, so the narrower one sets the result.
                            bin_BW = 1.0 / Math.Sqrt(1.0 / Math.Pow((2.0 * piVal * 1.499 * BW), 2.0) + 1.0 / Math.Pow((VBW * piVal / 2.0), 2.0));
                            simple_denom = g1_LINEAR + bin_BW * sweepTime / x;
                            deltaDb = 10.0 * Math.Log10(-Math.Log(1.0 - 1.0 / (2 * simple_denom)));
                        }
                        else
                        {
                            //in nonzero span
                            sweepSpeed = Math.Truncate((1.30 + .38 * BW / VBW));
                            simple_denom = g1_LINEAR + 1.35 * span * sweepSpeed / (BW * x);
                            deltaDb = 10.0 * Math.Log10(-Math.Log(1.0 - 1.0 / (2.0 * simple_denom)));
                        }
                        break;
                    // Peak-style detectors use fixed offsets by averaging type. Power averaging
                    // uses −1.049 dB, or −1.351 dB in swept mode 2.
                    case DetectorMode.Frms:
                    case DetectorMode.Peak:
                    case DetectorMode.Neg:
                        switch (averageType)
                        {
                            case VBWAverageType.Log:
                                deltaDb = 0.0;
                                break;
                            case VBWAverageType.Power:
                                deltaDb = -1.049;
                                if (aType == 2) deltaDb = -1.351;
                                break;
                            case VBWAverageType.Rms:
                                deltaDb = -2.506;
                                break;
                        }
                        break;
                    case DetectorMode.Tsam:
                        // tsam
                        deltaDb = -1.049;
                        break;
                    // AutoPeak picks a value by RBW and then subtracts 6.4 dB; for example, RBW =
                    // 10 kHz falls in the middle band, giving 5.749 − 6.4 = −0.651 dB.
                    case DetectorMode.AutoPeak:
                        // determine kiAutoKPeak
                        if (BW < 1.41e3)
                        {
                            deltaDb = 2.858;
                        }
                        else if (BW <= 70.7e3)
                        {
                            deltaDb = 5.749;
                        }
                        else
                        {
                            deltaDb = 6.770;
                        }

                        deltaDb = deltaDb - 6.4;
                        break;
                    // Unlisted detector modes get no detector offset, so only the bandwidth term
                    // remains.
                    default:
                        deltaDb = 0.0;
                        break;
                }

                // add the default for the measurement type
                deltaDb = deltaDb + r3D_Db;

                // The stored value is the detector offset plus the shared bandwidth term.
                retVal[i] = deltaDb;
            }

            return retVal;
        }

        /// <summary>
        /// Inverse of the standard normal cumulative distribution by rational approximation, with a
        /// lower tail, a central region and an upper tail split at 0.02425 and 0.97575. For
        /// example, p = 0.5 gives q = 0 and so 0. Exactly 0 and 1 map to Double.MinValue and
        /// Double.MaxValue, and anything else outside [0, 1], including NaN, returns −999.
        /// </summary>
        protected double norminv(Double p)
        {
            Double[] a = new double[6]{-39.69683028665376,
            220.9460984245205,
            -275.9285104469687,
            138.357751867269,
            -30.66479806614716,
            2.506628277459239};
            Double[] b = new double[5] { -54.47609879822406,
            161.5858368580409,
            -155.6989798598866,
            66.80131188771972,
            -13.28068155288572 };
            Double[] c = new double[6] { -0.007784894002430293,
            -0.3223964580411365,
            -2.400758277161838,
            -2.549732539343734,
            4.374664141464968,
            2.938163982698783 };
            Double[] dNorm = new double[4] { 0.007784695709041462,
            0.3224671290700398,
            2.445134137142996,
            3.754408661907416 };

            Double q, r;

            // The lower tail works on q = sqrt(−2·ln p), which grows as p approaches 0.
            if (p > 0 & p < 0.02425)
            {
                q = Math.Sqrt(-2 * Math.Log(p));
                // Rational approximation for lower region
                r = (((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((dNorm[0] * q + dNorm[1]) * q + dNorm[2]) * q + dNorm[3]) * q + 1);
            }
            else if (p > 0.97575 & p < 1)
            {
                // The upper tail mirrors the lower one using 1 − p and negates the result, so the
                // two tails are symmetric.
                q = Math.Sqrt(-2 * Math.Log(1 - p));
                // Rational approximation for upper region
                r = -(((((c[0] * q + c[1]) * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) / ((((dNorm[0] * q + dNorm[1]) * q + dNorm[2]) * q + dNorm[3]) * q + 1);
            }
            else if (p >= 0.02425 & p <= 0.97575)
            {
                // The central region works on the offset from 0.5 and its square, so the result is
                // an odd function of p − 0.5.
                q = p - 0.5;
                r = q * q;
                r = (((((a[0] * r + a[1]) * r + a[2]) * r + a[3]) * r + a[4]) * r + a[5]) * q / (((((b[0] * r + b[1]) * r + b[2]) * r + b[3]) * r + b[4]) * r + 1);
            }
            else if (p == 0)
            {
                r = System.Double.MinValue;
            }
            else if (p == 1)
            {
                r = System.Double.MaxValue;
            }
            else
            {
                r = -999.0;
            }

            return r;
        }
    }

    /// <summary>
    /// Calculates DANL from a table of per-band-path noise models, a band stop frequency table and
    /// an excess ADC noise density. The gain and frequency response compensators it uses are bound
    /// in Bind, and the external USB preamp compensator is bound in ReBind. The tables start empty
    /// and are filled by derived classes.
    /// </summary>
    public class NoiseCorrectionCompensatorG1 : NoiseCorrectionCompensatorBase
    {
        /// <summary>
        /// Maps band path key strings to NoiseModelParameters. CalculateDANL reads an entry for
        /// each band path it meets, and the derived class's cal file handlers create and fill the
        /// entries.
        /// </summary>
        protected Hashtable m_NoiseModelParameters;
        /// <summary>
        /// Indexed by the integer value of the mix band enum. Each value is the stop frequency that
        /// scales the sloped noise term for its band.
        /// </summary>
        protected double[] m_BandStopFrequencies;
        /// <summary>
        /// Linear excess ADC noise density. CalculateDANL adds it, scaled by preselector gain, only
        /// while IF step gain is off.
        /// </summary>
        protected double m_ExcessADCNoiseDensityNPRU;
        /// <summary>
        /// Added in dB to the preselector gain, which scales the excess ADC noise term.
        /// </summary>
        protected double m_RfPreselSecondInputOffset; //not a cal file value per se, but used in noise calcs
        /// <summary>
        /// Bound in Bind. It supplies system gain and measured AIF, mechanical and electronic
        /// attenuator values.
        /// </summary>
        protected GainCompensator m_GainComp;
        /// <summary>
        /// Bound in Bind. It supplies the current temperature and whether the flatness and
        /// temperature corrections in each bucket apply.
        /// </summary>
        protected FreqRespCompensator m_FreqRespComp;
        /// <summary>
        /// Bound in ReBind; when it is null, the external USB preamp adjustment in CalculateDANL is
        /// skipped.
        /// </summary>
        protected ExternalUsbPreampCompensator m_ExtUsbComp;

        public NoiseCorrectionCompensatorG1()
        {
            // Starts every model value at zero. Stop frequency slots stay zero until the band
            // break rows arrive.
            m_ExcessADCNoiseDensityNPRU = 0.0;
            m_RfPreselSecondInputOffset = 0.0;
            m_NoiseModelParameters = new Hashtable();
            m_BandStopFrequencies = new double[26]; //consistency: up to 9 mixing path shifts for mixing bands 0 and 1
        }

        protected double RfPreselSecondInputOffset
        {
            set { m_RfPreselSecondInputOffset = value; }
            get { return m_RfPreselSecondInputOffset; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_FreqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
        }

        /// <summary>
        /// The external preamp compensator is looked up again on every ReBind before delegating to
        /// the base, so it can appear or disappear between bindings.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ExtUsbComp = hwMgr.GetHardware("ExternalUsbPreampCompensator") as ExternalUsbPreampCompensator;
            return base.ReBind(hwMgr);
        }

        /// <summary>
        /// Walks the buckets from startIdx, reloading band-dependent gains and model values only
        /// when the mix band changes from the previous bucket. Per bucket it sums the linear noise
        /// terms, converts the sum to dBm per 1 Hz, and writes one correction per active detector.
        /// Buckets before startIdx are left untouched.
        /// </summary>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, int startIdx)
        {
            double mixerGainDb = 0.0;
            double systemGainDb = 0.0;
            double systemGainLinear = 0.0;
            double preselGainDb = 0.0;
            double preselGainLinear = 0.0;
            double preampGainDb = 0.0;
            double preampGainLinear = 0.0;
            double flatInputNoiseLinear = 0.0;
            double backEndNoiseLinear = 0.0;
            double flatInputNoiseDensity = 0.0;
            double slopedInputNoiseDensity = 0.0;
            double inputNoiseLinear = 0.0;
            double interceptNoiseLinear = 0.0;
            double excessADCNoiseLinear = 0.0;
            double sumNoiseDb = 0.0;
            double freqStop = 0.0;
            double flatnessVariationInDb = 1.0;         // special handling needed when variation is above this limit
            double agc1HardCodedOffset = 0.0;
            double attenCorrection = 0.0;
            double stepGainOffset = 0.0;
            double aifAttenInDB = 0.0;
            double refAifAttenInDB = 0.0;
            double aifRefFactor = 0.0;

            DataBucket dataBucket;
            double inputNoiseDensityNPRU = 0.0, backEndNoiseDensityNPRU = 0.0;
            double ELO_NoiseDensityNPRU = 0.0;
            double tempSlope, tempDelta;
            MixFreqBandRouteSelectEnum currentMixBand = MixFreqBandRouteSelectEnum.InvalidBand;
            string bandPathKey = "";
            NoiseModelParameters noiseParameters;
            double flatnessVariation;
            bool backEndInFlatNoise = false;


            // An empty list returns before any hardware is queried, and a startIdx at or past
            // Count runs no iterations.
            if (bucketList.Count < 1)
            {
                return;
            }

            // Both corrections depend only on the parameters, so they are computed once for all
            // buckets.
            double[] compResults = CalculateAttenuationCorrection(parms);
            double[] markerNoiseCorrection = CalculateMarkerNoiseCorrection(parms);

            // Excess ADC noise is included only when IF step gain is off; otherwise that term is
            // zero.
            if (!parms.IFStepGainState)
            {
                excessADCNoiseLinear = m_ExcessADCNoiseDensityNPRU;
            }
            else
            {
                excessADCNoiseLinear = 0.0;
            }


            // loop through the buckets and set noise correction to Trace instruments
            for (int i = startIdx; i < bucketList.Count; i++)
            {
                // currentMixBand starts as InvalidBand, so the first bucket always loads band
                // values. Later buckets reload only when their band differs from the one before.
                dataBucket = bucketList[i];

                // Check if we need to re-calc and get new values for the gain and models
                if (currentMixBand != dataBucket.MixFreqBand)
                {
                    bool preselState, EattenState, lowBandSwitchOff;
                    bool isPreampEnabled;
                    currentMixBand = dataBucket.MixFreqBand;
                    // The band's flatness variation is compared with the 1 dB limit below to
                    // decide whether back-end noise is folded into the flat noise term.
                    flatnessVariation = parms.GetFlatnessVariation(currentMixBand);

                    //special handling for compensating "about 1dB high" gain curves caused by low sampling rate
                    aifAttenInDB = Math.Ceiling(parms.GetAifAtten(currentMixBand));
                    // Rounds the AIF attenuation up before the lookup; for example, 5.2 dB becomes
                    // 6. The correction is then the measured value at 6 dB minus the measured
                    // value at the reference setting, whose int cast truncates.
                    refAifAttenInDB = m_GainComp.ReferenceAifAttenValueInDB;
                    aifRefFactor = (m_GainComp.GetMeasuredAifAttenValueInDB((int)aifAttenInDB) -
                        m_GainComp.GetMeasuredAifAttenValueInDB((int)refAifAttenInDB));

                    // Band0 uses mechanical plus electronic attenuation from
                    // CalculateAttenuationCorrection. Every other band uses the mechanical value
                    // alone.
                    if (currentMixBand == MixFreqBandRouteSelectEnum.Band0)
                    {
                        agc1HardCodedOffset = compResults[0];
                    }
                    else
                    {
                        agc1HardCodedOffset = compResults[1];
                    }

                    // The enum value is used directly as the index into the stop frequency table,
                    // so it must be below its 26 slots.
                    freqStop = m_BandStopFrequencies[(int)currentMixBand];

                    // The preamp counts as enabled whenever the band's preamp gain is nonzero.
                    isPreampEnabled = !((parms.GetPreampGain(currentMixBand) == 0) ? true : false);
                    preselState = parms.PreSelectorState;
                    EattenState = parms.EAttenState;
                    lowBandSwitchOff = parms.LowBandSwitchOff;

                    // Hashtable returns null for a missing key, so an entry for this exact band
                    // path must already have been loaded from the cal files before this runs.
                    bandPathKey = BandPathHashKey.BuildBandPathHashKey(currentMixBand,
                            preselState,
                            isPreampEnabled,
                            EattenState,
                            lowBandSwitchOff
                            );

                    noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[bandPathKey];
                    inputNoiseDensityNPRU = noiseParameters.InputNoiseDensity;
                    backEndNoiseDensityNPRU = noiseParameters.BackEndNoiseDensity;
                    flatInputNoiseDensity = noiseParameters.FlatInputNoiseDensity;
                    slopedInputNoiseDensity = noiseParameters.SlopedInputNoiseDensity;

                    tempDelta = (m_FreqRespComp.CurrentTemperature - noiseParameters.TempAtNoiseCorrectionAdj);
                    tempSlope = noiseParameters.NoiseCorrectionTempSlope;
                    // Temperature term in dB is (current temperature − reference temperature) ×
                    // slope. For example, 35 °C against a reference of 25 °C at 0.01 dB/°C adds
                    // 0.1 dB.
                    attenCorrection = tempDelta * tempSlope;
                    //the noise model assume wideband IF, therefore, the mixer gain used for secondary is based on wideband IF.
                    if ((int)currentMixBand < 2)
                    {
                        // the mixer gain for secondary zone is based on wideband IF, need to use get the system gain with wideband IF here
                        systemGainDb = m_GainComp.GetSystemGainInDBPerPath(currentMixBand,
                                preselState,
                                (parms.GetPreampGain(currentMixBand) == 0 ? false : true),
                                EattenState,
                                lowBandSwitchOff,
                                IFTypes.Wide,
                                false
                                );
                    }
                    else
                    {
                        // the mixer gain for tertiary zone is based on narrow IF, but the gain linearization is done using 70MHz,
                        // need to get the system gain for 70 MHz here
                        systemGainDb = m_GainComp.GetSystemGainInDBPerPath(currentMixBand,
                                preselState,
                                (parms.GetPreampGain(currentMixBand) == 0 ? false : true),
                                EattenState,
                                lowBandSwitchOff,
                                IFTypes.Wide,
                                false
                                );
                    }

                    // The noise sum starts from the flat input noise density.
                    preampGainDb = parms.GetPreampGain(currentMixBand);
                    sumNoiseDb = flatInputNoiseDensity;
                    // When flatness varies by more than 1 dB and the back-end density is negative,
                    // the back-end density is added to the flat sum here. The flag then zeroes the
                    // per-bucket back-end term so it is not counted twice; for example, a
                    // variation of 1.5 with a back-end density of −0.2 lowers the sum by 0.2.
                    if (flatnessVariation > flatnessVariationInDb && backEndNoiseDensityNPRU < 0.0)
                    {
                        sumNoiseDb = sumNoiseDb + backEndNoiseDensityNPRU;
                        // need to flag true here cause I can't seem to decouple the two
                        backEndInFlatNoise = true;
                    }
                    else
                        backEndInFlatNoise = false;
                }

                // calculate the noise power for signal path
                interceptNoiseLinear = 0.0;
                // Despite its name, this accumulates the bucket's flatness and temperature
                // corrections in dB, each only if the frequency response compensator has that
                // correction enabled. The system gain is then subtracted; for example, 0.5 + 0.2 −
                // 10 gives a mixer gain of −9.3 dB.
                if (m_FreqRespComp.FlatnessCorrections)
                {
                    interceptNoiseLinear = interceptNoiseLinear + dataBucket.FlatnessCorrection;
                }
                if (m_FreqRespComp.TemperatureCorrections)
                {
                    interceptNoiseLinear = interceptNoiseLinear + dataBucket.TemperatureCorrection;
                }

                // systemGainDb = ideal gain 
                mixerGainDb = interceptNoiseLinear - systemGainDb;
                // adjusted gain for aif diffs in prewbif.
                stepGainOffset = mixerGainDb + aifRefFactor;

                // Preselector gain is mixer gain + AIF correction − preamp gain + second-input
                // offset. For example, −9.3 + 0.1 − 20 + 0 gives −29.2 dB. The step gain offset is
                // the same sum without the preamp and offset terms.
                preselGainDb = mixerGainDb + aifRefFactor - preampGainDb + RfPreselSecondInputOffset;

                // Each dB value becomes a power ratio by 10^(dB/10); for example, −10 dB gives
                // 0.1.
                systemGainLinear = Math.Pow(10.0, (mixerGainDb / 10.0));
                preselGainLinear = Math.Pow(10.0, (preselGainDb / 10.0));
                preampGainLinear = Math.Pow(10.0, (stepGainOffset / 10.0));

                // noise from the preselector
                inputNoiseLinear = inputNoiseDensityNPRU * systemGainLinear;

                // noise from the back end ADC
                if (backEndInFlatNoise)
                {
                    // special handling for sub 1dB flatness effects
                    // this special handling is needed for something like a 6GHz 50MHz span sweep done with the gain upset increased via optimize sweep times
                    flatInputNoiseLinear = 0.0;
                }
                else
                {
                    // Back-end density is scaled by the step gain offset ratio, which lives in the
                    // variable named for preamp gain.
                    flatInputNoiseLinear = backEndNoiseDensityNPRU * preampGainLinear;
                }

                // Frequency is floored at 1. The sloped density then grows linearly with frequency
                // relative to the band stop; for example, 3 GHz in a band stopping at 6 GHz gives
                // half the density.
                double ff = Math.Max(dataBucket.Frequency, 1);
                backEndNoiseLinear = slopedInputNoiseDensity * (ff / freqStop);

                // excess db of noise at the ADC
                double excessADCNoiseOut = excessADCNoiseLinear * preselGainLinear;

                // total noise out in the linear domain
                double noiseTotal = inputNoiseLinear + flatInputNoiseLinear + sumNoiseDb + backEndNoiseLinear + excessADCNoiseOut;

                // With an external USB preamp bound, a total of exactly zero is replaced by the
                // preamp's own noise density. Otherwise 0.005 is removed, the rest is divided by
                // the preamp's power gain, and its density is added; for example, (1.005 −
                // 0.005)/100 + 0.5 = 0.51.
                if (m_ExtUsbComp != null)
                {
                    if (noiseTotal == 0.0)
                    {
                        noiseTotal = m_ExtUsbComp.GetNoiseDensity_NPRU(dataBucket.Frequency);
                    }
                    else
                    {
                        ELO_NoiseDensityNPRU = m_ExtUsbComp.GetNoiseDensity_NPRU(dataBucket.Frequency);
                        double ELO_PreampGainLinear = m_ExtUsbComp.GetPreampGainAsPower(dataBucket.Frequency);
                        double noiseTotal_Deduct_ELO_GainandNoise = 1.0 * (noiseTotal - 0.005) / ELO_PreampGainLinear;
                        noiseTotal = noiseTotal_Deduct_ELO_GainandNoise + ELO_NoiseDensityNPRU;
                    }
                }

                // Do not calc log from a negative or zero value
                if (noiseTotal <= 1.0e-3)
                {
                    // Flooring at 1e−3 keeps the logarithm defined and caps the result at −180 dBm
                    // before offsets are added.
                    noiseTotal = 1.0e-3;
                }


                // A linear total of 1 maps to −150 dBm. The temperature term and the attenuator
                // offset chosen for the band are then added in dB.
                noiseTotal = (10.0 * Math.Log10(noiseTotal)) + (-150.0); //convert to dBm and scale to 1Hz BW
                noiseTotal = noiseTotal + attenCorrection;
                noiseTotal = noiseTotal + agc1HardCodedOffset;

                // Detector 1 is always written. Detectors 2 and 3 are written only when
                // NumDetectors reaches them, and otherwise keep their previous values.
                dataBucket.NoiseCorrectionForDetector1 = noiseTotal + markerNoiseCorrection[0];

                if (parms.NumDetectors >= 2)
                {
                    dataBucket.NoiseCorrectionForDetector2 = noiseTotal + markerNoiseCorrection[1];
                }

                if (parms.NumDetectors >= 3)
                {
                    dataBucket.NoiseCorrectionForDetector3 = noiseTotal + markerNoiseCorrection[2];
                }
            }
        }

        /// <summary>
        /// Returns two measured attenuator values in dB. Slot 1 is mechanical only, and slot 0 adds
        /// electronic attenuation when it is on; for example, 10.2 mechanical plus 4.9 electronic
        /// gives slot 0 = 15.1 and slot 1 = 10.2.
        /// </summary>
        protected virtual double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] values = new double[2];
            double attenCorrection;

            attenCorrection = m_GainComp.GetMeasuredMechAttenValueInDB(parms.MechAttenSetting);

            values[1] = attenCorrection; // mech

            if (parms.EAttenState)
            {
                attenCorrection = attenCorrection + m_GainComp.GetMeasuredElecAttenValueInDB(parms.EAttenSetting);
            }

            values[0] = attenCorrection; // mech + e

            return values;
        }
    }

    /// <summary>
    /// NoiseCorrectionCompensator calculates the noise floor for all instrument setup parameters.
    /// </summary>
    [CompensatorTypeAttribute
           (CompensatorAttributeType.CompensatorType.RFCompensator,
           CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)
    ]
    public class NoiseCorrectionCompensator : NoiseCorrectionCompensatorG1
    {
        /// <summary>
        /// Cal file names resolved through AlignDataFactory in Bind. They must be assigned before
        /// Bind for their handlers to be attached.
        /// </summary>
        public string InputNoiseDensityFile;
        public string BackEndNoiseDensityFile;
        public string FlatInputNoiseFile;
        public string InputNoiseSlopeFile;
        public string cf117File;
        public string cf106File;
        public string ExcessADCNoiseDensityFile;

        #region Constructor

        /// <summary>
        /// The table and stop frequency array come from the base constructor.
        /// </summary>
        public NoiseCorrectionCompensator()
        {

        }
        #endregion

        #region Compensator Implementation

        /// <summary>
        /// After base binding, each cal file's ItemChanged event is wired to the handler that
        /// stores its rows. A file that is not found, or is not a BasicCalFile, is skipped, and its
        /// values stay zero. The band breaks file is looked up by a fixed name rather than a field.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(InputNoiseDensityFile) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += InputNoiseDensityRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(BackEndNoiseDensityFile) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += BackEndNoiseDensityRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(FlatInputNoiseFile) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += FlatInputNoiseRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(InputNoiseSlopeFile) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += InputNoiseSlopeRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(cf117File) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += cf117RowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(cf106File) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += cf106RowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += MixingBandBreaksRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile(ExcessADCNoiseDensityFile) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += ExcessADCNoiseDensityRowChanged;
            }
        }

        /// <summary>
        /// Stores a row of the input noise density file as the InputNoiseDensity of the band path
        /// that the row index encodes.
        /// </summary>
        protected void InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            // Row index 0 and negative indexes are ignored, so they never create a table entry.
            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            // Get-or-create lets the six model files arrive in any order and fill the same entry.
            // A repeated row overwrites the earlier value.
            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.InputNoiseDensity = val;
        }

        /// <summary>
        /// Same get-or-create pattern as the input noise handler; it writes BackEndNoiseDensity,
        /// which CalculateDANL uses for both the flat back-end term and the flatness fold-in.
        /// </summary>
        protected void BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.BackEndNoiseDensity = val;
        }

        /// <summary>
        /// Same pattern; it writes FlatInputNoiseDensity, the starting value of the per-band noise
        /// sum in CalculateDANL.
        /// </summary>
        protected void FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.FlatInputNoiseDensity = val;
        }

        /// <summary>
        /// Same pattern; it writes SlopedInputNoiseDensity, which CalculateDANL scales by frequency
        /// over band stop frequency.
        /// </summary>
        protected void InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.SlopedInputNoiseDensity = val;
        }

        /// <summary>
        /// Same pattern; it writes the reference temperature that CalculateDANL subtracts from the
        /// current temperature.
        /// </summary>
        protected void cf117RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.TempAtNoiseCorrectionAdj = val;
        }

        /// <summary>
        /// Same pattern; it writes the dB per degree slope that multiplies the temperature
        /// difference.
        /// </summary>
        protected void cf106RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            NoiseModelParameters noiseParameters;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            string key = BandPathHashKey.BuildBandPathHashKey(index);

            if (m_NoiseModelParameters.ContainsKey(key))
            {
                noiseParameters = (NoiseModelParameters)m_NoiseModelParameters[key];
            }
            else
            {
                noiseParameters = new NoiseModelParameters();
                m_NoiseModelParameters.Add(key, noiseParameters);
            }


            noiseParameters.NoiseCorrectionTempSlope = val;
        }

        /// <summary>
        /// Only rows 1, 4, 7, …, 19 are kept, each stored at index / 3; for example, row 10 fills
        /// slot 3. This covers slots 0 to 6, and all other rows are ignored.
        /// </summary>
        protected void MixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int stopFreqIndex;
            int index = e.Index;
            switch (index)
            {
                case 1: // drop through
                case 4:
                case 7:
                case 10:
                case 13:
                case 16:
                case 19:
                    double val = e.Value;
                    stopFreqIndex = index / 3;
                    m_BandStopFrequencies[stopFreqIndex] = val;
                    break;
            }
        }

        /// <summary>
        /// Any row with a positive index overwrites the single excess ADC density, so the last such
        /// row received wins.
        /// </summary>
        protected void ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index <= 0)
            {
                return;
            }

            double val = e.Value;

            m_ExcessADCNoiseDensityNPRU = val;
        }

        #endregion
    }

    /// <summary>
    /// NoiseCorrectionCompensator calculates the noise floor for all instrument setup parameters with the economy mode
    /// </summary>
    public class NoiseCorrectionCompensatorEconomy : NoiseCorrectionCompensator
    {
        /// <summary>
        /// Calls base.Bind, then removes the standard mixing band break handler so that only the
        /// economy break table sets the stop frequencies.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base Bind attaches the standard band break handler, so it must run before that
            // handler is removed here.
            base.Bind(hwMgr);
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged -= MixingBandBreaksRowChanged;
            }

            calFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOMixingBandBreaks") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += DoubleVCOMixingBandBreaksRowChanged;
            }
        }

        /// <summary>
        /// Rows 1, 4, …, 25 map to slots 0 to 8 by index / 3; for example, row 25 fills slot 8. All
        /// other rows are ignored.
        /// </summary>
        private void DoubleVCOMixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            switch (index)
            {
                case 1: // drop through
                case 4:
                case 7:
                case 10:
                case 13:
                case 16:
                case 19:
                case 22:
                case 25:
                    double val = e.Value;
                    int stopFreqIndex = index / 3;
                    m_BandStopFrequencies[stopFreqIndex] = val;
                    break;
            }
        }
    }


    /// <summary>
    /// Noise model parameters of one band path, used by NoiseCorrectionCompensator.
    /// </summary>
    public class NoiseModelParameters
    {
        private double m_inputNoiseDensityNPRU; //input noise norm at preselector
        private double m_backEndNoiseDensityNPRU; //input noise norm at ADC
        private double m_flatInputNoiseNPRU; //flat version of input noise only valid for backend shifts
        private double m_slopedInputNoiseNPRU; //slope matched backend noise density
        private double m_tempAtNoiseCorrectionAdj; //reference temperature for temperature compensation
        private double m_noiseCorrectionTempSlope; //correction db/deg C
        private double m_eLONoiseDensityNPRU; //external LO noise norm

        /// <summary>
        /// All values start at zero, so any model term whose cal row has not arrived contributes
        /// nothing.
        /// </summary>
        public NoiseModelParameters()
        {
            m_inputNoiseDensityNPRU = 0.0;
            m_backEndNoiseDensityNPRU = 0.0;
            m_flatInputNoiseNPRU = 0.0;
            m_slopedInputNoiseNPRU = 0.0;
            m_tempAtNoiseCorrectionAdj = 0.0;
            m_noiseCorrectionTempSlope = 0.0;
            m_eLONoiseDensityNPRU = 0.0;
        }

        /// <summary>
        /// input noise norm at preselector
        /// </summary>
        public double InputNoiseDensity
        {
            set { m_inputNoiseDensityNPRU = value; }
            get { return m_inputNoiseDensityNPRU; }
        }

        /// <summary>
        /// input noise norm at ADC
        /// </summary>
        public double BackEndNoiseDensity
        {
            set { m_backEndNoiseDensityNPRU = value; }
            get { return m_backEndNoiseDensityNPRU; }
        }

        /// <summary>
        /// flat version of input noise only valid for backend shifts
        /// </summary>
        public double FlatInputNoiseDensity
        {
            set { m_flatInputNoiseNPRU = value; }
            get { return m_flatInputNoiseNPRU; }
        }

        /// <summary>
        /// slope matched backend noise density
        /// </summary>
        public double SlopedInputNoiseDensity
        {
            set { m_slopedInputNoiseNPRU = value; }
            get { return m_slopedInputNoiseNPRU; }
        }

        /// <summary>
        /// reference temperature for temperature compensation
        /// </summary>
        public double TempAtNoiseCorrectionAdj
        {
            set { m_tempAtNoiseCorrectionAdj = value; }
            get { return m_tempAtNoiseCorrectionAdj; }
        }

        /// <summary>
        /// correction db/deg C
        /// </summary>
        public double NoiseCorrectionTempSlope
        {
            set { m_noiseCorrectionTempSlope = value; }
            get { return m_noiseCorrectionTempSlope; }
        }

        /// <summary>
        /// external LO noise norm
        /// </summary>
        public double LONoiseDensity
        {
            set { m_eLONoiseDensityNPRU = value; }
            get { return m_eLONoiseDensityNPRU; }
        }
    }
}
