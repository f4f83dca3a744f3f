namespace HADS.SigAcq
{
	/// <summary>
	/// Time qualification of a receiver trigger: none, the signal in sync or out of sync with the
	/// mask for the qualifying time, or one followed by the other.
	/// </summary>
	public enum TriggerTimeQualificationCriteria
	{
		None,
		InSync,
		OutSync,
		InSyncOutSync,
		OutSyncInSync
	}
}
