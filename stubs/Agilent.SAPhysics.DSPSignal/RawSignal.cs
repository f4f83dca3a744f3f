// Stand-in for the DSP signal library's raw-word signal (outside HADS): 32-bit words as the
// receiver hands them on (packed spectra, spectrogram slices, raw power words), with the time
// between points. A signal read by several receivers holds a merged buffer: Data gives the
// sub-buffer of the calling thread (or the active one), else the whole merged buffer.
namespace Agilent.SAPhysics.DSPSignal
{
    public class RawSignal
    {
        private DataBuffer<int> m_Data;
        private double m_SamplePeriod;

        public RawSignal(int points)
        {
            m_Data = new DataBuffer<int>(new int[points], 0, points);
        }

        public IDataBuffer Data
        {
            get { return (m_Merged != null) ? (m_Merged.Current ?? m_Merged) : m_Data; }
        }

        /// <summary>Points held; setting it within the room of the buffer changes the points in use.</summary>
        public int NumberOfPoints
        {
            get { return m_Data.Length; }
            set { m_Data.Length = value; }
        }

        public double SamplePeriod
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }

        private MergedDataBuffer<int> m_Merged;

        /// <summary>A signal read by several receivers: a merged buffer of points words each.</summary>
        public RawSignal(int points, int receivers)
        {
            m_Merged = new MergedDataBuffer<int>(points, receivers);
            m_Data = (DataBuffer<int>)m_Merged.GetBuffer(1);
        }
    }
}
