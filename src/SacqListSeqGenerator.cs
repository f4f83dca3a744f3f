namespace HADS
{
	/// <summary>
	/// Base of the list-sequencer (fast power) acquisition generators.
	/// </summary>
	public abstract class SacqListSeqGenerator : LogicalMeasHW
	{
		/// <summary>Whether the generator hands out power results while the list runs.</summary>
		public virtual bool IsIncrementalPowerUpdatesSupported
		{
			get { return false; }
		}
	}
}
