// Stand-in for the receiver API's filter description (outside HADS): a FIR filter by its tap
// count, delay (in taps), mode and time-domain coefficients.
namespace Agilent.CommonBaseband.HWControl
{
    public interface IFilterSpec
    {
        double Delay { get; }

        int TapCount { get; }

        Filter.FilterModes Mode { get; }

        /// <summary>Writes the coefficients into coef: one value per tap, or re/im pairs in COMPLEX mode.</summary>
        void GetTimeCoef(double[] coef);
    }
}
