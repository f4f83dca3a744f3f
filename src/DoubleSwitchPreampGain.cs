/*
 * Drives a gain stage built from two one-bit switch latches, treating them as one two-bit word
 * with the high latch in bit 1 and the low latch in bit 0. Reads combine both latches and look the
 * word up in m_ValueMap to find its dB key. Writes clamp the dB request, map it to a word and
 * split it back across the two latches. They then wait, queue or flush for settling. Every write
 * path returns without touching hardware while either latch is locked.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.Physics.HardwareManager;

namespace HADS
{
  public class DoubleSwitchPreampGain : Gain
  {
    /// <summary>
    /// Holds both masks and shift counts in one enum, so HighLatchShift and EnableLowLatchBits
    /// share the value 1; each member is cast to int where it is used.
    /// </summary>
    private enum LatchBits
    {
      EnableLowLatchBits = 0x01,
      EnableHighLatchBits = 0x02,
      LowLatchShift = 0,
      HighLatchShift = 1
    }

    public ManagedLatch LowSwitchLatch;
    public ManagedLatch HighSwitchLatch;

    public override double CurrentValueInDB
    {
      get
      {
        int lowBandPreampGain = 0;
        int highBandPreampGain = 0;
        int currentLatchValue = 0;
        double valInDB = 0;

        LowSwitchLatch.Get(ref lowBandPreampGain);
        HighSwitchLatch.Get(ref highBandPreampGain);

        currentLatchValue = ((highBandPreampGain << (int)(LatchBits.HighLatchShift)) |
                      (lowBandPreampGain << (int)(LatchBits.LowLatchShift)));

        // Linear search for the first key whose value equals the two-bit word; if no entry
        // matches, the getter returns 0 dB.
        foreach (KeyValuePair<double, int> item in m_ValueMap)
        {
          if (item.Value == currentLatchValue)
          {
            valInDB = item.Key;
            break;
          }
        }

        return valInDB;
      }
      [BRT::Trace]
      set
      {
        SetCurrentValueInDB(value, false);
      }
    }

    public override void Bind(HardwareManager hwMgr)
    {
      LowSwitchLatch.Bind(hwMgr);
      HighSwitchLatch.Bind(hwMgr);
    }

    [BRT::Trace]
    public override void SetCurrentValueInDB(double arg, bool settleNow)
    {
      if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
      {
        return;
      }

      // Convert arg into a valid value.
      if (arg >= m_MaxValueInDB)
      {
        arg = m_MaxValueInDB;
      }
      else if (arg <= m_MinValueInDB)
      {
        arg = m_MinValueInDB;
      }

      // GetLatchMapping is inherited and receives the value after clamping to the dB limits.
      int getLatchValue = this.GetLatchMapping(arg);

      int lowCurrSetting = 0;
      LowSwitchLatch.Get(ref lowCurrSetting);
      int highCurrSetting = 0;
      HighSwitchLatch.Get(ref highCurrSetting);
      int setLatchValue = ((highCurrSetting << (int)(LatchBits.HighLatchShift)) |
                     (lowCurrSetting << (int)(LatchBits.LowLatchShift)));

      // Only a change of the two-bit word reaches the latches and the settling step, so repeating
      // the current setting costs no write and no wait.
      if (getLatchValue != setLatchValue)
      {
        int value = getLatchValue & (int)(LatchBits.EnableLowLatchBits);
        LowSwitchLatch.Set(value);
        // Example: word 0x02 writes 0x02 & 0x01 = 0 to the low latch and (0x02 & 0x02) >> 1 = 1 to
        // the high latch.
        value = (getLatchValue & (int)(LatchBits.EnableHighLatchBits)) >> ((int)(LatchBits.HighLatchShift));
        HighSwitchLatch.Set(value);

        if (SettlingInMilliSecs > 0.0)
        {
          // With no settling latch, settleNow flushes buffered writes and blocks for the time in
          // seconds (1.5 ms gives 0.0015); otherwise the time is queued in microseconds (1500).
          // With a settling latch present, the writes are only flushed.
          if (SettlingLatch == null)
          {
            if (settleNow)
            {
              this.FlushIoBuffers();
              Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
            }
            else
            {
              m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
            }
          }
          else
            this.FlushIoBuffers();
        }
      }
    }

    [BRT::Trace]
    public override int GetLatchValue()
    {
      int lowLatchValue = 0;
      int highLatchValue = 0;
      int combinedlatchValue;

      LowSwitchLatch.Get(ref lowLatchValue);
      HighSwitchLatch.Get(ref highLatchValue);

      combinedlatchValue = ((highLatchValue << (int)(LatchBits.HighLatchShift)) |
                     (lowLatchValue << (int)(LatchBits.LowLatchShift)));

      return combinedlatchValue;
    }

    [BRT::Trace]
    public override void SetLatchValue(int arg, bool settleNow)
    {
      if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
      {
        return;
      }

      // Accepts arg only when it is a value in m_ValueMap, and ignores any other word without
      // signalling. Unlike SetCurrentValueInDB, it rewrites the latches even when they already
      // hold arg.
      foreach (KeyValuePair<double, int> item in m_ValueMap)
      {
        if (item.Value == arg)
        {
          int value = arg & (int)(LatchBits.EnableLowLatchBits);
          LowSwitchLatch.Set(value);
          value = (arg & (int)(LatchBits.EnableHighLatchBits)) >> ((int)(LatchBits.HighLatchShift));
          HighSwitchLatch.Set(value);

          if (SettlingInMilliSecs > 0.0)
          {
            if (SettlingLatch == null)
            {
              if (settleNow)
              {
                this.FlushIoBuffers();
                Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
              }
              else
              {
                m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000));
              }
            }
            else
              this.FlushIoBuffers();
          }

          break;
        }
      }
    }
  }
}
