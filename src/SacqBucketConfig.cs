using Agilent.Physics;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// Swept (bucket) acquisition request: buckets to acquire and their length, the detectors with
    /// their video bandwidths and averaging, the gate, the compensation delays, the sweep timing,
    /// the analog output and the incremental update. Detector 0 is the one the single-detector
    /// members (DetectionMode, VideoBandwidth) read and write.
    /// </summary>
    public class SacqBucketConfig : SacqBaseConfig
    {
        /// <summary>Detectors a bucket acquisition can run at once.</summary>
        public const int MaxNumDetectors = 3;

        private uint m_BucketLengthCount = 1;
        private uint m_VariableFirstBucketLengthCount;
        private int m_DiscardBuckets;
        private int m_AutoDiscardBuckets;
        private int m_DiscardBucketsAtEndOfSweepCount;
        private int m_PostSweepCapture;
        private int m_CompLeadDelay;
        private int m_CompLagDelay;
        private int m_NumDetectors = 1;
        private DetectorMode[] m_DetectionModes = new DetectorMode[MaxNumDetectors];
        private double[] m_VideoBandwidths = new double[MaxNumDetectors];
        private VBWAverageType[] m_AverageTypes = new VBWAverageType[MaxNumDetectors];
        private bool m_Interpolating;
        private double m_TriggerDelaySec;
        private double m_UserTriggerDelay;
        private bool m_CompensateZeroSpanTriggerDelay;
        private ADCDitherMode m_AdcDitherMode = ADCDitherMode.currentAdc;
        private double m_SweepRate;
        private double m_SweepTime;
        private double m_SegSweeptime;
        private ulong m_SweepLength;
        private bool m_IsFirstAcquisition = true;
        private bool m_ContinuousCapture;
        private bool m_StartSegment = true;
        private bool m_EndSegment = true;
        private bool m_MultiSegmentSweep;
        private bool m_FirstBucketOdd;
        private bool m_UseCorrections = true;
        private bool m_UsePAACorrections = true;
        private bool m_UsePrefilterCompensation;
        private double m_StartFreqRfFlatGain;
        private AnalogOutType m_AnalogOutType = AnalogOutType.None;
        private AnalogOutZeroSpanState m_AnalogOutZeroSpanState = AnalogOutZeroSpanState.Default;
        private double m_ScalePerDiv;
        private double m_RefLevel;
        private double m_AttenuationValue;
        private double m_UpdateInterval;
        private UpdateIntervalDelegate m_UpdateIntervalMethod;
        private SacqGateConfig m_GateConfig = new SacqGateConfig();
        private EmiBand m_emiBand = EmiBand.EMI_BAND_A;
        private AmplitudeScaleType m_ScaleType = AmplitudeScaleType.Log;

        public SacqBucketConfig()
        {
            m_SacqReqType = SacqReqTypes.SAAcq;
        }

        /// <summary>Sample clocks per bucket.</summary>
        public uint BucketLengthCount
        {
            get { return m_BucketLengthCount; }
            set { m_BucketLengthCount = value; }
        }

        /// <summary>Sample clocks of the first bucket when it differs from the others; 0 when it does not.</summary>
        public uint VariableFirstBucketLengthCount
        {
            get { return m_VariableFirstBucketLengthCount; }
            set { m_VariableFirstBucketLengthCount = value; }
        }

        /// <summary>Buckets thrown away before the first kept one.</summary>
        public int DiscardBuckets
        {
            get { return m_DiscardBuckets; }
            set { m_DiscardBuckets = value; }
        }

        public int AutoDiscardBuckets
        {
            get { return m_AutoDiscardBuckets; }
            set { m_AutoDiscardBuckets = value; }
        }

        public int DiscardBucketsAtEndOfSweepCount
        {
            get { return m_DiscardBucketsAtEndOfSweepCount; }
            set { m_DiscardBucketsAtEndOfSweepCount = value; }
        }

        public int PostSweepCapture
        {
            get { return m_PostSweepCapture; }
            set { m_PostSweepCapture = value; }
        }

        /// <summary>Sample clocks the compensation leads the data by.</summary>
        public int CompLeadDelay
        {
            get { return m_CompLeadDelay; }
            set { m_CompLeadDelay = value; }
        }

        public int CompLagDelay
        {
            get { return m_CompLagDelay; }
            set { m_CompLagDelay = value; }
        }

        public int NumDetectors
        {
            get { return m_NumDetectors; }
            set { m_NumDetectors = value; }
        }

        /// <summary>Detector of each detector channel, MaxNumDetectors long.</summary>
        public DetectorMode[] DetectionModes
        {
            get { return m_DetectionModes; }
            set { m_DetectionModes = value; }
        }

        /// <summary>Detector of the first channel.</summary>
        public DetectorMode DetectionMode
        {
            get { return m_DetectionModes[0]; }
            set { m_DetectionModes[0] = value; }
        }

        /// <summary>Video bandwidth of each detector channel in Hz, MaxNumDetectors long.</summary>
        public double[] VideoBandwidths
        {
            get { return m_VideoBandwidths; }
            set { m_VideoBandwidths = value; }
        }

        /// <summary>Video bandwidth of the first channel in Hz.</summary>
        public double VideoBandwidth
        {
            get { return m_VideoBandwidths[0]; }
            set { m_VideoBandwidths[0] = value; }
        }

        public VBWAverageType[] AverageTypes
        {
            get { return m_AverageTypes; }
            set { m_AverageTypes = value; }
        }

        public bool Interpolating
        {
            get { return m_Interpolating; }
            set { m_Interpolating = value; }
        }

        /// <summary>Delay from the trigger to the first bucket, in seconds; negative is pre-trigger.</summary>
        public double TriggerDelaySec
        {
            get { return m_TriggerDelaySec; }
            set { m_TriggerDelaySec = value; }
        }

        /// <summary>The trigger delay the user asked for, kept while TriggerDelaySec is compensated.</summary>
        public double UserTriggerDelay
        {
            get { return m_UserTriggerDelay; }
            set { m_UserTriggerDelay = value; }
        }

        public bool CompensateZeroSpanTriggerDelay
        {
            get { return m_CompensateZeroSpanTriggerDelay; }
            set { m_CompensateZeroSpanTriggerDelay = value; }
        }

        public ADCDitherMode AdcDitherMode
        {
            get { return m_AdcDitherMode; }
            set { m_AdcDitherMode = value; }
        }

        /// <summary>Sweep rate in Hz per second; 0 in zero span.</summary>
        public double SweepRate
        {
            get { return m_SweepRate; }
            set { m_SweepRate = value; }
        }

        /// <summary>Time of the whole sweep, in seconds.</summary>
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }

        /// <summary>Time of this segment's sweep, in seconds.</summary>
        public double SegSweeptime
        {
            get { return m_SegSweeptime; }
            set { m_SegSweeptime = value; }
        }

        /// <summary>Sample clocks of the sweep.</summary>
        public ulong SweepLength
        {
            get { return m_SweepLength; }
            set { m_SweepLength = value; }
        }

        public bool IsFirstAcquisition
        {
            get { return m_IsFirstAcquisition; }
            set { m_IsFirstAcquisition = value; }
        }

        public bool ContinuousCapture
        {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
        }

        /// <summary>True for the first segment of a sweep.</summary>
        public bool StartSegment
        {
            get { return m_StartSegment; }
            set { m_StartSegment = value; }
        }

        /// <summary>True for the last segment of a sweep.</summary>
        public bool EndSegment
        {
            get { return m_EndSegment; }
            set { m_EndSegment = value; }
        }

        public bool MultiSegmentSweep
        {
            get { return m_MultiSegmentSweep; }
            set { m_MultiSegmentSweep = value; }
        }

        public bool FirstBucketOdd
        {
            get { return m_FirstBucketOdd; }
            set { m_FirstBucketOdd = value; }
        }

        public bool UseCorrections
        {
            get { return m_UseCorrections; }
            set { m_UseCorrections = value; }
        }

        public bool UsePAACorrections
        {
            get { return m_UsePAACorrections; }
            set { m_UsePAACorrections = value; }
        }

        public bool UsePrefilterCompensation
        {
            get { return m_UsePrefilterCompensation; }
            set { m_UsePrefilterCompensation = value; }
        }

        /// <summary>RF flatness gain at the start frequency, in dB.</summary>
        public double StartFreqRfFlatGain
        {
            get { return m_StartFreqRfFlatGain; }
            set { m_StartFreqRfFlatGain = value; }
        }

        public AnalogOutType AnalogOutType
        {
            get { return m_AnalogOutType; }
            set { m_AnalogOutType = value; }
        }

        public AnalogOutZeroSpanState AnalogOutZeroSpanState
        {
            get { return m_AnalogOutZeroSpanState; }
            set { m_AnalogOutZeroSpanState = value; }
        }

        /// <summary>Display scale of the analog output, in dB per division.</summary>
        public double ScalePerDiv
        {
            get { return m_ScalePerDiv; }
            set { m_ScalePerDiv = value; }
        }

        /// <summary>Reference level of the analog output, in dBm.</summary>
        public double RefLevel
        {
            get { return m_RefLevel; }
            set { m_RefLevel = value; }
        }

        /// <summary>Input attenuation in dB, for the analog output scaling.</summary>
        public double AttenuationValue
        {
            get { return m_AttenuationValue; }
            set { m_AttenuationValue = value; }
        }

        /// <summary>Seconds between incremental updates; 0 for none.</summary>
        public double UpdateInterval
        {
            get { return m_UpdateInterval; }
            set { m_UpdateInterval = value; }
        }

        /// <summary>Called with each incremental update; null for none.</summary>
        public UpdateIntervalDelegate UpdateIntervalMethod
        {
            get { return m_UpdateIntervalMethod; }
            set { m_UpdateIntervalMethod = value; }
        }

        public SacqGateConfig GateConfig
        {
            get { return m_GateConfig; }
            set { m_GateConfig = value; }
        }

        /// <summary>CISPR band of an EMI measurement; it sets the quasi-peak detector time constants.</summary>
        public EmiBand emiBand
        {
            get { return m_emiBand; }
            set { m_emiBand = value; }
        }

        /// <summary>Display scale the analog output follows.</summary>
        public AmplitudeScaleType ScaleType
        {
            get { return m_ScaleType; }
            set { m_ScaleType = value; }
        }

        /// <summary>
        /// Copies the base settings, then the bucket settings when source is a bucket config. The
        /// detector arrays and the gate are copied into this config's own objects.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqBucketConfig s = source as SacqBucketConfig;
            if (s == null)
                return;
            m_BucketLengthCount = s.m_BucketLengthCount;
            m_VariableFirstBucketLengthCount = s.m_VariableFirstBucketLengthCount;
            m_DiscardBuckets = s.m_DiscardBuckets;
            m_AutoDiscardBuckets = s.m_AutoDiscardBuckets;
            m_DiscardBucketsAtEndOfSweepCount = s.m_DiscardBucketsAtEndOfSweepCount;
            m_PostSweepCapture = s.m_PostSweepCapture;
            m_CompLeadDelay = s.m_CompLeadDelay;
            m_CompLagDelay = s.m_CompLagDelay;
            m_NumDetectors = s.m_NumDetectors;
            m_DetectionModes = (DetectorMode[])s.m_DetectionModes.Clone();
            m_VideoBandwidths = (double[])s.m_VideoBandwidths.Clone();
            m_AverageTypes = (VBWAverageType[])s.m_AverageTypes.Clone();
            m_Interpolating = s.m_Interpolating;
            m_TriggerDelaySec = s.m_TriggerDelaySec;
            m_UserTriggerDelay = s.m_UserTriggerDelay;
            m_CompensateZeroSpanTriggerDelay = s.m_CompensateZeroSpanTriggerDelay;
            m_AdcDitherMode = s.m_AdcDitherMode;
            m_SweepRate = s.m_SweepRate;
            m_SweepTime = s.m_SweepTime;
            m_SegSweeptime = s.m_SegSweeptime;
            m_SweepLength = s.m_SweepLength;
            m_IsFirstAcquisition = s.m_IsFirstAcquisition;
            m_ContinuousCapture = s.m_ContinuousCapture;
            m_StartSegment = s.m_StartSegment;
            m_EndSegment = s.m_EndSegment;
            m_MultiSegmentSweep = s.m_MultiSegmentSweep;
            m_FirstBucketOdd = s.m_FirstBucketOdd;
            m_UseCorrections = s.m_UseCorrections;
            m_UsePAACorrections = s.m_UsePAACorrections;
            m_UsePrefilterCompensation = s.m_UsePrefilterCompensation;
            m_StartFreqRfFlatGain = s.m_StartFreqRfFlatGain;
            m_AnalogOutType = s.m_AnalogOutType;
            m_AnalogOutZeroSpanState = s.m_AnalogOutZeroSpanState;
            m_ScalePerDiv = s.m_ScalePerDiv;
            m_RefLevel = s.m_RefLevel;
            m_AttenuationValue = s.m_AttenuationValue;
            m_UpdateInterval = s.m_UpdateInterval;
            m_UpdateIntervalMethod = s.m_UpdateIntervalMethod;
            m_emiBand = s.m_emiBand;
            m_ScaleType = s.m_ScaleType;
            if (s.m_GateConfig != null)
            {
                if (m_GateConfig == null || m_GateConfig == s.m_GateConfig)
                    m_GateConfig = new SacqGateConfig();
                m_GateConfig.copyFrom(s.m_GateConfig);
            }
        }
    }
}
