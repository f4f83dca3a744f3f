using Agilent.CommonBaseband.HWControl;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// IF calibration of the 40 MHz digital IF, made by its receiver. The IF path it calibrates
    /// (wideband, narrowband, low band or the 10/25 MHz demodulation paths) is set before each
    /// step calibration and kept. NeedApply holds what the receiver must send again at its next
    /// Apply after a change (the spectrum settings, or only the correction filter taps).
    /// </summary>
    public class Dif40Calibration : IFCalibration
    {
        public enum Paths
        {
            Wideband,
            Narrowband,
            LowBand,
            Dif10MHz,
            Dif25MHz
        }

        public Paths Path { get; set; }

        public CalApplyMask NeedApply { get; set; }
    }
}
