/*
 * Measures and caches the gain difference, in dB, between a fixed reference IF bandwidth and the
 * IF bandwidth that the current IQ acquisition configuration would produce. getGainError builds a
 * key from the previewed bandwidth, route, dither and variable attenuation, and returns the cached
 * delta unless that entry has expired. When it has expired, it saves the hardware state, feeds the
 * internal calibration signal through the narrowband path and averages repeated 20-point
 * acquisitions. It does this first at the reference bandwidth and then at the user's bandwidth,
 * retrying each until the readings settle. The finally block then puts every touched setting back
 * and reconfigures the generator with the caller's configuration. The virtual hooks let
 * IfBwSwitchingGainEconUW save, route and restore its extra front-end hardware around that
 * sequence.
 */
using System;
using System.Collections;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.DSPSignal;
using HADS.SigAcq;

namespace HADS.SigAcq
{
    public class IfBwSwitchingGain : SnapshotAlignment
    {
        /// <summary>
        /// Key for m_SavedGains; two requests share one cached delta when all four reduced fields
        /// match.
        /// </summary>
        public class HashtableKey
        {
            private short m_IfBwIndex;
            private short m_GainPathIndex;
            private short m_Dither;
            private short m_VarAtten;

            /// <summary>
            /// The bandwidth must be positive, because otherwise Math.Log returns NaN or negative
            /// infinity and Convert.ToInt16 throws OverflowException. Each index step is a factor
            /// of about 1.049 in bandwidth. For example, 1e6 Hz gives 2*144.95+0.5 = 290.4, which
            /// rounds to index 290, so nearby bandwidths within that step fall on the same key.
            /// </summary>
            public HashtableKey(double ifBw, HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum route, ADCDitherMode dither, int varAtten)
            {
                // Calculate an Ifbw 'Index' value based on the log value of the 
                // Ifbw, base 1.1, offset by a 'safety' factor of 2.
                m_IfBwIndex = Convert.ToInt16((2.0 * Math.Log(ifBw, 1.1)) + 0.5);

                m_GainPathIndex = (short)route;

                m_Dither = (short)dither;

                m_VarAtten = (short)varAtten;
            }

            public override int GetHashCode()
            {
                // Packs the four fields into shifted bit ranges of one int. The hash depends only
                // on the fields, so keys that are Equal always hash alike, and any collision only
                // costs a call to Equals.
                return (m_IfBwIndex << 16) | (m_GainPathIndex<<10) | (m_Dither<<8) | (m_VarAtten);
            }
            
            public override bool Equals(object arg)
            {
                // Expects another HashtableKey; the direct cast throws for any other type.
                HashtableKey key = (HashtableKey)arg;

                return m_IfBwIndex == key.m_IfBwIndex && m_GainPathIndex == key.m_GainPathIndex && m_Dither == key.m_Dither && m_VarAtten == key.m_VarAtten;
            }    
        }

        /// <summary>
        /// Number of IQ points averaged per trial, and the length of the tdata buffer.
        /// </summary>
        private const int sm_AcqCount = 20;
        /// <summary>
        /// Largest allowed standard deviation, in dB, of one trial's 20 readings.
        /// </summary>
        private const double sm_DeviationTolerance = 0.1;
        /// <summary>
        /// Seconds added to the RBW settling time after each trial that has not settled.
        /// </summary>
        private const double sm_SettlingTimeIncrease = 0.001;
        /// <summary>
        /// Trial counter limit: a trial that fails to settle once the counter exceeds 10 ends the
        /// stage with failure, which allows up to 12 acquisitions per stage.
        /// </summary>
        private const int sm_MaxLoopCount = 10;
        private readonly TimeSpan sm_AlignInterval = new TimeSpan(0, 10, 0); // 600 seconds
        
        /// <summary>
        /// Set to 0 for the duration of an alignment, unless the caller asks for the internal sweep
        /// to stay on, and set to 1 afterwards.
        /// </summary>
        public ManagedLatch ml_IntSwpEnable = new ManagedLatch();

        /// <summary>
        /// Largest change, in dB, between the averages of consecutive trials that still counts as
        /// converged; the EconUW subclass loosens it to 0.1.
        /// </summary>
        protected double m_AmplitudeDelta = 0.01;

        private SacqIQGenerator m_IQGenerator = null;
        private SAAifSignalRoute m_AifSignalRoute = null;
        private AlignmentSequenceGenerator m_SequenceGenerator = null;
        private GainCompensator m_GainCompensator = null;
        private TriggerOutManager m_TriggerOutManager = null;
        private IFFreqRespCompensator m_IFFreqRespCompensator = null;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl = null;
        private CompensatorList m_CompensatorList = null;

        /// <summary>
        /// Maps HashtableKey to BandwidthInfo, which holds the delta and its timestamp.
        /// </summary>
        private Hashtable m_SavedGains;

        /// <summary>
        /// Supplies the storage for the temporary IQSignal filled during alignment.
        /// </summary>
        SegmentedMemoryPool<double> m_SegmentedMemoryPool;

        public IfBwSwitchingGain()
        {
            m_SavedGains = new Hashtable();
            m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(Agilent.Physics.MemoryManager.ArrayManagerDouble);
        }

        /// <summary>
        /// Each lookup uses `as`, so a missing or mistyped device is left null. Only
        /// m_IFFreqRespCompensator and m_ToronadoAnalogDemodControl are null-checked later, so the
        /// others must resolve.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;

            m_IQGenerator = hwMgr.GetHardware("SacqIQGenerator") as SacqIQGenerator;
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_CompensatorList = hwMgr.GetHardware("CompensatorList") as CompensatorList;
            ml_IntSwpEnable.Bind(hwMgr);
        }

        /// <summary>
        /// Drops every cached delta, so the next call for any key measures again.
        /// </summary>
        public virtual void Clear()
        {
            this.m_SavedGains.Clear();
        }

        public virtual double getGainError(AbortHandler abortHandler)
        {
            return getGainError(abortHandler, false);
        }

        public virtual double getGainError(AbortHandler abortHandler,bool intSweepOnDuringAlignment)
        {
            return getGainError(m_IQGenerator, abortHandler, intSweepOnDuringAlignment);
        }

        /// <summary>
        /// Returns a delta in dB that is either cached or freshly measured; it touches hardware
        /// only when the cached entry has expired. A failed measurement stores a delta of 0 for the
        /// key and rethrows.
        /// </summary>
        public virtual double getGainError(SacqIQGenerator iqGenerator, AbortHandler abortHandler,bool intSweepOnDuringAlignment)
        {
            SacqIQConfig old_config = iqGenerator.CurrentConfig as SacqIQConfig;
            SacqIQResult old_result = iqGenerator.CurrentResult as SacqIQResult;

            ADCDitherMode old_dither = m_AifSignalRoute.AifDitherMode;
            HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum old_route = m_AifSignalRoute.AifSignalRoute;
            // The cast truncates a fractional attenuation, so 10.7 dB and 10.2 dB share the key
            // value 10.
            Int32 old_Varatten = (int)m_AifSignalRoute.AifVarAttenInDB;

            // The previewed IF BW is the attempted (i.e. not exactly achievable) bandwidth based
            // on the current iq config settings.

            double ifbw = iqGenerator.PreviewIfBandwidth(old_config.IfBw, old_config.SampleTime, old_config.IfBwType, old_config.IfWideMax, old_config.IFType,old_config.ArbitrarySampleRate);

            HashtableKey key = new HashtableKey(ifbw, old_route, old_dither, old_Varatten);

            // A new BandwidthInfo is not stored until a measurement completes or fails.
            BandwidthInfo bandInfo = m_SavedGains[key] as BandwidthInfo;
            if (bandInfo == null)
            {
                bandInfo = new BandwidthInfo(sm_AlignInterval);
            }

            if (bandInfo.Expired)
            {
                // Compensator states are captured before they are switched off and are recalled in
                // finally.
                Hashtable oldCompensationState = m_CompensatorList.SaveState();
                
                if(m_IFFreqRespCompensator != null)
                {
                    m_IFFreqRespCompensator.Lock();
                    bool flag = m_IFFreqRespCompensator.CompensationState;
                }

                // These defaults exist so that finally can assign them even when the try block
                // throws before the hardware values are read.
                double oldSettlintTime = 0.0;
                HADS.AifSignalRouteEnums.StepGainSelectEnum oldStepGain = HADS.AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
                HADS.AifSignalRouteEnums.IFInputRouteSelectEnum oldIFRoute = HADS.AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
                HADS.AifSignalRouteEnums.IFCalSignalLevelSelectEnum oldIFCalSignalLevel = HADS.AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
                AlignmentSequenceGenerator.AlignmentSequenceTypes oldAlignSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
                bool oldAlignSequenceEnable = false;
                
                // The trigger configs are copied so that only TriggerOutSetting is changed here
                // and later restored.
                TriggerOutConfig trigger1OutConfig = new TriggerOutConfig();
                TriggerOutConfig trigger2OutConfig = new TriggerOutConfig();

                TriggerOutType oldTrigger1Output = default(TriggerOutType);
                TriggerOutType oldTrigger2Output = default(TriggerOutType);

                // Every step folds its success into ret with &=, so once ret is false it stays
                // false. A failure in the reference stage therefore carries through to the
                // exception thrown after the second stage.
                bool ret = true;

                CodeTimer timer = new CodeTimer();

                // Collects a comma-separated record of deviation, change in average and elapsed
                // time for each trial after the first.
                StringBuilder sb = new StringBuilder();

                try
                {
                    // RF and IF compensation are switched off so that the measured levels reflect
                    // the uncorrected gain.
                    m_CompensatorList.SetState(CompensatorListTypes.RFCompensation, false);
                    m_CompensatorList.SetState(CompensatorListTypes.IFCompensation, false);

                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(0);
                    }

                    trigger1OutConfig.copyFrom(m_TriggerOutManager.CurrentTrigger1OutConfig);
                    trigger2OutConfig.copyFrom(m_TriggerOutManager.CurrentTrigger2OutConfig);

                    oldTrigger1Output = trigger1OutConfig.TriggerOutSetting;
                    oldTrigger2Output = trigger2OutConfig.TriggerOutSetting;

                    trigger1OutConfig.TriggerOutSetting = TriggerOutType.TriggerDisable;
                    trigger2OutConfig.TriggerOutSetting = TriggerOutType.TriggerDisable;

                    m_TriggerOutManager.SetupTrigger1Out(trigger1OutConfig);
                    m_TriggerOutManager.SetupTrigger2Out(trigger2OutConfig);

                    // Configure signal route to use Narrowband path that must produce 
                    // exact IF bandwidth of 22.5 MHz:

                    oldStepGain = m_AifSignalRoute.StepGain;
                    oldIFRoute = m_AifSignalRoute.IFInputRoute;
                    oldIFCalSignalLevel = m_AifSignalRoute.IFCalSignalLevel;
                    oldAlignSequence = m_SequenceGenerator.AlignmentSequence;
                    oldAlignSequenceEnable = m_SequenceGenerator.EnableAlignmentSequence;
                    
                    oldSettlintTime = HadsHardwareSettling.Instance.RBWSettlingTimeSec;

                    // This hook must run before the route and calibrator changes below, so that
                    // subclasses capture the user's settings rather than the alignment ones.
                    saveCurrentState(); 
                    
                    m_AifSignalRoute.AifDitherMode = ADCDitherMode.On; // Enables the use of the 22.5MHz 'builtin' filter.
                    // The narrowband swept route is used with step gain off, so both stages differ
                    // only in bandwidth, dither and route.
                    m_AifSignalRoute.AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3;
                    m_AifSignalRoute.StepGain = HADS.AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;

                    EnableCalibaratorForFastAlingment();

                    // Add configuration for thorough check.
                    SacqIQConfig tempConfig = new SacqIQConfig();
                    // The reference stage uses 20 points at the reference bandwidth with a
                    // flat-top shape, no corrections and a natural trigger with settling; FeGain
                    // follows the gain compensator's current dither level.
                    tempConfig.DIFHwType = DIFHwTypes.BorisHWConfig;
                    tempConfig.AcquisitionPoints = IfBwSwitchingGain.sm_AcqCount;
                    tempConfig.IfBw = ToronadoDigitalIf.ReferenceIFBWInHz;
                    tempConfig.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
                    tempConfig.IfWideMax = false;
                    tempConfig.VideoDecimation = 1;
                    tempConfig.VideoDecimationMode = Agilent.Physics.AutoManual.Manual;
                    tempConfig.TriggerDelaySec = 0.0;
                    tempConfig.UseCorrections = false;
                    tempConfig.TriggerConfig.TriggerType = TriggerSource.TriggerSourceNatural;
                    tempConfig.TriggerConfig.UseSettled = true;
                    tempConfig.TriggerConfig.AutoTrigger = 0;
                    tempConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

                    // The subclass hook may edit the config before it is applied; the EconUW
                    // subclass turns off UseSettled.
                    AdjustSettingInAcq(tempConfig);

                    // Now we re-establish the bandwidth:

                    SacqIQResult tempResult = new SacqIQResult();
                    tempResult.Signal = new IQSignal(tempConfig.AcquisitionPoints, m_SegmentedMemoryPool);
                    
                    // This buffer is reused by both stages, and only the first sm_AcqCount entries
                    // are read by FindStandardDeviation.
                    double[] tdata = new double[sm_AcqCount];
                    double averageestimatet = 0d;
                    // Settling starts at the reference value and grows by 1 ms after each trial
                    // that has not settled.
                    double settlingTime = ToronadoDigitalIf.ReferenceIFBWSettlingInSecs;
                    int trials = 0;

                    // We MUST config before reading hardware.
                    ret &= iqGenerator.EarlyConfigure(tempConfig, tempResult);

                    double oldamplitude = 0d;

                    // Each trial reapplies the late configuration and the current settling time,
                    // then arms, acquires and post-processes one block before the block is reduced
                    // to a mean dB level.
                    do
                    {
                        timer.Start();

                        averageestimatet = 0;
                        ret &= iqGenerator.LateConfigure(abortHandler);

                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = settlingTime;

                        // Set up device routing/connetion/settings
                        ret &= (iqGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);

                        ret &= (iqGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);// This will change HADS state also.
                        ret &= (iqGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);

                        // Tell instrument to begin gathering it's data
                        ret &= iqGenerator.AutoRetrieval(abortHandler);
                        ret &= iqGenerator.DoneWithHw();

                        // Retrieve the results if your instrument is the last/only controller in the chain
                        ret &= iqGenerator.FinalPostProcess();

                        // The buffer holds interleaved pairs starting at offset; the first element
                        // of each pair is read as Q and the second as I.
                        double[] data = (double[])tempResult.Signal.Data.Buffer; // This is okay since data is strictly IQ.
                        int offset = tempResult.Signal.Data.Offset;
                        
                        for (int i = 0; i < sm_AcqCount; ++i)
                        {
                            double Q = data[offset + i * 2];
                            double I = data[offset + (i * 2) + 1];

                            double amplitude = Q * Q + I * I;

                            if (amplitude != 0)
                            {
                                // For example, Q=0.1 and I=0 give a power of 0.01, so log10 is -2
                                // and the reading is -20+10 = -10 dB. A zero power would make
                                // Log10 return negative infinity, so it takes the branch below
                                // instead.
                                tdata[i] = 10.0 * Math.Log10(amplitude) + 10;  // note amplitude is squared
                                averageestimatet += tdata[i];
                            }
                            else
                            {
                                tdata[i] = -174; // At 1Hz BW, -174dBm is the theoreticaly noise floor, so we'll use it.
                                averageestimatet += -174;
                            }
                        }
                        averageestimatet /= sm_AcqCount;

                        double deviation = FindStandardDeviation(averageestimatet, tdata, sm_AcqCount);

                        // Note that trials is also treated as a flag, where
                        // it is used to determine whether there is a preceding
                        // measurement
                        bool isConverged = ( trials > 0 ) && (Math.Abs(averageestimatet - oldamplitude) < m_AmplitudeDelta );

                        if (trials > 0)
                        {
                            sb.Append( string.Format("{0:e}", deviation) );
                            sb.Append( "," );
                            sb.Append( Math.Abs(averageestimatet - oldamplitude) );
                            sb.Append( "," );
                            sb.Append( string.Format( "Time: {0} sec", timer.Stop() ) );
                        }
                        
                        // The first trial always lands here and adds 1 ms to the settling time.
                        // The failure check sees the counter before it is incremented, so failure
                        // occurs on the trial where trials is 11.
                        if (( deviation > sm_DeviationTolerance ) ||
                            (!isConverged))
                        {
                            settlingTime += sm_SettlingTimeIncrease;
                            if (trials > sm_MaxLoopCount)
                            {
                                ret = false;
                                break;
                            }
                        }

                        oldamplitude = averageestimatet;
                        ++trials;

                        // Keep consuming
                        if (( deviation > sm_DeviationTolerance ) || !isConverged)
                        {
                            continue;
                        }

                        break;
                    } while (ret);

                
                    // Reset bandwidth to what it was before:
                    m_AifSignalRoute.AifDitherMode = old_dither;
                    m_AifSignalRoute.AifSignalRoute = old_route;

                    tempConfig.IfBw = ifbw;
                    tempConfig.IfBwType = old_config.IfBwType;  // Rely on old config since preview should have preserved it.
                    tempConfig.IfWideMax = old_config.IfWideMax;
                    tempConfig.TriggerDelaySec = 0;
                    tempConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

                    trials = 0;
                    double oldAverageestimateb = 0d;

                    double averageestimateb = 0d;

                    // We MUST config before reading hardware.
                    settlingTime = Math.Max(oldSettlintTime, ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);
                    ret &= iqGenerator.EarlyConfigure(tempConfig, tempResult);

                    do
                    {
                        timer.Start();

                        averageestimateb = 0d;
                        ret &= iqGenerator.LateConfigure(abortHandler);

                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = settlingTime;

                        // Set up device routing/connetion/settings
                        ret &= (iqGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        ret &= (iqGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        ret &= (iqGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);

                        // Tell instrument to begin gathering it's data
                        ret &= iqGenerator.AutoRetrieval(abortHandler);
                        ret &= iqGenerator.DoneWithHw();

                        // Retrieve the results if your instrument is the last/only controller in the chain
                        ret &= iqGenerator.FinalPostProcess();
                        
                        double[] data = (double[])tempResult.Signal.Data.Buffer; // This is okay since data is strictly IQ.
                        int offset = tempResult.Signal.Data.Offset;

                        for (int i = 0; i < sm_AcqCount; ++i)
                        {
                            double Q = data[offset + i*2];
                            double I = data[offset + (i*2) + 1];
                            
                            double amplitude = Q * Q + I * I;

                            if (amplitude != 0)
                            {
                                tdata[i] = 10.0 * Math.Log10(amplitude) + 10;  // note amplitude is squared
                                averageestimateb += tdata[i];
                            }
                            else
                            {
                                tdata[i] = -174; // At 1Hz BW, -174dBm is the theoreticaly noise floor, so we'll use it.
                                averageestimateb += -174;
                            }
                        }
                        averageestimateb /= sm_AcqCount;

                        double deviation = FindStandardDeviation(averageestimateb, tdata, sm_AcqCount);
                        
                        // Unlike the reference stage, this stage lengthens the settling time only
                        // on excess deviation; non-convergence is handled by the separate limit
                        // check below.
                        if (deviation > sm_DeviationTolerance)
                        {
                            settlingTime += sm_SettlingTimeIncrease;
                            if (trials > sm_MaxLoopCount)
                            {
                                ret = false;
                                break;
                            }
                        }

                        if (trials > 0)
                        {
                            sb.Append( deviation );
                            sb.Append( "," );
                            sb.Append( Math.Abs(averageestimateb - oldAverageestimateb) );
                            sb.Append( "," );
                            sb.Append( string.Format( "Time: {0} sec", timer.Stop() ) );
                        }

                        bool isConverged = ( trials > 0 ) && ( Math.Abs(averageestimateb - oldAverageestimateb) < m_AmplitudeDelta );
                        if (!isConverged && trials > sm_MaxLoopCount)
                        {
                            ret = false;
                            break;
                        }

                        ++trials;
                        oldAverageestimateb = averageestimateb;
                        
                        // The loop ends successfully only when both the spread and the
                        // trial-to-trial change are within limits.
                        if( ( deviation <= sm_DeviationTolerance ) && isConverged )
                        {
                            break;
                        }

                    } while (ret);

                    if (!ret)
                    {
                        // Routes every failure into the catch block, which caches a zero delta for
                        // this key.
                        throw new Exception();
                    }

                    // Difference in dB 
                    bandInfo.Delta = averageestimateb - averageestimatet;
                  
                    // Store the saved gain using the key as a hash key.
                    m_SavedGains[key] = bandInfo;

                    // Stamp the current time so it doesn't expire in X number of seconds.
                    bandInfo.StampTime();
                }
                catch (Exception)
                {
                    // The zero delta is cached, so later calls that find the entry unexpired
                    // return 0 instead of remeasuring.
                    bandInfo.Delta = 0;
                    m_SavedGains[key] = bandInfo;
                    // At least invalidate the alignment ON FAILURE so that we
                    // don't re-align on no-use.
                    bandInfo.ResetTime();

                    // A bare throw rethrows the original exception with its stack intact, and
                    // finally still runs first.
                    throw;
                }
                finally
                {
                    if(m_IFFreqRespCompensator != null)
                    {
                        m_IFFreqRespCompensator.Unlock();
                    }

                    // Restoration runs on success and on failure alike. Compensators are recalled
                    // first, then the subclass hardware, then the settling time and signal route
                    // fields, and finally the generator is reconfigured with the caller's own
                    // config and result.
                    m_CompensatorList.RecallState(oldCompensationState);

                    // Restore the Hardware State to what is was 
                    RecallCurrentState();
                    
                    // Restore reference IF BW settling time to what it was before.
                    HadsHardwareSettling.Instance.RBWSettlingTimeSec = oldSettlintTime; 
                    m_AifSignalRoute.AifDitherMode = old_dither;
                    m_AifSignalRoute.AifSignalRoute = old_route;
                    m_AifSignalRoute.StepGain = oldStepGain;
                    m_AifSignalRoute.IFInputRoute = oldIFRoute;
                    m_AifSignalRoute.IFCalSignalLevel = oldIFCalSignalLevel;
                    m_SequenceGenerator.AlignmentSequence = oldAlignSequence;
                    m_SequenceGenerator.EnableAlignmentSequence = oldAlignSequenceEnable;

                    iqGenerator.EarlyConfigure(old_config, old_result);
                    iqGenerator.LateConfigure(abortHandler);

                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(1);
                    }
                    trigger1OutConfig.TriggerOutSetting = oldTrigger1Output;
                    trigger2OutConfig.TriggerOutSetting = oldTrigger2Output;

                    m_TriggerOutManager.SetupTrigger1Out(trigger1OutConfig);
                    m_TriggerOutManager.SetupTrigger2Out(trigger2OutConfig);

                    
                    // If analog demodulation is active, it is resynchronised after the hardware
                    // has been changed and put back.
                    if( m_ToronadoAnalogDemodControl != null)
                    {
                        if(m_ToronadoAnalogDemodControl.GetDemodStatus())
                        {
                            m_ToronadoAnalogDemodControl.ADemodSync = true;
                        }
                    }
                }
            }

            return bandInfo.Delta;
        }
        
        /// <summary>
        /// Routes the internal 22.5 MHz CW calibration signal, at its high level, into the IF. The
        /// EconUW override replaces this without calling it.
        /// </summary>
        public virtual void EnableCalibaratorForFastAlingment()
        {
            m_AifSignalRoute.IFInputRoute = HADS.AifSignalRouteEnums.IFInputRouteSelectEnum.IF22pt5MHzCWCal;
            m_AifSignalRoute.IFCalSignalLevel = HADS.AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
        }

        /// <summary>
        /// Called inside the try block before any route change; the matching RecallCurrentState
        /// runs in finally.
        /// </summary>
        public virtual void saveCurrentState()
        {
        }

        public virtual void RecallCurrentState()
        {
        }

        /// <summary>
        /// Lets a subclass edit the reference-stage config before its first EarlyConfigure.
        /// </summary>
        public virtual void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
        }

        /// <summary>
        /// Computes the population standard deviation, dividing by count rather than count-1. For
        /// example, {1,3} with average 2 gives sqrt((1+1)/2) = 1. A count of 0 yields 0/0, which is
        /// NaN.
        /// </summary>
        public double FindStandardDeviation(double average, double[] data, int count)
        {
            double sum = 0;

            for (int i = 0; i < count; ++i)
            {
                sum += (data[i] - average) * (data[i] - average);
            }

            sum /= count;
            sum = Math.Sqrt(sum);
            return sum;
        }

    }

    /// <summary>
    /// Variant for the economy microwave front end, which routes the calibrator through its RF path
    /// and saves and restores the extra devices this involves.
    /// </summary>
    public class IfBwSwitchingGainEconUW : IfBwSwitchingGain
    {
        private RFCalInputSwitch m_RFCalInputSwitch = null;
        private EconomyUWaveSAFrontEndRev1 m_FrontEnd = null;
        private CalSignalsLite m_CalSignal = null;
        private DoubleVCOSynthesizer m_synth = null;
        private Gain m_MechAtt = null;
        private ToronadoDigitalIf m_Dif = null;
        private SecondLO m_SecondLO = null;
        private LOFilterOnFrontEnd m_LOFilterOnFrontEnd = null;

        private BasicSwitch.PositionEnum currentRfinput;
        private MixFreqBandRouteSelectEnum currentMixFreqBand;
        private int currentSegIndex = 0;
        private HADS.FESignalRoute.PreampRouteSelectEnum currentPreampRount;
        private Gain m_AifVarAttenuator = null;

        private double currentMachAtt;
        private uint Current_Invq;
        private double currentAifVarAtt;

        public IfBwSwitchingGainEconUW()
        {
            // Accepts a change of up to 0.1 dB between consecutive trial averages as converged.
            m_AmplitudeDelta = 0.1;
        }

        /// <summary>
        /// The subclass devices are resolved before base.Bind, and none of them except m_SecondLO
        /// is null-checked later.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev1;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLite;
            m_synth = hwMgr.GetHardware("Synthesizer") as DoubleVCOSynthesizer;
            m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_Dif = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;

            base.Bind(hwMgr);
        }

        /// <summary>
        /// Puts the front end in RF band 0 with its calibrator on, LO filter segment 0, 0 dB
        /// variable attenuation, the synthesizer tuned to 50 MHz with its tracking generator off,
        /// and the second LO at 4 GHz when present. It then waits 2 ms for settling.
        /// </summary>
        public override void EnableCalibaratorForFastAlingment()
        {
            m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            m_FrontEnd.EnableCalibratorForFastAlign();

            m_LOFilterOnFrontEnd.RouteLOFilter(0);
            m_AifVarAttenuator.CurrentValueInDB = 0;
          
            m_synth.BandLock = -1;
            m_synth.LOBandLock = -1;
            m_synth.TGState = false;
            m_synth.Tune(50.0e6);

            if (m_SecondLO != null)
            {
                double secondLOFreq = 4.0e9;
                m_SecondLO.SetupSecondLOFreq(secondLOFreq);
            }
            // Account for settling.
            SystemTimer.Tarry(2.0 * 0.001);
        }

        /// <summary>
        /// Runs before EnableCalibaratorForFastAlingment changes these settings, so the captured
        /// values are the user's.
        /// </summary>
        public override void saveCurrentState()
        {
            // Conditions before alignment
            currentRfinput = m_RFCalInputSwitch.SwitchPosition;
            currentMixFreqBand = m_FrontEnd.MixFreqBandRoute;
            currentSegIndex = m_LOFilterOnFrontEnd.CurrentSegIndex;
            currentPreampRount = m_FrontEnd.PreampRoute;

            currentMachAtt = m_MechAtt.CurrentValueInDB;
            currentAifVarAtt = m_AifVarAttenuator.CurrentValueInDB;
            Current_Invq = m_Dif.InvQ;

            // The synthesizer keeps its own saved copy, which is restored by
            // RecallSynthesizerState.
            m_synth.SaveSynthesizerState();
        }

        public override void RecallCurrentState()
        {
            // Restore the hardware settings.
            m_FrontEnd.DisableCalibratorForFastAlign();
            m_RFCalInputSwitch.SwitchPosition = currentRfinput;
            m_FrontEnd.MixFreqBandRoute = currentMixFreqBand;
            m_LOFilterOnFrontEnd.RouteLOFilter(currentSegIndex);
            m_FrontEnd.PreampRoute = currentPreampRount;
            m_MechAtt.CurrentValueInDB = currentMachAtt;
            m_AifVarAttenuator.CurrentValueInDB = currentAifVarAtt;
            m_synth.RecallSynthesizerState();
            if (m_SecondLO != null)
            {
                // The second LO frequency is taken from the first synthesizer segment after the
                // synthesizer state has been recalled, rather than from a value saved earlier.
                m_SecondLO.SetupSecondLOFreq(m_synth.m_SegmentsInfo[0].VariableSecondLOFreq);
            }
            // Account for settling.
            SystemTimer.Tarry(2.0 * 0.001);

            // InvQ is restored last, after the settling wait.
            m_Dif.InvQ = Current_Invq;
        }

        public override void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
            // Overrides the base configuration's UseSettled=true for the reference stage.
            alignConfig.TriggerConfig.UseSettled = false;
        }
    }
}
