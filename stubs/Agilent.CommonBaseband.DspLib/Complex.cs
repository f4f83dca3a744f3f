// Stand-in for the DSP library's complex number (outside framework, not part of HADS): a value type
// with public re/im parts, magnitude and the arithmetic the callers use. A new array holds zeros.
using System;

namespace Agilent.CommonBaseband.DspLib
{
    public struct Complex
    {
        public double re;
        public double im;

        public Complex(double re, double im)
        {
            this.re = re;
            this.im = im;
        }

        public double Mag()
        {
            return Math.Sqrt(re * re + im * im);
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.re + b.re, a.im + b.im);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.re - b.re, a.im - b.im);
        }

        public static Complex operator *(double k, Complex a)
        {
            return new Complex(k * a.re, k * a.im);
        }

        public static Complex operator *(Complex a, double k)
        {
            return new Complex(k * a.re, k * a.im);
        }

        public static Complex operator /(Complex a, double k)
        {
            return new Complex(a.re / k, a.im / k);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.re * b.re - a.im * b.im, a.re * b.im + a.im * b.re);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.re * b.re + b.im * b.im;
            return new Complex((a.re * b.re + a.im * b.im) / d, (a.im * b.re - a.re * b.im) / d);
        }

        public Complex Conj()
        {
            return new Complex(re, -im);
        }
    }
}
