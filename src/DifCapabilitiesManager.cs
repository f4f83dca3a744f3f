using System;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Makes the digital IF capability containers of a receiver in HWCapabilitiesContainer. Each
	/// acquisition generator adds the requests it serves; the first request for a path makes the
	/// path's container, later ones are added to it.
	/// </summary>
	public abstract class DifCapabilitiesManager : LogicalMeasHW
	{
		public enum BandwidthOptions
		{
			B10,
			B25,
			B40,
			B140,
			B160,
			B255
		}

		protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

		public override void Bind(HardwareManager hwMgr)
		{
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
		}

		/// <summary>
		/// Adds request to the path named name of type iftype (and to its extended-flatness twin),
		/// or makes the path when there is none yet.
		/// </summary>
		public void AddSupportedRequest(string name, IFTypes iftype, BandwidthOptions bwOption, string request)
		{
			bool found = false;
			foreach (DifCapabilitiesContainer container in m_HWCapabilitiesContainer.GetDifCapabilitiesContainers())
			{
				if (string.Equals(container.IFType, iftype.ToString()) &&
					(string.Equals(container.Name, name) || string.Equals(container.Name, name + "_Extended")))
				{
					found = true;
					string[] requests = container.SupportedAcquisitionRequests ?? new string[0];
					if (Array.IndexOf(requests, request) < 0)
					{
						string[] more = new string[requests.Length + 1];
						requests.CopyTo(more, 0);
						more[requests.Length] = request;
						container.SupportedAcquisitionRequests = more;
					}
				}
			}
			if (!found)
			{
				CreateDifCapabilitiesContainer(name, iftype, bwOption, request);
			}
		}

		/// <summary>Makes the container of a path, serving request.</summary>
		protected abstract void CreateDifCapabilitiesContainer(string name, IFTypes iftype, BandwidthOptions bwOption, string request);
	}
}
