// Stand-in for the alignment-data library's synthesizer internal-factors table (outside framework,
// not part of HADS): one row per LO band,
//   <CalFile type="SynthCalFile">
//     <Row index="0" LOHarmonic="1" VCOHarmonic="1" LOBand="0" RFBand="1"/> ...
//   </CalFile>
// (optional fields VCOBand, MaximumSweepRateSLN, MaximumSweepRateSLW).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class SynthCalFile : IndexedCalFile<SynthCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, SynthCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        /// <summary>Reading an index that is not in the table throws; setting one raises ItemChanged.</summary>
        public SynthCalRow this[int index]
        {
            get { return Lookup(index); }
            set { Store(index, value, true); }
        }

        protected override void OnItemChanged(int index, SynthCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new SynthCalFileChangedEventArgs(index, value));
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Row"))
            {
                SynthCalRow row = new SynthCalRow();
                foreach (FieldInfo f in typeof(SynthCalRow).GetFields())
                {
                    XAttribute a = e.Attribute(f.Name);
                    if (a != null)
                        f.SetValue(row, Convert.ChangeType(a.Value, Nullable.GetUnderlyingType(f.FieldType), CultureInfo.InvariantCulture));
                }
                Store((int)e.Attribute("index"), row, false);
            }
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, SynthCalRow> entry in GetTable())
            {
                XElement e = new XElement("Row", new XAttribute("index", entry.Key));
                foreach (FieldInfo f in typeof(SynthCalRow).GetFields())
                {
                    object value = f.GetValue(entry.Value);
                    if (value != null)
                        e.Add(new XAttribute(f.Name, Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                root.Add(e);
            }
        }
    }
}
