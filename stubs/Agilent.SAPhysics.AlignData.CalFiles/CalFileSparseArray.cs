// Stand-in for the alignment-data library's sparse array of a large cal file (outside framework,
// not part of HADS): values are read from the file on first use and kept; an index the file lacks
// reads 0. The file's ItemChanged notices update what is kept.
using System.Collections.Generic;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileSparseArray : CalFileBasicArray
    {
        private readonly Dictionary<int, double> m_Cache = new Dictionary<int, double>();

        public CalFileSparseArray(BasicCalFile calFile)
            : base(calFile)
        {
            if (calFile != null)
                calFile.ItemChanged += OnItemChanged;
        }

        public override double GetValue(int index)
        {
            lock (m_Cache)
            {
                double value;
                if (!m_Cache.TryGetValue(index, out value))
                {
                    value = Read(index);
                    m_Cache[index] = value;
                }
                return value;
            }
        }

        /// <summary>Reads the given indices now, so later reads do not go to the file.</summary>
        public void PreCache(Dictionary<int, double> indices)
        {
            lock (m_Cache)
                foreach (int index in indices.Keys)
                    m_Cache[index] = Read(index);
        }

        public override void DisconnectCalFile()
        {
            if (m_CalFile != null)
                m_CalFile.ItemChanged -= OnItemChanged;
            base.DisconnectCalFile();
            lock (m_Cache)
                m_Cache.Clear();
        }

        private double Read(int index)
        {
            double value;
            return m_CalFile.TryLookup(index, out value) ? value : 0.0;
        }

        private void OnItemChanged(object sender, CalFileChangedEventArgs e)
        {
            lock (m_Cache)
                m_Cache[e.Index] = e.Value;
        }
    }
}
