// Stand-in for the framework's record of the HADS install path (outside framework, not part of HADS).
namespace Agilent.Physics
{
    public class PhysicsPath
    {
        private static readonly PhysicsPath m_Instance = new PhysicsPath();

        public static PhysicsPath Instance
        {
            get { return m_Instance; }
        }

        public string Path { get; set; }
    }
}
