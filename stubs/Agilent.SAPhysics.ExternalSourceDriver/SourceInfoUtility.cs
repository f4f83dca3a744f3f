// Stand-in for the external source driver library's source finder (outside HADS). The instrument
// buses (USB, GPIB, LAN) are a device: no instrument answers unless the setting file
// ExternalSources.xml in the HADS path (PhysicsPath) names it:
//   <ExternalSources>
//     <Source manufacturer="Maker" model="Model" address="GPIB0::19::INSTR" />
//   </ExternalSources>
// The compatible models are the internal tracking generators the analyzer code names and the
// models of the named instruments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Agilent.Physics;

namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public static class SourceInfoUtility
    {
        private static readonly string[] InternalModels = { "N900066402", "W131260081", "W131263081", "W131263150" };

        public static CompatibleSource[] AllCompatibleSources
        {
            get
            {
                List<CompatibleSource> sources = new List<CompatibleSource>();
                VisaInterfaceType[] ilb = { VisaInterfaceType.ILB };
                foreach (string model in InternalModels)
                    sources.Add(new CompatibleSource("Agilent", model, "TrackingGenerator", ilb, "", ""));
                sources.AddRange(NamedInstruments());
                return sources.ToArray();
            }
        }

        public static CompatibleSource[] ScanSources
        {
            get { return NamedInstruments().ToArray(); }
        }

        public static CompatibleSource[] ScanUSBSources()
        {
            return Scan("USB");
        }

        public static CompatibleSource[] ScanGpibSources()
        {
            return Scan("GPIB");
        }

        public static CompatibleSource[] ScanLanSources()
        {
            return Scan("TCPIP");
        }

        /// <summary>The named instrument at the address, or null when none answers there.</summary>
        public static CompatibleSource CheckCompatibleSource(string visaAddress)
        {
            foreach (CompatibleSource source in NamedInstruments())
                if (string.Equals(source.VisaAddress, visaAddress, StringComparison.OrdinalIgnoreCase))
                    return source;
            return null;
        }

        public static SourceCapability GetSourceCapability(CompatibleSource source)
        {
            return new SourceCapability(source);
        }

        private static CompatibleSource[] Scan(string interfacePrefix)
        {
            List<CompatibleSource> found = new List<CompatibleSource>();
            foreach (CompatibleSource source in NamedInstruments())
                if (source.VisaAddress.StartsWith(interfacePrefix, StringComparison.OrdinalIgnoreCase))
                    found.Add(source);
            return found.ToArray();
        }

        private static List<CompatibleSource> NamedInstruments()
        {
            List<CompatibleSource> sources = new List<CompatibleSource>();
            string dir = PhysicsPath.Instance.Path;
            string file = dir == null ? null : Path.Combine(dir, "ExternalSources.xml");
            if (file == null || !File.Exists(file))
                return sources;
            foreach (XElement e in XDocument.Load(file).Root.Elements("Source"))
                sources.Add(new CompatibleSource((string)e.Attribute("manufacturer"), (string)e.Attribute("model"), "Source",
                    new VisaInterfaceType[0], (string)e.Attribute("address"), (string)e.Attribute("model")));
            return sources;
        }
    }
}
