// Stand-in for the framework's model-to-family lookup (outside framework, not part of HADS): the
// family is the family-model text up to its first '-', so "SIM-1" belongs to family "SIM".
namespace Agilent.Physics
{
    public class PhysicsModelFamilyConverter
    {
        private static readonly PhysicsModelFamilyConverter m_Instance = new PhysicsModelFamilyConverter();

        public static PhysicsModelFamilyConverter Instance
        {
            get { return m_Instance; }
        }

        public string GetFamilyFromModel(string familyModel)
        {
            if (familyModel == null)
                return null;
            int dash = familyModel.IndexOf('-');
            return (dash < 0 ? familyModel : familyModel.Substring(0, dash)).Trim();
        }
    }
}
