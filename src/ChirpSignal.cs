using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Correction filter worked out by the chirp calibration for one IF state; the chirp-cal
    /// compensator hands it on to the receiver as it gets it.
    /// </summary>
    public class ChirpSignal : StepCalComplexResult
    {
        public ChirpSignal(Complex[] coefficients, double stepMagnitude, double delay)
            : base(coefficients, stepMagnitude, delay)
        {
        }
    }
}
