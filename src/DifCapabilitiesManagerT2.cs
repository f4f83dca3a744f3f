using System;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Publishes the digital IF capability containers of the T2 receiver, which its I/Q, list
	/// sequence and EMC generators fill with their requests: each path has the IF bandwidth and
	/// the sample rate of the bandwidth option it is made for (DIF10, DIF25 or DIF40).
	/// </summary>
	public class DifCapabilitiesManagerT2 : DifCapabilitiesManager
	{
		private const double sm_MaxIFBW_DIF10 = 1.0e7;
		private const double sm_MaxIFBW_DIF25 = 2.5e7;
		private const double sm_MaxIFBW_DIF40 = 4.0e7;
		private const double sm_MaxSampleRate_DIF10 = 1.25e7;
		private const double sm_MaxSampleRate_DIF25 = 3.125e7;
		private const double sm_MaxSampleRate_DIF40 = 5.0e7;

		/// <summary>Throws for a bandwidth option the T2 receiver has no path for.</summary>
		protected override void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
		{
			DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
			difContainer.Name = name;
			difContainer.IFType = iftype.ToString();
			difContainer.SupportedAcquisitionRequests = new string[] { request };

			switch (bwOption)
			{
				case BandwidthOptions.B10:
					difContainer.MaxIFBw = sm_MaxIFBW_DIF10;
					difContainer.MaxSampleRate = sm_MaxSampleRate_DIF10;
					break;
				case BandwidthOptions.B25:
					difContainer.MaxIFBw = sm_MaxIFBW_DIF25;
					difContainer.MaxSampleRate = sm_MaxSampleRate_DIF25;
					break;
				case BandwidthOptions.B40:
					difContainer.MaxIFBw = sm_MaxIFBW_DIF40;
					difContainer.MaxSampleRate = sm_MaxSampleRate_DIF40;
					break;
				default:
					throw new Exception("DifCapabilitiesManagerT2::CreateDifCapabilitiesContainer() - Bandwidth option not currently supported");
			}
		}
	}
}
