namespace HADS.SigAcq
{
	/// <summary>
	/// Where the signal must be against the upper and lower trigger masks for the receiver trigger
	/// to fire: inside or outside one of them, or inside or outside both.
	/// </summary>
	public enum TriggerCriteriaEnum
	{
		IsInside,
		IsInsideUpper,
		IsInsideLower,
		IsOutside,
		IsOutsideUpper,
		IsOutsideLower
	}
}
