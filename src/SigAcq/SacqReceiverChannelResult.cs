using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Data of one receiver channel: the signal the samples are read into, the sample rate they
    /// were taken at, the points acquired and whether the ADC was overloaded.
    /// </summary>
    public class SacqReceiverChannelResult
    {
        private DSPSignal m_ReceiverSignal;
        private double m_SampleRate;
        private bool m_OverLoadDetected;
        private int m_AcquiredPoints;

        public DSPSignal ReceiverSignal
        {
            get { return m_ReceiverSignal; }
            set { m_ReceiverSignal = value; }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public bool OverLoadDetected
        {
            get { return m_OverLoadDetected; }
            set { m_OverLoadDetected = value; }
        }

        public int AcquiredPoints
        {
            get { return m_AcquiredPoints; }
            set { m_AcquiredPoints = value; }
        }
    }
}
