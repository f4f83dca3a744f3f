// Part of the stand-in for the alignment-data library (outside framework, not part of HADS): the
// storage shared by the cal files that hold one value per index, as <Value index="i">v</Value>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public abstract class IndexedCalFile<TValue> : BaseCalFile
    {
        private readonly SortedDictionary<int, TValue> m_Table = new SortedDictionary<int, TValue>();

        /// <summary>The indices in ascending order.</summary>
        public List<int> Indices
        {
            get { lock (this) return new List<int>(m_Table.Keys); }
        }

        public Dictionary<int, TValue> GetTable()
        {
            lock (this) return new Dictionary<int, TValue>(m_Table);
        }

        /// <summary>Replaces the whole table and reports every entry as changed.</summary>
        public void CopyFrom(IDictionary<int, TValue> table)
        {
            lock (this)
            {
                m_Table.Clear();
                foreach (KeyValuePair<int, TValue> entry in table)
                    m_Table[entry.Key] = entry.Value;
            }
            foreach (KeyValuePair<int, TValue> entry in table)
                OnItemChanged(entry.Key, entry.Value);
        }

        protected TValue Lookup(int index)
        {
            TValue value;
            lock (this)
            {
                if (!m_Table.TryGetValue(index, out value))
                    throw new IndexOutOfRangeException(string.Format("{0}: no entry {1}", FileName, index));
            }
            return value;
        }

        /// <summary>Reads an index without throwing when the table lacks it.</summary>
        internal bool TryLookup(int index, out TValue value)
        {
            lock (this)
                return m_Table.TryGetValue(index, out value);
        }

        /// <summary>Stores a value; ItemChanged is raised when notify is set.</summary>
        protected void Store(int index, TValue value, bool notify)
        {
            lock (this)
                m_Table[index] = value;
            if (notify)
                OnItemChanged(index, value);
        }

        protected abstract void OnItemChanged(int index, TValue value);

        public override void DoNotify()
        {
            foreach (KeyValuePair<int, TValue> entry in GetTable())
                OnItemChanged(entry.Key, entry.Value);
        }

        protected override void Reset()
        {
            m_Table.Clear();
        }

        internal override System.Data.DataTable ToDataTable()
        {
            System.Data.DataTable table = new System.Data.DataTable(FileName);
            table.Columns.Add("Index", typeof(int));
            table.Columns.Add("Value", typeof(TValue));
            foreach (KeyValuePair<int, TValue> entry in GetTable())
                table.Rows.Add(entry.Key, entry.Value);
            return table;
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Value"))
                m_Table[(int)e.Attribute("index")] = (TValue)Convert.ChangeType(e.Value.Trim(), typeof(TValue), CultureInfo.InvariantCulture);
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, TValue> entry in m_Table)
                root.Add(new XElement("Value", new XAttribute("index", entry.Key), Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
        }
    }
}
