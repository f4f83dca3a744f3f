// Stand-in for the DSP library's wideband-receiver alignment interface (outside HADS): the
// calibrator a receiver is built with, whose correction filter can be switched on and off.
namespace Agilent.CommonBaseband.DspLib
{
    public interface IFeldsparAlignment
    {
        bool CorrectionEnabled { get; set; }
    }
}
