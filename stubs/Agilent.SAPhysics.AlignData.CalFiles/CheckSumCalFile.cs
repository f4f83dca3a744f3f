// Stand-in for the alignment-data library's checksum table (outside framework, not part of HADS):
// one row per cal file number, holding the serial number of the unit the data came from and the
// checksum of that data:
//   <CalFile type="CheckSumCalFile"> <Row index="5010" SerialNumber="US123" CheckSum="01-02" /> </CalFile>
using System.Collections.Generic;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CheckSumCalFile : BaseCalFile
    {
        private readonly SortedDictionary<int, CalRow> m_Rows = new SortedDictionary<int, CalRow>();

        public class CalRow
        {
            public bool RowFound { get; set; }
            public string SerialNumber { get; set; }
            public string CheckSum { get; set; }

            internal CalRow Copy()
            {
                return (CalRow)MemberwiseClone();
            }
        }

        /// <summary>A copy of the row of index; RowFound is false when the table has none.</summary>
        internal CalRow GetRow(int index)
        {
            lock (this)
            {
                CalRow row;
                return m_Rows.TryGetValue(index, out row) ? row.Copy() : new CalRow();
            }
        }

        /// <summary>Stores a copy of row under index; the stored row is found from then on.</summary>
        public void SetRow(int index, CalRow row, bool notify)
        {
            CalRow stored = row.Copy();
            stored.RowFound = true;
            lock (this)
                m_Rows[index] = stored;
        }

        protected override void Reset()
        {
            m_Rows.Clear();
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Row"))
                m_Rows[(int)e.Attribute("index")] = new CalRow
                {
                    RowFound = true,
                    SerialNumber = (string)e.Attribute("SerialNumber") ?? "",
                    CheckSum = (string)e.Attribute("CheckSum") ?? ""
                };
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, CalRow> row in m_Rows)
                root.Add(new XElement("Row", new XAttribute("index", row.Key),
                    new XAttribute("SerialNumber", row.Value.SerialNumber ?? ""), new XAttribute("CheckSum", row.Value.CheckSum ?? "")));
        }
    }
}
