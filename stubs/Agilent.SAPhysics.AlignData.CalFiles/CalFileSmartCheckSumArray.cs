// Stand-in for the alignment-data library's view of a checksum table (outside framework, not part
// of HADS): GetValue gives the row of a cal file number, a row with RowFound false when there is
// none.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileSmartCheckSumArray
    {
        private CheckSumCalFile m_CalFile;

        public CalFileSmartCheckSumArray(CheckSumCalFile calFile)
        {
            m_CalFile = calFile;
        }

        /// <summary>The table behind the view; null once disconnected.</summary>
        public BaseCalFile CalFile
        {
            get { return m_CalFile; }
        }

        public CheckSumCalFile.CalRow GetValue(int fileNumber)
        {
            return m_CalFile.GetRow(fileNumber);
        }

        public void DisconnectCalFile()
        {
            m_CalFile = null;
        }
    }
}
