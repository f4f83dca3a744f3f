// Stand-in for the baseband I/Q library's calibrator output selection (outside HADS).
namespace Agilent.SAPhysics.BBIQ
{
    public enum CalOutputEnum
    {
        Off,
        None,
        AmplitudeReference50MHz,
        ResponseReference30MHz,
        ResponseReference26500MHz,
        DCReference
    }
}
