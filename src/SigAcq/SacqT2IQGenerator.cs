using System;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;

namespace HADS.SigAcq
{
    /// <summary>
    /// I/Q acquisition on the digital IF paths of the T2 receiver (DIF10, DIF25, DIF40). The
    /// host drives it through the generator steps: EarlyConfigure takes the config and result and
    /// shuts the trigger down; LateConfigure prepares a receiver set-up from the config (sample
    /// rate from the IF bandwidth or sample time, the IF centre of the narrowband or wideband path,
    /// the channel filter, the points and packing) and applies it to the receiver; PreAlign
    /// measures the IF bandwidth gain error when corrections are used; SetupTrigger works out the
    /// receiver gain compensation (front-end gain, flatness video shift and the gain error) that
    /// the data and the trigger levels are scaled by, sets the trigger up on the first channel and
    /// starts the receiver; ArmTrigger and VerifyTrigger arm and wait on it; AutoRetrieval reads the
    /// data into the result; DoneWithHw stops the receiver (unless the capture is kept for a deep
    /// capture read) and shuts the trigger down. The paths a request may take are registered with
    /// the DIF capabilities manager by the bandwidth options installed (B25/S40 for DIF25,
    /// B40/DP2 for DIF40). Derived generators (real-time SA, EMC) change the receiver set-up and
    /// the read-out.
    /// </summary>
    public class SacqT2IQGenerator : SacqIQGenerator
    {
        protected const double sm_MaxIFBW_DIF10 = 1.0e7;
        protected const double sm_MaxIFBW_DIF25 = 2.5e7;
        protected const double sm_MaxIFBW_DIF40 = 4.0e7;
        protected const double sm_MaxSampleRate_DIF10 = 1.25e7;
        protected const double sm_MaxSampleRate_DIF25 = 3.125e7;
        protected const double sm_MaxSampleRate_DIF40 = 5.0e7;
        protected const double sm_OverSampleRatio = 1.25;
        protected const double sm_MinSampleRate = 10;

        protected T2Receiver m_T2Receiver;
        protected FeldsparT2Trigger m_FeldsparT2Trigger;
        protected DifCapabilitiesManager m_DifCapabilitiesManager;
        protected IfBwSwitchingGain m_IfBwAlignment;
        protected FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;
        protected FeldsparIfFreqRespCompensator m_DIF40FreqRespCompensator;
        protected WidebandRFtoIFCompensator m_DIF25RFtoIFCompensator;
        protected WidebandRFtoIFCompensator m_DIF40RFtoIFCompensator;
        protected SacqIQConfig m_IQConfig;
        protected SacqIQResult m_IQResult;
        protected SacqReceiverConfig m_ReceiverConfig;
        protected double m_RxGainCompensation;
        protected double m_AmpErrorsIfbwGain;
        protected DifCapabilitiesManager.BandwidthOptions m_BandwidthOption;
        protected ToronadoIfBwTables m_IfBwInfoTable;

        public SacqT2IQGenerator()
            : base()
        {
            m_RxGainCompensation = 1.0;
            m_BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
            m_IfBwInfoTable = new ToronadoIfBwTables();
        }

        /// <summary>The widest bandwidth option registered last.</summary>
        public DifCapabilitiesManager.BandwidthOptions BandwidthOption
        {
            get { return m_BandwidthOption; }
            set { m_BandwidthOption = value; }
        }

        public override SacqBaseConfig CurrentConfig
        {
            get { return IQConfig; }
        }

        public override SacqBaseResult CurrentResult
        {
            get { return IQResult; }
        }

        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get { return (m_T2Receiver != null) ? m_T2Receiver.CurrentCaptureInfo : null; }
        }

        public override bool ValidHardware
        {
            get
            {
                return (m_T2Receiver != null) && (m_FeldsparT2Trigger != null) && m_FeldsparT2Trigger.ValidHardware;
            }
        }

        protected virtual SacqIQConfig IQConfig
        {
            get { return m_IQConfig; }
        }

        protected virtual SacqIQResult IQResult
        {
            get { return m_IQResult; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_T2Receiver = hwMgr.GetHardware("T2Receiver") as T2Receiver;
            m_FeldsparT2Trigger = hwMgr.GetHardware("FeldsparT2Trigger") as FeldsparT2Trigger;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerT2") as DifCapabilitiesManager;
            m_IfBwAlignment = hwMgr.GetHardware("IfBwSwitchingGain") as IfBwSwitchingGain;
            m_DIF25FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_DIF40FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF40FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_DIF25RFtoIFCompensator = hwMgr.GetHardware("FeldsparT2DIF25RFtoIFCompensator") as WidebandRFtoIFCompensator;
            m_DIF40RFtoIFCompensator = hwMgr.GetHardware("FeldsparT2DIF40RFtoIFCompensator") as WidebandRFtoIFCompensator;
        }

        public override void Init()
        {
            AddSupportedRequest("IQ");
            if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)
            {
                m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
            }
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            return (config.SacqReqType == SacqReqTypes.IQAcq)
                && (config.IFType == IFTypes.DIF10 || config.IFType == IFTypes.DIF10Wide
                    || config.IFType == IFTypes.DIF25 || config.IFType == IFTypes.DIF40);
        }

        /// <summary>
        /// Fills the result with what the config will give (IF path, sample period, IF bandwidth,
        /// packing) without touching the hardware; false when config or result is of another kind.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;
            try
            {
                SacqIQConfig iqConfig = (SacqIQConfig)config;
                SacqIQResult iqResult = (SacqIQResult)result;
                double sampleRate = ComputeSampleRate(iqConfig);
                iqResult.ActualIFType = iqConfig.IFType;
                iqResult.ActualSamplePeriod = 1.0 / sampleRate;
                iqResult.ActualIFBW = PreviewIfBandwidth(iqConfig.IfBw, iqResult.ActualSamplePeriod, iqConfig.IfBwType,
                    iqConfig.IfWideMax, iqConfig.IFType, iqConfig.ArbitrarySampleRate);
                iqResult.ActualVideoDecimation = 1;
                if (m_T2Receiver != null)
                {
                    iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(iqConfig.BitPacking,
                        ReceiverIFType(iqConfig.IFType), sampleRate, false);
                }
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;
            try
            {
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException)
            {
                success = false;
            }

            // Shut an armed trigger down before the signal path is set up.
            if (m_FeldsparT2Trigger != null && IQConfig != null)
            {
                m_FeldsparT2Trigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            return success;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_T2Receiver == null || IQConfig == null || IQResult == null)
            {
                return false;
            }

            m_AmpErrorsIfbwGain = 0.0;
            m_T2Receiver.PreSetupReceiver();
            if (!SetupReceiver(IQConfig, IQResult))
            {
                return false;
            }

            // The sample rate is read back from the receiver, so the receiver set-up must run first.
            IQResult.ActualSamplePeriod = 1.0 / m_T2Receiver.ReceiverApi.GetSampleRate(0);
            IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQResult.ActualSamplePeriod, IQConfig.IfBwType,
                IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
            IQResult.ActualIFType = IQConfig.IFType;
            return true;
        }

        /// <summary>Measures the IF bandwidth gain error when corrections are used; false when the alignment fails.</summary>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            bool success = true;
            if (IQConfig != null && IQConfig.UseCorrections && m_IfBwAlignment != null)
            {
                try
                {
                    m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(this, abortHandler, true);
                }
                catch (Exception)
                {
                    success = false;
                }
            }
            return success;
        }

        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE ret = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            if (IQConfig != null && m_T2Receiver != null && m_FeldsparT2Trigger != null)
            {
                // The data read and the trigger levels are scaled by the receiver gain compensation.
                m_RxGainCompensation = m_T2Receiver.ComputeGainCompensation(
                    IQConfig.FeGain - m_T2Receiver.ReceiverApi.FlatnessVideoShift + m_AmpErrorsIfbwGain);
                if (m_ReceiverConfig != null)
                {
                    m_ReceiverConfig.ReceiverChannelConfigArray[0].GainCompensation = m_RxGainCompensation;
                }
                IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;

                if (m_FeldsparT2Trigger.SetupTrigger(IQConfig.TriggerConfig, 0, abortHandler))
                {
                    m_T2Receiver.Start(true);
                    ret = SacqReturnCODE.sacqReturnOK;
                }
            }
            return ret;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            return m_FeldsparT2Trigger.ArmTrigger(IQConfig.TriggerConfig, 0, abortHandler)
                ? SacqReturnCODE.sacqReturnOK
                : SacqReturnCODE.sacqReturnFAILURE;
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            return m_FeldsparT2Trigger.VerifyTrigger(IQConfig.TriggerConfig, 0, abortHandler);
        }

        /// <summary>Called before the signal path is set up for the next configure; the plain I/Q path needs nothing.</summary>
        public virtual bool NextConfigureBeforeSignalPathSetup(SacqBaseConfig config, int loopCount)
        {
            return true;
        }

        /// <summary>
        /// Reads the first channel's data into the result signal and fills in the points acquired,
        /// overload, gain compensation, IF bandwidth and path and the trigger delay remainder.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool goodData = true;
            if (IQConfig != null && IQResult != null && m_T2Receiver != null)
            {
                SacqReceiverChannelResult channelResult = new SacqReceiverChannelResult();
                channelResult.ReceiverSignal = IQResult.Signal;
                goodData = m_T2Receiver.GetData(0, channelResult, abortHandler);

                IQResult.AcquiredPoints = channelResult.AcquiredPoints;
                IQResult.ADCOverRange = channelResult.OverLoadDetected;
                IQResult.ReceiverGainCompensation = m_RxGainCompensation;
                IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQResult.ActualSamplePeriod, IQConfig.IfBwType,
                    IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
                IQResult.ActualIFType = IQConfig.IFType;
                IQResult.TriggerInterpTimeInSecs = 0.0;
                IQResult.TriggerDelayRemainderInSecs = (m_FeldsparT2Trigger != null)
                    ? m_FeldsparT2Trigger.GetTriggerDelayRemainderInSecs(0)
                    : 0.0;
            }
            return goodData;
        }

        public override bool DoneWithHw()
        {
            // A deep capture stays in the receiver until it is read, so the receiver keeps running.
            if (m_T2Receiver != null && (IQConfig == null || !IQConfig.DeepCapture))
            {
                m_T2Receiver.Stop();
            }
            if (m_FeldsparT2Trigger != null && IQConfig != null)
            {
                m_FeldsparT2Trigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            return true;
        }

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            m_T2Receiver.ReadData(settings, results);
        }

        /// <summary>
        /// The IF bandwidth the request gets: a non-arbitrary bandwidth from the IF bandwidth
        /// tables (above the tables, 10 MHz or the path's maximum), an arbitrary one as asked up
        /// to the path's maximum, or, without a bandwidth, the sample rate over the oversampling
        /// ratio (1.25) up to the path's maximum; 0 without either.
        /// </summary>
        public override double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifbwType,
            bool ifWideMax, IFTypes ifPath, bool arbitrary)
        {
            double maxIFBW = GetMaximumIFBW(ifPath);
            double ifBw = 0.0;
            if (requestedBw > 0)
            {
                if (!arbitrary && requestedBw <= m_IfBwInfoTable.GetMaxBandwidth(ifbwType))
                {
                    ToronadoIfBwInfo info = new ToronadoIfBwInfo();
                    if (m_IfBwInfoTable.GetIfBwInfo(ref info, requestedBw, ifbwType))
                    {
                        ifBw = info.ifBw;
                    }
                }
                else if (arbitrary)
                {
                    ifBw = Math.Min(requestedBw, maxIFBW);
                }
                else
                {
                    ifBw = (requestedBw <= sm_MaxIFBW_DIF10) ? sm_MaxIFBW_DIF10 : maxIFBW;
                }
            }
            else if (requestedSampleTime > 0)
            {
                ifBw = Math.Min(1.0 / (requestedSampleTime * sm_OverSampleRatio), maxIFBW);
            }
            return ifBw;
        }

        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            m_IQResult = (SacqIQResult)resultIn;
        }

        /// <summary>Applies the receiver set-up prepared from the config; false when it cannot be prepared or applied.</summary>
        protected virtual bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
        {
            SacqReceiverConfig receiverConfig = PrepareReceiver(iqConfig);
            if (receiverConfig == null || m_T2Receiver == null)
            {
                return false;
            }
            bool success = m_T2Receiver.SetupReceiver(receiverConfig);
            iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, 0);
            return success;
        }

        /// <summary>
        /// The receiver set-up of the config: the first channel captures the I/Q data (sample
        /// rate, IF centre of the path, points, channel filter, packing, deep capture and gain
        /// compensation); the second channel is off. Null without a config or receiver.
        /// </summary>
        protected SacqReceiverConfig PrepareReceiver(SacqIQConfig iqConfig)
        {
            if (iqConfig == null || m_T2Receiver == null)
            {
                return null;
            }

            SacqReceiverConfig receiverConfig = new SacqReceiverConfig();
            receiverConfig.IFType = ReceiverIFType(iqConfig.IFType);
            receiverConfig.RequestType = iqConfig.SacqReqType;
            receiverConfig.AdcDirect = false;
            receiverConfig.CalFilterAutoScaling = iqConfig.CalFilterAutoScaling;

            SacqReceiverChannelConfig iqChannel = receiverConfig.ReceiverChannelConfigArray[0];
            iqChannel.ChannelDataInput = InputModeEnum.SingleEnded;
            iqChannel.SampleRate = ComputeSampleRate(iqConfig);
            iqChannel.CenterFrequency = (receiverConfig.IFType == IFTypes.Wideband)
                ? m_T2Receiver.WideBandwidthIfFrequency
                : m_T2Receiver.LowBandwidthIfFrequency;
            iqChannel.BlockSize = iqConfig.AcquisitionPoints;
            iqChannel.BlocksPerCapture = 1;
            iqChannel.ChannelFilterShape = iqConfig.ChannelFilterShape;
            iqChannel.ChannelFilterAlpha = iqConfig.ChannelFilterAlpha;
            iqChannel.ChannelFilterBandwidth = iqConfig.ChannelFilterBandwidth;
            iqChannel.ChannelFilterTapCount = iqConfig.ChannelFilterTapCount;
            iqChannel.ChannelFilterDelay = iqConfig.ChannelFilterDelay;
            iqChannel.ChannelFilterTaps = iqConfig.ChannelFilterTaps;
            iqChannel.OutputDataType = OutputDataTypeEnum.ComplexIQ;
            iqChannel.DeepCapture = iqConfig.DeepCapture;
            iqChannel.BitPacking = iqConfig.BitPacking;
            iqChannel.GainCompensation = m_RxGainCompensation;

            receiverConfig.ReceiverChannelConfigArray[1].ChannelDataInput = InputModeEnum.Off;

            m_ReceiverConfig = receiverConfig;
            return receiverConfig;
        }

        /// <summary>
        /// Sample rate of the config: the IF bandwidth times the oversampling ratio, else one over
        /// the sample time, kept within the path's minimum and maximum rates.
        /// </summary>
        protected virtual double ComputeSampleRate(SacqIQConfig config)
        {
            double minSampleRate = GetMinimumSampleRate(config.IFType);
            double maxSampleRate = GetMaximumSampleRate(config.IFType);
            double sampleRate = minSampleRate;
            if (config.IfBw > 0.0)
            {
                sampleRate = config.IfBw * sm_OverSampleRatio;
            }
            else if (config.SampleTime > 0.0)
            {
                sampleRate = 1.0 / config.SampleTime;
            }
            return Math.Max(minSampleRate, Math.Min(maxSampleRate, sampleRate));
        }

        protected double GetMinimumSampleRate(IFTypes ifType)
        {
            return sm_MinSampleRate;
        }

        /// <summary>Highest sample rate of the path: DIF10 and DIF25 have their own, every other path the DIF40 rate.</summary>
        protected double GetMaximumSampleRate(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.DIF10:
                case IFTypes.DIF10Wide:
                    return sm_MaxSampleRate_DIF10;
                case IFTypes.DIF25:
                    return sm_MaxSampleRate_DIF25;
                default:
                    return sm_MaxSampleRate_DIF40;
            }
        }

        protected double GetMaximumIFBW(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.DIF10:
                case IFTypes.DIF10Wide:
                    return sm_MaxIFBW_DIF10;
                case IFTypes.DIF25:
                    return sm_MaxIFBW_DIF25;
                default:
                    return sm_MaxIFBW_DIF40;
            }
        }

        /// <summary>
        /// Registers the request with the DIF capabilities manager on every path the installed
        /// bandwidth options give: DIF10 always, DIF25 with option B25 or S40, DIF40 with B40 or
        /// DP2; BandwidthOption ends at the widest.
        /// </summary>
        protected virtual void AddSupportedRequest(string request)
        {
            if (m_DifCapabilitiesManager == null)
            {
                return;
            }
            PathModelOptions options = PathModelOptions.Instance;
            bool b25 = false;
            bool b40 = false;
            if (options != null)
            {
                b25 = options.IsOption("B25") || options.IsOption("S40");
                b40 = options.IsOption("B40") || options.IsOption("DP2");
            }

            BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
            m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DIF10, BandwidthOption, request);
            if (b25)
            {
                BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B25;
                m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DIF25, BandwidthOption, request);
            }
            if (b40)
            {
                BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
                m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.DIF40, BandwidthOption, request);
            }
        }

        /// <summary>The receiver's IF path of the request's IF type: the 40 MHz paths are wideband, the others narrowband.</summary>
        private static IFTypes ReceiverIFType(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.DIF40:
                case IFTypes.DIF40EMC:
                case IFTypes.IFP40:
                case IFTypes.W1:
                case IFTypes.W2:
                    return IFTypes.Wideband;
                default:
                    return IFTypes.Narrowband;
            }
        }
    }
}
