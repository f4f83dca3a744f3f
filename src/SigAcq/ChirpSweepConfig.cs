using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Chirp sweep: instead of the digital IF's RBW filter, a fast sweep is resolved by the
    /// receiver's decimating channel filter (custom taps), whose output then feeds the digital
    /// IF's detectors. UseChirpFilter is the setting the capabilities container turns on; while a
    /// SuspendChirpFiltering scope is open it reads false. Configure works out, for the sweep of
    /// a request, the receiver's output sample rate (the 30 MHz clock decimated so the output
    /// covers four times the wider of the RBW and the sweep's own resolution sqrt(sweep rate)),
    /// the digital IF decimation and interpolator scale that match it, the filter taps (a
    /// Gaussian of the RBW over 256 output samples), their delay, and the amplitude lost when the
    /// swept tone takes longer to cross the RBW than the taps span.
    /// </summary>
    public class ChirpSweepConfig : LogicalMeasHW
    {
        private const double sm_SampleClockRate = 3.0E7;
        private const int sm_MaxFineDecimation = 16;
        private const int sm_TapCount = 256;
        private const double sm_SamplesPerBandwidth = 4.0;

        private readonly object m_Sync = new object();
        private bool m_Enabled;
        private int m_SuspendCount;

        private uint m_DecCoarse;
        private uint m_DecFine;
        private uint m_InterpScale;
        private int m_DecimationRatio = 1;
        private double m_FeldsparSampleRate_Hz = sm_SampleClockRate;
        private double[] m_ChannelFilterTaps = new double[0];
        private double m_ChirpTapDelay;
        private double m_OverSweepCompensation_dB;

        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// True when sweeps use the chirp filter: it is enabled and no suspension is open.
        /// </summary>
        public bool UseChirpFilter
        {
            get
            {
                lock (m_Sync)
                {
                    return m_Enabled && m_SuspendCount == 0;
                }
            }
            set
            {
                lock (m_Sync)
                {
                    m_Enabled = value;
                }
            }
        }

        public uint DecCoarse
        {
            get { return m_DecCoarse; }
        }

        public uint DecFine
        {
            get { return m_DecFine; }
        }

        public uint InterpScale
        {
            get { return m_InterpScale; }
        }

        /// <summary>Sample clock over the receiver's output sample rate.</summary>
        public int DecimationRatio
        {
            get { return m_DecimationRatio; }
        }

        public double FeldsparSampleRate_Hz
        {
            get { return m_FeldsparSampleRate_Hz; }
        }

        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTaps; }
        }

        /// <summary>Delay of the taps in output samples.</summary>
        public double ChirpTapDelay
        {
            get { return m_ChirpTapDelay; }
        }

        public double OverSweepCompensation_dB
        {
            get { return m_OverSweepCompensation_dB; }
        }

        /// <summary>
        /// Turns the chirp filter off until the returned object is disposed; scopes nest.
        /// </summary>
        public IDisposable SuspendChirpFiltering()
        {
            lock (m_Sync)
            {
                m_SuspendCount++;
            }
            return new Suspension(this);
        }

        /// <summary>
        /// The receiver's output sample rate for a sweep at sweepRate_Hz_per_s with the requested
        /// RBW.
        /// </summary>
        public static double PreviewFeldsparSampleRate_Hz(double sweepRate_Hz_per_s, double requestBw, IfBwTypeSELECT mode)
        {
            uint coarse;
            uint fine;
            return sm_SampleClockRate / PreviewDecimation(sweepRate_Hz_per_s, requestBw, out coarse, out fine);
        }

        /// <summary>
        /// Works out the chirp filter settings for the request: its RBW and, for a swept bucket
        /// request, its sweep rate (other requests do not sweep). The IF route of the sweep does not
        /// change them.
        /// </summary>
        public void Configure(SacqBaseConfig config, AifSignalRoute route)
        {
            SacqBucketConfig bucketConfig = config as SacqBucketConfig;
            double sweepRate = (bucketConfig != null) ? Math.Abs(bucketConfig.SweepRate) : 0.0;
            double rbw = config.IfBw;

            uint coarse;
            uint fine;
            int ratio = PreviewDecimation(sweepRate, rbw, out coarse, out fine);
            double outputRate = sm_SampleClockRate / ratio;

            m_DecCoarse = coarse;
            m_DecFine = fine;
            m_InterpScale = (uint)Math.Ceiling(2.0 * Math.Log(fine + 1, 2.0));
            m_DecimationRatio = ratio;
            m_FeldsparSampleRate_Hz = outputRate;
            m_ChirpTapDelay = sm_TapCount / 2;
            m_ChannelFilterTaps = GaussianTaps(rbw, outputRate);

            // The taps span sm_TapCount output samples; a tone swept at sweepRate takes rbw /
            // sweepRate to cross the RBW, and only the part of that time within the span is
            // collected.
            double span = sm_TapCount / outputRate;
            double collected = (rbw > 0.0) ? span * sweepRate / rbw : 1.0;
            m_OverSweepCompensation_dB = (collected > 0.0 && collected < 1.0) ? -10.0 * Math.Log10(collected) : 0.0;
        }

        private static int PreviewDecimation(double sweepRate, double requestBw, out uint coarse, out uint fine)
        {
            double bandwidth = Math.Max(requestBw, Math.Sqrt(Math.Abs(sweepRate)));
            int decimation = 1;
            if (bandwidth > 0.0)
            {
                decimation = (int)Math.Max(1.0, Math.Min(int.MaxValue, Math.Floor(sm_SampleClockRate / (sm_SamplesPerBandwidth * bandwidth))));
            }
            int fineFactor = Math.Min(sm_MaxFineDecimation, decimation);
            int coarseFactor = decimation / fineFactor;
            fine = (uint)(fineFactor - 1);
            coarse = (uint)(coarseFactor - 1);
            return coarseFactor * fineFactor;
        }

        /// <summary>
        /// A Gaussian low pass whose 3 dB bandwidth is rbw, sampled at sampleRate over the taps,
        /// centred on the middle tap and summing to 1.
        /// </summary>
        private static double[] GaussianTaps(double rbw, double sampleRate)
        {
            double[] taps = new double[sm_TapCount];
            double sigma = (rbw > 0.0) ? Math.Sqrt(Math.Log(2.0)) / (Math.PI * rbw) * sampleRate : 0.0;
            double sum = 0.0;
            for (int i = 0; i < sm_TapCount; i++)
            {
                double n = i - sm_TapCount / 2;
                taps[i] = (sigma > 0.0) ? Math.Exp(-(n * n) / (2.0 * sigma * sigma)) : ((n == 0) ? 1.0 : 0.0);
                sum += taps[i];
            }
            for (int i = 0; i < sm_TapCount; i++)
            {
                taps[i] /= sum;
            }
            return taps;
        }

        private void EndSuspension()
        {
            lock (m_Sync)
            {
                m_SuspendCount--;
            }
        }

        private class Suspension : IDisposable
        {
            private ChirpSweepConfig m_Owner;

            public Suspension(ChirpSweepConfig owner)
            {
                m_Owner = owner;
            }

            public void Dispose()
            {
                if (m_Owner != null)
                {
                    m_Owner.EndSuspension();
                    m_Owner = null;
                }
            }
        }
    }
}
