// Stand-in for the alignment-data library's external-mixer table (outside framework, not part of
// HADS): one row per mixer band, with a value per column:
//   <CalFile type="MixerCalFile"> <Row index="0" Harmonic="6" LoMultiplier="0" MinFreq="..." .../> </CalFile>
// A column left out of a row reads 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class MixerCalFile : BaseCalFile
    {
        public enum MixerColumn
        {
            Harmonic,
            LoMultiplier,
            MinFreq,
            MaxFreq,
            CutoffMinFreq,
            CutoffMaxFreq,
            LpfMinLoFreq,
            LpfMaxLoFreq
        }

        private readonly SortedDictionary<int, double[]> m_Rows = new SortedDictionary<int, double[]>();

        /// <summary>The band indices in ascending order.</summary>
        public List<int> Indices
        {
            get { lock (this) return new List<int>(m_Rows.Keys); }
        }

        /// <summary>Reading a band that is not in the table throws.</summary>
        public double this[int index, MixerColumn column]
        {
            get
            {
                lock (this)
                {
                    double[] row;
                    if (!m_Rows.TryGetValue(index, out row))
                        throw new IndexOutOfRangeException(string.Format("{0}: no row {1}", FileName, index));
                    return row[(int)column];
                }
            }
        }

        protected override void Load(XElement root)
        {
            int columns = Enum.GetValues(typeof(MixerColumn)).Length;
            foreach (XElement e in root.Elements("Row"))
            {
                double[] row = new double[columns];
                foreach (MixerColumn column in Enum.GetValues(typeof(MixerColumn)))
                {
                    XAttribute a = e.Attribute(column.ToString());
                    if (a != null)
                        row[(int)column] = double.Parse(a.Value, CultureInfo.InvariantCulture);
                }
                m_Rows[(int)e.Attribute("index")] = row;
            }
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<int, double[]> entry in m_Rows)
            {
                XElement e = new XElement("Row", new XAttribute("index", entry.Key));
                foreach (MixerColumn column in Enum.GetValues(typeof(MixerColumn)))
                    e.Add(new XAttribute(column.ToString(), Convert.ToString(entry.Value[(int)column], CultureInfo.InvariantCulture)));
                root.Add(e);
            }
        }
    }
}
