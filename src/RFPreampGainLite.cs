/*
 * Changes only how CurrentValueInDB is set, re-sending a repeated request with a 0.05 ms settling
 * time.
 */
namespace HADS
{
	public class RFPreampGainLite : RFPreampGain
	{
		public RFPreampGainLite() : 
			base()
		{
		}
		
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
		}
		
		public override void Init()
		{
			base.Init();
		}
		
		protected double m_CurrentValueInDB;
		protected double tempValue;
		public override double CurrentValueInDB
		{
			get
			{
				m_CurrentValueInDB = GetCurrentValueInDB();
				return m_CurrentValueInDB;
			}
			
			set
			{
				// tempValue is the last requested dB. A new value is set normally. A repeat is
				// re-sent with 0.05 ms settling only if the cached m_CurrentValueInDB differs, and
				// settling then becomes 600 ms.
				if (value != tempValue)
				{
					SetCurrentValueInDB(value, false);
				}
				else
				{
					if (m_CurrentValueInDB != value)
					{
						SettlingInMilliSecs = 0.05;
						SetCurrentValueInDB(value, false);
						SettlingInMilliSecs = 600.0;
					}
				}
				
				m_CurrentValueInDB = value;
				tempValue = value;
			}
		}
	}
}
