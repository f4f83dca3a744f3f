using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of an I/Q acquisition: the I/Q signal, the points acquired, where the trigger fell
    /// between samples, the gain the receiver applied and the overload flags.
    /// </summary>
    public class SacqIQResult : SacqBaseResult
    {
        private IQSignal m_Signal;
        private int m_AcquiredPoints;
        private double m_TriggerInterpTimeInSecs;
        private double m_TriggerDelayRemainderInSecs;
        private double m_AuxTriggerDelayInSecs;
        private bool m_ADCOverRange;
        private double m_ReceiverGainCompensation;
        private double m_DBFS;
        private bool m_IFFlatnessExtended;
        private bool m_IsDualAcquisition;
        private int m_SweepLength;

        public SacqIQResult()
        {
        }

        public IQSignal Signal
        {
            get { return m_Signal; }
            set { m_Signal = value; }
        }

        public int AcquiredPoints
        {
            get { return m_AcquiredPoints; }
            set { m_AcquiredPoints = value; }
        }

        /// <summary>Time from the trigger to the sample before it, in seconds.</summary>
        public double TriggerInterpTimeInSecs
        {
            get { return m_TriggerInterpTimeInSecs; }
            set { m_TriggerInterpTimeInSecs = value; }
        }

        /// <summary>Part of the trigger delay the hardware could not take, in seconds.</summary>
        public double TriggerDelayRemainderInSecs
        {
            get { return m_TriggerDelayRemainderInSecs; }
            set { m_TriggerDelayRemainderInSecs = value; }
        }

        public double AuxTriggerDelayInSecs
        {
            get { return m_AuxTriggerDelayInSecs; }
            set { m_AuxTriggerDelayInSecs = value; }
        }

        public bool ADCOverRange
        {
            get { return m_ADCOverRange; }
            set { m_ADCOverRange = value; }
        }

        /// <summary>Gain applied in the receiver, in dB, that the data must be corrected by.</summary>
        public double ReceiverGainCompensation
        {
            get { return m_ReceiverGainCompensation; }
            set { m_ReceiverGainCompensation = value; }
        }

        /// <summary>Signal level relative to ADC full scale, in dB.</summary>
        public double DBFS
        {
            get { return m_DBFS; }
            set { m_DBFS = value; }
        }

        public bool IFFlatnessExtended
        {
            get { return m_IFFlatnessExtended; }
            set { m_IFFlatnessExtended = value; }
        }

        public bool IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }

        public int SweepLength
        {
            get { return m_SweepLength; }
            set { m_SweepLength = value; }
        }

        /// <summary>
        /// Copies the settings of source. Deep gives this result its own copy of the signal,
        /// Shallow shares the source's signal object and ShallowNoSignal keeps this result's signal.
        /// </summary>
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            base.copyFrom(source, copyType);
            SacqIQResult s = source as SacqIQResult;
            if (s == null)
                return;
            m_AcquiredPoints = s.m_AcquiredPoints;
            m_TriggerInterpTimeInSecs = s.m_TriggerInterpTimeInSecs;
            m_TriggerDelayRemainderInSecs = s.m_TriggerDelayRemainderInSecs;
            m_AuxTriggerDelayInSecs = s.m_AuxTriggerDelayInSecs;
            m_ADCOverRange = s.m_ADCOverRange;
            m_ReceiverGainCompensation = s.m_ReceiverGainCompensation;
            m_DBFS = s.m_DBFS;
            m_IFFlatnessExtended = s.m_IFFlatnessExtended;
            m_IsDualAcquisition = s.m_IsDualAcquisition;
            m_SweepLength = s.m_SweepLength;
            if (copyType == SacqCopyType.Shallow)
            {
                m_Signal = s.m_Signal;
            }
            else if (copyType == SacqCopyType.Deep && s.m_Signal != null)
            {
                if (m_Signal == null || m_Signal == s.m_Signal)
                    m_Signal = new IQSignal(s.m_Signal.NumberOfPoints);
                m_Signal.CopyFrom(s.m_Signal);
            }
        }
    }
}
