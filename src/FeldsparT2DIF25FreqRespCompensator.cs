namespace HADS
{
    using Agilent.CommonBaseband.HWControl;
    using System;

    /// <summary>
    /// This is a special frequency response compensator that does all the stuff needed to properly 
    /// compensator the DIF25 on Feldspar with both 640 and 160MHz bandwidth devices installed. It 
    /// also coordinates with the Step gain control needed for some measurements.
    /// 
    /// The short of what it needs to do:
    /// We can either go through the nominal 25MHz path (640MHz only) or through the 10MHz path 
    /// (this, of course, requires the 160MHz board) However, the 10MHz path has very high gain so
    /// we needed to include a Step gain of -20dB that bumps out to -5dB which can only be used 
    /// with calibrated signals. The problem is that Step gain needs to be included in the 
    /// frequency response compensation while the DIF requires a constant attenuation so we have
    /// decided to have four states. DIF25, DIF25 with Step gain, DIF10 and DIF10 with Step gain.
    /// This way the attenuation of the DIF is the only thing that changes from state to state.
    /// </summary>
    public class FeldsparT2DIF25FreqRespCompensator : FeldsparT2FreqRespCompensator
    {
        const int MaxNumberofAttenStates = 23;

        /// <summary>
        /// Number of variable attenuator steps, N. Within each step gain half, states at or above
        /// this offset use the DIF10 path.
        /// </summary>
        protected int dif10PathOffset; 
        /// <summary>
        /// Equal to 2N. States at or above it run with step gain at its minimum, and states below
        /// it run with step gain at its maximum.
        /// </summary>
        protected int noStepGainOffset; 

        private SAAifSignalRoute m_AifSignalRoute;
        private Gain m_AifVarAtten;
        private Gain m_AifStepGain;
 
        public FeldsparT2DIF25FreqRespCompensator()
        {
            // The two boards use a different sample rate...we need 100MHz
            m_stepCalSampleRate = 100.0e6;
        }

        /// <summary>
        /// Bind to Receiver API, Trigger Obj and hardware config.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            m_AifVarAtten = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;
            base.Bind(hwMgr);
        }
        /// <summary>
        /// Initialize internal states.
        /// </summary>
        public override void Init()
        {
            // One state total for each of the variable attenuator settings
            m_compensatorStates = m_AifVarAtten.NumberOfAttenuatorSteps;

            // One set of both states for each of the DIF paths
            dif10PathOffset = m_compensatorStates;
            // State layout for N attenuator steps, 4N states in total: [0,N) is DIF25 with step
            // gain, [N,2N) is DIF10 with step gain, [2N,3N) is DIF25 without it and [3N,4N) is
            // DIF10 without it. With N = 20 there are 80 states.
            m_compensatorStates *= 2;

            // One set of both states for inclusion of Step gain
            noStepGainOffset = m_compensatorStates;
            m_compensatorStates *= 2;

            // m_compensatorStates has its final value before base.Init is called.
            base.Init();
        }

        /// <summary>
        /// Using the specified state, program the hardware
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public override double SetupHardwareFromState(int state)
        {
            bool dif10Path = false;
            bool stepGainActive = false;
            double atten = 0;
            double headRoomDelta = 0;

            // For a state outside 0 to 4N-1, atten comes back as -1. In that case no hardware is
            // touched and 0 is returned.
            DecodeState(state, out dif10Path, out stepGainActive, out atten);
            if (atten != -1)
            {
               
                // Need to disable dither on Acquistion path, Adjustment path remains unchanged from 
                // whaterver preset is loaded.
                m_AifSignalRoute.AifDitherMode = Agilent.Physics.ADCDitherMode.Off;
                // DIF10 maps to the narrowband demod route and DIF25 to the wideband one.
                // GetStateFromHardware reads the path back through this same mapping.
                m_AifSignalRoute.AifSignalRoute = dif10Path ? HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod : HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;

                if (m_ReceiverApi != null)
                {
                    // This is the same regardless, its just the channel number that matters
                    Dif40Calibration calObj = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
                    calObj.Path = dif10Path ? Dif40Calibration.Paths.Dif10MHz : Dif40Calibration.Paths.Dif25MHz;
                    // ReverseFrequency is set to true for both paths.
                    calObj.ReverseFrequency = true;
                }

                // Step gain follows the state
                m_AifStepGain.CurrentValueInDB = stepGainActive ? m_AifStepGain.MaxValueInDB : m_AifStepGain.MinValueInDB;

                // Our atten value will vary 
                m_AifVarAtten.CurrentValueInDB = atten;  

                // But the overall gain needs to stay constant, hence this correction which will bump the RF atten up if needed
                double headRoom = atten + (m_AifStepGain.MaxValueInDB - m_AifStepGain.CurrentValueInDB);
                // With step gain at max, headRoom equals atten. With step gain at min it adds the
                // full step gain range, so atten 4 dB and a 20 dB range give 24 dB. The value
                // ChangeMechAtten returns becomes the result of this method.
                headRoomDelta = ChangeMechAtten(headRoom);
            }

            return headRoomDelta;
        }

        

        /// <summary>
        /// Convert the state back to a string value
        /// </summary>
        /// <param name="state">a state</param>
        /// <returns>the state as a string</returns>
        public override string GenerateStringFromState(int state)
        {
            string strVal;
            bool dif10Path = false;
            bool stepGainActive = false;
            double atten = 0;
            DecodeState(state, out dif10Path, out stepGainActive, out atten);
            if (atten != -1)
            {
                string pathName = dif10Path ? "DIF10" : "DIF25";
                string stepString = stepGainActive ? "STEPGAIN" : "";
                // Produces names such as "DIF10 ATTEN-3.0 STEPGAIN", or "DIF25 ATTEN-3.0 " with a
                // trailing space when step gain is off. GetStateFromString must keep parsing this
                // shape. The number is formatted in the current culture, and double.Parse reads it
                // back in the same culture.
                strVal = string.Format("{0} ATTEN-{1:F1} {2}", pathName, atten, stepString);
            }
            else
            {
                strVal = "Not Defined";
            }
            return strVal;
        }

        /// <summary>
        /// Determine the state from the string version of the name
        /// </summary>
        /// <param name="state">name of the state</param>
        /// <returns>the state</returns>
        public override int GetStateFromString(string state)
        {
            // Only this search for "ATTEN-" ignores case. The DIF25, DIF10 and STEPGAIN checks
            // below are case-sensitive.
            int myState = state.IndexOf("ATTEN-", StringComparison.InvariantCultureIgnoreCase);
            int retVal = -1;
            if (myState != -1)
            {
                myState += 6;
                try
                {
                    // The value runs from just after "ATTEN-" up to the next space, or to the end
                    // of the string.
                    int valueEnd = state.IndexOf(' ', myState);
                    string valueText = valueEnd == -1 ? state.Substring(myState) : state.Substring(myState, valueEnd - myState);
                    double val = double.Parse(valueText);
                    if (val >= m_AifVarAtten.MinValueInDB && val <= m_AifVarAtten.MaxValueInDB)
                    {
                        // The cast truncates, so a value between steps maps to the step below. For
                        // example, min 0 dB, step 0.5 dB and "ATTEN-1.7" give index 3. Values
                        // outside min..max leave the result at -1.
                        retVal = (int)((val - m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB);
                    }
                }
                catch (Exception)
                {
                    // just don't set val ...as needed
                }
            }

            // The above really just does the attenuator value...we still need offset for other state 
            if (retVal != -1)
            {
                // A name with neither DIF25 nor DIF10 is rejected. When DIF25 is present, the
                // DIF10 check is skipped.
                if (!state.Contains("DIF25"))
                {
                    if (state.Contains("DIF10"))
                    {
                        retVal += dif10PathOffset;
                    }
                    else
                    {
                        retVal = -1;
                    }
                }
                if (retVal != -1)
                {
                    // A name without "STEPGAIN" means step gain is off, which places it in the
                    // upper half of the states.
                    if (!state.Contains("STEPGAIN"))
                    {
                        retVal += noStepGainOffset;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Determine the state from the current hardware settings.
        /// This function is used to cache and identify the chosen path 
        /// </summary>
        /// <returns>the state</returns>
        public override int GetStateFromHardware()
        {
            // Attenuator index taken from the latch value, truncated the same way as in
            // GetStateFromString.
            int retVal = (int)((m_AifVarAtten.GetLatchValue() - m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB);
            bool nbPath = m_AifSignalRoute.AifSignalRoute == HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod;
            bool wbPath = m_AifSignalRoute.AifSignalRoute == HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;
            // True when step gain sits at its minimum, meaning step gain is off. That is why it
            // adds noStepGainOffset.
            bool stepGain = m_AifStepGain.CurrentValueInDB == m_AifStepGain.MinValueInDB;

            // An index beyond the attenuator range, or a route that is neither demod path, has no
            // matching state and gives -1.
            if (retVal < dif10PathOffset)
            {
                if (nbPath || wbPath)
                {
                    retVal += (nbPath ? 1 : 0) * dif10PathOffset;
                    retVal += (stepGain ? 1 : 0) * noStepGainOffset;
                }
                else
                {
                    retVal = -1;
                }
            }
            else
            {
                //cached state from hardware isn't valid
                retVal = -1;
            }

            return retVal;
        }

        /// <summary>
        /// Get starting frequency for the state being calibrated.
        /// </summary>
        /// <param name="state">the state to get the frequency for</param>
        /// <returns>frequency for start of state in Hz</returns>
        public override double GetFilterStartFrequency(int state)
        {
            // The DIF is centered on 2.5MHz, so we just need half the bandwidth
            return 2.5e6 + ((state % noStepGainOffset) < dif10PathOffset ? -12.5e6 : -5.0e6);
        }

        /// <summary>
        /// Get the stopping frequency for the state being calibrated.
        /// </summary>
        /// <param name="state">the state to get the frequency for</param>
        /// <returns>frequency for stop of state in Hz</returns>
        public override double GetFilterStopFrequency(int state)
        {
            // For DIF25 states the span is 2.5 MHz ± 12.5 MHz, which is -10 to 15 MHz.
            // Otherwise it is ± 5 MHz, which is -2.5 to 7.5 MHz.
            return 2.5e6 + ((state % noStepGainOffset) < dif10PathOffset ? 12.5e6 : 5.0e6);
        }

        /// <summary>
        /// Utility function for decoding the compensator state
        /// </summary>
        /// <param name="state">the current state</param>
        /// <param name="dif10Path">true if the DIF10 path is selected</param>
        /// <param name="stepGainActive">true if Step gain is active</param>
        /// <param name="atten">the attenuator value (in dB)</param>
        void DecodeState(int state, out bool dif10Path, out bool stepGainActive, out double atten)
        {
	        // Default state is the normal path with step gain
	        dif10Path = false;
            stepGainActive = true;

            // The offsets come off largest first, so the step gain half is removed before the
            // path. For example, with N = 20, state 47 has step gain off, leaves 7, which is below
            // 20 and so DIF25, giving atten = min + 7 steps.
            if (state >= 0 && state < m_compensatorStates)
            {
                // Turn off Step gain
                if (state >= noStepGainOffset)
                {
                    state -= noStepGainOffset;
                    stepGainActive = false;
                }

                // Use the 10MHz path
                if (state >= dif10PathOffset)
                {
                    state -= dif10PathOffset;
                    dif10Path = true;
                }

                // Determine the Variable attenuator value
                atten = (state * m_AifVarAtten.StepValueInDB)  + m_AifVarAtten.MinValueInDB;
            }
            else
	        {
		        // -1 is the out-of-range marker that callers check for.
		        atten = -1;		//error	
	        }
        }

        void GetAdjustmentParams(ref Int32 passbandValidationPoints, ref Int32 requiredAdjustmentTerms)
        {
            // Sets the calibration object to the Dif25MHz path before reading ncor and N, and
            // leaves it on that path afterwards.
            Dif40Calibration specifiedCalObj = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
            specifiedCalObj.Path = Dif40Calibration.Paths.Dif25MHz;
            passbandValidationPoints = specifiedCalObj.ncor;
            requiredAdjustmentTerms = specifiedCalObj.N;
        }
    }
}
