// Stand-in for the receiver API's real-time spectrum measurement mask (outside HADS): one bit per
// real-time engine of the receiver FPGA (the spectrogram ROM, the accumulation RAM, the PvT engine
// and the background histogram), ORed into the active measurements. The generators name the same
// engines otherwise (see the second block); those names are aliases of the first.
using System;

namespace Agilent.CommonBaseband.HWControl.RTSA
{
    [Flags]
    public enum MeasurementType
    {
        None = 0,
        Rom = 0x1,
        Ram = 0x2,
        PowerVsTime = 0x4,
        Histogram = 0x8,

        // The generators' names for the same engines: the spectrum calculation runs in the
        // accumulation RAM (on the fly with auto-swapping, also called tracking), the frequency
        // mask trigger runs on the background histogram, and the PvT engine (ICLK buffers).
        Spectrum = Ram,
        Tracking = Ram,
        FMT = Histogram,
        PvT = PowerVsTime,
        ICLK = PowerVsTime
    }
}
