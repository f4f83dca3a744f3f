// Stand-in for the receiver API's step-calibration result (outside HADS): the correction filter
// coefficients (or, for a raw run, the crosstalk of the first channel), the measured step magnitude,
// the filter delay in taps and the auxiliary data (the crosstalk of the second channel).
namespace Agilent.CommonBaseband.HWControl
{
    public class StepCalResult
    {
        public double[] Coefficients { get; set; }

        public double StepMagnitude { get; set; }

        public double Delay { get; set; }

        public double[] AuxData { get; set; }
    }
}
