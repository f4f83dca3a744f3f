// Stand-in for the alignment-data library's array view of a cal file (outside framework, not part
// of HADS): reads the values of a BasicCalFile by index, until DisconnectCalFile lets it go.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileBasicArray
    {
        protected BasicCalFile m_CalFile;

        public CalFileBasicArray(BasicCalFile calFile)
        {
            m_CalFile = calFile;
        }

        /// <summary>The cal file behind the array; null once disconnected.</summary>
        public BaseCalFile CalFile
        {
            get { return m_CalFile; }
        }

        public double this[int index]
        {
            get { return GetValue(index); }
        }

        public virtual double GetValue(int index)
        {
            return m_CalFile.GetValue(index);
        }

        public virtual void DisconnectCalFile()
        {
            m_CalFile = null;
        }
    }
}
