using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of an ADC (time data) acquisition: the raw ADC words, the points acquired, where the
    /// trigger fell between samples, the ADC over-range flag and whether two receivers captured.
    /// </summary>
    public class SacqADCResult : SacqBaseResult
    {
        private ADCSignal m_Signal;
        private int m_AcquiredPoints;
        private double m_TriggerInterpTimeInSecs;
        private double m_TriggerDelayRemainderInSecs;
        private bool m_ADCOverRange;
        private bool m_IsDualAcquisition;
        private int m_SweepLength;

        public SacqADCResult()
        {
        }

        public ADCSignal Signal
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

        public bool ADCOverRange
        {
            get { return m_ADCOverRange; }
            set { m_ADCOverRange = value; }
        }

        public bool IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }

        /// <summary>Sample clocks of the acquisition as the trigger set it up.</summary>
        public int SweepLength
        {
            get { return m_SweepLength; }
            set { m_SweepLength = value; }
        }

        /// <summary>
        /// Copies the settings of source. Deep gives this result its own copy of the ADC words,
        /// Shallow shares the source's signal object and ShallowNoSignal keeps this result's signal.
        /// </summary>
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            base.copyFrom(source, copyType);
            SacqADCResult s = source as SacqADCResult;
            if (s == null)
                return;
            m_AcquiredPoints = s.m_AcquiredPoints;
            m_TriggerInterpTimeInSecs = s.m_TriggerInterpTimeInSecs;
            m_TriggerDelayRemainderInSecs = s.m_TriggerDelayRemainderInSecs;
            m_ADCOverRange = s.m_ADCOverRange;
            m_IsDualAcquisition = s.m_IsDualAcquisition;
            m_SweepLength = s.m_SweepLength;
            if (copyType == SacqCopyType.Shallow)
            {
                m_Signal = s.m_Signal;
            }
            else if (copyType == SacqCopyType.Deep && s.m_Signal != null)
            {
                int points = s.m_Signal.NumberOfPoints;
                if (m_Signal == null || m_Signal == s.m_Signal)
                    m_Signal = new ADCSignal(points);
                m_Signal.Resize(points);
                System.Array.Copy(s.m_Signal.Data.Buffer, s.m_Signal.Data.Offset, m_Signal.Data.Buffer, m_Signal.Data.Offset, points);
                m_Signal.ScaleValue = s.m_Signal.ScaleValue;
                m_Signal.Packed = s.m_Signal.Packed;
                m_Signal.SamplePeriod = s.m_Signal.SamplePeriod;
            }
        }
    }
}
