// Stand-in for the DSP library's bucket interpolator (outside HADS): folds the buckets of one
// detector channel of an interleaved capture onto display points. Each point takes an equal share
// of the buckets and combines them the way its detector combines samples.
using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using HADS;

namespace Agilent.SAPhysics.DSPSignal
{
    public class Interpolator
    {
        /// <summary>
        /// Fills points + trailingPoints values of destination (as far as it reaches) from the
        /// bucketCount buckets of channel in source, where the words of the channels alternate.
        /// The normal detector shows the largest bucket of a point unless its buckets spread over
        /// more than spreadThreshold codes (noise): then even points show the largest, odd points
        /// the smallest.
        /// </summary>
        public void Interpolate(ArraySegmentEx<int> source, int channel, int bucketCount, int channels,
            ArraySegmentEx<double> destination, int points, double sweepTime, double sampleRate,
            int trailingPoints, DetectorMode detector, VBWAverageType averageType, uint spreadThreshold)
        {
            int buckets = Math.Min(bucketCount, (source.Length - channel + channels - 1) / channels);
            int total = Math.Min(points + trailingPoints, destination.Length);
            if (buckets <= 0 || total <= 0)
            {
                return;
            }
            double share = (double)buckets / total;

            for (int p = 0; p < total; p++)
            {
                int first = Math.Min((int)(p * share), buckets - 1);
                int last = Math.Max(first + 1, Math.Min((int)((p + 1) * share), buckets));
                double max = double.MinValue;
                double min = double.MaxValue;
                double sum = 0.0;
                for (int b = first; b < last; b++)
                {
                    double code = (uint)source[b * channels + channel];
                    max = Math.Max(max, code);
                    min = Math.Min(min, code);
                    sum += code;
                }

                double value;
                switch (detector)
                {
                    case DetectorMode.Negative:
                    case DetectorMode.Neg:
                    case DetectorMode.VIDEO_NEG:
                    case DetectorMode.CORRECTED_MIN:
                        value = min;
                        break;
                    case DetectorMode.Sample:
                    case DetectorMode.VIDEO_SAMPLE:
                    case DetectorMode.Tsam:
                        value = (uint)source[first * channels + channel];
                        break;
                    case DetectorMode.Average:
                    case DetectorMode.Ave:
                    case DetectorMode.RMS:
                    case DetectorMode.Rms:
                        value = sum / (last - first);
                        break;
                    case DetectorMode.Normal:
                    case DetectorMode.Rosenfell:
                    case DetectorMode.VIDEO_NORM:
                        value = (max - min > spreadThreshold && (p % 2) == 1) ? min : max;
                        break;
                    default:
                        value = max;
                        break;
                }
                destination[p] = value;
            }
        }
    }
}
