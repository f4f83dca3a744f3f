/*
 * Holds UseDoublyPeak's peak-or-center choice and adjustments, plus the frequency, span, time and
 * temperature limits that decide reuse.
 */
using System;

namespace HADS
{
    public class PeakAndPreselAdjust
    {
        public bool UsePeak;
        public double CenterAdjust;
        public double PeakAdjust;
        public double MaxTempDelta;
        public DateTime LatestPeakTime;
        public double CenterFreq;
        public double Span;
    }
}
