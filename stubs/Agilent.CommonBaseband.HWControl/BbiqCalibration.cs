// Stand-in for the receiver API's baseband I/Q calibration (outside HADS). As a plain simulated
// device it keeps what is written: the calibrator output period (in sample-clock ticks; 0 turns the
// calibrator off) that the receiver's Apply sends to the hardware, whether the correction filters
// are used, the input configuration, skew and DC offset of the I and Q paths, and the correction
// filter (taps and delay) of each input. CalibrateFrequencyResponse measures a path's step response
// with the receiver; the simulated receiver has an ideal flat path with no crosstalk, so a raw run
// (compensatorStepUseRawFlag) gives zero crosstalk for both channels, and a step run gives the
// identity correction filter (one unit tap at a delay of 128 of 512 taps) with a unit step. An abort
// event that is set ends the run with no result. CorrectionToFrequencyResponse gives the magnitude
// response of correction taps, in dB, at the taps' length / 2 + 1 frequencies from 0 to half the
// sample rate.
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class BbiqCalibration : IFeldsparAlignment
    {
        private const int sm_CorrectionTaps = 512;
        private const int sm_CorrectionDelay = 128;
        private const int sm_CrosstalkLength = 1802;

        private readonly Dictionary<BbiqInput, double[]> m_CorrectionFilters = new Dictionary<BbiqInput, double[]>();
        private readonly Dictionary<BbiqInput, int> m_CorrectionDelays = new Dictionary<BbiqInput, int>();

        public uint CalOutPeriod { get; set; }

        public bool CorrectionEnabled { get; set; }

        public InputConfig InputConfigI { get; set; }

        public InputConfig InputConfigQ { get; set; }

        /// <summary>Skew of the I path in samples.</summary>
        public double SkewI { get; set; }

        public double SkewQ { get; set; }

        /// <summary>DC offset added to the I path, in volts.</summary>
        public double DCOffsetI { get; set; }

        public double DCOffsetQ { get; set; }

        /// <summary>Loads the correction filter of an input; null taps leave the input uncorrected.</summary>
        public void SetCorrectionFilter(BbiqInput input, double[] taps, int delay)
        {
            m_CorrectionFilters[input] = (taps == null) ? null : (double[])taps.Clone();
            m_CorrectionDelays[input] = delay;
        }

        /// <summary>The taps loaded for the input; null when none are.</summary>
        public double[] CorrectionFilter(BbiqInput input)
        {
            double[] taps;
            return m_CorrectionFilters.TryGetValue(input, out taps) && taps != null ? (double[])taps.Clone() : null;
        }

        public int CorrectionDelay(BbiqInput input)
        {
            int delay;
            return m_CorrectionDelays.TryGetValue(input, out delay) ? delay : 0;
        }

        public static StepCalResult CalibrateFrequencyResponse(Receiver receiver, BbiqInput input, int averages, CalOptions options,
            StepCalCompensation compensation, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                return null;
            StepCalResult result = new StepCalResult();
            if ((options & CalOptions.compensatorStepUseRawFlag) != 0)
            {
                result.Coefficients = new double[sm_CrosstalkLength];
                result.AuxData = new double[sm_CrosstalkLength];
                result.StepMagnitude = 1.0;
                return result;
            }
            result.Coefficients = new double[sm_CorrectionTaps];
            result.Coefficients[sm_CorrectionDelay] = 1.0;
            result.Delay = sm_CorrectionDelay;
            result.StepMagnitude = 1.0;
            return result;
        }

        public static double[] CorrectionToFrequencyResponse(double[] taps)
        {
            if (taps == null || taps.Length == 0)
                return new double[0];
            int n = taps.Length;
            double[] response = new double[n / 2 + 1];
            for (int k = 0; k < response.Length; k++)
            {
                double re = 0.0;
                double im = 0.0;
                for (int t = 0; t < n; t++)
                {
                    double phase = -2.0 * Math.PI * k * t / n;
                    re += taps[t] * Math.Cos(phase);
                    im += taps[t] * Math.Sin(phase);
                }
                response[k] = 10.0 * Math.Log10(Math.Max(re * re + im * im, 1.0e-30));
            }
            return response;
        }
    }
}
