// Stand-in for the alignment-data library's hardware-capabilities table (outside framework, not part
// of HADS): one row of named limits, <Row><MaxFreq>3.6e9</MaxFreq>...</Row>. SetRow stores a row and
// raises ItemChanged with it.
using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class HwCapabilitiesCalFile : BaseCalFile
    {
        public delegate void ItemChangedEventHandler(object sender, HwCapabilitiesChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        private HwCapabilitiesRow m_Row = new HwCapabilitiesRow();

        public class HwCapabilitiesRow
        {
            public bool RowFound { get; set; }
            public double MinFreq { get; set; }
            public double MaxFreq { get; set; }
            public double MinIFBW { get; set; }
            public double MaxIFBW { get; set; }
            public double MaxRFInputLevel { get; set; }
            public double MinMechAtten { get; set; }
            public double MaxMechAtten { get; set; }
            public double MechAttenStep { get; set; }
            public double MinEAtten { get; set; }
            public double MaxEAtten { get; set; }
            public bool EAtten { get; set; }
            public double EAttenMaxFreq { get; set; }
            public double EAttenStep { get; set; }
            public bool RFPreamp { get; set; }
            public double RFPreampMinFreq { get; set; }
            public double RFPreampMaxFreq { get; set; }
            public double RFPreampRFPreselMinFreq { get; set; }
            public bool UWPreamp { get; set; }
            public double UWPreampMaxFreq { get; set; }
            public bool BBIQHwEnabled { get; set; }
            public double MinBBIQ1ChBW { get; set; }
            public double MaxBBIQ1ChBW { get; set; }
            public double MinExtRefFreq { get; set; }
            public double MaxExtRefFreq { get; set; }
            public bool LowBandSwitchBypass { get; set; }
            public bool InternalTGState { get; set; }
            public bool InternalTGRFOn { get; set; }
            public double MinInternalTGOutputLevel { get; set; }
            public double MaxInternalTGOutputLevel { get; set; }
            public int MinInternalTGAtten { get; set; }
            public int MaxInternalTGAtten { get; set; }
            public double MinInternalTGFreq { get; set; }
            public double MaxInternalTGFreq { get; set; }
            public double MinInternalTGSweepTime { get; set; }
            public double MaxInternalTGSweepTime { get; set; }
            public int MinInternalTGDACValue { get; set; }
            public int MaxInternalTGDACValue { get; set; }
            public double TGCutOffPoint { get; set; }
            public double LOOverSweptLimitFreq { get; set; }
            public double MaxRFPreselFreq { get; set; }
            public bool IsTuneAndListenSupported { get; set; }

            internal HwCapabilitiesRow Copy()
            {
                return (HwCapabilitiesRow)MemberwiseClone();
            }
        }

        /// <summary>Columns addressed by the indexer: MaxBw is the one-channel baseband I/Q bandwidth.</summary>
        public enum HwCapabilitiesColumn
        {
            MaxBw
        }

        /// <summary>A column of the row; setting it stores the row and raises ItemChanged.</summary>
        public double this[HwCapabilitiesColumn column]
        {
            get
            {
                lock (this) return m_Row.MaxBBIQ1ChBW;
            }
            set
            {
                HwCapabilitiesRow row = GetRow();
                row.MaxBBIQ1ChBW = value;
                SetRow(row);
            }
        }

        /// <summary>A copy of the stored row; RowFound tells whether the file held one.</summary>
        public HwCapabilitiesRow GetRow()
        {
            lock (this) return m_Row.Copy();
        }

        public void SetRow(HwCapabilitiesRow row)
        {
            HwCapabilitiesRow stored = row.Copy();
            stored.RowFound = true;
            lock (this) m_Row = stored;
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new HwCapabilitiesChangedEventArgs(stored.Copy()));
        }

        /// <summary>Raises the change notice with the stored row, when the file holds one.</summary>
        public override void DoNotify()
        {
            HwCapabilitiesRow row = GetRow();
            ItemChangedEventHandler handler = ItemChanged;
            if (row.RowFound && handler != null)
                handler(this, new HwCapabilitiesChangedEventArgs(row));
        }

        protected override void Reset()
        {
            m_Row = new HwCapabilitiesRow();
        }

        protected override void Load(XElement root)
        {
            XElement row = root.Element("Row");
            if (row == null)
                return;
            foreach (XElement column in row.Elements())
            {
                PropertyInfo p = typeof(HwCapabilitiesRow).GetProperty(column.Name.LocalName);
                if (p == null)
                    throw new Exception(FileName + ": unknown column " + column.Name.LocalName);
                p.SetValue(m_Row, Convert.ChangeType(column.Value.Trim(), p.PropertyType, CultureInfo.InvariantCulture), null);
            }
            m_Row.RowFound = true;
        }

        protected override void Save(XElement root)
        {
            XElement row = new XElement("Row");
            foreach (PropertyInfo p in typeof(HwCapabilitiesRow).GetProperties())
                if (p.Name != "RowFound")
                    row.Add(new XElement(p.Name, Convert.ToString(p.GetValue(m_Row, null), CultureInfo.InvariantCulture)));
            root.Add(row);
        }
    }
}
