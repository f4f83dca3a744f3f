// Stand-in for the native I/O wrapper's pinned buffer (outside HADS). The simulated driver works on
// the managed array itself, so nothing is pinned: it keeps the array and the element where the
// transfer starts.
using System;

namespace NativeWrapper
{
    public class SafePinnedObject
    {
        internal readonly Array Target;
        internal readonly int Offset;

        public SafePinnedObject(object obj, int size, int offset)
        {
            Target = obj as Array;
            Offset = offset;
        }

        /// <summary>Byte position of the first element of the transfer.</summary>
        internal int ByteOffset
        {
            get { return Target == null || Target.Length == 0 ? 0 : Offset * (Buffer.ByteLength(Target) / Target.Length); }
        }
    }
}
