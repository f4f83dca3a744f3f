// Stand-in for the receiver API's channel numbers (outside HADS): the index of the broadband channel
// and of the second (Fi) channel in a receiver's channel list.
namespace Agilent.CommonBaseband.HWControl
{
    public static class Channels
    {
        public const int BroadBand = 0;
        public const int Fi = 1;
    }
}
