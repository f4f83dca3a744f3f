// Stand-in for the external source driver library's source description (outside HADS): who makes
// it, its model and its address (name, interfaces and alias are not kept). Two descriptions are
// equal when maker, model and address are.
using System;

namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public class CompatibleSource
    {
        public CompatibleSource(string manufacturer, string model, string name, VisaInterfaceType[] interfaces, string visaAddress, string alias)
        {
            Manufacturer = manufacturer ?? "";
            Model = model ?? "";
            VisaAddress = visaAddress ?? "";
        }

        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string VisaAddress { get; private set; }

        public override bool Equals(object obj)
        {
            CompatibleSource other = obj as CompatibleSource;
            return other != null
                && string.Equals(Manufacturer, other.Manufacturer, StringComparison.Ordinal)
                && string.Equals(Model, other.Model, StringComparison.Ordinal)
                && string.Equals(VisaAddress, other.VisaAddress, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Manufacturer + "|" + Model + "|" + VisaAddress.ToUpperInvariant()).GetHashCode();
        }
    }
}
