namespace HADS
{
  /// <summary>
  /// Economy RF preamp of the later boards. Besides the two preamp switches it drives the latch
  /// that holds the electronic-attenuator calibration (EATT_CAL) pattern; the economy electronic
  /// attenuators write that pattern here before every attenuation change, since the EATT_CAL
  /// measurement needs the preamp disabled.
  /// </summary>
  public class EconomyRFPreampGainRev1 : EconomyRFPreampGain
  {
    public ManagedLatch EattCalLatch;

    public override void Bind(HardwareManager hdwMgr)
    {
      base.Bind(hdwMgr);
      EattCalLatch.Bind(hdwMgr);
    }

    /// <summary>
    /// Writes the attenuator bit pattern of the EATT_CAL measurement to EattCalLatch.
    /// </summary>
    public void SetLatchValueForEATT_CAL(int latchValue)
    {
      if (EattCalLatch.Lock)
      {
        return;
      }
      EattCalLatch.Set(latchValue);
    }
  }
}
