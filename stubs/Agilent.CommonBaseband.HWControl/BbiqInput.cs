// Stand-in for the receiver API's baseband I/Q input connectors (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum BbiqInput
    {
        I = 0,
        IBar = 1,
        Q = 2,
        QBar = 3
    }
}
