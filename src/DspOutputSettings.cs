namespace HADS
{
	/// <summary>
	/// Values run from 0 to 6 with no gaps, and DownsampleAndFilter is the default.
	/// </summary>
	public enum DspOutputSettings
	{
		DownsampleAndFilter = 0,
		Downsample = 1,
		BurstFullRate = 2,	//any filter and decimation is in the HW
		Ramp = 3,	//a trigger based ramp for LDPlus burst
		TwoChannels = 4,	//output both active channels desampSrcReg on Master
		ReplicateChannel0 = 5,	//replicates channel 0 on both -done by the slave
		SwapChannels = 6	//if desampSrcReg is set to 1, swap channels
	};
}
