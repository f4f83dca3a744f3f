namespace HADS.SigAcq
{
    /// <summary>
    /// Book-keeping of one real-time result column: the slices asked for (first slice number and
    /// count), the last slice the hardware has made available, and the number and time of the
    /// first slice of the capture. A result holds one per result type, indexed as ResultType.
    /// </summary>
    public class SliceInfo
    {
        /// <summary>
        /// The columns of the slice table, at the index of the result type they hold; the histogram
        /// and spectrum slices are counted in the columns of their auto-mode results, which the
        /// receiver reads for both modes.
        /// </summary>
        public enum ColumnType
        {
            Histogram = 1,
            Spectrum = 5,
            Spectrogram = 6,
            PowerVsTime = 7
        }

        /// <summary>Number of columns: one per result type.</summary>
        public const int Columns = 8;

        private long m_CurrentSliceNumber;
        private uint m_CurrentNumberOfSlices;

        public long CurrentSliceNumber
        {
            get { return m_CurrentSliceNumber; }
            set { m_CurrentSliceNumber = value; }
        }

        public uint CurrentNumberOfSlices
        {
            get { return m_CurrentNumberOfSlices; }
            set { m_CurrentNumberOfSlices = value; }
        }

        private long m_MaxSliceAvailable;
        private ulong m_FirstSliceTime;
        private long m_FirstSliceNumber;

        /// <summary>Number of the last slice the hardware has made available (0 while none is complete).</summary>
        public long MaxSliceAvailable
        {
            get { return m_MaxSliceAvailable; }
            set { m_MaxSliceAvailable = value; }
        }

        /// <summary>Time of the first slice of the capture, in DateTime ticks.</summary>
        public ulong FirstSliceTime
        {
            get { return m_FirstSliceTime; }
            set { m_FirstSliceTime = value; }
        }

        /// <summary>Number of the first slice of the capture.</summary>
        public long FirstSliceNumber
        {
            get { return m_FirstSliceNumber; }
            set { m_FirstSliceNumber = value; }
        }
    }
}
