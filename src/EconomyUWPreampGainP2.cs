/*
 * Swaps the base enable and disable latch values so that 20 dB uses latch 0x0.
 */
namespace HADS
{
	public class EconomyUWPreampGainP2 : EconomyUWPreampGain
	{
		public EconomyUWPreampGainP2() : 
			base()
		{
			m_EnablePALatchValue = 0x0;
			m_DisablePALatchValue = 0x3;
			m_MaxLatchSetting = 0x0;
			m_MinLatchSetting = 0x3;
		}
	}
}
