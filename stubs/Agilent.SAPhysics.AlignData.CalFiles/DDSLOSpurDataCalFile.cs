// Stand-in for the alignment-data library's DDS spur table (outside framework, not part of HADS):
// one spur per index,
//   <CalFile type="DDSLOSpurDataCalFile">
//     <Row index="0" SpurLoLimitDdsFreq="1.2e9" SpurHiLimitDdsFreq="1.21e9" SpurDdsHarm="3"
//          SpurClkHarm="2" AvoidXOnly="1"/> ...
//   </CalFile>
// A field left out of a row reads 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DDSLOSpurDataCalFile : IndexedCalFile<DDSStandardSpurDataCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, DDSLOSpurDataChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public DDSStandardSpurDataCalRow this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        protected override void OnItemChanged(int index, DDSStandardSpurDataCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new DDSLOSpurDataChangedEventArgs(index, value));
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Row"))
            {
                DDSStandardSpurDataCalRow row = new DDSStandardSpurDataCalRow();
                foreach (FieldInfo f in typeof(DDSStandardSpurDataCalRow).GetFields())
                {
                    XAttribute a = e.Attribute(f.Name);
                    if (a != null)
                        f.SetValue(row, Convert.ChangeType(a.Value, f.FieldType, CultureInfo.InvariantCulture));
                }
                Store((int)e.Attribute("index"), row, false);
            }
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, DDSStandardSpurDataCalRow> entry in GetTable())
            {
                XElement e = new XElement("Row", new XAttribute("index", entry.Key));
                foreach (FieldInfo f in typeof(DDSStandardSpurDataCalRow).GetFields())
                    e.Add(new XAttribute(f.Name, Convert.ToString(f.GetValue(entry.Value), CultureInfo.InvariantCulture)));
                root.Add(e);
            }
        }
    }
}
