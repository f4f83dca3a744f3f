/*
 * Drives a two-bank RF preselector: conducted and radiated filter controls, a through/bypass
 * switch, an R-band switch and overload thresholds, all looked up by name in Bind.
 * PreviewFullSweep builds one preselector segment per LO segment and rewrites the LO sweep rates
 * from a per-band table. InitializeFullSweep then computes overload DAC and register values for
 * the active segments. SetupSweep finally programs routes, thresholds and filters for each
 * segment. The per-band maximum sweep rates are static, so every instance shares them, and a
 * calibration-file event can overwrite them. Setters called on an object whose Name contains
 * "PredictSettings" only store the value and touch no hardware.
 */
namespace HADS
{
    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;

    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.Physics.Timing;

    /// <summary>
    /// Rev1 preselector that combines the input control, radiated and conducted filter controls,
    /// R-band switch and overload hardware into the sweep sequence defined by RFPreselector.
    /// </summary>
    public class RFPreselectorRev1 : RFPreselector
    {
        /// <summary>
        /// Numbered 0 to 14 in the same order as the calibration rows that
        /// MaxSweepRatesWithPSRowChanged maps onto the static sweep-rate fields below.
        /// </summary>
        public enum RFPreselFilterBandConsts : int
        {
            ConductedFreq20_150K = 0,
            ConductedFreq150K_1M = 1,
            ConductedFreq1M_2M = 2,
            ConductedFreq2M_3M = 3,
            ConductedFreq3M_5M = 4,
            ConductedFreq5M_8M = 5,
            ConductedFreq8M_11M = 6,

            RadiatedFreq10M_30M = 7,
            RadiatedFreq30M_70M = 8,
            RadiatedFreq70M_150M = 9,
            RadiatedFreq150M_300M = 10,
            RadiatedFreq300M_600M = 11,
            RadiatedFreq600M_1000M = 12,
            RadiatedFreq1G_2G = 13,
            RadiatedFreq2G_3G7 = 14,
        }


        #region Member Data
        /// <summary>
        /// Default maximum sweep rates, one per filter band, used until a calibration row
        /// overwrites them. They are static, so a change made through one instance is seen by all.
        /// InitializeFullSweep divides these values by 1E9 before converting them to a register
        /// value.
        /// </summary>
        protected static double sm_RFPreselMaxSweepRate20_150k = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate150K_1M = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate1M_2M = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate2M_3M = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate3M_5M = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate5M_8M = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate8M_11M = 600.0e9;
        /// <summary>
        /// The three bands from 10 MHz to 150 MHz default to 20e9, well below the 600e9 used for
        /// the conducted and upper radiated bands.
        /// </summary>
        protected static double sm_RFPreselMaxSweepRate10M_30M = 20.0e9;
        protected static double sm_RFPreselMaxSweepRate30M_70M = 20.0e9;
        protected static double sm_RFPreselMaxSweepRate70M_150M = 20.0e9;
        protected static double sm_RFPreselMaxSweepRate150M_300M = 50.0e9;
        protected static double sm_RFPreselMaxSweepRate300M_600M = 75.0e9;
        protected static double sm_RFPreselMaxSweepRate600M_1000M = 100.0e9;
        protected static double sm_RFPreselMaxSweepRate1G_2G = 600.0e9;
        protected static double sm_RFPreselMaxSweepRate2G_3G7 = 600.0e9;

        /// <summary>
        /// Holds the handler that the most recent Bind attached to the calibration file's
        /// ItemChanged event; each Bind assigns a new one here.
        /// </summary>
        static BasicCalFile.ItemChangedEventHandler sm_MaxSweepRatesHandlerWithPS = null;

        /// <summary>
        /// Hardware parts filled in by Bind through "as" casts, so each is null if the named
        /// hardware is absent or of another type.
        /// </summary>
        RadiatedFilterControlRev1 m_radiatedFilterControlRev1;
        ConductedFilterControlRev1 m_conductedFilterControlRev1;
        RFPreselInputControlRev1 m_rfpreselInputControlRev1;
        RFPreselOverloadRev1 m_RFPreselOverloadRev1;
        private BasicSwitch m_rfpPreselRBandSwitch;

        /// <summary>
        /// Cached R-band switch state; the setter compares against it to skip redundant switch
        /// writes.
        /// </summary>
        private bool m_RBandState = false;
        #endregion


        #region Constructors

        /// <summary>
        /// rfpreselRev1 constructor
        /// </summary>
        public RFPreselectorRev1()
        {
            // Only traces and clears the statistics reference; no hardware is touched until Bind
            // and Init run.
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RFPreselectorRev1 object");
            m_hardwareStatistics = null;
        }
        #endregion
        #region Abstract Method Overrides

        /// <summary>
        /// Property RFPreselectorRoute.
        /// </summary>
        public override RFPreselectorRouteSelectEnum RFPreselectorRoute
        {
            // In predict mode the route is only recorded. Otherwise the switch and overload
            // sequence runs when the route changes or when m_sync forces a resend of unchanged
            // state.
            set
            {
                if (this.Name.IndexOf("PredictSettings") >= 0)
                {         // running during predict to a UI Test.
                    m_rfpreselectorRoute = value;
                    return;
                }

                // A route other than Preselected or Bypassed leaves the through switch as it is
                // but still runs the pause and overload sequence.
                if ((m_rfpreselectorRoute != value) || m_sync)
                {
                    m_rfpreselectorRoute = value;
                    switch (value)
                    {
                        case RFPreselectorRouteSelectEnum.Preselected:
                            // Preselected opens the through-path switch; Bypassed closes it.
                            m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;

                        case RFPreselectorRouteSelectEnum.Bypassed:
                            m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                    }
                    // The pause comes after the switch move and before the overload handling. The
                    // order is clear interrupts, reset the hardware overload, query status, then
                    // report it.
                    SystemTimer.Tarry(0.020);
                    m_rfpreselInputControlRev1.InterruptStatusClear();
                    m_rfpreselInputControlRev1.ResetHardwareOverload();
                    m_rfpreselInputControlRev1.QueryRFPreselOverloadStatus();
                    m_rfpreselInputControlRev1.ReportRFPreselOverloadStatus();
                }

            }
            get
            {
                return m_rfpreselectorRoute;
            }
        }   // End of property RFPreselectorRoute.

        /// <summary>
        /// Parse and set the input FilterBand property.
        /// </summary>
        public override RFPresel_BandLockEnum RFPreselBandLock
        {
            // Like the route setter, this only records the value in predict mode, and otherwise
            // acts only on a change or when m_sync is set.
            set
            {
                if (this.Name.IndexOf("PredictSettings") >= 0)
                {         // running during predict to a UI Test.
                    m_rfpreselBandLock = value;
                    return;
                }
                
                if ((m_rfpreselBandLock != value) || m_sync)
                {
                    m_rfpreselBandLock = value;
                    // The band is chosen by the text of the enum name, and "InputThru" is tested
                    // first. Lock values whose names contain none of the three words, such as
                    // None, are stored without any hardware change.
                    if(m_rfpreselBandLock.ToString().Contains("InputThru"))
                    {
                        FilterRoute = FilterPathEnum.Through;
                        // The through path zeroes both step attenuators, the same final values
                        // Init leaves them at.
                        m_conductedFilterControlRev1.ConductedVarStepAtt = 0.0;
                        m_radiatedFilterControlRev1.RadVarStepAtt = 0.0;
                    }

                    else if (m_rfpreselBandLock.ToString().Contains("Conducted"))
                    {
                        FilterRoute = FilterPathEnum.Conducted;
                        // The lock value is passed unchanged to the bank that owns it, which
                        // selects the actual filter.
                        m_conductedFilterControlRev1.BandSelect = m_rfpreselBandLock;
                    }
                    else if(m_rfpreselBandLock.ToString().Contains("Radiated"))
                    {
                        FilterRoute = FilterPathEnum.Radiated;
                        m_radiatedFilterControlRev1.BandSelect = m_rfpreselBandLock; 
                    }
                }
            }
            get
            {
                return m_rfpreselBandLock;
            }
        }   // End of property RFPreselBandLock.

        /// <summary>
        /// The RFPresel Filter Freq Range
        /// </summary>
        public override string[] RFPreselFilterFreqRange()
        {
            // Builds one "TYPElabel,low,high" string per filter path. THR gives THR0,20,2E6;
            // THR1,2E6,30E6; THR2,30E6,3.6E9; THR3,20,3.6E9. COND gives COND1 to COND6 using the
            // band labels, plus COND12,10E6,30E6. RAD gives RAD0,30E6,70E6 through RAD6,2E9,3.6E9.
            int index = 0;
            string[] filterType = new string[] { "THR", "COND", "RAD" };
            string[] thruRanges = new string[] { "20", "2E6", "30E6" };
            string[] condRanges = new string[] { "20", "150E3", "1E6", "2E6", "3E6", "5E6", "8E6", "11E6" };
            string[] radRanges = new string[] { "30E6", "70E6", "150E6", "300E6", "600E6", "1E9", "2E9", "3.6E9" };
            // Size is 7 conducted pairs + 1 extra conducted entry + 7 radiated pairs + 2 through
            // pairs + 2 extra through entries = 19, exactly the number of entries the loops write.
            string[] attnRange = new string[condRanges.Length - 1 + 
                                           1 + 
                                           radRanges.Length - 1 + 
                                            thruRanges.Length - 1+ 
                                            2];

            // Labels used only for COND entries, indexed by the pair position 0 to 6; THR and RAD
            // entries use the numeric position instead.
            string[] bands = new string[] { "1", "2", "3", "4_1", "4_2", "5", "6" };

            for (int curFilterType = 0; curFilterType < filterType.Length; curFilterType++)
            {
                string[] curFilterIsolationVector;

                if (filterType[curFilterType].Contains("COND"))
                {
                    curFilterIsolationVector = condRanges;
                }
                else if (filterType[curFilterType].Contains("THR"))
                {
                    curFilterIsolationVector = thruRanges;
                }
                else    // RAD
                {
                    curFilterIsolationVector = radRanges;
                }

                int index2 = 0;

                // All but the last pair are the same for all three filters
                for (index2 = 0; index2 < (curFilterIsolationVector.Length - 1); index2++)
                {
                    if (filterType[curFilterType].Contains("COND"))
                    {
                        attnRange[index] = String.Format("{0}{1},{2}", filterType[curFilterType],
                                                                         bands[index2],
                                                                         curFilterIsolationVector[index2]);
                    }
                    else
                    {
                        attnRange[index] = String.Format("{0}{1},{2}", filterType[curFilterType],
                                                                       index2.ToString(),
                                                                       curFilterIsolationVector[index2]);
                    }

                    // Appends the upper edge of the pair, so each entry ends up as label, lower
                    // edge, upper edge.
                    attnRange[index] = String.Format("{0},{1}", attnRange[index], curFilterIsolationVector[index2 + 1]);
                    index++;
                }

                if (filterType[curFilterType].Contains("THR"))
                {
                    //Add the top entry
                    index2 = thruRanges.Length - 1;
                    // The through path gets two extra entries, numbered on from its last pair:
                    // 30E6 to 3.6E9, then the full 20 to 3.6E9.
                    attnRange[index] = String.Format("{0}{1},{2}", filterType[curFilterType], index2.ToString(), "30E6");
                    attnRange[index] = String.Format("{0},{1}", attnRange[index], "3.6E9");
                    index++;

                    //Add the bottom entry
                    index2 = index2 + 1;
                    attnRange[index] = String.Format("{0}{1},{2}", filterType[curFilterType], index2.ToString(), "20");
                    attnRange[index] = String.Format("{0},{1}", attnRange[index], "3.6E9");
                    index++;
                }

                if (filterType[curFilterType].Contains("COND"))
                {
                    // Add the THR bypass path
                    attnRange[index] = String.Format("{0}{1},{2}", filterType[curFilterType], "12", "10E6");
                    attnRange[index] = String.Format("{0},{1}", attnRange[index], "30E6");
                    index++;
                }
            }

            return attnRange;
        }

        /// <summary>
        /// Property RadiatedFilterTuningFrequency.
        /// </summary>
        public override double RadiatedFilterTuningFrequency
        {
            set
            {
                // Sweeping is disabled before the new centre-frequency count is written, and the
                // sweep strobe is reset afterwards. The getter returns this cached value and does
                // not read back the hardware.
                m_radiatedFilterControlRev1.SweepEnable = false;
                m_radiatedFilterControlRev1.CenterFreqRegister = ComputeFreqCount4Register(value);
                m_tunedFreq = value;
                m_radiatedFilterControlRev1.ResetSweepStrobe();
            }

            get
            {
                return m_tunedFreq;
            }
        }   // End of property RadiatedFilterTuningFrequency.
        /// <summary>
        /// Property RFPreselPreampState.
        /// </summary>
        public override bool RFPreselPreampState
        {
            set
            {
                // The setter writes all three parts, but the getter ORs only the radiated and
                // conducted states and ignores the input control's copy.
                m_radiatedFilterControlRev1.RadiatedPreampState = value;
                m_conductedFilterControlRev1.ConductedPreampState = value;
                m_rfpreselInputControlRev1.RFPreselPreampState = value;
            }

            get
            {
                return (m_radiatedFilterControlRev1.RadiatedPreampState || m_conductedFilterControlRev1.ConductedPreampState);
            }
        }   // End of property RFPreselPreampState.
        /// <summary>
        /// Property RFPreselRBandState.
        /// </summary>
        public virtual bool RFPreselRBandState
        {
            set
            {
                // Writes the switch only on a change or when m_sync is set. True opens the R-band
                // switch and false closes it, followed by the same pause the route setter uses.
                if ((m_RBandState != value) || m_sync)
                {
                    m_RBandState = value;
                    m_rfpPreselRBandSwitch.SwitchPosition = m_RBandState ? BasicSwitch.PositionEnum.Opened : BasicSwitch.PositionEnum.Closed;
                    SystemTimer.Tarry(0.020);
                }
            }
            get
            {
                return m_RBandState;
            }
        }   // End of property RFPreselRBandState.

        #endregion
        #region Abstract Method Overrides

        /// <summary>
        /// See RFPreselect.PreviewFullSweep
        /// </summary>
        public override void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
            // Before the segments are built, the overload DAC value is generated for whichever RF
            // input is currently selected.
            if (RfSignalInput2Selected)
            {
                m_RFPreselOverloadRev1.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput2);
            }
            else
            {
                m_RFPreselOverloadRev1.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput1);
            }

            // Each sweep segment's preselector list is rebuilt from scratch. A segment without a
            // list container aborts the whole preview with an exception.
            IEnumerator sweepSegmentEnumerator = segments.GetEnumerator();

            bool segmentSubPreampState = false;

            while (sweepSegmentEnumerator.MoveNext())
            {
                SweepSegmentInfo curSegment = (SweepSegmentInfo)sweepSegmentEnumerator.Current;

                segmentSubPreampState = curSegment.RfPreselPreAmpState;

                if (curSegment.RFPreselectorSegments != null)
                {
                    curSegment.RFPreselectorSegments.Clear();
                }
                else
                {
                    throw new System.Exception(String.Format("RFPreselectorRev1::PreviewFullSweep(); missing RFPreselectorSegments container"));
                }

                // Exactly one preselector segment is added per LO segment, active or not. This
                // keeps RFPreselectorSegments index-aligned with LOSegments, which
                // InitializeFullSweep relies on when it pairs them by idx.
                IEnumerator losegmentEnumerator = curSegment.LOSegments.GetEnumerator();

                while (losegmentEnumerator.MoveNext())
                {
                    LODataAcqSegment curLODataAeqsegment = (LODataAcqSegment)losegmentEnumerator.Current;

                    RFPreselectorSegment sweepSegmentRFPreselector = new RFPreselectorSegment();

                    // Automatic tracking applies only to data-acquisition LO segments with no band
                    // lock. It also needs either BandLock MFlo with an MFlo LO segment, or
                    // BandLock None with an MFlo mixer route. Because && binds tighter than ||,
                    // each pair of conditions forms one alternative.
                    if ((curLODataAeqsegment.SegmentType == SegmentType.DataAcq) &&
                        (RFPreselBandLock == RFPresel_BandLockEnum.NotAssigned) &&
                        ((BandLock == RFBand.MFlo) && (curLODataAeqsegment.RFBand == RFBand.MFlo) ||
                         (BandLock == RFBand.None) && (curSegment.MixFreqBandRoute == RouteMix.MFlo)))
                    {

                        sweepSegmentRFPreselector.RFPreselectorActive = true;

                        sweepSegmentRFPreselector.RFPreselPreampMode = segmentSubPreampState;

                        // With TDS running, the band comes from the midpoint of the acquisition
                        // span; otherwise it comes from the segment's band-break index.
                        sweepSegmentRFPreselector.Band = IsTDSRunning? MapLOBandtoFilterBandForTDS(curLODataAeqsegment.DataAcqStart.Freq,
                                                                                                curLODataAeqsegment.DataAcqStop.Freq) :
                                                                        MapLOBandtoFilterBand(curSegment.BandBreakIndex);

                        /// The startpoint does not always begin at the
                        /// beginning of a band.It can be up to but 
                        /// not including the 2nd data point in a band.

                        sweepSegmentRFPreselector.StartFreq = curLODataAeqsegment.DataAcqStart.Freq;

                        /// The stop point is generally in the middle of a band.
                        sweepSegmentRFPreselector.StopFreq = curLODataAeqsegment.DataAcqStop.Freq;

                        //now overwrite the sweepsegment
                        curLODataAeqsegment.SweepRate = curLODataAeqsegment.MaximumSweepRate =
                                                        GetRFPreselSegmentMaxSweepRate(curLODataAeqsegment.LOBandIndex);
                        sweepSegmentRFPreselector.SweepRate = curLODataAeqsegment.SweepRate;
                        
                        // We need to track from the LA_start to the first IF frequency
                        // at the sweep rate and the take into account the pre-sweep-time,
                        // which is an addition for some bands.
                        sweepSegmentRFPreselector.PreSweepTime = curLODataAeqsegment.SweepDelay + 
                                                                 Math.Abs(curLODataAeqsegment.Start.Freq - curLODataAeqsegment.DataAcqStart.Freq) /
                                                                 curLODataAeqsegment.SweepRate;
                    }

                    // This branch runs for any lock value other than NotAssigned, including None,
                    // and cannot overlap the block above. The segment holds one fixed band with
                    // zero sweep rate and zero pre-sweep time.
                    if (RFPreselBandLock != RFPresel_BandLockEnum.NotAssigned)
                    {
                        sweepSegmentRFPreselector.RFPreselectorActive = true;

                        sweepSegmentRFPreselector.RFPreselPreampMode = segmentSubPreampState;

                        // Use the attrbute user has selected
                        sweepSegmentRFPreselector.Band = RFPreselBandLock;

                        sweepSegmentRFPreselector.SweepRate = 0;

                        sweepSegmentRFPreselector.PreSweepTime = 0;


                        // The currently selected attenuation state is in effect
                        if(sweepSegmentRFPreselector.Band.ToString().Contains("Radiated"))
                        {
                            // A locked radiated band stays parked at the current tuning frequency;
                            // any other locked band uses the segment's start frequency for both
                            // ends.
                            sweepSegmentRFPreselector.StartFreq = RadiatedFilterTuningFrequency;
                            sweepSegmentRFPreselector.StopFreq = RadiatedFilterTuningFrequency;
                        }
                        else
                        {
                            sweepSegmentRFPreselector.StartFreq = curSegment.StartFreq;
                            sweepSegmentRFPreselector.StopFreq = curSegment.StartFreq;
                        }
                    }
                    curSegment.RFPreselectorSegments.Add(sweepSegmentRFPreselector);
                }
            }
        }
        #endregion


        /// <summary>
        /// Compute the overload thresholds and register values of the active preselector segments.
        /// </summary>
        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
            // With the ramp DAC in use, nothing is computed and m_RFPreselectorSegments keeps its
            // previous contents.
            if (m_radiatedFilterControlRev1.UseRampDac)
                return;

            List<RFPreselectorSegment> activeSegments = new List<RFPreselectorSegment>();

            for (int segmentCount = 0; segmentCount < segments.Length; segmentCount++)
            {
                SweepSegmentInfo curSegment = segments[segmentCount];

                for (int idx = 0; idx < curSegment.RFPreselectorSegments.Count; ++idx)
                {
                    RFPreselectorSegment curRFPreselector = (RFPreselectorSegment)curSegment.RFPreselectorSegments[idx];
                    // Reads the LO segment at the same index; this pairing holds because
                    // PreviewFullSweep adds one preselector segment per LO segment.
                    LODataAcqSegment curLOSegment = (LODataAcqSegment)curSegment.LOSegments[idx];

                    if (curRFPreselector.RFPreselectorActive)
                    {
                        m_isFirstAcquisition = true;
                        // The overload DAC is computed for every active segment, conducted or
                        // radiated. It depends on band, frequency span, input port, resolution
                        // bandwidth and band lock.
                        curRFPreselector.RFPreselOverloadDac = m_RFPreselOverloadRev1.CalculatedOverloadDacValueWithTempCoeff(curRFPreselector.Band,
                                                                                                                              curRFPreselector.StartFreq,
                                                                                                                              curRFPreselector.StopFreq,
                                                                                                                              RfSignalInput2Selected ? RFPreselOverload.InputPortSelectEnum.RFInput2 : RFPreselOverload.InputPortSelectEnum.RFInput1,
                                                                                                                              curLOSegment.ResBw,
                                                                                                                              RFPreselBandLock);

                        if (curRFPreselector.Band.ToString().Contains("Radiated"))
                        {
                            // Under lock None, the span is widened back to the LO segment's full
                            // Start, and rate, delay and step mode are taken from the LO segment
                            // itself.
                            if (RFPreselBandLock == RFPresel_BandLockEnum.None)
                            {
                                curRFPreselector.StartFreq = curLOSegment.Start.Freq;
                                curRFPreselector.StopFreq = curLOSegment.DataAcqStop.Freq;
                                curRFPreselector.SweepRate = curLOSegment.SweepRate;
                                curRFPreselector.PreSweepTime = curLOSegment.SweepDelay; 
                                curRFPreselector.IsStepModeEnable = curLOSegment.RFPreselStepMode;
                            }

                            if (curLOSegment.RFPreselStepMode == true)
                            {
                                // Step size spreads the acquisition span over the buckets. For
                                // example, 30e6 to 70e6 with 401 buckets gives 40e6/400 = 1e5 per
                                // step.
                                double stepsize = ((curLOSegment.DataAcqStop.Freq - curLOSegment.DataAcqStart.Freq) / (curSegment.NBuckets - 1));

                                // Step mode splits both the start frequency and the step size into
                                // LSB and MSB register parts. Sweep mode writes a single
                                // start-frequency count instead.
                                curRFPreselector.ExtendedStartStepFreqRegister = ComputeStepFreqLSB4Register(curRFPreselector.StartFreq);
                                curRFPreselector.StartFreqRegister = ComputeStepFreqMSB4Register(curRFPreselector.StartFreq);
                                curRFPreselector.StepSizeLSBRegister = ComputeStepFreqLSB4Register(stepsize);
                                curRFPreselector.StepSizeMSBRegister = ComputeStepFreqMSB4Register(stepsize);
                            }
                            else
                            {
                                curRFPreselector.StartFreqRegister = ComputeFreqCount4Register(curRFPreselector.StartFreq);
                            }

                            curRFPreselector.StopFreqRegister = ComputeFreqCount4Register(curRFPreselector.StopFreq);
                            // Example: a sweep rate of 20e9 becomes 20 before conversion to the
                            // sweep-rate register.
                            double SweepRate_GHz = (curRFPreselector.SweepRate) / 1E9;
                            curRFPreselector.SweepRateRegister = ComputeSweepRate4Register(SweepRate_GHz);
                            curRFPreselector.DelayAfterINT_SWPRegister = ComputeDelayAfterINTSWP4Register(curRFPreselector.PreSweepTime);
                        }
                        activeSegments.Add(curRFPreselector);
                    }
                }
            }
            // Only active segments are kept, so indices in m_RFPreselectorSegments need not match
            // LO segment indices.
            m_RFPreselectorSegments = activeSegments.ToArray();
        }

        #region Abstract Method Overrides
        /// <summary>
        /// See RFPreselect.SetupSweep.
        /// </summary>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            if (m_radiatedFilterControlRev1.UseRampDac)
            {
                // In ramp-DAC mode only the R-band switch is set, on for the Radiated1G or
                // Radiated2G lock; routes and thresholds are left as they are.
                RFPreselRBandState = (RFPreselBandLock == RFPresel_BandLockEnum.Radiated1G || RFPreselBandLock == RFPresel_BandLockEnum.Radiated2G);
                return;
            }

            // Each segment is programmed in turn, so with several segments the hardware ends up in
            // the last one's state.
            for (int idx = 0; idx < segment.RFPreselectorSegments.Count; ++idx)
            {
                RFPreselectorSegment curRFPreselSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[idx];
                RFPreselPreampState = curRFPreselSegment.RFPreselPreampMode;

                if ((m_radiatedFilterControlRev1 != null) && 
                    curRFPreselSegment.RFPreselectorActive &&
                    curRFPreselSegment.Band.ToString().Contains("Radiated"))        // A radiated filter band was selected; preselector is enabled
                {
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                    FilterRoute = FilterPathEnum.Radiated;
                    
                    // The idle conducted bank's threshold is pinned at 1023 while the radiated
                    // bank gets the computed DAC. Both are set before the filter's SetupSweep, and
                    // the overload latch is reset only afterwards.
                    m_rfpreselInputControlRev1.ConductedOverloadThreshold = 1023;
                    m_rfpreselInputControlRev1.RadiatedOverloadThreshold = curRFPreselSegment.RFPreselOverloadDac;
                    m_radiatedFilterControlRev1.SetupSweep(segment);
                    m_rfpreselInputControlRev1.ResetHardwareOverload();
                    // The R-band switch is on for bands whose name contains "1G", "2G" or "3G7".
                    RFPreselRBandState = ((curRFPreselSegment.Band.ToString().Contains("1G")) || (curRFPreselSegment.Band.ToString().Contains("2G")) || (curRFPreselSegment.Band.ToString().Contains("3G7")));
                }
                else if ((m_conductedFilterControlRev1 != null) && 
                         curRFPreselSegment.RFPreselectorActive && 
                         curRFPreselSegment.Band.ToString().Contains("Conducted"))  // A conducted filter band was selected; preselector is enabled
                {
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                    FilterRoute = FilterPathEnum.Conducted;

                    // This mirrors the radiated case with the banks swapped; the R-band switch is
                    // not changed here.
                    m_rfpreselInputControlRev1.RadiatedOverloadThreshold = 1023;
                    m_rfpreselInputControlRev1.ConductedOverloadThreshold = curRFPreselSegment.RFPreselOverloadDac;
                    m_conductedFilterControlRev1.SetupSweep(segment);
                    m_rfpreselInputControlRev1.ResetHardwareOverload();
                }
                else if (!curRFPreselSegment.RFPreselectorActive)
                {
                    // An active segment whose band is neither radiated nor conducted, such as
                    // None, matches no branch and changes nothing.
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;       // Bypass the filter
                }
            }
        }
        #endregion

        public override void SetupSweepBypass(SweepSegmentInfo segment)
        {
            // If it is MFlo setting for MFlo Low band, then turn off the Input Selector.  This is just to make sure 
            // anyone measuring with the PNA will get the right answer.  We need to have power at the Preselector 
            // output to get frequency lock at the PNA.

            if (segment.MixFreqBandRoute == RouteMix.MFlo)
            {
                // This only happens for the MFlo route; every call ends with the preselector
                // bypassed whatever the route.
                CalSignalRoute = RFPresel_CalPathEnum.Noise;
                RFPreselPreampState = false;
            }

            RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;       // Bypass the filter
        }



        #region IBindable
        /// <summary>
        /// Bind to hardware manager.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first; then each part is fetched by its hardware-manager name.
            base.Bind(hwMgr);

            m_rfpreselInputControlRev1 = hwMgr.GetHardware("InputControl") as RFPreselInputControlRev1;
            m_radiatedFilterControlRev1 = hwMgr.GetHardware("RadiatedControl") as RadiatedFilterControlRev1;
            m_conductedFilterControlRev1 = hwMgr.GetHardware("ConductedControl") as ConductedFilterControlRev1;
            m_rfpPreselRBandSwitch = hwMgr.GetHardware("RFPreselRBandSwitch") as BasicSwitch;
            m_RFPreselOverloadRev1 = hwMgr.GetHardware("RFPreselOverload") as RFPreselOverloadRev1;

            // The handler is attached only if the calibration file exists and is a BasicCalFile;
            // otherwise the static default rates remain in force.
            BasicCalFile maxSweepRateWithPS = AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRatesWithPS") as BasicCalFile;

            if (maxSweepRateWithPS != null)
            {
                maxSweepRateWithPS.ItemChanged += sm_MaxSweepRatesHandlerWithPS = new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesWithPSRowChanged);
            }
        }

        /// <summary>
        /// Initialize the preselector hardware.
        /// </summary>
        public override void Init()
        {
            // The base initialisation runs before the attenuator writes, and both attenuators end
            // at 0.0.
            base.Init();

            m_conductedFilterControlRev1.ConductedVarStepAtt = 1.0;      // Dummy command to work around Hardware issue
            m_conductedFilterControlRev1.ConductedVarStepAtt = 0.0;

            m_radiatedFilterControlRev1.RadVarStepAtt = 1.0;      // Dummy command to work around Hardware issue
            m_radiatedFilterControlRev1.RadVarStepAtt = 0.0;
        }
        #endregion

        /// <summary>
        /// Maps the band-break index 0 to 15 onto a filter band, with 9 and 10 both mapping to
        /// Radiated70M. Any other index gives None. The case layout matches
        /// GetRFPreselSegmentMaxSweepRate, so an index selects a filter and sweep rate for the same
        /// band.
        /// </summary>
        public override RFPresel_BandLockEnum MapLOBandtoFilterBand(int bandBreakIndex)
        {
            RFPresel_BandLockEnum FilterBandEnum = RFPresel_BandLockEnum.None;

            switch (bandBreakIndex)
            {
                case 0:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted30k;
                    break;

                case 1:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted150k;
                    break;

                case 2:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted1M0;
                    break;

                case 3:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted2M;
                    break;

                case 4:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted3M7;
                    break;

                case 5:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted5M;
                    break;

                case 6:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted8M;
                    break;

                case 7:
                    FilterBandEnum = RFPresel_BandLockEnum.Conducted11M;
                    break;

                case 8:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated30M;
                    break;

                case 9:
                case 10:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated70M;
                    break;

                case 11:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated150M;
                    break;

                case 12:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated300M;
                    break;

                case 13:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated600M;
                    break;

                case 14:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated1G;
                    break;

                case 15:
                    FilterBandEnum = RFPresel_BandLockEnum.Radiated2G;
                    break;
            }



            return FilterBandEnum;
        }

        /// <summary>
        /// Map the LO band to a filter band.
        /// </summary>
        /// <param name="StartFreq">Start Frequency</param>
        /// <param name="StopFreq">Stop Frequency</param>
        /// <returns>RFPresel_BandLockEnum</returns>
        public override RFPresel_BandLockEnum MapLOBandtoFilterBandForTDS(double StartFreq, double StopFreq)
        {
            RFPresel_BandLockEnum FilterBandEnum = RFPresel_BandLockEnum.None;

            // Uses the midpoint of the span. The tests run from highest to lowest with strict
            // greater-than, so a midpoint on a boundary falls into the lower band. For example,
            // 100e6 to 200e6 has midpoint 150e6, which gives Radiated70M.
            double FreqMid = StartFreq + (StopFreq - StartFreq) / 2;

            if (FreqMid > 3600E6)
            {
                // Midpoints above 3.6e9, and those of 20 or below (no branch matches), both give
                // None.
                FilterBandEnum = RFPresel_BandLockEnum.None;
            }
            else if (FreqMid > 2000E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated2G;
            }
            else if (FreqMid > 1062.5E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated1G;
            }
            else if (FreqMid > 605E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated600M;
            }
            else if (FreqMid > 295E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated300M;
            }
            else if (FreqMid > 150E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated150M;
            }
            else if (FreqMid > 70E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated70M;
            }
            else if (FreqMid > 30E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Radiated30M;
            }
            else if (FreqMid > 10E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted11M;
            }
            else if (FreqMid > 8E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted8M;
            }
            else if (FreqMid > 5E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted5M;
            }
            else if (FreqMid > 3E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted3M7;
            }
            else if (FreqMid > 2E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted2M;
            }
            else if (FreqMid > 1E6)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted1M0;
            }
            else if (FreqMid > 150E3)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted150k;
            }
            else if (FreqMid > 20)
            {
                FilterBandEnum = RFPresel_BandLockEnum.Conducted30k;
            }

            return FilterBandEnum;

        }

        private void MaxSweepRatesWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Copies a changed calibration row into the matching static rate, so it affects all
            // instances and later PreviewFullSweep calls but not segments already built. Rows
            // outside 0 to 14 are ignored.
            int index = e.Index;
            double newVal = e.Value;
            switch (index)
            {
                case 0:
                    sm_RFPreselMaxSweepRate20_150k = newVal;
                    break;
                case 1:
                    sm_RFPreselMaxSweepRate150K_1M = newVal;
                    break;
                case 2:
                    sm_RFPreselMaxSweepRate1M_2M = newVal;
                    break;
                case 3:
                    sm_RFPreselMaxSweepRate2M_3M = newVal;
                    break;
                case 4:
                    sm_RFPreselMaxSweepRate3M_5M = newVal;
                    break;
                case 5:
                    sm_RFPreselMaxSweepRate5M_8M = newVal;
                    break;
                case 6:
                    sm_RFPreselMaxSweepRate8M_11M = newVal;
                    break;
                case 7:
                    sm_RFPreselMaxSweepRate10M_30M = newVal;
                    break;
                case 8:
                    sm_RFPreselMaxSweepRate30M_70M = newVal;
                    break;
                case 9:
                    sm_RFPreselMaxSweepRate70M_150M = newVal;
                    break;
                case 10:
                    sm_RFPreselMaxSweepRate150M_300M = newVal;
                    break;
                case 11:
                    sm_RFPreselMaxSweepRate300M_600M = newVal;
                    break;
                case 12:
                    sm_RFPreselMaxSweepRate600M_1000M = newVal;
                    break;
                case 13:
                    sm_RFPreselMaxSweepRate1G_2G = newVal;
                    break;
                case 14:
                    sm_RFPreselMaxSweepRate2G_3G7 = newVal;
                    break;
                default:
                    // do nothing
                    break;
            }
        }   // End of MaxSweepRatesWithPSRowChanged

        /// <summary>
        /// Get Rev1 RF Preselector segment max. fundamental sweep rate.
        /// </summary>
        /// <param name="LOBandIndex"></param>
        /// <returns></returns>
        private double GetRFPreselSegmentMaxSweepRate(int LOBandIndex)
        {
            // Indices outside 0 to 15 keep this 20e9 default. Indices 9 and 10 share the 70M to
            // 150M rate, so, for example, index 10 returns 20e9 unless the calibration file
            // changed it.
            double LOSweepRate = 20.0e9; 

            //Use full LO Sweep Rate with preselector disabled
            switch (LOBandIndex)
            {
                case 0:
                    LOSweepRate = sm_RFPreselMaxSweepRate20_150k;
                    break;
                case 1:
                    LOSweepRate = sm_RFPreselMaxSweepRate150K_1M;
                    break;
                case 2:
                    LOSweepRate = sm_RFPreselMaxSweepRate1M_2M;
                    break;
                case 3:
                    LOSweepRate = sm_RFPreselMaxSweepRate2M_3M;
                    break;
                case 4:
                    LOSweepRate = sm_RFPreselMaxSweepRate3M_5M;
                    break;
                case 5:
                    LOSweepRate = sm_RFPreselMaxSweepRate5M_8M;
                    break;
                case 6:
                    LOSweepRate = sm_RFPreselMaxSweepRate8M_11M;
                    break;
                case 7:
                    LOSweepRate = sm_RFPreselMaxSweepRate10M_30M;
                    break;
                case 8:
                    LOSweepRate = sm_RFPreselMaxSweepRate30M_70M;
                    break;
                case 9:
                case 10:
                    LOSweepRate = sm_RFPreselMaxSweepRate70M_150M;
                    break;
                case 11:
                    LOSweepRate = sm_RFPreselMaxSweepRate150M_300M;
                    break;
                case 12:
                    LOSweepRate = sm_RFPreselMaxSweepRate300M_600M;
                    break;
                case 13:
                    LOSweepRate = sm_RFPreselMaxSweepRate600M_1000M;
                    break;
                case 14:
                    LOSweepRate = sm_RFPreselMaxSweepRate1G_2G;
                    break;
                case 15:
                    LOSweepRate = sm_RFPreselMaxSweepRate2G_3G7;
                    break;
            }
            return LOSweepRate;
        }   // GetRFPreselSegmentMaxSweepRate

    }     //RFPreselectRev1
}
