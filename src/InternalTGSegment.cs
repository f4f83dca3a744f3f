using System;
using System.Collections;
using HADS.TrackingGeneratorEnums;

namespace HADS
{
    /// <summary>
    /// One piece of the built-in tracking generator's sweep: the frequency and amplitude it runs
    /// from and to, its time and buckets, the band and attenuator band it lies in, the bracketing
    /// amplitude-limit points it is calibrated from, and the controller values worked out of them.
    /// The controller counts InternalTGClock; over a piece it makes InternalTGClockNumber ALC
    /// updates, one every InternalTGClockStep clocks, each moving the ALC DAC by InternalTGALCStep
    /// (DAC codes in 16.16 fixed point) from InternalTGALCStart towards InternalTGALCStop.
    /// </summary>
    public class InternalTGSegment
    {
        /// <summary>Clock (Hz) of the tracking generator controller: the 10 MHz time base.</summary>
        public const double ControllerClock = 10.0e6;

        /// <summary>Most ALC updates the 16-bit update counter holds in one piece.</summary>
        public const uint MaxClockNumber = 0xFFFF;

        /// <summary>Full scale of the 16-bit ALC DAC.</summary>
        public const int MaxDACValue = 0xFFFF;

        private ArrayList m_UpperLimitCalData = new ArrayList();
        private ArrayList m_LowerLimitCalData = new ArrayList();

        public InternalTGSegment()
        {
            InternalTGFrequencyBand = FrequencyBandEnum.InvalidBand;
            InternalTGAttenuatorBand = AttenuatorBandEnum.InvalidBand;
        }

        public bool InternalTGRFOn { get; set; }
        public bool InternalTGState { get; set; }

        public double InternalTGFrequencyStart { get; set; }
        public double InternalTGFrequencyStop { get; set; }
        public double InternalTGFrequencySpan { get; set; }
        public bool InternalTGFrequencySweepState { get; set; }

        public double InternalTGAmplitudeStart { get; set; }
        public double InternalTGAmplitudeStop { get; set; }
        public double InternalTGAmplitudeSpan { get; set; }
        public bool InternalTGAmplitudeSweepState { get; set; }

        public double InternalTGSweepTime { get; set; }
        public int InternalTGBuckets { get; set; }
        public double ManualTrackDelayTime { get; set; }

        public FrequencyBandEnum InternalTGFrequencyBand { get; set; }
        public AttenuatorBandEnum InternalTGAttenuatorBand { get; set; }

        /// <summary>Output attenuator code of the piece (from its calibration points).</summary>
        public int InternalTGAttenuator { get; set; }

        /// <summary>ALC DAC codes at the start and the stop of the piece.</summary>
        public int InternalTGALCStart { get; set; }
        public int InternalTGALCStop { get; set; }

        public double InternalTGClock
        {
            get { return ControllerClock; }
        }

        /// <summary>Controller clocks the piece lasts.</summary>
        public ulong InternalTGClockTotal { get; set; }

        /// <summary>ALC updates over the piece.</summary>
        public uint InternalTGClockNumber { get; set; }

        /// <summary>Clocks between two ALC updates.</summary>
        public uint InternalTGClockStep
        {
            get { return InternalTGClockNumber == 0 ? 0 : (uint)(InternalTGClockTotal / InternalTGClockNumber); }
        }

        /// <summary>ALC DAC change per update, DAC codes in 16.16 fixed point.</summary>
        public int InternalTGALCStep
        {
            get
            {
                if (InternalTGClockNumber == 0)
                    return 0;
                return (int)Math.Round((InternalTGALCStop - InternalTGALCStart) * 65536.0 / InternalTGClockNumber);
            }
        }

        /// <summary>The last piece of the sweep segment it was split from.</summary>
        public bool InternalTGLastSegment { get; set; }

        /// <summary>On the last piece: how many pieces the sweep segment has.</summary>
        public int InternalTGSegmentCounter { get; set; }

        /// <summary>On the last piece: the clocks of the whole sweep segment.</summary>
        public ulong InternalTGSegmentClockTotal { get; set; }

        /// <summary>Upper and lower amplitude-limit points (InflectionPoint) around the piece.</summary>
        public ArrayList UpperLimitCalData
        {
            get { return m_UpperLimitCalData; }
        }

        public ArrayList LowerLimitCalData
        {
            get { return m_LowerLimitCalData; }
        }

        /// <summary>
        /// ALC updates for the clock total: one a clock, or fewer, evenly spaced, when the counter
        /// cannot hold that many.
        /// </summary>
        public uint GetInternalTGClockNumber()
        {
            if (InternalTGClockTotal == 0)
                return 0;
            ulong clockStep = (InternalTGClockTotal + MaxClockNumber - 1) / MaxClockNumber;
            return (uint)(InternalTGClockTotal / clockStep);
        }

        /// <summary>
        /// Takes the generator band from the mixer band the LO segment is in (the first five
        /// mixer bands are the generator's bands; any other is invalid) and works out spans, sweep
        /// states and clocks.
        /// </summary>
        public void Apply(MixFreqBandRouteSelectEnum band)
        {
            int bandNumber = (int)band;
            if (bandNumber >= (int)FrequencyBandEnum.RFBand0 && bandNumber <= (int)FrequencyBandEnum.UWBand4)
                InternalTGFrequencyBand = (FrequencyBandEnum)bandNumber;
            else
                InternalTGFrequencyBand = FrequencyBandEnum.InvalidBand;
            UpdateSpansAndClocks();
        }

        /// <summary>Follows the LO segment: its tracking-generator span and time.</summary>
        public void Apply(LODataAcqSegment loSegment)
        {
            InternalTGFrequencyStart = loSegment.TGStart;
            InternalTGFrequencyStop = loSegment.TGStop;
            InternalTGSweepTime = loSegment.TGSweepTime;
            UpdateSpansAndClocks();
        }

        /// <summary>
        /// Works out the attenuator and the ALC DAC codes at start and stop from the calibration
        /// points: at each end the upper and lower limits are interpolated at its frequency, and
        /// the DAC code is interpolated between them at its amplitude. With the temperature gain
        /// switch on, the DAC change of the current temperature range (frequency points of
        /// double[] by FrequencyPointEnum) is added. A piece without calibration points keeps its
        /// values.
        /// </summary>
        public void Apply(bool temperatureGainSwitch, ArrayList temperatureCoefficients)
        {
            if (m_UpperLimitCalData.Count == 0 || m_LowerLimitCalData.Count == 0)
                return;
            InflectionPoint[] upper = (InflectionPoint[])m_UpperLimitCalData.ToArray(typeof(InflectionPoint));
            InflectionPoint[] lower = (InflectionPoint[])m_LowerLimitCalData.ToArray(typeof(InflectionPoint));
            InternalTGAttenuator = upper[0].AttenuatorValue;
            InternalTGALCStart = DACValueAt(upper, lower, InternalTGFrequencyStart, InternalTGAmplitudeStart, temperatureGainSwitch ? temperatureCoefficients : null);
            InternalTGALCStop = DACValueAt(upper, lower, InternalTGFrequencyStop, InternalTGAmplitudeStop, temperatureGainSwitch ? temperatureCoefficients : null);
        }

        /// <summary>
        /// Sets the attenuator band from the attenuator breaks of the tracking generator (amplitude
        /// ranges keyed "0", "1", ... as AttenuatorBreakInfo): the break whose range holds the middle
        /// amplitude of the piece; where two hold it, the higher priority. None holds it: invalid.
        /// </summary>
        public void GetAttenuatorBand()
        {
            Hashtable breaks = TrackingGeneratorLite.AttenuatorBreaks;
            double amplitude = (InternalTGAmplitudeStart + InternalTGAmplitudeStop) / 2.0;
            int found = (int)AttenuatorBandEnum.InvalidBand;
            int foundPriority = int.MinValue;
            for (int i = 0; i < breaks.Count; i++)
            {
                AttenuatorBreakInfo attenBreak = breaks[i.ToString()] as AttenuatorBreakInfo;
                if (attenBreak == null)
                    continue;
                double low = Math.Min(attenBreak.Start, attenBreak.Stop);
                double high = Math.Max(attenBreak.Start, attenBreak.Stop);
                if (amplitude >= low && amplitude <= high && attenBreak.Priority > foundPriority)
                {
                    found = i;
                    foundPriority = attenBreak.Priority;
                }
            }
            if (found > (int)AttenuatorBandEnum.ATTBand10)
                found = (int)AttenuatorBandEnum.InvalidBand;
            InternalTGAttenuatorBand = (AttenuatorBandEnum)found;
        }

        /// <summary>Spans, sweep states, clock total and ALC updates from the current values.</summary>
        internal void UpdateSpansAndClocks()
        {
            InternalTGFrequencySpan = InternalTGFrequencyStop - InternalTGFrequencyStart;
            InternalTGFrequencySweepState = InternalTGFrequencyStart != InternalTGFrequencyStop;
            InternalTGAmplitudeSpan = Math.Abs(InternalTGAmplitudeStop - InternalTGAmplitudeStart);
            InternalTGAmplitudeSweepState = InternalTGAmplitudeStart != InternalTGAmplitudeStop;
            InternalTGClockTotal = (ulong)(InternalTGSweepTime * InternalTGClock);
            InternalTGClockNumber = GetInternalTGClockNumber();
        }

        private static int DACValueAt(InflectionPoint[] upper, InflectionPoint[] lower, double frequency, double amplitude, ArrayList temperatureCoefficients)
        {
            double upperAmplitude, upperDAC, lowerAmplitude, lowerDAC;
            Interpolate(upper, frequency, out upperAmplitude, out upperDAC);
            Interpolate(lower, frequency, out lowerAmplitude, out lowerDAC);
            double dac = lowerDAC;
            if (upperAmplitude != lowerAmplitude)
                dac = lowerDAC + (amplitude - lowerAmplitude) * (upperDAC - lowerDAC) / (upperAmplitude - lowerAmplitude);
            if (temperatureCoefficients != null && temperatureCoefficients.Count > 0)
                dac += DeltaDACValueAt(temperatureCoefficients, frequency);
            return (int)Math.Round(Math.Max(0.0, Math.Min(MaxDACValue, dac)));
        }

        /// <summary>Amplitude and DAC value at a frequency, linear between points, held beyond the ends.</summary>
        private static void Interpolate(InflectionPoint[] points, double frequency, out double amplitude, out double dac)
        {
            InflectionPoint below = points[0];
            InflectionPoint above = points[points.Length - 1];
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].Frequency <= frequency)
                    below = points[i];
                if (points[i].Frequency >= frequency)
                {
                    above = points[i];
                    break;
                }
            }
            if (above.Frequency == below.Frequency)
            {
                amplitude = below.Amplitude;
                dac = below.DACValue;
                return;
            }
            double fraction = (frequency - below.Frequency) / (above.Frequency - below.Frequency);
            amplitude = below.Amplitude + fraction * (above.Amplitude - below.Amplitude);
            dac = below.DACValue + fraction * (above.DACValue - below.DACValue);
        }

        private static double DeltaDACValueAt(ArrayList points, double frequency)
        {
            int f = (int)FrequencyPointEnum.Frequency;
            int d = (int)FrequencyPointEnum.DeltaDACValue;
            double[] first = (double[])points[0];
            double[] last = (double[])points[points.Count - 1];
            if (frequency <= first[f])
                return first[d];
            for (int i = 1; i < points.Count; i++)
            {
                double[] a = (double[])points[i - 1];
                double[] b = (double[])points[i];
                if (frequency <= b[f])
                    return b[f] == a[f] ? b[d] : a[d] + (frequency - a[f]) * (b[d] - a[d]) / (b[f] - a[f]);
            }
            return last[d];
        }
    }
}
