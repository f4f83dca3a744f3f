/*
 * Measures how far the AIF path gain shifts when the IF bandwidth, route or dither differ from a
 * reference setup, and caches the result under a quantized key. getGainError returns early with
 * only the reference-path delta when the current setup is the reference one. Otherwise, an expired
 * cache record triggers two bucket acquisitions of a 22.5 MHz CW calibrator: first at the
 * reference bandwidth and path, then at the user's bandwidth and path, each retried with longer
 * settling until its spread is within tolerance. The difference of the two averages, plus an
 * optional droop term from cal-file coefficients, is cached, timestamped and written to the cal
 * file. A finally block then restores the user's triggers, routes, settling time and acquisition
 * setup.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using HadsCore;

namespace HADS.SigAcq
{
    /// <summary>
    /// Virtual Clear, getGainError, calibrator and state hooks let derived classes reuse the
    /// two-acquisition measurement around their own hardware.
    /// </summary>
    public class ResBwSwitchingGain : SnapshotAlignment
    {
        private SacqBucketGenerator m_BucketGenerator;
        private SAAifSignalRoute m_AifSignalRoute;
        private AlignmentSequenceGenerator m_SequenceGenerator;
        private GainCompensator m_GainCompensator;
		private TriggerOutManager m_TriggerOutManager;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;
        private Hashtable m_SavedGains;
        /// <summary>
        /// Points per acquisition. Both averaging loops divide by a literal 19.0, so the two values
        /// must stay equal.
        /// </summary>
        private const int sm_AcqCount = 19;
        private const double sm_DeviationTolerance = 0.1;
        /// <summary>
        /// Each acquisition whose standard deviation exceeds sm_DeviationTolerance adds 1 ms of
        /// settling time before the next try.
        /// </summary>
        private const double sm_SettlingTimeIncrease = 1.0e-3;
        /// <summary>
        /// A loop ends once loopCount exceeds this value, so at most 11 acquisitions run, the last
        /// with 10 ms of extra settling, before error turns false.
        /// </summary>
        private const int sm_MaxLoopCount = 10;
        /// <summary>
        /// Droop coefficients default to a slope of 1 and an offset of 0 until Init reads them from
        /// the cal file.
        /// </summary>
        private double m_DroopCorrectionSlope = 1;
        private double m_DroopCorrectionOffset = 0;
        /// <summary>
        /// When true, only acquisitions whose config marks StartSegment run a measurement; other
        /// segments receive the record's Delta directly.
        /// </summary>
        protected bool nedFirSegCheck = false;
        readonly private TimeSpan sm_AlignInterval = new TimeSpan(0, 10, 0);
        private int[] m_index = new int[1];
        private double[] m_value = new double[1];
        /// <summary>
        /// Backing memory for the BucketSignal buffer created for each measurement.
        /// </summary>
        private SegmentedMemoryPool<double> m_SegmentedMemoryPool =
            new SegmentedMemoryPool<double>(MemoryManager.ArrayManagerDouble);

        /// <summary>
        /// Set to 0 for the measurement and back to 1 afterward unless the caller keeps the
        /// internal sweep on. This public field must be assigned before Bind, which calls its Bind.
        /// </summary>
        public ManagedLatch ml_IntSwpEnable;
        public string CalFileName;
        public int CalFileIndex;     //cal file index to store the measured gain.
        public int CalFileSlopeIndex;  // cal file index to store the slope of the droop correction value.
        /// <summary>
        /// Cal-file index of the droop-correction offset.
        /// </summary>
        public int CalFileOffsetIndex;
        public ResBwSwitchingGain()
        {
            m_SavedGains = new Hashtable();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator; 	    
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
			m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;
            m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            ml_IntSwpEnable.Bind(hwMgr);
        }

        /// <summary>
        /// Both indexes must be above zero, or the defaults stay. A failed read returns 0.0 from
        /// GetCalFileDatum, so a missing entry zeroes that coefficient instead of keeping its
        /// default.
        /// </summary>
        public override void Init() 
        {
        
           if (CalFileName != null && CalFileSlopeIndex > 0 && CalFileOffsetIndex > 0)
            {
                m_DroopCorrectionSlope = GetCalFileDatum(CalFileSlopeIndex);
                m_DroopCorrectionOffset = GetCalFileDatum(CalFileOffsetIndex);
            }
        }
        public virtual void Clear()
        {
            m_SavedGains.Clear();
        }

        /// <summary>
        /// The default overload turns the internal sweep off during the measurement.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler)
        {
            return getGainError(abortHandler, false);
        }

        /// <summary>
        /// Returns the cached or newly measured delta plus the GainCompensator's current
        /// reference-path delta; a failed measurement caches zero and rethrows.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler, bool intSweepOnDuringAlignment)
        {
            SacqBucketConfig bwConfig = m_BucketGenerator.CurrentConfig as SacqBucketConfig;
            SacqBucketResult bwResult = m_BucketGenerator.CurrentResult as SacqBucketResult;
            ADCDitherMode Dither = m_AifSignalRoute.AifDitherMode;
            AifSignalRouteEnums.AifSignalRouteSelectEnum Route = m_AifSignalRoute.AifSignalRoute;
            // This is the exact setup the reference acquisition uses, so the cache is skipped. The
            // bandwidth test is an exact floating-point equality.
            if ((bwConfig.IfBw == m_AifSignalRoute.ReferenceIFBWInHz) && (Dither == ADCDitherMode.eqnAdcDitherOn) && (Route == AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3))
            {
                // if IFBW matches ReferenceIFBW and other modes match, gain correction is correct
                return m_GainCompensator.GetCurrentAifRefPathGainDelta();
            }
			// Bandwidths that quantize to the same HashtableKey index share one cached record.
			HashtableKey hashKey = new HashtableKey(bwConfig.IfBw, Route, Dither);
            SnapshotAlignment.BandwidthInfo info = (SnapshotAlignment.BandwidthInfo)
                m_SavedGains[hashKey];
            if (info == null)
            {
                info = new SnapshotAlignment.BandwidthInfo(sm_AlignInterval);
            }
            // On non-start segments, this returns the record's Delta without adding the
            // reference-path delta that the final return adds.
            if (nedFirSegCheck && !bwConfig.StartSegment) return info.Delta;
            if (info.Expired)
            {
                // Save current settings
                AifSignalRouteEnums.StepGainSelectEnum step = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
                AifSignalRouteEnums.IFInputRouteSelectEnum inputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
                AifSignalRouteEnums.IFCalSignalLevelSelectEnum calLevel = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
                AlignmentSequenceGenerator.AlignmentSequenceTypes sequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
                bool enable = false;
                double currentDelay = 0;
				TriggerOutConfig outconfig1 = new TriggerOutConfig();
				TriggerOutConfig outconfig2 = new TriggerOutConfig();
                TriggerOutType outType1 = default(TriggerOutType);
				TriggerOutType outType2 = default(TriggerOutType);
                try
                {
                    // Despite its name, true means success. Each step's result is ANDed in, so one
                    // failure leaves it false for the rest of the method.
                    bool error = true;
                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(0);
                    }

					// Copies of both trigger-out configurations keep the original output types.
					// Both outputs are switched to None for the measurement, and the original
					// types are put back in finally.
					outconfig1.copyFrom(m_TriggerOutManager.CurrentTrigger1OutConfig);
					outconfig2.copyFrom(m_TriggerOutManager.CurrentTrigger2OutConfig);
					outType1 = outconfig1.TriggerOutSetting;
					outType2 = outconfig2.TriggerOutSetting;
					outconfig1.TriggerOutSetting = TriggerOutType.None;
					outconfig2.TriggerOutSetting = TriggerOutType.None;
					m_TriggerOutManager.SetupTrigger1Out(outconfig1);
					m_TriggerOutManager.SetupTrigger2Out(outconfig2);

                    step = m_AifSignalRoute.StepGain;
                    inputRoute = m_AifSignalRoute.IFInputRoute;
                    calLevel = m_AifSignalRoute.IFCalSignalLevel;
                    sequence = m_SequenceGenerator.AlignmentSequence;
                    enable = m_SequenceGenerator.EnableAlignmentSequence;
                    // The user's RBW settling time, restored in finally and used as the floor for
                    // the second acquisition's settling.
                    currentDelay = HadsHardwareSettling.Instance.RBWSettlingTimeSec;

                    // save current settings
                    saveCurrentState();

                    // configure hardware for measurement
                    m_AifSignalRoute.AifDitherMode = ADCDitherMode.eqnAdcDitherOn;
                    m_AifSignalRoute.AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3;
                    m_AifSignalRoute.StepGain = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
                    EnableCalibaratorForFastAlingment();
                    
                    // configure and prepare acquisition
                    SacqBucketConfig config = new SacqBucketConfig();
                    // The reference acquisition takes 19 points at the reference IF bandwidth with
                    // a Gaussian filter, no corrections, and the first video bandwidth equal to
                    // the reference IF bandwidth.
                    config.AcquisitionPoints = sm_AcqCount;
                    config.BucketLengthCount = 2;
                    config.PostSweepCapture = 0;
                    config.CompLagDelay = 0;
                    config.CompLeadDelay = 1276;
                    config.DetectionMode = DetectorMode.ePosNegLinearSample;
                    config.DiscardBuckets = 1;
                    config.IfBw = m_AifSignalRoute.ReferenceIFBWInHz;
                    config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
                    config.IfWideMax = false;
                    config.Interpolating = false;
                    config.SegSweeptime = 1.5e-6;
                    config.SweepLength = 97;
                    config.VideoBandwidths[0] = ToronadoDigitalIf.ReferenceIFBWInHz;
                    config.VideoBandwidths[1] = 0.0;
                    config.VideoBandwidths[2] = 0.0;
                    config.VideoDecimation = 1;
                    config.VideoDecimationMode = AutoManual.eqnManual;
                    config.UseCorrections = false;
                    config.TriggerDelaySec = 0;

					config.TriggerConfig.TriggerType = TriggerSource.eqnTriggerSourceSlowADC;
                    config.TriggerConfig.UseSettled = true;
                    config.TriggerConfig.AutoTrigger = 0;

                    config.AnalogOutType = bwConfig.AnalogOutType;
                    config.AnalogOutZeroSpanState = bwConfig.AnalogOutZeroSpanState;
                    config.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;
                    // The hook runs after the config is filled, so an override can change any
                    // field, such as UseSettled above, before EarlyConfigure reads it.
                    AdjustSettingInAcq(config);

                    SacqBucketResult result = new SacqBucketResult();
                    // The buffer holds AcquisitionPoints samples drawn from m_SegmentedMemoryPool,
                    // and both acquisitions reuse it.
                    result.Signal = new BucketSignal(config.AcquisitionPoints, m_SegmentedMemoryPool);

                    double stdev = 0.0;
                    double average = 0.0;
                    // Settling starts at the reference bandwidth's settling time and grows by
                    // sm_SettlingTimeIncrease on each retry.
                    double RbwSettlingTimeSec = ToronadoDigitalIf.ReferenceIFBWSettlingInSecs;
                    int loopCount = 0;

                    // EarlyConfigure runs once per configuration; each retry repeats only the
                    // steps from LateConfigure through FinalPostProcess, with the new settling
                    // time.
                    error &= m_BucketGenerator.EarlyConfigure(config, result);

                    do
                    {
                        error &= m_BucketGenerator.LateConfigure(abortHandler);
                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = RbwSettlingTimeSec;
                        error &= m_BucketGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
                        error &= m_BucketGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;					
                        error &= m_BucketGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
                        error &= m_BucketGenerator.AutoRetrieval(abortHandler);

					    error &= m_BucketGenerator.DoneWithHw();
                        error &= m_BucketGenerator.FinalPostProcess();

                        // Determine average and standard deviation at the reference RBW.
                        double[] data = (double[])result.Signal.Data.Buffer;
                        int offset = result.Signal.Data.Offset;
                        for (int i = 0; i < sm_AcqCount; ++i)
                        {
                            average += data[offset + i];
                        }
                        average /= 19.0;
                        stdev = FindStandardDeviation(average, result.Signal, sm_AcqCount);
                        // A noisy run clears the sum so the next pass averages afresh. After more
                        // than sm_MaxLoopCount retries, error is forced false and the loop exits.
                        if (stdev > sm_DeviationTolerance)
                        {
                            RbwSettlingTimeSec += sm_SettlingTimeIncrease;
                            average = 0.0;
                            ++loopCount;
                            if (loopCount > sm_MaxLoopCount)
                            {
                                error = false;
                            }
                        }
                    }
                    while (stdev > sm_DeviationTolerance && error != false);
                    // Restore AifSig Path settngs
                    m_AifSignalRoute.AifDitherMode = Dither;
                    m_AifSignalRoute.AifSignalRoute = Route;
                    // Restore bucket settings
                    config.IfBw = bwConfig.IfBw;
                    // The second acquisition keeps the Gaussian filter type but takes the user's
                    // bandwidth, wide-max flag and video bandwidth.
                    config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
                    config.IfWideMax = bwConfig.IfWideMax;
                    config.CompLeadDelay = bwConfig.CompLeadDelay;
                    config.VideoBandwidths[0] = bwConfig.VideoBandwidth;
                    config.VideoBandwidths[1] = 0.0;
                    config.VideoBandwidths[2] = 0.0;
                    config.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

                    // Converts a filter delay in seconds into a lead delay in sample clocks. For
                    // example, IfBw = 1 kHz and VideoBandwidth = 1 kHz give 1.2806e-3 + 3.183e-4 ≈
                    // 1.599e-3 s. A zero bandwidth makes one term infinite, which the upper clamp
                    // turns into int.MaxValue.
                    double droopCorrectionPeriod = 1.2806 / config.IfBw + 1.0 / (Math.PI * config.VideoBandwidth);
                    double compLeadDelayClocks =
                        droopCorrectionPeriod * ToronadoDigitalIf.SampleClockRate;
                    // Clamping to 0 through int.MaxValue keeps the int cast in range. Then 2 ×
                    // BucketLengthCount (4 here) is subtracted and the result floored at 3, so
                    // 1000 clocks gives 996 and 5 clocks gives 3.
                    if (compLeadDelayClocks < 0.0)
                    {
                        compLeadDelayClocks = 0.0;
                    }
                    if (compLeadDelayClocks > 2147483647)
                    {
                        compLeadDelayClocks = 2147483647;
                    }
                    int calcLeadDelay = (int)compLeadDelayClocks - (2 * (int)(config.BucketLengthCount));
                    if (calcLeadDelay < 3)
                    {
                        calcLeadDelay = 3;
                    }
                    config.CompLeadDelay = calcLeadDelay;
                    double currentRbwSquaredAverage = 0.0;
                    loopCount = 0;
                    // Settling for the user-path acquisition starts at the larger of the user's
                    // saved settling time and the reference settling time.
                    RbwSettlingTimeSec = Math.Max(currentDelay, ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);

                    error &= m_BucketGenerator.EarlyConfigure(config, result);
                    
                    do
                    {
                        error &= m_BucketGenerator.LateConfigure(abortHandler);
                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = RbwSettlingTimeSec;
                        error &= m_BucketGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
                        error &= m_BucketGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
                        error &= m_BucketGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK;
                        error &= m_BucketGenerator.AutoRetrieval(abortHandler);

					    error &= m_BucketGenerator.DoneWithHw();
                        error &= m_BucketGenerator.FinalPostProcess();
                        // Uses the same averaging and retry rule as the reference loop, now on the
                        // user's bandwidth and path.
                        double[] data = (double[])result.Signal.Data.Buffer;
                        int offset = result.Signal.Data.Offset;
                        for (int i = 0; i < sm_AcqCount; ++i)
                        {
                            currentRbwSquaredAverage += data[offset + i];
                        }
                        currentRbwSquaredAverage /= 19.0;
                        stdev = FindStandardDeviation(currentRbwSquaredAverage, result.Signal, sm_AcqCount);

                        if (stdev > sm_DeviationTolerance)
                        {
                            RbwSettlingTimeSec += sm_SettlingTimeIncrease;
                            currentRbwSquaredAverage = 0.0;
                            ++loopCount;
                            if (loopCount > sm_MaxLoopCount)
                            {
                                error = false;
                            }
                        }
                    }
                    while (stdev > sm_DeviationTolerance && error != false);

                    // A failed hardware step or exhausted retries in either loop throws here, and
                    // the catch block then caches a zero delta.
                    if (!error)
                    {
                        throw new Exception();
                    }

                    // The gain error is the user-path mean minus the reference mean; for example,
                    // 0.95 − 1.00 gives −0.05 in the detector's output units.
                    info.Delta = currentRbwSquaredAverage - average;
                    
					// Account for RBW Droop
				    string m_ModelPathOptions = PathModelOptions.Instance.ProductFamily;
				    // The droop term applies only to bandwidths of 1 kHz or less outside the two
				    // excluded product families. With slope 1e-4 and offset 0.01, a 300 Hz
				    // bandwidth adds 0.03 + 0.01 = 0.04.
				    if (m_ModelPathOptions.CompareTo("CXA") != 0 && m_ModelPathOptions.CompareTo("CXI") != 0 && bwConfig.IfBw <= 1.0e+3)
				    {
					    info.Delta += bwConfig.IfBw * m_DroopCorrectionSlope + m_DroopCorrectionOffset;
				    }

                    // save stats & timestamp
                    m_SavedGains[hashKey] = info;
                    info.StampTime();
                    // The new delta is also written to the cal file at CalFileIndex when a
                    // cal-file name is set.
                    SetCalFileDatum(info.Delta);
                }
                catch (Exception e)
                {
                    // A failure caches a zero delta with its time reset, then rethrows once the
                    // finally block has restored the hardware.
                    info.Delta = 0.0;
                    m_SavedGains[hashKey] = info;
                    info.ResetTime();
                    throw e;
                }
                finally
                {
                    // restore align state
                    HadsHardwareSettling.Instance.RBWSettlingTimeSec = currentDelay;
                    m_AifSignalRoute.AifDitherMode = Dither;
                    m_AifSignalRoute.AifSignalRoute = Route;
                    m_AifSignalRoute.StepGain = step;
                    m_AifSignalRoute.IFInputRoute = inputRoute;
                    m_AifSignalRoute.IFCalSignalLevel = calLevel;
                    m_SequenceGenerator.AlignmentSequence = sequence;
                    m_SequenceGenerator.EnableAlignmentSequence = enable;
                    RecallCurrentState();
                    // The bucket generator was last configured for the measurement, so the user's
                    // configuration is marked as a first acquisition, given its user trigger
                    // delay, and pushed back through EarlyConfigure and LateConfigure.
                    bwConfig.IsFirstAcquisition = true;
					bwConfig.TriggerDelaySec = bwConfig.UserTriggerDelay;
                    m_BucketGenerator.EarlyConfigure(bwConfig, bwResult);
                    m_BucketGenerator.LateConfigure(abortHandler);
                    if (intSweepOnDuringAlignment == false)
                    {
                        ml_IntSwpEnable.Set(1);
                    }

					// Trigger outputs get their original types back through the copies taken
					// before the measurement.
					outconfig1.TriggerOutSetting = outType1;
					outconfig2.TriggerOutSetting = outType2;
					m_TriggerOutManager.SetupTrigger1Out(outconfig1);
					m_TriggerOutManager.SetupTrigger2Out(outconfig2);
                    // An active analog demodulator is resynchronized after the acquisition
                    // hardware has been reused.
                    if (m_ToronadoAnalogDemodControl != null && m_ToronadoAnalogDemodControl.GetDemodStatus())
                    {
                        m_ToronadoAnalogDemodControl.ADemodSync = true;
                    }
                }
            }
            // Both the cached path and the fresh path add the reference-path delta read at this
            // moment, so that delta is never part of what is cached.
            return info.Delta + m_GainCompensator.GetCurrentAifRefPathGainDelta();
        }
        /// <summary>
        /// Routes the 22.5 MHz CW calibrator into the IF input at high level; a derived class can
        /// override this to use another source.
        /// </summary>
        public virtual void EnableCalibaratorForFastAlingment()
        {
            m_AifSignalRoute.IFInputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.IF22pt5MHzCWCal;
            m_AifSignalRoute.IFCalSignalLevel = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
        }

        /// <summary>
        /// Empty here; it is called after the user's routes and sequence settings are captured and
        /// before the hardware is reconfigured.
        /// </summary>
        public virtual void saveCurrentState()
        {
        }

        /// <summary>
        /// Empty here; the finally block calls it after routes and sequence settings are restored.
        /// </summary>
        public virtual void RecallCurrentState()
        {
        }
        /// <summary>
        /// Empty here; it is called with the reference configuration just before its first
        /// EarlyConfigure.
        /// </summary>
        public virtual void AdjustSettingInAcq(SacqBucketConfig alignConfig)
        {
        }

        /// <summary>
        /// Computes the population standard deviation, dividing by count rather than count − 1.
        /// Samples 1 and 3 with average 2 give sqrt((1 + 1) / 2) = 1. A count of zero gives NaN,
        /// which never compares greater than the tolerance.
        /// </summary>
        public double FindStandardDeviation(double average, BucketSignal srcData, int count)
        {
            double sum = 0.0;
            double[] data = (double[])srcData.Data.Buffer;
            int offset = srcData.Data.Offset;
            for (int i = 0; i < count; ++i)
            {
                sum += ((data[offset + i] - average) * (data[offset + i] - average));
            }
            sum /= count;
            sum = Math.Sqrt(sum);
            return sum;

        }

        /// <summary>
        /// Does nothing when no cal-file name is set; otherwise it stores the datum at
        /// CalFileIndex.
        /// </summary>
        public void SetCalFileDatum(double datum)
        {
            if (CalFileName != null)
            {
                BasicCalFile cal = AlignDataFactory.Instance.GetCalFile(CalFileName) as BasicCalFile;
                cal.SetValue(CalFileIndex, datum, true);
            }
        }

        /// <summary>
        /// Returns 0.0 when no cal-file name is set or when the read throws. A cal file that is not
        /// a BasicCalFile also yields 0.0, because the null access happens inside the try.
        /// </summary>
        public double GetCalFileDatum(int index)
        {
            double datum = 0.0;
            if (CalFileName != null)
            {
                BasicCalFile cal = AlignDataFactory.Instance.GetCalFile(CalFileName) as BasicCalFile;
                try
                {
                   datum = cal[index];
                }
                catch (Exception)
                {
                }
            }
            return datum;
        }
	
	    /// <summary>
	    /// Keys the cache by bandwidth, route and dither. The bandwidth index is round(2 × log base
	    /// 1.1 of the bandwidth), so one index step is a factor of about 1.049. For example, 1000
	    /// Hz gives 144.95 + 0.5 → 145 and 1010 Hz gives 145.66 → 145, so both share a key.
	    /// </summary>
	    public class HashtableKey
        {
            private short m_ResBwIndex;
            private short m_GainPathIndex;
            private short m_Dither;

            public HashtableKey(double resBw, AifSignalRouteEnums.AifSignalRouteSelectEnum route, ADCDitherMode dither)
            {
                m_ResBwIndex = (short)(2.0 * Math.Log(resBw, 1.1) + 0.5);
                m_GainPathIndex = (short)route;
                m_Dither = (short)dither;
            }

            public override int GetHashCode()
            {
                // Puts the bandwidth index in the upper 16 bits, the route shifted left by 2, and
                // the dither in the low bits. Overlapping bits only cause hash collisions, since
                // Equals compares all three fields.
                return (((ushort)m_ResBwIndex) << 16 | ((ushort)m_GainPathIndex) << 2 | ((ushort)m_Dither));
            }

            public override bool Equals(Object arg)
            {
                // Casts directly, so comparing with an object that is not a HashtableKey throws
                // InvalidCastException instead of returning false.
                HashtableKey key = (HashtableKey)arg;
                return (m_ResBwIndex == key.m_ResBwIndex && m_GainPathIndex == key.m_GainPathIndex &&
                    m_Dither == key.m_Dither);
            }
        }
    }
}
