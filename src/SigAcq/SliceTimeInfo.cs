using System.Collections.Generic;

namespace HADS.SigAcq
{
    /// <summary>
    /// Times of the real-time slices of a capture, kept apart for the spectrogram and the PvT
    /// buffers, and which slices start a trace.
    /// </summary>
    public class SliceTimeInfo
    {
        /// <summary>
        /// The buffer a slice belongs to.
        /// </summary>
        public enum SliceType
        {
            Spectrogram,
            PvT
        }

        private readonly Dictionary<SliceType, HashSet<ulong>> m_FirstSlices = new Dictionary<SliceType, HashSet<ulong>>();

        /// <summary>Records the slice as the first slice of a trace in the buffer.</summary>
        public void SetAsFirstSlice(SliceType type, ulong sliceNumber)
        {
            HashSet<ulong> slices;
            if (!m_FirstSlices.TryGetValue(type, out slices))
            {
                slices = new HashSet<ulong>();
                m_FirstSlices[type] = slices;
            }
            slices.Add(sliceNumber);
        }
    }
}
