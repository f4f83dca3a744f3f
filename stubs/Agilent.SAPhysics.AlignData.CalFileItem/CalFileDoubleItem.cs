// Stand-in for the alignment-data library's single-value view of a cal file (outside framework,
// not part of HADS): one entry (index) of a table of doubles, read from the shared table each time
// so that later edits of the file are seen.
using System;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace Agilent.SAPhysics.AlignData.CalFileItem
{
    public class CalFileDoubleItem
    {
        private readonly string m_CalFileName;
        private readonly int m_Index;
        private readonly bool m_Required;

        /// <summary>
        /// A required item throws when its file or entry is missing; any other reads 0 then.
        /// </summary>
        public CalFileDoubleItem(string calFileName, int index, bool required)
        {
            m_CalFileName = calFileName;
            m_Index = index;
            m_Required = required;
        }

        public double Value
        {
            get
            {
                BasicCalFile file = AlignDataFactory.Instance.GetCalFile(m_CalFileName) as BasicCalFile;
                double value;
                if (file != null && file.TryLookup(m_Index, out value))
                    return value;
                if (m_Required)
                    throw new InvalidOperationException(string.Format("{0}: no entry {1}", m_CalFileName, m_Index));
                return 0.0;
            }
        }
    }
}
