// Stand-in for the receiver API's EMI detector modes (outside HADS): the detector one of the EMC
// block's detectors runs (quasi-peak, minimum, peak, average, and the CISPR peak and the two
// CISPR quasi-peak/average variants).
namespace Agilent.CommonBaseband.HWControl.EMC
{
    public enum EMIDetectorModeType
    {
        QPeak,
        Min,
        Peak,
        Average,
        PeakAB,
        QPeakA,
        QPeakB
    }
}
