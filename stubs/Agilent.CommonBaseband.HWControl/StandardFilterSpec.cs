// Stand-in for the receiver API's standard-shape filter (outside HADS): a FIR filter given by its
// shape, bandwidth (a fraction of the sample rate), alpha (the roll-off of the raised-cosine shapes,
// the beta of the Kaiser window) and tap count, centred on its delay. Its coefficients are computed
// from the shape and scaled to unity gain at DC.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class StandardFilterSpec : IFilterSpec
    {
        public double Alpha { get; set; }

        public double Bandwidth { get; set; }

        public Filter.FilterShapes Shape { get; set; }

        public int TapCount { get; set; }

        public Filter.FilterModes Mode { get; set; }

        public double Delay { get; set; }

        public void GetTimeCoef(double[] coef)
        {
            double[] taps = new double[TapCount];
            double sum = 0;
            for (int i = 0; i < TapCount; i++)
            {
                taps[i] = Tap(i - Delay);
                sum += taps[i];
            }
            int step = Filter.IsComplex(Mode) ? 2 : 1;
            for (int i = 0; i < TapCount && i * step < coef.Length; i++)
            {
                coef[i * step] = sum == 0 ? 0 : taps[i] / sum;
                if (step == 2)
                    coef[i * step + 1] = 0;
            }
        }

        /// <summary>The impulse response of the shape at t taps from the centre.</summary>
        private double Tap(double t)
        {
            double bw = Bandwidth;
            switch (Shape)
            {
                case Filter.FilterShapes.GAUSSIAN:
                    // -3 dB (power) at half the bandwidth: |H(f)| = exp(-f^2 / (2 s^2)), s = bw / (2 sqrt(ln 2)).
                    double s = bw / (2 * Math.Sqrt(Math.Log(2)));
                    return Math.Exp(-2 * Math.PI * Math.PI * s * s * t * t);
                case Filter.FilterShapes.RAISED_COSINE:
                    {
                        double d = 1 - Math.Pow(2 * Alpha * bw * t, 2);
                        return Math.Abs(d) < 1e-12 ? Math.PI / 4 * Sinc(1 / (2 * Alpha)) : Sinc(bw * t) * Math.Cos(Math.PI * Alpha * bw * t) / d;
                    }
                case Filter.FilterShapes.ROOT_RAISED_COSINE:
                    {
                        double x = bw * t;
                        double a = Alpha;
                        if (Math.Abs(x) < 1e-12)
                            return 1 - a + 4 * a / Math.PI;
                        if (a > 0 && Math.Abs(Math.Abs(4 * a * x) - 1) < 1e-12)
                            return a / Math.Sqrt(2) * ((1 + 2 / Math.PI) * Math.Sin(Math.PI / (4 * a)) + (1 - 2 / Math.PI) * Math.Cos(Math.PI / (4 * a)));
                        return (Math.Sin(Math.PI * x * (1 - a)) + 4 * a * x * Math.Cos(Math.PI * x * (1 + a))) / (Math.PI * x * (1 - Math.Pow(4 * a * x, 2)));
                    }
                case Filter.FilterShapes.KAISER:
                    {
                        double half = (TapCount - 1) / 2.0;
                        double r = half == 0 ? 0 : t / half;
                        double w = Math.Abs(r) > 1 ? 0 : Agilent.CommonBaseband.DspLib.Dsp.BesselI0(Alpha * Math.Sqrt(1 - r * r)) / Agilent.CommonBaseband.DspLib.Dsp.BesselI0(Alpha);
                        return Sinc(bw * t) * w;
                    }
                default:
                    // FLAT, RECTANGULAR and the rest: the ideal low-pass of that bandwidth.
                    return Sinc(bw * t);
            }
        }

        private static double Sinc(double x)
        {
            return Math.Abs(x) < 1e-12 ? 1 : Math.Sin(Math.PI * x) / (Math.PI * x);
        }
    }
}
