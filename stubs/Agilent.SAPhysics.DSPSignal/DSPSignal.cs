// Stand-in for the DSP signal library's signal base (outside HADS): a run of double values with
// the time between points. Values per point is 1 for real data and 2 for interleaved I/Q.
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    public class DSPSignal : Signal
    {
        private readonly int m_ValuesPerPoint;
        private readonly SegmentedMemoryPool<double> m_Pool;
        private DataBuffer<double> m_Data;
        private double m_SamplePeriod;

        protected DSPSignal(int points, int valuesPerPoint, SegmentedMemoryPool<double> pool)
        {
            m_ValuesPerPoint = valuesPerPoint;
            m_Pool = pool;
            m_Data = Allocate(points * valuesPerPoint);
        }

        private DataBuffer<double> Allocate(int length)
        {
            if (m_Pool != null)
            {
                ArraySegmentEx<double> segment = m_Pool.Allocate(length);
                return new DataBuffer<double>(segment.InnerArray(), segment.InnerLowerBound, length);
            }
            return new DataBuffer<double>(new double[length], 0, length);
        }

        public new IDataBuffer Data
        {
            get { return m_Data; }
        }

        protected override IDataBuffer SignalData
        {
            get { return m_Data; }
        }

        /// <summary>The values of the signal, indexed from its first point.</summary>
        public DataBuffer<double> DefaultData
        {
            get { return m_Data; }
        }

        /// <summary>Points held; setting it within the room of the buffer changes the points in use.</summary>
        public int NumberOfPoints
        {
            get { return m_Data.Length / m_ValuesPerPoint; }
            set { m_Data.Length = value * m_ValuesPerPoint; }
        }

        /// <summary>Makes room for the given number of points, keeping the values already held.</summary>
        public void Resize(int points)
        {
            int length = points * m_ValuesPerPoint;
            if (m_Data.Offset + length <= m_Data.Buffer.Length)
            {
                m_Data.Length = length;
                return;
            }
            DataBuffer<double> larger = Allocate(length);
            System.Array.Copy(m_Data.Buffer, m_Data.Offset, larger.Buffer, larger.Offset, m_Data.Length);
            m_Data = larger;
        }

        /// <summary>Time between points in seconds.</summary>
        public double SamplePeriod
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }

        /// <summary>The x-axis step between points, the same as SamplePeriod.</summary>
        public double Xincrement
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }

        /// <summary>Copies the points and sample period of source into this signal.</summary>
        public void CopyFrom(DSPSignal source)
        {
            Resize(source.m_Data.Length / m_ValuesPerPoint);
            System.Array.Copy(source.m_Data.Buffer, source.m_Data.Offset, m_Data.Buffer, m_Data.Offset, source.m_Data.Length);
            m_Data.Length = source.m_Data.Length;
            m_SamplePeriod = source.m_SamplePeriod;
        }

        /// <summary>
        /// Takes the points of an ADC signal: each word times its volts per count becomes the first
        /// value of a point (I of an I/Q point), the other values of the point are 0.
        /// </summary>
        public void CopyFrom(ADCSignal source)
        {
            int points = source.NumberOfPoints;
            Resize(points);
            int[] words = (int[])source.Data.Buffer;
            int offset = source.Data.Offset;
            System.Array.Clear(m_Data.Buffer, m_Data.Offset, points * m_ValuesPerPoint);
            for (int i = 0; i < points; i++)
                m_Data[i * m_ValuesPerPoint] = words[offset + i] * source.ScaleValue;
            m_SamplePeriod = source.SamplePeriod;
        }
    }
}
