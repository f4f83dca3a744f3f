// Part of the stand-in for the alignment-data library (outside framework, not part of HADS): the
// storage shared by the cal files that hold one row of named fields per index, as
// <Row index="i" Field1="v1" Field2="v2"/>. A field left out of a row keeps its default (null for
// the optional fields); a null field is not written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public abstract class RowCalFile<TRow> : IndexedCalFile<TRow> where TRow : new()
    {
        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Row"))
            {
                TRow row = new TRow();
                foreach (FieldInfo f in typeof(TRow).GetFields())
                {
                    XAttribute a = e.Attribute(f.Name);
                    if (a != null)
                        f.SetValue(row, Convert.ChangeType(a.Value, Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType, CultureInfo.InvariantCulture));
                }
                Store((int)e.Attribute("index"), row, false);
            }
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, TRow> entry in GetTable())
            {
                XElement e = new XElement("Row", new XAttribute("index", entry.Key));
                foreach (FieldInfo f in typeof(TRow).GetFields())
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
