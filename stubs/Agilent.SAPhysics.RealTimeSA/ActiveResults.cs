// Stand-in for the real-time SA results a measurement asks for (outside HADS): one flag per result,
// so a request ORs them; PvT stands for every power-versus-time result.
using System;

namespace Agilent.SAPhysics.RealTimeSA
{
    [Flags]
    public enum ActiveResults
    {
        Spectrogram = 0x1,
        Histogram = 0x2,
        Spectrum = 0x4,
        PowerVsTime = 0x8,
        PvTMinMax = 0x10,
        RawPowerVsTime = 0x20,
        QuickMeasure = 0x40,
        SpectrumAmplitude = 0x80,
        PvT = PowerVsTime | PvTMinMax | RawPowerVsTime
    }
}
