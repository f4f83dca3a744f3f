// Stand-in for the receiver-event data of the receiver API (outside HADS): the event that fired.
using System;
using Agilent.CommonBaseband.HWControl;

namespace Agilent.CommonBaseband.DspLib
{
    public class ReceiverEventArgs : EventArgs
    {
        public ReceiverEventArgs(ReceiverEvents eventFlags)
        {
            EventFlags = eventFlags;
        }

        public ReceiverEvents EventFlags { get; private set; }
    }
}
