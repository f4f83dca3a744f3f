namespace HADS
{
	/// <summary>
	/// Lite frequency reference, third revision: the P1 board with a switchable timebase voltage
	/// regulator.
	/// </summary>
	public class GenovaFrequencyReferenceLiteP3 : GenovaFrequencyReferenceP1
	{
		public ManagedLatch TBVregLatch;

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			TBVregLatch.Bind(hwMgr);
		}

		/// <summary>
		/// Turns the timebase regulator on (1) or off (0).
		/// </summary>
		public virtual void SetTBControl(bool arg)
		{
			TBVregLatch.Set(arg ? 1 : 0);
		}
	}
}
