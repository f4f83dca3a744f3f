namespace HADS
{
    /// <summary>
    /// LO filter on the front end: one of several LO filters, chosen per sweep segment by the
    /// segment's stop frequency against the filters' upper limits (FilterBreaksInHz, rising). A
    /// frequency above the last break takes the last filter. The filter code is its index.
    /// </summary>
    public class LOFilterOnFrontEnd : LogicalMeasHW
    {
        public ManagedLatch LOFilterSelectLatch;
        public double[] FilterBreaksInHz = new double[0];

        private int[] m_SegmentFilter = new int[0];
        private int m_CurrentSegIndex;

        /// <summary>The index of the segment whose filter was routed last.</summary>
        public int CurrentSegIndex
        {
            get { return m_CurrentSegIndex; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            LOFilterSelectLatch.Bind(hwMgr);
        }

        /// <summary>Works out the filter of the segment and routes it.</summary>
        public void SetupLOFilterRoute(SweepSegmentInfo segment)
        {
            int filter = 0;
            while (filter < FilterBreaksInHz.Length - 1 && segment.StopFreq > FilterBreaksInHz[filter])
            {
                filter++;
            }
            if (segment.Index >= m_SegmentFilter.Length)
            {
                System.Array.Resize(ref m_SegmentFilter, segment.Index + 1);
            }
            m_SegmentFilter[segment.Index] = filter;
            RouteLOFilter(segment.Index);
        }

        /// <summary>Routes the filter of a segment; a segment never set up takes filter 0.</summary>
        public void RouteLOFilter(int segIndex)
        {
            int filter = (segIndex >= 0 && segIndex < m_SegmentFilter.Length) ? m_SegmentFilter[segIndex] : 0;
            LOFilterSelectLatch.Set((uint)filter);
            m_CurrentSegIndex = segIndex;
        }
    }
}
