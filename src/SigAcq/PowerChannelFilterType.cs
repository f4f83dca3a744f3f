namespace HADS.SigAcq
{
	/// <summary>
	/// Shape of a list-sequence power channel: flat across the bandwidth, or root-raised-cosine.
	/// </summary>
	public enum PowerChannelFilterType
	{
		BoxCar,
		RootRaisedCosine
	}
}
