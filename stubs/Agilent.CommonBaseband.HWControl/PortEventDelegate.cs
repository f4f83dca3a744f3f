// Stand-in for the receiver API's port event callback (outside HADS).
namespace Agilent.CommonBaseband.HWControl
{
    public delegate void PortEventDelegate(object sender, PortEventArgs eventArgs);
}
