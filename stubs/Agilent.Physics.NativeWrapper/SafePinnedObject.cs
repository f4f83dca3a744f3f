// Stand-in for the native I/O wrapper's pinned buffer (outside HADS), in the namespace the DMA
// driver imports. The simulated driver works on the managed object itself, so nothing is pinned:
// it keeps the object (an array, or a value such as an interrupt mask) and the element where the
// transfer starts.
namespace Agilent.Physics.NativeWrapper
{
    public class SafePinnedObject
    {
        internal readonly object Target;
        internal readonly int Size;
        internal readonly int Offset;

        public SafePinnedObject(object obj, int size, int offset)
        {
            Target = obj;
            Size = size;
            Offset = offset;
        }
    }
}
