// Stand-in for the native driver's constants (outside HADS) as Agilent.Physics.NativeWrapper
// names them: the same constants as Agilent.Physics.RawHardware.NativeDefinitions.
namespace Agilent.Physics.NativeWrapper
{
    public class NativeDefinitions : Agilent.Physics.RawHardware.NativeDefinitions
    {
    }
}
