// Stand-in for the baseband I/Q library's input impedance setting (outside HADS). The library names
// the 50 ohm input both Fifty and Z50 (it is the default, value 0) and the 1 Mohm input both Imp_1M2
// and HighZ; UnNormalized is an input without the 50 ohm normalisation.
namespace Agilent.SAPhysics.BBIQ
{
    public enum InputImpedanceEnum
    {
        Fifty = 0,
        Z50 = Fifty,
        Imp_1M2 = 1,
        HighZ = Imp_1M2,
        UnNormalized = 2
    }
}
