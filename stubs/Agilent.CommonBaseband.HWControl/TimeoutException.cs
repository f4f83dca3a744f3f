// Stand-in for the receiver API's exception for a wait that ran out of time (outside HADS).
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class TimeoutException : Exception
    {
        public TimeoutException()
            : base("The operation timed out.")
        {
        }
    }
}
