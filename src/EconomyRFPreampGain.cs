/*
 * Configures the two-latch preamp as a 0 or 20 dB stage. At Init, it reports its gain limits and
 * step to a front-end capability container if Bind found one.
 */
using Agilent.Physics;

using BRT = Agilent.CommonBaseBand.Runtime.Tracing;
using Agilent.Physics.HardwareManager;

namespace HADS
{
  public class EconomyRFPreampGain : DoubleSwitchPreampGain
  {
    public EconomyRFPreampGain()
    {
      // Through the base split, 0 dB (0x01) sets the low latch to 1 and the high latch to 0, while
      // 20 dB (0x02) sets low 0 and high 1.
      InitValueMap(0.0, (int)DisablePALatchValue);
      InitValueMap(20.0, (int)EnablePALatchValue);

      MaxValueInDB = 20;
      MinValueInDB = 0;
      StepValueInDB = 20;
    }

    private static uint EnablePALatchValue = 0x02;
    private static uint DisablePALatchValue = 0x01;

    private FECapabilitiesContainer m_FECapabilitiesContainer;
    private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

    public override void Bind(HardwareManager hdwMgr)
    {
      base.Bind(hdwMgr);
      // A null result leaves the delegate unset and Init skips the reports; a non-null object of
      // another type makes the explicit cast throw.
      m_FECapabilitiesContainer = (FECapabilitiesContainer)(hdwMgr.GetHardware("FECapabilitiesContainer"));
      if (m_FECapabilitiesContainer != null)
      {
        m_FrontEndCapabilityDelegate = new FrontEndCapabilityHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
      }
    }

    public override void Init()
    {
      m_sync = true;

      CurrentValueInDB = 0;

      if (m_FrontEndCapabilityDelegate != null)
      {
        m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMaxGain, MaxValueInDB);
        m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMinGain, MinValueInDB);
        m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampStepInDB, StepValueInDB);
      }

      m_sync = false;
      ReadLatchValue = true;
    }
  }
}
