using System.Xml.Serialization;
using Agilent.SAPhysics.AlignData;

using HADS;


namespace HADS
{
    public class GainWithBypass : Gain
    {
        #region Public variables

        public BasicSwitch BypassSwitch;

        #endregion

        #region Overridden methods.

        public override bool Locked
        {
            get
            {
                bool locked = false;
                // An unbound value latch counts as unlocked; a lock on the bypass switch latch
                // locks the whole gain.
                if (ValueLatch != null && ValueLatch.Bound)
                {
                    locked = ValueLatch.Lock;
                }
                if (BypassSwitch != null)
                {
                    locked = locked || BypassSwitch.SwitchLatch.Lock;
                }
                return locked;
            }
            set
            {
                // Set goes to the base only; the bypass switch lock is not changed.
                base.Locked = value;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);
            // BypassSwitch must be set before Bind, since it is used without a null check.
            BypassSwitch.Bind(hardwareManager);
        }

        /// <summary>
        /// initialize object before using it (also init the switch and value)
        /// </summary>
        public override void Init()
        {
            base.Init();

            // init the switch
            BypassSwitch.Init();
        }

        public override double GetCurrentValueInDB()
        {
            // When the bypass switch is closed the stage reports its minimum gain, whatever value
            // is stored.
            double valueInDb = MinValueInDB; // return minimum when not using switch
            if (BypassSwitch.SwitchPosition == BasicSwitch.PositionEnum.Opened)
            {
                valueInDb = base.GetCurrentValueInDB();
            }
            return valueInDb;
        }

        public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
        {
            if (Locked) return;

            // The value is clamped first so that the equality test below finds the minimum
            // exactly.
            if (valueInDB >= MaxValueInDB)
            {
                valueInDB = MaxValueInDB;
            }
            else if (valueInDB <= MinValueInDB)
            {
                valueInDB = MinValueInDB;
            }
    
            // Only an exact minimum closes the bypass; any value above it opens the switch.
            if (valueInDB == MinValueInDB)
            {
                BypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            }
            else
            {
                BypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            }
    
            // An issue to keep in mind.. if the switch is already locked (in the new position)
            // trying to *set* the switch position will cause an error.  I refrained from
            // doing the setting function here (with a test for Lock) because I did not want to
            // NOT change the value in the gain if the switch was locked.

            base.SetCurrentValueInDB(valueInDB, settleNow);
        }

        #endregion
    }
}
