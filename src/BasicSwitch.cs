using System;

namespace HADS
{
    /// <summary>
    /// A two-position switch driven by one latch. Each position writes its latch code; negative
    /// logic swaps the codes. A write is skipped when the switch already sits at the position,
    /// unless Sync is set.
    /// </summary>
    public class BasicSwitch : LogicalMeasHW
    {
        /// <summary>
        /// Opened and Closed are the two positions; the other names are the same positions under
        /// the names the users of a switch give them.
        /// </summary>
        public enum PositionEnum
        {
            Opened = 0,
            Closed = 1,
            Open = Opened,
            One = Opened,
            False = Opened,
            Two = Closed,
            True = Closed
        }

        public enum SenseEnum
        {
            Positive,
            Negative
        }

        public ManagedLatch SwitchLatch;

        protected int m_latchValueForOpened;
        protected int m_latchValueForClosed;
        protected PositionEnum m_SwitchPosition;
        protected SenseEnum m_SwitchLogic;
        protected double m_SettlingInMilliSecs;

        public BasicSwitch()
        {
            m_latchValueForOpened = 0;
            m_latchValueForClosed = 1;
            m_SwitchPosition = PositionEnum.Opened;
            m_SwitchLogic = SenseEnum.Positive;
            m_SettlingInMilliSecs = 0.0;
        }

        /// <summary>
        /// Setting the logic also sets the latch codes: positive logic opens with 0 and closes
        /// with 1, negative logic the other way round.
        /// </summary>
        public virtual SenseEnum SwitchLogic
        {
            get { return m_SwitchLogic; }
            set
            {
                m_SwitchLogic = value;
                m_latchValueForOpened = (value == SenseEnum.Negative) ? 1 : 0;
                m_latchValueForClosed = (value == SenseEnum.Negative) ? 0 : 1;
            }
        }

        /// <summary>
        /// Time the switch needs after a change; it is queued with HadsHardwareSettling on every
        /// write.
        /// </summary>
        public virtual double SettlingInMilliSecs
        {
            get { return m_SettlingInMilliSecs; }
            set { m_SettlingInMilliSecs = value; }
        }

        public virtual PositionEnum SwitchPosition
        {
            get { return m_SwitchPosition; }
            set
            {
                if ((value != m_SwitchPosition) || m_sync)
                    SetSwitchPosition(value);
            }
        }

        /// <summary>
        /// Writes the latch code of the position and queues the settling time. The position is
        /// only recorded when the write succeeds.
        /// </summary>
        public virtual void SetSwitchPosition(PositionEnum position)
        {
            int latchValue = (position == PositionEnum.Closed) ? m_latchValueForClosed : m_latchValueForOpened;
            if (!SwitchLatch.Set((UInt32)latchValue))
                throw new Exception("BasicSwitch.SetSwitchPosition() - Failed to write latch: " + SwitchLatch.Name);
            m_SwitchPosition = position;
            if (m_SettlingInMilliSecs > 0.0)
                m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
        }

        /// <summary>
        /// As SetSwitchPosition(position), but with settleNow the settling time is waited out here
        /// instead of being queued.
        /// </summary>
        public virtual void SetSwitchPosition(PositionEnum position, bool settleNow)
        {
            if (!settleNow)
            {
                SetSwitchPosition(position);
                return;
            }
            int latchValue = (position == PositionEnum.Closed) ? m_latchValueForClosed : m_latchValueForOpened;
            if (!SwitchLatch.Set((UInt32)latchValue))
                throw new Exception("BasicSwitch.SetSwitchPosition() - Failed to write latch: " + SwitchLatch.Name);
            m_SwitchPosition = position;
            if (m_SettlingInMilliSecs > 0.0)
            {
                FlushIoBuffers();
                Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            SwitchLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Writes the opened position, so the hardware starts in step with the object.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            SwitchPosition = PositionEnum.Opened;
            m_sync = false;
        }
    }
}
