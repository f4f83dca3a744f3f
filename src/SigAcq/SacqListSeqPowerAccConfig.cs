using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// One power accumulation of a list-sequencer acquisition: when it starts after the trigger and
    /// how long it sums (seconds), its sample rate, IF bandwidth and channel filter, and the sample
    /// counts the receiver set-up works out for it (samples, output samples, the gap and holdoff
    /// before it, and the counts of a run of accumulations combined into one).
    /// </summary>
    public class SacqListSeqPowerAccConfig
    {
        public double SampleRate { get; set; }

        public double IFBW { get; set; }

        public double PwrAccDelay { get; set; }

        public double PwrAccTime { get; set; }

        public int PwrAccSamples { get; set; }

        public int PwrAccBlockSize { get; set; }

        /// <summary>Samples from the trigger to the start of the accumulation.</summary>
        public int PwrAccOffset { get; set; }

        public int OutSampleCount { get; set; }

        public int GapCount { get; set; }

        public int HoldoffCount { get; set; }

        /// <summary>True when this accumulation runs on in one measurement with the one before.</summary>
        public bool Combine { get; set; }

        public int CombinedInSampleCount { get; set; }

        public int CombinedOutSampleCount { get; set; }

        public ChannelFilterShapeEnum ChannelFilterShape { get; set; }

        public double ChannelFilterAlpha { get; set; }

        public double ChannelFilterBandwidth { get; set; }

        public int ChannelFilterTapCount { get; set; }

        public int ChannelFilterDelay { get; set; }

        public double[] ChannelFilterTaps { get; set; }
    }
}
