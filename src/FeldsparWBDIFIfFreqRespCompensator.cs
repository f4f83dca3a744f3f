/*
 * Calibrates the wideband IF frequency response over a fixed band, with one state per step of a
 * variable attenuator. States map linearly to attenuator dB, set the mechanical attenuator 12 dB
 * lower, and convert to and from "ATTEN-<dB>" strings. Bind fetches the receiver wrapper, trigger
 * and attenuator, and Init needs the attenuator to count the states.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.CoreCal;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.Utils;
using Agilent.PhysicsServices.Diag;
using System.Xml.Schema;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FeldsparWBDIFIfFreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        public FeldsparWBDIFIfFreqRespCompensator() : base()
        {
            m_adjustmentAverages = 1000000;
            m_stepCalAverages = 100000;
            m_stepCalSampleRate = 4.0e8;
        }

        public override void Bind(HardwareManager hwMgr)
        {
        	ReBind(hwMgr);
            m_Aif140VarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
        	base.Bind(hwMgr);
        }
        
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApi = hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            m_ReceiverTrigger = hardwareManager.GetHardware("WBDIFFeldsparReceiverTrigger") as SigAcq.FeldsparReceiverTrigger;
            return false;
        }

        public override void Init()
        {
        	m_compensatorStates = m_Aif140VarAtten.NumberOfAttenuatorSteps;
        	base.Init();
        }

        public override double GetFilterStartFrequency(int state)
        {
            // The band is fixed at -7.0e7 to 7.0e7 for every state.
            return -7.0e7;
        }

        public override double GetFilterStopFrequency(int state)
        {
            return 7.0e7;
        }

        public override double SetupHardwareFromState(int state)
        {
            m_Aif140VarAtten.CurrentValueInDB = m_Aif140VarAtten.MinValueInDB + (state*m_Aif140VarAtten.StepValueInDB);

            double mechAtten = m_Aif140VarAtten.CurrentValueInDB - 12.0;

            ChangeMechAtten(mechAtten);

            double HardwareDelaySec = 0;
            return HardwareDelaySec;
        }

        public override int GetStateFromHardware()
        {
            double State = (m_Aif140VarAtten.CurrentValueInDB - m_Aif140VarAtten.MinValueInDB) / m_Aif140VarAtten.StepValueInDB;
            return (int)State;
        }

        public override string GenerateStringFromState(int state)
        {
            string retval;
            if (state >= 0 && state < m_compensatorStates)
            {
                // Example: MinValueInDB 0 and StepValueInDB 1 with state 12 give "ATTEN-12.0";
                // states outside 0..m_compensatorStates-1 give "Not Defined".
                double attenValue = state * m_Aif140VarAtten.StepValueInDB + m_Aif140VarAtten.MinValueInDB;

                retval = string.Format("ATTEN-{0:F1}", attenValue);

            }
            else
            {
                retval = "Not Defined";
            }

            return retval;
        }

        public override int GetStateFromString(string state)
        {
            // Matching ignores case and any text before the marker, and the 6 added below skips
            // the length of "ATTEN-".
            int pos = state.IndexOf("ATTEN-", StringComparison.InvariantCultureIgnoreCase);
            int retval = -1;

            if (pos != -1)
            {
                pos += 6 ;
                try
                {
                    // Parsing uses the current culture, as does the F1 formatting above, so
                    // strings round-trip on the same machine. Text that does not parse leaves -1.
                    double attenValue = double.Parse(state.Substring(pos));

                    if ((attenValue >= m_Aif140VarAtten.MinValueInDB)  &&
                        (attenValue <= m_Aif140VarAtten.MaxValueInDB)  )
                    {
                        // Values outside Min..Max return -1; inside that range the division
                        // truncates, so with step 1 "ATTEN-12.7" gives 12.
                        retval =
                            (int)((attenValue - m_Aif140VarAtten.MinValueInDB) / m_Aif140VarAtten.StepValueInDB);
                    }
                }
                catch (Exception)
                {
                }
            }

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

            // State 12 is the reference for every other state.
            StepCalComplexResult centerState = StepCalFilter(12);

            for (i = 0; i < m_compensatorStates; i++)
            {
                if (i != 12)
                {
                    StepCalFilter(i, centerState);
                }
            }
        }

        Gain m_Aif140VarAtten;
    }
}
