using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// IF calibration of the wideband DIF behind the 255 MHz analog IF: the wideband calibration
    /// made flat over the 255 MHz bandwidth of that IF.
    /// </summary>
    public class WbAif255Calibration : WbdifCalibration
    {
        private const double sm_FlatBandwidth = 255e6;

        public WbAif255Calibration()
        {
            SetFlatBw(sm_FlatBandwidth);
        }
    }
}
