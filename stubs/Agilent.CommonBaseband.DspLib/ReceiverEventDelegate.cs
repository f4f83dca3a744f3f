// Stand-in for the receiver-event callback of the receiver API (outside HADS).
namespace Agilent.CommonBaseband.DspLib
{
    public delegate void ReceiverEventDelegate(object sender, ReceiverEventArgs eventArgs);
}
