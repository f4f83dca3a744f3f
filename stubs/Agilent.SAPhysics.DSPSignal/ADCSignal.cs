// Stand-in for the DSP signal library's ADC signal (outside HADS): raw ADC words as Int32, with the
// volts per count the words are to be scaled by, whether two samples are packed in a word, and the
// time between samples. A signal captured by several receivers holds a merged buffer: Data gives
// the sub-buffer it has active, the Signal base's Data the whole merged buffer.
namespace Agilent.SAPhysics.DSPSignal
{
    public class ADCSignal : Signal
    {
        private DataBuffer<int> m_Data;
        private MergedDataBuffer<int> m_Merged;
        private double m_ScaleValue = 1.0;
        private bool m_Packed;
        private double m_SamplePeriod;

        public ADCSignal(int points)
        {
            m_Data = new DataBuffer<int>(new int[points], 0, points);
        }

        /// <summary>The signal's points; of a merged signal, the sub-buffer of the calling thread or the active one.</summary>
        public new IDataBuffer Data
        {
            get
            {
                IDataBuffer current = (m_Merged != null) ? m_Merged.Current : null;
                return current ?? m_Data;
            }
        }

        /// <summary>A signal captured by several receivers: a merged buffer of points words each.</summary>
        public ADCSignal(int points, int receivers)
        {
            m_Merged = new MergedDataBuffer<int>(points, receivers);
            m_Data = (DataBuffer<int>)m_Merged.GetBuffer(1);
        }

        protected override IDataBuffer SignalData
        {
            get { return (m_Merged != null) ? (IDataBuffer)m_Merged : m_Data; }
        }

        /// <summary>Points held; setting it within the room of the buffer changes the points in use.</summary>
        public int NumberOfPoints
        {
            get { return m_Data.Length; }
            set { m_Data.Length = value; }
        }

        /// <summary>Makes room for the given number of points, keeping the values already held.</summary>
        public void Resize(int points)
        {
            if (points <= m_Data.Buffer.Length - m_Data.Offset)
            {
                m_Data.Length = points;
                return;
            }
            int[] larger = new int[points];
            System.Array.Copy(m_Data.Buffer, m_Data.Offset, larger, 0, m_Data.Length);
            m_Data = new DataBuffer<int>(larger, 0, points);
        }

        public double ScaleValue
        {
            get { return m_ScaleValue; }
            set { m_ScaleValue = value; }
        }

        public bool Packed
        {
            get { return m_Packed; }
            set { m_Packed = value; }
        }

        public double SamplePeriod
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }
    }
}
