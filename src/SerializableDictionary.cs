/*
 * A Dictionary that reads and writes itself as XML. Each entry is a valuepair element with key and
 * value children, whose contents XmlSerializer produces for TKey and TValue. WriteXml emits only
 * the pairs and leaves the enclosing element to the caller, while ReadXml consumes the enclosing
 * element itself.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace HADS
{
    [XmlRoot("valuemap")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer = new XmlSerializer(typeof(TValue));
            // An empty wrapper such as <valuemap/> has no end tag, so it is read past and the
            // dictionary is left as it was.
            bool wasEmpty = reader.IsEmptyElement;
            if (wasEmpty)
            {
                reader.Read();
                return;
            }
            reader.Read();
            // Loops until the wrapper's end tag. MoveToContent at the end of each pass skips
            // whitespace so the check sees the next valuepair or the end.
            while(reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("valuepair");
                reader.ReadStartElement("key");
                TKey key = (TKey)keyserializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueserializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws on a duplicate key, so reading stops there and keeps the pairs
                // already added.
                this.Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer = new XmlSerializer(typeof(TValue));

            // Pairs are written in the dictionary's enumeration order.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("valuepair");
                writer.WriteStartElement("key");
                keyserializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                // Looked up again by key rather than taken from the enumeration.
                TValue value = this[key];
                valueserializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
