// Stand-in for the DSP vector library's transform direction (outside HADS).
namespace Agilent.SA.BackusDsp
{
    public enum DirectionType
    {
        eForward,
        eInverse,
        Forward = eForward,
        Inverse = eInverse
    }
}
