// Stand-in for the receiver API's raw step-calibration result (outside HADS): the measured complex
// frequency response of the IF path to the calibration step, bins in FFT order.
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class RawStepResult
    {
        public RawStepResult(Complex[] stepData)
        {
            StepData = stepData;
        }

        public Complex[] StepData { get; private set; }
    }
}
