// Stand-in for the receiver API's driver port base (outside HADS). A target word packs the device
// (bits 31-24), the acquisition port (23-16) and the register address (15-0). The port keeps the
// event subscribers: a subscription adds its mask to the device's interrupt mask, and SignalEvents
// hands the event bits a device raised to every subscriber of that device whose mask holds one.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.CommonBaseband.HWControl
{
    public abstract class Port
    {
        public class Subscription
        {
            public readonly PortEventDelegate Handler;
            public readonly uint Device;
            public readonly int Mask;
            public readonly object SubscriberInfo;

            public Subscription(PortEventDelegate handler, uint device, int mask, object subscriberInfo)
            {
                Handler = handler;
                Device = device;
                Mask = mask;
                SubscriberInfo = subscriberInfo;
            }
        }

        private readonly Mutex m_Mutex = new Mutex();
        protected readonly Mutex eventMutex = new Mutex();
        protected readonly List<Subscription> subscriberList = new List<Subscription>();

        /// <summary>Held around every register and FIFO access of the port.</summary>
        public Mutex Mutex
        {
            get { return m_Mutex; }
        }

        public static uint BuildTarget(uint device, uint port, uint address)
        {
            return (device << 24) | ((port & 0xFF) << 16) | (address & 0xFFFF);
        }

        protected static void ParseTarget(uint target, out uint device, out uint port, out uint address)
        {
            device = target >> 24;
            port = (target >> 16) & 0xFF;
            address = target & 0xFFFF;
        }

        public abstract Int32 ReadRegister(UInt32 target);

        public abstract void WriteRegister(UInt32 target, Int32 data);

        /// <summary>Enables the device's interrupts of the mask; the base port has none to enable.</summary>
        protected virtual void SetInterruptMask(UInt32 device, Int32 intMask)
        {
        }

        /// <summary>
        /// Adds the subscriber and widens the device's interrupt mask by its bits. The base port has
        /// no latched events, so clear has nothing to reset here.
        /// </summary>
        public virtual void EventSubscribe(PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo)
        {
            eventMutex.WaitOne();
            try
            {
                int newMask = mask;
                foreach (Subscription s in subscriberList)
                    if (s.Device == device)
                        newMask |= s.Mask;
                subscriberList.Add(new Subscription(handler, device, mask, subscriberInfo));
                SetInterruptMask(device, newMask);
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }

        /// <summary>Calls every subscriber of the device whose mask shares a bit with events.</summary>
        protected void SignalEvents(uint device, int events)
        {
            List<Subscription> targets;
            eventMutex.WaitOne();
            try
            {
                targets = subscriberList.FindAll(s => s.Device == device && (s.Mask & events) != 0);
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
            foreach (Subscription s in targets)
                s.Handler(this, new PortEventArgs(events));
        }

        /// <summary>The devices of a target word: the receiver FPGA is device 1.</summary>
        public enum TargetBlock : uint
        {
            Receiver = 1
        }
    }
}
