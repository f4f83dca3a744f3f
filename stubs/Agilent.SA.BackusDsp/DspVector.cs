// Stand-in for the DSP library's vector (outside framework, not part of HADS): works in place on the
// caller's array, which SetData hands over without a copy. Complex data is interleaved re/im, Points
// complex values. The forward FFT is unscaled, the inverse divides by Points, so the two undo each
// other.
using System;

namespace Agilent.SA.BackusDsp
{
    public class DspVector
    {
        private double[] m_Data;

        public bool IsComplex { get; set; }

        /// <summary>Spacing of the points (seconds or hertz); kept with the data.</summary>
        public double Delta { get; set; }

        public int Points { get; set; }

        public void SetData(double[] data)
        {
            m_Data = data;
            Points = IsComplex ? data.Length / 2 : data.Length;
        }

        public void Inplace_FFT(DirectionType direction)
        {
            if (!IsComplex)
                throw new InvalidOperationException("DspVector.Inplace_FFT: complex data only");
            int n = Points;
            double sign = direction == DirectionType.Forward ? -1.0 : 1.0;
            if ((n & (n - 1)) == 0)
                Radix2(n, sign);
            else
                Dft(n, sign);
            if (direction == DirectionType.Inverse)
                for (int i = 0; i < 2 * n; i++)
                    m_Data[i] /= n;
        }

        private void Radix2(int n, double sign)
        {
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    Swap(2 * i, 2 * j);
                    Swap(2 * i + 1, 2 * j + 1);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = sign * 2 * Math.PI / len;
                for (int start = 0; start < n; start += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = 2 * (start + k), b = 2 * (start + k + len / 2);
                        double xr = m_Data[b] * wr - m_Data[b + 1] * wi;
                        double xi = m_Data[b] * wi + m_Data[b + 1] * wr;
                        m_Data[b] = m_Data[a] - xr;
                        m_Data[b + 1] = m_Data[a + 1] - xi;
                        m_Data[a] += xr;
                        m_Data[a + 1] += xi;
                    }
                }
            }
        }

        private void Dft(int n, double sign)
        {
            double[] result = new double[2 * n];
            for (int k = 0; k < n; k++)
            {
                for (int t = 0; t < n; t++)
                {
                    double angle = sign * 2 * Math.PI * ((long)k * t % n) / n;
                    double c = Math.Cos(angle), s = Math.Sin(angle);
                    result[2 * k] += m_Data[2 * t] * c - m_Data[2 * t + 1] * s;
                    result[2 * k + 1] += m_Data[2 * t] * s + m_Data[2 * t + 1] * c;
                }
            }
            Array.Copy(result, m_Data, 2 * n);
        }

        private void Swap(int a, int b)
        {
            double t = m_Data[a];
            m_Data[a] = m_Data[b];
            m_Data[b] = t;
        }
    }
}
