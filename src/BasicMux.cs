/*
 * Drives a multiplexer select latch, clamping requested selections to a configurable range (0 to 3
 * by default). When a settling time is set, it either waits the time out at once or queues it.
 * Bind must be called before any read or write, because every access goes through MuxSelectLatch.
 * The CurrentMuxValue setter always queues settling rather than waiting.
 */
using Agilent.Physics.Timing;

namespace HADS
{
    public class BasicMux : LogicalMeasHW
    {
        // Public variables
        public ManagedLatch MuxSelectLatch;
        // Private variables
        private int m_MinMuxValue;
        private int m_MaxMuxValue;
        /// <summary>
        /// Defaults to 0, which skips settling entirely.
        /// </summary>
        private double m_SettlingInMilliSecs;

        public BasicMux()
        {
            m_MinMuxValue = 0;
            m_MaxMuxValue = 3;
        }

        /// <summary>
        /// The selection is read back from the latch on each get rather than cached.
        /// </summary>
        public int CurrentMuxValue
        {
            get
            {
                int muxValue = 0;
                MuxSelectLatch.Get(ref muxValue);
                return muxValue;
            }
            set
            {
                SetCurrentMuxValue(value, false);
            }
        }

        public int MinMuxValue
        {
            get
            {
                return m_MinMuxValue;
            }
            set
            {
                if (value != m_MinMuxValue || Sync == true)
                {
                    m_MinMuxValue = value;
                }
            }
        }

        public int MaxMuxValue
        {
            get
            {
                return m_MaxMuxValue;
            }
            set
            {
                if (value != m_MaxMuxValue || Sync == true)
                {
                    m_MaxMuxValue = value;
                }
            }
        }


        public double SettlingInMilliSecs
        {
            get
            {
                return m_SettlingInMilliSecs;
            }
            set
            {
                if (value != m_SettlingInMilliSecs || Sync == true)
                {
                    m_SettlingInMilliSecs = value;
                }
            }
        }

        override public void Bind(HardwareManager hardwareManager)
        {
            MuxSelectLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Does nothing while the latch is locked. Out-of-range requests are clamped, so 5 becomes
        /// 3 with the default limits. The latch is written only when its contents differ, so
        /// repeating the same selection causes no write and no settling.
        /// </summary>
        public void SetCurrentMuxValue(int value, bool settleNow)
        {
            if (MuxSelectLatch.Lock)
            {
                return;
            }
            if (value > m_MaxMuxValue)
            {
                value = m_MaxMuxValue;
            }
            if (value < m_MinMuxValue)
            {
                value = m_MinMuxValue;
            }
            int return_value = 0;
            MuxSelectLatch.Get(ref return_value);
            if (return_value != value)
            {
                MuxSelectLatch.Set(value);
                // With settleNow, the buffered writes are flushed and the caller blocks for the
                // settling time in seconds. Otherwise the time is converted to whole microseconds
                // and queued, so 2.5 ms becomes 2500.
                if (SettlingInMilliSecs > 0)
                {
                    if (settleNow == true)
                    {
                        FlushIoBuffers();
                        SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
                    }
                    else
                    {
                        m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(SettlingInMilliSecs * 1000));
                    }
                }
            }
        }
    }
}
