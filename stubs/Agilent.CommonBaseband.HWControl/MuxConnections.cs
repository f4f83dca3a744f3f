// Stand-in for the receiver API's data mux connections (outside HADS): where the wideband data
// goes and which Feldspar output feeds the auxiliary path.
namespace Agilent.CommonBaseband.HWControl
{
    public enum MuxConnections
    {
        None,
        WidebandToFlash,
        WidebandToRtsa,
        DebugAdc0Port0Converted,
        FeldSparA,
        FeldsparB,
        FromFeldA,
        FromFeldB
    }
}
