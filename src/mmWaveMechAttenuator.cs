/*
 * Drives a stepped attenuator from 0 to 70 dB in 2 dB steps through a table of latch values, and
 * counts how often each attenuator section switches. SetCurrentValueInDB compares the mapped latch
 * value with the current one and writes only on a change. It adds bit 0x10 while the RF cal input
 * switch is closed, settles, and then uses CheckAttenCards to find which sections toggled. It
 * relies on both the statistics object and the switch that Bind looks up.
 */
namespace HADS
{
	public class mmWaveMechAttenuator : Gain
	{
		public mmWaveMechAttenuator() : 
			base()
		{
			InitValueMap(70, 0xe7);
			InitValueMap(68, 0xc7);
			InitValueMap(66, 0x87);
			InitValueMap(64, 0x67);
			InitValueMap(62, 0x27);
			InitValueMap(60, 0x7);
			InitValueMap(58, 0xc6);
			InitValueMap(56, 0x86);
			InitValueMap(54, 0x66);
			InitValueMap(52, 0x26);
			InitValueMap(50, 0x6);
			InitValueMap(48, 0xa3);
			InitValueMap(46, 0x83);
			InitValueMap(44, 0x63);
			InitValueMap(42, 0x23);
			InitValueMap(40, 0x3);
			InitValueMap(38, 0xc2);
			InitValueMap(36, 0x82);
			InitValueMap(34, 0x62);
			InitValueMap(32, 0x22);
			InitValueMap(30, 0x2);
			InitValueMap(28, 0xa4);
			InitValueMap(26, 0x84);
			InitValueMap(24, 0x64);
			InitValueMap(22, 0x44);
			InitValueMap(20, 0x4);
			InitValueMap(18, 0xc1);
			InitValueMap(16, 0x81);
			InitValueMap(14, 0x61);
			InitValueMap(12, 0x21);
			InitValueMap(10, 0x1);
			InitValueMap(8, 0xc0);
			InitValueMap(6, 0x80);
			InitValueMap(4, 0x60);
			InitValueMap(2, 0x20);
			InitValueMap(0, 0x0);
			InitValueMap(43, 0x20);
			InitValueMap(299, 0x21);
			InitValueMap(779, 0x28);
			MinValueInDB = 0.0;
			MaxValueInDB = 70.0;
			StepValueInDB = 2.0;
		}
		
		public override void Bind(HardwareManager hardwareManager)
		{
			BindBaseLatches(hardwareManager);
			m_HardwareStatistics = hardwareManager.GetHardware("HardwareStatistics") as HardwareStatistics;
			m_RFCalInputSwitch = hardwareManager.GetHardware("RFCalInputSwitch") as BasicSwitch;
		}
		
		public override void Init()
		{
			Sync = true;
			// Starts at the maximum, 70 dB.
			CurrentValueInDB = 70.0;
			Sync = false;
		}
		
		public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
		{
			var currentLatchValue = GetLatchValue();
			// Clearing bit 0x10 with 0xfef removes the RF-cal bit this method may have added, so
			// that bit alone does not make an unchanged setting look changed.
			currentLatchValue &= 0xfef;
			var newLatchValue = GetLatchMapping(valueInDB);
			
			// If the latch already holds the mapped value, nothing is written, no settling is
			// queued and no counter changes.
			if (currentLatchValue != newLatchValue)
			{
				if (m_RFCalInputSwitch.SwitchPosition == BasicSwitch.PositionEnum.Closed)
				{
					// Set the RF Cal input switch open detectors by switching on
					newLatchValue |= 0x10;
				}
				
				ValueLatch.Set(newLatchValue);
				
				// Settling applies only when the time is positive. With no SettlingLatch,
				// settleNow flushes and waits SettlingInMilliSecs / 1000 seconds; otherwise the
				// time is queued in microseconds, so 600 ms becomes 600000. With a SettlingLatch,
				// only the IO buffers are flushed.
				if (SettlingInMilliSecs > 0.0)
				{
					if (SettlingLatch == null)
					{
						if (settleNow)
						{
							FlushIoBuffers();
							Agilent.Physics.Timing.SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
						}
						else
						{
							m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(SettlingInMilliSecs * 1000.0));
						}
					}
					else
					{
						FlushIoBuffers();
					}
				}
				
				// None of the AttenLatchValue masks include 0x10, so the added RF-cal bit never
				// counts as a section switch.
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.attenA2dB))
				{
					m_HardwareStatistics.Increment2dBAttenA();
				}
				
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.attenB2dB))
				{
					m_HardwareStatistics.Increment2dBAttenB();
				}
				
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.atten6dB))
				{
					m_HardwareStatistics.Increment6dBAtten();
				}
				
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.atten10dB))
				{
					m_HardwareStatistics.Increment10dBAtten();
				}
				
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.atten20dB))
				{
					m_HardwareStatistics.Increment20dBAtten();
				}
				
				if (CheckAttenCards(currentLatchValue, newLatchValue, (int)AttenLatchValue.atten30dB))
				{
					m_HardwareStatistics.Increment30dBAtten();
				}
			}
		}
		
		protected override int MaskOutDontCareBits(int latchValue)
		{
			var maskedLatchValue = 0;
			// Keeps only bits 0xe7, so for example 0x1f7 becomes 0xe7.
			maskedLatchValue = latchValue & 0xe7;
			return maskedLatchValue;
		}
		
		private bool CheckAttenCards(int currentLatchValue, int newLatchValue, int attenLatchValue)
		{
			// Returns true only when the masked bits go from zero to nonzero or the reverse. With
			// mask 0x104, current 0x04 and new 0x03 give 0x4 and 0, so the 20 dB counter is
			// incremented.
			int currentAtten = currentLatchValue & attenLatchValue;
			int newAtten = newLatchValue & attenLatchValue;
			
			if (currentAtten != 0 && newAtten == 0)
			{
				return true;
			}
			if (currentAtten == 0 && newAtten != 0)
			{
				return true;
			}
			
			return false;
		}
		
		private HardwareStatistics m_HardwareStatistics;
		private BasicSwitch m_RFCalInputSwitch;
		
		private enum AttenLatchValue
		{
			atten6dB = 0x180, 
			attenA2dB = 0x140, 
			attenB2dB = 0x120, 
			atten10dB = 0x101, 
			atten30dB = 0x102, 
			atten20dB = 0x104
		}
	}
}
