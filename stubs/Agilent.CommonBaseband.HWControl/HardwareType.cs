// Stand-in for the receiver API's receiver hardware families (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public enum HardwareType
    {
        Feldspar,
        DocsisInitialFixed40,
        B1500,
        QUASAR
    }
}
