// Stand-in for the receiver API's filter block (outside HADS). An instance holds the settings of
// one receiver filter (as the plain simulated device keeps them); the static part combines two FIR
// filters into one by convolving their coefficients, the way the receiver cascades them. A flat
// shape is a flat (pass-through) response, that is no filter: FLAT is the same setting as
// FilterShapeNone.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class Filter
    {
        public enum FilterShapes
        {
            FilterShapeNone,
            None = FilterShapeNone,
            FLAT = FilterShapeNone,
            Flat = FLAT,
            GAUSSIAN,
            ROOT_RAISED_COSINE,
            RAISED_COSINE,
            RECTANGULAR,
            KAISER,
            ARB,
            CUSTOM,
            BYPASS,
            Sinc0Order,
            MovingAverage
        }

        /// <summary>REAL filters have one coefficient per tap; COMPLEX and WBW ones a re/im pair.</summary>
        public enum FilterModes
        {
            REAL,
            COMPLEX,
            WBW,
            FilterModeBypass,
            FIR,
            IIR,
            Normal,
            EnableDecimation,
            NoDecimation
        }

        private double[] m_CustomTaps = new double[0];

        public FilterShapes Shape { get; set; }

        public FilterModes Mode { get; set; }

        public int TapCount { get; set; }

        public double Delay { get; set; }

        public double Alpha { get; set; }

        public double Bandwidth { get; set; }

        /// <summary>A copy of the coefficients of a CUSTOM shape.</summary>
        public double[] CustomTaps
        {
            get { return (double[])m_CustomTaps.Clone(); }
        }

        /// <summary>Keeps a copy of the coefficients used by a CUSTOM shape.</summary>
        public void SetCustomFilterTaps(double[] taps)
        {
            m_CustomTaps = taps == null ? new double[0] : (double[])taps.Clone();
        }

        /// <summary>
        /// The cascade of first and then second: the coefficients are convolved, the tap counts add
        /// less one, the delays add, and the result is complex when either filter is.
        /// </summary>
        public static CustomFilterSpec Combine(CustomFilterSpec first, IFilterSpec second)
        {
            bool complex = IsComplex(first.Mode) || IsComplex(second.Mode);
            double[] a = Expand(first);
            double[] b = Expand(second);
            int taps = first.TapCount + second.TapCount - 1;
            double[] result = new double[Math.Max(taps, 0) * 2];
            for (int i = 0; i < first.TapCount; i++)
            {
                for (int j = 0; j < second.TapCount; j++)
                {
                    result[2 * (i + j)] += a[2 * i] * b[2 * j] - a[2 * i + 1] * b[2 * j + 1];
                    result[2 * (i + j) + 1] += a[2 * i] * b[2 * j + 1] + a[2 * i + 1] * b[2 * j];
                }
            }
            CustomFilterSpec combined = new CustomFilterSpec();
            combined.TapCount = Math.Max(taps, 0);
            combined.Delay = first.Delay + second.Delay;
            combined.Mode = complex ? (IsComplex(first.Mode) ? first.Mode : second.Mode) : first.Mode;
            if (complex)
            {
                combined.Coef = result;
            }
            else
            {
                combined.Coef = new double[combined.TapCount];
                for (int i = 0; i < combined.TapCount; i++)
                    combined.Coef[i] = result[2 * i];
            }
            return combined;
        }

        internal static bool IsComplex(FilterModes mode)
        {
            return mode == FilterModes.COMPLEX || mode == FilterModes.WBW;
        }

        /// <summary>Number of coefficient values a filter of that tap count and mode holds.</summary>
        internal static int CoefCount(IFilterSpec filter)
        {
            return filter.TapCount * (IsComplex(filter.Mode) ? 2 : 1);
        }

        /// <summary>The coefficients as re/im pairs.</summary>
        private static double[] Expand(IFilterSpec filter)
        {
            double[] coef = new double[CoefCount(filter)];
            filter.GetTimeCoef(coef);
            if (IsComplex(filter.Mode))
                return coef;
            double[] pairs = new double[coef.Length * 2];
            for (int i = 0; i < coef.Length; i++)
                pairs[2 * i] = coef[i];
            return pairs;
        }
    }
}
