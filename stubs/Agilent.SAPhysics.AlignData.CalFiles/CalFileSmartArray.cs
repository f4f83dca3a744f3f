// Stand-in for the alignment-data library's array view that tolerates a missing cal file (outside
// framework, not part of HADS): reads the values of a BasicCalFile by index and lists the indices
// the file holds, none when there is no file.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileSmartArray : CalFileBasicArray
    {
        public CalFileSmartArray(BasicCalFile calFile)
            : base(calFile)
        {
        }

        /// <summary>The indices of the file in ascending order; empty without a file.</summary>
        public int[] indices
        {
            get { return m_CalFile == null ? new int[0] : m_CalFile.Indices.ToArray(); }
        }
    }
}
