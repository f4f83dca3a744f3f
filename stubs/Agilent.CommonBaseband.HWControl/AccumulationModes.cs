// Stand-in for the receiver API's channel accumulation modes (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum AccumulationModes
    {
        Off,
        RAM,
        Histogram
    }
}
