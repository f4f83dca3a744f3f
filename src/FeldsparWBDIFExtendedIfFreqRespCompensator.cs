/*
 * Calibrates the wideband IF frequency response over a configurable extended bandwidth by stepping
 * a variable attenuator through its states. Each state maps linearly to attenuator dB and also
 * sets the mechanical attenuator 12 dB lower. The Extend methods temporarily switch the receiver
 * calibration's flat bandwidth to ExtendedFrequency. They build an adjustment model from a base
 * compensator's responses, or per-state correction filters from raw step data, then restore the
 * previous flat bandwidth. Bind must run before Init, because Init reads the attenuator's step
 * count.
 */
using Agilent.Physics;
using Agilent.Physics.CoreCal;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.Utils;
using Agilent.PhysicsServices.Diag;
using System.Xml.Schema;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FeldsparWBDIFExtendedIfFreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        public FeldsparWBDIFExtendedIfFreqRespCompensator() : base()
        {
            // Averaging counts and the step-cal sample rate are fixed for this compensator, and
            // the extended mode starts off.
            m_adjustmentAverages = 1000000;
            m_stepCalAverages = 100000;
            m_stepCalSampleRate = 4.0e8;
            Enabled = false;
        }

        public double ExtendedFrequency
        {
            get { return m_ExtendedFrequency; }
            set { m_ExtendedFrequency = value; }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
        public override void Bind(HardwareManager hwMgr)
        {
            // ReBind fills the receiver wrapper and trigger before base.Bind runs; its false
            // return is ignored.
            ReBind(hwMgr);
            m_Aif140VarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;

            base.Bind(hwMgr);
        }
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            m_ReceiverTrigger = hwMgr.GetHardware("WBDIFFeldsparReceiverTrigger") as SigAcq.FeldsparReceiverTrigger;
            return false;
        }

        public override void Init()
        {
        	// The state count comes from the attenuator, so m_Aif140VarAtten must already be
        	// bound; it is set before base.Init is called.
        	m_compensatorStates = m_Aif140VarAtten.NumberOfAttenuatorSteps;
        	base.Init();
        }

        public override double GetFilterStartFrequency(int state)
        {
            // The band is centred on zero and spans ExtendedFrequency, the same for every state;
            // for example, 1.6e8 gives -8e7 to 8e7.
            return -m_ExtendedFrequency/2.0;
        }

        public override double GetFilterStopFrequency(int state)
        {
            return m_ExtendedFrequency/2.0;
        }

        public override double SetupHardwareFromState(int state)
        {
            // Example: MinValueInDB 0 and StepValueInDB 1 with state 12 set 12 dB here and 0 dB on
            // the mechanical attenuator.
            m_Aif140VarAtten.CurrentValueInDB = m_Aif140VarAtten.MinValueInDB + (state*m_Aif140VarAtten.StepValueInDB);

            double mechAtten = m_Aif140VarAtten.CurrentValueInDB - 12.0;

            ChangeMechAtten(mechAtten);

            double HardwareDelaySec = 0;
            return HardwareDelaySec;
        }

        public override int GetStateFromHardware()
        {
            // Inverse of SetupHardwareFromState; the cast below truncates toward zero, so a
            // fractional result drops to the lower step.
            double State = (m_Aif140VarAtten.CurrentValueInDB - m_Aif140VarAtten.MinValueInDB) / m_Aif140VarAtten.StepValueInDB;
            return (int)State;
        }

        public bool ExtendAdjustmentModel(FeldsparIfFreqRespCompensator baseCompensator)
        {
            WbdifCalibration cal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
            bool retval = false;

            // The original flat bandwidth is restored on both paths, so the calibration keeps its
            // setting whether or not a model is made.
            double originalFlatBW = cal.GetFlatBw() ;

            // See if the RF adjustment model generated correctly
            // Make sure the RF adjust for the current state was generated correctly
            // and that the adjustment model validation error is less than the threshold
            // that can be adjusted in helper app.
            if ((baseCompensator.RespUp != null) && (baseCompensator.RespDown != null) &&
                (baseCompensator.AdjustmentModelValidationError <= baseCompensator.AdjustmentValidationThreshold)  )
            {
                cal.SetFlatBw(ExtendedFrequency);
                // The new model goes into m_CalculatedAdjustmentModel, and retval is true only
                // when this step ran.
                cal.CreateAdjustment(baseCompensator.RespUp.Coefficients, baseCompensator.RespDown.Coefficients, out m_CalculatedAdjustmentModel);

                retval = true;
            }

            cal.SetFlatBw(originalFlatBW);

            return retval;
        }

        public bool ExtendStepCal(Dictionary<int, RawStepResult> rawResults)
        {
            WbdifCalibration cal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
            double originalFlatBW = cal.GetFlatBw();
            bool retval = true;
            // Default options are used for every state.
            CalOptions calOptions = default(CalOptions);

            cal.SetFlatBw(ExtendedFrequency);
            // Correction filters are computed against the stored adjustment model at the extended
            // bandwidth.
            cal.LoadAdjustment(m_AdjustmentModel);

            foreach (KeyValuePair<int, RawStepResult> rawResult in rawResults)
            {
                StepCalComplexResult result = cal.CalculateCorrectionFilter(rawResult.Value, calOptions);
                // Each raw result replaces the table entry for its state key.
                StepCalFilterTable[rawResult.Key] = result;
            }

            CurrentState = -1;
            cal.SetFlatBw(originalFlatBW);

            // The caller's dictionary is emptied, and the method returns true on every path that
            // completes.
            rawResults.Clear();
            return retval;
        }

        private int[] GetReducedStates()
        {
            int[] states = new int[] { 12 };
            return states;
        }

        private void ProcessAlignmentValues()
        {
            int i;

            // State 12 is processed first, and its result is passed as the reference for every
            // other state.
            StepCalComplexResult centerState = StepCalFilter(12);

            for (i = 0; i < m_compensatorStates; i++)
            {
                if (i != 12)
                {
                    StepCalFilter(i, centerState);
                }
            }
        }

        private void GetAdjustmentParams(out int passbandValidationPoints, out int requiredAdjustmentTerms)
        {
            // First get the cal and setup the sample rate...
            WbdifCalibration cal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;

            double originalFlatBW = cal.GetFlatBw();

            cal.SetFlatBw(ExtendedFrequency);

            // ncor and N are read while the extended bandwidth is set, so they describe that
            // bandwidth and not the original one.
            passbandValidationPoints = cal.ncor;
            requiredAdjustmentTerms = cal.N;

            cal.SetFlatBw(originalFlatBW);
        }

        Gain m_Aif140VarAtten;

        double m_ExtendedFrequency;

        bool m_Enabled;
    }
}
