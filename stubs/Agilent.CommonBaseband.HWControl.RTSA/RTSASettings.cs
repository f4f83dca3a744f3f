// Stand-in for the receiver API's real-time spectrum settings of a receiver (outside HADS), as a
// plain simulated device: the settings keep what is written. The frequency mask trigger reads the
// amplitude offset (dBm) and centre frequency its mask is drawn against, the first and last of
// the displayed frequency bins, and the points by which successive 1024-point FFTs overlap.
// The simulated receiver FPGA has the real-time engine. Its histogram display spans ten divisions
// over 225 amplitude bins, so the display multiplier is bins per dB (225 / (10 * dB per division))
// and a display offset is an amplitude in dB times that multiplier. SetupWindow takes the window
// length as a power of two from 32 to 1024 (rounded down) and sets the window shift factor that
// makes up the processing gain a shorter window lacks: log2(1024 / length). AdjustSliceTime fits a
// PvT slice of 1024 bins to whole samples per bin and whole FFTs of 1024 points, and gives the FFT
// overlap that spreads those FFTs evenly over the slice.
using System;
using HADS;
using HADS.SigAcq;

namespace Agilent.CommonBaseband.HWControl.RTSA
{
    public class RTSASettings
    {
        private const int sm_FFTLength = 1024;
        private const int sm_MinWindowLength = 32;
        private const int sm_PvTBinsPerSlice = 1024;
        private const double sm_DisplayAmplitudeBins = 225.0;
        private const double sm_DisplayDivisions = 10.0;

        public RTSASettings()
        {
            FMTDisplayedBinsStop = 820;
            WindowLength = sm_FFTLength;
            DisplayMultiplier = AmplitudeScaleToDisplayMultiplier(10.0);
            LinearMultiplier = 1.0;
        }

        /// <summary>Points by which successive FFTs overlap (0 for none).</summary>
        public int OverlapPoints { get; set; }

        /// <summary>Amplitude at the top of the mask trigger's amplitude range, in dBm.</summary>
        public double FMTAmplitudeOffset { get; set; }

        /// <summary>Frequency at the centre of the mask trigger's frequency bins.</summary>
        public double FMTCenterFrequency { get; set; }

        /// <summary>First displayed frequency bin.</summary>
        public int FMTDisplayedBinsStart { get; set; }

        /// <summary>Last displayed frequency bin.</summary>
        public int FMTDisplayedBinsStop { get; set; }

        /// <summary>True when the receiver FPGA has the real-time engine.</summary>
        public bool Available
        {
            get { return true; }
        }

        public MeasurementType ActiveMeasurements { get; set; }

        /// <summary>True swaps the result buffers by itself after each update.</summary>
        public bool AutoSwapping { get; set; }

        /// <summary>Histogram bins along frequency and along amplitude.</summary>
        public int FrequencyBins { get; set; }

        public int AmplitudeBins { get; set; }

        /// <summary>Display amplitude bins per dB.</summary>
        public double DisplayMultiplier { get; set; }

        /// <summary>Amplitude of the top of the display, in display bins.</summary>
        public double DisplayOffset { get; set; }

        public FFTWindowType Window { get; set; }

        /// <summary>Points of the FFT window (at most the 1024-point FFT).</summary>
        public int WindowLength { get; set; }

        /// <summary>Power-of-two shift that makes up a short window's processing gain.</summary>
        public int WindowShiftFactor { get; set; }

        /// <summary>Power-of-two gain shift for the amplitude range.</summary>
        public int GainShiftFactor { get; set; }

        /// <summary>Multiplier of the linear power results.</summary>
        public double LinearMultiplier { get; set; }

        public bool LinearMode { get; set; }

        /// <summary>Seconds between histogram (slice) updates.</summary>
        public double HistogramUpdateRate { get; set; }

        public DetectorModeType DetectorMode { get; set; }

        public DetectorModeType PvtDetectorMode { get; set; }

        public bool OverlapEnabled { get; set; }

        public int NumFFTsPerUpdate { get; set; }

        /// <summary>Slices kept after the trigger.</summary>
        public int PostTriggerSlices { get; set; }

        /// <summary>Slices from the trigger to the first kept slice.</summary>
        public int TriggerDelaySlices { get; set; }

        public int PvTSamplesPerBin { get; set; }

        /// <summary>True processes FFTs in blocks (a fifth of the FFT rate) at wide bandwidths.</summary>
        public bool FFTBlockingEnabled { get; set; }

        /// <summary>True triggers on the PvT magnitude.</summary>
        public bool PvTMagnitudeTrigger { get; set; }

        public FMTTriggerStateType FMTTriggerState { get; set; }

        public double AmplitudeScaleToDisplayMultiplier(double dBPerDivision)
        {
            return sm_DisplayAmplitudeBins / (sm_DisplayDivisions * dBPerDivision);
        }

        public double AmplitudeOffsetToDisplayOffset(double amplitudeOffset)
        {
            return amplitudeOffset * DisplayMultiplier;
        }

        /// <summary>
        /// Sets the window and its length; the simulated engine does not limit the window by the IF
        /// or resolution bandwidth.
        /// </summary>
        public void SetupWindow(FFTWindowType window, int windowLength, double ifBandwidth, double maxRbw)
        {
            int length = sm_FFTLength;
            while (length > sm_MinWindowLength && length > windowLength)
                length /= 2;
            Window = window;
            WindowLength = length;
            WindowShiftFactor = (int)Math.Round(Math.Log(sm_FFTLength / (double)length, 2.0));
        }

        /// <summary>
        /// Returns the slice time nearest the one asked for that holds whole samples per PvT bin (at
        /// least one), with the number of FFTs per slice at the given overlap and the overlap that
        /// spreads them evenly over the slice.
        /// </summary>
        public double AdjustSliceTime(double sampleRate, double clockRate, double sliceTime, out uint samplesPerBin,
            out uint spectrogramFFTs, uint fftOverlap, out uint pvtFFTOverlap)
        {
            samplesPerBin = (uint)Math.Max(1.0, Math.Round(sliceTime * sampleRate / sm_PvTBinsPerSlice));
            long samples = (long)samplesPerBin * sm_PvTBinsPerSlice;
            long hop = sm_FFTLength - Math.Min(fftOverlap, (uint)(sm_FFTLength - 1));
            spectrogramFFTs = (uint)((samples + hop - 1) / hop);
            pvtFFTOverlap = (uint)(sm_FFTLength - samples / spectrogramFFTs);
            return samples / sampleRate;
        }

        /// <summary>The window lengths the engine takes for the current window: the powers of two from 32 to the FFT length.</summary>
        public int[] WindowLengths
        {
            get
            {
                System.Collections.Generic.List<int> lengths = new System.Collections.Generic.List<int>();
                for (int length = sm_MinWindowLength; length <= sm_FFTLength; length *= 2)
                    lengths.Add(length);
                return lengths.ToArray();
            }
        }

        // The display multiplier register holds at most this many display bins per dB, so the
        // finest amplitude scale is 225 / (10 * 225) = 0.1 dB per division.
        private const double sm_MaxDisplayMultiplier = 225.0;

        // 3 dB bandwidth of the 4-term Blackman-Harris window, in bins of its length.
        private const double sm_BlackmanHarris3dBBins = 1.90;

        /// <summary>True when any engine of the measurement mask is active.</summary>
        public bool IsMeasurementActive(MeasurementType measurement)
        {
            return (ActiveMeasurements & measurement) != 0;
        }

        /// <summary>The finest amplitude scale of the histogram display, in dB per division.</summary>
        public double MinAmplitudeScale()
        {
            return sm_DisplayAmplitudeBins / (sm_DisplayDivisions * sm_MaxDisplayMultiplier);
        }

        /// <summary>
        /// RBW of the current window as a multiple of the bin spacing of its length (sample rate /
        /// window length).
        /// </summary>
        public double WindowRbwRatio
        {
            get { return sm_BlackmanHarris3dBBins; }
        }
    }
}
