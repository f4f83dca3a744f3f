// Stand-in for the alignment-data library's table of strings keyed by string (outside framework,
// not part of HADS), e.g. a board header mapped to the checksum of its data:
//   <CalFile type="StringCalFile"> <Value index="header">checksum</Value> </CalFile>
// Entries keep the order they were added in.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class StringCalFile : BaseCalFile
    {
        private readonly List<KeyValuePair<string, string>> m_Table = new List<KeyValuePair<string, string>>();

        /// <summary>The keys in the order they were added.</summary>
        public List<string> Indices
        {
            get
            {
                lock (this)
                {
                    List<string> keys = new List<string>();
                    foreach (KeyValuePair<string, string> entry in m_Table)
                        keys.Add(entry.Key);
                    return keys;
                }
            }
        }

        /// <summary>Reading a key that is not in the table throws; setting one adds or replaces it.</summary>
        public string this[string index]
        {
            get
            {
                lock (this)
                {
                    int i = Find(index);
                    if (i < 0)
                        throw new KeyNotFoundException(FileName + ": no entry " + index);
                    return m_Table[i].Value;
                }
            }
            set { SetValue(index, value, true); }
        }

        public void SetValue(string index, string value, bool notify)
        {
            lock (this)
            {
                int i = Find(index);
                if (i < 0)
                    m_Table.Add(new KeyValuePair<string, string>(index, value));
                else
                    m_Table[i] = new KeyValuePair<string, string>(index, value);
            }
        }

        public Dictionary<string, string> GetTable()
        {
            lock (this)
            {
                Dictionary<string, string> table = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> entry in m_Table)
                    table[entry.Key] = entry.Value;
                return table;
            }
        }

        /// <summary>Replaces the whole table.</summary>
        public void CopyFrom(IDictionary<string, string> table)
        {
            lock (this)
            {
                m_Table.Clear();
                foreach (KeyValuePair<string, string> entry in table)
                    m_Table.Add(entry);
            }
        }

        private int Find(string index)
        {
            for (int i = 0; i < m_Table.Count; i++)
                if (m_Table[i].Key == index)
                    return i;
            return -1;
        }

        protected override void Reset()
        {
            m_Table.Clear();
        }

        internal override System.Data.DataTable ToDataTable()
        {
            System.Data.DataTable table = new System.Data.DataTable(FileName);
            table.Columns.Add("Index", typeof(string));
            table.Columns.Add("Value", typeof(string));
            foreach (KeyValuePair<string, string> entry in GetTable())
                table.Rows.Add(entry.Key, entry.Value);
            return table;
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Value"))
                m_Table.Add(new KeyValuePair<string, string>((string)e.Attribute("index"), e.Value));
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<string, string> entry in m_Table)
                root.Add(new XElement("Value", new XAttribute("index", entry.Key), entry.Value));
        }
    }
}
