// Stand-in for the receiver API's trigger slopes (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum TriggerSlopes
    {
        Rise,
        Fall
    }
}
