namespace HADS.SigAcq
{
	/// <summary>
	/// Which of the receiver trigger's frequency masks a setting applies to.
	/// </summary>
	public enum TriggerMaskEnum
	{
		Upper,
		Lower,
		Both
	}
}
