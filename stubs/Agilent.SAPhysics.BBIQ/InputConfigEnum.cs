// Stand-in for the baseband I/Q library's input configuration (outside HADS): each I/Q input is
// driven single-ended or differentially.
namespace Agilent.SAPhysics.BBIQ
{
    public enum InputConfigEnum
    {
        SingleEnded,
        Differential
    }
}
