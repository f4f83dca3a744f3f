/*
 * Maps a table of ratio values to latch codes, keeps the current value between MinValue and
 * MaxValue, and writes the chosen code to ValueLatch. SetCurrentValue looks up a code for a value,
 * SetLatchValue accepts only codes present in the table, and reads map the latch code back to a
 * value. After each change, the settling time is waited out or queued; when a SettlingLatch
 * exists, the count already loaded into that latch covers it instead. Subclasses fill the table
 * through InitValueMap before setting the limits, and Bind must run before any latch access.
 */
using System.Collections.Generic;
using Agilent.Physics.Logical;
using Agilent.Physics.Timing;

namespace HADS
{
    public class GainRatio : LogicalMeasHW
    {
        public ManagedLatch SettlingLatch;
        public ManagedLatch ValueLatch;
        /// <summary>
        /// Maps each value to its latch code; one code may appear under several values, but each
        /// value has only one code.
        /// </summary>
        Dictionary<double, int> m_ValueMap;
        double m_CurrentValue;
        double m_MinValue;
        double m_MaxValue;
        double m_Multiplier;
        /// <summary>
        /// Holds the last written or read code, which is also the fallback when a value has no
        /// exact table entry.
        /// </summary>
        int m_CurrentLatchSetting;
        int m_MinLatchSetting;
        int m_MaxLatchSetting;
        double m_SettlingInMilliSecs;
        double m_SettlingPeriodDurationInSecs;

        public GainRatio()
        {
            m_ValueMap = new Dictionary<double, int>();
            // Until MinValue and MaxValue are set, the clamps do not restrict anything, on values
            // or on latch codes.
            m_MinValue = double.MinValue;
            m_MaxValue = double.MaxValue;
            m_MinLatchSetting = int.MinValue;
            m_MaxLatchSetting = int.MaxValue;
            m_Multiplier = 1.0;
            // Length of one settling-latch count in seconds, used to convert milliseconds into
            // counts.
            m_SettlingPeriodDurationInSecs = 1.6e-6;
        }

        virtual public double CurrentValue
        {
            get
            {
                return GetCurrentValue();
            }
            set
            {
                SetCurrentValue(value, false);
            }
        }

        virtual public double MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                // The matching code is looked up in the table. If the value is not a key,
                // TryGetValue leaves the code at 0, so the table must already hold the limit
                // value. Sync forces the lookup even when the value is unchanged.
                if (value != m_MinValue || Sync)
                {
                    m_MinValue = value;
                    m_ValueMap.TryGetValue(value, out m_MinLatchSetting);
                }
            }
        }

        virtual public double MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                // Uses the same lookup as MinValue; for example, BBIQGain's MaxValue of 8.0 gives
                // code 3.
                if (value != m_MaxValue || Sync)
                {
                    m_MaxValue = value;
                    m_ValueMap.TryGetValue(value, out m_MaxLatchSetting);
                }
            }
        }

        public double Multiplier
        {
            get
            {
                return m_Multiplier;
            }
            set
            {
                m_Multiplier = value;
            }
        }

        virtual public double SettlingInMilliSecs
        {
            get
            {
                return m_SettlingInMilliSecs;
            }
            set
            {
                m_SettlingInMilliSecs = value;
                if (SettlingLatch != null && SettlingLatch.Bound == true)
                {
                    // Converts milliseconds to a truncated count of settling periods; with the
                    // default 1.6 µs period, 30 ms gives 0.03 / 1.6e-6 = 18750. Without a bound
                    // SettlingLatch, the time is only stored.
                    ulong latchValue = (ulong)((value / 1000.0) / m_SettlingPeriodDurationInSecs);
                    SettlingLatch.Set(latchValue);
                }
            }
        }

        virtual public bool Locked
        {
            get
            {
                bool lockState = false;
                // Reports unlocked, and ignores lock changes, until ValueLatch exists and is
                // bound.
                if (ValueLatch != null && ValueLatch.Bound == true)
                {
                    lockState = ValueLatch.Lock;
                }
                return lockState;
            }
            set
            {
                if (ValueLatch != null && ValueLatch.Bound == true)
                {
                    ValueLatch.Lock = value;
                }
            }
        }

        public double SettlingPeriodDurationInSecs
        {
            get
            {
                return m_SettlingPeriodDurationInSecs;
            }
            set
            {
                m_SettlingPeriodDurationInSecs = value;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);
        }

        virtual public double GetCurrentValue()
        {
            double value = m_CurrentValue;
            int latchValue = 0;
            // The result comes from the latch code, read from hardware or the cache, mapped back
            // through the table; the cached value serves only as the fallback inside
            // GetValueMapping.
            latchValue = GetLatchValue();
            value = GetValueMapping(latchValue);
            return value;
        }

        virtual public void SetCurrentValue(double value, bool settleNow)
        {
            int latchValue = 0;
            // A locked latch leaves both the hardware and the cache unchanged.
            if (Locked == true)
            {
                return;
            }
            // Clamps at the limits, so 10.0 becomes 8.0 in BBIQGain; while the limits hold their
            // constructor defaults, nothing is clamped.
            if (value >= m_MaxValue)
            {
                value = m_MaxValue;
            }
            else if (value <= m_MinValue)
            {
                value = m_MinValue;
            }
            // A repeat of the current value is skipped unless Sync is set, as during Init.
            if (m_CurrentValue != value || Sync == true)
            {
                // A value inside the limits that has no exact table entry keeps the current code,
                // while the cached value still takes the requested number.
                m_CurrentLatchSetting = latchValue = GetLatchMapping(value);
                SetLatch(m_CurrentLatchSetting);
                m_CurrentValue = value;
                if (SettlingInMilliSecs > 0)
                {
                    // Without a SettlingLatch, settling happens in software: flush and block when
                    // settleNow is set, otherwise queue the time in whole microseconds. With a
                    // SettlingLatch, the count written through SettlingInMilliSecs is already in
                    // hardware, so only the buffered writes are flushed.
                    if (SettlingLatch == null)
                    {
                        if (settleNow == true)
                        {
                            FlushIoBuffers();
                            SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }
            }
        }
        virtual public int GetLatchValue()
        {
            // ReadLatchValue decides between reading the code from hardware, which also refreshes
            // the cache, and returning the cached code.
            if (ReadLatchValue == true)
            {
                int setLatchValue = 0;
                ValueLatch.Get(ref setLatchValue);
                m_CurrentLatchSetting = setLatchValue;
            }
            return (m_CurrentLatchSetting);
        }

        virtual public void SetLatchValue(int latchValue)
        {
            SetLatchValue(latchValue,false);
        }

        virtual public void SetLatchValue(int latchValue, bool settleNow)
        {
            if (Locked == true)
            {
                return;
            }
            // Codes absent from the table and repeats of the current code are ignored without
            // error; unlike SetCurrentValue, no MinValue or MaxValue clamp applies.
            if (m_ValueMap.ContainsValue(latchValue) && latchValue != m_CurrentLatchSetting)
            {
                SetLatch(latchValue);
                if (SettlingInMilliSecs > 0)
                {
                    if (SettlingLatch == null)
                    {
                        if (settleNow == true)
                        {
                            FlushIoBuffers();
                            SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }
                // The cache is updated only after the write and settling, and the value is derived
                // from the code, so code 2 gives 4.0 in BBIQGain.
                m_CurrentLatchSetting = latchValue;
                m_CurrentValue = GetValueMapping(m_CurrentLatchSetting);
            }
        }

        /// <summary>
        /// The limits take precedence over the table: anything at or above MaxValue gets the max
        /// code, and anything at or below MinValue gets the min code. Otherwise only an exact key
        /// matches, so in BBIQGain 4.0 gives 2 while 3.0 returns the current code unchanged.
        /// </summary>
        virtual public int GetLatchMapping(double value)
        {
            int latchValue = m_CurrentLatchSetting;
            if (value >= m_MaxValue)
            {
                latchValue = m_MaxLatchSetting;
            }
            else if (value <= m_MinValue)
            {
                latchValue = m_MinLatchSetting;
            }
            else if (m_ValueMap.ContainsKey(value) == true)
            {
                latchValue = m_ValueMap[value];

            }
            return (latchValue);
        }

        /// <summary>
        /// Codes at or beyond either limit code give the limit value. Other codes are found by a
        /// linear search of the table, taking whichever matching entry the enumeration reaches
        /// first. An unknown code yields the cached current value.
        /// </summary>
        virtual public double GetValueMapping(int latchValue)
        {
            double value = m_CurrentValue;
            if (latchValue >= m_MaxLatchSetting)
            {
                value = m_MaxValue;
            }
            else if (latchValue <= m_MinLatchSetting)
            {
                value = m_MinValue;
            }
            else
            {
                foreach (KeyValuePair<double, int> item in m_ValueMap)
                {
                    if (item.Value == latchValue)
                    {
                        value = item.Key;
                        break;
                    }
                }
            }
            return (value);
        }

        /// <summary>
        /// This is where the code reaches hardware; subclasses can override it to change how the
        /// code is written.
        /// </summary>
        virtual protected void SetLatch(int latchValue)
        {
            ValueLatch.Set(latchValue);
        }

        /// <summary>
        /// ValueLatch is required; SettlingLatch is bound only when configured.
        /// </summary>
        protected void BindBaseLatches(HardwareManager hardwareManager)
        {
            ValueLatch.Bind(hardwareManager);
            if (SettlingLatch != null)
            {
                SettlingLatch.Bind(hardwareManager);
            }
        }

        protected void InitValueMap(double value, int latchValue)
        {
            // Uses indexer assignment, so adding a value twice replaces its earlier code instead
            // of throwing.
            m_ValueMap[value] = latchValue;
        }
    }
}
