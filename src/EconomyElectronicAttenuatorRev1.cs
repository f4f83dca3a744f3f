/*
 * Controls a five-bit electronic attenuator word on one latch in 2 dB steps from 0 to 8 dB, using
 * the constructor's value map to go between dB and latch words. A dB write first sends a
 * calibration word to the RF preamp found at Bind, then maps the value. Only if the new word
 * differs from what the latch holds does it write the word and queue the longest settling time
 * among the bits that change. Bind must run before Init or any write, because every write uses
 * that preamp reference. Reading scans the map for the first key whose value matches the latch.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.Physics.HardwareManager;

namespace HADS
{
  public class EconomyElectronicAttenuatorRev1 : Gain
  {
    private const uint m_maxLatchSetting = 6;
    private const uint m_minLatchSetting = 0;
    /// <summary>
    /// 0x1F + 1 = 0x20, one past every five-bit word, so it cannot be taken for a real setting.
    /// </summary>
    private const uint InvalidLatchValue = (uint)AttenLatchBitsValue.EnableLowEattAllBits + 1;

    private enum AttenLatchBitsValue
    {
      EnableEatt0d5Bits = 0x08,
      EnableLowEatt1Bits = 0x10,
      EnableLowEatt2Bits = 0x02,
      EnableLowEatt4Bits = 0x04,
      EnableLowEatt8Bits = 0x01,
      EnableLowEattAllBits = 0x1f, // Bit 1 ==> Eatt 8dB
                                   // Bit 2 ==> Eatt 2dB
                                   // Bit 3 ==> Eatt 4dB
                                   // Bit 4 ==> Eatt 0.5dB
                                   // Bit 5 ==> Eatt 1dB
      Eatt1dBShift = 4,
      Eatt0d5dBShift = 3,
      Eatt4dBShift = 2,
      Eatt2dBShift = 1,
      Eatt8dBShift = 0,
      Eatt8dB = 80,
      Eatt4dB = 40,
      Eatt2dB = 20,
      Eatt1dB = 10,
      Eatt0d5dB = 5,
    }

    public EconomyElectronicAttenuatorRev1()
    {
      m_sync = true;

      // 0 dB and 2 dB both map to word 0, so the getter reports whichever of the two keys the map
      // yields first for that word.
      InitValueMap(0, 0);
      InitValueMap(2, 0);
      InitValueMap(4, (int)(AttenLatchBitsValue.EnableLowEatt2Bits));
      InitValueMap(6, (int)(AttenLatchBitsValue.EnableLowEatt4Bits));
      // 8 dB uses word 6, the union of the 4 dB word 0x02 and the 6 dB word 0x04.
      InitValueMap(8, 6);

      MaxValueInDB = 8;
      MinValueInDB = 0;
      StepValueInDB = 2.0;

      m_sync = false;
    }

    public ManagedLatch LowBandElecAttLatch;
    protected EconomyRFPreampGainRev1 m_RFPreampGain;

    public override double CurrentValueInDB
    {
      get
      {
        double valInDB = 0;
        uint woLatchSetting = 0;

        LowBandElecAttLatch.Get(ref woLatchSetting);

        foreach (KeyValuePair<double, int> item in m_ValueMap)
        {
          if (woLatchSetting == item.Value)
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
        SetAttValueInDBToHw(value);
      }
    }

    /// <summary>
    /// Per-bit settling times in milliseconds; GetSettlingTime picks the largest among the bits
    /// that flip.
    /// </summary>
    protected double m_SettlingInMilliSecsLowBandAtt0d5dB;
    public virtual double SettlingInMilliSecsLowBandAtt0d5dB
    {
      get
      {
        return m_SettlingInMilliSecsLowBandAtt0d5dB;
      }
      set
      {
        m_SettlingInMilliSecsLowBandAtt0d5dB = value;
      }
    }

    protected double m_SettlingInMilliSecsLowBandAtt1dB;
    public virtual double SettlingInMilliSecsLowBandAtt1dB
    {
      get
      {
        return m_SettlingInMilliSecsLowBandAtt1dB;
      }
      set
      {
        m_SettlingInMilliSecsLowBandAtt1dB = value;
      }
    }

    protected double m_SettlingInMilliSecsLowBandAtt2dB;
    public virtual double SettlingInMilliSecsLowBandAtt2dB
    {
      get
      {
        return m_SettlingInMilliSecsLowBandAtt2dB;
      }
      set
      {
        m_SettlingInMilliSecsLowBandAtt2dB = value;
      }
    }

    protected double m_SettlingInMilliSecsLowBandAtt4dB;
    public virtual double SettlingInMilliSecsLowBandAtt4dB
    {
      get
      {
        return m_SettlingInMilliSecsLowBandAtt4dB;
      }
      set
      {
        m_SettlingInMilliSecsLowBandAtt4dB = value;
      }
    }

    protected double m_SettlingInMilliSecsHighBandAtt8dB;
    public virtual double SettlingInMilliSecsHighBandAtt8dB
    {
      get
      {
        return m_SettlingInMilliSecsHighBandAtt8dB;
      }
      set
      {
        m_SettlingInMilliSecsHighBandAtt8dB = value;
      }
    }

    /// <summary>
    /// Splits a dB value into attenuator bits at 0.1 dB resolution, each stage taking what the
    /// larger stages leave. Example 6.5 dB gives tenths 65. Then 65/80 = 0 for bit 0, 65%80/40 = 1
    /// into bit 2, 65%40/20 = 1 into bit 1, 65%20/10 = 0 into bit 4 and 65%10/5 = 1 into bit 3,
    /// giving 0x0E. The int cast truncates, so 6.59 dB also gives 65.
    /// </summary>
    private int GetLatchValueFromInput(double dBValue)
    {
      int portPins = 0;
      int remainder = 0; 

      //converting to 0.1dB LSB precision
      remainder = (int)(dBValue * 10) % (int)(AttenLatchBitsValue.Eatt8dB);
      portPins = (int)(dBValue * 10) / (int)(AttenLatchBitsValue.Eatt8dB);
      portPins |= (remainder / (int)(AttenLatchBitsValue.Eatt4dB)) << (int)(AttenLatchBitsValue.Eatt4dBShift);

      remainder = (int)(dBValue * 10) % (int)(AttenLatchBitsValue.Eatt4dB);
      portPins |= (remainder / (int)(AttenLatchBitsValue.Eatt2dB)) << (int)(AttenLatchBitsValue.Eatt2dBShift);

      remainder = (int)(dBValue * 10) % (int)(AttenLatchBitsValue.Eatt2dB);
      portPins |= (remainder / (int)(AttenLatchBitsValue.Eatt1dB)) << (int)(AttenLatchBitsValue.Eatt1dBShift);

      remainder = (int)(dBValue * 10) % (int)(AttenLatchBitsValue.Eatt1dB);
      portPins |= (remainder / (int)(AttenLatchBitsValue.Eatt0d5dB)) << (int)(AttenLatchBitsValue.Eatt0d5dBShift);

      return portPins;
    }

    public override void Bind(HardwareManager hwMgr)
    {
      LowBandElecAttLatch.Bind(hwMgr);

      // The as cast leaves m_RFPreampGain null if the hardware under that name is not an
      // EconomyRFPreampGainRev1, and SetAttValueInDBToHw calls it without a check.
      m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
    }

    public override void Init()
    {
      m_sync = true;

      // Goes through the property setter, so Init sends the calibration word and drives the latch
      // to word 0 unless it is locked or already there.
      CurrentValueInDB = 0;

      m_sync = false;
    }

    public override int GetLatchMapping(double arg)
    {
      int latchValue = (int)InvalidLatchValue;

      if (arg >= m_MaxValueInDB)
      {
        latchValue = (int)m_maxLatchSetting;
      }
      else if (arg <= m_MinValueInDB)
      {
        latchValue = (int)m_minLatchSetting;
      }
      else
      {
        // Rounds down to a 2 dB key: 5.3 dB gives floor(2.65) = 2, key 4 and word 0x02, while 3 dB
        // gives key 2 and word 0. Strictly between 0 and 8, the keys 0, 2, 4 and 6 always exist.
        int tmp = (int)Math.Floor(arg / m_StepValueInDB);
        latchValue = m_ValueMap[m_StepValueInDB * tmp];
      }

      return latchValue;
    }

    protected bool SetAttValueInDBToHw(double arg)
    {
      if (LowBandElecAttLatch.Lock)
      {
        return false;
      }
      //for EATT_CAL measurement need to disable PA
      m_RFPreampGain.SetLatchValueForEATT_CAL((int)AttenLatchBitsValue.EnableEatt0d5Bits | (int)AttenLatchBitsValue.EnableLowEatt2Bits);

      // The calibration word 0x08 | 0x02 = 0x0A has already gone to the preamp here, even when no
      // latch change follows.
      uint newLatchSetting = (uint)GetLatchMapping(arg);

      if (newLatchSetting == InvalidLatchValue)
      {
        return false;
      }

      uint oldLatchSetting = 0;
      LowBandElecAttLatch.Get(ref oldLatchSetting);

      // True is returned also when the latch already holds the new word; false comes only from a
      // lock or the sentinel.
      if (newLatchSetting != oldLatchSetting)
      {
        double settlingTime = GetSettlingTime(oldLatchSetting, newLatchSetting);

        uint outValue = newLatchSetting & (uint)AttenLatchBitsValue.EnableLowEattAllBits;
        LowBandElecAttLatch.Set(outValue);

        if (settlingTime > 0)
        {
          // Settling time is kept in milliseconds and queued in microseconds, so 0.2 ms is queued
          // as 200.
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingTime * 1000));
        }
      }

      return true;
    }

    /// <summary>
    /// Example 4 dB to 6 dB: old 0x02 and new 0x04 differ in the 0x04 and 0x02 bits, so the result
    /// is the larger of the 4 dB and 2 dB settling times; unchanged bits add nothing.
    /// </summary>
    protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting)
    {
      double maxSettlingTime = 0.0;

      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt8dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt4dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt2dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt1Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt1dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableEatt0d5Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt0d5dB); 

      return maxSettlingTime;
    }

    protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
    {
      // Passes the running maximum through unless this bit differs between old and new and its own
      // time is larger.
      if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
      {
        if (maxSettlingTime < currAttBitSettlingTime)
        {
          maxSettlingTime = currAttBitSettlingTime;
        }
      }

      return maxSettlingTime;
    }
  }
}
