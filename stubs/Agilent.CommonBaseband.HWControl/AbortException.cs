// Stand-in for the receiver API's exception for a wait ended by an abort (outside HADS).
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class AbortException : Exception
    {
        public AbortException()
            : base("The operation was aborted.")
        {
        }
    }
}
