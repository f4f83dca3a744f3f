namespace HADS.SigAcq
{
	/// <summary>
	/// Field of a TV line trigger: the odd or even field of an interlaced frame, or a progressive
	/// frame (counted like the odd field).
	/// </summary>
	public enum TVTriggerField
	{
		ODD,
		EVEN,
		PROGRESSIVE
	}
}
