// Stand-in for the external source driver library's capability record (outside HADS): what an
// opened source can do; nothing of it is read.
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public class SourceCapability
    {
        public SourceCapability(CompatibleSource source)
        {
        }
    }
}
