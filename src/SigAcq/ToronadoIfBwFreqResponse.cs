using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Frequency response of a digital IF resolution bandwidth filter. The magnitude is
    /// exp(-(ln 2 / 2) * (2 f / bw)^n), 3 dB down at half the bandwidth off centre: n = 2 for the
    /// Gaussian filters and n = 4 for the flat filters (the alternate "four" filter mode, and the
    /// 8 MHz filter). The filters are linear-phase: the phase is the filter delay, rbwIQDelay
    /// samples at 30 MHz. The output sample rate is 30 MHz over the decimation of the bandwidth
    /// and the video decimation.
    /// </summary>
    public class ToronadoIfBwFreqResponse
    {
        private const double sm_SampleRate = 30.0e6;
        // Below this magnitude (-60 dB) a compensation response is 0 rather than the inverse.
        private const double sm_MinCompensatedMagnitude = 1.0e-3;

        /// <summary>
        /// Fills response with response.Length / 2 complex points (real, imaginary interleaved)
        /// spread evenly over the output sample rate, from minus half the rate up. With
        /// forCompensation it holds the inverse response, with bandLimit points beyond half the
        /// output rate are 0, and removePhaseShift leaves the filter delay out.
        /// </summary>
        public void FrequencyResponse(ref ToronadoIfBwInfo info, bool isAfour, bool is8MHzFlattop,
            int videoDecimation, bool forCompensation, bool bandLimit, bool removePhaseShift, double[] response)
        {
            int points = response.Length / 2;
            double outputRate = OutputRate(ref info, videoDecimation);
            for (int i = 0; i < points; i++)
            {
                double f = -outputRate / 2.0 + outputRate * i / points;
                double mag = MagResponsePoint(ref info, isAfour, is8MHzFlattop, videoDecimation, forCompensation, bandLimit, f);
                double phase = removePhaseShift ? 0.0
                    : PhaseResponsePoint(ref info, isAfour, is8MHzFlattop, videoDecimation, forCompensation, bandLimit, f);
                response[2 * i] = mag * Math.Cos(phase);
                response[2 * i + 1] = mag * Math.Sin(phase);
            }
        }

        /// <summary>Linear magnitude at frequencyOffset Hz from the centre.</summary>
        public double MagResponsePoint(ref ToronadoIfBwInfo info, bool isAfour, bool is8MHzFlattop,
            int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset)
        {
            if (bandLimit && Math.Abs(frequencyOffset) > OutputRate(ref info, videoDecimation) / 2.0)
                return 0.0;
            double order = (isAfour || is8MHzFlattop) ? 4.0 : 2.0;
            double magnitude = Math.Exp(-0.5 * Math.Log(2.0) * Math.Pow(Math.Abs(2.0 * frequencyOffset / info.ifBw), order));
            if (!forCompensation)
                return magnitude;
            return (magnitude < sm_MinCompensatedMagnitude) ? 0.0 : 1.0 / magnitude;
        }

        /// <summary>Phase in radians at frequencyOffset Hz from the centre.</summary>
        public double PhaseResponsePoint(ref ToronadoIfBwInfo info, bool isAfour, bool is8MHzFlattop,
            int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset)
        {
            if (bandLimit && Math.Abs(frequencyOffset) > OutputRate(ref info, videoDecimation) / 2.0)
                return 0.0;
            double phase = -2.0 * Math.PI * frequencyOffset * info.rbwIQDelay / sm_SampleRate;
            return forCompensation ? -phase : phase;
        }

        private static double OutputRate(ref ToronadoIfBwInfo info, int videoDecimation)
        {
            return sm_SampleRate / ((info.coarseDec + 1) * (info.fineDec + 1) * Math.Max(1, videoDecimation));
        }
    }
}
