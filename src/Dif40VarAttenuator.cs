using System;
using System.Collections.Generic;
using Agilent.SAPhysics.ReferenceCapabilities;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// 
	/// This class implements the AifVarAttenuator class for Dif40 hardware.
	/// 
	/// Each atten step is 0.5 dB.
    /// Atten1 or A1 is 2-31.5 dB.
    /// Atten2 or A2 is 2-31.5 dB.
    /// Up to 10 dB, A2 stays at 2 dB and A1 takes the rest.
    /// Above 10 dB, the attenuation is split between A1 and A2.
	/// 
	/// </summary>
	public class Dif40VarAttenuator : AifVarAttenuator
    {
        private const double MIN_ATTEN1_SETTING_DB = 2.0;
        private const double MAX_ATTEN1_SETTING_DB = 31.5;
        private const double MIN_ATTEN2_SETTING_DB = 2.0;
        private const double MAX_ATTEN2_SETTING_DB = 31.5;
        /// <summary>
        /// This is the extra dB above the 4 dB combined minimum that atten1 alone absorbs, so the
        /// second stage is used only above 10 dB.
        /// </summary>
        private const double ATTEN_DELTA = 6;
        public ManagedLatch ml_StepAtten1;
        public ManagedLatch ml_StepAtten2;

        private Dictionary<int, double> m_IndexToDBMap;
		// ---------------------------------------------
		//                Class Methods
		// ---------------------------------------------

        public Dif40VarAttenuator()
        {
            m_IndexToDBMap = new Dictionary<int, double>();
        }

        public override bool Locked
        {
            get
            {
                bool retVal = false;

                // Locked is true only when both stages are bound and both are locked, and a single
                // locked stage reads as unlocked.
                if (ml_StepAtten1 != null && ml_StepAtten1.Bound
                     && ml_StepAtten2 != null && ml_StepAtten2.Bound )
                {
                    retVal = ml_StepAtten1.Lock && ml_StepAtten2.Lock;
                }
                return retVal;
            }

            set
            {

                if (ml_StepAtten1 != null && ml_StepAtten1.Bound
                     && ml_StepAtten2 != null && ml_StepAtten2.Bound)
                {
                    ml_StepAtten1.Lock = value;
                    ml_StepAtten2.Lock = value;
				}



            }
        }


        public override void Bind(HardwareManager hardwareManager)
        {
            ml_StepAtten1.Bind(hardwareManager);
            ml_StepAtten2.Bind(hardwareManager);

            // The map covers MinAttenInDB to MaxAttenInDB on a half-dB latch scale, for example
            // 10.5 dB maps to latch 21.
            int count = (int)((this.MaxAttenInDB - this.MinAttenInDB) / this.AttenStepInDB) + 1;
            double valueInDB = this.MinAttenInDB;
            int latchValue = 0;
            // Indexes are contiguous from MinAttenInDB - 3, for example a minimum of 4 dB gives
            // index 1, and the cast truncates any fractional dB.
            int currentIndex = (int)(this.MinAttenInDB - 4.0 + 1);
            for (int i = 0; i < count; i++)
            {
                latchValue = (int)(valueInDB * 2);
                InitValueMap(valueInDB, latchValue);
                
                //also initialize the J515 equivalent register values, which are contiguous
                InitIndexToDBMap(currentIndex, valueInDB);
                
                currentIndex++;
                valueInDB += this.AttenStepInDB;
            }

            MinValueInDB = this.MinAttenInDB;
            MaxValueInDB = this.MaxAttenInDB;
            HwMinValueInDB = this.HwMinAttenInDB;
            HwMaxValueInDB = this.HwMaxAttenInDB;
            RefValueInDB = this.RefAttenInDB;
            StepValueInDB = this.AttenStepInDB;
        }

        public override void Init()
        {
            this.Sync = true;
            this.SettlingInMilliSecs = 3;
            this.Sync = false;
        }

        public override int GetLatchValue()
        {
            int atten1 = 0;
            int atten2 = 0;
            ml_StepAtten1.Get(ref atten1);
            ml_StepAtten2.Get(ref atten2);

            // The sum of both stage registers equals the total in half-dB units, matching
            // ConvertToLatchValue, for example 2 + 8 dB gives 4 + 16 = 20.
            return atten1 + atten2;
        }



        public override double GetAttenuatorSettingFromIndex(int index)
        {
            // An unknown index returns -1 as a sentinel instead of throwing.
            double returnVal=-1;
            if (!m_IndexToDBMap.TryGetValue(index, out returnVal))
            {
                returnVal = -1;
            }
            return returnVal;
        }

        protected override void SetLatch(int latchValue)
        {
            // This reverses the half-dB scale before the value is split across the two stages.
            double valueInDB = (latchValue) / 2.0;
            ComputeAndSetAttenuation(valueInDB);
        }

        protected override int ConvertToLatchValue(double valueInDB)
        {
            int latchValue = (int)(valueInDB * 2);
            return latchValue;
        }

        #region private/helper methods

        /// <summary>
        /// This method takes the requested attenuator setting, and figures out how it can be
        ///  represented within the constraints of the two stage attenuator.
        /// </summary>
        /// <param name="valueInDB">The requested attenuation in dB</param>
        private void ComputeAndSetAttenuation(double valueInDB)
        {
            double atten1InDB = 0.0;
            double atten2InDB = 0.0;
            int latchAtten1Value = 0;
            int latchAtten2Value = 0;
            // For example, 10 dB gives 10 - 4 = 6, which is not greater than 6, so only atten1
            // changes. 10.5 dB uses both stages.
            bool requires2ndStage = (valueInDB - (MIN_ATTEN1_SETTING_DB + MIN_ATTEN2_SETTING_DB) > ATTEN_DELTA);

            //process the atten1 value
            //even though this driver adjusts for rounding of values to not violate <2 and >31.5 values
            //that should be impossible because its only considering values in the 0 to 62db range, and the
            //hardware should always have two attenuators.  this codes handles out of spec conditions
            //if for example the hardware you're using only has one attenuator installed.
            if (!requires2ndStage)
            {
                //only use atten1 to satisfy the request
                atten2InDB = MIN_ATTEN2_SETTING_DB;
                // No clamping or snapping happens on this path, so a request below 4 dB gives
                // atten1 under its 2 dB minimum.
                atten1InDB = valueInDB - atten2InDB;
            }
            else
            {
                //use both attenuators
                atten1InDB = (valueInDB / 2.0) + 3.0;

                atten1InDB = Math.Min(MAX_ATTEN1_SETTING_DB, atten1InDB);
                atten1InDB = Math.Max(MIN_ATTEN1_SETTING_DB, atten1InDB);
                // Each stage is snapped to 0.5 dB, for example 10.5 dB gives atten1 = 8.25, which
                // rounds to 8.5, and atten2 = 2.0.
                atten1InDB = 0.5 * Math.Floor(2.0 * atten1InDB + 0.5);

                atten2InDB = valueInDB - atten1InDB;

                //correct for cases out of spec..
                atten2InDB = Math.Min(MAX_ATTEN2_SETTING_DB, atten2InDB);
                atten2InDB = Math.Max(MIN_ATTEN2_SETTING_DB, atten2InDB);
                // Clamping atten2 can make the two stages sum to something other than the
                // requested dB, for example 70 dB gives 31.5 + 31.5 = 63.
                atten2InDB = 0.5 * Math.Floor(2.0 * atten2InDB + 0.5); //snap to 0.5 

            }

            //convert to integer for our register
            latchAtten1Value = (int)(atten1InDB * 2.0);
            // The cast truncates, but both values are already multiples of 0.5 on the two-stage
            // path, so the register gets whole half-dB counts.
            latchAtten2Value = (int)(atten2InDB * 2.0);

            //program the registers
            this.ml_StepAtten1.Set(latchAtten1Value);
            // The stages are written one after another with no lock check, so the total is briefly
            // mixed between the two writes.
            this.ml_StepAtten2.Set(latchAtten2Value);
        }

        private void InitIndexToDBMap(int index, double valueInDB)
        {
            // Dictionary.Add throws on a duplicate index, so calling Bind twice on the same object
            // would throw.
            m_IndexToDBMap.Add(index, valueInDB);
        }

        #endregion
    }
}
