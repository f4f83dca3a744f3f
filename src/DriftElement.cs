/*
 * Unpacks a 32-bit latch word into one drift record, holding an offset, an expected temperature
 * drift and a thermometer reading, each stored in sixteenths. It also keeps those records in a
 * fixed-capacity FIFO. DriftQueue drops the oldest record whenever a new one would exceed its
 * capacity, so it holds only the most recent entries.
 */
namespace HADS
{
    public class DriftElement
    {
        private double m_ExpectedOffset_MHz;
        private double m_ExpectedTempDrift_C;
        private double m_ByfaTemp_C;
        private bool m_AlreadyRetrieved;

        public DriftElement(uint latchValue)
        {
            // Bit 31 clear marks the record as already retrieved; bit 31 set marks it as new.
            m_AlreadyRetrieved = (latchValue >> 31) == 0;

            // Bits 19 to 30 form a 12-bit two's-complement value, and the next line sign-extends
            // it, so a field of 0xFF0 becomes -16 and reads -1.0.
            int byfaThermometer = (int) ((latchValue & 0x7FF80000) >> 19);
            if((byfaThermometer & 0x0800) != 0) byfaThermometer |= unchecked((int) 0xFFFFF000);
            this.m_ByfaTemp_C = byfaThermometer / 16.0;
            // Bits 12 to 18 are unsigned, so the drift ranges from 0 to 127/16 = 7.9375.
            uint tempDrift = (latchValue & 0x0007F000) >> 12;
            this.m_ExpectedTempDrift_C = tempDrift / 16.0;
            // Bits 0 to 11 are two's complement like the thermometer field, giving -128.0 to
            // 127.9375 in steps of 0.0625.
            int expectedOffset = (int) (latchValue & 0x00000FFF);
            if ((expectedOffset & 0x0800) != 0) expectedOffset |= unchecked((int) 0xFFFFF000);
            this.m_ExpectedOffset_MHz = expectedOffset / 16.0;
        }

        public DriftElement(double ExpectedOffset_MHz, double ExpectedTempDrift_C, double ByfaTemp_C)
        {
            m_ExpectedOffset_MHz = ExpectedOffset_MHz;
            m_ExpectedTempDrift_C = ExpectedTempDrift_C;
            m_ByfaTemp_C = ByfaTemp_C;
            m_AlreadyRetrieved = false;
        }

        public double ExpectedOffset_MHz
        {
            get {
                return m_ExpectedOffset_MHz;
            }
        }

        public double ExpectedTempDrift_C
        {
            get {
                return m_ExpectedTempDrift_C;
            }
        }

        public double ByfaTemp_C
        {
            get {
                return m_ByfaTemp_C;
            }
        }

        public bool AlreadyRetrieved
        {
            get {
                return m_AlreadyRetrieved;
            }
        }

    }

    public class DriftQueue
    {
        private int m_MaxQueueSize;
        private DriftElement m_LastItemAdded;

        private System.Collections.Generic.Queue<DriftElement> m_Queue;

        public DriftQueue(int queueSize)
        {
            m_MaxQueueSize = queueSize;
            m_Queue = new System.Collections.Generic.Queue<DriftElement>(m_MaxQueueSize);
            m_LastItemAdded = null;
        }

        public bool Enqueue(DriftElement newItem)
        {
            // Evicts the oldest record before adding once the count reaches capacity. Capacity
            // must be at least 1, because with 0 this dequeues from an empty queue and throws.
            if(m_Queue.Count >= m_MaxQueueSize)
                m_Queue.Dequeue();
            m_Queue.Enqueue(newItem);
            m_LastItemAdded = newItem;
            return true;
        }

        public DriftElement Dequeue()
        {
            return m_Queue.Dequeue();
        }

        public DriftElement Peak()
        {
            return m_Queue.Peek();
        }

        public void Clear()
        {
            if(m_Queue != null) m_Queue.Clear();
        }

        public DriftElement[] ToArray()
        {
            return m_Queue.ToArray();
        }

        public int MaxSize()
        {
            return m_MaxQueueSize;
        }
    }

}
