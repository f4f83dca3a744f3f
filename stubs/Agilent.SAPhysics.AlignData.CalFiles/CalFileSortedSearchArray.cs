// Stand-in for the alignment-data library's searchable axis array (outside framework, not part of
// HADS): a CalFileArray of ascending values (e.g. frequencies in kHz) that turns a value into a
// fractional index for interpolating a table that shares the axis.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileSortedSearchArray : CalFileArray
    {
        private int m_MaxSortSize;

        public CalFileSortedSearchArray(BasicCalFile calFile, int size)
            : base(calFile, size)
        {
        }

        /// <summary>
        /// Length of the ascending run at the start of the array, the part that is searched (unused
        /// trailing entries end it).
        /// </summary>
        public int MaxSortSize
        {
            get { lock (m_Values) return m_MaxSortSize; }
        }

        /// <summary>
        /// Fractional index of value: i + (value - v[i]) / (v[i+1] - v[i]) for v[i] &lt;= value &lt;
        /// v[i+1]; 0 below the first entry, the last searched index above the last one.
        /// </summary>
        public double BinarySearchNearestIndex(double value)
        {
            lock (m_Values)
            {
                int count = m_MaxSortSize;
                if (count == 0 || value <= m_Values[0])
                    return 0.0;
                if (value >= m_Values[count - 1])
                    return count - 1;
                int low = 0, high = count - 1;
                while (high - low > 1)
                {
                    int mid = (low + high) / 2;
                    if (m_Values[mid] <= value)
                        low = mid;
                    else
                        high = mid;
                }
                return low + (value - m_Values[low]) / (m_Values[high] - m_Values[low]);
            }
        }

        protected override void Reload()
        {
            lock (m_Values)
            {
                int count = m_Values.Length > 0 ? 1 : 0;
                while (count < m_Values.Length && m_Values[count] > m_Values[count - 1])
                    count++;
                m_MaxSortSize = count;
            }
        }
    }
}
