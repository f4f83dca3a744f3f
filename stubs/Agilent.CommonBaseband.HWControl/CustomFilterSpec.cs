// Stand-in for the receiver API's custom filter (outside HADS): a FIR filter given by its own
// coefficients.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class CustomFilterSpec : IFilterSpec
    {
        public CustomFilterSpec()
        {
            Mode = Filter.FilterModes.REAL;
        }

        public int TapCount { get; set; }

        public double Delay { get; set; }

        public Filter.FilterModes Mode { get; set; }

        /// <summary>One value per tap, or re/im pairs in COMPLEX mode; may be longer than needed.</summary>
        public double[] Coef { get; set; }

        public void GetTimeCoef(double[] coef)
        {
            if (Coef != null)
                Array.Copy(Coef, coef, Math.Min(Math.Min(Filter.CoefCount(this), Coef.Length), coef.Length));
        }
    }
}
