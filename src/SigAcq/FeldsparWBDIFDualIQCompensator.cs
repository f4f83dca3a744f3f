using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Joins the I/Q streams of the two wideband receivers, which each digitise one half of the
    /// band (sub-buffer 1 the low half, sub-buffer 2 the high half), into one stream at twice the
    /// sample rate. Each stream is brought to the merged rate, shifted back by the frequency its
    /// NCO moved it (deltaFreqs, Hz) and put in time with the other: the high stream's samples
    /// lie (sampleOffsets[1] - sampleOffsets[0]) + (feldsparDelays[1] - feldsparDelays[0]) samples
    /// later than the low stream's. Both mixers start at the same reference bin, whose phase
    /// (referenceBin * phaseDeltaFactor radians) is put back on the sum. The merged points replace
    /// the two streams in the buffer. SyncLO says the receivers' LOs run synchronised, so the
    /// generator starts the low mixer's NCO again once both receivers run.
    /// </summary>
    public class FeldsparWBDIFDualIQCompensator : LogicalMeasHW
    {
        public bool SyncLO;

        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// Merges into points I/Q points (interleaved doubles) from the start of the buffer; the
        /// spectrum is mirrored (conjugated) when invertSpectrum is set. Stops early on an abort.
        /// </summary>
        public void MergeIQStreams(IMergedDataBuffer buffer, long points, double sampleRate, int referenceBin,
            double phaseDeltaFactor, long[] sampleOffsets, double[] deltaFreqs, double[] feldsparDelays,
            CalibrationFilterType filterType, bool invertSpectrum, AbortHandler abortHandler)
        {
            double[] merged = buffer.Buffer as double[];
            IDataBuffer low = buffer.GetBuffer(1) as IDataBuffer;
            IDataBuffer high = buffer.GetBuffer(2) as IDataBuffer;
            if (merged == null || low == null || high == null)
            {
                return;
            }
            double[] lowIQ = Stream(low);
            double[] highIQ = Stream(high);
            double lag = (sampleOffsets[1] - sampleOffsets[0]) + (feldsparDelays[1] - feldsparDelays[0]);
            double phase = referenceBin * phaseDeltaFactor;
            int count = (int)Math.Min(points, buffer.Length / 2);

            for (int m = 0; m < count; m++)
            {
                if ((m & 0xFFF) == 0 && abortHandler != null && abortHandler.abortRequested())
                {
                    return;
                }
                // Output point m lies half a stream sample after point m - 1.
                double t = m / 2.0;
                double seconds = t / sampleRate;
                double i = 0.0;
                double q = 0.0;
                Add(lowIQ, t, 2.0 * Math.PI * deltaFreqs[0] * seconds + phase, ref i, ref q);
                Add(highIQ, t - lag, 2.0 * Math.PI * deltaFreqs[1] * seconds + phase, ref i, ref q);
                merged[buffer.Offset + 2 * m] = i;
                merged[buffer.Offset + 2 * m + 1] = invertSpectrum ? -q : q;
            }
        }

        private static double[] Stream(IDataBuffer data)
        {
            double[] copy = new double[data.Length];
            Array.Copy(data.Buffer, data.Offset, copy, 0, data.Length);
            return copy;
        }

        /// <summary>Adds the stream's point at fractional index t (linear between points, 0 outside), turned by angle.</summary>
        private static void Add(double[] iq, double t, double angle, ref double i, ref double q)
        {
            int n = iq.Length / 2;
            if (t < 0.0 || t > n - 1)
            {
                return;
            }
            int k = (int)Math.Floor(t);
            double f = t - k;
            int k1 = Math.Min(k + 1, n - 1);
            double si = iq[2 * k] * (1.0 - f) + iq[2 * k1] * f;
            double sq = iq[2 * k + 1] * (1.0 - f) + iq[2 * k1 + 1] * f;
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            i += si * c - sq * s;
            q += si * s + sq * c;
        }
    }
}
