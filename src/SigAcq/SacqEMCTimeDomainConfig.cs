/*
 * Holds the settings for an EMC time-domain acquisition on top of the IQ configuration: FFT and
 * resolution-bandwidth parameters, timing, detector modes and an optional RF-compensation
 * callback. The constructor sets defaults and sizes the detector-mode array to the fixed maximum.
 * copyFrom runs the base copy first, then copies these fields only when the source is this type or
 * a subclass, and otherwise leaves them unchanged.
 */
using Agilent.Physics;

#pragma warning disable CS1591 

namespace HADS.SigAcq
{
    public class SacqEMCTimeDomainConfig : SacqIQConfig
    {
        public SacqEMCTimeDomainConfig()
        {
            this.m_SacqReqType = SacqReqTypes.EMCTimeDomainAcq;

            m_FFTSize = 128;
            m_RBW = 120e3;
            m_PercentOverlap = 87.5;
            m_NumberOfBinsPerRBW = 2;
            m_NumDetectors = 1;
            m_DwellTime = 1.0/20.0;      // defaults to 20 updates per second
            m_AvailableIFBW = 10.0e+6;

            // The array always gets MaxNumDetectors slots, all Unknown, while NumDetectors
            // (default 1) says how many are in use, so slot count and in-use count are kept apart.
            m_DetectionModes = new EMIDetector[MaxNumDetectors];
            for( int i = 0; i < MaxNumDetectors; i++ )
                 m_DetectionModes[i] = EMIDetector.Unknown;
        }

        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqEMCTimeDomainConfig s = (source as SacqEMCTimeDomainConfig);

            if (s != null)
            {
                m_NumDetectors = s.m_NumDetectors;
                // Copies element by element into this object's own array instead of taking the
                // source's array, so later edits to one config's modes don't reach the other; both
                // arrays need at least MaxNumDetectors entries or this loop throws.
                for (int i = 0; i < MaxNumDetectors; i++)
                {
                    m_DetectionModes[i] = s.m_DetectionModes[i];
                }
                m_FFTSize = s.m_FFTSize;
                m_RBW = s.m_RBW;
                m_PercentOverlap = s.m_PercentOverlap;
                m_NumberOfBinsPerRBW = s.m_NumberOfBinsPerRBW;
                m_DwellTime = s.m_DwellTime;
                m_AvailableIFBW = s.m_AvailableIFBW;
                // The delegate reference itself is copied, so both configs call the same
                // compensation routine.
                RFCompensationGetter = s.RFCompensationGetter;
            }
        }

        /// <summary>
        /// Given an RF-to-IF compensator and an IF frequency-response compensator, the callback
        /// returns an array of doubles.
        /// </summary>
        public delegate double[] GetRFCompensationDelegate( WidebandRFtoIFCompensator rfToIfCompensator, FeldsparIfFreqRespCompensator ifFrequencyResponseCompensator );
        public GetRFCompensationDelegate RFCompensationGetter { get; set; }

        public int FFTSize
		{
			get { return m_FFTSize; }
			set { m_FFTSize = value; }
		}
		public double RBW
		{
			get { return m_RBW; }
			set { m_RBW = value; }
		}
		public double PercentOverlap
		{
			get { return m_PercentOverlap; }
			set { m_PercentOverlap = value; }
		}
		public int NumberOfBinsPerRBW
		{
			get { return m_NumberOfBinsPerRBW; }
			set { m_NumberOfBinsPerRBW = value; }
		}
		public int NumDetectors
		{
			get { return m_NumDetectors; }
			set { m_NumDetectors = value; }
		}
		public EMIDetector[] DetectionModes
		{
			get { return m_DetectionModes; }
			set { m_DetectionModes = value; }
		}

        /// <summary>
        /// Temporary hack, due to lack of a capability api.
        /// </summary>
        public static int MaxNumDetectors
        {
            get { return sm_MaxNumDetectors; }
        }

        public double DwellTime
        {
            get { return m_DwellTime; }
            set { m_DwellTime = value; }
        }
        public double AvailableIFBW
        {
            get { return this.m_AvailableIFBW; }
            set { this.m_AvailableIFBW = value; }
        }

        /// <summary>
        /// Fixed at 4; it sizes the detector-mode array in the constructor and bounds the copy loop
        /// in copyFrom.
        /// </summary>
        private const int sm_MaxNumDetectors = 4;
        private int m_FFTSize;
        private double m_RBW;
        private double m_PercentOverlap;
        private int m_NumberOfBinsPerRBW;
        private int m_NumDetectors;
        private EMIDetector[] m_DetectionModes;
        private double m_DwellTime;
        private double m_AvailableIFBW;
    }
}
