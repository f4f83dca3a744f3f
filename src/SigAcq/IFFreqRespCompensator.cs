using System;
using System.Threading;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Compensator of the IF frequency response, found under the name "IFFreqRespCompensator".
    /// The switching-gain alignments keep it to hold its correction still while they measure.
    /// On the wideband I/Q path it also filters the I/Q the ADC words were mixed to: the mix by a
    /// quarter of the sample rate leaves the image at half the rate, and a half-band lowpass takes
    /// it off. The filter looks ahead, so it needs extra pairs after the record and delays the data
    /// by half its length. It counts among the IF compensators and works in software.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator,
        CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class IFFreqRespCompensator : Compensator
    {
        private const int sm_MinLowpassTaps = 3;
        private const int sm_MaxLowpassTaps = 255;

        // Filter of the IF bandwidth last prepared by CalculateExtraPairsRequired; all compensators
        // of the path share it, since the acquisition asks the class before it compensates.
        private static readonly object sm_FilterLock = new object();
        private static double[] sm_LowpassTaps = DesignLowpass(sm_MinLowpassTaps);

        private readonly object m_CorrectionLock = new object();
        private bool m_FilterSignal;

        /// <summary>The compensator works on the data alone and binds nothing.</summary>
        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// Holds the correction still: another thread that takes the lock waits until the holder
        /// calls Unlock. The holder may lock again; each Lock needs its Unlock.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(m_CorrectionLock);
        }

        public void Unlock()
        {
            Monitor.Exit(m_CorrectionLock);
        }

        /// <summary>True when the lowpass is to be applied even while compensation is off.</summary>
        public bool FilterSignal
        {
            get { return m_FilterSignal; }
            set { m_FilterSignal = value; }
        }

        /// <summary>
        /// Samples the filtered data is delayed by: half the length of the filter, or 0 when
        /// neither compensation nor filtering is on.
        /// </summary>
        public int IfFlatnessDelayCount
        {
            get
            {
                if (!CompensationState && !m_FilterSignal)
                    return 0;
                return (CurrentLowpass().Length - 1) / 2;
            }
        }

        /// <summary>
        /// Prepares the lowpass for an IF bandwidth and returns the I/Q pairs it needs beyond the
        /// record: its length less one. The transition band runs from the bandwidth edge to the
        /// image at half the ADC rate of the wideband path; a Hamming window needs 3.3 taps per
        /// unit of that width relative to the rate.
        /// </summary>
        public static int CalculateExtraPairsRequired(double ifBandwidth)
        {
            double sampleRate = ToronadoDigitalIf.UndecimatedSampleClockRate;
            double transition = (sampleRate / 2.0 - ifBandwidth) / sampleRate;
            int taps = sm_MaxLowpassTaps;
            if (transition > 3.3 / sm_MaxLowpassTaps)
            {
                taps = Math.Max(sm_MinLowpassTaps, (int)Math.Ceiling(3.3 / transition));
                taps |= 1;
            }
            lock (sm_FilterLock)
            {
                if (sm_LowpassTaps.Length != taps)
                    sm_LowpassTaps = DesignLowpass(taps);
            }
            return taps - 1;
        }

        /// <summary>
        /// Corrects the first count values (interleaved I and Q) of the signal; false, with the data
        /// untouched, when compensation is off. The correction of the IF path is the lowpass: the
        /// simulated path has no response of its own to take off.
        /// </summary>
        public virtual bool Compensate(IQSignal signal, int count)
        {
            if (!CompensationState)
                return false;
            Filter(signal, count);
            return true;
        }

        /// <summary>Applies the lowpass alone, when FilterSignal asks for it.</summary>
        public virtual void LowpassFilterOnly(IQSignal signal, int count)
        {
            if (m_FilterSignal)
                Filter(signal, count);
        }

        private static double[] CurrentLowpass()
        {
            lock (sm_FilterLock)
            {
                return sm_LowpassTaps;
            }
        }

        /// <summary>Hamming-windowed half-band sinc of the given odd length, unity gain at DC.</summary>
        private static double[] DesignLowpass(int taps)
        {
            double[] h = new double[taps];
            int centre = (taps - 1) / 2;
            double sum = 0.0;
            for (int n = 0; n < taps; n++)
            {
                int k = n - centre;
                double sinc = (k == 0) ? 0.5 : Math.Sin(Math.PI * k / 2.0) / (Math.PI * k);
                double window = (taps == 1) ? 1.0 : 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * n / (taps - 1));
                h[n] = sinc * window;
                sum += h[n];
            }
            for (int n = 0; n < taps; n++)
                h[n] /= sum;
            return h;
        }

        /// <summary>
        /// Filters I and Q in place; output pair i takes the pairs i to i + taps - 1, pairs past
        /// the count counting as 0.
        /// </summary>
        private static void Filter(IQSignal signal, int count)
        {
            double[] h = CurrentLowpass();
            double[] data = (double[])signal.Data.Buffer;
            int offset = signal.Data.Offset;
            int pairs = count / 2;
            for (int i = 0; i < pairs; i++)
            {
                double re = 0.0;
                double im = 0.0;
                for (int k = 0; k < h.Length && i + k < pairs; k++)
                {
                    re += h[k] * data[offset + 2 * (i + k)];
                    im += h[k] * data[offset + 2 * (i + k) + 1];
                }
                data[offset + 2 * i] = re;
                data[offset + 2 * i + 1] = im;
            }
        }
    }
}
