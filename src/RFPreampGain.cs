/*
 * Drives the RF preamp as a two-setting gain stage, 0 or 20 dB, and reports that range to the
 * front-end capability container during Init.
 */
namespace HADS
{
	public class RFPreampGain : Gain
	{
		public RFPreampGain() : 
			base()
		{
			// Latch 0 selects 0 dB and latch 1 selects 20 dB; a 20 dB step leaves only these two
			// settings.
			InitValueMap(0.0, 0);
			InitValueMap(20.0, 1);
			MaxValueInDB = 20.0;
			MinValueInDB = 0.0;
			StepValueInDB = 20.0;
		}
		
		public override void Bind(HardwareManager hardwareManager)
		{
			BindBaseLatches(hardwareManager);
			// Hard cast: a missing entry gives null and skips the callback, while an object of
			// another type throws InvalidCastException.
			m_FrontEndCapabilitiesContainer = (FECapabilitiesContainer)hardwareManager.GetHardware("FECapabilitiesContainer");
			if (m_FrontEndCapabilitiesContainer != null)
			{
				m_FrontEndCapabilityDelegate = m_FrontEndCapabilitiesContainer.AddFrontEndCapability;
			}
		}
		
		public override void Init()
		{
			// Sync is true only around the 0 dB write and the capability reports; ReadLatchValue
			// is set after it is cleared.
			Sync = true;
			CurrentValueInDB = 0.0;
			if (m_FrontEndCapabilityDelegate != null)
			{
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMaxGain, MaxValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMinGain, MinValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampStepInDB, StepValueInDB);
			}
			Sync = false;
			ReadLatchValue = true;
		}
		
		private FECapabilitiesContainer m_FrontEndCapabilitiesContainer;
		private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
	}
}
