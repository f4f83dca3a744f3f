namespace HADS.SigAcq
{
	/// <summary>
	/// The power a list-sequence channel returns. The average functions weight the channel's edge
	/// bins by the part of each bin inside the channel; the peak function counts them fully.
	/// </summary>
	public enum PowerRequestFunction
	{
		Average,
		AverageEstimate,
		MaximumAverage,
		MaximumPeak
	}
}
