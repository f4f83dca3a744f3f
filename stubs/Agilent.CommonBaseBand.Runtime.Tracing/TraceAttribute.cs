// Stand-in for the baseband runtime's tracing attribute (outside framework, not part of HADS): it
// marks methods and accessors whose calls the runtime traces; the marker itself does nothing.
using System;

namespace Agilent.CommonBaseBand.Runtime.Tracing
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class TraceAttribute : Attribute
    {
    }
}
