// Stand-in for the framework's custom-construction record (outside HADS): for one board found by the
// host, the board index, the suffix of its latches and the suffix its logical objects get.
namespace Agilent.Physics
{
    public struct CustomConstructionInfo
    {
        public int BoardIndex;
        public string LatchSuffix;
        public string LHWOSuffix;
    }
}
