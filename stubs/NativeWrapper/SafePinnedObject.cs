// Stand-in for the native I/O wrapper's pinned buffer (outside HADS). The simulated driver works on
// the managed array itself, so nothing is pinned: it keeps the array and the element where the
// transfer starts (or the single value it was given).
using System;

namespace NativeWrapper
{
    public class SafePinnedObject
    {
        internal readonly Array Target;
        internal readonly int Offset;
        /// <summary>The object itself, also when it is a single value rather than an array.</summary>
        internal readonly object Value;

        public SafePinnedObject(object obj, int size, int offset)
        {
            Target = obj as Array;
            Offset = offset;
            Value = obj;
        }

        /// <summary>Byte position of the first element of the transfer.</summary>
        internal int ByteOffset
        {
            get { return Target == null || Target.Length == 0 ? 0 : Offset * (Buffer.ByteLength(Target) / Target.Length); }
        }
    }
}
