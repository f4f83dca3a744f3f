/*
 * Keeps a byte-buffer image of a hardware latch and reads or writes bit fields inside it. Bind
 * sizes the buffer from the latch, and Set edits bits in the buffer and marks it changed.
 * Synchronize writes a changed buffer to the latch and then reads the latch back into the buffer.
 * Get reads only the buffer, so it reflects the hardware only after a Synchronize.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace HADS.Manzanita
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ManzanitaRegister : LogicalMeasHW
    {
        public ManzanitaRegister()
        {
        }

        /// <summary>
        /// Set raises this flag. A successful latch write or read clears it, and Synchronize writes
        /// to the latch only while it is set.
        /// </summary>
        protected bool m_bufferChanged;
        /// <summary>
        /// Stays null until Bind runs with a latch, and Get and Set index it without a check.
        /// </summary>
        protected byte[] m_buffer = null;

        private ManagedLatch m_latch;

        /// <summary>
        /// When true, every Set calls Synchronize at once, which writes the latch and rereads it.
        /// </summary>
        private bool m_synchronizeImmediately;

        /// <summary>
        /// A data member that names/provides access to LDO's controls for accessing this hardware.
        /// </summary>
        public ManagedLatch Latch
        {
            get { return m_latch; }
            set { m_latch = value; }
        }

        public bool BufferChanged
        {
            get { return m_bufferChanged; }
        }

        public bool SyncrhonizeImmediately
        {
            get { return m_synchronizeImmediately; }
            set { m_synchronizeImmediately = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            if (m_latch != null)
            {
                m_latch.Bind(hwMgr);
                int byteWidth = m_latch.NumberOfBytes;
                m_buffer = new Byte[byteWidth];
            }
        }

        public virtual void Synchronize()
        {
            if (m_latch != null)
            {
                if (m_bufferChanged == true)
                {
                    // On failure the exception leaves m_bufferChanged set, so a later Synchronize
                    // tries the write again.
                    bool success = m_latch.Set(m_buffer);
                    if (success == false)
                    {
                        throw new ManzanitaRegisterException("Could not set the latch.");
                    }
                    m_bufferChanged = false;
                }
            }
            // Runs even when nothing was written, so Synchronize also refreshes the buffer from
            // the hardware.
            Update();
        }

        private void Update()
        {
            if (m_latch != null)
            {
                bool success = m_latch.Get(m_buffer);
                if (success == false)
                {
                    throw new ManzanitaRegisterException("Could not query the latch.");
                }
                m_bufferChanged = false;
            }
        }

        /// <summary>
        /// Bit 0 is the least significant bit of the buffer's last byte. For a 4-byte buffer with
        /// start 10 and width 4, the read lands on buffer[2] shifted right by 2, masked to 0xF.
        /// </summary>
        public bool Get(ref uint value, uint start, uint width)
        {
            uint byteIndex = start >> 3; // equivalent of start / 8
            uint bitIndex = start - (byteIndex << 3); // equiv of start % 8
            byteIndex = ((uint)m_buffer.Length - 1) - byteIndex;
            uint bitCount = 0;
            value = 0;
            do
            {
                uint mask = ((uint)m_buffer[byteIndex--] >> (int)bitIndex);
                value |= mask << (int)bitCount;
                bitCount += (8 - bitIndex);
                bitIndex = 0;
            } while (bitCount < width);
            // A C# shift count wraps at 32, so 1u << 32 gives 1. Without this guard, the mask for
            // a full-width read would be 0.
            value &= (width >= 32) ? uint.MaxValue : (1u << (int)width) - 1;    // mask off the don't cares
            return true;
        }

        public bool Get(ref ulong value, uint start, uint width)
        {
            uint byteIndex = start >> 3; // equivalent of start / 8
            uint bitIndex = start - (byteIndex << 3); // equiv of start % 8
            byteIndex = ((uint)m_buffer.Length - 1) - byteIndex;
            uint bitCount = 0;
            value = 0;
            do
            {
                ulong mask = ((ulong)m_buffer[byteIndex--] >> (int)bitIndex);
                value |= mask << (int)bitCount;
                bitCount += (8 - bitIndex);
                bitIndex = 0;
            } while (bitCount < width);
            value &= (width >= 64) ? ulong.MaxValue : (1ul << (int)width) - 1;    // mask off the don't cares
            return true;
        }

        public bool Set(uint value, uint start, uint width)
        {
            uint byteIndex = start >> 3; // equivalent of start / 8
            uint bitIndex = start - (byteIndex << 3); // equiv of start % 8
            byteIndex = ((uint)m_buffer.Length - 1) - byteIndex;
            uint bitCount = 0;
            do
            {
                // For start 10, width 4 and value 0xB: bitsInByte is 4, mask is 0x3C and setting
                // is 0x2C, so only bits 2 to 5 of buffer[2] change.
                byte bitsInByte = (byte)Math.Min(8 - bitIndex, width - bitCount);
                byte mask = (byte)(((1 << bitsInByte) - 1) << (int)bitIndex);
                byte setting;
                // Lines up the value's bits with the byte's bit positions. After the first byte
                // bitIndex is 0, so the later bytes take the first branch.
                if (bitCount >= bitIndex) setting = (byte)((value >> (int)(bitCount - bitIndex)) & mask);
                else setting = (byte)((value << (int)(bitIndex - bitCount)) & mask);
                m_buffer[byteIndex] = (byte)((m_buffer[byteIndex] & ~mask) | setting);
                byteIndex--;
                bitIndex = 0;
                bitCount += bitsInByte;
            } while (bitCount < width);
            m_bufferChanged = true;
            if (m_synchronizeImmediately)
            {
                this.Synchronize();
            }
            return true;
        }
    }
} // End namespace HADS.Manzanita
