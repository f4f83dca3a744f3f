// Stand-in for the alignment-data library's table of doubles keyed by name (outside framework, not
// part of HADS): <CalFile type="StringIndexedCalFile"> <Value index="LowBandNominal">25</Value> </CalFile>
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class StringIndexedCalFile : BaseCalFile
    {
        private readonly SortedDictionary<string, double> m_Table = new SortedDictionary<string, double>(System.StringComparer.Ordinal);

        public delegate void ItemChangedEventHandler(object sender, StringIndexedCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Raises the change notice for every entry, in the order of the names.</summary>
        public override void DoNotify()
        {
            List<KeyValuePair<string, double>> entries;
            lock (this)
                entries = new List<KeyValuePair<string, double>>(m_Table);
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                foreach (KeyValuePair<string, double> entry in entries)
                    handler(this, new StringIndexedCalFileChangedEventArgs(entry.Key, entry.Value));
        }

        protected override void Reset()
        {
            m_Table.Clear();
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Value"))
                m_Table[(string)e.Attribute("index")] = double.Parse(e.Value.Trim(), CultureInfo.InvariantCulture);
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<string, double> entry in m_Table)
                root.Add(new XElement("Value", new XAttribute("index", entry.Key), entry.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
