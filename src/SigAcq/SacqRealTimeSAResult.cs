using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of a real-time SA acquisition: the I/Q result with the result type read last, the
    /// signals the receiver fills (histogram and overflow histogram memory, spectrum, spectrogram
    /// and PvT words, PvT powers in dB), the slice table (one column per result type) and slice
    /// times, and the FFT, histogram and display settings the receiver worked out for the capture.
    /// A new result holds one 2048-word slice in each word signal and 1024 PvT points.
    /// </summary>
    public class SacqRealTimeSAResult : SacqIQResult
    {
        private const int sm_SliceWords = 2048;
        private const int sm_PvTPoints = 1024;

        private ResultType m_CurrentResult;
        private HistogramSignal m_HistogramSignal = new HistogramSignal(sm_SliceWords);
        private HistogramSignal m_OverflowHistogramSignal = new HistogramSignal(sm_SliceWords);
        private RawSignal m_SpectrumSignal = new RawSignal(sm_SliceWords);
        private RawSignal m_SpectrogramSignal = new RawSignal(sm_SliceWords);
        private RawSignal m_RawPowerVsTimeSignal = new RawSignal(sm_SliceWords);
        private BucketSignal m_PowerVsTimeSignal = new BucketSignal(sm_PvTPoints, null);
        private SliceInfo[] m_SliceInfo;
        private SliceTimeInfo m_SliceTimes = new SliceTimeInfo();
        private bool m_MarkSpectrogram;
        private HistogramEncodingType m_HistogramEncoding;
        private double m_PvTAverageDetectorScale;
        private double m_PvTFirstSliceAverageDetectorScale;
        private int m_FFTWindowLength;
        private int m_FFTOverlapPoints;
        private double m_MinSignalDurationForFullPOI;
        private double m_HistogramUpdateRate;
        private uint m_PvTSamplesPerBin;
        private uint m_NumPvTSpectrogramFFTs;
        private uint m_PvTFFTOverlap;
        private int m_HistogramFFTCounts;
        private bool m_FFTFifoOverflow;
        private int m_DisplayAmplitudeBins;
        private int m_DisplayFrequencyBins;
        private int m_SingleDifFrequencyBins;
        private int m_EdgeFrequencyBinsOffset;
        private int m_CenterFrequencyBinsOffset;

        public SacqRealTimeSAResult()
        {
            m_SliceInfo = new SliceInfo[HADS.SigAcq.SliceInfo.Columns];
            for (int i = 0; i < m_SliceInfo.Length; i++)
                m_SliceInfo[i] = new HADS.SigAcq.SliceInfo();
        }

        /// <summary>The result type the next read fills.</summary>
        public ResultType CurrentResult
        {
            get { return m_CurrentResult; }
            set { m_CurrentResult = value; }
        }

        public HistogramSignal HistogramSignal
        {
            get { return m_HistogramSignal; }
            set { m_HistogramSignal = value; }
        }

        public HistogramSignal OverflowHistogramSignal
        {
            get { return m_OverflowHistogramSignal; }
            set { m_OverflowHistogramSignal = value; }
        }

        /// <summary>
        /// The FFTs gathered into the histogram handed over.
        /// </summary>
        public int HistogramFFTCounts
        {
            get { return m_HistogramFFTCounts; }
            set { m_HistogramFFTCounts = value; }
        }

        /// <summary>
        /// True when the FFT FIFO overflowed: FFTs were lost, so the acquisition was not gap-free.
        /// </summary>
        public bool FFTFifoOverflow
        {
            get { return m_FFTFifoOverflow; }
            set { m_FFTFifoOverflow = value; }
        }

        public RawSignal SpectrumSignal
        {
            get { return m_SpectrumSignal; }
            set { m_SpectrumSignal = value; }
        }

        public RawSignal SpectrogramSignal
        {
            get { return m_SpectrogramSignal; }
            set { m_SpectrogramSignal = value; }
        }

        /// <summary>PvT slices as the receiver hands them on, two words per bin.</summary>
        public RawSignal RawPowerVsTimeSignal
        {
            get { return m_RawPowerVsTimeSignal; }
            set { m_RawPowerVsTimeSignal = value; }
        }

        /// <summary>PvT bins in dB.</summary>
        public BucketSignal PowerVsTimeSignal
        {
            get { return m_PowerVsTimeSignal; }
            set { m_PowerVsTimeSignal = value; }
        }

        /// <summary>The slice table, one column per result type (indexed as ResultType).</summary>
        public SliceInfo[] SliceInfo
        {
            get { return m_SliceInfo; }
            set { m_SliceInfo = value; }
        }

        public SliceTimeInfo SliceTimes
        {
            get { return m_SliceTimes; }
            set { m_SliceTimes = value; }
        }

        /// <summary>True marks the spectrogram slices as read once they are read.</summary>
        public bool MarkSpectrogram
        {
            get { return m_MarkSpectrogram; }
            set { m_MarkSpectrogram = value; }
        }

        public HistogramEncodingType HistogramEncoding
        {
            get { return m_HistogramEncoding; }
            set { m_HistogramEncoding = value; }
        }

        /// <summary>Linear scale of the PvT average detector, and of the first slice of a trace.</summary>
        public double PvTAverageDetectorScale
        {
            get { return m_PvTAverageDetectorScale; }
            set { m_PvTAverageDetectorScale = value; }
        }

        public double PvTFirstSliceAverageDetectorScale
        {
            get { return m_PvTFirstSliceAverageDetectorScale; }
            set { m_PvTFirstSliceAverageDetectorScale = value; }
        }

        public int FFTWindowLength
        {
            get { return m_FFTWindowLength; }
            set { m_FFTWindowLength = value; }
        }

        public int FFTOverlapPoints
        {
            get { return m_FFTOverlapPoints; }
            set { m_FFTOverlapPoints = value; }
        }

        /// <summary>Shortest signal seen with full probability of intercept, in seconds.</summary>
        public double MinSignalDurationForFullPOI
        {
            get { return m_MinSignalDurationForFullPOI; }
            set { m_MinSignalDurationForFullPOI = value; }
        }

        /// <summary>Seconds between slice (histogram) updates.</summary>
        public double HistogramUpdateRate
        {
            get { return m_HistogramUpdateRate; }
            set { m_HistogramUpdateRate = value; }
        }

        public uint PvTSamplesPerBin
        {
            get { return m_PvTSamplesPerBin; }
            set { m_PvTSamplesPerBin = value; }
        }

        public uint NumPvTSpectrogramFFTs
        {
            get { return m_NumPvTSpectrogramFFTs; }
            set { m_NumPvTSpectrogramFFTs = value; }
        }

        public uint PvTFFTOverlap
        {
            get { return m_PvTFFTOverlap; }
            set { m_PvTFFTOverlap = value; }
        }

        public int DisplayAmplitudeBins
        {
            get { return m_DisplayAmplitudeBins; }
            set { m_DisplayAmplitudeBins = value; }
        }

        public int DisplayFrequencyBins
        {
            get { return m_DisplayFrequencyBins; }
            set { m_DisplayFrequencyBins = value; }
        }

        public int SingleDifFrequencyBins
        {
            get { return m_SingleDifFrequencyBins; }
            set { m_SingleDifFrequencyBins = value; }
        }

        public int EdgeFrequencyBinsOffset
        {
            get { return m_EdgeFrequencyBinsOffset; }
            set { m_EdgeFrequencyBinsOffset = value; }
        }

        public int CenterFrequencyBinsOffset
        {
            get { return m_CenterFrequencyBinsOffset; }
            set { m_CenterFrequencyBinsOffset = value; }
        }

        private bool m_SharedSpectrumSpectrogram;
        private bool m_AutoSwapMode;
        private bool m_FMTTriggerPresent;
        private double m_AverageDetectorScale;
        private double m_VideoShift;
        private double[] m_DualVideoShift = new double[2];
        private uint m_NumHistogramBuffersInFlight;
        private uint m_FFTsPerSlice;

        /// <summary>True when the spectrum is not read on its own but taken from the spectrogram slices read.</summary>
        public bool SharedSpectrumSpectrogram
        {
            get { return m_SharedSpectrumSpectrogram; }
            set { m_SharedSpectrumSpectrogram = value; }
        }

        /// <summary>True when the hardware swapped the result buffers itself; false when they were swapped on reading.</summary>
        public bool AutoSwapMode
        {
            get { return m_AutoSwapMode; }
            set { m_AutoSwapMode = value; }
        }

        /// <summary>True when a frequency mask trigger occurred in the update handed over.</summary>
        public bool FMTTriggerPresent
        {
            get { return m_FMTTriggerPresent; }
            set { m_FMTTriggerPresent = value; }
        }

        /// <summary>Linear scale of the FFT trace average detector (2 to the FPGA's trace pre-shift).</summary>
        public double AverageDetectorScale
        {
            get { return m_AverageDetectorScale; }
            set { m_AverageDetectorScale = value; }
        }

        /// <summary>Gain shift (dB) the real-time engine applies to the video for the receiver gain compensation.</summary>
        public double VideoShift
        {
            get { return m_VideoShift; }
            set { m_VideoShift = value; }
        }

        /// <summary>The video shift of each receiver of a dual acquisition.</summary>
        public double[] DualVideoShift
        {
            get { return m_DualVideoShift; }
            set { m_DualVideoShift = value; }
        }

        /// <summary>Histograms produced but not yet handed over, counting the ones asked for.</summary>
        public uint NumHistogramBuffersInFlight
        {
            get { return m_NumHistogramBuffersInFlight; }
            set { m_NumHistogramBuffersInFlight = value; }
        }

        /// <summary>FFTs gathered into each spectrogram slice.</summary>
        public uint FFTsPerSlice
        {
            get { return m_FFTsPerSlice; }
            set { m_FFTsPerSlice = value; }
        }
    }
}
