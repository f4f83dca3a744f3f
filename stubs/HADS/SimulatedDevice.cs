// Part of the simulated device that stands in for the native hardware layer (outside HADS): a
// device extension of the device file whose registers keep what is written, by address. It also
// holds the board EEPROM behind a bridge, its named channels and the control buffers last sent. A
// device whose trigger output drives another board's external trigger input counts each of its
// triggers at that board's input.
using System;
using System.Collections.Generic;

namespace HADS
{
    internal class SimulatedDevice
    {
        public readonly string Name;
        public readonly string Suffix;
        public readonly Dictionary<uint, ulong> Registers = new Dictionary<uint, ulong>();
        public System.IntPtr LockHandle;
        public readonly string PathName;
        public byte[] Eeprom = new byte[0];
        public readonly Dictionary<uint, uint[]> Controls = new Dictionary<uint, uint[]>();
        public IntPtr DefaultChannel;
        public int AbortDelay;
        private readonly Dictionary<string, SimulatedChannel> m_Channels = new Dictionary<string, SimulatedChannel>();

        /// <summary>The device whose external trigger input this device's trigger output drives, or null.</summary>
        public SimulatedDevice TriggerTarget;

        /// <summary>The count of triggers that reached this device's external trigger input.</summary>
        public int TriggerInputs;

        /// <summary>A trigger of this device: it reaches the external trigger input it drives.</summary>
        public void Trigger()
        {
            if (TriggerTarget != null)
                System.Threading.Interlocked.Increment(ref TriggerTarget.TriggerInputs);
        }

        public SimulatedDevice(string name, string suffix)
        {
            Name = name;
            Suffix = suffix;
            PathName = @"\\.\" + (string.IsNullOrEmpty(suffix) ? name : name + "_" + suffix);
        }

        public ulong Read(uint address)
        {
            ulong value;
            lock (Registers)
                return Registers.TryGetValue(address, out value) ? value : 0;
        }

        public void Write(uint address, ulong value)
        {
            lock (Registers)
                Registers[address] = value;
        }

        /// <summary>The channel of that name; it is made on first use and shared by all who open it.</summary>
        public SimulatedChannel GetChannel(string name)
        {
            lock (m_Channels)
            {
                SimulatedChannel channel;
                if (!m_Channels.TryGetValue(name, out channel))
                {
                    channel = new SimulatedChannel(this, name);
                    m_Channels.Add(name, channel);
                }
                return channel;
            }
        }
    }
}
