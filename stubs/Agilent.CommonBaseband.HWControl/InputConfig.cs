// Stand-in for the receiver API's baseband input configuration (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum InputConfig
    {
        SingleEnded = 0,
        Differential = 1
    }
}
