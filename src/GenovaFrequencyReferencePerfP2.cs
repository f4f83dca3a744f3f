namespace HADS
{
	/// <summary>
	/// Second revision of the performance frequency reference. It keeps the Perf board's loop,
	/// interrupt and EEPROM handling, and names the positions of the timebase RF path switch that
	/// its derived boards select when they change the timebase source.
	/// </summary>
	public class GenovaFrequencyReferencePerfP2 : GenovaFrequencyReferencePerf
	{
		/// <summary>
		/// Values written to TimebaseRfPathLatch: 2 routes the internal reference to the loop and
		/// 1 the external one, the select codes of the Plus boards.
		/// </summary>
		protected enum TimebaseSwitchPath
		{
			ToExternal = 1,
			ToInternal = 2
		}
	}
}
