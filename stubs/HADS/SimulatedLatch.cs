// Part of the simulated device that stands in for the native hardware layer (outside HADS): one
// latch or EEPROM of the device file, as memory that keeps what is written and gives it back.
using System;
using System.Threading;

namespace HADS
{
    internal class SimulatedLatch
    {
        public readonly string Name;
        public readonly int Width;
        public readonly int Elements;
        public readonly bool Stream;
        public readonly byte[] Memory;
        public readonly uint PciId;
        public readonly bool HasPciId;
        public readonly ManagedEepromHeader Header;
        public bool Locked;
        public bool BufferQueueEnabled;
        public int SrqEnabled;
        /// <summary>Byte offset of the latch in its board's register space (device file attribute address).</summary>
        public int RegisterAddress;
        /// <summary>Serial-bus register type of the latch (device file attribute serial), 0 for none.</summary>
        public int SerialType;
        /// <summary>True while the latch is written as part of a control stream.</summary>
        public bool StreamState;
        public readonly AutoResetEvent Srq = new AutoResetEvent(false);
        public readonly AutoResetEvent Abort = new AutoResetEvent(false);

        public SimulatedLatch(string name, int width, int elements, bool stream, uint? pciId, ManagedEepromHeader header)
            : this(name, width, elements, stream, pciId, header, null)
        {
        }

        /// <summary>A latch on the memory of another one (a status that follows a command), or on its own with memory null.</summary>
        public SimulatedLatch(string name, int width, int elements, bool stream, uint? pciId, ManagedEepromHeader header, byte[] memory)
        {
            Name = name;
            Width = width;
            Elements = elements;
            Stream = stream;
            Memory = memory ?? new byte[width * elements];
            HasPciId = pciId.HasValue;
            PciId = pciId.GetValueOrDefault();
            Header = header;
        }

        public int NumberOfBytes
        {
            get { return Memory.Length; }
        }

        /// <summary>Stores a value into one element, cut to the element width (little endian).</summary>
        public bool Write(long element, ulong value)
        {
            if (element < 0 || element >= Elements)
                return false;
            for (int i = 0; i < Width; i++)
            {
                Memory[element * Width + i] = (byte)(i < 8 ? value >> (8 * i) : 0);
            }
            return true;
        }

        public bool Read(long element, out ulong value)
        {
            value = 0;
            if (element < 0 || element >= Elements)
                return false;
            for (int i = 0; i < Width && i < 8; i++)
            {
                value |= (ulong)Memory[element * Width + i] << (8 * i);
            }
            return true;
        }

        /// <summary>Copies a whole buffer byte for byte into memory; a stream latch is set this way.</summary>
        public bool WriteRaw(Array buffer)
        {
            int size = Buffer.ByteLength(buffer);
            Buffer.BlockCopy(buffer, 0, Memory, 0, Math.Min(size, Memory.Length));
            return size <= Memory.Length;
        }

        public bool ReadRaw(Array buffer)
        {
            int size = Buffer.ByteLength(buffer);
            Buffer.BlockCopy(Memory, 0, buffer, 0, Math.Min(size, Memory.Length));
            return size <= Memory.Length;
        }
    }
}
