/*
 * Drives a two-setting microwave preamp, 0 dB or 20 dB, where each setting is a latch value held
 * in overridable fields. The constructor sets the latch values and the dB range. Bind turns the
 * current fields into the dB-to-latch map and latch limits, hands off to the base Bind, then
 * captures the front-end capability callback. Init writes 0 dB and reports the max, min and step
 * through that callback. The cal-file overrides are all empty, so this stage keeps no calibration
 * data.
 */
using System.Data;
using Agilent.SAPhysics.AlignData.CalFiles;
namespace HADS
{
	public class EconomyUWPreampGain : DoubleSwitchPreampGain
	{
		public EconomyUWPreampGain() : 
			base()
		{
			// These defaults take effect only when Bind builds the map, so a subclass constructor
			// or the properties below can replace them before then.
			m_EnablePALatchValue = 0x3;
			m_DisablePALatchValue = 0x0;
			MaxValueInDB = 20.0;
			MinValueInDB = 0.0;
			StepValueInDB = 20.0;
		}
		
		public virtual uint EnablePALatchValue
		{
			get
			{
				return m_EnablePALatchValue;
			}
			
			set
			{
				m_EnablePALatchValue = value;
			}
		}
		
		public virtual uint DisablePALatchValue
		{
			get
			{
				return m_DisablePALatchValue;
			}
			
			set
			{
				m_DisablePALatchValue = value;
			}
		}
		
		public override void Bind(HardwareManager hdwMgr)
		{
			// The map is built here, not in the constructor, because a derived constructor such as
			// the P2 one runs after this constructor, and building it here picks up its swapped
			// values. The min and max latch settings follow the same fields, so for P2 the minimum
			// setting is 0x3 and the maximum 0x0.
			InitValueMap(0.0, (int) m_DisablePALatchValue);
			InitValueMap(20.0, (int) m_EnablePALatchValue);
			m_MinLatchSetting = (int) m_DisablePALatchValue;
			m_MaxLatchSetting = (int) m_EnablePALatchValue;
			
			base.Bind(hdwMgr);
			
			m_FECapabilitiesContainer = (FECapabilitiesContainer)hdwMgr.GetHardware("FECapabilitiesContainer");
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
		/// All four cal-file overrides do nothing, so any file number leaves the table or file
		/// untouched.
		/// </summary>
		public override void WriteCalFile(int calFileNumber, DataTable calFile)
		{
		}
		
		public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
		{
		}
		
		public override void ReadCalFile(int calFileNumber, DataTable calFile)
		{
		}
		
		public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
		{
		}
		
		protected FECapabilitiesContainer m_FECapabilitiesContainer;
		protected FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
		protected uint m_EnablePALatchValue;
		protected uint m_DisablePALatchValue;
	}
}
