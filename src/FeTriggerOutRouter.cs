/*
 * Holds two managed latches that select the trigger source feeding two front-end auxiliary inputs.
 * Each setter writes the enum value as a byte only when its latch exists and is bound. Bind binds
 * both latches, and Init puts input 0 on INT_SWP.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;


namespace HADS
{
    public class FeTriggerOutRouter : LogicalMeasHW 
    {

        #region Enum Definitions

        /// <summary>
        /// INT_SWP (0) and IntSwp (4) are separate values, so they are written to a latch as
        /// different bytes.
        /// </summary>
        public enum FeTriggerSource
        {
            INT_SWP = 0,
            CcTRIG_1 = 1,
            CcTRIG_2 = 2,
            SYNC = 3,
            IntSwp = 4,
            ConstantLow = 5,
            ConstantHigh = 6
        };

        #endregion

        #region Public Members of FeT2TriggerOutput
        public ManagedLatch FeMPAAuxIn0TriggerSource;
        public ManagedLatch FeMPAAuxIn1TriggerSource;

        public FeTriggerSource MpaAuxIn0TrigSource
        {
            set
            {
                if ((FeMPAAuxIn0TriggerSource != null) && (FeMPAAuxIn0TriggerSource.Bound))
                {
                    FeMPAAuxIn0TriggerSource.Set((byte)value);
                }
            }
        }

        public FeTriggerSource MpaAuxIn1TrigSource
        {
            set 
            {
                if ((FeMPAAuxIn1TriggerSource != null) && (FeMPAAuxIn1TriggerSource.Bound))
                {
                    FeMPAAuxIn1TriggerSource.Set((byte)value);
                }
            }
        }


        public override void Bind(HardwareManager hwMgr)
        {
            // Both latches are dereferenced directly, so they must be assigned before Bind runs.
            FeMPAAuxIn0TriggerSource.Bind(hwMgr);
            FeMPAAuxIn1TriggerSource.Bind(hwMgr);
        }


        // Initialization routine.
        public override void Init()
        {
            // Put the FE trigger multiplexers in a default position.
            MpaAuxIn0TrigSource = FeTriggerSource.INT_SWP;
        }



        #endregion

        #region Constructors

        // Default Constructor.
        public FeTriggerOutRouter()
        {

        }

        #endregion


    }
}
