// Stand-in for the receiver API's port event data (outside HADS): the event bits a device raised.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class PortEventArgs : EventArgs
    {
        public PortEventArgs(int eventFlags)
        {
            EventFlags = eventFlags;
        }

        public int EventFlags { get; private set; }
    }
}
