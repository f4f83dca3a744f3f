// Stand-in for the DSP library's transform direction (outside framework, not part of HADS).
namespace Agilent.SA.BackusDsp
{
    public enum DirectionType
    {
        Forward,
        Inverse,
        eForward = Forward,
        eInverse = Inverse,
    }
}
