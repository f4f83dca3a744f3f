/*
 * Drives a preselector filter stage: it routes the signal through or around the filter using
 * whichever of two bypass switch types the hardware manager supplies, converts tune frequencies to
 * 18-bit register counts, and keeps tuning, delay, sweep-rate and drift settings current through
 * cal-file ItemChanged handlers subscribed in Bind and Init. Its main work is drift compensation.
 * Each AdjustPreselectorSlope pass, run at most once per TimeInterval unless forced, drains new
 * drift samples into two queues. It convolves them with exponential impulse responses and scales
 * the stored original tuning slope by the resulting factor. Bind must run before Init, because
 * Init reads the thermometer that Bind looks up and creates the queues the drift code needs.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ExternalSourceDriver;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class uWaveYtf : Ytf
    {
        /// <summary>
        /// Set in Bind only when the "YtfBypassSwitch" hardware is this type; the route getter and
        /// setter check this field first.
        /// </summary>
        protected PreselectorBypassSwitch m_YtfBypassSwitch;
        /// <summary>
        /// Set when the same "YtfBypassSwitch" hardware is instead this type; used only when
        /// m_YtfBypassSwitch is null.
        /// </summary>
        protected WidebandPreselectorBypassSwitchControl m_WBYtfBypassSwitch;
        /// <summary>
        /// Source of drift samples: each DriftElement built from its ByfaDriftHistory is one
        /// reading for the drift queues.
        /// </summary>
        protected BasicYigFilterAssy m_YigFilter;

        /// <summary>
        /// Measured drift samples, created in Init; ConvolveDrift weights them with m_Impulse and
        /// m_AmbientImpulse.
        /// </summary>
        private DriftQueue m_FreqDriftQueue;
        /// <summary>
        /// Expected self-heating temperature deltas, enqueued in step with m_FreqDriftQueue so that
        /// ConvolveDrift can pair them index by index.
        /// </summary>
        private DriftQueue m_SelfHeatQueue;
        /// <summary>
        /// Gains and time constants of the three-exponential frequency-drift impulse, loaded from
        /// rows 1–6 of the impulse-response cal file.
        /// </summary>
        private double m_ImpK1, m_ImpK2, m_ImpK3, m_ImpT1, m_ImpT2, m_ImpT3;
        /// <summary>
        /// Amplitudes and time constants of the self-heating impulse, loaded from rows 8–13 of the
        /// same cal file.
        /// </summary>
        private double m_Temp1, m_Temp2, m_Temp3, m_TempTau1, m_TempTau2, m_TempTau3;
        /// <summary>
        /// Ambient impulse time constant and the per-degree scale that turns a temperature excess
        /// into MHz of drift.
        /// </summary>
        private double m_AmbDelta, m_AmbTau;
        /// <summary>
        /// Seconds between adjustment passes and also the sample spacing on every impulse time
        /// axis, so that queue positions and impulse samples share one time step.
        /// </summary>
        private readonly double TimeInterval = 1.6777216;

        /// <summary>
        /// Tuning slope with the drift correction removed; AdjustPreselectorSlope multiplies it by
        /// m_AdjustFactor to get the slope it applies.
        /// </summary>
        private int m_OrigTuningSlope;
        /// <summary>
        /// Last computed slope multiplier; it stays 0 until the first successful convolution, and
        /// TuningSlopeChanged treats 0 as "no correction applied yet".
        /// </summary>
        private double m_AdjustFactor;
        /// <summary>
        /// Drift terms in MHz at 26.5 GHz, the thermometer reading at the last tuning-slope update,
        /// and the ambient drift value subtracted so that the ambient term starts near zero after
        /// each slope update.
        /// </summary>
        private double m_AmbientDriftAt26pt5GHz_MHz, m_DriftAt26pt5GHz_MHz, m_TempAtLastTwoPoint, m_AmbientZeroOffset;
        /// <summary>
        /// Cached impulse arrays, rebuilt only when a recalc flag is set or the queue size changes.
        /// </summary>
        private double[] m_Impulse, m_AmbientImpulse, m_SelfHeatImpulse;
        /// <summary>
        /// Set by the cal-file handlers to rebuild the matching impulse array on its next use.
        /// </summary>
        private bool m_RecalcImpulse, m_RecalcTempImp, m_RecalcAmbImp;
        /// <summary>
        /// Enable flags for the measured-drift and ambient-temperature terms; a disabled term
        /// contributes 0 MHz.
        /// </summary>
        private bool m_PreselDriftAdjEnabled, m_PreselTempDriftAdjEnabled;

        /// <summary>
        /// Time of the last adjustment pass, compared with TimeInterval to rate-limit
        /// AdjustPreselectorSlope.
        /// </summary>
        private DateTime m_AdjustmentTime;
        /// <summary>
        /// True only during the recalculation inside TuningSlopeChanged; it bypasses the time check
        /// and stops the pass from writing TuningSlope.
        /// </summary>
        private bool m_ForcePreselectorCalculation;
        /// <summary>
        /// Weighted coil temperature from the last convolution, its value at the last two-point
        /// alignment, and the slope used the last time the preselector adjust offset was applied.
        /// </summary>
        private double m_CoilTempEstimate, m_CoilTempAtLastAlign, m_PreselAdjustPrevSlope;


        // Constructor
        public uWaveYtf()
        {
			// Only m_RecalcImpulse starts true; the ambient and self-heating impulses still get
			// built on first use because their arrays start null.
			m_PreselDriftAdjEnabled = false;
            m_AdjustFactor = 0;
            m_OrigTuningSlope = 0;
            m_RecalcImpulse = true;
            m_AdjustmentTime = DateTime.Now;
            m_AmbientZeroOffset = 0;
            m_ForcePreselectorCalculation = false;
            m_PreselAdjustPrevSlope = 0;
        }


        #region Properties

        // For uW only
        public override double PreselectorAdjustInHz
        {
            // Returns the last value accepted by the setter, which can differ from the last value
            // assigned if the latches were unbound at that time.
            get
            {
                return m_PreselectorAdjustInHz;
            }

            // Clamps the request to ±500 MHz, then recomputes the hardware tuning offset when the
            // value, the tuning slope or the sync flag calls for it.
            set
            {
                // Limit the range of adjust factor until verification that larger values do not break the system.
                if (value > 5e8)
                    value = 5e8;
                // For example, a request of 7e8 Hz becomes 5e8 Hz and -9e8 Hz becomes -5e8 Hz.
                if (value < -5e8)
                    value = -5e8;

                // As Lo power changes, tunning linearity changes. Therefore, tuning offset should be adjusted.
                if (value != m_PreselectorAdjustInHz || m_PreselAdjustPrevSlope != m_TuningSlope || m_sync)
                {
                    // When either latch is missing or unbound, nothing is stored, so the next set
                    // with the same value still passes the change test and retries.
                    if (YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound && YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound)
                    {
                        // Recording the value and the slope together lets a later slope change
                        // alone trigger a new offset.
                        m_PreselectorAdjustInHz = value;
                        m_PreselAdjustPrevSlope = m_TuningSlope;

                        // Don't want to modify the tune offset directly since a new full two-point SCPI 
                        // calibration will result in some different offset.
                        short offset = (short)Math.Round(m_TuningOffset + m_PreselectorAdjustInHz * (double)m_TuningSlope / 4d / 2.7e10);

                        // Worked example: with m_TuningOffset 0, a slope of 10800 and an adjust of
                        // 1e8 Hz, 1e8 × 10800 / 4 / 2.7e10 = 10, so the latch receives 10.
                        YtfTuningOffsetLatch.Set((Int32)offset);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the live switch position when a switch exists; if no switch exists, or the
        /// position is neither Closed nor Opened, the cached route is returned unchanged.
        /// </summary>
        public override PreselectorRouteSelectEnum PreselectorRoute
        {
            get
            {
				if(m_YtfBypassSwitch != null)
				{
	  
					// A closed bypass switch means the signal goes through the preselector; an
					// open one means it is bypassed.
					switch (m_YtfBypassSwitch.SwitchPosition)
					{
						default:
							break;
						case BasicSwitch.PositionEnum.Closed:
							m_PreselectorRoute = PreselectorRouteSelectEnum.Presel;
							break;
						case BasicSwitch.PositionEnum.Opened:
							m_PreselectorRoute = PreselectorRouteSelectEnum.PreselBypass;
							break;
					}
				}
				else if(m_WBYtfBypassSwitch != null)
				{						
					// Same mapping as above, for the wideband switch control.
					switch (m_WBYtfBypassSwitch.SwitchPosition )
					{
						default:
							break;
						case BasicSwitch.PositionEnum.Closed:
							m_PreselectorRoute = PreselectorRouteSelectEnum.Presel;
							break;
						case BasicSwitch.PositionEnum.Opened:
							m_PreselectorRoute = PreselectorRouteSelectEnum.PreselBypass;
							break;
					}
				}
                return m_PreselectorRoute;
            }

            // Writes the switch only when the route changes or the sync flag is set, and counts
            // every switch write in the hardware statistics.
            set
            {
                // Any value other than PreselBypass closes the switch and selects the preselector
                // path, through the default label.
                if (value != m_PreselectorRoute || m_sync)
                {
					if(m_YtfBypassSwitch != null)
					{
						switch (value)
						{
							case PreselectorRouteSelectEnum.PreselBypass:
                                m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
								break;
							default:
							case PreselectorRouteSelectEnum.Presel:
                                m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
								break;
						}
                        // The cache is updated only after the switch write, so the getter and
                        // setter agree.
                        m_PreselectorRoute = value;
					}
					else if(m_WBYtfBypassSwitch != null)
					{
						
						switch (value)
						{

							case PreselectorRouteSelectEnum.PreselBypass:
                                m_WBYtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
								break;
							default:
							case PreselectorRouteSelectEnum.Presel:
                                m_WBYtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_hardwareStatistics.IncrementPreselectorBypassSwith();
								break;
						}
                        // Same handling as above for the wideband switch control.
                        m_PreselectorRoute = value;
					}
					else
                    m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
                }
            }
        }

        /// <summary>
        /// True when either bound switch reports that it has a preselector bypass; false when
        /// neither switch was bound.
        /// </summary>
        public override bool PreselectorBypassPresent
        {
            get
            {
                bool Value = false;

                if (this.m_YtfBypassSwitch != null && this.m_YtfBypassSwitch.PreselectorBypass ||
                    this.m_WBYtfBypassSwitch != null &&this.m_WBYtfBypassSwitch.PreselectorBypass)
                    Value = true;

                return Value;
            }
        }

        /// <summary>
        /// Exposes the slope multiplier from the most recent successful drift convolution.
        /// </summary>
        public double AdjustFactor
        {
            get
            {
                return m_AdjustFactor;
            }
        }

        /// <summary>
        /// Runs an adjustment pass first, so the estimate is refreshed when TimeInterval has
        /// elapsed; otherwise it uses the estimate from the previous pass.
        /// </summary>
        public override double YtfTempDeltaSinceAlign
        {
            get
            {
                AdjustPreselectorSlope();
                // Positive results mean the weighted coil temperature has risen since
                // UpdateTwoPointCoilTemp last ran.
                return m_CoilTempEstimate - m_CoilTempAtLastAlign;
            }
        }
        #endregion
        #region bind functions

        /// <summary>
        /// Looks up the thermometer, switches and filter, then subscribes to every cal file it can
        /// find; a missing cal file is skipped, not treated as an error.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_YtfTherm = hwMgr.GetHardware("ByfaThermometer") as Thermometer;
            // Both switch fields come from the same hardware name; the as-casts leave null
            // whichever type does not match.
            m_YtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as PreselectorBypassSwitch;
            m_WBYtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as WidebandPreselectorBypassSwitchControl;
            m_YigFilter = hwMgr.GetHardware("BasicYigFilter") as BasicYigFilterAssy;

            // Subscribing here means later edits to these cal files reach the fields without
            // another Bind.
            BasicCalFile cal = AlignDataFactory.Instance.GetCalFile("YtfDehysteresisPulseWidth") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDehysteresisPulseWidthRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfTuningCoefficients") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfTuningCoefficientsRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfDelayCoefficients") as BasicCalFile;

            if(cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCoefficientsRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfBandwidthModel") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfBandwidthModelRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("MaximumSweepRate") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MaximumSweepRateRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfBfcSettleTimes") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfBfcSettleTimesRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfOffFrequency") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfOffFrequencyRowChanged);
            }

            cal = AlignDataFactory.Instance.GetCalFile("YtfFreqDriftImpulseResponse") as BasicCalFile;

            if (cal != null)
            {
                cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftImpulseResponseRowChanged);
            }
        }

        /// <summary>
        /// Creates the drift queues and loads the ambient drift parameters from the measurement cal
        /// file, records the current coil temperature as the two-point reference, and decides which
        /// drift terms are enabled.
        /// </summary>
        public override void Init()
        {
            base.Init();

            BasicCalFile drift1 = AlignDataFactory.Instance.GetCalFile("YtfFreqDriftMeasurement") as BasicCalFile;
            drift1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftMeasurementRowChanged);

            // Both queues use the integer value of row 0 of the measurement cal file, so their
            // MaxSize and impulse lengths match.
            m_FreqDriftQueue = new DriftQueue((int)drift1[0]);
            m_SelfHeatQueue = new DriftQueue((int)drift1[0]);

            // Rows 5 and 6 are loaded directly here; YtfFreqDriftMeasurementRowChanged keeps them
            // current after this.
            m_AmbTau = drift1[5];
            m_AmbDelta = drift1[6];

            // Initial reference temperature for the ambient term; TuningSlopeChanged replaces it
            // on each slope update.
            m_TempAtLastTwoPoint = m_YtfTherm.TemperatureReading;

            // We need to determine 3 things here.  Is ambient temp drift compensation enabled?
            // Is freq drift compensation enabled?  And if both are enabled, what is the ratio
            // of freq drift compensation to total compensation (ie ambient temp comp is subtracted
            // from freq drift to get net drift value).
            BasicCalFile tempDriftCal = AlignDataFactory.Instance.GetCalFile("YtfFreqDrift") as BasicCalFile;
            tempDriftCal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftRowChanged);

            BasicCalFile ambientTempDriftCal = AlignDataFactory.Instance.GetCalFile("YtfFreqTempDrift") as BasicCalFile;
            ambientTempDriftCal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqTempDriftRowChanged);

            // Instances whose name contains "PredictSettings" stop before this point, so both
            // enable flags keep their defaults unless a subscribed handler later changes them.
            if (this.Name.IndexOf("PredictSettings") >= 0)
            {
                return;
            }

            // A term is disabled when row 0 of its cal file is NaN or -1.0 and enabled for any
            // other value.
            m_PreselDriftAdjEnabled = !(double.IsNaN(tempDriftCal.GetValue(0)) || tempDriftCal.GetValue(0) == -1.0);
		    m_PreselTempDriftAdjEnabled = !(double.IsNaN(ambientTempDriftCal.GetValue(0)) || ambientTempDriftCal.GetValue(0) == -1.0);
        }

        #endregion
        #region other public functions
        /// <summary>
        /// Rate-limited by AdjustmentTimeElapsed unless forced. It drains new drift samples,
        /// convolves both queues, computes the slope multiplier and, when not forced, applies the
        /// scaled original slope to TuningSlope.
        /// </summary>
        public override void AdjustPreselectorSlope()
        {
            if (AdjustmentTimeElapsed() || m_ForcePreselectorCalculation == true)
            {
                // Recording the time before the work keeps the next pass at least TimeInterval
                // away.
                m_AdjustmentTime = DateTime.Now;

                DriftElement currentDriftElem = new DriftElement(m_YigFilter.ByfaDriftHistory);
                // Check AlreadyRetrieved so that the same value is not captured twice.
                while (true)
                {
                    // The loop ends only when two reads in a row report AlreadyRetrieved, so one
                    // stale read is skipped and every new sample is enqueued.
                    if (currentDriftElem.AlreadyRetrieved)//if already retrieved, try skipping this one
                    {
                        currentDriftElem = new DriftElement(m_YigFilter.ByfaDriftHistory);
                        if (currentDriftElem.AlreadyRetrieved)
                            break;
                    }
                    if (currentDriftElem.AlreadyRetrieved == false)
                    {
                        // Each measured sample gets a matching self-heating entry, which keeps the
                        // two queues the same length for ConvolveDrift.
                        m_FreqDriftQueue.Enqueue(currentDriftElem);
                        //get the expected Self heated delta and push it to the self heated queue
                        m_SelfHeatQueue.Enqueue(new DriftElement(0, 0, CalculateSelfHeatingDelta()));
                    }
                    currentDriftElem = new DriftElement(m_YigFilter.ByfaDriftHistory);
                }
               

                // A false result, from unequal queue lengths, leaves m_AdjustFactor and the tuning
                // slope as they were.
                if (ConvolveDrift(m_FreqDriftQueue.ToArray(), m_SelfHeatQueue.ToArray()) == true)
                {
                    // Worked example: drift 10 MHz plus ambient 3 MHz gives 1 − 13 / 26500 ≈
                    // 0.999509.
                    m_AdjustFactor = 1.0 - (m_DriftAt26pt5GHz_MHz + m_AmbientDriftAt26pt5GHz_MHz) / 26500.0;

                    // Continuing the example, an original slope of 20000 becomes 19990.19, which
                    // rounds to 19990.
                    int tempSlope = (int)Math.Round(m_OrigTuningSlope * m_AdjustFactor);

                    // A forced pass only refreshes the drift terms, which TuningSlopeChanged needs
                    // without a slope write.
                    if (m_ForcePreselectorCalculation == false)
                        this.TuningSlope = tempSlope;
                }
            }
        }

        /// <summary>
        /// Evaluates ComputeSettlingCurve at each time with zero offset, converting seconds to
        /// milliseconds for input and MHz to Hz for output.
        /// </summary>
        public override double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau, double[] timeArray_s)
        {
            double[] output = new double[timeArray_s.Length];

            for (int i = 0; i < timeArray_s.Length; ++i)
            {
                double time_ms = timeArray_s[i] * 1e3;
                double temp = this.ComputeSettlingCurve(ampl_MHz, tau, 0, time_ms);
                output[i] = temp * 1e6;
            }

            return output;
        }

        /// <summary>
        /// Builds the default 512-point time axis spaced 0.4096 ms apart, about 0 to 0.2093 s, and
        /// evaluates the curve on it.
        /// </summary>
        public override double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau)
        {
            double[] settlingCurveTimeValuesInSecs = new double[512];
            int i;

            for (i = 0; i < 512; ++i)
            {
                double time_sec = i * 0.0004096;	// This is slightly wrong.  First term should be 1/16384.  The maximum time of the settling curve
                settlingCurveTimeValuesInSecs[i] = time_sec;	// measurement should be (512-1)/16384.
            }

            double[] output = this.GenerateSettlingCurve_Hz(ampl_MHz, tau, settlingCurveTimeValuesInSecs);

            output[511] = 0.0;	// correct the slight error (specifically that the last settling value should be 0.0).

            return output;
        }

        /// <summary>
        /// Decays with the square root of time: for example, 2 MHz, tau 5 and 409.6 ms give sqrt ≈
        /// 20.24, exp(−4.048) ≈ 0.01746, so about 0.0349 MHz.
        /// </summary>
        public override double ComputeSettlingCurve(double ampl_MHz, double tau, double offset_MHz, double time_ms)
        {
            double response = ampl_MHz * Math.Exp(-Math.Sqrt(time_ms) / tau) + offset_MHz;
            return response;
        }

        /// <summary>
        /// Sets the reference that YtfTempDeltaSinceAlign subtracts, so the reported delta restarts
        /// from zero at the current estimate.
        /// </summary>
        public override void UpdateTwoPointCoilTemp()
        {
            m_CoilTempAtLastAlign = m_CoilTempEstimate;
        }

        #endregion
        #region other protected and private functions

        /// <summary>
        /// Either queue can be null before Init, so each is checked separately.
        /// </summary>
        public void ClearDriftQueues()
        {
            if (m_FreqDriftQueue != null)
                m_FreqDriftQueue.Clear();
            if (m_SelfHeatQueue != null)
                m_SelfHeatQueue.Clear();
        }

        /// <summary>
        /// Scales the frequency by 2^18 / 2.7e10 and rounds; for example, 13.5 GHz gives 131072.
        /// </summary>
        protected override UInt32 ComputeFreqCount4Register(double freqInHz)
        {
            // Suppose: Freq28 equals freqInHz.
            //          FreqCount is an unsigned 18-bit integer.
            //
            //  Freq28 = FreqCount * SampleFreq / (2^18)

            UInt32 freqCount = (UInt32)Math.Round(freqInHz / 2.7e10 * Math.Pow(2, 18));
            return freqCount;
        }

        /// <summary>
        /// Clamps to the 18-bit maximum: a 27 GHz request computes to 262144 and is limited to
        /// 262143.
        /// </summary>
        protected override void LimitFreq(ref UInt32 freq)
        {
            if (freq > 262143u)
                freq = 262143u;
            if (freq < 0u)
                freq = 0u;
        }
        #region Drift compensation related protected and private functions

        /// <summary>
        /// Produces three impulse-weighted averages over the queues: measured drift in MHz, ambient
        /// drift in MHz and coil temperature. Each weighted sum is divided by its impulse area, and
        /// a disabled or non-finite drift term becomes 0.
        /// </summary>
        private bool ConvolveDrift(DriftElement[] drift, DriftElement[] tempDrift)
        {
            // The queues are filled together, so equal lengths are expected; on a mismatch the
            // method returns false and changes no drift state.
            if (drift.Length != tempDrift.Length)
                return false;

            double driftDensity = 0;	// SUM(drift[i] * impulse[i])
            double ambientDriftDensity = 0;	// SUM((curTemp - tempOnLastTwoPoint - tempDrift[i]) * delta * ambientTempImpulse[i])
            m_CoilTempEstimate = 0;	// SUM(temp[i] * ambientTempImpulse[i])
            double driftArea = 0;	// SUM(impulse[i])
            double ambientDriftArea = 0;	// SUM(ambientTempImpulse[i])
            int i;

            // The impulse has MaxSize samples, and the indexing below relies on the queue holding
            // no more elements than that.
            if (m_RecalcImpulse || m_Impulse == null || m_Impulse.Length != m_FreqDriftQueue.MaxSize())
            {
                m_Impulse = new double[m_FreqDriftQueue.MaxSize()];
                for (i = 0; i < m_Impulse.Length; ++i)
                {
                    // Sample i of the impulse lies i × TimeInterval seconds after time zero.
                    double time_sec = i * TimeInterval;
                    m_Impulse[i] = TimeInterval * (
                        ((m_ImpK1 + m_ImpK2 + m_ImpK3) / (2 * m_ImpK1 * m_ImpT1)) * Math.Exp(-time_sec / m_ImpT1) +
                        ((m_ImpK1 - m_ImpK2 + m_ImpK3) / (2 * m_ImpK1 * m_ImpT2)) * Math.Exp(-time_sec / m_ImpT2) -
                        (m_ImpK3 / (m_ImpK1 * m_ImpT3)) * Math.Exp(-time_sec / m_ImpT3));
                }

                m_RecalcImpulse = false;
            }

            // Rebuilt only after an ambient cal change or a size change, not on every pass.
            if (m_RecalcAmbImp || m_AmbientImpulse == null || m_AmbientImpulse.Length != m_FreqDriftQueue.MaxSize())
            {
                m_AmbientImpulse = new double[m_FreqDriftQueue.MaxSize()];
                for (i = 0; i < m_AmbientImpulse.Length; ++i)
                {
                    double time_sec = i * TimeInterval;
                    // A single exponential of time constant m_AmbTau, sampled every TimeInterval.
                    m_AmbientImpulse[i] = TimeInterval * Math.Exp(-time_sec / m_AmbTau) / m_AmbTau;
                }

                m_RecalcAmbImp = false;
            }

            for (int j = drift.Length - 1; j >= 0; --j)
            {
                // The last array element is weighted by impulse sample 0, the one before it by
                // sample 1, and so on.
                int impIndex = drift.Length - 1 - j;
                double impulseSample = m_Impulse[impIndex];

                driftArea += impulseSample;
                driftDensity += drift[j].ExpectedOffset_MHz * impulseSample;

                impulseSample = m_AmbientImpulse[impIndex];
                ambientDriftArea += impulseSample;
                // Only the temperature change since the last slope update that self-heating does
                // not account for counts toward ambient drift, scaled to MHz by m_AmbDelta.
                ambientDriftDensity += (drift[j].ByfaTemp_C - m_TempAtLastTwoPoint - tempDrift[j].ByfaTemp_C) * m_AmbDelta * impulseSample;
                // Accumulated with the ambient weights and normalized by their area after the
                // loop.
                m_CoilTempEstimate += drift[j].ByfaTemp_C * impulseSample;
            }

            if (m_PreselDriftAdjEnabled)
            {
                // Dividing by the area makes this a weighted average; a zero area gives NaN or
                // infinity, which the next check turns into 0.
                m_DriftAt26pt5GHz_MHz = driftDensity / driftArea;
                if (double.IsNaN(m_DriftAt26pt5GHz_MHz) || double.IsPositiveInfinity(m_DriftAt26pt5GHz_MHz) ||
                    double.IsNegativeInfinity(m_DriftAt26pt5GHz_MHz))
                {
                    m_DriftAt26pt5GHz_MHz = 0;
                }
            }
            else
            {
                m_DriftAt26pt5GHz_MHz = 0;
            }

            m_CoilTempEstimate /= ambientDriftArea;

            if (m_PreselTempDriftAdjEnabled)
            {
                // Subtracting the zero offset captured in TuningSlopeChanged makes the ambient
                // term near 0 right after a slope update.
                m_AmbientDriftAt26pt5GHz_MHz = (ambientDriftDensity / ambientDriftArea) - m_AmbientZeroOffset;
                if (double.IsNaN(m_AmbientDriftAt26pt5GHz_MHz) || double.IsPositiveInfinity(m_AmbientDriftAt26pt5GHz_MHz) ||
                    double.IsNegativeInfinity(m_AmbientDriftAt26pt5GHz_MHz))
                {
                    m_AmbientDriftAt26pt5GHz_MHz = 0;
                }
            }
            else
            {
                m_AmbientDriftAt26pt5GHz_MHz = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns the self-heating temperature delta: an impulse-weighted sum of the measured
        /// queue's ExpectedTempDrift_C values, divided by the impulse area when that area exceeds 1
        /// and by 1 otherwise.
        /// </summary>
        private double CalculateSelfHeatingDelta()
        {
            double driftDensity = 0;
            double driftArea = 0;
            if (m_RecalcTempImp || m_SelfHeatImpulse == null || m_SelfHeatImpulse.Length != m_SelfHeatQueue.MaxSize())
            {
                m_SelfHeatImpulse = new double[m_SelfHeatQueue.MaxSize()];
                // Sample 0 is zero, so the last element of the measured queue adds nothing to the
                // result.
                m_SelfHeatImpulse[0] = 0;
                for (int i = 1; i < m_SelfHeatImpulse.Length; ++i)
                {
                    double time_sec = i * TimeInterval;

                    // Each exponential is weighted by its amplitude over its time constant, and
                    // the whole sum is divided by the total amplitude m_Temp1 + m_Temp2 + m_Temp3.
                    m_SelfHeatImpulse[i] = TimeInterval *
                        ((m_Temp1 / m_TempTau1) * Math.Exp(-time_sec / m_TempTau1) +
                        (m_Temp2 / m_TempTau2) * Math.Exp(-time_sec / m_TempTau2) +
                        (m_Temp3 / m_TempTau3) * Math.Exp(-time_sec / m_TempTau3)) / (m_Temp1 + m_Temp2 + m_Temp3);
                }

                m_RecalcTempImp = false;
            }

            // This is called just after the new measured sample is enqueued, so the array already
            // includes that sample.
            DriftElement[] drift = m_FreqDriftQueue.ToArray(); 

            for (int j = drift.Length - 1; j >= 0; --j)
            {
                int impIndex = drift.Length - 1 - j;
                double impulseSample = m_SelfHeatImpulse[impIndex];

                driftArea += impulseSample;
                driftDensity += drift[j].ExpectedTempDrift_C * impulseSample;
            }

            // For example, an area of 0.6 divides by 1, and an area of 2.5 divides by 2.5.
            return driftDensity / (driftArea > 1.0 ? driftArea : 1.0);
        }

        /// <summary>
        /// True once more than TimeInterval seconds have passed since the last adjustment pass
        /// began.
        /// </summary>
        private bool AdjustmentTimeElapsed()
        {
            if ((DateTime.Now - m_AdjustmentTime).TotalSeconds > TimeInterval)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a new calibrated slope as the uncorrected original. It resets the ambient
        /// reference temperature and recomputes the drift terms to capture a fresh ambient zero
        /// offset.
        /// </summary>
        private void TuningSlopeChanged(int newSlope)
        {
            // If no correction has been applied yet, or measured drift is disabled, the new slope
            // is already uncorrected.
            if (m_OrigTuningSlope == 0 || m_AdjustFactor == 0 || m_PreselDriftAdjEnabled == false)
            {
                m_OrigTuningSlope = newSlope;
            }
            else
            {
                // Removes the measured-drift part of the correction: slope 19990 with 10 MHz drift
                // gives 19990 / 0.999623 ≈ 20007.5, which truncates to 20007.
                m_OrigTuningSlope = (int)(newSlope / (1.0 - m_DriftAt26pt5GHz_MHz / 26500.0));
            }

            // Update "last two-pt-calibration" YTF temperature
            m_TempAtLastTwoPoint = m_YtfTherm.TemperatureReading;

            // The queues exist only after Init, so a slope delivered earlier skips the zero-offset
            // capture.
            if (m_FreqDriftQueue != null)
            {
                // The offset is cleared so that the forced pass computes the raw ambient term,
                // which then becomes the new zero.
                m_AmbientZeroOffset = 0;
                m_ForcePreselectorCalculation = true;
                AdjustPreselectorSlope();
                m_ForcePreselectorCalculation = false;
                m_AmbientZeroOffset = m_AmbientDriftAt26pt5GHz_MHz;
            }
        }
        #endregion
        #region event handlers

        /// <summary>
        /// Row 0 is ignored. Row 1 is a pulse width in ms with a floor of 1 ms. Rows 2, 4 and 5 are
        /// MHz values stored in Hz, and row 3 is scaled by 1e9.
        /// </summary>
        private void YtfDehysteresisPulseWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index > 0)
            {
                double value = e.Value;

                switch (index)
                {
                    default:
                        break;
                    // For example, a cal value of 0.4 is raised to 1.
                    case 1:
                        // 23032 The min pulse width is 1 msec.
                        //       Same change to Physics/SCPI/UI.
                        if (value < 1)    // 23032
                            value = 1;
                        m_dehysteresisPulseWidthInMilliSecs = value;
                        break;
                    case 2:
                        m_dehysteresisPulseMinSpanInHz = value * 1e6;
                        break;
                    case 3:
                        m_sweepRateInHzPerSecDehysterisisThreshold = value * 1e9;
                        break;
                    case 4:
                        m_backupPresweepFrequencyInHzDehysterisisThreshold = value * 1e6;
                        break;
                    case 5:
                        m_retraceFrequencyDeltaInHzDehysterisisThreshold = value * 1e6;
                        break;
                }
            }
        }

 
        /// <summary>
        /// Rows 0–3 are ignored. Rows 4–23 each go to one delay-compensation latch when it is
        /// bound, except row 19, which is kept in fields. An unbound latch silently drops its row.
        /// </summary>
        private void YtfDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index >= 4)
            {
                double value = e.Value;

                switch (index)
                {
                    default:
                        break;
                    case 4:
                        if (this.YtfDelayCompSlowSweepRateLatch != null && this.YtfDelayCompSlowSweepRateLatch.Bound)
                        {
                            this.YtfDelayCompSlowSweepRateLatch.Set((uint)value);
                        }
                        break;
                    case 5:
                        if (this.YtfDelayCompSlowSweepStepLatch != null && this.YtfDelayCompSlowSweepStepLatch.Bound)
                        {
                            this.YtfDelayCompSlowSweepStepLatch.Set((uint)value);
                        }
                        break;
                    case 6:
                        if (this.YtfDelayCompLowFreqLatch != null && this.YtfDelayCompLowFreqLatch.Bound)
                        {
                            this.YtfDelayCompLowFreqLatch.Set((uint)value);
                        }
                        break;
                    case 7:
                        if (this.YtfDelayCompLowFreqStepLatch != null && this.YtfDelayCompLowFreqStepLatch.Bound)
                        {
                            // The step rows 7, 10, 13 and 16 are cast to int; the other latch rows
                            // are cast to uint.
                            this.YtfDelayCompLowFreqStepLatch.Set((int)value);
                        }
                        break;
                    case 8:
                        if (this.YtfDelayCompSweepRate1Latch != null && this.YtfDelayCompSweepRate1Latch.Bound)
                        {
                            this.YtfDelayCompSweepRate1Latch.Set((uint)value);
                        }
                        break;
                    case 9:
                        if (this.YtfDelayCompFreq1Latch != null && this.YtfDelayCompFreq1Latch.Bound)
                        {
                            this.YtfDelayCompFreq1Latch.Set((uint)value);
                        }
                        break;
                    case 10:
                        if (this.YtfDelayCompFreqStep1Latch != null && this.YtfDelayCompFreqStep1Latch.Bound)
                        {
                            this.YtfDelayCompFreqStep1Latch.Set((int)value);
                        }
                        break;
                    case 11:
                        if (this.YtfDelayCompSweepRate2Latch != null && this.YtfDelayCompSweepRate2Latch.Bound)
                        {
                            this.YtfDelayCompSweepRate2Latch.Set((uint)value);
                        }
                        break;
                    case 12:
                        if (this.YtfDelayCompFreq2Latch != null && this.YtfDelayCompFreq2Latch.Bound)
                        {
                            this.YtfDelayCompFreq2Latch.Set((uint)value);
                        }
                        break;
                    case 13:
                        if (this.YtfDelayCompFreqStep2Latch != null && this.YtfDelayCompFreqStep2Latch.Bound)
                        {
                            this.YtfDelayCompFreqStep2Latch.Set((int)value);
                        }
                        break;
                    case 14:
                        if (this.YtfDelayCompSweepRate3Latch != null && this.YtfDelayCompSweepRate3Latch.Bound)
                        {
                            this.YtfDelayCompSweepRate3Latch.Set((uint)value);
                        }
                        break;
                    case 15:
                        if (this.YtfDelayCompFreq3Latch != null && this.YtfDelayCompFreq3Latch.Bound)
                        {
                            this.YtfDelayCompFreq3Latch.Set((uint)value);
                        }
                        break;
                    case 16:
                        if (this.YtfDelayCompFreqStep3Latch != null && this.YtfDelayCompFreqStep3Latch.Bound)
                        {
                            this.YtfDelayCompFreqStep3Latch.Set((int)value);
                        }
                        break;
                    case 17:
                        if (this.YtfDelayCompSlopeRampFreqLatch != null && this.YtfDelayCompSlopeRampFreqLatch.Bound)
                        {
                            this.YtfDelayCompSlopeRampFreqLatch.Set((uint)value);
                        }
                        break;
                    case 18:
                        if (this.YtfDelayCompSlopeRampLatch != null && this.YtfDelayCompSlopeRampLatch.Bound)
                        {
                            this.YtfDelayCompSlopeRampLatch.Set((uint)value);
                        }
                        break;
                    // Kept in both the working register value and the cal-file copy instead of
                    // being written to a latch here.
                    case 19:    // Updated from cal file, save the newest value.
                        this.DelayCompSlopeReg = (uint)value;
                        this.ytfDelayCompSlopeCalFileValue = (uint)value;
                        break;
                    case 20:
                        if (this.YtfDelayCompReserved1Latch != null && this.YtfDelayCompReserved1Latch.Bound)
                        {
                            this.YtfDelayCompReserved1Latch.Set((uint)value);
                        }
                        break;
                    case 21:
                        if (this.YtfDelayCompReserved2Latch != null && this.YtfDelayCompReserved2Latch.Bound)
                        {
                            this.YtfDelayCompReserved2Latch.Set((uint)value);
                        }
                        break;
                    case 22:
                        if (this.YtfDelayCompReserved3Latch != null && this.YtfDelayCompReserved3Latch.Bound)
                        {
                            this.YtfDelayCompReserved3Latch.Set((uint)value);
                        }
                        break;
                    case 23:
                        if (this.YtfDelayCompReserved4Latch != null && this.YtfDelayCompReserved4Latch.Bound)
                        {
                            this.YtfDelayCompReserved4Latch.Set((uint)value);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rows 0–3 are the characterization temperature and date, the tuning slope and the tuning
        /// offset; every higher row fills the tuning offset lookup table, starting at entry 0 for
        /// row 4.
        /// </summary>
        private void YtfTuningCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case 0:
                    this.TemperatureOfCharacterization = value;
                    break;
                case 1:
                    this.DateTimeOfCharacterization = value;
                    break;
                case 2:
                    // The slope is applied first; TuningSlopeChanged then stores the uncorrected
                    // original slope and resets the drift references.
                    this.TuningSlope = (int)value;
                    TuningSlopeChanged((int)value);
                    break;
                case 3:
                    this.TuningOffset = (short)value;
                    break;
                default:
                    // For example, row 10 writes lookup table entry 6.
                    index -= 4;
                    this.SetArrTuningOffsetLookupTableData((UInt32)index, (int)value);
                    break;
            }
        }

        /// <summary>
        /// Rows 1–3 set the zero-, first- and second-order model coefficients; row 0 and higher
        /// rows are ignored.
        /// </summary>
        private void YtfBandwidthModelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index > 0)
            {
                double value = e.Value;

                switch (index)
                {
                    default:
                        break;
                    case 1:
                        m_zeroOrderCoeff = value;
                        break;
                    case 2:
                        m_firstOrderCoeff = value;
                        break;
                    case 3:
                        m_secondOrderCoeff = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Rows 1–32 form four groups of eight. The two flags passed to
        /// AssembleMaximumSweepRatesHashKey select the group, and the position within the group is
        /// the row minus the group's first row.
        /// </summary>
        private void MaximumSweepRateRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index > 0)
            {
                int hashKey = 0;

                switch (index)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        hashKey = AssembleMaximumSweepRatesHashKey(index - 1, false, false);
                        break;
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                        // For example, row 12 maps to position 3 with the first flag true and the
                        // second false.
                        hashKey = AssembleMaximumSweepRatesHashKey(index - 9, true, false);
                        break;
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        hashKey = AssembleMaximumSweepRatesHashKey(index - 17, false, true);
                        break;
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                        hashKey = AssembleMaximumSweepRatesHashKey(index - 25, true, true);
                        break;
                }

                double value = e.Value;
                // The cal value is scaled by 1e9 before it is stored.
                value *= 1e9;

                m_SavedMaxSweepRates[hashKey] = value;
            }
        }

        /// <summary>
        /// Sets the three BFC settling values from rows 2–4.
        /// </summary>
        private void YtfBfcSettleTimesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // First two rows correspond to characterization temperature and the date respectively
            if (index >= 2)
            {
                double value = e.Value;

                switch (index)
                {
                    default:
                        break;
                    case 2:
                        // Convert.ToInt32 rounds halves to the nearest even integer, so 2.5
                        // becomes 2 and 3.5 becomes 4.
                        this.BfcSettlingNormalMode = Convert.ToInt32(value);
                        break;
                    case 3:
                        this.BfcSettlingAccuracyMode = Convert.ToInt32(value);
                        break;
                    case 4:
                        this.BfcSettlingAlignmentMode = Convert.ToInt32(value);
                        break;
                }

            }
        }

        /// <summary>
        /// Only row 1 is used; the other rows are ignored.
        /// </summary>
        private void YtfOffFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == 1)
            {
                m_ytfOffFrequency = e.Value;
            }
        }

        /// <summary>
        /// Keeps the measured-drift enable flag current after Init; only a value of exactly -1.0
        /// disables the term here.
        /// </summary>
        private void YtfFreqDriftRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == 0)
            {
                m_PreselDriftAdjEnabled = (e.Value != -1.0);
            }
        }
            
        /// <summary>
        /// Rows 1–6 load the drift impulse terms and rows 8–13 the self-heating terms; rows 0 and 7
        /// are ignored but still trigger a rebuild.
        /// </summary>
        private void YtfFreqDriftImpulseResponseRowChanged(object sender, CalFileChangedEventArgs e)
        {
			int index = e.Index;

			switch (index)
			{
				case 1:
					m_ImpK1 = e.Value;
					break;
				case 2:
					m_ImpK2 = e.Value;
					break;
				case 3:
					m_ImpK3 = e.Value;
					break;
				case 4:
					m_ImpT1 = e.Value;
					break;
				case 5:
					m_ImpT2 = e.Value;
					break;
				case 6:
					m_ImpT3 = e.Value;
					break;
				case 8:
					m_Temp1 = e.Value;
					break;
				case 9:
					m_Temp2 = e.Value;
					break;
				case 10:
					m_Temp3 = e.Value;
					break;
				case 11:
					m_TempTau1 = e.Value;
					break;
				case 12:
					m_TempTau2 = e.Value;
					break;
				case 13:
					m_TempTau3 = e.Value;
					break;
			}

			m_RecalcImpulse = true;	// cal is guaranteed to change but not guaranteed to arrive before we recalc our impulse values.
			m_RecalcTempImp = true;
        }

        /// <summary>
        /// Keeps the ambient-drift enable flag current after Init; only a value of exactly -1.0
        /// disables the term here.
        /// </summary>
        private void YtfFreqTempDriftRowChanged(object sender, CalFileChangedEventArgs e)
        {
			int index = e.Index;

			if (index == 0)
			{
				m_PreselTempDriftAdjEnabled = (e.Value != -1.0);
			}
        }

        /// <summary>
        /// Only rows 5 and 6 are handled here; row 0 sets the queue size in Init and is not
        /// reapplied.
        /// </summary>
        private void YtfFreqDriftMeasurementRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

			switch (index)
			{
				default:
					break;
				case 5:
					m_AmbTau = e.Value;
					m_RecalcAmbImp = true;	// don't recalculate unless one of the ambient temp drift factors has changed.
					break;
				case 6:
					m_AmbDelta = e.Value;
					m_RecalcAmbImp = true;
					break;
			}
        }
        #endregion
        #endregion
    }
}
