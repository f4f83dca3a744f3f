// Stand-in for the native I/O wrapper's typed overlapped-I/O context (outside HADS) as
// Agilent.Physics.NativeWrapper names it: the same context as NativeWrapper.OverlapInfo<T>.
namespace Agilent.Physics.NativeWrapper
{
    public class OverlapInfo<T> : global::NativeWrapper.OverlapInfo<T>
    {
    }
}
