/*
 * Controls a mechanical step attenuator in 10 dB steps from 0 to 70 dB through three latches
 * joined into one three-bit word: the 20 dB latch at bit 0, the 10 dB latch at bit 1 and the 40 dB
 * latch at bit 2. Reads join the latches and search the value map. Writes map the dB value to a
 * word and, if it differs from the joined latches, set all three latches. They then queue the
 * settling time and step counters in the HardwareStatistics object found at Bind. Bind must run
 * before Init.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.Physics.HardwareManager;

namespace HADS
{
  public class EconomyMechanicalAttenuatorRev1 : Gain
  {
    /// <summary>
    /// Higher dB selects a lower word here: 70 dB, the maximum, is word 0, and 0 dB, the minimum,
    /// is word 7.
    /// </summary>
    private const uint m_maxLatchSetting = 0;
    private const uint m_minLatchSetting = (uint)AttenLatchBitsValue.EnableMatt20Bits + 0;
    /// <summary>
    /// 15 lies outside the three-bit words 0 to 7.
    /// </summary>
    private const uint InvalidLatchValue = 15;

    private enum AttenLatchBitsValue
    {
      /// <summary>
      /// All three masks are 0x07, so each mask keeps the whole three-bit word and only the shifts
      /// differ per latch.
      /// </summary>
      EnableMatt10Bits = 0x07,
      EnableMatt20Bits = 0x07,
      EnableMatt40Bits = 0x07,
      Matt10Shift = 1,
      Matt20Shift = 0,
      Matt40Shift = 2,
    }

    public EconomyMechanicalAttenuatorRev1()
    {
      m_sync = true;

      InitValueMap(70, (int)0);
      InitValueMap(60, (int)2);  
      InitValueMap(50, (int)1);
      InitValueMap(40, (int)3);
      InitValueMap(30, (int)4);
      InitValueMap(20, (int)6);
      InitValueMap(10, (int)5);
      InitValueMap(0 ,  (int)7);

      MaxValueInDB = 70;
      MinValueInDB = 0;
      StepValueInDB = 10;
      // Stays null until Bind finds the statistics hardware; writes that change the word call it
      // without a check.
      m_hardwareStatistics = null;
      m_sync = false;
    }

    public ManagedLatch MechAtt10Latch;
    public ManagedLatch MechAtt20Latch;
    public ManagedLatch MechAtt40Latch;

    public override double CurrentValueInDB
    {
      get
      {
        double valInDB = 0;
        uint woLatchSetting = 0;

        //read the latch value and convert to a int value
        MechAtt10Latch.Get(ref woLatchSetting);

        uint woLatchSetting2 = 0;
        MechAtt20Latch.Get(ref woLatchSetting2);

        uint woLatchSetting3 = 0;
        MechAtt40Latch.Get(ref woLatchSetting3);

        //mapping the latch setting into dB
        uint totalLatch = (uint)((woLatchSetting << (int)AttenLatchBitsValue.Matt10Shift |
                         woLatchSetting2 << (int)AttenLatchBitsValue.Matt20Shift |
                         woLatchSetting3 << (int)AttenLatchBitsValue.Matt40Shift));

        //using the valueMap to find the dB that match with the latchSetting
        foreach (KeyValuePair<double, int> item in m_ValueMap)
        {
          if (item.Value == totalLatch)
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

    protected double m_SettlingInMilliSecsFixedAtt10dB;
    public virtual double SettlingInMilliSecsFixedAtt10dB
    {
      get
      {
        return m_SettlingInMilliSecsFixedAtt10dB;
      }
      set
      {
        m_SettlingInMilliSecsFixedAtt10dB = value;
      }
    }

    protected double m_SettlingInMilliSecsFixedAtt20dB;
    public virtual double SettlingInMilliSecsFixedAtt20dB
    {
      get
      {
        return m_SettlingInMilliSecsFixedAtt20dB;
      }
      set
      {
        m_SettlingInMilliSecsFixedAtt20dB = value;
      }
    }

    protected double m_SettlingInMilliSecsFixedAtt40dB;
    public virtual double SettlingInMilliSecsFixedAtt40dB
    {
      get
      {
        return m_SettlingInMilliSecsFixedAtt40dB;
      }
      set
      {
        m_SettlingInMilliSecsFixedAtt40dB = value;
      }
    }

    HardwareStatistics m_hardwareStatistics;

    public override void Bind(HardwareManager hwMgr)
    {
      MechAtt10Latch.Bind(hwMgr);
      MechAtt20Latch.Bind(hwMgr);
      MechAtt40Latch.Bind(hwMgr);

      m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
    }

    public override void Init()
    {
      m_sync = true;

      // Goes through the setter, so the latches must be bound and the statistics found first; 10
      // dB maps to word 5.
      CurrentValueInDB = 10;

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
        int tmp = (int)Math.Floor(arg / m_StepValueInDB);
        // Rounds down to a 10 dB key: 35 dB gives floor(3.5) = 3, key 30 and word 4. Keys 0 to 60
        // cover every value strictly between 0 and 70.
        latchValue =  m_ValueMap[m_StepValueInDB * tmp];
      }

      return latchValue;
    }

    protected bool SetAttValueInDBToHw(double arg)
    {
      if (MechAtt10Latch.Lock || MechAtt20Latch.Lock || MechAtt40Latch.Lock)
      {
        return false;
      }

      uint newLatchSetting = (uint)GetLatchMapping(arg);

      if (newLatchSetting == InvalidLatchValue)
      {
        return false;
      }

      uint woLatchSetting = 0;
      MechAtt10Latch.Get(ref woLatchSetting);

      uint woLatchSetting2 = 0;
      MechAtt20Latch.Get(ref woLatchSetting2);

      uint woLatchSetting3 = 0;
      MechAtt40Latch.Get(ref woLatchSetting3);

      //mapping the latch setting into dB
      uint oldLatchSetting = (uint)((woLatchSetting << (int)AttenLatchBitsValue.Matt10Shift |
                           woLatchSetting2 << (int)AttenLatchBitsValue.Matt20Shift |
                           woLatchSetting3 << (int)AttenLatchBitsValue.Matt40Shift));

      if (newLatchSetting != oldLatchSetting)
      {
        double settlingTime = GetSettlingTime(oldLatchSetting, newLatchSetting);

        // Each latch gets the masked word shifted right by its own shift, the 20 dB latch
        // unshifted. Example 30 dB, word 4: the 20 dB latch is written 4, the 10 dB latch 2 and
        // the 40 dB latch 1.
        uint outValueAtt10dB = (uint)(newLatchSetting & (uint)AttenLatchBitsValue.EnableMatt20Bits);
        MechAtt20Latch.Set(outValueAtt10dB);

        outValueAtt10dB = (uint)((newLatchSetting & (uint)AttenLatchBitsValue.EnableMatt10Bits)) >> (int)AttenLatchBitsValue.Matt10Shift;
        MechAtt10Latch.Set(outValueAtt10dB);

        outValueAtt10dB = (uint)((newLatchSetting & (uint)AttenLatchBitsValue.EnableMatt40Bits)) >> (int)AttenLatchBitsValue.Matt40Shift;
        MechAtt40Latch.Set(outValueAtt10dB);

        if (settlingTime > 0)
        {
          // Settling time converts from milliseconds to queued microseconds.
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingTime * 1000));
        }

        //Increment the count for the interested cards
        if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits))
          m_hardwareStatistics.Increment10dBAtten();
        // With every mask at 0x07, any change of the word makes each of these checks true, so all
        // three counters step together.
        if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits))
          m_hardwareStatistics.Increment20dBAtten();
        if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt40Bits))
          m_hardwareStatistics.Increment40dBAtten();
      }
      return true;
    }

    /// <summary>
    /// With all three masks at 0x07, every call sees the change, so the result is the largest of
    /// the three fixed-attenuator settling times.
    /// </summary>
    protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting)
    {
      double maxSettlingTime = 0.0;

      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits, maxSettlingTime, m_SettlingInMilliSecsFixedAtt10dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits, maxSettlingTime, m_SettlingInMilliSecsFixedAtt20dB);
      maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt40Bits, maxSettlingTime, m_SettlingInMilliSecsFixedAtt40dB); 

      return maxSettlingTime;
    }

    protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
    {
      if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
      {
        if (maxSettlingTime < currAttBitSettlingTime)
        {
          maxSettlingTime = currAttBitSettlingTime;
        }
      }

      return maxSettlingTime;
    }

    /// <summary>
    /// True when the masked bits differ between the old and new settings.
    /// </summary>
    protected bool CheckAttenCards(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits)
    {
      if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
      {
        return true;
      }
      return false;
    }
  }
}
