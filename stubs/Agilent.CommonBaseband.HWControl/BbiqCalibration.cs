// Stand-in for the receiver API's baseband I/Q calibration (outside HADS), as a plain simulated
// device: it keeps the calibrator output period (in sample-clock ticks; 0 turns the calibrator
// off) that the receiver's Apply sends to the hardware.
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class BbiqCalibration : IFeldsparAlignment
    {
        public uint CalOutPeriod { get; set; }
    }
}
