// Stand-in for the receiver API's internal receiver events (outside HADS): the event bits the
// board's own event poller watches, given to it as a poll mask; they are the bits of the receiver
// event register (ReceiverEvents) of the same name.
namespace Agilent.CommonBaseband.HWControl
{
    public enum ReceiverEventsInternal : uint
    {
        BufferFullCALC = (uint)ReceiverEvents.BufferFullCALC
    }
}
