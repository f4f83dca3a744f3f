namespace HADS.SigAcq
{
	/// <summary>
	/// Television standard of a TV line trigger; the value is written to the trigger's TV standard
	/// register. The 525-line standards come first; the others have 625 lines per frame.
	/// </summary>
	public enum TVTriggerStandard
	{
		NTSC,
		NTSC_4_43,
		NTSC_J,
		PAL_M,
		ARIB_525,
		PAL
	}
}
