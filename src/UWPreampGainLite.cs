/*
 * A 0/20 dB variant of the microwave preamp that binds only the base latches, keeps no calibration
 * data, and re-sends a repeated gain request with a brief settling time.
 */
using Agilent.SAPhysics.AlignData.CalFiles;
namespace HADS
{
	public class UWPreampGainLite : UWPreampGain
	{
		public UWPreampGainLite() : 
			base()
		{
			// These entries are added after the base constructor's 0 and 35 dB entries, and the
			// limits below make 20 dB the maximum.
			InitValueMap(0.0, 0);
			InitValueMap(20.0, 1);
			MaxValueInDB = 20.0;
			MinValueInDB = 0.0;
			StepValueInDB = 20.0;
		}
		
		public override void Bind(HardwareManager hwMgr)
		{
			// Skips the base Bind, so the EEPROM latches are not bound and no cal-file change
			// handler is attached.
			BindBaseLatches(hwMgr);
			m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
			if (m_FECapabilitiesContainer != null)
			{
				m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
			}
		}
		
		public override void Init()
		{
			m_sync = true;
			CurrentValueInDB = 0.0;
			if (m_FrontEndCapabilityDelegate != null)
			{
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
				m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
			}
			m_sync = false;
			ReadLatchValue = true;
		}
		
		/// <summary>
		/// Both overrides are empty, so cal-file calls never reach the base EEPROM routines.
		/// </summary>
		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
		}
		
		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
		}
		
		protected double m_CurrentValueInDB;
		protected double tempValue;
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
		public override double CurrentValueInDB
		{
			get
			{
				return (double)(m_CurrentValueInDB = base.CurrentValueInDB);
			}
			
			set
			{
				// A repeat of the last request is re-sent with 0.05 ms settling only when the
				// getter reports a different value; the getter refreshes the cached value from the
				// base first. Settling is then set to 600 ms.
				if (value != tempValue)
				{
					base.CurrentValueInDB = value;
				}
				else
				{
					if (CurrentValueInDB != value)
					{
						SettlingInMilliSecs = 0.0500;
						
						base.CurrentValueInDB = value;
						
						SettlingInMilliSecs = 600.0;
					}
				}
				
				m_CurrentValueInDB = value;
				tempValue = value;
			}
		}
	}
}
