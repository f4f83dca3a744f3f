// Stand-in for the baseband I/Q library's probe coupling (outside HADS): the probe's own default, or
// AC or DC coupled.
namespace Agilent.SAPhysics.BBIQ
{
    public enum ProbeCouplingEnum
    {
        Default_Coupling,
        AC_Coupling,
        DC_Coupling
    }
}
