/*
 * Picks a stored chirp correction by the current attenuator step and loads it into receiver
 * calibrators as an IF frequency-response compensation. The single-path class reads the wideband
 * IF step attenuator and turns its dB setting into an index into CurrentCorrections. The dual-path
 * subclass drives two receiver wrappers, low IF then high IF, each shifted by its own NCO. It
 * keeps the raw measured response, resamples it for each path onto the ADC bin grid at that path's
 * NCO offset, and loads the resulting filter. Bind has to run before any compensation call,
 * because it fetches the hardware and allocates the NCO frequency cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    #region FeldsparWBDIFChirpIfFreqRespCompensator

    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparWBDIFChirpIfFreqRespCompensator : HADS.FeldsparChirpIfFreqRespCompensator
    {

        #region CompensatorAbstract

        /// <summary>
        /// Returns the bound receiver wrapper's calibrator through an as cast, so the result is
        /// null when that calibrator is not an IFCalibration.
        /// </summary>
        public override IFCalibration Calibration
        {
            get
            {
                // This cast is safe unless the order in the Synphant definition file gets changed such that the IfWbdifWrapper is not Calibrator0 any more 
                return m_ReceiverApiWrapper.Calibrator as IFCalibration;
            }

        }

        /// <summary>
        /// One state per attenuator step, so each step gets its own correction slot, matching the
        /// index GetState computes.
        /// </summary>
        public override int NumberOfStates
        {
            get
            {
                return m_IfStepAttenuator.NumberOfAttenuatorSteps;
            }
        }

        /// <summary>
        /// ReBind is virtual, so a subclass's ReBind is the one that runs here. The attenuator is
        /// looked up by hardware name and stays null if that entry is missing or is not a Gain.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)  //  This is virtual
        {
            ReBind(hardwareManager);

            // These must be done after the rebind
            m_IfStepAttenuator = hardwareManager.GetHardware("WideBandAifVarAttenuator") as Gain;
            base.Bind(hardwareManager);
        }

        public override bool ReBind(HardwareManager hardwareManager)// This is virtual
        {
            // The wrapper is set before base.ReBind runs. The as cast leaves it null when the
            // named entry is not a ReceiverApiWrapper.
            m_ReceiverApiWrapper = hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            return base.ReBind(hardwareManager);
        }


        /// <summary>
        /// The attenuator is read live on every call, so the index follows the hardware's current
        /// setting rather than a cached value.
        /// </summary>
        public override int GetState()
        {
            // Get the current analog input attenuator setting     
            double attenuator_setting = m_IfStepAttenuator.CurrentValueInDB;
            // Convert that to the correct key value
            int chirp_key_value = GetState(attenuator_setting);

            return (chirp_key_value);
        }


        /// <summary>
        /// Counts whole steps above the attenuator minimum, and the int cast truncates toward zero.
        /// Example: with a 0 dB minimum and a 2 dB step, 6 dB gives 3 and 5 dB gives 2 (2.5
        /// truncated).
        /// </summary>
        public override int GetState(double atten)
        {
            double minVal = m_IfStepAttenuator.MinValueInDB;
            double minStep = m_IfStepAttenuator.StepValueInDB;
            // A value just below the minimum, such as -1 dB with a 2 dB step, gives (int)(-0.5) =
            // 0. Any setting at or above the minimum gives an index of 0 or more.
            int entry = (int)((atten - minVal) / minStep);

            return entry;
        }

        #endregion
    }

    #endregion

    #region FeldsparDualWBDIFChirpIfFreqRespCompensator

    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]

    public class FeldsparDualWBDIFChirpIfFreqRespCompensator : FeldsparWBDIFChirpIfFreqRespCompensator
    {
        /// <summary>
        /// After ReBind reverses the list, [0] is the low IF path and [1] the high IF path. Every
        /// per-path index below relies on that order and on there being two entries.
        /// </summary>
        private List<ReceiverApiWrapper> m_ReceiverApiWrappers;
        private Aif255NCOControl m_LowNcoControl;
        private Aif255NCOControl m_HighNcoControl;

        /// <summary>
        /// Holds the last applied NCO offsets, [0] low and [1] high. They are compared with the
        /// live values so an unchanged setup is not reprogrammed.
        /// </summary>
        private double[] m_CurrentNcoFrequencies;

        #region Compensator Abstract

        /// <summary>
        /// WBDIF Bind calls the virtual ReBind again, so this class's ReBind runs a second time
        /// inside base.Bind and fetches and reverses the wrapper list once more.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)  //  This is virtual
        {
            ReBind(hardwareManager);

            m_LowNcoControl = hardwareManager.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hardwareManager.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;

            // DoFreqRespCompensation indexes this array, so it must exist before the first
            // compensation call.
            m_CurrentNcoFrequencies = new double[2];

            // These must be done after the rebind
            base.Bind(hardwareManager);
        }

        /// <summary>
        /// Fetches every wrapper registered under this name. Later code reads indexes 0 and 1, so
        /// at least two must be present.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)// This is virtual
        {
            // Get both HW elements
            m_ReceiverApiWrappers = hardwareManager.GetHardwareList<ReceiverApiWrapper>("FeldsparWBDIFReceiverApiWrapper");

            // Reverse them so the low IF is in [0], high is in [1]
            m_ReceiverApiWrappers.Reverse();
            // This calls the single-path ReBind, which also binds one wrapper under the same name
            // into m_ReceiverApiWrapper.
            return base.ReBind(hardwareManager);
        }

        #endregion

        #region IChirpIfFreqRespCompensator

        public override double AdcSampleRate
        {
            // Reports twice the base ADC rate, which matches the doubled bin spacing that
            // GetResponse uses when reading the stored response.
            get { return base.AdcSampleRate*2; }
        }

        public override int NumberOfTaps
        {
            get
            {
                return base.NumberOfTaps;
            }
        }

        /// <summary>
        /// No filter is computed here. The raw response is kept as it is, so each path's filter can
        /// be built later at that path's own NCO offset.
        /// </summary>
        public override ChirpCalResult CalculateCorrectionFilter(Agilent.CommonBaseband.DspLib.Complex[] frequencyResponse)
        {
            // Just store away the raw response
            return new ChirpCalResult(frequencyResponse);
        }

        public override void DoFreqRespCompensation()
        {
            // Filters are only loaded when valid corrections exist and compensation is on. In
            // every other case, correction is switched off on both calibrators.
            if (this.ValidCorrections && this.CompensationState)
            {
                // The state indexes CurrentCorrections directly, so it has to fall within that
                // collection's bounds.
                int key_value = this.GetState();
                ChirpCalResult result = this.CurrentCorrections[key_value];
                if (result != null)
                {
                    double low_nco_freq = m_LowNcoControl.DeltaFrequency;
                    double high_nco_freq = m_HighNcoControl.DeltaFrequency;

                    // Only update if we changed something
                    if ((key_value != m_CurrentState) || (low_nco_freq != m_CurrentNcoFrequencies[0]) || (high_nco_freq != m_CurrentNcoFrequencies[1]))
                    {
                        // Correct for low IF
                        ComputeAndApplyFinalCorrection(result.DualChirpRawResult, low_nco_freq, m_ReceiverApiWrappers[0].Calibrator as IFCalibration);

                        // Correct for high IF
                        ComputeAndApplyFinalCorrection(result.DualChirpRawResult, high_nco_freq, m_ReceiverApiWrappers[1].Calibrator as IFCalibration);

                        // Save off our current state so we can test later
                        m_CurrentState = key_value;
                        m_CurrentNcoFrequencies[0] = low_nco_freq;
                        m_CurrentNcoFrequencies[1] = high_nco_freq;
                    }
                }
                else
                {
                    // We have no corrections, set the filter accordingly
                    foreach (ReceiverApiWrapper wrapper in m_ReceiverApiWrappers)
                    {
                        wrapper.Calibrator.CorrectionEnabled = false;
                    }

                    // Don't remember this state, so we can check again
                    m_CurrentState = -1;
                }
            }
            else
            {
                // Disable correction
                foreach (ReceiverApiWrapper wrapper in m_ReceiverApiWrappers)
                {
                    wrapper.Calibrator.CorrectionEnabled = false;
                }

                // Don't remember this state, so we can check again
                m_CurrentState = -1;
            }
        }

        /// <summary>
        /// Builds one path's filter, loads it into that path's calibrator, and only then switches
        /// correction on.
        /// </summary>
        private void ComputeAndApplyFinalCorrection(Complex[] filter, double FreqOffset, IFCalibration cal)
        {
            StepCalComplexResult result = ComputeFinalCorrection(filter, FreqOffset, cal);
            cal.SetCorrectionFilter(result);
            cal.CorrectionEnabled = true;
        }

        /// <summary>
        /// Resamples the raw response onto N points in FFT order. Bin spacing is wrapper [0]'s ADC
        /// rate divided by N, shifted by this path's NCO offset. Bins 0 to N/2 take non-negative
        /// frequencies and higher bins take negative ones. Example: N = 8 puts bins 0 to 4 at 0 to
        /// 4 spacings and bins 5, 6, 7 at -3, -2, -1 spacings, each plus FreqOffset.
        /// </summary>
        private StepCalComplexResult ComputeFinalCorrection(Complex[] filter, double FreqOffset, IFCalibration cal)
        {
            // Convert from IQ corrections to ADC ones
            double sample_rate = m_ReceiverApiWrappers[0].AdcSampleRate / filter.Length;
            Complex[] corrections = new Complex[filter.Length];

            // Interpolate the corrections to match the required ADC samples
            for (int i = 0; i <= filter.Length / 2; ++i)
            {
                corrections[i] = GetResponse(filter, (sample_rate * i) + FreqOffset);
            }
            for (int i = filter.Length / 2 + 1; i < filter.Length; ++i)
            {
                corrections[i] = GetResponse(filter, ((i - filter.Length) * sample_rate) + FreqOffset);
            }


            StepCalComplexResult result = cal.CalculateCorrectionFilter(corrections, true);

            return result;
        }

        /// <summary>
        /// Reads the raw response at any frequency by linear interpolation between neighbouring
        /// bins spaced twice the ADC rate over N. Indexes wrap modulo N, so negative frequencies
        /// land in the upper half; this holds while lower_index is at least -N.
        /// </summary>
        private Complex GetResponse(Complex[] filter, double freqVal)
        {
            // Calculate the sampling frequency
            double sample_rate = (m_ReceiverApiWrappers[0].AdcSampleRate * 2) / filter.Length;

            // Figure out start / stop and delta index
            double index = freqVal / sample_rate;
            int lower_index = (int)Math.Floor(index);
            double delta_index = index - lower_index;

            // Interpolate (linear)
            Complex result = filter[(lower_index + filter.Length) % filter.Length];
            // Fractions of 1e-6 or less count as exact bin hits and skip interpolation. Example: N
            // = 8, spacing 1, frequency -2.5 gives index -2.5, lower -3 (bin 5) and fraction 0.5,
            // so the result is bin 5 plus half of (bin 6 minus bin 5).
            if (delta_index > 0.000001)
            {
                result += (filter[(lower_index + 1 + filter.Length) % filter.Length] - filter[(lower_index + filter.Length) % filter.Length]) * delta_index;
            }

            return result;
        }

        #endregion

        #region Results

        /// <summary>
        /// Computes the low-IF filter for a chosen correction slot without loading it, and returns
        /// the NCO offset it used. An empty slot gives null with an offset of 0.
        /// </summary>
        public StepCalComplexResult GetFinalLowCorrection(int which, out double freqOffset)
        {
            freqOffset = 0;

            ChirpCalResult chirp_result = this.CurrentCorrections[which];
            if (chirp_result != null)
            {
                // Correct for low IF
                freqOffset = m_LowNcoControl.DeltaFrequency;
                StepCalComplexResult result = ComputeFinalCorrection(chirp_result.DualChirpRawResult, freqOffset, m_ReceiverApiWrappers[0].Calibrator as IFCalibration);
                return result;
            }

            return null;
        }

        /// <summary>
        /// High-IF counterpart of GetFinalLowCorrection, using wrapper [1] and the high NCO offset.
        /// </summary>
        public StepCalComplexResult GetFinalHighCorrection(int which, out double freqOffset)
        {
            freqOffset = 0;

            ChirpCalResult chirp_result = this.CurrentCorrections[which];
            if (chirp_result != null)
            {
                // Correct for high IF
                freqOffset = m_HighNcoControl.DeltaFrequency;
                StepCalComplexResult result = ComputeFinalCorrection(chirp_result.DualChirpRawResult, freqOffset, m_ReceiverApiWrappers[1].Calibrator as IFCalibration);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Unlike the per-path getters, this has no null check, so an empty slot raises
        /// NullReferenceException.
        /// </summary>
        public StepCalComplexResult GetOverallCorrection(int which)
        {
            ChirpCalResult chirp_result = this.CurrentCorrections[which];

            Complex[] frequency = new Complex[chirp_result.DualChirpRawResult.Length];
            chirp_result.DualChirpRawResult.CopyTo(frequency, 0);

            return GetOverallCorrection(chirp_result);
        }

        /// <summary>
        /// Copies the raw response component by component into a new array, then runs it through
        /// the parent class's CalculateCorrectionFilter, bypassing this class's override, which
        /// only stores. The result is null when the returned ChirpResult is not a
        /// StepCalComplexResult.
        /// </summary>
        public StepCalComplexResult GetOverallCorrection(ChirpCalResult correction)
        {
            Complex[] frequency = new Complex[correction.DualChirpRawResult.Length];
            for (int i = 0; i < frequency.Length; ++i)
            {
                frequency[i].re = correction.DualChirpRawResult[i].re;
                frequency[i].im = correction.DualChirpRawResult[i].im;
            }

            return base.CalculateCorrectionFilter(frequency).ChirpResult as StepCalComplexResult;
        }

        #endregion

    }

    #endregion

}
