/*
 * Defines the hot-plug monitor contract: Monitor registers a callback, and a subclass fills in the
 * event properties before calling FireNotify.
 */
using System;
using Agilent.Physics;

namespace HADS
{
    public abstract class PcieHotPlugMonitor : LogicalMeasHW
    {
        public enum EnumeratorType
        {
            Pci,
            PciNTB
        }

        public delegate void NotifyDelegate(PcieHotPlugMonitor who);

        protected NotifyDelegate m_NotifyDelegate;

        public abstract void Monitor(NotifyDelegate delegateIn);

        public abstract string Action { get; }

        public abstract string SubsystemVendor { get; }

        public abstract string SubsystemDevice { get; }

        public abstract string Class { get; }

        public abstract string Vendor { get; }

        public abstract string Device { get; }

        public abstract EnumeratorType Enumerator { get; }

        protected void FireNotify()
        {
            // The delegate is called directly, so Monitor must have stored it before any event
            // fires.
            m_NotifyDelegate(this);
        }
    }
}
