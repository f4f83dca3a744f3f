// Stand-in for the DSP library's wideband-receiver alignment interface (outside HADS): the
// calibrator a receiver is built with.
namespace Agilent.CommonBaseband.DspLib
{
    public interface IFeldsparAlignment
    {
    }
}
