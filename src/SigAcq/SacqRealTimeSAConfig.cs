/*
 * Holds the settings for a real-time spectrum-analysis acquisition layered on the IQ
 * configuration: histogram layout and rate, amplitude scaling, FFT windowing and overlap, input
 * impedance, which results are produced and which events are wanted, spectrogram,
 * power-versus-time and histogram slice selection, and an optional maximum RBW. The constructor
 * puts in a real-time trigger configuration and sets defaults for part of the fields, leaving the
 * rest at zero. copyFrom copies the base first, then every field of its own only when the source
 * is also a real-time config. IsActive, IsRequired and IsActiveAndRequired test result flags
 * against the two bit masks.
 */
using System;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.Physics;

#pragma warning disable CS1591 

namespace HADS.SigAcq
{
    public class SacqRealTimeSAConfig : SacqIQConfig
    {
        public SacqRealTimeSAConfig()
        {
            this.m_SacqReqType = SacqReqTypes.RealTimeSAAcq;
            // Gives this config the real-time trigger variant, so TriggerConfig can carry the
            // updates-per-trigger and delay-slice fields.
            this.TriggerConfig = new SacqRealTimeSATriggerConfig();
            m_HistogramFrequencySize = 8;
            m_HistogramMagnitudeSize = 8;
            m_HistogramUpdateRate = .03;

            m_AmplitudeScale = 10.0;      // dBM/Div
            m_AmplitudeOffset = 0.0;      // dBM
            m_LinearMode = false;

            // The detector starts as Unknown, so a caller has to choose one; the FFT window,
            // window length, overlap, input impedance, result and event masks, power-versus-time
            // settings and MaxRBWSetting get no default here and stay at zero or the enum's zero
            // value.
            m_DetectorMode = DetectorMode.Unknown;
            // Spectrogram defaults hold 1000 slices and return one slice starting at slice 0, with
            // one FFT swap per update, no slices to capture and a capture offset of 0.
            m_NumberOfSpectrogramSlices = 1000;
            m_SpectrogramSliceNumber = 0;
            m_NumSpectrogramSlicesToReturn = 1;
            m_FFTSwapsPerUpdate = 1;
            m_NumberOfSpectrogramSlicesToCapture = 0;
            m_SpectrogramCaptureOffset = 0;
            // Histogram selection defaults to histogram 0, returning one histogram.
            m_HistogramNumber = 0;
            m_NumberOfHistogramsToReturn = 1;
        }

        #region public functions
        public override void copyFrom(SacqBaseConfig source)
        {
            // The base copy runs first; when the source is not a SacqRealTimeSAConfig, only the
            // base part changes and every field below keeps its current value.
            base.copyFrom(source);
            SacqRealTimeSAConfig s = (source as SacqRealTimeSAConfig);

            if (s != null)
            {
                m_HistogramFrequencySize = s.m_HistogramFrequencySize;
                m_HistogramMagnitudeSize = s.m_HistogramMagnitudeSize;
                m_HistogramUpdateRate = s.m_HistogramUpdateRate;

                m_AmplitudeScale = s.m_AmplitudeScale;
                m_AmplitudeOffset = s.m_AmplitudeOffset;
                m_FFTWindow = s.m_FFTWindow;
                m_FFTWindowLength = s.m_FFTWindowLength;
                m_FFTOverlapEnabled = s.m_FFTOverlapEnabled;
                m_FFTOverlapPoints = s.m_FFTOverlapPoints;
                m_LinearMode = s.m_LinearMode;

                m_InputImpedance = s.m_InputImpedance;

                // Both masks are copied as whole flag sets, so IsActive, IsRequired and
                // IsActiveAndRequired give the same answers on this object as on the source after
                // the copy.
                m_ActiveResults = s.m_ActiveResults;
                m_ActiveEvents = s.m_ActiveEvents;
                m_DetectorMode = s.m_DetectorMode;

                m_NumberOfSpectrogramSlices = s.m_NumberOfSpectrogramSlices;
                m_SpectrogramSliceNumber = s.m_SpectrogramSliceNumber;
                m_NumSpectrogramSlicesToReturn = s.m_NumSpectrogramSlicesToReturn;
                m_FFTSwapsPerUpdate = s.m_FFTSwapsPerUpdate;
                m_NumberOfSpectrogramSlicesToCapture = s.m_NumberOfSpectrogramSlicesToCapture;
                m_SpectrogramCaptureOffset = s.m_SpectrogramCaptureOffset;

                m_PowerDetectorMode = s.m_PowerDetectorMode;
                m_PowerVsTimeSliceNumber = s.m_PowerVsTimeSliceNumber;
                m_NumPowerVsTimeSlicesToReturn = s.m_NumPowerVsTimeSlicesToReturn;
                m_PvTSamplesPerBin = s.m_PvTSamplesPerBin;
                m_NumPvTSpectrogramFFTs = s.m_NumPvTSpectrogramFFTs;
                m_PvTFFTOverlap = s.m_PvTFFTOverlap;
                m_PvTCaptureOffset = s.m_PvTCaptureOffset;
                
                m_HistogramNumber = s.m_HistogramNumber;
                m_NumberOfHistogramsToReturn = s.m_NumberOfHistogramsToReturn;

                // Copied as is, so a source that never set it passes zero along.
                m_MaxRBWSetting = s.m_MaxRBWSetting;
            }
        }

        public int HistogramFrequencySize
        {
            get { return m_HistogramFrequencySize; }
            set { m_HistogramFrequencySize = value; }
        }

        public int HistogramMagnitudeSize
        {
            get { return m_HistogramMagnitudeSize; }
            set { m_HistogramMagnitudeSize = value; }
        }

        public double HistogramUpdateRate
        {
            get { return m_HistogramUpdateRate; }
            set { m_HistogramUpdateRate = value; }
        }

        public double AmplitudeScale
        {
            get { return m_AmplitudeScale; }
            set { m_AmplitudeScale = value; }
        }

        public double AmplitudeOffset
        {
            get { return m_AmplitudeOffset; }
            set { m_AmplitudeOffset = value; }
        }

        public FFTWindowType FFTWindow
        {
            get { return m_FFTWindow; }
            set { m_FFTWindow = value; }
        }

        public int FFTWindowLength
        {
            get { return m_FFTWindowLength; }
            set { m_FFTWindowLength = value; }
        }

        public bool FFTOverlapEnabled
        {
            get { return m_FFTOverlapEnabled; }
            set { m_FFTOverlapEnabled = value; }
        }

        public int FFTOverlapPoints
        {
            get { return m_FFTOverlapPoints; }
            set { m_FFTOverlapPoints = value; }
        }

        public bool LinearMode
        {
            get { return m_LinearMode; }
            set { m_LinearMode = value; }
        }

        /// <summary>
        /// We always turn on the software flatness correction below 1 MHz. If this value isn't set by the user,
        /// we set 50 ohm as the default value in the processor.  When 75 ohm hardware is used, RTSAController
        /// will use its knowledge of the hardware to set the w flatness correction to 75 ohms.
        /// </summary>
        public double InputImpedance
        {
            // Zero until assigned, since the constructor sets no value.
            get { return m_InputImpedance; }
            set { m_InputImpedance = value; }
        }

        /// <summary>
        /// A flag set naming the results to produce, tested with a bitwise AND by IsActive and
        /// IsActiveAndRequired.
        /// </summary>
        public ActiveResults ActiveResults
        {
            get { return m_ActiveResults; }
            set { m_ActiveResults = value; }
        }

        /// <summary>
        /// Same flag type as ActiveResults but a separate mask, read by IsRequired and
        /// IsActiveAndRequired.
        /// </summary>
        public ActiveResults ActiveEvents
        {
            get { return m_ActiveEvents; }
            set { m_ActiveEvents = value; }
        }

        /// <summary>
        /// The detector is used to calculate spectrogram and histogram data.
        /// The Normal detector is only allowed if all three results are active.
        /// </summary>
        public DetectorMode DetectorMode
        {
            get { return m_DetectorMode; }
            set { m_DetectorMode = value; }
        }

        public uint NumberOfSpectrogramSlices
        {
            get { return m_NumberOfSpectrogramSlices; }
            set { m_NumberOfSpectrogramSlices = value; }
        }

        public long SpectrogramSliceNumber
        {
            // Slice numbers and capture offsets are signed 64-bit while the counts are unsigned
            // 32-bit, so only numbers and offsets can hold negative values such as -1.
            get { return m_SpectrogramSliceNumber; }
            set { m_SpectrogramSliceNumber = value; }
        }

        public uint NumSpectrogramSlicesToReturn
        {
            get { return m_NumSpectrogramSlicesToReturn; }
            set { m_NumSpectrogramSlicesToReturn = value; }
        }

        public uint FFTSwapsPerUpdate
        {
            get { return m_FFTSwapsPerUpdate; }
            set { m_FFTSwapsPerUpdate = value; }
        }

        public uint NumberOfSpectrogramSlicesToCapture
        {
            get { return m_NumberOfSpectrogramSlicesToCapture; }
            set { m_NumberOfSpectrogramSlicesToCapture = value; }
        }

        /// <summary>
        /// The value is set to 0 for real-time mode and in time-trigger mode, the value is set to -1. The
        /// value for positive number is not allowed and will be force to 0.
        /// </summary>
        public long SpectrogramCaptureOffset
        {
            // The setter stores any value unchanged, positive ones included.
            get { return m_SpectrogramCaptureOffset; }
            set { m_SpectrogramCaptureOffset = value; }
        }

        /// <summary>
        /// Power VS Time data is calculated using its own detector.
        /// </summary>
        public DetectorMode PowerDetectorMode
        {
            get { return m_PowerDetectorMode; }
            set { m_PowerDetectorMode = value; }
        }

        public long PowerVsTimeSliceNumber
        {
            get { return m_PowerVsTimeSliceNumber; }
            set { m_PowerVsTimeSliceNumber = value; }
        }

        public uint NumPowerVsTimeSlicesToReturn
        {
            get { return m_NumPowerVsTimeSlicesToReturn; }
            set { m_NumPowerVsTimeSlicesToReturn = value; }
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


        /// <summary>
        /// A percentage, between 0 and 100.0, where 25.0 means 25 percent overlap of the FFTs.
        /// </summary>
        public uint PvTFFTOverlap
        {
            // Held as a whole number, so 25.0 percent is stored as 25 and fractional percentages
            // can't be represented.
            get { return m_PvTFFTOverlap; }
            set { m_PvTFFTOverlap = value; }
        }

        /// <summary>
        /// The value is set to 0 for real-time mode and in time-trigger mode, the value is set to -1. The
        /// value for positive number is not allowed and will be force to 0.
        /// </summary>
        public long PvTCaptureOffset
        {
            // Stored unchanged like SpectrogramCaptureOffset; being a long, it can hold -1.
            get { return m_PvTCaptureOffset; }
            set { m_PvTCaptureOffset = value; }
        }

        public long HistogramNumber
        {
            get { return m_HistogramNumber; }
            set { m_HistogramNumber = value; }
        }

        public uint NumberOfHistogramsToReturn
        {
            get { return m_NumberOfHistogramsToReturn; }
            set { m_NumberOfHistogramsToReturn = value; }
        }

        /// <summary>
        /// This is an optional value which is populated with the MaxRBWSetting in acquisition config when the SacqRealTimeSaConfig is converted to RBDATAConfig.
        /// If not set, A12 implementation will throw an exception.
        /// </summary>
        public double MaxRBWSetting
        {
            // Zero until assigned, because the constructor gives no default.
            get { return m_MaxRBWSetting; }
            set { m_MaxRBWSetting = value; }
        }

        /// <summary>
        /// True when result shares any bit with ActiveResults: with ActiveResults = A|B,
        /// IsActive(A) is true, IsActive(C) is false, IsActive(A|C) is true because one shared bit
        /// is enough, and a zero argument always gives false.
        /// </summary>
        public bool IsActive(ActiveResults result)
        {
            return ((m_ActiveResults & result) == 0) ? false : true;
        }

        public bool IsRequired(ActiveResults result)
        {
            // Same test as IsActive, applied to the events mask instead.
            return ((m_ActiveEvents & result) == 0) ? false : true;
        }

        public bool IsActiveAndRequired(ActiveResults result)
        {
            // Each mask only has to share some bit with result, not the same bit: with
            // ActiveResults = A, ActiveEvents = B and result = A|B this returns true even though
            // no single flag is both active and required.
            return ((((m_ActiveResults & result) != 0) && ((m_ActiveEvents & result) != 0))? true : false);
        }
        #endregion
        #region private properties

        private int m_HistogramFrequencySize;
        private int m_HistogramMagnitudeSize;
        private double m_HistogramUpdateRate;

        private double m_AmplitudeScale;
        private double m_AmplitudeOffset;
        private FFTWindowType m_FFTWindow;
        private int m_FFTWindowLength;
        private bool m_FFTOverlapEnabled;
        private int m_FFTOverlapPoints;
        private bool m_LinearMode;

        private double m_InputImpedance;

        private ActiveResults m_ActiveResults;
        private ActiveResults m_ActiveEvents;
        private DetectorMode m_DetectorMode;

        private UInt32 m_NumberOfSpectrogramSlices;
        private Int64 m_SpectrogramSliceNumber;
        private UInt32 m_NumSpectrogramSlicesToReturn;
        private UInt32 m_FFTSwapsPerUpdate;
        private UInt32 m_NumberOfSpectrogramSlicesToCapture;
        private Int64 m_SpectrogramCaptureOffset;

        private DetectorMode m_PowerDetectorMode;
        private Int64 m_PowerVsTimeSliceNumber;
        private UInt32 m_NumPowerVsTimeSlicesToReturn;
        private UInt32 m_PvTSamplesPerBin;
        private UInt32 m_NumPvTSpectrogramFFTs;
        private UInt32 m_PvTFFTOverlap;
        private Int64 m_PvTCaptureOffset;
        private Int64 m_HistogramNumber;
        private uint m_NumberOfHistogramsToReturn;

        private double m_MaxRBWSetting;

        #endregion
    }
}
