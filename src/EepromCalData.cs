using System;
using System.Net;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// EepromCalData is an object that resides in its own EEPROM block as specified by its EEPROM latch.  It contains a CRC byte to verify
    /// that the EEPROM is programmed.  Any member in the LogicalMeasHW class hierarchy that wishes to implement an EEPROM cal file
    /// must derive from EepromCalData.
    /// </summary>
    public abstract class EepromCalData
    {
        #region public Members
        public const int STARTINDEX     = 0;
        public const int BYTEARRAYINDEX = 0;
        public const int CHECKSUMINDEX  = 0;
        public const int CALDATALEN     = 2;
        public const int CALDATAINDEX   = 2;
        public const int DATETIMEINDEX  = 2;

        public enum EepromCalDataSyncOptions { FromFieldsToByteArray, FromByteArrayToFields }

        public ManagedEepromLatch EepromLatch
        {
            get { return m_EepromLatch; }
        }
        public byte[] EepromData
        {
            get { return m_EepromData; }
        }
        public int ByteCount
        {
            get { return m_ByteCount; }
        }
        /// <summary>
        /// Setting the checksum also writes it into bytes 0-1 of the buffer, so it is not lost on
        /// the next sync.
        /// </summary>
        public short CheckSum
        {
            get { return m_CheckSum; }
            set 
            { 
                m_CheckSum = value;
                System.Buffer.BlockCopy(System.BitConverter.GetBytes(m_CheckSum), 0, m_EepromData, 0, CALDATALEN);
            }
        }
        public abstract void Synchronize(EepromCalDataSyncOptions syncDirection);
        #endregion public Members

        #region public Methods
        public EepromCalData(HADS.ManagedEepromLatch eepromLatch, int byteCount)
        {
            // Check for errors
            if (eepromLatch.NumberOfBytes != byteCount)
            {
                string err = "EepromCalData() - EEPROM latch, " + eepromLatch.Name + ", byte count, " + eepromLatch.NumberOfBytes + ", does not match specified byte count, " + byteCount;
                throw new Exception(err);
            }
            // Save constructor parameters
            m_EepromLatch = eepromLatch;
            m_ByteCount = byteCount;
            m_EepromData = new byte[m_ByteCount];
        }
        /// <summary>
        /// After Read, CheckSum holds the stored bytes 0-1 as a host-order short.
        /// </summary>
        public void Read()
        {
            // Get the eeprom data bytes
            m_EepromLatch.Get(m_ByteCount, m_EepromData);
            
            // Synchronize the fields with the byte array
            BaseSynchronize(EepromCalDataSyncOptions.FromByteArrayToFields);
        }
        /// <summary>
        /// Bytes 0-1 are written from m_CheckSum before the derived fields, so set CheckSum before
        /// calling Write.
        /// </summary>
        public void Write()
        {
            // Synchronize the fields with the byte array
            BaseSynchronize(EepromCalDataSyncOptions.FromFieldsToByteArray);

            // Write the eeprom data bytes
            m_EepromLatch.Set(m_ByteCount, m_EepromData);
        }
        /// <summary>
        /// Syncs the fields into the buffer first, so the result reflects the current field values.
        /// It sums the bytes after the checksum as 16-bit words and returns the negation.
        /// </summary>
        public short ComputeCheckSum()
        {
            short result = 0;

            // Build spans parameters
            UInt16 pos = CALDATAINDEX;
            UInt16 len = (UInt16)(m_ByteCount - CALDATALEN);

            // Synchronize field values with byte array in order to compute the CRC field
            Synchronize(EepromCalDataSyncOptions.FromFieldsToByteArray);

            // Sum the spans
            for (int i = 0; i < len/2; i++)
            {
                // Point to LSB and MSB of span
                Byte lowByte = m_EepromData[pos + i * 2];
                Byte hiByte = m_EepromData[pos + i * 2 + 1];

                UInt16 data = (UInt16)hiByte;
                data = (UInt16)(data << 8);
                data |= (UInt16)lowByte;

                // Each little-endian word is byte-swapped, so the sum is taken over big-endian
                // words. Overflow wraps in an unchecked context.
                result = (Int16)(result + IPAddress.HostToNetworkOrder((Int16)data));
            }

            // The negated sum means that adding the stored checksum to the data words gives zero.
            return (Int16)(-result);
        }
        #endregion public Methods

        #region private Members
        protected ManagedEepromLatch m_EepromLatch;
        protected byte[] m_EepromData;
        protected int m_ByteCount;
        protected Int16 m_CheckSum;
        #endregion private Members

        #region private Methods

        private void BaseSynchronize(EepromCalDataSyncOptions syncDirection)
        {
            if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
            {
                m_CheckSum = System.BitConverter.ToInt16(m_EepromData, CHECKSUMINDEX);
            }
            else
            {
                System.Buffer.BlockCopy(System.BitConverter.GetBytes(m_CheckSum), 0, m_EepromData, 0, CALDATALEN);
            }

            Synchronize(syncDirection);
        }
        #endregion private Methods

    }
}
