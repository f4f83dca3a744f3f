// Stand-in for the DSP signal library's element type of a data buffer (outside HADS). The library
// spells the same type several ways (Double/Doubles, Single/Float/Floats).
namespace Agilent.SAPhysics.DSPSignal
{
    public enum DataType
    {
        Double = 0,
        Doubles = Double,
        Single = 1,
        Float = Single,
        Floats = Single,
        Int32 = 2
    }
}
