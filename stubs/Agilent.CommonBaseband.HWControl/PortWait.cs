// Stand-in for the receiver API's Port.Wait (outside HADS): a port that implements IPort waits its
// own way (a driver port may queue the wait with its buffered operations); any other port sleeps
// on the host timer.
using Agilent.Physics.Timing;

namespace Agilent.CommonBaseband.HWControl
{
    public static class PortWait
    {
        public static void Wait(this Port port, int microSeconds)
        {
            IPort waiter = port as IPort;
            if (waiter != null)
                waiter.Wait(microSeconds);
            else
                SystemTimer.Tarry(microSeconds * 1e-6);
        }
    }
}
