using System;
using System.Collections.Generic;

namespace HADS
{
    /// <summary>
    /// The source FPGA's serial bus to the synthesizer boards: its read and write bit rates, and the
    /// register words sent over it in the control stream, by register address.
    /// </summary>
    public class SlugBus
    {
        public BaudRate ReadRate;
        public BaudRate WriteRate;

        private readonly Dictionary<UInt32, UInt64> m_Registers = new Dictionary<UInt32, UInt64>();

        /// <summary>Sends the low bits (8, 16 or 32) of value to the register at address.</summary>
        public void Write(UInt32 address, UInt32 value, int bits)
        {
            UInt64 mask = (bits >= 32) ? UInt32.MaxValue : ((1UL << bits) - 1);
            Send(address, value & mask);
        }

        /// <summary>Sends a 16-bit word to a Presto register.</summary>
        public void WritePresto(UInt32 address, UInt32 value)
        {
            Send(address, value & 0xFFFF);
        }

        /// <summary>Sends a 64-bit word to a Presto register.</summary>
        public void WritePresto64(UInt32 address, UInt64 value)
        {
            Send(address, value);
        }

        private void Send(UInt32 address, UInt64 word)
        {
            lock (m_Registers)
                m_Registers[address] = word;
        }
    }
}
