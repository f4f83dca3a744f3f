/*
 * Holds the description of one real-time spectrum capture: detector and scaling values,
 * spectrogram and PvT slice ranges, FFT and sample timing, frequency-bin offsets and trigger
 * times. Every member is a plain field behind a get/set property with no checks, so callers must
 * keep the values consistent. RtsaCaptureRange reads the slice fields to build inclusive ranges.
 */
using System;

namespace HADS.SigAcq
{
    public class RtsaCaptureInfo
    {
        /// <summary>
        /// The values are distinct bits, so Spectrogram | PvT (value 3) marks a capture holding
        /// both buffers. Off is 0 and must be tested by equality, because a bitwise test against 0
        /// is never true.
        /// </summary>
        [Flags]
        public enum CaptureBufferMode
        {
            Off         = 0,
            Spectrogram = 1,
            PvT         = 2
        }
        
        private bool m_AverageDetector;
        private double m_AmplitudeOffset;
        private double m_AverageScale;
        private long m_FirstSpectrogramSlice;
        private long m_NumSpectrogramSlices;
        private uint m_FFTOverlapPoints;
        private double m_SamplePeriod;
        private uint m_FFTsPerSlice;
        private ulong m_FirstSliceTime;
        private long m_FirstPvTSlice;
        private long m_NumPvTSlices;
        private double m_PvTGainCompensation;
        private uint m_PvTSamplesPerBin;
        private bool m_PvTAverageDetector;
        private double m_PvTFirstSliceAverageScale;
        private double m_PvTAverageScale;
        private CaptureBufferMode m_BufferMode;
        private Int32 m_DisplayFrequencyBins;
        private SliceTimeInfo m_TriggerTimes;
        private Boolean m_IsDualAcquisition;
        private Int32 m_SingleDifFrequencyBins;
        private Int32 m_EdgeFrequencyBinsOffset;
        private Int32 m_CenterFrequencyBinsOffset;

        /// <summary>
        /// Nothing is set here: numbers start at 0, flags at false, BufferMode at Off and
        /// TriggerTimes at its type's default.
        /// </summary>
        public RtsaCaptureInfo()
        {
        }

        public bool AverageDetector
        {
            get { return m_AverageDetector; }
            set { m_AverageDetector = value; }
        }

        public double AmplitudeOffset
        {
            get { return m_AmplitudeOffset; }
            set { m_AmplitudeOffset = value; }
        }

        public double AverageScale
        {
            get { return m_AverageScale; }
            set { m_AverageScale = value; }
        }

        /// <summary>
        /// RtsaCaptureRange turns this and NumSpectrogramSlices into an inclusive range; first 10
        /// with 5 slices gives slices 10 to 14.
        /// </summary>
        public long FirstSpectrogramSlice
        {
            get { return m_FirstSpectrogramSlice; }
            set { m_FirstSpectrogramSlice = value; }
        }

        /// <summary>
        /// A count of 0 gives a range whose last slice is one below its first, so it covers no
        /// slice in RtsaCaptureSectionIterator's lookup.
        /// </summary>
        public long NumSpectrogramSlices
        {
            get { return m_NumSpectrogramSlices; }
            set { m_NumSpectrogramSlices = value; }
        }

        /// <summary>
        /// Read in place of FirstSpectrogramSlice when a range is built for PvT rather than
        /// spectrum data.
        /// </summary>
        public long FirstPvTSlice
        {
            get { return m_FirstPvTSlice; }
            set { m_FirstPvTSlice = value; }
        }

        /// <summary>
        /// Follows the same inclusive rule as the spectrogram count: first 0 with 100 slices covers
        /// slices 0 to 99.
        /// </summary>
        public long NumPvTSlices
        {
            get { return m_NumPvTSlices; }
            set { m_NumPvTSlices = value; }
        }

        public uint FFTOverlapPoints
        {
            get { return m_FFTOverlapPoints; }
            set { m_FFTOverlapPoints = value; }
        }

        public double SamplePeriod
        {
            get { return m_SamplePeriod; }
            set { m_SamplePeriod = value; }
        }

        public uint FFTsPerSlice
        {
            get { return m_FFTsPerSlice; }
            set { m_FFTsPerSlice = value; }
        }

        public ulong FirstSliceTime
        {
            get { return m_FirstSliceTime; }
            set { m_FirstSliceTime = value; }
        }

        public double PvTGainCompensation
        {
            get { return m_PvTGainCompensation; }
            set { m_PvTGainCompensation = value; }
        }

        public uint PvTSamplesPerBin
        {
            get { return m_PvTSamplesPerBin; }
            set { m_PvTSamplesPerBin = value; }
        }

        public bool PvTAverageDetector
        {
            get { return m_PvTAverageDetector; }
            set { m_PvTAverageDetector = value; }
        }

        public double PvTAverageScale
        {
            get { return m_PvTAverageScale; }
            set { m_PvTAverageScale = value; }
        }

        public double PvTFirstSliceAverageScale
        {
            get { return m_PvTFirstSliceAverageScale; }
            set { m_PvTFirstSliceAverageScale = value; }
        }

        public CaptureBufferMode BufferMode
        {
            get { return m_BufferMode; }
            set { m_BufferMode = value; }
        }
        
        public Int32 DisplayFrequencyBins
        {
            get { return m_DisplayFrequencyBins; }
            set { m_DisplayFrequencyBins = value; }
        }
        
        public SliceTimeInfo TriggerTimes
        {
            get { return m_TriggerTimes; }
            set { m_TriggerTimes = value; }
        }
        
        public Boolean IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }
        
        public Int32 SingleDifFrequencyBins
        {
            get { return m_SingleDifFrequencyBins; }
            set { m_SingleDifFrequencyBins = value; }
        }
        
        public Int32 EdgeFrequencyBinsOffset
        {
            get { return m_EdgeFrequencyBinsOffset; }
            set { m_EdgeFrequencyBinsOffset = value; }
        }
        
        public Int32 CenterFrequencyBinsOffset
        {
            get { return m_CenterFrequencyBinsOffset; }
            set { m_CenterFrequencyBinsOffset = value; }
        }
    }
}
