// Stand-in for the framework's serializer cache (outside HADS): one XmlSerializer per type, made on
// first use and shared.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Physics.Tools
{
    public class XmlSerializerCache
    {
        private static readonly XmlSerializerCache m_Current = new XmlSerializerCache();
        private readonly Dictionary<Type, XmlSerializer> m_Serializers = new Dictionary<Type, XmlSerializer>();

        public static XmlSerializerCache Current
        {
            get { return m_Current; }
        }

        public XmlSerializer GetSerializer(Type type)
        {
            lock (m_Serializers)
            {
                XmlSerializer serializer;
                if (!m_Serializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    m_Serializers.Add(type, serializer);
                }
                return serializer;
            }
        }
    }
}
