namespace HADS.SigAcq
{
	/// <summary>
	/// One power channel of a list-sequence step: its bandwidth and offset from the FFT centre, the
	/// power it returns, and its filter shape (alpha is the root-raised-cosine roll-off).
	/// </summary>
	public class SacqPowerChannelConfig
	{
		private double m_Bandwidth_Hz;
		private double m_OffsetFreq_Hz;
		private PowerRequestFunction m_Function = PowerRequestFunction.Average;
		private PowerChannelFilterType m_FilterType = PowerChannelFilterType.BoxCar;
		private double m_FilterAlpha;

		public double Bandwidth_Hz
		{
			get { return m_Bandwidth_Hz; }
			set { m_Bandwidth_Hz = value; }
		}

		public double OffsetFreq_Hz
		{
			get { return m_OffsetFreq_Hz; }
			set { m_OffsetFreq_Hz = value; }
		}

		public PowerRequestFunction Function
		{
			get { return m_Function; }
			set { m_Function = value; }
		}

		public PowerChannelFilterType FilterType
		{
			get { return m_FilterType; }
			set { m_FilterType = value; }
		}

		public double FilterAlpha
		{
			get { return m_FilterAlpha; }
			set { m_FilterAlpha = value; }
		}
	}
}
