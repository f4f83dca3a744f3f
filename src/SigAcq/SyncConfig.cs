namespace HADS.SigAcq
{
	/// <summary>
	/// How the receivers and the DIF share the sync signal: locally, one or two syncs, the lenient
	/// sync, or the card-cage standard/reference-reset sync.
	/// </summary>
	public enum SyncConfig
	{
		Local,
		OneSync,
		TwoSyncs,
		LenientSync,
		CardcageStandardSync,
		CardcageRefResetSync
	}
}
