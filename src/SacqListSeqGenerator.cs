using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Base of the list-sequencer (fast power) acquisition generators. The host drives a list
	/// through the acquisition generator steps (SacqGenerator); a list generator adds the IF
	/// bandwidth it would use for a request and the trigger correction of each acquisition.
	/// </summary>
	public abstract class SacqListSeqGenerator : HADS.SigAcq.SacqGenerator
	{
		/// <summary>The instrument bus control; derived generators look it up in Bind.</summary>
		protected ILBControl m_BusCtrl;

		/// <summary>Whether the generator hands out power results while the list runs.</summary>
		public virtual bool IsIncrementalPowerUpdatesSupported
		{
			get { return false; }
		}

		/// <summary>
		/// The IF bandwidth in Hz the generator would use for a requested bandwidth (or sample
		/// time); the base supports no request and gives 0.
		/// </summary>
		public virtual double PreviewIfBandwidth(double requestedBw, double requestedSampleTime,
			IfBwTypeSELECT ifBwType, bool ifWideMax, IFTypes ifPath, bool arbitrary)
		{
			return 0.0;
		}

		/// <summary>Trigger correction of acquisition acqNum of the list, in seconds; none in the base.</summary>
		public virtual double GetTriggerAdjustment(int acqNum)
		{
			return 0.0;
		}
	}
}
