// Stand-in for the receiver API's receiver options (outside HADS): AdcDirect bypasses the input
// filter and the DSP so the channel gets the raw ADC samples; AdcTestMode hands the wideband
// receiver's raw ADC words (with their over-range flags) to the broadband channel.
// AdcDirectCapture is the digital IF receiver's name for AdcDirect.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    [Flags]
    public enum ReceiverOptions
    {
        None = 0,
        AdcDirect = 1,
        AdcTestMode = 2,
        AdcDirectCapture = AdcDirect
    }
}
