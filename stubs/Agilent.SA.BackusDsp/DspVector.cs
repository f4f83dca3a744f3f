// Stand-in for the DSP vector library's vector (outside HADS): real or complex (interleaved re/im)
// data held in a memory-manager segment (or the caller's own array, which SetData takes without a
// copy), with in-place FFT (forward unscaled, inverse scaled by
// 1/N) and element-wise math. Points counts complex points for complex data. The magnitude
// squared of complex data is real: its values move to the first Points elements.
using System;
using System.Numerics;
using Agilent.Common.MemoryManager;
using MathNet.Numerics.IntegralTransforms;

namespace Agilent.SA.BackusDsp
{
    public class DspVector
    {
        private ArraySegmentEx<double> m_Data;
        private bool m_IsComplex;
        private int m_Points;
        private double m_Delta = 1.0;

        public DspVector()
        {
            m_Data = new ArraySegmentEx<double>(new double[0], 0, 0);
        }

        public ArraySegmentEx<double> ArraySegmentDouble
        {
            get { return m_Data; }
        }

        public bool IsComplex
        {
            get { return m_IsComplex; }
            set { m_IsComplex = value; }
        }

        /// <summary>Points in use; setting it keeps the first values.</summary>
        public int Points
        {
            get { return m_Points; }
            set
            {
                if (value < 0 || value * ValuesPerPoint > m_Data.Length)
                    throw new ArgumentOutOfRangeException("value");
                m_Points = value;
            }
        }

        /// <summary>Spacing of the points on the x axis.</summary>
        public double Delta
        {
            get { return m_Delta; }
            set { m_Delta = value; }
        }

        private int ValuesPerPoint
        {
            get { return m_IsComplex ? 2 : 1; }
        }

        /// <summary>Works on the caller's array in place; IsComplex must be set first.</summary>
        public void SetData(double[] data)
        {
            SetData(new ArraySegmentEx<double>(data, 0, data.Length), m_IsComplex);
        }

        public void SetData(ArraySegmentEx<double> data, bool isComplex)
        {
            m_Data = data;
            m_IsComplex = isComplex;
            m_Points = data.Length / ValuesPerPoint;
        }

        private Complex[] ToComplex()
        {
            Complex[] c = new Complex[m_Points];
            for (int i = 0; i < m_Points; i++)
                c[i] = m_IsComplex ? new Complex(m_Data[2 * i], m_Data[2 * i + 1]) : new Complex(m_Data[i], 0.0);
            return c;
        }

        /// <summary>Transforms the complex data in place; real data must be complex first.</summary>
        public void Inplace_FFT(DirectionType direction)
        {
            if (!m_IsComplex)
                throw new InvalidOperationException("DspVector: FFT needs complex data");
            Complex[] c = ToComplex();
            if (direction == DirectionType.eForward)
                Fourier.Forward(c, FourierOptions.Matlab);
            else
                Fourier.Inverse(c, FourierOptions.Matlab);
            for (int i = 0; i < m_Points; i++)
            {
                m_Data[2 * i] = c[i].Real;
                m_Data[2 * i + 1] = c[i].Imaginary;
            }
        }

        /// <summary>Swaps the two halves of the points (DC to the center and back).</summary>
        public void Inplace_SwapHalves()
        {
            int n = m_Points;
            int vpp = ValuesPerPoint;
            int shift = n / 2;
            double[] copy = new double[n * vpp];
            for (int i = 0; i < n * vpp; i++)
                copy[i] = m_Data[i];
            for (int i = 0; i < n; i++)
            {
                int src = (i + shift) % n;
                for (int k = 0; k < vpp; k++)
                    m_Data[i * vpp + k] = copy[src * vpp + k];
            }
        }

        /// <summary>|x|^2 of each point; complex data becomes real.</summary>
        public void Inplace_MagnitudeSquared()
        {
            for (int i = 0; i < m_Points; i++)
            {
                double v = m_IsComplex
                    ? m_Data[2 * i] * m_Data[2 * i] + m_Data[2 * i + 1] * m_Data[2 * i + 1]
                    : m_Data[i] * m_Data[i];
                m_Data[i] = v;
            }
            m_IsComplex = false;
        }

        /// <summary>This = a / b, point by point, for real vectors of the same length.</summary>
        public void Binary_Divide(DspVector a, DspVector b)
        {
            int n = Math.Min(a.m_Points, b.m_Points);
            for (int i = 0; i < n; i++)
                m_Data[i] = a.m_Data[i] / b.m_Data[i];
            m_IsComplex = false;
            m_Points = n;
        }

        public void Inplace_Log10()
        {
            Apply(Math.Log10);
        }

        public void Inplace_Exp10()
        {
            Apply(v => Math.Pow(10.0, v));
        }

        public void Inplace_Abs()
        {
            Apply(Math.Abs);
        }

        public void Inplace_Offset(double offset)
        {
            Apply(v => v + offset);
        }

        private void Apply(Func<double, double> f)
        {
            int n = m_Points * ValuesPerPoint;
            for (int i = 0; i < n; i++)
                m_Data[i] = f(m_Data[i]);
        }

        /// <summary>Writes the mean of this real vector into element 0 of result.</summary>
        public void Stat_Mean(DspVector result)
        {
            double sum = 0.0;
            for (int i = 0; i < m_Points; i++)
                sum += m_Data[i];
            result.m_Data[0] = m_Points > 0 ? sum / m_Points : 0.0;
        }
    }
}
