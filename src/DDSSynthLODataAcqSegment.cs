using System;
using Agilent.Physics;
using Agilent.SAPhysics.DataTypes;
using Agilent.Physics.HardwareManagerWrapper;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class DDSSynthLODataAcqSegment : LODataAcqSegment, ICloneable
    {
        /// <summary>
        /// Each dead-LO retry lowers the sweep rate to 90 % of the current rate.
        /// </summary>
        const double SweepRateReductionFactor = 0.9;

        #region SegControlConsts Class

        private class SegControlConsts
        {
            /// <summary>
            /// Below this bucket count no extra bucket period is added to the stop-side overshoot.
            /// </summary>
            public const int MinRetracePatchBkts = 100;
            public const int WBPathFreqDivide = 4;
            // 24 bit step count
            public const int MaxStepRateCount = 0xFFFFFF;
        }
        #endregion // SegControlConsts Class

        /// <summary>
        /// R and N are set only in Apply; before Apply they are 0, and DDSFreq then divides by zero
        /// for the divider-based modes.
        /// </summary>
        private int m_Divider_R;                                                          //Actual R to be programed into GS
        private int m_ESOT_N;		                                                  //Actual N to be programed into GS
        private double m_DDSRefFreq;                                                      //Actual Ref Freq
        private double m_DDSUpdateClkFreq;		                                          //DDS update clock
        private bool m_WBPLLW_NoiseFilterOn;                                              //enable loop filter
        private bool m_BandLock;

        #region Constructor
        /// <summary>
        /// Reference select 1 (7.2 GHz) is the default; the base receives a fixed 1 in place of
        /// loBand, and loBand is kept in m_LOBand.
        /// </summary>
        public DDSSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int loBand, LOMode loMode)
            : base(nBuckets, ifFreq, loHarmonic, 1, loMode)
        {
            this.RefSelect = 1;
            m_LOBand = loBand;
            m_BandLock = false;
            m_GateBackupNFStep = 0.0;
            m_StepRateCount = 1;
            m_WBPLLW_NoiseFilterOn = false;
            PreSweepTime = DDSSynthesizer.GetPreSweepTime(loMode);
            m_DataAcqStart = new DDSSynthLOFreqInfo(this);
            m_DataAcqStop = new DDSSynthLOFreqInfo(this);
            m_Start = new DDSSynthLOFreqInfo(this);
            m_Stop = new DDSSynthLOFreqInfo(this);
        }
        #endregion	// end of constructor

        #region Reference Properties
        public override double RefFreq
        {
            get { return m_DDSRefFreq; }
        }
        public override int RefSelect
        {
            set
            {
                if (0 == value)
                {
                    m_RefSelect = 0;
                    m_DDSRefFreq = 4.8e9;
                }
                else
                {
                    m_RefSelect = 1;
                    m_DDSRefFreq = 7.2e9;
                }
                // The update clock is the reference divided by 24: 7.2e9 gives 300 MHz and 4.8e9
                // gives 200 MHz. GetSpurHarmonic uses it as its clock fundamental.
                m_DDSUpdateClkFreq = m_DDSRefFreq / 24;
            }	// end of set
        }    // end of RefSelect property
        public bool WBPLLWNoiseFilterOn
        {
            get { return m_WBPLLW_NoiseFilterOn; }
        }
        #endregion // Reference Properties

        #region Sweep Control Properties

        public int Divider
        {
            get { return m_Divider_R; }
        }  // end of Divider property

        public int ESOT
        {
            get { return m_ESOT_N; }
        }  // end of ESOT property
        #endregion // Sweep Control Properties

        #region DDSSynthesizer2.ShortGateLengthSwitchPoint property
        override public double ShortGateLengthSwitchPoint
        {
            // A switch point of 0 means short gate lengths never switch here.
            get { return 0; }
        }
        #endregion // DDSSynthesizer2.ShortGateLengthSwitchPoint property
        public bool BandLock
        {
            get { return m_BandLock; }
            // When true, the R searches accept a candidate even if its DDS range falls outside the
            // band limits.
            set { m_BandLock = value; }
        }

        #region DDSSynthesizer.Apply instance operation
        ///<summary>
        /// <para>
        /// Applies proper start and stop LO frequencies and sweep times to
        /// an LODataAcqSegment.  This operator should be called after the
        /// desired Mode, SegmentType and data acquisition start and stop
        /// properties have been set.
        ///</para>
        ///<para>
        /// The LO start and stop frequencies are calculated from
        /// mixer equations and the Mode.  The DDS R and N values are then
        /// chosen for the LO mode.
        ///</para>
        ///</summary>
        public override void Apply()
        {
            // Apply has two loops: the inner one shrinks the acquisition sweep until the offset LO
            // start and stop no longer cross a dead LO limit, and the outer one reruns everything
            // when the mode switch falls back to a different LOMode.
            double tempSweepRate;
            bool newApplyDone;
            bool invalidSLO;

            do
            {
                newApplyDone = false;
                // Holds the lowest sweep rate reached by the dead-LO retries; it is written back
                // to MaximumSweepRate only at the end.
                tempSweepRate = this.MaximumSweepRate;
                do
                {
                    invalidSLO = false;
                    if (SegmentType.Acquisition == this.SegmentType)
                    {
                        // Non-zero span acquisition
                        if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
                        {
                            double dataAcqSlope, fullSpanSlope;
                            // Data acq sweep rate
                            dataAcqSlope = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;
                            // Phase slope times the pre/postsweep add a LO tracking error. 
                            // This error is corrected at the start of use (by the next segment).
                            fullSpanSlope = dataAcqSlope;
                            double postSSMCorrectionErr = 0.0;
                            if (NBuckets > SegControlConsts.MinRetracePatchBkts)
                            {
                                // Adds one bucket period to the stop overshoot; for example, 10 ms
                                // over 1001 buckets adds 10 µs.
                                postSSMCorrectionErr = m_DataAcqSweepTime / (NBuckets - 1);
                            }

                            // Mode is always set to Swept here, so the Stepped branch below is
                            // never taken from this point.
                            m_SweepMode = LOSweepMode.Swept;
                            // Start offset on the pre-sweep, since on start of data acq, LO start frequenecy will be set
                            m_Start.Freq = m_DataAcqStart.Freq - (fullSpanSlope * PreSweepTime);
                            // Stop offset on the postsweep, tpi and the extended acq time is to get final data, since on start of retrace, LO stop frequency will be set
                            m_Stop.Freq = m_DataAcqStop.Freq + fullSpanSlope * (PostSweepTime + ExtendSweepTime + postSSMCorrectionErr);

                            // If DDS LO goes outside the band, adjust data acq sweep to fit after offsets.
                            if (LOMode != LOMode.FastScalarBandwidth)
                            {
                                // Check dead LO limits
                                if ((DDSSynthesizer.MinLOFreq > m_Start.LOFreq && DDSSynthesizer.MinLOFreq < m_DataAcqStart.LOFreq) ||
                                    (DDSSynthesizer.MaxLOFreq < m_Start.LOFreq && DDSSynthesizer.MaxLOFreq > m_DataAcqStart.LOFreq))
                                {
                                    // Only a pre-sweep that carries the LO across a limit from the
                                    // valid side counts; an acquisition start that is already
                                    // outside does not force a retry.
                                    invalidSLO = true; // reiterate since the minimum LO frequency was changed.
                                }
                                if ((DDSSynthesizer.MaxLOFreq < m_Stop.LOFreq && DDSSynthesizer.MaxLOFreq > m_DataAcqStop.LOFreq) ||
                                    (DDSSynthesizer.MinLOFreq > m_Stop.LOFreq && DDSSynthesizer.MinLOFreq < m_DataAcqStop.LOFreq))
                                {
                                    invalidSLO = true; // reiterate since the maximum LO frequency was changed.
                                }
                            }
                            m_SweepRate = Math.Abs(dataAcqSlope);
                            // Divides by the signed slope, so the sweep time stays positive for
                            // downward sweeps too.
                            m_SweepTime = (m_Stop.Freq - m_Start.Freq) / dataAcqSlope;
                            m_ActualSweepTime = m_SweepTime;

                            if (m_SweepMode == LOSweepMode.Swept)
                            {
                                m_ResolutionStatus = ResolutionStatus.OK;
                                m_NFStep = 0;
                            }
                            else if (m_SweepMode == LOSweepMode.Stepped)
                            {
                                m_ResolutionStatus = ResolutionStatus.Stepped;
                                CalcStepParameters();
                            }
                        }
                        // Zero-span acquisition
                        else
                        {
                            m_ResolutionStatus = ResolutionStatus.NA;
                            this.ApplyDelayCompensation = false;

                            m_Start.Freq = m_DataAcqStart.Freq;
                            m_Stop.Freq = m_DataAcqStop.Freq;
                            //
                            // If last acquisition sweep time is given a value of 0
                            // and this segment has been applied to a ZeroSpan Tune segment,
                            // reset the Tune Segment type to a Normal Sweep segment type
                            // - issue found in Sweep_Status_Tests.sln
                            //
                            if (m_DataAcqSweepTime == 0)
                            {
                                // A zero acquisition time leaves m_SweepTime at its previous value
                                // and marks the segment as a tune.
                                m_SweepMode = LOSweepMode.ZeroSpan | LOSweepMode.Tune;
                            }
                            else
                            {
                                m_SweepMode = LOSweepMode.ZeroSpan;
                                m_SweepTime = m_DataAcqSweepTime;
                            }

                            m_SweepRate = 0;
                            m_ActualSweepTime = m_SweepTime;
                        }
                    }
                    else if (SegmentType.Transition == this.SegmentType
                             || SegmentType.Retrace == this.SegmentType)
                    {
                        // Transition and retrace segments have no separate acquisition range, so
                        // the acquisition range becomes a copy of the LO start and stop.
                        m_DataAcqStart = (DDSSynthLOFreqInfo)m_Start.Clone();
                        m_DataAcqStop = (DDSSynthLOFreqInfo)m_Stop.Clone();

                        if (m_Stop.Freq != m_Start.Freq)
                        {
                            m_SweepMode = LOSweepMode.Swept;
                            // Uses the m_SweepRate left from earlier; a zero rate here gives an
                            // infinite sweep time.
                            m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                        }
                        else
                        {
                            if (m_DataAcqSweepTime != 0)
                            {
                                m_SweepTime = m_DataAcqSweepTime;
                            }
                            m_SweepMode = LOSweepMode.ZeroSpan;
                            this.ApplyDelayCompensation = false;
                        }
                    }
                    else
                    {
                        throw (new Exception("DDSSynthLODataAcqSegment::Apply(): Unsupported SegmentType"));
                    }

                    if (invalidSLO)
                    {
                        // Lengthens the acquisition time so the same span is covered at 90 % of
                        // the rate; the next pass then uses the slower slope and its smaller
                        // offsets.
                        m_DataAcqSweepTime = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / (m_SweepRate * SweepRateReductionFactor);
                        if (tempSweepRate > (m_SweepRate * SweepRateReductionFactor))
                            tempSweepRate = m_SweepRate * SweepRateReductionFactor;
                        // re-calc sweep parameters after dead LO segment correction
                    }

                } while (invalidSLO);  // dead LO calc
                int bestR;

                switch (this.LOMode)
                {
                    // XO mode
                    case LOMode.FastScalarBandwidth:
                        {
                            double xOnlySpurDistanceEer = 0;
                            DDSStandardSpurDataCalRow spurHarm;
                            // Zero span condition, find DDS zero span sweep range
                            DDSSynthLOFreqInfo spurRangeStart = (DDSSynthLOFreqInfo)this.m_DataAcqStart.Clone();
                            DDSSynthLOFreqInfo spurRangeStop = (DDSSynthLOFreqInfo)this.m_DataAcqStop.Clone();
                            // The names are swapped: freqMaxDb is the start DDS frequency and
                            // freqMinDb is the stop. They are later stored as the low and high
                            // spur limits in that same order.
                            double freqMaxDb = (double)spurRangeStart.DDSFreq;
                            double freqMinDb = (double)spurRangeStop.DDSFreq;

                            // Zero Span Condition - Spur acquisition('s by definition) EFF (Spur) SPAN may only 
                            // equal 100 MHz max.  Since the backend(XModeHarmSpurCheck ..and  
                            // SaveSegmentSpurData...) deal with DDS values we convert to DDS from LO here. 
                            if (freqMaxDb == freqMinDb)
                            {
                                // In zero span, the range is widened by half the effective spur
                                // span on each side so that spurs near the fixed LO are still
                                // found.
                                double halfSpurRes = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
                                spurRangeStart.Freq -= halfSpurRes;
                                spurRangeStop.Freq += halfSpurRes;
                            }

                            spurHarm = GetSpurHarmonic((double)spurRangeStart.DDSFreq, (double)spurRangeStop.DDSFreq,
                                DDSSynthesizer.XOnly_EffectiveBW, ref xOnlySpurDistanceEer);

                            // When the spur is too close or falls below the clock harmonic limit,
                            // the segment falls back to low phase noise mode, unless a debug LO
                            // mode is forced (not -1).
                            if (DDSSynthesizer.XModeClkHarmSpurLimit() > spurHarm.SpurClkHarm ||
                                DDSSynthesizer.DDSSpurToAvoid(DDSSynthesizer.XOnly_EffectiveBW, spurHarm))
                            {
                                if (-1 == DDSSynthesizer.DebugLoMode())
                                {
                                    LOMode = LOMode.FastScalarLowPhaseNoise;
                                    newApplyDone = true;
                                    // This break leaves only the switch; newApplyDone makes the
                                    // outer loop run Apply again with the new mode.
                                    break; // out of XO case statement
                                }
                            }

                            spurHarm.SpurLoLimitDdsFreq = freqMaxDb;
                            spurHarm.SpurHiLimitDdsFreq = freqMinDb;
                            spurHarm.AvoidXOnly = 1;

                            DDSSynthesizer.SaveSegmentSpurData(spurHarm,
                                DDSSynthesizer.XOnly_EffectiveBW, xOnlySpurDistanceEer);

                            // R and N are not used, but set them to 0 for Rx readout
                            DDSSynthesizer.SaveRN(0, 0);

                            break;
                        }   // end of FastScalar Mode
                    // Mixed and Harmonic modes
                    case LOMode.MB:
                        // MB mode uses a fixed R = 16 and N = 68 and skips both spur search and
                        // spur data.
                        this.m_Divider_R = 16;
                        this.m_ESOT_N = 68;
                        DDSSynthesizer.ClearSpurData();
                        DDSSynthesizer.SaveRN(this.m_Divider_R, this.m_ESOT_N);
                        break;
                    // LowNoise mode
                    case LOMode.FastScalarLowPhaseNoise:
                        try
                        {
                            bestR = this.BestLNPLL_Rvalue();
                            this.m_Divider_R = Math.Abs(bestR);
                            // The sign of bestR picks the +/- R candidate. N = multiplier × R + 1
                            // with a multiplier of 2 in band 0 and 4 otherwise; for example, R =
                            // -10 in band 1 gives |4 × -10 + 1| = 39.
                            this.m_ESOT_N = Math.Abs((this.LOBand == 0 ? 2 : 4) * bestR + 1);
                            // The signed R is saved, while m_Divider_R keeps only its magnitude.
                            DDSSynthesizer.SaveRN(bestR, this.m_ESOT_N);
                        }
                        catch
                        {
                            // Out of LN hardware range, try WBPLL Narrow PLL BW
                            LOMode = LOMode.WBPLLNoiseFilter;
                            newApplyDone = true;
                            m_WBPLLW_NoiseFilterOn = true;
                        }
                        break;
                    // WideBand mode, WBPLLOption or liga failure default
                    case LOMode.WideBand:
                    case LOMode.FastScalarSweepEfficiency:
                    default:
                        bestR = this.BestWBPLL_Rval();
                        this.m_Divider_R = Math.Abs(bestR);
                        // N = 4 × (R + 1) is taken before the absolute value: R = -8 gives |4 ×
                        // -7| = 28, while R = 8 gives 36.
                        this.m_ESOT_N = Math.Abs(SegControlConsts.WBPathFreqDivide * (bestR + 1));
                        DDSSynthesizer.SaveRN(bestR, this.m_ESOT_N);
                        break;
                }	//end switch LOMode
            } while (newApplyDone);
            // Gated reduced LO power sweep and step control
            if (SegmentType.Acquisition == this.SegmentType && (m_SweepMode == LOSweepMode.Swept ||
                                                  m_SweepMode == LOSweepMode.Stepped))
            {
                // Gate parameters are computed only for swept or stepped acquisition; every other
                // segment clears the step strobe count and the backup step.
                CalculateGateParameters();
            }
            else
            {
                m_StepStrobeCount = 0;
                m_GateBackupNFStep = 0;
            }
            // Written after the loops, so any retry slowdown carries over to the segments that
            // follow.
            MaximumSweepRate = tempSweepRate;
        }
        #endregion 	// End of Apply method
        #region DDSSynthesizer Gated sweep control implementation

        /// <summary>
        /// Calculates the parameters required to control the LO during Sweep and
        /// Step sweep ranges.
        /// </summary>
        /// <remarks>
        /// During sweep ranges calculates the LO sweep time such that the LO
        /// will be swept at the maximum allowable sweep rate.  The calculated
        /// value is placed into the m_SweepTime data member.  The gate backup
        /// distance is split into steps no larger than the maximum step size.
        /// </remarks>
        protected override void CalculateGateParameters()
        {
            double gateBackupDdsFreq = 0.0;
            m_GateBackupNFStep = 0;

            // If we are in Backup and LowPower with
            // the segment none-TG, calc the GateBackupNFreq.
            if ((GateMethod.Backup == GateMethod) && (GateType.LowPower == GateType))
            {
                // This branch overwrites the segment's start, stop, sweep rate and sweep time that
                // Apply already computed.
                if (TGState || RFPreselStepMode)
                {
                    //	Reduced LO power gate control (Backup/LowPower) 
                    //  pulse time and LO backup distance are calculated such that the 
                    //  LO backup distance is calculated to be as far as the LO can travel
                    //  during the pulse transmission.
                    //
                    // It has been determined that step sweep segments with only one bucket do not
                    // step and therefore do not work with backup gating in this manner.  Check segment for
                    // # of buckets > 1 then calculate gate backup.  Segments with only 1 bucket will
                    // not use reduced power gating at all.  (Can't backup without current step)

                    if (NBuckets > 1)
                    {
                        // Load up the start and stop frequencies for gate calc
                        m_Start.Freq = m_DataAcqStart.Freq;
                        // A single-bucket segment has no step to back up by, so the backup stays 0
                        // and no gating is set.
                        m_Stop.Freq = m_DataAcqStop.Freq;
                        m_SweepRate = m_MaximumSweepRate;

                        m_SweepTime = Math.Abs(m_Stop.Freq - m_Start.Freq) / m_SweepRate;
                        m_ActualSweepTime = m_SweepTime;
                        ApplyDelayCompensation = false;

                        // Gate backup distance calc
                        gateBackupDdsFreq = (double)(((DDSSynthLOFreqInfo)m_Stop).DDSFreq - ((DDSSynthLOFreqInfo)m_Start).DDSFreq) / (NBuckets - 1);
                    }

                }
                else	// Reduced LO power gate control (Backup/LowPower) 
                {		// pulse time and backup distance.
                    //
                    // Since TG is a doppler sense tracking filter, we are only interested
                    // in the relative position of the frequency error (not just a 3 dB amplitude), 
                    // therefore we require LESS LO backup distance than in normal M/S mode.  
                    double foundBackupFreq = (double)(((DDSSynthLOFreqInfo)m_Start).DDSFreq - ((DDSSynthLOFreqInfo)m_Stop).DDSFreq) / SweepTime;
                    // Only this branch uses GatedBackupTime, with a backup of DDS slope × gated
                    // time.
                    gateBackupDdsFreq = foundBackupFreq * GatedBackupTime;
                }

                if (0 != gateBackupDdsFreq)
                {
                    //
                    // Compute the LO step parameters for sweep and retrace gating.
                    //
                    double maxStepSize = DDSSynthesizer.MaxStepSize(LOMode);
                    // A maximum step of 0 means no limit, so the whole backup goes in one step.
                    if (0 == maxStepSize)
                    {
                        m_StepStrobeCount = 1;
                        m_GateBackupNFStep = gateBackupDdsFreq;
                    }
                    else
                    {
                        double stepCount = Math.Ceiling(Math.Abs(gateBackupDdsFreq / maxStepSize));
                        int steps = (int)stepCount;
                        // Splits the backup into equal steps no larger than the maximum; for
                        // example, 2.5 MHz with a 1 MHz maximum gives 3 steps of about 0.833 MHz.
                        m_GateBackupNFStep = gateBackupDdsFreq / steps;
                        // Driver will perform one less backup NFStep transision since the
                        // last DDS frequency is always written.
                        m_StepStrobeCount = steps;
                    }
                }     // end of if GateBackupNFStep != 0 
            }  //end of if GateMethod.Backup == GateMethod && GateType.LowPower == GateType
        }  // end of CalculateGateParameters
        #endregion // DDSSynthesizer Gated sweep control implementation

        #region CalcStepParameters
        ///<summary>
        ///<para>
        ///Calculates IF increment of LO during step sweep                
        ///</para>
        ///</summary>
        private void CalcStepParameters()
        {
            double ddsFreqSpan = (double)(((DDSSynthLOFreqInfo)m_Stop).DDSFreq - ((DDSSynthLOFreqInfo)m_Start).DDSFreq);
            // This is done to decrease the rate by 1
            // At low sweep times, the first step size jumps too much
            m_StepRateCount = 4;

            do
            {
                m_StepRateCount++;
                // The step size grows linearly with the count until the step count fits the limit
                // or the 24-bit counter limit is passed.
                m_NFStep = (m_StepRateCount * ddsFreqSpan) / (m_SweepTime * DDSSynthesizer.SsmClockFreq * DDSSynthesizer.SsmClockFreq);
                if (m_StepRateCount > SegControlConsts.MaxStepRateCount)
                {
                    break;
                }
            } while (StepCount > DDSSynthesizer.MaxStepCount);
            return;
        }    // end of CalcStepParameters
        #endregion // CalcStepParameters

        #region Find best V/Q solutions for various LO frequency ranges

        ///<summary>
        /// The delivered R and N values must work for the entire range of 
        /// measurement in order for Align to work properly.  Therefore, the LO step sweep 
        /// isn't used when finding the best R and N settings.  The smallest pinput possible 
        /// is used (ie: no span is assumed).
        ///</summary>
        private int BestLNPLL_Rvalue()
        {
            // Searches every R from MinRValue to MaxRValue with both signs for the candidate that
            // has no spur to avoid and the highest DDS harmonic; the result is signed.
            int bestRvalue = 0;
            double foundOffset = 0;
            double previousOffset = Double.MaxValue;
            double start_DDSFreq, stop_DDSFreq;
            double ddsBandStart, ddsBandStop;
            DDSStandardSpurDataCalRow spurHarm;
            DDSStandardSpurDataCalRow spurHarm_Best = null;
            int freqMultRatio = this.LOBand == 0 ? 2 : 4;

            for (int R = DDSSynthesizer.MinRValue;
                R <= DDSSynthesizer.MaxRValue;
                R++)
            {
                // For each R value, try +/- the R value and choose the one that results in a more optimum
                // (most equally spaced between 0.85 and 1.6 GHz) DDS frequency

                // skip odd PVals above 31
                if (R <= 31 || R % 2 <= 0)
                {
                    for (int PvalSign = -1; PvalSign <= 1; PvalSign += 2)
                    {
                        // DDS frequency = LO / (multiplier ± 1/R); for example, band 1 with R = 10
                        // and a negative sign gives LO / 3.9.
                        double freqMultDenom = freqMultRatio + (double)PvalSign / R;
                        start_DDSFreq = this.m_Start.LOFreq / freqMultDenom;		// Minimum DDS frequency
                        stop_DDSFreq = this.m_Stop.LOFreq / freqMultDenom;			// Maximum DDS frequency
                        // if pval is odd and start/stop LOs are outside PVCO limits of 
                        // LN narrow band, break
                        if ((R % 2 > 0) &&
                            ((start_DDSFreq >= 1.6e9)
                              || (stop_DDSFreq >= 1.6e9)))
                        {
                            // These breaks leave the sign loop, so a failing negative sign skips
                            // the positive sign for this R too.
                            break;
                        }
                        else
                        {
                            // If start/stop are beyond Rvalue limits, break
                            if ((stop_DDSFreq / R > DDSSynthesizer.MaxRefFreq) ||
                              (start_DDSFreq / R > DDSSynthesizer.MaxRefFreq) ||
                              (stop_DDSFreq / R < DDSSynthesizer.MinRefFreq) ||
                              (start_DDSFreq / R < DDSSynthesizer.MinRefFreq))
                            {
                                break;
                            }
                        }
                        // If valid R and N 
                        ddsBandStart = DDSSynthesizer.XBandLOStartFreq(LOBand) / freqMultRatio;
                        ddsBandStop = DDSSynthesizer.XBandLOStopFreq(LOBand) / freqMultRatio;

                        if (InBand(start_DDSFreq, stop_DDSFreq, ddsBandStart, ddsBandStop) || this.BandLock == true)
                        {
                            // LN narrow band, need to spur test by LN LO frequency not dds freq
                            // since a dds eff span doesn't translate to one lo eff span (based on the lo chain)
                            // find LN LO start/stops, if dds lo's are equal find 1/2 of the lo span
                            DDSSynthLOFreqInfo temp_LO_Start_Freq = (DDSSynthLOFreqInfo)this.m_DataAcqStart.Clone();
                            DDSSynthLOFreqInfo temp_LO_Stop_Freq = (DDSSynthLOFreqInfo)this.m_DataAcqStop.Clone();
                            if (start_DDSFreq == stop_DDSFreq)
                            {
                                double halfSpurRes = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
                                temp_LO_Start_Freq.Freq -= halfSpurRes;
                                temp_LO_Stop_Freq.Freq += halfSpurRes;
                            }
                            spurHarm = GetSpurHarmonic(
                                temp_LO_Start_Freq.LOFreq / freqMultDenom,
                                temp_LO_Stop_Freq.LOFreq / freqMultDenom,
                                DDSSynthesizer.LNPLL_EffectiveBW, ref foundOffset);

                            // Using <= means that among equal harmonics the last candidate found
                            // wins.
                            if (null == spurHarm_Best || spurHarm_Best.SpurDdsHarm <= spurHarm.SpurDdsHarm)
                            {
                                // LN narrow band ..
                                if (DDSSynthesizer.PLLSpurToAvoid(DDSSynthesizer.LNPLL_EffectiveBW, spurHarm) == false)
                                {
                                    spurHarm.SpurLoLimitDdsFreq = this.m_DataAcqStart.LOFreq / freqMultDenom;
                                    spurHarm.SpurHiLimitDdsFreq = this.m_DataAcqStop.LOFreq / freqMultDenom;

                                    spurHarm_Best = spurHarm;
                                    previousOffset = foundOffset;
                                    bestRvalue = PvalSign * R;
                                }
                            }
                        }	// valid R band
                    }	// For P-val
                }   // end of checking Rvalues	
            }	// for R-value

            if (null != spurHarm_Best)
            {
                spurHarm_Best.AvoidXOnly = 0;
                DDSSynthesizer.SaveSegmentSpurData(spurHarm_Best,
                    DDSSynthesizer.LNPLL_EffectiveBW, previousOffset);
            }
            else
            {
                // Apply catches this exception and falls back to the wideband noise-filter mode.
                throw new Exception("DDSSynthLODataAcqSegment::Apply(): No R Value found");
            }

            return bestRvalue;
        }	// end of BestLNPLL_Rvalue

        ///<summary>
        /// The delivered R and N values must work for the entire range of 
        /// measurement in order for Align to work properly.  Therefore, the LO step sweep 
        /// isn't used when finding the best R and N settings.  The smallest pinput possible 
        /// is used (ie: no span is assumed).
        ///</summary>
        private int BestWBPLL_Rval()
        {
            // Works like BestLNPLL_Rvalue, but with a divider of 4 × (1 ± 1/R), an extra IF
            // residual check, and fixed R values when nothing fits.
            int bestRvalue = 0;
            double foundOffset = 0;
            double previousOffset = Double.MaxValue;
            double start_DDSFreq, stop_DDSFreq, bandLow, bandHigh;
            DDSStandardSpurDataCalRow spurHarm;
            DDSStandardSpurDataCalRow spurHarm_Best = null;
            double effBW;

            if (LOMode.FastScalarBandwidthLowPhaseNoise == LOMode || LOMode.FastScalarSweepEfficiency == LOMode)
            {
                effBW = DDSSynthesizer.WBPLLN_EffectiveBW;
            }
            else
            {
                effBW = DDSSynthesizer.WBPLLW_EffectiveBW;
            }

            for (int R = DDSSynthesizer.MinRValue;
                R <= DDSSynthesizer.MaxRValue;
                R++)
            {
                // For each R value, try +/- the R value and choose the one that results in a more optimum
                // (most equally spaced between 0.85 and 1.6 GHz) DDS frequency

                // skip odd PVals above 31
                if (R <= 31 || R % 2 <= 0)
                {
                    for (int PvalSign = -1; PvalSign <= 1; PvalSign += 2)
                    {
                        // For example, R = 8 with a positive sign gives LO / 4.5, and with a
                        // negative sign gives LO / 3.5.
                        double freqMultDenom = 4.0 * (1.0 + (double)PvalSign / R);
                        start_DDSFreq = this.m_Start.LOFreq / freqMultDenom;		// Minimum DDS frequency
                        stop_DDSFreq = this.m_Stop.LOFreq / freqMultDenom;			// Maximum DDS frequency
                        // if pval is odd and start/stop LOs are outside PVCO limits of 
                        // HPLL narrow band, break
                        if ((R % 2 > 0) &&
                            ((start_DDSFreq >= 1.6e9)
                              || (stop_DDSFreq >= 1.6e9)))
                        {
                            break;
                        }
                        else
                        {
                            // If start/stop are beyond Rvalue limits, break
                            if ((stop_DDSFreq / R > DDSSynthesizer.MaxRefFreq) ||
                              (start_DDSFreq / R > DDSSynthesizer.MaxRefFreq) ||
                              (stop_DDSFreq / R < DDSSynthesizer.MinRefFreq) ||
                              (start_DDSFreq / R < DDSSynthesizer.MinRefFreq))
                            {
                                break;
                            }
                        }
                        // If valid R and N 
                        bandLow = R * DDSSynthesizer.MinRefFreq;
                        bandHigh = R * DDSSynthesizer.MaxRefFreq;

                        if ((InBand(start_DDSFreq, stop_DDSFreq, bandLow, bandHigh)) || (true == this.BandLock))
                        {
                            // HPLL narrow band, need to spur test by LO frequency not dds freq
                            // since a dds eff span doesn't translate to one lo eff span (based on the lo chain)
                            // find LO start/stops, if dds lo's are equal find 1/2 of the lo span
                            DDSSynthLOFreqInfo temp_LO_Start_Freq = (DDSSynthLOFreqInfo)this.m_DataAcqStart.Clone();
                            DDSSynthLOFreqInfo temp_LO_Stop_Freq = (DDSSynthLOFreqInfo)this.m_DataAcqStop.Clone();
                            if (start_DDSFreq == stop_DDSFreq)
                            {
                                double halfSpurRes = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
                                temp_LO_Start_Freq.Freq -= halfSpurRes;
                                temp_LO_Stop_Freq.Freq += halfSpurRes;
                            }
                            spurHarm = GetSpurHarmonic(temp_LO_Start_Freq.LOFreq / freqMultDenom,
                                temp_LO_Stop_Freq.LOFreq / freqMultDenom, effBW, ref foundOffset);

                            // check for HPLL residual error
                            bool residualError = this.WBPLLResidual(temp_LO_Start_Freq.LOFreq,
                                temp_LO_Stop_Freq.LOFreq, effBW, (int)(PvalSign) * R);
                            if (null == spurHarm_Best || spurHarm_Best.SpurDdsHarm <= spurHarm.SpurDdsHarm)
                            {
                                if (DDSSynthesizer.PLLSpurToAvoid(effBW, spurHarm) == false && residualError == false)
                                {
                                    spurHarm.SpurLoLimitDdsFreq = this.m_DataAcqStart.LOFreq / freqMultDenom;
                                    spurHarm.SpurHiLimitDdsFreq = this.m_DataAcqStop.LOFreq / freqMultDenom;

                                    spurHarm_Best = spurHarm;
                                    previousOffset = foundOffset;
                                    bestRvalue = (int)(PvalSign) * R;
                                }
                            }
                        }	// valid R band
                    }	// For P-val
                }   // end of checking Rvalues	
            }	// for R-value

            if (null != spurHarm_Best)
            {
                spurHarm_Best.AvoidXOnly = 0;
                DDSSynthesizer.SaveSegmentSpurData(spurHarm_Best,
                    effBW, previousOffset);
            }
            else
            {
                DDSSynthesizer.ClearSpurData();
                if (InBand(this.m_Start.LOFreq, this.m_Stop.LOFreq,
                    DDSSynthesizer.XBandLOStartFreq(0), 4.2e9))
                {
                    // Fallback R values are chosen by how high the LO range reaches: up to 4.2 GHz
                    // gives -8, up to 6.6 GHz gives -12, and above that gives -16.
                    bestRvalue = -8;
                }
                else if (InBand(this.m_Start.LOFreq, this.m_Stop.LOFreq,
                    DDSSynthesizer.XBandLOStartFreq(0), 6.6e9))
                {
                    bestRvalue = -12;
                }
                else
                {
                    bestRvalue = -16;
                }
            }

            return bestRvalue;
        }	// end of BestWBPLL_Rval

        /// <summary>
        /// Start and stop may come in either order; the bounds are inclusive.
        /// </summary>
        private bool InBand(double start, double stop, double bandLimLow, double bandLimHigh)
        {
            double sortStart = Math.Min(start, stop);
            double sortStop = Math.Max(start, stop);

            if (sortStart >= bandLimLow &&
                sortStop <= bandLimHigh)
            {
                return true;
            }
            return false;
        }
        private bool WBPLLResidual(double loStart, double loStop, double effectiveBW, int r)
        {
            bool containsIfCorr = false;
            double bandLow;
            double bandHigh;
            // Always uses the + 1/r form of the divider; the sign of r changes it: r = -8 gives
            // 3.5 and r = 8 gives 4.5.
            double ddsFreqDivider = 4.0 * (1.0 + 1.0 / r);
            double temp;
            if (loStart < loStop)
            {
                bandLow = (loStart - effectiveBW) / ddsFreqDivider;
                bandHigh = (loStop + effectiveBW) / ddsFreqDivider;
            }
            else
            {
                bandLow = (loStop - effectiveBW) / ddsFreqDivider;
                bandHigh = (loStart + effectiveBW) / ddsFreqDivider;
            }
            // loop to see if any corr spur in freq range
            for (int i = -5; i <= 5; i++)
            {
                // Checks IF / (3 + (4 + i)/r) for i from -5 to 5; any of these inside the widened
                // DDS band counts as a residual error.
                temp = IFFreq / (3.0 + (4.0 + i) / r);
                if (temp > bandLow && temp < bandHigh)
                {
                    containsIfCorr = true;
                    break;
                }
            }
            return containsIfCorr;
        }

        ///<summary>
        /// Determines the DDS frequency's closest division harmonic.  Clock
        /// harmonics are tried starting with one, up to MaxClkHarmonic, until
        /// one is close enough to a DDS division harmonic.  The resulting spur
        /// harmonics are returned in a spur data row and the spur offset is
        /// returned in spurOffset.
        ///</summary>
        ///
        private DDSStandardSpurDataCalRow GetSpurHarmonic(double ddsStart, double ddsStop, 
            double offsetLimit, ref double spurOffset)
        {
            // Use frequency closest to center of range
            double start_Spur, stop_Spur, finalFreq;
            double spurOffsetStart, spurOffsetStop;

            // Clock harmonics from 1 to MaxClkHarmonic + 1 are tried.
            int maxClkHarm = 1 + DDSSynthesizer.MaxClkHarmonic();
            DDSStandardSpurDataCalRow spurHarm =
                new DDSStandardSpurDataCalRow();
            spurHarm.SpurClkHarm = 1;
            spurHarm.SpurLoLimitDdsFreq = ddsStart;
            spurHarm.SpurHiLimitDdsFreq = ddsStop;

            while (true)
            {
                finalFreq = spurHarm.SpurClkHarm * m_DDSUpdateClkFreq;		// Divide target downward
                start_Spur = finalFreq / ddsStart;
                stop_Spur = finalFreq / ddsStop;
                // Takes the DDS harmonic nearest the clock harmonic divided by the midpoint of the
                // two ratios.
                spurHarm.SpurDdsHarm = (int)((start_Spur + stop_Spur) / 2.0 + 0.5);
                spurOffsetStart = spurHarm.SpurDdsHarm * ddsStart - finalFreq;
                spurOffsetStop = spurHarm.SpurDdsHarm * ddsStop - finalFreq;

                // Determine if start and stop harms are on the same side of an spur,
                // spur offset isn't important                
                if (Math.Sign(spurOffsetStart) != Math.Sign(spurOffsetStop) || (LOMode.FastScalarBandwidth == LOMode && Math.Sign(Math.Abs(spurOffsetStart) - this.IFFreq) != Math.Sign(Math.Abs(spurOffsetStop) - this.IFFreq)))
                {
                    // When the range straddles the spur, or in FastScalarBandwidth mode straddles
                    // the IF offset, the offset counts as 0, which is the worst case.
                    spurOffset = 0;
                }
                else if (Math.Abs(spurOffsetStart) < Math.Abs(spurOffsetStop))
                {
                    spurOffset = spurOffsetStart;
                }
                else
                {
                    spurOffset = spurOffsetStop;
                }

                if (Math.Abs(spurOffset) <= offsetLimit || spurHarm.SpurClkHarm >= maxClkHarm)
                {
                    if (Math.Abs(spurOffset) > offsetLimit)
                    {
                        // When no harmonic comes within the limit, the offset becomes MaxValue and
                        // the last harmonic tried is returned.
                        spurOffset = double.MaxValue;	/* set spur offset to MaxValue (a lower priority) */
                    }
                    break;		// break out of the loop when done
                }
                spurHarm.SpurClkHarm++;
            }  // end of while
            return spurHarm;
        }	// end of GetSpurHarmonic

        #endregion	// Find best V/Q solutions for various LO frequency ranges
    }	// end of DDSSynthLODataAcqSegment
}
