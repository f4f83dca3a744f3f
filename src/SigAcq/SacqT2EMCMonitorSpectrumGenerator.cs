using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl.EMC; 


namespace HADS.SigAcq
{
/// <summary>
/// Implements an acquisition sequence for Analog Bandwidths up to 40 MHz.
/// </summary>
///
public class SacqT2EMCMonitorSpectrumGenerator : SacqT2IQGenerator
{
    /// <summary>
    /// configuration.
    /// </summary>
    private SacqEMCMonitorSpectrumConfig m_EMCMonitorSpectrumConfig = null;

    /// <summary>
    /// The current result data.
    /// </summary>
    private SacqEMCMonitorSpectrumResult m_EMCMonitorSpectrumResult = null;

    #region Properties
    /// <summary>
    /// The current configuration, either the EMC monitor spectrum configuration or the IQ configuration.
    /// </summary>
    protected override SacqIQConfig IQConfig
    {
        get
        {
            SacqIQConfig config = null;
            // The EMC config takes precedence. m_IQConfig may still hold an older value, but it is
            // used only while the EMC config is null.
            if (m_EMCMonitorSpectrumConfig != null)
            {
                config = m_EMCMonitorSpectrumConfig;
            }
            else
            {
                config = m_IQConfig;
            }
            return config;
        }
    }

    /// <summary>
    /// The current result, either the EMC monitor spectrum result or the IQ result.
    /// </summary>
    protected override SacqIQResult IQResult
    {
        get
        {
            SacqIQResult result = null;
            if (m_EMCMonitorSpectrumResult != null)
            {
                result = m_EMCMonitorSpectrumResult;
            }
            else
            {
                result = m_IQResult;
            }
            return result;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Initialize the TArgetIQGenerator.
    /// </summary>
    public override void Init()
    {
        AddSupportedRequest("EMCMonitorSpectrum");

        if (m_T2Receiver != null  && m_T2Receiver.ReceiverApi != null)
        {
            // The receiver and the DIF40 compensator both use the DIF40 flat bandwidth, while the
            // DIF25 compensator uses the DIF25 one.
            m_T2Receiver.ReceiverApi.FlatBandwidth = SacqT2IQGenerator.sm_MaxIFBW_DIF40;
        }
        if (m_DIF25RFtoIFCompensator != null)
        {
            m_DIF25RFtoIFCompensator.FlatBandwidth = SacqT2IQGenerator.sm_MaxIFBW_DIF25;
        }
        if (m_DIF40RFtoIFCompensator != null)
        {
            m_DIF40RFtoIFCompensator.FlatBandwidth = SacqT2IQGenerator.sm_MaxIFBW_DIF40;
        }
    }

    /// <summary>
    /// Determines if an acquisition can be made with the given configuration.
    /// </summary>
    /// <param name="config"> The acquisition configuration.</param>
    /// <returns>
    /// Returns true if the configuration is supported by this generator. False if not. 
    /// </returns>
    public override bool SupportedAcquisition(SacqBaseConfig config)
    {
        // EMC monitor-spectrum requests are accepted on every IF type except EX1.
        if ( ( config.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
            && (config.IFType != IFTypes.EX1) )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Setup the Trigger.
    /// </summary>
    ///<param name="abortHandler">The AbortHandler guarding the acquisition.</param>
    /// <returns>sacqReturnOk (0) if setup handshake is sucessful else returns the relevant error number.
    /// </returns>
    public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
    {
        SacqReturnCODE rc = base.SetupTrigger(abortHandler);

        // set gain compensation for detector input path.
        m_T2Receiver.SetDetectorGain(m_RxGainCompensation);

        return rc;
    }

    /// <summary>
    /// Calibrates the frontend
    /// </summary>
    /// <param name="abortHandler">The AbortHandler guarding the acquisition.</param>
    /// <returns>
    /// True if calibration succeeding, false otherwise
    /// </returns>
    
    public override bool PreAlign(AbortHandler abortHandler)
    {
        bool result = true;

        if (IQConfig.UseCorrections && m_IfBwAlignment != null)
        {
            try
            {
                // The IFBW gain error is not fetched for IFP40. Any exception from the alignment
                // is swallowed, and only the false return reports it.
                if (IQConfig.IFType != IFTypes.IFP40)
                {
                    m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError((SacqIQGenerator)this, abortHandler, true);
                }
            }
            catch (Exception ex)
            {
                // IfBwAlignment failed, ignore the alignment
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Perform any post-acquisition operations
    /// </summary>
    /// <param name="abortHandler">The abort handler</param>
    /// <returns>True if the retrieval succeeded.</returns>
    ///
    public override bool AutoRetrieval(AbortHandler abortHandler)
    {
        bool result = base.AutoRetrieval(abortHandler);

        if (result && m_T2Receiver != null && m_EMCMonitorSpectrumConfig != null)
        {
            int numDetectors = m_EMCMonitorSpectrumConfig.NumDetectors;
            
            // The array lengths are passed so the receiver fills each array in place. Each call
            // returns false on failure, and the arrays are then left for the steps below to skip
            // or overwrite.
            bool aMeterRes = m_T2Receiver.ReceiverApi.ReceiverApi.GetEMCMeterReadings(m_EMCMonitorSpectrumResult.MeterReadings.Length, m_EMCMonitorSpectrumResult.MeterReadings, m_EMCMonitorSpectrumConfig.RBW);
            bool aBarRes = m_T2Receiver.ReceiverApi.ReceiverApi.GetEMCBarReadings(m_EMCMonitorSpectrumResult.BarReadings.Length, m_EMCMonitorSpectrumResult.BarReadings, m_EMCMonitorSpectrumConfig.RBW);

            //
            // CISPR compensation
            //
            bool compNeeded = false;
            int qpdindex = -1;
            int rmsindex = -1;
            int emiindex = -1;

            if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.IsCISPRComopensationNeeded)
            {
                qpdindex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationQPDIndex;
                rmsindex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationRMSAvgIndex;
                emiindex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationEMIAvgIndex;
                // Every meter and bar slot is considered for compensation here. The qpd, rms and emi
                // indices are used as positions in the same arrays, which is why each one is checked
                // against 0..3 before use.
                for (int detidx = 0; detidx < m_EMCMonitorSpectrumResult.MeterReadings.Length; detidx++)
                {
                    compNeeded = false;
                    compNeeded = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.GetDetectorPeakCompensation(detidx);

                    // Compensation runs only when the EMC engine flags this detector and a valid
                    // QPD index exists. RMS-average compensation takes precedence, and EMI-average
                    // is used only when the RMS index is outside 0..3.
                    if ((compNeeded) && 
                        (qpdindex >= 0 && qpdindex <= 3))
                    {
                        // We need RMS Avg or QP compensation
                        if ((rmsindex >= 0 && rmsindex <= 3))
                        {
                            // Meter and bar results are compensated independently, so a failed bar
                            // read still lets the meter values be corrected, and the reverse.
                            if (aMeterRes)
                            {
                                m_EMCMonitorSpectrumResult.MeterReadings[detidx] =
                                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(m_EMCMonitorSpectrumResult.MeterReadings[detidx],
                                                                                                      m_EMCMonitorSpectrumResult.MeterReadings[qpdindex],
                                                                                                      m_EMCMonitorSpectrumResult.MeterReadings[rmsindex]);
                            }
                            if (aBarRes)
                            {
                                m_EMCMonitorSpectrumResult.BarReadings[detidx] =
                                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(m_EMCMonitorSpectrumResult.BarReadings[detidx],
                                                                                                      m_EMCMonitorSpectrumResult.BarReadings[qpdindex],
                                                                                                      m_EMCMonitorSpectrumResult.BarReadings[rmsindex]);
                            }
                        }
                        else if ((emiindex >= 0 && emiindex <= 3))
                        {
                            if (aMeterRes)
                            {
                                m_EMCMonitorSpectrumResult.MeterReadings[detidx] =
                                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(m_EMCMonitorSpectrumResult.MeterReadings[detidx],
                                                                                                      m_EMCMonitorSpectrumResult.MeterReadings[qpdindex],
                                                                                                      m_EMCMonitorSpectrumResult.MeterReadings[emiindex]);
                            }
                            if (aBarRes)
                            {
                                m_EMCMonitorSpectrumResult.BarReadings[detidx] =
                                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(m_EMCMonitorSpectrumResult.BarReadings[detidx],
                                                                                                      m_EMCMonitorSpectrumResult.BarReadings[qpdindex],
                                                                                                      m_EMCMonitorSpectrumResult.BarReadings[emiindex]);
                            }
                        }
                    }
                }
            }
            // The volt-average conversion runs after CISPR compensation, so a compensated bar
            // value is converted rather than the raw one. It applies only to bar readings, and
            // only when the bar read succeeded.
            if (aBarRes)
            {
                // convert the voltage average detector back to logvid, if needed.
                for (int detIdx = 0; detIdx < numDetectors; detIdx++)
                {
                    if (m_EMCMonitorSpectrumConfig.DetectionModes[detIdx] == EMIDetector.VoltAvgDet)
                    {
                        m_EMCMonitorSpectrumResult.BarReadings[detIdx] = m_EMCMonitorSpectrumResult.VoltAvgDetAverage(m_EMCMonitorSpectrumResult.BarReadings[detIdx]);
                    }
                }
            }
            // Slots beyond the configured detector count are forced to MinValue. This overwrites
            // anything the compensation loop or the hardware read placed there. Both arrays are
            // indexed up to MeterReadings.Length, so BarReadings must be at least that long.
            for (int detIdx = numDetectors; detIdx < m_EMCMonitorSpectrumResult.MeterReadings.Length; detIdx++)
            {
                m_EMCMonitorSpectrumResult.MeterReadings[detIdx] = m_EMCMonitorSpectrumResult.MinValue;
                m_EMCMonitorSpectrumResult.BarReadings[detIdx] = m_EMCMonitorSpectrumResult.MinValue;
            }
        }
        return result;
    }

    /// <summary>
    /// Puts the EMC engine into sweep setup and pauses the STFFT engine before the
    /// signal path is set up for the next Configure.
    /// </summary>
    /// <param name="config"> The acquisition configuration</param>
    /// <param name="loopCount"> The current loopCount in Next Configure</param>
    /// <returns>True if the receiver was available, false otherwise.
    /// </returns>
    ///

    public override bool NextConfigureBeforeSignalPathSetup(SacqBaseConfig config,
                                                  int loopCount)
    {
        bool result = false;
        if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)
        {
            result = true;
            // The EMC engine is put into sweep setup and the STFFT engine is paused before the
            // signal path changes. DoneWithHw returns the engine to Idle.
            m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = EMCState.SWPSetup;
            m_T2Receiver.ReceiverApi.ReceiverApi.EMCPauseSTFFTEngine(m_T2Receiver.ReceiverApi.ReceiverApi.EMC, false, 0);

        }
        return result;
    }

    /// <summary>
    /// Sets up the generator for the next Configure. After the first loop the
    /// configuration is taken over again.
    /// </summary>
    /// <param name="config"> The acquisition configuration</param>
    /// <param name="result"> The acquisition result</param>
    /// <param name="loopCount"> The current loopCount in Next Configure</param>
    /// <returns>True if the configuration could be taken over, false otherwise.
    /// </returns>
    /// 
    
    public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result,
                                                  int loopCount)
    {
        bool status = true;

        try
        {
            // Loop 0 keeps the config set by the initial configure. Later loops re-take the
            // config, which switches between the EMC and IQ fields.
            if (loopCount > 0)
            {
                SetConfig(config);
            }
        }
        catch (InvalidCastException e)
        {
            status = false;
        }
        return status;
    }

    /// <summary>
    /// Verifies the current trigger sequence.  
    /// </summary>
    /// <param name="abortHandler">The AbortHandler guarding the acquisition.</param>
    /// <param name="loopCount">The current loopCount in Next Configure.</param>
    /// <returns>sacqReturnOk (0) if setup handshake is successful else returns the relevant error number.
    /// </returns>
    /// 
    
    public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
    {
        SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;

        // The first loop only verifies the trigger that was armed by the normal sequence. Later
        // loops must shut down, optionally reconfigure the hardware, then set up, arm and verify
        // the trigger again, in that order.
        if (loopCount == 0)
        {
            retVal = VerifyTrigger(abortHandler);
        }
        else
        {
            // Shutdown Trigger
            if (m_FeldsparT2Trigger != null)
            {
                // The old trigger is shut down before the hardware is reconfigured and the trigger
                // set up again.
                m_FeldsparT2Trigger.ShutdownTrigger(IQConfig.TriggerConfig, false);
            }

            // Setup all the HW Blocks before issuing a Trigger
            if ((m_EMCMonitorSpectrumConfig != null) && m_EMCMonitorSpectrumConfig.SetupHardwareInNextConfigure)
            {
                LateConfigure(abortHandler);
            }

            // Setup the Trigger
            SetupTrigger(abortHandler);

            // Arm Trigger
            ArmTrigger(abortHandler);

            // Verify Trigger
            retVal = VerifyTrigger(abortHandler);
        }
        return retVal;
    }

    /// <summary>
    /// Restores the state of the receiver after the last Configure.  Called before the next
    /// acquisition even if the current acquisition was not successful.
    /// </summary>
    /// <returns>True if the restoration was successful.</returns>
    ///
    public override bool DoneWithHw()
    {
        bool result = false;
        if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)
        {
            result = true;
            // This resets the engine to Idle whatever state the acquisition left it in.
            m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = EMCState.Idle;
        }

        return result;
    }

    /// <summary>
    /// Attempts to set the configuration to an instance of SacqIQConfig.
    /// Every derived class that can handle more than the base class SacqIQConfig
    /// should override this function and handle the corresponding cases.
    /// </summary>
    /// <param name="configIn">The base class whose actual type is SacqIQConfig.</param>
    protected override void SetConfig(SacqBaseConfig configIn)
    {
        // The EMC field is always overwritten, even with null, so IQConfig falls back to
        // m_IQConfig whenever the new config is not an EMC one. m_IQConfig is left unchanged when
        // the EMC cast succeeds.
        m_EMCMonitorSpectrumConfig = configIn as SacqEMCMonitorSpectrumConfig;
        if (m_EMCMonitorSpectrumConfig == null)
        {
            m_IQConfig = configIn as SacqIQConfig;
        }
    }

    /// <summary>
    /// Attempts to set the result to an instance of SacqIQResult.
    /// Every derived class that can handle more than the base class SacqIQResult
    /// should override this function and handle the corresponding cases.
    /// </summary>
    /// <param name="resultIn">The base class whose actual type is SacqIQResult.</param>
    protected override void SetResult(SacqBaseResult resultIn)
    {
        // The same rule applies to results: a non-EMC result clears the EMC field, and IQResult
        // then returns m_IQResult.
        m_EMCMonitorSpectrumResult = resultIn as SacqEMCMonitorSpectrumResult;
        if (m_EMCMonitorSpectrumResult == null)
        {
            m_IQResult = resultIn as SacqIQResult;
        }
    }

    /// <summary>
    /// Computes the sample rate to be sent for T2
    /// </summary>
    /// <param name="config">The acquisition configuration.</param>
    /// <returns>sample rate.</returns>

    protected override double ComputeSampleRate(SacqIQConfig config)
    {
        SacqEMCMonitorSpectrumConfig cast = config as SacqEMCMonitorSpectrumConfig;
        if (cast == null)
        {
            return base.ComputeSampleRate(config);
        }

        // Sample rate == NumberOfSamples
        double sampleRate = cast.FFTSize;
        // binSize is RBW divided by bins per RBW, so FFTSize * binSize gives the sample rate. For
        // example, an FFT size of 1024 with an RBW of 120000 and 4 bins per RBW gives 1024 * 30000
        // = 30.72e6. When binSize is 0, the FFT size is used unscaled.
        double binSize = cast.RBW / cast.NumberOfBinsPerRBW;
        if (binSize != 0)
        {
            sampleRate *= binSize;
        }
        // The limits are always taken from the EX4 IF type, whatever IF type the config names.
        double minSampleRate = GetMinimumSampleRate(IFTypes.EX4);
        double maxSampleRate = GetMaximumSampleRate(IFTypes.EX4);
        // A zero result (an FFT size of 0) is replaced with the minimum rate before clamping.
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
    /// Setup the Receiver.
    /// </summary>
    /// <param name="iqConfig"> The Acquisition configuration.</param>
    /// <param name="iqResult"> The Acquistion result.</param>
    /// <returns>True if the receiver setup succeeded, false otherwise.</returns>
    /// 
    protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
    {
        bool retVal = true;

        SacqReceiverConfig sacqReceiverConfig = PrepareReceiver(iqConfig);

        if (sacqReceiverConfig != null && m_T2Receiver != null)
        {
            sacqReceiverConfig.SynchUpReceiver = false;
            if (m_EMCMonitorSpectrumConfig != null)
            {
                sacqReceiverConfig.RequestType = m_EMCMonitorSpectrumConfig.SacqReqType;
                // The EMC overload takes the config cast to SacqEMCTimeDomainConfig, so the
                // monitor-spectrum config must derive from that type. If it did not, this cast
                // would throw.
                retVal = m_T2Receiver.SetupReceiver(sacqReceiverConfig, (SacqEMCTimeDomainConfig)m_EMCMonitorSpectrumConfig);

                // initialize the readings
                for (int detIdx = 0; detIdx < m_EMCMonitorSpectrumConfig.NumDetectors; detIdx++)
                {
                    // Only the configured detectors are reset here. The remaining slots are set to
                    // MinValue after retrieval.
                    m_EMCMonitorSpectrumResult.MeterReadings[detIdx] = m_EMCMonitorSpectrumResult.MinValue;
                }

                m_EMCMonitorSpectrumResult.CurrAvgCount = 0;
                m_EMCMonitorSpectrumResult.CurrAvgIndex = 0;

                // The averaging depth depends on the detector output rate: 2 at a rate of 160 or
                // less, and 16 above that.
                if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.StandardDetectorOutSampleRate <= 160)
                {
                    m_EMCMonitorSpectrumResult.MaxAvgCount = 2;
                }
                else
                {
                    m_EMCMonitorSpectrumResult.MaxAvgCount = 16;
                }
            }
            else
            {
                retVal = m_T2Receiver.SetupReceiver(sacqReceiverConfig);
            }
            // BitPacking32Bits is called only when the receiver was prepared, because it depends
            // on sacqReceiverConfig.
            iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(sacqReceiverConfig, 0);
        }
        else
        {
            retVal = false;
        }

        return retVal;
    }

     /// <summary>
    /// Adds support for this target if supported by the available hardware in
    /// the current configuration.
    /// </summary>
    /// <param name="request"> The request supported.</param>
    /// 
    protected override void AddSupportedRequest(string request)
    {
        // PathModel option references both the model and the options
        PathModelOptions pathModelOptions = PathModelOptions.Instance;

        // if we have this hardware in the configuration
        if (m_DifCapabilitiesManager != null)
        {
            bool supportsIFBW = false;
            if (null != pathModelOptions)
            {
                // Either the B40 or the DP2 option enables the 40 MHz IFP40 path for this request.
                supportsIFBW = pathModelOptions.IsOption("B40") || pathModelOptions.IsOption("DP2");
            }

            if (supportsIFBW)
            {
                BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
                m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.IFP40, BandwidthOption, request);
            }
        }
    }
    #endregion
    }
}
