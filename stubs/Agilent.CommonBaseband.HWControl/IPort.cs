// Stand-in for the receiver API's port interface (outside HADS); the port's members are on Port.
namespace Agilent.CommonBaseband.HWControl
{
    public interface IPort
    {
    }
}
