// Stand-in for the alignment-data library's cal file base (outside framework, not part of HADS):
// a table loaded from an XML file, written back by Update.
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class BaseCalFile
    {
        private string m_Path;

        public string FileName { get; private set; }

        /// <summary>
        /// Number the file goes by in the hardware objects' ReadCalFile/WriteCalFile: its entry in
        /// AlignData/CalFileMap.xml, -1 when the map does not name it.
        /// </summary>
        public int FileNumber
        {
            get
            {
                foreach (System.Collections.DictionaryEntry e in AlignDataFactory.Instance.CalFileMap)
                    if ((string)e.Value == FileName)
                        return (int)e.Key;
                return -1;
            }
        }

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

        /// <summary>Reads the table again from its file, dropping changes not written back.</summary>
        public void Refresh()
        {
            XElement root = XDocument.Load(m_Path).Root;
            lock (this)
            {
                Reset();
                Load(root);
            }
        }

        /// <summary>Raises the change notice for every entry of the table.</summary>
        public virtual void DoNotify()
        {
        }

        /// <summary>Empties the table before it is read again.</summary>
        protected virtual void Reset()
        {
        }

        /// <summary>The table as a DataTable named after the file, Index and Value columns; null for a kind without one.</summary>
        internal virtual System.Data.DataTable ToDataTable()
        {
            return null;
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
