using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Acquisition generator for EMC time-domain scans on the DIF40 path. It reads interleaved raw
    /// detector data into per-detector signals in dB, compensates them, interpolates peaks and
    /// clamps them to the noise floor.
    /// </summary>
    public class SacqT2EMCTimeDomainGenerator : SacqT2IQGenerator
    {
        #region Members

        /// <summary>
        /// Buffer
        /// </summary>
        private const int sm_DefaultBufferSize = 4096;

        /// <summary>
        /// EMC Time Domain config
        /// </summary>
        private SacqEMCTimeDomainConfig m_EMCTimeDomainConfig;

        /// <summary>
        /// EMC Time Domain result
        /// </summary>
        private SacqEMCTimeDomainResult m_EMCTimeDomainResult;

        /// <summary>
        /// Caches the raw channel data for detector processing
        /// </summary>
        private IQSignal m_CachedRawData;

        /// <summary>
        /// Connection to the the RFPreselector for centering silent tuning.
        /// </summary>
        private RFPreselector m_rfPreselector;

        /// <summary>
        /// Connection to the the RFPreselFRC for centering silent tuning.
        /// </summary>
        private RFPreselFreqRespCompensator m_RFPreselFreqRespCompensator;

        #endregion
        #region Properties

        /// <summary>
        /// The current IF Frequency Response Compensator
        /// </summary>
        protected FeldsparIfFreqRespCompensator IfFreqRespCompensator
        {
            get
            {
                // The DIF40 compensator is chosen only for DIF40. Every other IF type gets the
                // DIF25 compensator. SupportedAcquisition rejects DIF25 for EMC requests.
                if (m_EMCTimeDomainConfig.IFType == IFTypes.DIF40)
                {
                    return m_DIF40FreqRespCompensator;
                }
                else
                {
                    return m_DIF25FreqRespCompensator;
                }
            }
        }

        /// <summary>
        /// The current RF to IF Response Compensator
        /// </summary>
        protected WidebandRFtoIFCompensator RFtoIFCompensator
        {
            get
            {
                if (m_EMCTimeDomainConfig.IFType == IFTypes.DIF40)
                {
                    return m_DIF40RFtoIFCompensator;
                }
                else
                {
                    return m_DIF25RFtoIFCompensator;
                }
            }
        }

        /// <summary>
        /// While an EMC time-domain config is set, it takes priority over the plain IQ config.
        /// SetConfig assigns m_IQConfig only when the incoming config is not an EMC one.
        /// </summary>
        protected override SacqIQConfig IQConfig
        {
            get
            {
                SacqIQConfig conf = null;
                if (m_EMCTimeDomainConfig != null)
                {
                    conf = m_EMCTimeDomainConfig;
                }
                else
                {
                    conf = m_IQConfig;
                }
                return conf;
            }
        }

        /// <summary>
        /// Mirrors IQConfig. The EMC result takes priority, and the plain IQ result is used only
        /// when no EMC result is set.
        /// </summary>
        protected override SacqIQResult IQResult
        {
            get
            {
                SacqIQResult result = null;
                if (m_EMCTimeDomainResult != null)
                {
                    result = m_EMCTimeDomainResult;
                }
                else
                {
                    result = m_IQResult;
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        ///  Bind to all required objects through the provided HWMgr.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The "as" casts leave these fields null when the hardware is absent or of another
            // type.
            m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            m_RFPreselFreqRespCompensator = hwMgr.GetHardware("RFPreselFreqRespCompensator") as RFPreselFreqRespCompensator;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Init()
        {
            AddSupportedRequest("EMCTimeDomain");
            if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)
            {
                // The receiver flat bandwidth always takes the DIF40 maximum here, since this
                // generator only registers a DIF40 path.
                m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
            }
            if (m_DIF25RFtoIFCompensator != null)
            {
                m_DIF25RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF25;
            }
            if (m_DIF40RFtoIFCompensator != null)
            {
                m_DIF40RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF40;
            }

        }

        /// <summary>
        /// Whether can do the requested acquisition
        /// </summary>
        /// <param name="config">The configuration to be acquired</param>
        /// <returns></returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Accepts every EMC time-domain request whose IF type is not DIF25. All other request
            // types are left to other generators.
            if ((config.SacqReqType == SacqReqTypes.EMCTimeDomainAcq)
                && (config.IFType != IFTypes.DIF25))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Early configure of the acquisition system can be done before queuing requests for the hardware. This will
        /// read required parameters from the config and do any necessary conversion from these parameters into hardware
        /// settings, usually making calls to the config object to set them. The later phases of configure will apply these
        /// hardware settings to the hardware and validate that they have been set correctly.
        /// </summary>
        /// <param name="config">Configuration</param>
        /// <param name="result">Result</param>
        /// <returns>Success of the various config steps</returns>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = base.EarlyConfigure(config, result);


            if ((m_EMCTimeDomainConfig != null) && (config.SacqReqType == SacqReqTypes.EMCTimeDomainAcq))
            {
                // initialize the raw data buffer if necessary
                if (m_CachedRawData == null)
                {
                    // The buffer is created once and reused across acquisitions. After that it
                    // only grows, never shrinks.
                    m_CachedRawData = new IQSignal(2048);
                }

                // make sure the raw data buffer is the right size to receive raw data buffer from FPGA
                int minLength = SacqEMCTimeDomainConfig.MaxNumDetectors * m_EMCTimeDomainConfig.FFTSize / 2;

                if (m_CachedRawData.NumberOfPoints < minLength)
                {
                    m_CachedRawData.Resize(minLength);
                }
            }

            return success;
        }

        /// <summary>
        /// Late configure of the acquisition system must be done when the hardware is under the control of
        /// this instance of the IConfigurableAcquisition. This will read the previously set hardware parameters
        /// calculated in the early configure then apply these to the hardware and validate that they have been
        /// set correctly.
        /// </summary>
        /// <param name="abortHandler">Abort handler</param>
        /// <returns>Success of the various config steps</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // clear the flatness arrays so they can all be updated
            m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.FlatnessData[0].Clear();
            // Clearing the flatness and phase data, marking the correction filter stale and
            // reapplying flatness must all happen before base.LateConfigure. Skipping the stale
            // flag could leave an earlier correction filter in use.
            m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.PhaseData[0].Clear();

            // mark the correction filter as stale because we modified the flatness compensator
            m_T2Receiver.ReceiverApi.CorrectionFilterStale = true;

            // make it so...
            m_T2Receiver.ReceiverApi.ApplyFlatness(0, false);

            bool success = base.LateConfigure(abortHandler);
            return success;
        }

        /// <summary>
        /// Pre-align IQ generator.  Only want to measure gain error.
        /// </summary>
        /// <param name="abortHandler">Abort handler</param>
        /// <returns>true if alignment was done</returns>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            bool success = true;
            if (IQConfig.UseCorrections)
            {
                if (m_IfBwAlignment != null)
                {
                    try
                    {
                        if (IQConfig.IFType != IFTypes.DIF40)
                        {
                            // The IF bandwidth gain error is measured only when the IF type is not
                            // DIF40. An exception from the alignment makes PreAlign return false
                            // without rethrowing.
                            m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(this, abortHandler, true);
                        }
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                }
            }
            return success;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool success = true;

            if (IQConfig != null && IQResult != null && m_T2Receiver != null)
            {
                // Plain IQ requests go to the base generator. Everything else is treated as an EMC
                // time-domain acquisition and needs m_EMCTimeDomainConfig, m_EMCTimeDomainResult
                // and m_CachedRawData to be set.
                if (IQConfig.SacqReqType == SacqReqTypes.IQAcq)
                {
                    success = base.AutoRetrieval(abortHandler);
                }
                else
                {
                    // Obtain the "step" needed to access the data.
                    int numDetectors = SacqEMCTimeDomainConfig.MaxNumDetectors;
                    int numDetectorsConfig = m_EMCTimeDomainConfig.NumDetectors;
                    int samples = m_EMCTimeDomainConfig.FFTSize;
                    int numBinRBW = m_EMCTimeDomainConfig.NumberOfBinsPerRBW;
                    double RBW = m_EMCTimeDomainConfig.RBW;

                    // Get the data and put it in the result
                    SacqReceiverChannelResult tempResult = new SacqReceiverChannelResult();
                    // GetData writes straight into the cached raw buffer through this wrapper.
                    tempResult.ReceiverSignal = m_CachedRawData;

                    if (m_T2Receiver.CurrentConfig != null)
                    {
                        // Gain compensation is forced to unity so the only scaling applied is the
                        // per-detector full-scale factor below.
                        m_T2Receiver.CurrentConfig.ReceiverChannelConfigArray[0].GainCompensation = (double)1.0;
                    }


                    ///////////////////
                    // RF compensation
                    ///////////////////
                    CallStackTimer.StartSegment("RFCompensationGetter");
                    double[] dataRFComp = new double[samples];
                    // The returned array is indexed per sample in the reordered sample order, so
                    // it needs at least FFTSize entries.
                    dataRFComp = m_EMCTimeDomainConfig.RFCompensationGetter(RFtoIFCompensator, IfFreqRespCompensator);
                    CallStackTimer.StopSegment("RFCompensationGetter");

                    // Get the data and put it in the result
                    CallStackTimer.StartSegment("GetData");
                    success = m_T2Receiver.GetData(0, tempResult, abortHandler);
                    CallStackTimer.StopSegment("GetData");

                    double[] bufferRawData = (double[])m_CachedRawData.Data.Buffer;
                    int offsetRawData = m_CachedRawData.Data.Offset;

                    // The raw buffer interleaves detectors, so detector d's sample s sits at s *
                    // MaxNumDetectors + d. The stride is always MaxNumDetectors, matching the
                    // block size requested in SetupReceiver, even when fewer detectors are
                    // configured. Example: with a stride of 4, detector 2's sample 3 is at index
                    // 14.
                    for (int detectorIdx = 0; detectorIdx < m_EMCTimeDomainResult.Signals.Length; detectorIdx++)
                    {
                        double[] bufferSignal = (double[])m_EMCTimeDomainResult.Signals[detectorIdx].Data.Buffer;
                        int offsetSignal = m_EMCTimeDomainResult.Signals[detectorIdx].Data.Offset;

                        double fullScaleGain = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.DetectorScaleFactors[detectorIdx];

                        int detectorOffset = offsetRawData + detectorIdx;
                        for (int sample = 0; sample < samples; sample++)
                        {
                            bufferSignal[sample + offsetSignal] = fullScaleGain * bufferRawData[sample * numDetectors + detectorOffset];
                        }
                    }


                    // Put the detector array in the correct order to be plotted.
                    double dataTemp = 0;
                    // Swaps the two halves of each signal, which rotates it by FFTSize / 2.
                    // Example: with FFTSize 8, samples 4..7 move to 0..3 and samples 0..3 move to
                    // 4..7. With an odd FFTSize the last sample is not moved.
                    int size = samples / 2;
                    for (int detectorIdx = 0; detectorIdx < m_EMCTimeDomainResult.Signals.Length; detectorIdx++)
                    {
                        double[] bufferSignal = (double[])m_EMCTimeDomainResult.Signals[detectorIdx].Data.Buffer;
                        int offsetSignal = m_EMCTimeDomainResult.Signals[detectorIdx].Data.Offset;
                        for (int sample = 0; sample < size; sample++)
                        {
                            dataTemp = bufferSignal[offsetSignal + sample];
                            bufferSignal[offsetSignal + sample] = bufferSignal[offsetSignal + size + sample];
                            bufferSignal[offsetSignal + size + sample] = dataTemp;
                        }
                    }



                    // Here we scale from volts to dBmV
                    // Converting volts to dBmV
                    double kT = -174.0;
                    double valDataav = 0;
                    double dataAVF;

                    double cal_factor_dB = 10;
                    // kT starts as the thermal noise density in dBm/Hz and is scaled to the RBW
                    // only when RBW is between 1 Hz and 10 MHz. Example: RBW 120 kHz gives -174 +
                    // 50.8 = -123.2. Outside that range kT stays -174.
                    if ((RBW >= 1) && (RBW <= 10000000))
                    {
                        kT += 10 * Math.Log10(RBW);
                    }
                    for (int detectorIdx = 0; detectorIdx < m_EMCTimeDomainResult.Signals.Length; detectorIdx++)
                    {
                        double[] bufferSignal = (double[])m_EMCTimeDomainResult.Signals[detectorIdx].Data.Buffer;
                        int offsetSignal = m_EMCTimeDomainResult.Signals[detectorIdx].Data.Offset;

                        for (int sample = 0; sample < samples; sample++)
                        {
                            valDataav = bufferSignal[offsetSignal + sample];

                            // Zero is mapped to the noise floor, because Log10(0) would give
                            // negative infinity.
                            if (valDataav != 0)
                            {
                                // 10 * log10(v * v) equals 20 * log10(|v|), so the sign of v is
                                // irrelevant. Example: v = 0.01 gives -40 + 10 = -30.
                                dataAVF = 10 * Math.Log10(valDataav * valDataav) + cal_factor_dB;
                            }
                            else
                            {
                                dataAVF = kT;
                            }

                            // The RF compensation is added to every detector, including samples
                            // that were set to kT.
                            bufferSignal[offsetSignal + sample] = dataAVF + dataRFComp[sample];
                        }
                    }

                    // Make peak detectors have internal compensation in broadband compensation
                    bool compAvailable = false;
                    int QPDIndex = -1, RMSIndex = -1, EMIIndex = -1;

                    // Peak compensation needs the QPD signal plus either the RMS-average or the
                    // EMI-average signal. Each index is used only when it lies between 0 and 3.
                    // RMS average takes precedence over EMI average when both are valid.
                    if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.IsCISPRComopensationNeeded)
                    {
                        QPDIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationQPDIndex;
                        RMSIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationRMSAvgIndex;
                        EMIIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationEMIAvgIndex;

                        // QPD or Peak
                        double[] bufferSignalForComp = null;
                        int offsetSignalForComp = 0;

                        if (QPDIndex >= 0 && QPDIndex <= 3)
                        {
                            bufferSignalForComp = (double[])m_EMCTimeDomainResult.Signals[QPDIndex].Data.Buffer;
                            offsetSignalForComp = m_EMCTimeDomainResult.Signals[QPDIndex].Data.Offset;
                        }
                        // Every detector is compensated only when GetDetectorPeakCompensation
                        // reports it for that index.
                        for (int detectorIdx = 0; detectorIdx < m_EMCTimeDomainResult.Signals.Length; detectorIdx++)
                        {
                            compAvailable = false;
                            compAvailable = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.GetDetectorPeakCompensation(detectorIdx);
                            if (compAvailable == true)
                            {
                                double[] bufferSignal = (double[])m_EMCTimeDomainResult.Signals[detectorIdx].Data.Buffer;
                                int offsetSignal = m_EMCTimeDomainResult.Signals[detectorIdx].Data.Offset;

                                if (RMSIndex >= 0 && RMSIndex <= 3)
                                {
                                    double[] bufferSignalRMSAvgForComp = (double[])m_EMCTimeDomainResult.Signals[RMSIndex].Data.Buffer;
                                    int offsetSignalRMSAvgForComp = m_EMCTimeDomainResult.Signals[RMSIndex].Data.Offset;

                                    for (int sample = 0; sample < samples; sample++)
                                    {
                                        // Samples are updated in place, one by one.
                                        bufferSignal[offsetSignal + sample] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(
                                               bufferSignal[offsetSignal + sample],
                                               bufferSignalForComp[offsetSignalForComp + sample],
                                               bufferSignalRMSAvgForComp[offsetSignalRMSAvgForComp + sample]);
                                    }
                                }
                                else if (EMIIndex >= 0 && EMIIndex <= 3)
                                {
                                    double[] bufferSignalEMIAvgForComp = (double[])m_EMCTimeDomainResult.Signals[EMIIndex].Data.Buffer;
                                    int offsetSignalEMIAvgForComp = m_EMCTimeDomainResult.Signals[EMIIndex].Data.Offset;

                                    for (int sample = 0; sample < samples; sample++)
                                    {
                                        bufferSignal[offsetSignal + sample] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(
                                                bufferSignal[offsetSignal + sample],
                                                bufferSignalForComp[offsetSignalForComp + sample],
                                                bufferSignalEMIAvgForComp[offsetSignalEMIAvgForComp + sample]);
                                    }
                                }
                            }
                        }
                    }

                    // Peak detector interpolation parabolic and directional
                    ApplyParabolicInterpolation();

                    // Making sure all values are above the background noise floor
                    for (int detectorIdx = 0; detectorIdx < m_EMCTimeDomainResult.Signals.Length; detectorIdx++)
                    {
                        double[] bufferSignal = (double[])m_EMCTimeDomainResult.Signals[detectorIdx].Data.Buffer;
                        int offsetSignal = m_EMCTimeDomainResult.Signals[detectorIdx].Data.Offset;

                        for (int sample = 0; sample < samples; sample++)
                        {
                            valDataav = bufferSignal[offsetSignal + sample];
                            if (valDataav < kT)
                            {
                                bufferSignal[offsetSignal + sample] = kT;
                            }
                        }
                    }

                    // Fill in result.
                    double sampleRate = ComputeSampleRate(m_EMCTimeDomainConfig);
                    // There is no trigger interpolation in this mode, so the trigger remainder and
                    // interpolation time are reported as zero.
                    IQResult.AcquiredPoints = samples;
                    IQResult.ActualIFType = IQConfig.IFType;
                    // The sample period is the inverse of the clamped rate from ComputeSampleRate,
                    // the same rate SetupReceiver programmed.
                    IQResult.ActualSamplePeriod = 1.0 / sampleRate;
                    IQResult.ADCOverRange = tempResult.OverLoadDetected;
                    IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQResult.ActualSamplePeriod, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);

                    IQResult.TriggerDelayRemainderInSecs = (double)0.0;
                    IQResult.TriggerInterpTimeInSecs = (double)0.0;
                }
            }

            return success;
        }

        /// <summary>
        /// The PreviewSetupData function is derived from
        /// the Configurable Acquisition interface.  This function allows the
        /// caller to see how an ADC parameter will be modified during configuration.
        /// This is useful for displaying graphs and plots around scaling since
        /// many of the scaling parameters are done based on ADC Full Scale Voltage,
        /// sample period, etc.  THIS DOES NOT MODIFY the m_Generator.  It only
        /// requests that the m_Generator prepare the configuration to see what
        /// will happen.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            // An exception in either branch is swallowed, and the method returns false.
            bool success = true;
            SacqEMCTimeDomainConfig timeDomainConfig = config as SacqEMCTimeDomainConfig;
            SacqEMCTimeDomainResult timeDomainResult = result as SacqEMCTimeDomainResult;
            //First see if we can preview as a EMC time domain acq
            try
            {
                // Only an EMC config paired with an EMC result is previewed here. Any other
                // pairing goes to the base class.
                if ((timeDomainConfig != null) &&
                   (timeDomainResult != null))
                {
                    timeDomainResult.ActualIFType = timeDomainConfig.IFType;
                    timeDomainResult.ActualIFType = config.IFType;
                    double sampleRate = ComputeSampleRate(timeDomainConfig);
                    timeDomainResult.ActualSamplePeriod = (double)(1.0 / sampleRate);
                    timeDomainResult.ActualIFBW = PreviewIfBandwidth(timeDomainConfig.IfBw, timeDomainResult.ActualSamplePeriod, timeDomainConfig.IfBwType, timeDomainConfig.IfWideMax, timeDomainConfig.IFType, timeDomainConfig.ArbitrarySampleRate);
                    if (m_T2Receiver != null)
                    {
                        SacqReceiverConfig receiverConfig = new SacqReceiverConfig();
                        // Bit packing is previewed against a DIF40 receiver config at the computed
                        // sample rate, without touching the live receiver.
                        receiverConfig.IFType = IFTypes.DIF40;
                        receiverConfig.ReceiverChannelConfigArray[0].SampleRate = sampleRate;
                        receiverConfig.ReceiverChannelConfigArray[0].BitPacking = timeDomainConfig.BitPacking;
                        timeDomainResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, 0);
                    }
                }
                else
                {
                    //else forward call to base class
                    base.PreviewSetupData(config, result);
                }
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Set trigger 
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE code = base.SetupTrigger(abortHandler);
            // The detector gain is set after the base trigger setup has run.
            m_T2Receiver.SetDetectorGain(m_RxGainCompensation);
            return code;
        }

        /// <summary>
        /// Determines if we've acquired enough data to shut things down
        /// </summary>
        /// <returns>True if we have aquired enough data</returns>
        public override bool DoneWithHw()
        {
            bool ret = false;
            // Returning true also puts the EMC engine back into its idle time-domain state.
            // Without a receiver API, nothing is changed and false is returned.
            if ((m_T2Receiver != null) && (m_T2Receiver.ReceiverApi != null))
            {
                ret = true;
                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = Agilent.CommonBaseband.HWControl.EMC.EMCState.TDG_IDLE;
            }
            return ret;
        }

        #region Private Methods

        /// <summary>
        /// Set the config this Acquisition System will use.
        /// </summary>
        /// <param name="configIn">The config to use.</param>
        protected override void SetConfig(SacqBaseConfig configIn)
        {
            // Exactly one of the two config fields is assigned by each call.
            m_EMCTimeDomainConfig = configIn as SacqEMCTimeDomainConfig;
            if (m_EMCTimeDomainConfig == null)
            {
                m_IQConfig = configIn as SacqIQConfig;
            }
        }

        /// <summary>
        /// Set the result this Acquisition System will use.
        /// </summary>
        /// <param name="resultIn">The result to use.</param>
        protected override void SetResult(SacqBaseResult resultIn)
        {
            // Same rule as SetConfig: the plain IQ result is assigned only when the incoming
            // result is not an EMC result.
            m_EMCTimeDomainResult = resultIn as SacqEMCTimeDomainResult;
            if (m_EMCTimeDomainResult == null)
            {
                m_IQResult = resultIn as SacqIQResult;
            }
        }

        /// <summary>
        /// The SetupReceiver routine takes the SacqIQConfig, finds
        /// the appropriate T2 commands, and send them to the hardware
        /// via T2 read/write commands.
        /// </summary>
        /// <param name="iqConfig">caller provided T2SacqIQConfig</param>
        /// <returns></returns>
        protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
        {
            bool success = true;
            SacqReceiverConfig receiverConfig = PrepareReceiver(iqConfig);

            ////Silent Tune RF Preselector Order Prep Begin////
            if (m_rfPreselector != null && m_rfPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected && m_RFPreselFreqRespCompensator.RBandCorrectionState
                && m_rfPreselector.CalSignalRoute == RFPresel_CalPathEnum.Removed) // Not while a cal signal is routed in
            {
                // The preselector is centered only on the preselected route with R-band correction
                // on and no cal signal routed in.
                m_RFPreselFreqRespCompensator.ApplyRFPreselCenteringforTDS();
            }
            ////Silent Tune RF Preselector Order Prep End////

            if (receiverConfig != null && m_EMCTimeDomainConfig != null && m_T2Receiver != null)
            {
                // EMC acquisitions run unsynchronized. The block size holds FFTSize / 2 frames of
                // MaxNumDetectors values each, matching the stride used when reading the raw data.
                receiverConfig.SynchUpReceiver = false;
                receiverConfig.RequestType = m_EMCTimeDomainConfig.SacqReqType;
                receiverConfig.ReceiverChannelConfigArray[0].SampleRate = ComputeSampleRate(m_EMCTimeDomainConfig);
                receiverConfig.ReceiverChannelConfigArray[0].BlockSize = m_EMCTimeDomainConfig.FFTSize * SacqEMCTimeDomainConfig.MaxNumDetectors / 2;
                success = m_T2Receiver.SetupReceiver(receiverConfig, m_EMCTimeDomainConfig);
                iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, 0);
            }
            else if (iqConfig.SacqReqType == SacqReqTypes.IQAcq)
            {
                // Falls back to base IQ setup only for plain IQ requests. Any other non-EMC
                // request fails.
                success = base.SetupReceiver(iqConfig, iqResult);
            }
            else
            {
                success = false;
            }
            return success;
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Adds the list of requests supported by each IF Path. This includes the supported IF type and the 
        /// bandwidth option associated with that type.This is utilized during the PreSelection phase to determine if
        /// a given config is supported.
        /// </summary>
        /// <param name="request"></param>
        protected override void AddSupportedRequest(string request)
        {
            PathModelOptions optionSet = PathModelOptions.Instance;
            if (m_DifCapabilitiesManager != null)
            {
                // IF40
                bool b40Option = false;
                if (optionSet != null)
                {
                    // DIF40 is registered only when option B40 or DP2 is installed. Otherwise this
                    // generator advertises no path for the request.
                    b40Option = optionSet.IsOption("B40") || optionSet.IsOption("DP2");
                }
                if (b40Option)
                {
                    BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.DIF40, BandwidthOption, request);
                }
            }
        }

        /// <summary>
        /// Computes the sample rate for the given IF type and RBW.
        /// </summary>
        /// <param name="config">The configuration before it has been preselected.</param>
        /// <returns>The ADC sample rate required</returns>
        private double ComputeSampleRate(SacqEMCTimeDomainConfig config)
        {
            // The rate is FFTSize * RBW / bins per RBW. Example: 1024 * 9000 / 4 = 2,304,000
            // samples/s. A zero scale leaves FFTSize as the rate before clamping.
            double sampleRate = config.FFTSize;
            double scaleFactor = (double)(config.RBW / config.NumberOfBinsPerRBW);
            if (scaleFactor != 0)
            {
                sampleRate *= scaleFactor;
            }
            double minSampleRate = GetMinimumSampleRate(IFTypes.DIF40EMC);
            double maxSampleRate = GetMaximumSampleRate(IFTypes.DIF40EMC);

            // A zero rate, like an out-of-range one, is forced into the DIF40EMC minimum and
            // maximum limits.
            if (sampleRate == 0)
            {
                sampleRate = minSampleRate;
            }
            if (sampleRate > maxSampleRate)
            {
                sampleRate = maxSampleRate;
            }
            else if (sampleRate < minSampleRate)
            {
                sampleRate = minSampleRate;
            }

            return sampleRate;
        }

        /// <summary>
        /// Applies quadratic interpolation for detectors
        /// </summary>
        private void ApplyQuadraticInterpolation()
        {
            double[] buff = (double[])m_EMCTimeDomainResult.Signals[0].Data.Buffer;
            int offset = m_EMCTimeDomainResult.Signals[0].Data.Offset;

            int numDetectors = m_EMCTimeDomainConfig.NumDetectors;
            int samples = m_EMCTimeDomainConfig.FFTSize;
            double[] interpData = new double[samples];

            double x0, xm1, xp1, xp2, xsq, A, B, C;
            double r1, r2, ye1, ye2, val;

            // -999 means no peak is carried over from the previous sample.
            double dataToBeUsed = -999;


            bool isDetInterpolated = true;

            for (int detectorIndex = 0; detectorIndex < numDetectors; detectorIndex++)
            {
                buff = (double[])m_EMCTimeDomainResult.Signals[detectorIndex].Data.Buffer;
                offset = m_EMCTimeDomainResult.Signals[detectorIndex].Data.Offset;

                dataToBeUsed = -999;

                // Quadratic Interpolation on Peak Detector
                if (isDetInterpolated && samples > 4)
                {
                    for (int i = 0; i < samples; i++)
                    {
                        interpData[i] = -999;
                    }

                    // The loop stops at samples - 3, so i + 2 stays in range. The first sample and
                    // the last two are never changed.
                    for (int i = 1; i < samples - 2; i++)
                    {
                        xsq = buff[offset + i];
                        xm1 = buff[offset + i - 1];
                        xp1 = buff[offset + i + 1];
                        xp2 = buff[offset + i + 2];

                        x0 = xsq;
                        C = ((xp1 - xm1) / 2);
                        A = C + 2 * x0 + (xp2 - x0) / 2 - 2 * xp1;
                        B = -A - C - x0 + xp1;

                        r1 = ((-2 * B + Math.Sqrt(4 * B * B - 12 * A * C)) / (6 * A));
                        r2 = ((-2 * B - Math.Sqrt(4 * B * B - 12 * A * C)) / (6 * A));

                        ye1 = A * r1 * r1 * r1 + B * r1 * r1 + C * r1 + x0;
                        ye2 = A * r2 * r2 * r2 + B * r2 * r2 + C * r2 + x0;

                        if (i > (samples / 2) - 3)
                        {
                            val = x0;
                        }

                        val = x0;

                        // A maximum in (0, 0.5) belongs to sample i. A maximum in [0.5, 1) is
                        // handed to sample i + 1 through dataToBeUsed.
                        if (r1 > 0 && r1 < 0.50 && ye1 > x0)
                        {
                            val = ye1;
                        }
                        if (r2 > 0 && r2 < 0.50 && ye2 > ye1 && ye2 > x0)
                        {
                            val = ye2;
                        }
                        if (dataToBeUsed > val)
                        {
                            val = dataToBeUsed;
                        }

                        dataToBeUsed = -999;

                        if (r1 >= 0.50 && r1 < 1.0 && ye1 > xp1)
                        {
                            dataToBeUsed = ye1;
                        }
                        if (r2 >= 0.50 && r2 < 1.0 && ye2 > ye1 && ye2 > xp1)
                        {
                            dataToBeUsed = ye2;
                        }

                        // No sample is raised by more than 2 dB.
                        if ((val - x0) > 2)
                        {
                            val = x0 + 2;
                        }

                        interpData[i] = val;
                    }

                    for (int i = 1; i < samples - 2; i++)
                    {
                        // -999 marks entries that were never computed, so those samples keep their
                        // measured value.
                        if (interpData[i] != -999)
                        {
                            buff[offset + i] = interpData[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies parabolic peak interpolation for each detector.
        /// </summary>
        private void ApplyParabolicInterpolation()
        {
            double[] buff = (double[])m_EMCTimeDomainResult.Signals[0].Data.Buffer;
            int offset = m_EMCTimeDomainResult.Signals[0].Data.Offset;

            int numDetectors = m_EMCTimeDomainConfig.NumDetectors;
            int samples = m_EMCTimeDomainConfig.FFTSize;
            double[] interpData = new double[samples];

            double x0, xm1, xp1, xsq, d2, d1x;
            // Only 85% of the interpolated correction is applied.
            double inter = 0.85;

            bool isDetInterpolated = true;

            for (int detectorIndex = 0; detectorIndex < numDetectors; detectorIndex++)
            {
                buff = (double[])m_EMCTimeDomainResult.Signals[detectorIndex].Data.Buffer;
                offset = m_EMCTimeDomainResult.Signals[detectorIndex].Data.Offset;

                // Parabolic Interpolation to HADES Peak Detector data
                if (isDetInterpolated && samples > 4)
                {
                    // Initialize interpolation array
                    for (int i = 0; i < samples; i++)
                    {
                        interpData[i] = -999;
                    }

                    // Samples 0, FFTSize - 2 and FFTSize - 1 have no full neighbourhood here and
                    // are left unchanged.
                    for (int i = 1; i < samples - 2; i++)
                    {
                        x0 = buff[offset + i];
                        xm1 = buff[offset + i - 1];
                        xp1 = buff[offset + i + 1];

                        if (i > (samples / 2) - 3)
                        {
                            xsq = x0;
                        }

                        xsq = x0;
                        // d2 is half the second difference. The vertex offset d1x is then -(xp1 -
                        // xm1) / (2 * second difference).
                        d2 = (xm1 - 2.0 * x0 + xp1) / 2;
                        // A zero second difference gives infinity or NaN. Both fail the range test
                        // below, so the sample keeps x0.
                        d1x = (xm1 - xp1) / (2.0 * (xm1 - 2.0 * x0 + xp1));

                        // Only vertices within half a sample of i adjust it. Example: xm1 = -52,
                        // x0 = -50, xp1 = -51 gives d1x = 0.1667 and xsq = -49.958. After the 0.85
                        // weighting this becomes -49.965.
                        if (d1x > -0.5 && d1x <= 0.5)
                        {
                            // At a local maximum this raises the sample. At a local minimum it
                            // lowers it.
                            xsq = x0 - (xm1 - xp1) * d1x / 4;
                        }
                        // Apply the modified data
                        if (xsq != x0)
                        {
                            xsq = (x0 + (xsq - x0) * inter);
                        }

                        // As in the quadratic version, no sample is raised by more than 2 dB. A
                        // lowering is not capped.
                        if ((xsq - x0) > 2)
                        {
                            xsq = x0 + 2;
                        }
                        interpData[i] = xsq;
                    }

                    // Here applying the corrected data if it's changed
                    for (int i = 1; i < samples - 2; i++)
                    {
                        if (interpData[i] != -999)
                        {
                            buff[offset + i] = interpData[i];
                        }
                    }
                }
            }
        }

        #endregion
    }
}
