// Stand-in for the alignment-data library's probe database (outside HADS): the probe records
// (ProbeRow) and the nominal attenuation of each probe model, in one XML file:
//   <CalFile type="ProbeCalFile">
//     <Nominal id="24" model="N2750A" attenuation="10" />
//     <Probe id="24" model="N2750A" serial="US1" port="0" impedance="50" gain="1" attenuation="10"
//            coupling="DC_Coupling" differential="true" offsetDac="32768" offsetSlope="100"
//            calibrated="0" description="...">
//       <Coefficient index="0">1</Coefficient>
//     </Probe>
//   </CalFile>
// A key (ProbeParameters) selects the rows of a probe on a port; the user settings are read from the
// first of them and written to all of them. A key that matches no row gets an empty row (ProbeID -1)
// for the caller to fill. The coefficients are addressed by key and index; the write calls save the
// whole file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class ProbeCalFile : BaseCalFile
    {
        private const int sm_NoOffsetDac = -99999999;

        private readonly List<ProbeRow> m_Rows = new List<ProbeRow>();
        private readonly List<KeyValuePair<string, double>> m_Nominal = new List<KeyValuePair<string, double>>();

        public static ProbeParameters BuildProbeKeyParameters(int probeId, string probeModel, string probeSerialNumber, int inputPort)
        {
            ProbeParameters key = new ProbeParameters();
            key.ProbeID = probeId;
            key.ProbeModel = probeModel;
            key.ProbeSerialNumber = probeSerialNumber;
            key.InputPort = inputPort;
            return key;
        }

        public static ProbeParameters BuildCalProbeKeyParameters(int probeId, string probeModel, string probeSerialNumber, int inputPort,
            double impedance, double gain)
        {
            ProbeParameters key = BuildProbeKeyParameters(probeId, probeModel, probeSerialNumber, inputPort);
            key.Impedance = impedance;
            key.Gain = gain;
            return key;
        }

        /// <summary>The key of the probe's records on the port, or null when the file has none.</summary>
        public ProbeParameters GetUserProbeInfo(int probeId, string probeModel, string probeSerialNumber, int inputPort)
        {
            ProbeParameters key = BuildProbeKeyParameters(probeId, probeModel, probeSerialNumber, inputPort);
            lock (this)
                return m_Rows.Any(key.Matches) ? key : null;
        }

        /// <summary>The model's nominal attenuation; 1 for a model the file does not list.</summary>
        public double GetNominalProbeAttenuation(int probeId, string probeModel)
        {
            string name = NominalName(probeId, probeModel);
            lock (this)
                foreach (KeyValuePair<string, double> entry in m_Nominal)
                    if (entry.Key == name)
                        return entry.Value;
            return 1.0;
        }

        public double GetUserProbeAttenuation(ProbeParameters key) { return First(key).Attenuation; }

        public string GetUserProbeCoupling(ProbeParameters key) { return First(key).Coupling; }

        public bool GetUserProbeDifferential(ProbeParameters key) { return First(key).Differential; }

        public double GetUserProbeImpedance(ProbeParameters key) { return First(key).Impedance; }

        public int GetMeasuredProbeOffsetDac(ProbeParameters key) { return First(key).MeasuredOffsetDac; }

        public double GetUserProbeOffsetSlope(ProbeParameters key) { return First(key).OffsetSlope; }

        public double GetUserProbeCalibrated(ProbeParameters key) { return First(key).Calibrated; }

        public string GetUserProbeDescription(ProbeParameters key) { return First(key).Description; }

        public string GetUserProbeModel(ProbeParameters key) { return First(key).ProbeModel; }

        public string GetUserProbeSerialNumber(ProbeParameters key) { return First(key).ProbeSerialNumber; }

        public void SetUserProbeAttenuation(ProbeParameters key, double attenuation)
        {
            foreach (ProbeRow row in Rows(key))
                row.Attenuation = attenuation;
        }

        public void SetUserProbeCoupling(ProbeParameters key, string coupling)
        {
            foreach (ProbeRow row in Rows(key))
                row.Coupling = coupling;
        }

        public void SetUserProbeCalibrated(ProbeParameters key, double calibrated)
        {
            foreach (ProbeRow row in Rows(key))
                row.Calibrated = calibrated;
        }

        public void SetMeasuredProbeOffsetDac(ProbeParameters key, int measuredOffsetDac)
        {
            foreach (ProbeRow row in Rows(key))
                row.MeasuredOffsetDac = measuredOffsetDac;
        }

        /// <summary>The rows of the key; when there are none, one new empty row (ProbeID -1) kept in the file.</summary>
        public ProbeRow[] GetProbeRows(ProbeParameters key)
        {
            lock (this)
            {
                ProbeRow[] rows = m_Rows.Where(key.Matches).ToArray();
                if (rows.Length > 0)
                    return rows;
                ProbeRow empty = new ProbeRow();
                m_Rows.Add(empty);
                return new ProbeRow[] { empty };
            }
        }

        public ProbeRow[] GetProbeRowsForPort(int inputPort)
        {
            lock (this)
                return m_Rows.Where(r => r.InputPort == inputPort && r.ProbeID != -1).ToArray();
        }

        /// <summary>The indices of the coefficients the key's first row holds; null when it has none.</summary>
        public List<int> GetCoefficientIndices(ProbeParameters key)
        {
            ProbeRow row = FirstOrNull(key);
            if (row == null || row.ProbeCorrectionFilterCoeffsValues.Count == 0)
                return null;
            return row.ProbeCorrectionFilterCoeffsValues.Select(c => c.Index).OrderBy(i => i).ToList();
        }

        /// <summary>Coefficient index of the key's first row; 0 when it has none there.</summary>
        public double this[ProbeParameters key, int index]
        {
            get
            {
                ProbeRow row = FirstOrNull(key);
                ProbeCorrectionFilterCoeffsValue value = (row == null) ? null : Coefficient(row, index);
                return (value == null) ? 0.0 : value.Value;
            }
            set
            {
                ProbeRow row = First(key);
                ProbeCorrectionFilterCoeffsValue coefficient = Coefficient(row, index);
                if (coefficient == null)
                {
                    coefficient = new ProbeCorrectionFilterCoeffsValue();
                    coefficient.Index = index;
                    row.ProbeCorrectionFilterCoeffsValues.Add(coefficient);
                }
                coefficient.Value = value;
            }
        }

        public void writeBasicProbesDataToDisk(ProbeRow row)
        {
            Update();
        }

        public void writeProbesDataToDisk(ProbeRow row)
        {
            Update();
        }

        protected override void Reset()
        {
            m_Rows.Clear();
            m_Nominal.Clear();
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Nominal"))
                m_Nominal.Add(new KeyValuePair<string, double>(NominalName((int)e.Attribute("id"), (string)e.Attribute("model")),
                    Number(e, "attenuation", 1.0)));
            foreach (XElement e in root.Elements("Probe"))
            {
                ProbeRow row = new ProbeRow();
                row.ProbeID = (int)e.Attribute("id");
                row.ProbeModel = (string)e.Attribute("model") ?? "None";
                row.ProbeSerialNumber = (string)e.Attribute("serial") ?? "0";
                row.InputPort = (int)e.Attribute("port");
                row.Impedance = Number(e, "impedance", 50.0);
                row.Gain = Number(e, "gain", 1.0);
                row.Attenuation = Number(e, "attenuation", 1.0);
                row.Coupling = (string)e.Attribute("coupling") ?? "DC_Coupling";
                row.Differential = (bool?)e.Attribute("differential") ?? false;
                row.MeasuredOffsetDac = (int?)e.Attribute("offsetDac") ?? sm_NoOffsetDac;
                row.OffsetSlope = Number(e, "offsetSlope", 0.0);
                row.Calibrated = Number(e, "calibrated", 0.0);
                row.Description = (string)e.Attribute("description") ?? "";
                foreach (XElement c in e.Elements("Coefficient"))
                {
                    ProbeCorrectionFilterCoeffsValue value = new ProbeCorrectionFilterCoeffsValue();
                    value.Index = (int)c.Attribute("index");
                    value.Value = double.Parse(c.Value.Trim(), CultureInfo.InvariantCulture);
                    row.ProbeCorrectionFilterCoeffsValues.Add(value);
                }
                m_Rows.Add(row);
            }
        }

        protected override void Save(XElement root)
        {
            foreach (KeyValuePair<string, double> entry in m_Nominal)
            {
                string[] name = entry.Key.Split(new char[] { '/' }, 2);
                root.Add(new XElement("Nominal", new XAttribute("id", name[0]), new XAttribute("model", name[1]),
                    new XAttribute("attenuation", entry.Value.ToString("R", CultureInfo.InvariantCulture))));
            }
            foreach (ProbeRow row in m_Rows.Where(r => r.ProbeID != -1))
            {
                XElement e = new XElement("Probe",
                    new XAttribute("id", row.ProbeID), new XAttribute("model", row.ProbeModel),
                    new XAttribute("serial", row.ProbeSerialNumber), new XAttribute("port", row.InputPort),
                    new XAttribute("impedance", Text(row.Impedance)), new XAttribute("gain", Text(row.Gain)),
                    new XAttribute("attenuation", Text(row.Attenuation)), new XAttribute("coupling", row.Coupling),
                    new XAttribute("differential", row.Differential), new XAttribute("offsetDac", row.MeasuredOffsetDac),
                    new XAttribute("offsetSlope", Text(row.OffsetSlope)), new XAttribute("calibrated", Text(row.Calibrated)),
                    new XAttribute("description", row.Description ?? ""));
                foreach (ProbeCorrectionFilterCoeffsValue c in row.ProbeCorrectionFilterCoeffsValues.OrderBy(c => c.Index))
                    e.Add(new XElement("Coefficient", new XAttribute("index", c.Index), Text(c.Value)));
                root.Add(e);
            }
        }

        private IEnumerable<ProbeRow> Rows(ProbeParameters key)
        {
            lock (this)
                return m_Rows.Where(key.Matches).ToArray();
        }

        private ProbeRow FirstOrNull(ProbeParameters key)
        {
            lock (this)
                return m_Rows.FirstOrDefault(key.Matches);
        }

        private ProbeRow First(ProbeParameters key)
        {
            ProbeRow row = FirstOrNull(key);
            if (row == null)
                throw new Exception(FileName + ": no probe record for probe " + key.ProbeID + " on port " + key.InputPort);
            return row;
        }

        private static ProbeCorrectionFilterCoeffsValue Coefficient(ProbeRow row, int index)
        {
            return row.ProbeCorrectionFilterCoeffsValues.FirstOrDefault(c => c.Index == index);
        }

        private static string NominalName(int probeId, string probeModel)
        {
            return probeId.ToString(CultureInfo.InvariantCulture) + "/" + probeModel;
        }

        private static double Number(XElement e, string name, double defaultValue)
        {
            XAttribute a = e.Attribute(name);
            return (a == null) ? defaultValue : double.Parse(a.Value.Trim(), CultureInfo.InvariantCulture);
        }

        private static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
