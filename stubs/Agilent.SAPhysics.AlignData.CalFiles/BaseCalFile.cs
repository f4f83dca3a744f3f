// Stand-in for the alignment-data library's cal file base (outside framework, not part of HADS):
// a table loaded from an XML file, written back by Update.
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class BaseCalFile
    {
        private string m_Path;

        public string FileName { get; private set; }

        internal void Open(string name, string path, XElement root)
        {
            FileName = name;
            m_Path = path;
            Load(root);
        }

        protected virtual void Load(XElement root)
        {
        }

        protected virtual void Save(XElement root)
        {
        }

        /// <summary>Writes the table back to its file.</summary>
        public void Update()
        {
            XElement root = new XElement("CalFile", new XAttribute("type", GetType().Name));
            lock (this)
                Save(root);
            root.Save(m_Path);
        }
    }
}
