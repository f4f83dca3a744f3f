// Stand-in for the receiver API's channel sync modes (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum SyncModes
    {
        PairedSync,
        Cal,
        ChannelHwSync
    }
}
