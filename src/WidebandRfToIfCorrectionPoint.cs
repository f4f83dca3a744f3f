/*
 * Holds one correction point, a frequency and its coefficient array, ordered by frequency so that
 * a list of points can be sorted.
 */
namespace HADS
{
    using System;
    using System.Runtime.CompilerServices;

    public class WidebandRfToIfCorrectionPoint : IComparable
    {
        private double[] coefficients;
        private double frequency;

        public WidebandRfToIfCorrectionPoint(double freq, double[] coefficientsIn)
        {
            this.frequency = freq;
            this.coefficients = coefficientsIn;
        }

        /// <summary>
        /// Leaves Coefficients null.
        /// </summary>
        public WidebandRfToIfCorrectionPoint(double freq)
        {
            this.frequency = freq;
        }

        /// <summary>
        /// Compares frequency alone, so points with equal frequencies compare as 0 whatever their
        /// coefficients, and sorting arranges points in ascending frequency.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            WidebandRfToIfCorrectionPoint point = obj as WidebandRfToIfCorrectionPoint;
            if (this.frequency < point.frequency)
            {
                return -1;
            }
            return ((this.frequency != point.frequency) ? 1 : 0);
        }

        public double[] Coefficients
        {
            get
            {
                return this.coefficients;
            }
        }

        public double Frequency
        {
            get
            {
                return this.frequency;
            }
        }
    }
}
