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

        /// <summary>
        /// Records the slice as the first slice of a trace in the buffer. The receivers of a dual
        /// capture record theirs from parallel reads, so the record is taken under a lock.
        /// </summary>
        public void SetAsFirstSlice(SliceType type, ulong sliceNumber)
        {
            lock (m_FirstSlices)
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

        private readonly Dictionary<SliceType, SortedDictionary<ulong, ulong>> m_Times = new Dictionary<SliceType, SortedDictionary<ulong, ulong>>();
        private bool m_SpectrogramTimes;
        private bool m_PvTTimes;

        /// <summary>Which buffers are timed in the running capture: the spectrogram and the PvT buffer.</summary>
        public void SetMode(bool spectrogram, bool pvt)
        {
            m_SpectrogramTimes = spectrogram;
            m_PvTTimes = pvt;
        }

        /// <summary>Records the time (DateTime ticks) of a slice of the buffer.</summary>
        public void SetSliceTime(SliceType type, ulong sliceNumber, ulong time)
        {
            Times(type)[sliceNumber] = time;
        }

        /// <summary>Forgets the times of count slices of the buffer from the first one on.</summary>
        public void ClearTimes(SliceType type, ulong firstSlice, uint count)
        {
            SortedDictionary<ulong, ulong> times = Times(type);
            List<ulong> stale = new List<ulong>();
            foreach (ulong slice in times.Keys)
            {
                if (slice >= firstSlice && slice - firstSlice < count)
                    stale.Add(slice);
            }
            foreach (ulong slice in stale)
                times.Remove(slice);
        }

        private SortedDictionary<ulong, ulong> Times(SliceType type)
        {
            SortedDictionary<ulong, ulong> times;
            if (!m_Times.TryGetValue(type, out times))
            {
                times = new SortedDictionary<ulong, ulong>();
                m_Times[type] = times;
            }
            return times;
        }
    }
}
