// Stand-in for the native set of source synthesizer (Presto) latches (outside HADS): handed to the
// source hardware components with each new sweep; no member of it is used.
namespace HADS
{
    public class CRFSPrestoLatchSet
    {
    }
}
