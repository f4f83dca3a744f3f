using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Turns the bucket words of the swept digital IF into dBm. Each detector word is an unsigned
    /// log-magnitude code: dBm = code * slope + offset, with the slope and offset of
    /// LogMag_dBm_Factors for the gain of the path in front of the digital IF. An average detector
    /// sends a pair: the sum of its samples and, avgCntOffset words further on, their count.
    /// </summary>
    public class ToronadoBucketCompensator : ToronadoCompensator
    {
        /// <summary>The analog output DAC takes the top 16 bits of the 32-bit log word.</summary>
        private const double DacCodesPerWordCode = 1.0 / 65536.0;

        /// <summary>
        /// Slope (dB per DAC code) and offset (dBm at code 0) of the analog video output for the
        /// given gain in dB. Returns false, leaving both untouched, when the factors are not known.
        /// </summary>
        public bool DeriveSlopeAndOffset(ref double slope, ref double offset, double extGain)
        {
            double wordSlope = 0.0;
            double wordOffset = 0.0;
            if (!LogMag_dBm_Factors(ref wordSlope, ref wordOffset, extGain))
            {
                return false;
            }
            slope = wordSlope / DacCodesPerWordCode;
            offset = wordOffset;
            return true;
        }

        /// <summary>The log-magnitude code span of a level difference in dB (0 when unknown).</summary>
        public uint RawFromDecibel(double decibel)
        {
            double slope = 0.0;
            double offset = 0.0;
            if (!LogMag_dBm_Factors(ref slope, ref offset, 0.0) || slope <= 0.0)
            {
                return 0;
            }
            return (uint)Math.Round(decibel / slope);
        }

        /// <summary>
        /// Scales count interleaved detector words, taken every stride words from sourceOffset,
        /// into destination from destinationOffset. Returns false when the factors are not known.
        /// </summary>
        public bool ScaleAndCopy(ArraySegmentEx<int> source, int sourceOffset, int count, int stride,
            BucketSignal destination, int destinationOffset, double extGain,
            DetectorMode detectorMode, VBWAverageType averageType, int avgCntOffset)
        {
            double slope = 0.0;
            double offset = 0.0;
            if (!LogMag_dBm_Factors(ref slope, ref offset, extGain))
            {
                return false;
            }

            double[] dst = (double[])destination.Data.Buffer;
            int dstIndex = destination.Data.Offset + destinationOffset;
            for (int i = 0; i < count; i++)
            {
                int word = sourceOffset + i * stride;
                double code = (uint)source[word];
                if (avgCntOffset != 0)
                {
                    uint samples = (uint)source[word + avgCntOffset];
                    if (samples > 1)
                    {
                        code /= samples;
                    }
                }
                dst[dstIndex + i] = code * slope + offset;
            }
            return true;
        }

        /// <summary>
        /// Scales count interpolated log-magnitude codes from sourceOffset into destination from
        /// destinationOffset. Returns false when the factors are not known.
        /// </summary>
        public bool ScaleAndCopy(ArraySegmentEx<double> source, int sourceOffset, int count,
            BucketSignal destination, int destinationOffset, double extGain)
        {
            double slope = 0.0;
            double offset = 0.0;
            if (!LogMag_dBm_Factors(ref slope, ref offset, extGain))
            {
                return false;
            }

            double[] dst = (double[])destination.Data.Buffer;
            int dstIndex = destination.Data.Offset + destinationOffset;
            for (int i = 0; i < count; i++)
            {
                dst[dstIndex + i] = source[sourceOffset + i] * slope + offset;
            }
            return true;
        }
    }
}
