// Stand-in for the receiver API's real-time spectrum measurement mask (outside HADS): one bit per
// real-time engine of the receiver FPGA (the spectrogram ROM, the accumulation RAM, the PvT engine
// and the background histogram), ORed into the active measurements.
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
        Histogram = 0x8
    }
}
