// Stand-in for the external source driver library's driver of the analyzer maker's own signal
// generators (outside HADS); it drives the instrument as the base does.
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public class EsgPsgMxgSourceDriver : BaseSourceDriver
    {
        public EsgPsgMxgSourceDriver(CompatibleSource source)
            : base(source)
        {
        }
    }
}
