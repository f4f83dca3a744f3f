// Stand-in for the receiver API's EMC engine states (outside HADS): idle, set up for a sweep step
// of the monitor spectrum, and idle after a time-domain scan.
namespace Agilent.CommonBaseband.HWControl.EMC
{
    public enum EMCState
    {
        Idle,
        SWPSetup,
        TDG_IDLE
    }
}
