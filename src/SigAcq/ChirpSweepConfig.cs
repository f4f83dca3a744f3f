using System;

namespace HADS.SigAcq
{
	/// <summary>
	/// Whether swept measurements use the chirp filter. SuspendChirpFiltering turns the filter off
	/// until the returned object is disposed, which puts the earlier choice back.
	/// </summary>
	public class ChirpSweepConfig : LogicalMeasHW
	{
		public bool UseChirpFilter;

		public override void Bind(HardwareManager hardwareManager)
		{
		}

		public IDisposable SuspendChirpFiltering()
		{
			return new Suspension(this);
		}

		private class Suspension : IDisposable
		{
			private ChirpSweepConfig m_Config;
			private bool m_Previous;

			public Suspension(ChirpSweepConfig config)
			{
				m_Config = config;
				m_Previous = config.UseChirpFilter;
				config.UseChirpFilter = false;
			}

			public void Dispose()
			{
				if (m_Config != null)
				{
					m_Config.UseChirpFilter = m_Previous;
					m_Config = null;
				}
			}
		}
	}
}
