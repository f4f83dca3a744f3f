/*
 * Extends the electronic attenuator with a 16 dB stage on a second latch, making a nine-bit word:
 * the low byte on LowBandElecAttLatch and bit 8 on LowBandElecAtt16dBLatch. Reads join the latches
 * as upper << 8 | lower and search the value map. Writes send a calibration word to the RF preamp
 * found at Bind and map the dB value to a word. When that word differs from the joined latches,
 * the write splits it across both latches and queues the longest settling time of the changed
 * bits. Bind must precede Init and any write.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.Physics.HardwareManager;

namespace HADS
{
  public class EconomyElectronicAttenuatorRev2 : Gain
  {
    /// <summary>
    /// Requests at or above 16 dB select word 0x100, the 16 dB stage alone.
    /// </summary>
    private const uint m_maxLatchSetting = (uint)AttenLatchBitsValue.EnableLowEatt16Bits;
    private const uint m_minLatchSetting = 0;
    /// <summary>
    /// 0x1FF + 1 = 0x200, above every nine-bit word.
    /// </summary>
    private const uint InvalidLatchValue = (uint)AttenLatchBitsValue.EnableLowEattAllBits + 1;

    private enum AttenLatchBitsValue
    {
      EnableEatt0d5Bits = 0x08,
      EnableLowEatt1Bits = 0x10,
      EnableLowEatt2Bits = 0x02,
      EnableLowEatt4Bits = 0x04,
      EnableLowEatt8Bits = 0x01,
      EnableLowEatt16Bits = 0x100,
      EnableLowEattAllBits = 0x01FF, // Bit 8 ==> Eatt 16dB
    }

    private int ShiftBits;
    private int MaskBits;

    public EconomyElectronicAttenuatorRev2()
    {
      m_sync = true;

      InitValueMap(0, 0);
      InitValueMap(2, 0);
      InitValueMap(4, (int)(AttenLatchBitsValue.EnableLowEatt2Bits));
      InitValueMap(6, (int)(AttenLatchBitsValue.EnableLowEatt4Bits));
      InitValueMap(8, 6);
      // Only 0, 2, 4, 6, 8 and 16 are keys; requests between 8 and 16 dB are resolved by
      // GetLatchMapping walking down to the 8 dB key.
      InitValueMap(16, (int)(AttenLatchBitsValue.EnableLowEatt16Bits));

      MaxValueInDB = 16;
      MinValueInDB = 0;
      StepValueInDB = 2.0;

      // ShiftBits and MaskBits split a word into the 16 dB latch (bit 8 and up) and the low latch
      // (bits 0 to 7).
      ShiftBits = 8;
      MaskBits = 0xFF;

      m_sync = false;
    }

    public ManagedLatch LowBandElecAttLatch;
    public ManagedLatch LowBandElecAtt16dBLatch;
    protected EconomyRFPreampGainRev1 m_RFPreampGain;

    public override double CurrentValueInDB
    {
      get
      {
        double valInDB = 0;
        int lowerByteLsetting = 0;
        int upperByteLsetting = 0;

        int woLatchSetting = 0;

        LowBandElecAttLatch.Get(ref lowerByteLsetting);
        LowBandElecAtt16dBLatch.Get(ref upperByteLsetting);

        // Example: upper 1 and lower 0 join to 0x100, the 16 dB key; word 0 matches both the 0 and
        // 2 dB keys, and the first one found is returned.
        woLatchSetting = (upperByteLsetting << ShiftBits) | lowerByteLsetting;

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

    protected double m_SettlingInMilliSecsHighBandAtt16dB;
    public virtual double SettlingInMilliSecsHighBandAtt16dB
    {
      get
      {
        return m_SettlingInMilliSecsHighBandAtt16dB;
      }
      set
      {
        m_SettlingInMilliSecsHighBandAtt16dB = value;
      }
    }

    public override void Bind(HardwareManager hwMgr)
    {
      LowBandElecAttLatch.Bind(hwMgr);
      LowBandElecAtt16dBLatch.Bind(hwMgr);

      m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
    }

    public override void Init()
    {
      m_sync = true;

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
        // Example 13 dB: floor(6.5) = 6, keys 12 and 10 are absent, so the loop stops at 8 and
        // returns word 6. The loop always ends, because arg is above 0 here, tmp starts at 0 or
        // more and key 0 exists.
        int tmp = (int)Math.Floor(arg / m_StepValueInDB);
        // 10, 12 and 14 dB have no key of their own and round down to the 8 dB key.
        while (!m_ValueMap.TryGetValue(m_StepValueInDB * tmp, out latchValue))
        {
          tmp--;
        }
      }

      return latchValue;
    }

    protected bool SetAttValueInDBToHw(double arg)
    {
      if (LowBandElecAttLatch.Lock)
      {
        return false;
      }

      // 0x08 | 0x04 | 0x01 = 0x0D, sent to the preamp on every unlocked write even when no latch
      // changes afterwards.
      int laten_cal_val = (int)AttenLatchBitsValue.EnableEatt0d5Bits | (int)AttenLatchBitsValue.EnableLowEatt4Bits | (int)AttenLatchBitsValue.EnableLowEatt8Bits;
      m_RFPreampGain.SetLatchValueForEATT_CAL(laten_cal_val);

      uint newLatchSetting = (uint)GetLatchMapping(arg);

      if (newLatchSetting == InvalidLatchValue)
      {
        return false;
      }

      uint oldLatchSetting1 = 0;
      uint oldLatchSetting2 = 0;
      uint oldLatchSetting = 0;

      LowBandElecAttLatch.Get(ref oldLatchSetting1);
      LowBandElecAtt16dBLatch.Get(ref oldLatchSetting2);
      // Rebuilds the nine-bit word from both latches so it compares with the mapped word in the
      // same layout.
      oldLatchSetting = (uint)(oldLatchSetting2 << ShiftBits) | oldLatchSetting1;

      if (newLatchSetting != oldLatchSetting)
      {
        double settlingTime = GetSettlingTime(oldLatchSetting, newLatchSetting);

        // Example 16 dB: word 0x100 writes 0 to the low latch and 1 to the 16 dB latch; 8 dB
        // writes 6 and 0.
        int outValue1 = (int)newLatchSetting & (int)(MaskBits);
        int outValue2 = (int)newLatchSetting >> ShiftBits;

        LowBandElecAttLatch.Set(outValue1);
        LowBandElecAtt16dBLatch.Set(outValue2);

        if (settlingTime > 0)
        {
          // Milliseconds become queued microseconds: 0.5 ms is queued as 500.
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingTime * 1000));
        }
      }
      return true;
    }

    protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting)
    {
      double maxSettlingTime = 0.0;

      // m_maxLatchSetting (0x100) serves as the mask for the 16 dB bit. Example 8 dB to 16 dB: old
      // 0x006 and new 0x100 differ in the 16, 4 and 2 dB bits, so the largest of those three times
      // is returned.
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, m_maxLatchSetting, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt16dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt8dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt4dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt2dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt1Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt1dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableEatt0d5Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt0d5dB); 
      
      return maxSettlingTime;
    }

    protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
    {
      // Keeps the running maximum unless this bit flips and its settling time is larger.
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
