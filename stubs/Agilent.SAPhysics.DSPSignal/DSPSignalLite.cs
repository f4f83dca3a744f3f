// Stand-in for the DSP signal library's light signal type (outside HADS); the tracking generator
// names it in a using alias only.
namespace Agilent.SAPhysics.DSPSignal
{
    public class DSPSignalLite
    {
    }
}
