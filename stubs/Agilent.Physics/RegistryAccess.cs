// Stand-in for the framework's registry reader (outside framework, not part of HADS): the values of
// the SAPhysics key are read from registry.xml in the HADS path (PhysicsPath), one element a value,
// e.g. <SAPhysics><SimulatedHardware>true</SimulatedHardware></SAPhysics>. A missing file or value
// reads as false.
using System.IO;
using System.Xml.Linq;

namespace Agilent.Physics
{
    public class RegistryAccess
    {
        private static readonly RegistryAccess m_Instance = new RegistryAccess();

        public static RegistryAccess Instance
        {
            get { return m_Instance; }
        }

        public bool GetBoolSAPhysicsRegistryValue(string name)
        {
            string dir = PhysicsPath.Instance.Path;
            if (dir == null)
                return false;
            string file = System.IO.Path.Combine(dir, "registry.xml");
            if (!File.Exists(file))
                return false;
            XElement value = XDocument.Load(file).Root.Element(name);
            bool result;
            return value != null && bool.TryParse(value.Value.Trim(), out result) && result;
        }
    }
}
