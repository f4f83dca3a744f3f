// Stand-in for the alignment-data library's flatness table (outside framework, not part of HADS):
// RF flatness entities, each a key (FlatnessParameters) and its values from index 0, which are
// frequency/dB pairs ended by any -9999 fill:
//   <CalFile type="FlatnessCalFile">
//     <Entity FlatnessType="0" Preselector="true" MAttenValue="10" Band="0">
//       <Value index="0">10e6</Value> <Value index="1">0.25</Value> ...
//     </Entity>
//   </CalFile>
// An attribute left out keeps the key's default (false, 0, the first SignalInput, filter path
// Arbitrary). A query finds the entity whose key equals the one asked for, whatever its Cache flag.
// An entity also goes by a cal file number in [140000, 160000), as the front-end flash stores it:
//   number - 140000 = FlatnessType*5000 + Band*1000 + (Preselector ? 500 : 0) + (Preamp ? 250 : 0)
//                     + (EAtten ? 125 : 0) + attenuation (EAttenValue or MAttenValue, 0..124),
// every other field of the key at its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class FlatnessCalFile : BaseCalFile
    {
        public delegate void ItemChangedEventHandler(object sender, FlatnessCalFileChangedEventArgs e);

        public event ItemChangedEventHandler ItemChanged;

        private readonly Dictionary<FlatnessParameters, SortedDictionary<int, double>> m_Entities =
            new Dictionary<FlatnessParameters, SortedDictionary<int, double>>();

        /// <summary>
        /// The key of a reference entity: attenType "elec" selects the electronic attenuator at
        /// atten dB, any other the mechanical one.
        /// </summary>
        public static FlatnessParameters GetEntityParameters(string attenType, bool preselector, bool pa, bool ac, bool LowBandSwitchOff,
            bool preselectorAbsent, int band, int atten, bool MechAttenBypass, bool FpSecondaryRf)
        {
            FlatnessParameters parameters = new FlatnessParameters();
            parameters.EAtten = String.Compare(attenType, "elec", true) == 0;
            if (parameters.EAtten)
                parameters.EAttenValue = atten;
            else
                parameters.MAttenValue = atten;
            parameters.Preselector = preselector;
            parameters.Preamp = pa;
            parameters.ACCoupling = ac;
            parameters.LowBandSwitchOff = LowBandSwitchOff;
            parameters.PreselectorAbsent = preselectorAbsent;
            parameters.Band = band;
            parameters.MechAttenBypass = MechAttenBypass;
            parameters.FpSecondaryRf = FpSecondaryRf;
            return parameters;
        }

        /// <summary>
        /// The key of an RF preselector entity: the reference key and the preselector's inputs and
        /// filter path (second RF input, preselected, filter path).
        /// </summary>
        public static FlatnessParameters GetEntityParameters(string attenType, bool preselector, bool pa, bool ac, bool LowBandSwitchOff,
            bool preselectorAbsent, int band, int atten, bool MechAttenBypass, bool FpSecondaryRf,
            bool SecondRFInput, bool RFPreselected, int FilterPath)
        {
            FlatnessParameters parameters = GetEntityParameters(attenType, preselector, pa, ac, LowBandSwitchOff,
                preselectorAbsent, band, atten, MechAttenBypass, FpSecondaryRf);
            parameters.SecondRFInput = SecondRFInput;
            parameters.RFPreselected = RFPreselected;
            parameters.FilterPath = FilterPath;
            return parameters;
        }

        /// <summary>
        /// The key of the entity a cal file number in [140000, 160000) stands for (see the head of
        /// this file); for example 147510 is a relative piece (1) of band 2, preselector on,
        /// mechanical attenuator at 10 dB.
        /// </summary>
        public static FlatnessParameters GetParametersForNumber(int number)
        {
            if (number < 140000 || number >= 160000)
                throw new ArgumentOutOfRangeException("number", number, "FlatnessCalFile: no flatness entity for cal file number");
            int offset = number - 140000;
            FlatnessParameters parameters = new FlatnessParameters();
            parameters.FlatnessType = offset / 5000;
            offset %= 5000;
            parameters.Band = offset / 1000;
            offset %= 1000;
            parameters.Preselector = offset >= 500;
            offset %= 500;
            parameters.Preamp = offset >= 250;
            offset %= 250;
            parameters.EAtten = offset >= 125;
            offset %= 125;
            if (parameters.EAtten)
                parameters.EAttenValue = offset;
            else
                parameters.MAttenValue = offset;
            return parameters;
        }

        /// <summary>
        /// Sets the values at indices startIndex..stopIndex of the entity the cal file number stands
        /// for from values[0..], adding the entity when the table has none; other indices are kept.
        /// Raises the change notice once.
        /// </summary>
        public void SetFlatnessValueRange(int number, int startIndex, int stopIndex, double[] values)
        {
            FlatnessParameters key = GetParametersForNumber(number);
            lock (this)
            {
                SortedDictionary<int, double> entity;
                if (!m_Entities.TryGetValue(key, out entity))
                {
                    entity = new SortedDictionary<int, double>();
                    m_Entities[key] = entity;
                }
                for (int i = startIndex; i <= stopIndex; i++)
                    entity[i] = values[i - startIndex];
            }
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new FlatnessCalFileChangedEventArgs());
        }

        /// <summary>The values of the entity with this key in index order; empty when the table has none.</summary>
        public List<RFFlatnessValue> FlatnessEntityQuery(FlatnessParameters parameters)
        {
            List<RFFlatnessValue> values = new List<RFFlatnessValue>();
            SortedDictionary<int, double> entity;
            lock (this)
            {
                if (m_Entities.TryGetValue(EntityKey(parameters), out entity))
                {
                    foreach (KeyValuePair<int, double> entry in entity)
                        values.Add(new RFFlatnessValue(entry.Key, entry.Value));
                }
            }
            return values;
        }

        private static FlatnessParameters EntityKey(FlatnessParameters parameters)
        {
            FlatnessParameters key = new FlatnessParameters(parameters);
            key.Cache = false;
            return key;
        }

        /// <summary>Raises the change notice once per entity.</summary>
        public override void DoNotify()
        {
            int count;
            lock (this)
                count = m_Entities.Count;
            ItemChangedEventHandler handler = ItemChanged;
            for (int i = 0; i < count && handler != null; i++)
                handler(this, new FlatnessCalFileChangedEventArgs());
        }

        protected override void Reset()
        {
            m_Entities.Clear();
        }

        protected override void Load(XElement root)
        {
            foreach (XElement e in root.Elements("Entity"))
            {
                FlatnessParameters key = new FlatnessParameters();
                foreach (XAttribute a in e.Attributes())
                {
                    PropertyInfo p = typeof(FlatnessParameters).GetProperty(a.Name.LocalName);
                    if (p == null || p.Name == "Cache")
                        throw new Exception(FileName + ": unknown flatness key " + a.Name.LocalName);
                    object value = p.PropertyType.IsEnum
                        ? Enum.Parse(p.PropertyType, a.Value.Trim())
                        : Convert.ChangeType(a.Value.Trim(), p.PropertyType, CultureInfo.InvariantCulture);
                    p.SetValue(key, value, null);
                }
                SortedDictionary<int, double> values = new SortedDictionary<int, double>();
                foreach (XElement v in e.Elements("Value"))
                    values[(int)v.Attribute("index")] = double.Parse(v.Value.Trim(), CultureInfo.InvariantCulture);
                m_Entities[key] = values;
            }
        }

        protected override void Save(XElement root)
        {
            FlatnessParameters defaults = new FlatnessParameters();
            foreach (KeyValuePair<FlatnessParameters, SortedDictionary<int, double>> entity in m_Entities)
            {
                XElement e = new XElement("Entity");
                foreach (PropertyInfo p in typeof(FlatnessParameters).GetProperties())
                {
                    object value = p.GetValue(entity.Key, null);
                    if (p.Name != "Cache" && !value.Equals(p.GetValue(defaults, null)))
                        e.Add(new XAttribute(p.Name, Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                foreach (KeyValuePair<int, double> v in entity.Value)
                    e.Add(new XElement("Value", new XAttribute("index", v.Key), v.Value.ToString("R", CultureInfo.InvariantCulture)));
                root.Add(e);
            }
        }
    }
}
