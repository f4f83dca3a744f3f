/*
 * Programs the DIF sweep trigger and arm muxes for three cases: RF burst triggers, period or gated
 * period triggers synced to the full analog IF trigger, and card cage trigger 1. Every other
 * trigger type goes to the base DifTrigger. In both handled branches the arm mux follows
 * UseSettled, and all qualifier and inversion settings are written as 0.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS.SigAcq
{
    /// <summary>
    /// DifTrigger that sets up RF burst and analog IF triggers directly on the DIF
    /// trigger muxes and leaves all other trigger types to the base class.
    /// </summary>
    public class DifTriggerLite : DifTrigger
    {
        #region Public Methods
        public DifTriggerLite()
        {
        }
        public override bool SetupTrigger(SacqTriggerConfig trigger)
        {
            bool retVal = true;

            // Both muxes start Off. The trigger mux changes only in the two handled branches, and
            // the arm mux changes only when UseSettled is set.
            DifTrigMux difTriggerMux = DifTrigMux.Off;
            DifTrigMux difArmMux = DifTrigMux.Off;
            if (trigger.UseSettled)
            {
                difArmMux = DifTrigMux.Settled;
            }
            if (TriggerSource.RfBurst == trigger.TriggerType ||
                (PeriodTrigSyncSource.FullAnalogIfTrig == trigger.FrameSyncMode &&
                 (TriggerSource.PeriodTrigger == trigger.TriggerType ||
                  TriggerSource.GatedPeriodTrigger == trigger.TriggerType)))
            {
                PathModelOptions pathModelOptions = PathModelOptions.Instance;
                difTriggerMux = DifTrigMux.CardTrig1;

                // On the CXI product family an RF burst trigger is taken from the analog IF
                // trigger instead of card trigger 1. Period triggers keep card trigger 1 on every
                // family.
                if (pathModelOptions.ProductFamily.Equals("CXI")
                    && (TriggerSource.RfBurst == trigger.TriggerType))
                {
                    difTriggerMux = DifTrigMux.AnalogIfTrig;
                }

                // everything gets re-loaded in case state was lost
                SetSweepTriggerPolarity(!trigger.TriggerSlopeInvert); // assuming binary inversion effect 
                SetRFBurstTrigLevel(trigger.TriggerLevel);
                SetSweepTrigMux((ushort)difTriggerMux);
                SetSweepTrigQualMux((ushort)0);
                SetSweepTrigQualInv((ushort)0);
                SetSweepArmMux((ushort)difArmMux);
                SetSweepArmInv((ushort)0);
                SetSweepArmQualMux((ushort)0);
                SetSweepArmQualInv((ushort)0);
            }
            else if (TriggerSource.CardCageTrigger1 == trigger.TriggerType)
            {
                difTriggerMux = DifTrigMux.AnalogIfTrig;
                // Unlike the burst branch, the slope invert flag is passed through as is rather
                // than negated.
                SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                SetSweepTrigMux((ushort)difTriggerMux);
                SetSweepTrigQualMux((ushort)0);
                SetSweepTrigQualInv((ushort)0);
                SetSweepArmMux((ushort)difArmMux);
                SetSweepArmInv((ushort)0);
                SetSweepArmQualMux((ushort)0);
                SetSweepArmQualInv((ushort)0);
            }
            else
            {
                // Period triggers synced to any other source also land here, and the base result
                // is returned unchanged.
                retVal = base.SetupTrigger(trigger);
            }

            return retVal;
        }
        #endregion
    }
}
