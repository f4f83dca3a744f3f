// Stand-in for the receiver API's port interface (outside HADS); the port's members are on Port,
// apart from Wait, which each driver port does its own way (PortWait lets a Port be waited on).
namespace Agilent.CommonBaseband.HWControl
{
    public interface IPort
    {
        /// <summary>Waits the given microseconds, in order with the port's other operations.</summary>
        void Wait(int microSeconds);
    }
}
