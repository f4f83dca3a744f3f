// Stand-in for the native driver's constants (outside HADS) as code inside namespace HADS names them
// unqualified (NativeDefinitions.X): the same constants as Agilent.Physics.RawHardware.NativeDefinitions.
namespace HADS
{
    public class NativeDefinitions : Agilent.Physics.RawHardware.NativeDefinitions
    {
    }
}
