// Stand-in for the framework's table of physical constants (outside framework, not part of HADS).
// src/ names it only in a using alias and reads none of its constants.
namespace Agilent.Physics
{
    public static class PhysConstants
    {
    }
}
