namespace HADS
{
	/// <summary>
	/// Bypass switch with negative-logic drive. The status latch bits 0x10 and 0x20 report which
	/// switch is in its normally closed position.
	/// </summary>
	public class InputSwitchBypass : BasicSwitch
	{
		public InputSwitchBypass() : 
			base()
		{
			m_LowBandSwitchBypassConnected = false;
			// Default the switches to negative logic
			this.SwitchLogic = BasicSwitch.SenseEnum.Negative;
		}
		
		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
			BypassStatus.Bind(hdwMgr);
			
			m_FECapabilitiesContainer = hdwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;
			if (m_FECapabilitiesContainer != null)
			{
				m_FrontEndComponentDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
			}
		}
		
		public override void Init()
		{
			byte switchState = 0;
			// Status is sampled before base.Init() drives the switch, so it reflects the state at
			// power-up.
			BypassStatus.Get(ref switchState);
			
			base.Init();
			
			// Exactly one of bits A and B set means the low-band bypass is connected. Both set, or
			// neither set, counts as not connected.
			if ((switchState & SwitchStateA) != 0 && ((switchState & SwitchStateB) != 0))
			{
				m_LowBandSwitchBypassConnected = false; // Both normally closed is an invalid condition and should not occur
			}
			else if ((switchState & SwitchStateA) != 0)
			{
				m_LowBandSwitchBypassConnected = true; // Switch A NC is indicative that the LB switch bypass has been connected
			}
			else if ((switchState & SwitchStateB) != 0)
			{
				m_LowBandSwitchBypassConnected = true; // Switch B NC is indicative that the LB switch bypass has been connected
			}
			else
			{
				m_LowBandSwitchBypassConnected = false;
			}
			
			if (m_FrontEndComponentDelegate != null)
			{
				m_FrontEndComponentDelegate(FrontEndCapabilityEnum.LowBandSwitchBypass, m_LowBandSwitchBypassConnected);
			}
		}
		
		public bool LowBandSwitchBypass
		{
			get
			{
				return m_LowBandSwitchBypassConnected;
			}
		}
		
		public bool BypassRouted
		{
			get
			{
				bool retVal = false;
				
				// The bypass is routed only when the switch sits at Open, its unpowered position.
				if (SwitchPosition == PositionEnum.Open) // Default (off) position...
				{
					retVal = true;
				}
				
				return retVal;
			}
		}
		
		public bool SwitchStateValid()
		{
			bool retValue = true;
			uint latchData = 0x0;
			
			BypassStatus.Get(ref latchData);
			
			// Only bits 4 to 7 are tested. A value of 0 means no contact on either switch and
			// makes the result false.
			latchData = latchData & 0xF0;
			
			if (latchData == 0x0)
			{
				// If both switch A and switch B indicate that the switches are not connected to their respectful
				// terminals, we need to treat this as bypass switch board faulty condition.  This is indicative of
				// a break in the bus between the switch driver and the latch
				retValue = false;
			}
			
			return retValue;
		}
		
		private const ulong SwitchStateA = 16UL;
		private const ulong SwitchStateB = 32UL;
		private const ulong SwitchNotConnected = 48UL;
		public ManagedLatch BypassStatus;
		private FrontEndComponentHandler m_FrontEndComponentDelegate;
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private bool m_LowBandSwitchBypassConnected;
		
		private enum SwitchState
		{
			SwitchStateA = 16, // Switch A Normally Closed
			SwitchStateB = 32, // Switch B Normally Closed
			NotConnected = 48 // Switch Is NOT Connected to Either Terminal (Invalid State)
		}
	}
}
