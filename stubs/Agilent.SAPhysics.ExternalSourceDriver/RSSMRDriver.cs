// Stand-in for the external source driver library's driver of one maker's microwave sources
// (outside HADS); it drives the instrument as the base does.
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public class RSSMRDriver : BaseSourceDriver
    {
        public RSSMRDriver(CompatibleSource source)
            : base(source)
        {
        }
    }
}
