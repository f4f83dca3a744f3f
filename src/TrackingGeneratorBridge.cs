namespace HADS
{
	public class TrackingGeneratorBridge : LogicalMeasHW
	{
		public BasicSwitch m_BridgeSwitchLatch;
		public BasicSwitch m_BridgeASwitchLatch;
		public BasicSwitch m_BridgeRSwitchLatch;
		/// <summary>
		/// Starts as InvalidChannel, so the first assignment of any other channel always reaches
		/// the switch code.
		/// </summary>
		private HADS.TrackingGeneratorEnums.BridgeChannelEnum m_BridgeChannel;

		public TrackingGeneratorBridge()
		{
			m_BridgeChannel = HADS.TrackingGeneratorEnums.BridgeChannelEnum.InvalidChannel;
		}

		public HADS.TrackingGeneratorEnums.BridgeChannelEnum BridgeChannel
		{
			get
			{
				return m_BridgeChannel;
			}
			set 
			{
				if(m_BridgeChannel != value)
				{//need to change the channel
					// The channel is stored before the switch runs, so a value the switch does not
					// handle is kept but moves no switch.
					m_BridgeChannel = value;

					switch(m_BridgeChannel)
					{//set the bridge switch registers based on the channel
						case HADS.TrackingGeneratorEnums.BridgeChannelEnum.OutputToRFBoard:
							// All three switches move together: open for output to the RF board,
							// closed for reflected.
							m_BridgeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_BridgeASwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_BridgeRSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							break;
						case HADS.TrackingGeneratorEnums.BridgeChannelEnum.ReflectedToRFBoard:
							m_BridgeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							m_BridgeASwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							m_BridgeRSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							break;
						default:
							break;
					}
				}//need to change the channel
			}
		}

		/// <summary>
		/// called on HADS initialization to bind LogicalHardware to physical hardware
		/// </summary>
		/// <param name="hwMgr"></param>
		public override void Bind(HardwareManager hwMgr)
		{
			// A null here, from a missing or mistyped hardware object, makes the BridgeChannel
			// setter throw on its first change.
			m_BridgeSwitchLatch= hwMgr.GetHardware("BridgeSwitchLatch") as BasicSwitch;
			m_BridgeASwitchLatch= hwMgr.GetHardware("BridgeASwitchLatch") as BasicSwitch;
			m_BridgeRSwitchLatch= hwMgr.GetHardware("BridgeRSwitchLatch") as BasicSwitch;
		}

		/// <summary>
		/// called after bind  but before the control thread is started.
		/// The top level is the driver object for the analyzer.Don't directly access
		/// anything above this level
		/// </summary>
		public override void Init()
		{
		}
	}
}
