/*
 * Drives a mechanical step attenuator whose six pad bits are named in AttenLatchValue, through a 2
 * dB ladder from 0 to 70 dB in the value map, plus a frequency-range latch. Writes compare the
 * current latch word with the mapped one and hand changes to the base SetLatchValue. They also
 * count each pad that switches in the statistics hardware found at Bind. Bind also subscribes to a
 * settling-time cal file, so that its row 1 updates SettlingInMilliSecs.
 */
using System;
using Agilent.Physics;
using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
  public class MechAttenuator : Gain
  {
    private enum AttenLatchValue
    {
      attenA2dB = 1,
      attenB2dB = 2,
      atten6dB = 8,
      atten10dB = 4,
      atten20dB = 16,
      atten30dB = 32,
    }

    private enum FreqRangeValue
    {
      freq26_5GHz = 0,
      freq50GHz = 1,
      freqAuto = 2
    }

    private FreqRangeValue m_FreqRangeValue = FreqRangeValue.freqAuto;

    public MechAttenuator()
    {
      // Each word is the OR of the pad bits that add up to the key: 70 dB is 63, all pads; 36 dB
      // is 40, the 30 and 6 dB bits; 38 dB is 42, those bits plus attenB2dB.
      InitValueMap(70, (int)63);
      InitValueMap(68, (int)62);
      InitValueMap(66, (int)60);
      InitValueMap(64, (int)55);
      InitValueMap(62, (int)53);
      InitValueMap(60, (int)52);
      InitValueMap(58, (int)58);
      InitValueMap(56, (int)56);
      InitValueMap(54, (int)51);
      InitValueMap(52, (int)49);
      InitValueMap(50, (int)48);
      InitValueMap(48, (int)46);
      InitValueMap(46, (int)44);
      InitValueMap(44, (int)39);
      InitValueMap(42, (int)37);
      InitValueMap(40, (int)36);
      InitValueMap(38, (int)42);
      InitValueMap(36, (int)40);
      InitValueMap(34, (int)35);
      InitValueMap(32, (int)33);
      InitValueMap(30, (int)32);
      InitValueMap(28, (int)26);
      InitValueMap(26, (int)24);
      InitValueMap(24, (int)19);
      InitValueMap(22, (int)17);
      InitValueMap(20, (int)16);
      InitValueMap(18, (int)14);
      InitValueMap(16, (int)12);
      InitValueMap(14, (int)7);
      InitValueMap(12, (int)5);
      InitValueMap(10, (int)4);
      InitValueMap(8, (int)10);
      InitValueMap(6, (int)8);
      InitValueMap(4, (int)3);
      InitValueMap(2, (int)1);
      InitValueMap(0, (int)0);

      // These three keys lie outside 0 to 70 and map words 2, 6 and 20, which no ladder key uses.
      InitValueMap(43, (int)2);
      InitValueMap(299, (int)6);
      InitValueMap(779, (int)20);

      MinValueInDB = 0;
      MaxValueInDB = 70;
      StepValueInDB = 2;
    }

    public ManagedLatch FreqRangeLatch;

    public ushort FreqRange
    {
      get => (ushort)(int)m_FreqRangeValue;
      set
      {
        // 0 and 1 select the two fixed ranges; every other value falls back to freqAuto (2).
        if (value == 0)
          m_FreqRangeValue = FreqRangeValue.freq26_5GHz;
        else if (value == 1)
          m_FreqRangeValue = FreqRangeValue.freq50GHz;
        else
          m_FreqRangeValue = FreqRangeValue.freqAuto;
        // Before Bind, or without a latch, only the field changes; Init later pushes it to
        // hardware.
        if (FreqRangeLatch != null && FreqRangeLatch.Bound)
          FreqRangeLatch.Set((ushort)(int)m_FreqRangeValue);
      }
    }

    private HardwareStatistics m_HardwareStatistics;

    public override void Bind(HardwareManager hardwareManager)
    {
      this.BindBaseLatches(hardwareManager);

      m_HardwareStatistics = hardwareManager.GetHardware("HardwareStatistics") as HardwareStatistics;

      if (FreqRangeLatch != null)
      {
        FreqRangeLatch.Bind(hardwareManager);
      }

      // The pattern match skips the subscription when the factory returns no BasicCalFile.
      if ((m_AlignDataFactory.GetCalFile("MechanicalAttenuatorSettlingTime") as BasicCalFile) is BasicCalFile f)
      {
        f.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MechanicalAttenuatorSettlingTimeRowChanged);
      }
    }

    public override void Init()
    {
      this.Sync = true;

      CurrentValueInDB = 70;
      // Assigning the property to itself writes the stored range to the now bound latch.
      FreqRange = this.FreqRange;

      this.Sync = false;
    }

    public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
    {
      //get current latch value
      int setLatchValue = this.GetLatchValue();
      // valueInDB goes to GetLatchMapping unclamped in this override.
      int getLatchValue = this.GetLatchMapping(valueInDB);

      if (setLatchValue != getLatchValue)
      {
        base.SetLatchValue(getLatchValue, settleNow);

        // Example 30 dB to 36 dB: word 32 becomes 40, flipping only bit 8, so only the 6 dB
        // counter steps.
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.attenA2dB))
          m_HardwareStatistics.Increment2dBAttenA();
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.attenB2dB))
          m_HardwareStatistics.Increment2dBAttenB();
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.atten6dB))
          m_HardwareStatistics.Increment6dBAtten();
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.atten10dB))
          m_HardwareStatistics.Increment10dBAtten();
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.atten20dB))
          m_HardwareStatistics.Increment20dBAtten();
        if (CheckAttenCards(setLatchValue, getLatchValue, (int)AttenLatchValue.atten30dB))
          m_HardwareStatistics.Increment30dBAtten();
      }
    }

    private bool CheckAttenCards(int currentLatchValue, int newLatchValue, int attenLatchValue)
    {
      int currentLatchSetting = currentLatchValue & attenLatchValue;
      int newLatchSetting = newLatchValue & attenLatchValue;

      // True only when the pad's masked bits switch between zero and non-zero in either direction.
      if (currentLatchSetting != 0 && newLatchSetting == 0)
        return true;
      else if (currentLatchSetting == 0 && newLatchSetting != 0)
        return true;

      return false;
    }

    // 0 - attenuator settling time (ns)
    // 1 - settling time (seconds), Max measured release level 4 & 6
    // 2 - settling time (seconds), Max measured release level 3 & earlier
    private void MechanicalAttenuatorSettlingTimeRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int rowIndex = e.Index;
      // Only row 1, in seconds, is used; 0.015 s becomes 15 ms.
      if (rowIndex == 1)
      {
        double settlingTimeInSecs = e.Value;
        this.SettlingInMilliSecs = settlingTimeInSecs * 1000;
      }
    }
  }
}
