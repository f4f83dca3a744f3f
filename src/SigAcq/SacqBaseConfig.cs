using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Settings common to every signal acquisition request: the request type, the IF path and its
    /// bandwidth, the sample time, the video decimation, the points to acquire, the front-end gain
    /// and the trigger. Derived configs add their own settings and extend copyFrom.
    /// </summary>
    public class SacqBaseConfig
    {
        protected SacqReqTypes m_SacqReqType = SacqReqTypes.UnknownAcq;
        private IFTypes m_IFType;
        private double m_IfBw;
        private IfBwTypeSELECT m_IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
        private bool m_IfWideMax;
        private double m_SampleTime;
        private int m_VideoDecimation = 1;
        private AutoManual m_VideoDecimationMode = AutoManual.Automatic;
        private bool m_IsDualAcquisition;
        private int m_AcquisitionPoints;
        private double m_FeGain;
        private SacqTriggerConfig m_TriggerConfig = new SacqTriggerConfig();

        public SacqReqTypes SacqReqType
        {
            get { return m_SacqReqType; }
        }

        public IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        /// <summary>Requested IF bandwidth in Hz.</summary>
        public double IfBw
        {
            get { return m_IfBw; }
            set { m_IfBw = value; }
        }

        public IfBwTypeSELECT IfBwType
        {
            get { return m_IfBwType; }
            set { m_IfBwType = value; }
        }

        public bool IfWideMax
        {
            get { return m_IfWideMax; }
            set { m_IfWideMax = value; }
        }

        /// <summary>Requested time between samples in seconds.</summary>
        public double SampleTime
        {
            get { return m_SampleTime; }
            set { m_SampleTime = value; }
        }

        public int VideoDecimation
        {
            get { return m_VideoDecimation; }
            set { m_VideoDecimation = value; }
        }

        /// <summary>Automatic lets the generator choose the video decimation; otherwise VideoDecimation is used.</summary>
        public AutoManual VideoDecimationMode
        {
            get { return m_VideoDecimationMode; }
            set { m_VideoDecimationMode = value; }
        }

        public bool IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }

        /// <summary>Points (samples, I/Q pairs or buckets) to acquire.</summary>
        public int AcquisitionPoints
        {
            get { return m_AcquisitionPoints; }
            set { m_AcquisitionPoints = value; }
        }

        /// <summary>Gain of the front end ahead of the IF, in dB, that the data is scaled by.</summary>
        public double FeGain
        {
            get { return m_FeGain; }
            set { m_FeGain = value; }
        }

        /// <summary>
        /// The trigger the acquisition waits for. A derived config may put a derived trigger config
        /// here; copying keeps that object and copies the source's trigger settings into it.
        /// </summary>
        public SacqTriggerConfig TriggerConfig
        {
            get { return m_TriggerConfig; }
            set { m_TriggerConfig = value; }
        }

        /// <summary>
        /// Copies the common settings of source. The request type stays this config's own, since
        /// it names the class of the config.
        /// </summary>
        public virtual void copyFrom(SacqBaseConfig source)
        {
            m_IFType = source.m_IFType;
            m_IfBw = source.m_IfBw;
            m_IfBwType = source.m_IfBwType;
            m_IfWideMax = source.m_IfWideMax;
            m_SampleTime = source.m_SampleTime;
            m_VideoDecimation = source.m_VideoDecimation;
            m_VideoDecimationMode = source.m_VideoDecimationMode;
            m_IsDualAcquisition = source.m_IsDualAcquisition;
            m_AcquisitionPoints = source.m_AcquisitionPoints;
            m_FeGain = source.m_FeGain;
            if (source.m_TriggerConfig != null && m_TriggerConfig != null)
                m_TriggerConfig.copyFrom(source.m_TriggerConfig);
        }
    }
}
