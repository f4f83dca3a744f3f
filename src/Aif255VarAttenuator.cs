/*
 * Adapts the generic variable attenuator to hardware that has two ways to write attenuation: a
 * 3-byte IF block and a separate signal-path latch. SignalPathOnly chooses between them for both
 * reads and writes. Bind must run before use, because it builds the dB-to-latch table and copies
 * the limits that the base class works from. Init then selects the full attenuation plan.
 */
using Agilent.SAPhysics.ReferenceCapabilities;
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// 
	/// This class implements the AifVarAttenuator class for Aif255 hardware.
	/// 
	/// </summary>
	public class Aif255VarAttenuator : AifVarAttenuator 
	{
		public ManagedLatch ml_IFAttenuationWrite;
        public ManagedLatch ml_SignalPathAttenuationQuery;
        public ManagedLatch ml_SignalPathAttenuationWrite;
        public ManagedLatch ml_SignalPathAttenuationPlan;
        public ManagedLatch ml_SignalPathAttenuationSafeMinimum;

        /// <summary>
        /// Only the IF write latch carries the lock. If that latch is missing or unbound, the
        /// getter reports false and the setter does nothing.
        /// </summary>
        public override bool Locked
        {
            get
            {
                bool retVal = false;
                if (ml_IFAttenuationWrite != null && ml_IFAttenuationWrite.Bound) 
                {
                    retVal = ml_IFAttenuationWrite.Lock;
                }
                return retVal;
            }

            set
            {
                if (ml_IFAttenuationWrite != null && ml_IFAttenuationWrite.Bound) 
                {
                    ml_IFAttenuationWrite.Lock = value;
                }
            }
        }

        /// <summary>
        /// Get/set this object's current attenuation plan.  Attenuation
        /// plans are defined in the Aif255AttenuationPlans structure.
        /// </summary>
        public Aif255AttenuationPlans AttenuationPlan
        {
            get
            {
                // The plan latch holds a single byte, which is cast straight to the enum, so a
                // byte with no named member still comes back as a plan value.
                byte plan = 0;
                this.ml_SignalPathAttenuationPlan.Get(ref plan);
                Aif255AttenuationPlans planValue = (Aif255AttenuationPlans)plan;
                return planValue;
            }
            set
            {
                this.ml_SignalPathAttenuationPlan.Set((byte)value);
            }
        }
        /// <summary>
        /// Get/set this object's signal path only property.
        /// </summary>
        public bool SignalPathOnly { get; set; }

        public override void Bind(HardwareManager hardwareManager)
        {
    		ml_SignalPathAttenuationQuery.Bind(hardwareManager);
			ml_IFAttenuationWrite.Bind(hardwareManager);
            ml_SignalPathAttenuationWrite.Bind(hardwareManager);
            ml_SignalPathAttenuationPlan.Bind(hardwareManager);
            ml_SignalPathAttenuationSafeMinimum.Bind(hardwareManager);

            // One table entry per step from HwMin to HwMax, with each latch value equal to the
            // truncated dB times 4. For example, 0 to 31.75 dB in 0.25 dB steps gives 128 entries
            // with latch values 0 to 127.
            int count = (int)((this.HwMaxAttenInDB - this.HwMinAttenInDB) / this.AttenStepInDB) + 1;
            double valueInDB = this.HwMinAttenInDB;
            int latchValue = 0;
            for (int i = 0; i < count; i++)
            {
                latchValue = (int)(valueInDB * 4);
                InitValueMap(valueInDB, latchValue);
                valueInDB += this.AttenStepInDB;
            }

            // These copies are the limits the base class checks against, so they must be set after
            // the table is built.
            MinValueInDB = this.MinAttenInDB;
            MaxValueInDB = this.MaxAttenInDB;
            HwMinValueInDB = this.HwMinAttenInDB;
            HwMaxValueInDB = this.HwMaxAttenInDB;
            RefValueInDB = this.RefAttenInDB;
            StepValueInDB = this.AttenStepInDB;
        }

        public override void Init()
        {
            AttenuationPlan = Aif255AttenuationPlans.Full;
        }

        public override int GetLatchValue()
        {
            byte latchValue = 0;
            // In signal-path mode the value is read back through the query latch, even though
            // writes go to the separate write latch.
            if (this.SignalPathOnly)
            {
                this.ml_SignalPathAttenuationQuery.Get(ref latchValue);
            }
            else
            {
                byte[] atten = new byte[3];
                this.ml_IFAttenuationWrite.Get(atten);
                // The middle byte of the 3-byte IF block holds the attenuation, matching the
                // layout that SetLatch writes.
                latchValue = atten[1];
            }
            return latchValue;
        }

        protected override void SetLatch(int latchValue)
        {
            if (this.SignalPathOnly)
            {
                this.ml_SignalPathAttenuationWrite.Set(latchValue);
            }
            else
            {
                // The IF attenuation is written as a 3 byte block with the
                // attenuation value in the middle byte.
                byte[] mem = new byte[3] { 0, (byte)latchValue, 255 };

                this.ml_IFAttenuationWrite.Set(mem);
            }
        }


        protected override int ConvertToLatchValue(double valueInDB)
        {
            // Must match the scaling used in Bind. Truncation rounds down, so 10.3 dB gives 41.2,
            // which becomes 41.
            int latchValue = (int)(valueInDB * 4);
            return latchValue;
        }
    }
}
