// Stand-in for the baseband I/Q library's input impedance setting (outside HADS).
namespace Agilent.SAPhysics.BBIQ
{
    public enum InputImpedanceEnum
    {
        Fifty,
        Z50,
        Imp_1M2,
        HighZ,
        UnNormalized
    }
}
