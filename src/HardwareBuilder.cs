using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace HADS
{
    /// <summary>
    /// Generated Hardware container (i.e. root object for HW container type serialization)
    /// </summary>
    public sealed class HardwareBuilder
    {
        /// <summary>
        /// Each serialized element is named HardwareBuilder and holds one hardware object.
        /// </summary>
        [XmlElement("HardwareBuilder", Form = XmlSchemaForm.Unqualified)]
        public LogicalMeasHW[] Items;
    }

}
