/*
 * Computes temperature corrections for a gain path: a level offset from the gap between the
 * current temperature and stored alignment temperatures, and a slope term that also scales with
 * distance from a reference frequency. The full constructor stores the alignment slopes and
 * temperatures, records whether the product family is CXA or CXI, and picks the reference
 * frequency from that family and the band. The offset formula is chosen from that family flag,
 * AlignedHighBand, and the case number that OffsetCompensation derives from the band and the
 * preselector, preamp and low-noise flags. The PAA variants return 0.0 unless the PAA option is
 * present.
 */
namespace HADS
{
    using Agilent.Physics;
    using System;

    public class TemperatureCompensation
    {
        private double m_driftOfCalibrator;
        private bool m_HighBandAlignedSystemGain;
        /// <summary>
        /// Set only by the full constructor; when true, the offset calculation uses the CXA/CXI
        /// formulas whatever AlignedHighBand holds.
        /// </summary>
        private bool m_IsCxa;
        private bool m_LowNoiseTemperatureCompensation;
        private MixFreqBandRouteSelectEnum m_Band;
        /// <summary>
        /// Reference frequency in Hz; the slope methods measure the frequency offset from it in
        /// GHz.
        /// </summary>
        private double m_refFreq;
        private double m_refSlopeRefTemp;
        private double m_RefSystemGainTemp;
        private double m_RefSystemGainTempSlope;
        private bool m_PreampTemperatureCompensation;
        private bool m_PreselectedTemperatureCompensation;
        private double m_slopeCorrTemp;
        private double m_slopeCorrTempPAA;
        private double m_slopeRefTemp;
        private double m_systemGainTemp;
        private double m_systemGainTempSlope;
        private double m_systemGainTempSlopePAA;
        private double m_tempAtTimeOfCalibratorAdjust;
        private double m_tempFlatBxNorm;
        private double m_tempOfCurrentSystemGainAlignment;
        private double m_tempOffsetB1Norm;
        private double m_tempOffsetBxNorm;
        /// <summary>
        /// When false, the unaligned non-CXA offset for bands other than RFBand0 and UWBand1 drops
        /// its reference-slope base term.
        /// </summary>
        private bool m_UseHighBandCalibrator;

        /// <summary>
        /// Leaves every temperature, slope, flag and the reference frequency at 0 or false, so the
        /// slope methods measure from 0 Hz until RefFrequency is set, and the offset uses the
        /// non-CXA formulas.
        /// </summary>
        public TemperatureCompensation()
        {
            this.m_UseHighBandCalibrator = true;
            this.AlignedHighBand = false;
        }

        public TemperatureCompensation(double slopeTemp, double slopeRef, double systGainSlope, double systGainTemp, double refSystGainSlope, double refSystemGainTemp, double refSlopeRefTemp, MixFreqBandRouteSelectEnum bandOfInterest, bool presel, bool preamp, bool lowNoise, double systGainSlopePAA, double slopeTempPAA)
        {
            this.Band = bandOfInterest;
            this.SlopeCorrTemp = slopeTemp;
            this.SlopeRefTemp = slopeRef;
            this.SystemGainTempSlope = systGainSlope;
            this.SystemGainTemp = systGainTemp;
            this.RefSystemGainTempSlope = refSystGainSlope;
            this.RefSystemGainTemp = refSystemGainTemp;
            this.RefSlopeRefTemp = refSlopeRefTemp;
            this.SlopeCorrTempPAA = slopeTempPAA;
            this.SystemGainTempSlopePAA = systGainSlopePAA;
            this.m_PreselectedTemperatureCompensation = presel;
            this.m_PreampTemperatureCompensation = preamp;
            this.m_LowNoiseTemperatureCompensation = lowNoise;
            this.m_UseHighBandCalibrator = true;
            this.AlignedHighBand = false;
            // ProductFamily must be non-null, because CompareTo is called on it; only a family
            // comparing equal to "CXA" or "CXI" selects the CXA path.
            string productFamily = PathModelOptions.Instance.ProductFamily;
            if ((productFamily.CompareTo("CXA") == 0) || (productFamily.CompareTo("CXI") == 0))
            {
                // CXA/CXI use 50 MHz in every band; other families use 50 MHz for RFBand0 and 4.8
                // GHz otherwise. The choice is fixed here, so setting Band later does not move the
                // reference frequency.
                this.RefFrequency = 50000000.0;
                this.m_IsCxa = true;
            }
            else
            {
                this.RefFrequency = bandOfInterest == MixFreqBandRouteSelectEnum.RFBand0 ? 50000000.0 : 4800000000.0;
                this.m_IsCxa = false;
            }
        }

        public virtual double CalculateTemperatureOffsetCompensation(double currentTemp)
        {
            double offset = 0.0;
            string productFamily = PathModelOptions.Instance.ProductFamily;
            if (!this.m_IsCxa)
            {
                // High-band-aligned systems pick one of five formulas by OffsetCompensation, and
                // case 0 gives no offset. For case 2 with currentTemp 30, SystemGainTemp 25, slope
                // 0.01, calibrator-adjust temperature 20 and drift 0.002, the result is 5 × 0.01 +
                // 5 × 0.002 = 0.06.
                if (this.AlignedHighBand)
                {
                    switch (this.OffsetCompensation)
                    {
                        case 1:
                            offset = (currentTemp - this.SlopeRefTemp) * this.SystemGainTempSlope;
                            break;

                        case 2:
                            offset = ((currentTemp - this.SystemGainTemp) * this.SystemGainTempSlope) + ((this.SystemGainTemp - this.TempAtTimeOfCalibratorAdjust) * this.DriftOfCalibrator);
                            break;

                        case 3:
                            // Case 2 plus a correction for the gap between the alignment and slope
                            // reference temperatures, scaled by the difference of the two slopes.
                            offset = (((currentTemp - this.SystemGainTemp) * this.SystemGainTempSlope) + ((this.SystemGainTemp - this.TempAtTimeOfCalibratorAdjust) * this.DriftOfCalibrator)) + ((this.SystemGainTemp - this.SlopeRefTemp) * (this.SystemGainTempSlope - this.RefSystemGainTempSlope));
                            break;

                        case 4:
                            offset = ((currentTemp - this.SystemGainTemp) * this.RefSystemGainTempSlope) + ((this.SystemGainTemp - this.TempFlatBxNorm) * this.TempOffsetB1Norm);
                            break;

                        case 5:
                            offset = ((currentTemp - this.SystemGainTemp) * this.SystemGainTempSlope) + ((this.SystemGainTemp - this.TempFlatBxNorm) * ((this.TempOffsetBxNorm + this.SystemGainTempSlope) - this.RefSystemGainTempSlope));
                            break;

                        default:
                            offset = 0.0;
                            break;
                    }
                }
                else
                {
                    // Unaligned: starts from the reference slope times the distance from
                    // RefSystemGainTemp; bands other than RFBand0 and UWBand1 then add
                    // (currentTemp − SlopeRefTemp) × (slope − reference slope). E.g. currentTemp
                    // 30, RefSystemGainTemp 25, reference slope 0.01, SlopeRefTemp 20 and slope
                    // 0.03 give 0.05 + 0.2 = 0.25, or 0.2 when the high-band calibrator is off and
                    // the base term is discarded.
                    offset = currentTemp - this.RefSystemGainTemp;
                    offset *= this.RefSystemGainTempSlope;
                    if ((this.Band != MixFreqBandRouteSelectEnum.UWBand1) && (this.Band != MixFreqBandRouteSelectEnum.RFBand0))
                    {
                        if (!this.m_UseHighBandCalibrator)
                        {
                            offset = 0.0;
                        }
                        offset += (currentTemp - this.SlopeRefTemp) * (this.SystemGainTempSlope - this.RefSystemGainTempSlope);
                    }
                }
            }
            else
            {
                // CXA/CXI: RFBand0 keeps the reference-slope term, and any other band replaces it
                // entirely with the band slope measured from SlopeRefTemp, minus the reference
                // slope times the gap between RefSystemGainTemp and RefSlopeRefTemp.
                offset = currentTemp - this.RefSystemGainTemp;
                offset *= this.RefSystemGainTempSlope;
                if (this.Band != MixFreqBandRouteSelectEnum.RFBand0)
                {
                    offset = ((currentTemp - this.SlopeRefTemp) * this.SystemGainTempSlope) - ((this.RefSystemGainTemp - this.RefSlopeRefTemp) * this.RefSystemGainTempSlope);
                }
            }
            return offset;
        }

        public virtual double CalculateTemperatureOffsetCompensationPAA(double currentTemp)
        {
            double offset = 0.0;
            if (PathModelOptions.Instance.IsOption("PAA"))
            {
                // The PAA term measures from SlopeRefTemp while the system term measures from
                // RefSystemGainTemp, and the two are summed.
                double tempDelta = currentTemp - this.SlopeRefTemp;
                double paaTerm = tempDelta * this.SystemGainTempSlopePAA;
                tempDelta = currentTemp - this.RefSystemGainTemp;
                double systemTerm = tempDelta * this.SystemGainTempSlope;
                offset = paaTerm + systemTerm;
            }
            return offset;
        }

        public double CalculateTemperatureSlopeCompensation(double currentTemp, double freq)
        {
            // The frequency offset is converted from Hz to GHz; e.g. reference 4.8e9 and freq
            // 6.8e9 give 2 GHz, and with a temperature delta of 10 and slope 0.005 the result is
            // 10 × 2 × 0.005 = 0.1. Below the reference frequency the sign flips.
            double freqOffset = freq - this.m_refFreq;
            double tempDelta = currentTemp - this.m_slopeRefTemp;
            freqOffset /= 1000000000.0;
            return ((tempDelta * freqOffset) * this.m_slopeCorrTemp);
        }

        /// <summary>
        /// Adds a PAA slope term from SlopeRefTemp to the system slope term, which here measures
        /// temperature from RefSystemGainTemp instead of SlopeRefTemp; returns 0.0 without the PAA
        /// option.
        /// </summary>
        public double CalculateTemperatureSlopeCompensationPAA(double currentTemp, double freq)
        {
            double freqOffset = freq - this.m_refFreq;
            double compensation = 0.0;
            if (PathModelOptions.Instance.IsOption("PAA"))
            {
                freqOffset /= 1000000000.0;
                double tempDelta = currentTemp - this.m_slopeRefTemp;
                double paaTerm = (tempDelta * freqOffset) * this.m_slopeCorrTempPAA;
                tempDelta = currentTemp - this.RefSystemGainTemp;
                double systemTerm = (tempDelta * freqOffset) * this.m_slopeCorrTemp;
                compensation = paaTerm + systemTerm;
            }
            return compensation;
        }

        /// <summary>
        /// Multiplies the gap between SystemGainTemp and TempAtTimeOfCalibratorAdjust in offset
        /// cases 2 and 3.
        /// </summary>
        public double DriftOfCalibrator
        {
            get
            {
                return this.m_driftOfCalibrator;
            }
            set
            {
                this.m_driftOfCalibrator = value;
            }
        }

        /// <summary>
        /// Write-only; read only by the unaligned non-CXA branch of the offset calculation.
        /// </summary>
        public bool HighBandCalibrator
        {
            set
            {
                this.m_UseHighBandCalibrator = value;
            }
        }

        public double RefSlopeRefTemp
        {
            get
            {
                return this.m_refSlopeRefTemp;
            }
            set
            {
                this.m_refSlopeRefTemp = value;
            }
        }

        public double RefSystemGainTemp
        {
            get
            {
                return this.m_RefSystemGainTemp;
            }
            set
            {
                this.m_RefSystemGainTemp = value;
            }
        }

        public double RefSystemGainTempSlope
        {
            get
            {
                return this.m_RefSystemGainTempSlope;
            }
            set
            {
                this.m_RefSystemGainTempSlope = value;
            }
        }

        /// <summary>
        /// Tests run in order and the first match wins, so case 1 takes any preselected band other
        /// than RFBand0 that has neither preamp nor low-noise compensation. RFBand0 gives 2;
        /// UWBand1 gives 2 when unpreselected or 4 when preselected with preamp or low noise; other
        /// bands give 3 when unpreselected or 5 when preselected with preamp or low noise. Every
        /// band and flag combination matches one of these tests.
        /// </summary>
        private int OffsetCompensation
        {
            get
            {
                if (((this.m_Band != MixFreqBandRouteSelectEnum.RFBand0) && this.m_PreselectedTemperatureCompensation) && (!this.m_PreampTemperatureCompensation && !this.m_LowNoiseTemperatureCompensation))
                {
                    return 1;
                }
                if ((this.m_Band == MixFreqBandRouteSelectEnum.RFBand0) || ((this.m_Band == MixFreqBandRouteSelectEnum.UWBand1) && !this.m_PreselectedTemperatureCompensation))
                {
                    return 2;
                }
                if (((this.m_Band != MixFreqBandRouteSelectEnum.RFBand0) && (this.m_Band != MixFreqBandRouteSelectEnum.UWBand1)) && !this.m_PreselectedTemperatureCompensation)
                {
                    return 3;
                }
                if (((this.m_Band != MixFreqBandRouteSelectEnum.RFBand0) && (this.m_Band == MixFreqBandRouteSelectEnum.UWBand1)) && (this.m_PreselectedTemperatureCompensation && (this.m_PreampTemperatureCompensation || this.m_LowNoiseTemperatureCompensation)))
                {
                    return 4;
                }
                if ((((this.m_Band != MixFreqBandRouteSelectEnum.RFBand0) && (this.m_Band != MixFreqBandRouteSelectEnum.UWBand1)) && this.m_PreselectedTemperatureCompensation) && (this.m_PreampTemperatureCompensation || this.m_LowNoiseTemperatureCompensation))
                {
                    return 5;
                }
                return 0;
            }
        }

        /// <summary>
        /// Write-only reference frequency in Hz, overriding the constructor's choice for the slope
        /// methods.
        /// </summary>
        public double RefFrequency
        {
            set
            {
                this.m_refFreq = value;
            }
        }

        /// <summary>
        /// Selects between the five-case formulas and the unaligned formula for non-CXA products;
        /// ignored for CXA/CXI.
        /// </summary>
        public bool AlignedHighBand
        {
            get
            {
                return this.m_HighBandAlignedSystemGain;
            }
            set
            {
                this.m_HighBandAlignedSystemGain = value;
            }
        }

        public MixFreqBandRouteSelectEnum Band
        {
            get
            {
                return this.m_Band;
            }
            set
            {
                this.m_Band = value;
            }
        }

        public double SlopeCorrTemp
        {
            get
            {
                return this.m_slopeCorrTemp;
            }
            set
            {
                this.m_slopeCorrTemp = value;
            }
        }

        public double SlopeCorrTempPAA
        {
            get
            {
                return this.m_slopeCorrTempPAA;
            }
            set
            {
                this.m_slopeCorrTempPAA = value;
            }
        }

        public double SlopeRefTemp
        {
            get
            {
                return this.m_slopeRefTemp;
            }
            set
            {
                this.m_slopeRefTemp = value;
            }
        }

        public double SystemGainTemp
        {
            get
            {
                return this.m_systemGainTemp;
            }
            set
            {
                this.m_systemGainTemp = value;
            }
        }

        public double SystemGainTempSlope
        {
            get
            {
                return this.m_systemGainTempSlope;
            }
            set
            {
                this.m_systemGainTempSlope = value;
            }
        }

        public double SystemGainTempSlopePAA
        {
            get
            {
                return this.m_systemGainTempSlopePAA;
            }
            set
            {
                this.m_systemGainTempSlopePAA = value;
            }
        }

        public double TempAtTimeOfCalibratorAdjust
        {
            get
            {
                return this.m_tempAtTimeOfCalibratorAdjust;
            }
            set
            {
                this.m_tempAtTimeOfCalibratorAdjust = value;
            }
        }

        /// <summary>
        /// Reference temperature for cases 4 and 5 of the offset calculation.
        /// </summary>
        public double TempFlatBxNorm
        {
            get
            {
                return this.m_tempFlatBxNorm;
            }
            set
            {
                this.m_tempFlatBxNorm = value;
            }
        }

        public double TempOfCurrentSystemGainAlignment
        {
            get
            {
                return this.m_tempOfCurrentSystemGainAlignment;
            }
            set
            {
                this.m_tempOfCurrentSystemGainAlignment = value;
            }
        }

        /// <summary>
        /// Per-unit term used only by case 4.
        /// </summary>
        public double TempOffsetB1Norm
        {
            get
            {
                return this.m_tempOffsetB1Norm;
            }
            set
            {
                this.m_tempOffsetB1Norm = value;
            }
        }

        /// <summary>
        /// Per-unit term used only by case 5, added there to the difference between the band and
        /// reference slopes.
        /// </summary>
        public double TempOffsetBxNorm
        {
            get
            {
                return this.m_tempOffsetBxNorm;
            }
            set
            {
                this.m_tempOffsetBxNorm = value;
            }
        }
    }
}
