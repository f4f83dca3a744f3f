using Agilent.Physics;
using TelesIntf.SignalSystemUtils;
using HADS.Config;
using HADS.Hardware.HwUtils;

namespace HADS.SigAcq
{
    /// <summary>
    /// Concrete SA23 DIF trigger
    /// </summary>
    public class T2DifTrigger : DifTrigger
    {
        ////// <summary>
        ////// Arm mode for external sweep Trigger on T2 DIF hardware
        ////// </summary>
        public ManagedLatch ml_ExtSweepArmMode;
        ////// <summary>
        ////// Trigger mode for external sweep Trigger on T2 DIF hardware
        ////// </summary>
        public ManagedLatch ml_ExtSweepTrigMode;
        ////// <summary>
        ////// Arm mode for external gate Trigger on T2 DIF hardware
        ////// </summary>
        public  ManagedLatch ml_ExtGateArmMode;
        ////// <summary>
        ////// Trigger mode for external gate Trigger on T2 DIF hardware
        ////// </summary>
        public ManagedLatch ml_ExtGateTrigMode;
        ////// <summary>
        ////// Card cage trigger one mux selector
        ////// </summary>
        public ManagedLatch ml_CardCageTrig1Mux;
        ////// <summary>
        ////// Card cage trigger two mux selector
        ////// </summary>
        public ManagedLatch ml_CardCageTrig2Mux;
        ////// <summary>
        ////// Card cage trigger one enable
        ////// </summary>
        public ManagedLatch ml_CardCageTrig1Enable;
        ////// <summary>
        ////// Card cage trigger two enable
        ////// </summary>
        public ManagedLatch ml_CardCageTrig2Enable;
        ////// <summary>
        ////// Rear panel trigger 2 mux selector
        ////// </summary>
        public ManagedLatch ml_RearPanelTriggerOutput2;
        ////// <summary>
        ////// Rear panel trigger 1 mux selector
        ////// </summary>
        public ManagedLatch ml_RearPanelTriggerOutput1;
        ////// <summary>
        ////// Sync clock source
        ////// </summary>
        public ManagedLatch ml_SyncClockSource;
        ////// <summary>
        ////// Sync source
        ////// </summary>
        public ManagedLatch ml_SyncSource;
        ////// <summary>
        ////// Sync external drive
        ////// </summary>
        public ManagedLatch ml_SyncExtDriveEnable;
        ////// <summary>
        ////// Internal sweep out source select
        ////// </summary>
        public ManagedLatch ml_IntSweepOutputMux;
        ////// <summary>
        ////// Internal sweep output source
        ////// </summary>
        public ManagedLatch ml_IntSweepSourceSelect;

        // Ext Trig ports
        // Ext Trig1 and Ext Trig2 are for gate and sweep
        // Ext Triger 1 and Ext Trigger 2 are common for Rx and Tx
        #region Register Value Enums

        // Mux constants
        public enum CardCageTrigOutMux
        {
            /// <summary>
            /// Values are written straight into the card-cage trigger mux latch, so each number
            /// must match the hardware select code; renumbering breaks routing.
            /// </summary>
            Off	        = 0x0,
            ExtTrig1	= 0x1,
            ExtTrig2	= 0x2,
            TrigOut1	= 0x3,
            TrigOut2	= 0x4,
            LineTrig	= 0x5,
            AnalogIfTrig = 0x6,
            IntSweep	= 0x7
        };

        /// <summary>
        /// Codes for the rear-panel output mux, written as a byte to the rear-panel latch through
        /// SetRearPanelTrig2Mux.
        /// </summary>
        public enum RearPanelTrigOutMux
        {
            Off 		= 0x0,
            TrigOut1	= 0x1,
            TrigOut2	= 0x2,
            CCTrig1	    = 0x3,
            CCTrig2	    = 0x4
        };
        
        /// <summary>
        /// Mode codes shared by the sweep and gate arm and trigger mode latches; Off (0) is the
        /// value Init writes to all four.
        /// </summary>
        public enum T2DifTrigMode
        {
            Off				= 0x0,
            Polarized	        = 0x1,
            SettledTrigger	    = 0x2,
            QualifiedSettled	= 0x3,
        }

        /// <summary>
        /// Sweep and gate mux select codes. SetGateTrigMux and SetGateArmMux test raw 0x00 and
        /// 0x08, so Off and IntSweepTrig must keep those values.
        /// </summary>
        public enum T2DifTrigMux
        {
            Off				= 0x0,
            ExtTrig1		= 0x1,
            ExtTrig2		= 0x2,
            CardTrig1		= 0x3,
            CardTrig2		= 0x4,
            LineTrig		= 0x5,
            AnalogIfTrig	= 0x6,
            InterpAlignTrig = 0x7,
            IntSweepTrig	= 0x8,
            ASGTrig 		= 0x9
            ,StepCal		= 0xA
        };

        #endregion

        /// <summary>
        /// Binds the specified hardware manager.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base class binds its own latches first; every latch here must also be bound
            // before Init or SetupTrigger touches it.
            base.Bind(hwMgr);
            ml_ExtSweepArmMode.Bind(hwMgr);
            ml_ExtSweepTrigMode.Bind(hwMgr);
            ml_ExtGateArmMode.Bind(hwMgr);
            ml_ExtGateTrigMode.Bind(hwMgr);
            ml_CardCageTrig1Mux.Bind(hwMgr);
            ml_CardCageTrig2Mux.Bind(hwMgr);
            ml_CardCageTrig1Enable.Bind(hwMgr);
            ml_CardCageTrig2Enable.Bind(hwMgr);
            ml_RearPanelTriggerOutput2.Bind(hwMgr);
            ml_RearPanelTriggerOutput1.Bind(hwMgr);
            ml_SyncClockSource.Bind(hwMgr);
            ml_SyncSource.Bind(hwMgr);
            ml_SyncExtDriveEnable.Bind(hwMgr);
            ml_IntSweepOutputMux.Bind(hwMgr);
            ml_IntSweepSourceSelect.Bind(hwMgr);
        }

        /// <summary>
        /// Does the module init
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Clears all four arm and trigger mode latches to Off so no path fires before the
            // first SetupTrigger.
            ml_ExtSweepArmMode.Set((ushort)0);
            ml_ExtSweepTrigMode.Set((ushort)0);
            ml_ExtGateArmMode.Set((ushort)0);
            ml_ExtGateTrigMode.Set((ushort)0);
        }

        /// <summary>
        /// does setup trigger
        /// </summary>
        /// <param name="trigger">the trigger</param>
        /// <returns>setup trigger</returns>
        public override bool SetupTrigger( SacqTriggerConfig trigger)
        {
            bool isSuccess;

            bool invertTrigger;
            // Sources that leave trigMux unset (Immediate, Length, PERIOD_WAITING_RUN, OFF, or any
            // unlisted value) select Off.
            T2DifTrigMux trigMux = T2DifTrigMux.Off;
            T2DifTrigMode trigMode = T2DifTrigMode.Off;
            // Stays Off unless the non-Tx route asks for settled data; only then does the sweep
            // arm become QualifiedSettled.
            T2DifTrigMode armMode = T2DifTrigMode.Off;		// for use with T0 CW arm since there is not sweep arm
            bool ToTxToPout = false;
            isSuccess = true;

            // when the capture is feeding data into the hadsTX processor we will enable the tx path in the trigger
            // setup
            if ((trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
                || (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig))
                ToTxToPout = true;
            // On the two Tx routes the settled request switches the trigger mode itself, and the
            // arm is forced to 0 further down.
            if (ToTxToPout)	// For testing uncompression data we need configure the trigger mode to edge
            {
                if (trigger.UseSettled)
                {
                    trigMode = T2DifTrigMode.SettledTrigger;
                }
                else
                {
                    trigMode = T2DifTrigMode.Polarized;
                }
            }
            else
            {
                // On other routes settling qualifies the arm instead, and the trigger mode is
                // always Polarized.
                if (trigger.UseSettled)
                {
                    armMode = T2DifTrigMode.QualifiedSettled;
                }
                trigMode = T2DifTrigMode.Polarized;
            }


            // Reset the RF burst trigger every time trigger setup is called,
            // unless the RF burst trigger is the trigger source, either directly
            // or as the period sync source
            if (trigger.TriggerType != TriggerSource.RF_BURST)
            {
                // RF burst is reset for every PERIOD sync source except RFBurstTrig, so a period
                // trigger synced to RF burst keeps it running.
                if ((trigger.TriggerType != TriggerSource.PERIOD) || (trigger.FrameSyncMode != PeriodTrigSyncSource.RFBurstTrig))
                {
                    ResetRFBCT();
                }
            }

            // Setup the Mux select bits
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToSourceFreqSweepTriggerOut)
            {
                // Only this route honours the requested slope inversion; every other route starts
                // from a non-inverted slope.
                invertTrigger = trigger.TriggerSlopeInvert;		// normal
            }
            else
            {
                invertTrigger = false;
            }

            switch (trigger.TriggerType)
            {
                case TriggerSource.CW:

                    trigMux = T2DifTrigMux.LineTrig;
                    SetSweepTriggerPolarity(invertTrigger);
                    break;

                case TriggerSource.EXTERNAL:

                    trigMux = T2DifTrigMux.ExtTrig2;
                    SetSweepTriggerPolarity(invertTrigger);
                    SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                    break;

                case TriggerSource.VIDEO:

                    if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1)
                    {
                        // On this route the video input leaves trigMux Off: ExtTrig1 goes to
                        // card-cage trigger 1 instead of the sweep trigger.
                        SetCardCageTrigMux(SharedCardCageTrigger.CCTRIG1, (ushort)CardCageTrigOutMux.ExtTrig1);
                        SetCardCageTrigEnable(SharedCardCageTrigger.CCTRIG1, true);
                    }
                    else
                    {
                        trigMux = T2DifTrigMux.ExtTrig1;
                        SetSweepTriggerPolarity(invertTrigger);
                        SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                    }
                    break;

                case TriggerSource.RF_BURST:

                    trigMux = T2DifTrigMux.AnalogIfTrig;
                    // The RF burst path is driven with the opposite polarity to the other sources,
                    // so a requested slope of false becomes true here.
                    SetSweepTriggerPolarity(!invertTrigger);
                    SetRFBurstTrigLevel(trigger.TriggerLevel);
                    break;

                case TriggerSource.PERIOD:
                case TriggerSource.FRAME:
                    switch (trigger.FrameSyncMode)
                    {
                        case PeriodTrigSyncSource.EXT0:
                            trigMux = T2DifTrigMux.ExtTrig2;
                            SetSweepTriggerPolarity(invertTrigger);
                            SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.EXT1:
                            trigMux = T2DifTrigMux.ExtTrig1;
                            SetSweepTriggerPolarity(invertTrigger);
                            SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.RFBurstTrig:
                            trigMux = T2DifTrigMux.AnalogIfTrig;
                            SetSweepTriggerPolarity(!invertTrigger);
                            SetRFBurstTrigLevel(trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.CardCageTrig:
                            // Note: the AnalogIfTrigger is *only* a way to route the RF burst trigger input signal.
                            // With period sync we only look at Ext triggers and the RF Burst Trig

                            trigMux = (T2DifTrigMux)GetSharedTrigger(trigger.CurrentCardCageTrigger);
                            SetSweepTriggerPolarity(invertTrigger);
                            break;

                        case PeriodTrigSyncSource.Immediate:
                            // trigMux is Off
                            break;

                        case PeriodTrigSyncSource.Length:
                            break;
                    }
                    break;
                // ASG and STEPCAL leave the sweep polarity as it was, because they do not call
                // SetSweepTriggerPolarity.
                case TriggerSource.ASG:
                    trigMux = T2DifTrigMux.ASGTrig;
                    break;
                case TriggerSource.CARD_CAGE_TRIGGER_1:
                    trigMux = T2DifTrigMux.CardTrig1;
                    SetSweepTriggerPolarity(invertTrigger);
                    break;
                case TriggerSource.CARD_CAGE_TRIGGER_2:
                    trigMux = T2DifTrigMux.CardTrig2;
                    SetSweepTriggerPolarity(invertTrigger);
                    break;
                case TriggerSource.STEPCAL:
                    trigMux = T2DifTrigMux.StepCal;
                    break;
                case TriggerSource.PERIOD_WAITING_RUN:
                    break;
                case TriggerSource.OFF:
                    break;
            }

            // The mux is written even when Off, so an earlier source choice never stays active.
            SetSweepTrigMux((ushort)trigMux);
            SetSweepTrigMode((ushort)trigMode);
            // The qualifier is cleared on every call, so qualification set elsewhere is
            // overwritten here.
            SetSweepTrigQualMux((ushort)0x0);
            SetSweepTrigQualInv(0x0);


            // Do this always, because RF Burst trigger hardware is always active
            if (!ToTxToPout)
            {
                // The arm mode is written on every call, whatever the trigger source.
                SetSweepArmMode((ushort)armMode);
            }
            else
            {
                SetSweepArmMode((ushort)0);
            }


            // The arm mux, inversion and qualifier are always cleared; only the arm mode carries
            // state from this method.
            SetSweepArmMux((ushort)0);
            SetSweepArmInv(0);
            SetSweepArmQualMux(0);
            SetSweepArmQualInv(0);

            // Setup the internal sweep registers

            SetSyncControl(trigger.CurrentSyncRoute);
            // The sync control is written before the internal sweep source select.
            SetIntSwpMuxSource(trigger.IntSweepSource);			// both SA10 and T2 use it 

            return isSuccess;
        } // Setup_Trigger

        /// <summary>
        /// dif output signals
        /// </summary>
        /// <param name="trigger">trigger</param>
        /// <param name="difOutSig">difoutput</param>
        public virtual void SetupDifOutputSignal(SacqTriggerConfig trigger, DifOutputSignal difOutSig)
        {
            // On this route nothing on the DIF outputs is written, so that route's sweep-trigger
            // setup from SetupTrigger stays in place.
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToSourceFreqSweepTriggerOut)
            {
                return;
            }

            bool invertTrigger;
            T2DifTrigMux trigMux = T2DifTrigMux.Off;
            T2DifTrigMode trigMode = T2DifTrigMode.Off;

            // Starts non-inverted and flips only for RF burst sources, so the requested slope is
            // never used here.
            invertTrigger = false;
            // Unlike SetupTrigger, settling here changes the mode directly, on every output, not
            // just on Tx routes.
            if (trigger.UseSettled)
            {
                trigMode = T2DifTrigMode.SettledTrigger;
            }
            else
            {
                trigMode = T2DifTrigMode.Polarized;
            }

            switch (trigger.TriggerType)
            {

                case TriggerSource.CW:
                    trigMux = T2DifTrigMux.LineTrig;
                    break;

                case TriggerSource.EXTERNAL:
                    trigMux = T2DifTrigMux.ExtTrig2;
                    SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                    break;

                case TriggerSource.VIDEO:
                    trigMux = T2DifTrigMux.ExtTrig1;
                    SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                    break;

                case TriggerSource.RF_BURST:
                    trigMux = T2DifTrigMux.AnalogIfTrig;
                    invertTrigger = !invertTrigger;
                    SetRFBurstTrigLevel(trigger.TriggerLevel);
                    break;

                case TriggerSource.PERIOD:
                case TriggerSource.FRAME:
                    switch (trigger.FrameSyncMode)
                    {
                        case PeriodTrigSyncSource.EXT0:
                            trigMux = T2DifTrigMux.ExtTrig2;
                            SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.EXT1:
                            trigMux = T2DifTrigMux.ExtTrig1;
                            SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.RFBurstTrig:
                            trigMux = T2DifTrigMux.AnalogIfTrig;
                            invertTrigger = !invertTrigger;
                            SetRFBurstTrigLevel(trigger.TriggerLevel);
                            break;

                        case PeriodTrigSyncSource.CardCageTrig:
                            trigMux = (T2DifTrigMux)GetSharedTrigger(trigger.CurrentCardCageTrigger);
                            break;

                        case PeriodTrigSyncSource.Immediate:
                            // trigMux is Off
                            break;

                        case PeriodTrigSyncSource.Length:
                            break;
                    }
                    break;
                case TriggerSource.ASG:
                    trigMux = T2DifTrigMux.ASGTrig;
                    break;
                case TriggerSource.CARD_CAGE_TRIGGER_1:
                    trigMux = T2DifTrigMux.CardTrig1;
                    break;
                case TriggerSource.CARD_CAGE_TRIGGER_2:
                    trigMux = T2DifTrigMux.CardTrig2;
                    break;
                case TriggerSource.STEPCAL:
                    trigMux = T2DifTrigMux.StepCal;
                    break;
                case TriggerSource.PERIOD_WAITING_RUN:
                    break;
                case TriggerSource.OFF:
                    break;
            }


            // Only the selected output is written. The base mux setter is called directly, so the
            // gate overrides below do not replace the mode written just after.
            switch (difOutSig)
            {
                case DifOutputSignal.SweepTrig:
                    base.SetSweepTrigMux((ushort)trigMux);
                    SetSweepTrigMode((ushort)trigMode);
                    SetSweepTrigInv((byte)(invertTrigger ? 1 : 0));
                    SetSweepTrigQualMux((ushort)0x0);
                    SetSweepTrigQualInv(0x0);
                    break;

                case DifOutputSignal.SweepArm:
                    base.SetSweepArmMux((ushort)trigMux);
                    SetSweepArmMode((ushort)trigMode);
                    SetSweepArmInv((byte)(invertTrigger ? 1 : 0));
                    SetSweepArmQualMux((ushort)0x0);
                    SetSweepArmQualInv(0x0);
                    break;

                case DifOutputSignal.GateTrig:
                    base.SetGateTrigMux((ushort)trigMux);
                    SetGateTrigMode((ushort)trigMode);
                    SetGateTrigInv((byte)(invertTrigger ? 1 : 0));
                    SetGateTrigQualMux((ushort)0x0);
                    SetGateTrigQualInv(0x0);
                    break;

                case DifOutputSignal.GateArm:
                    base.SetGateArmMux((ushort)trigMux);
                    SetGateArmMode((ushort)trigMode);
                    SetGateArmInv((byte)(invertTrigger ? 1 : 0));
                    SetGateArmQualMux((ushort)0x0);
                    SetGateArmQualInv(0x0);
                    break;
            }
        }

        /// <summary>
        /// Writes the gate trigger mode from the mux code: 0x00 gives Off, 0x08 gives
        /// QualifiedSettled, and any other code gives Polarized.
        /// </summary>
        public override void SetGateTrigMux(ushort value)
        {
            base.SetGateTrigMux(value);
            ushort trigMode;

            // Some of the trigger sources need a different mode when the path would otherwise be gating.
            if (value == 0x00)			// Off
                trigMode = (int)T2DifTrigMode.Off;
            else if (value == 0x08)			// Internal sweep trigger
                trigMode = (int)T2DifTrigMode.QualifiedSettled;
            else
                trigMode = (int)T2DifTrigMode.Polarized;

            // Goes through SetGateTrigMode, so the latch is written only when the mode changes.
            SetGateTrigMode(trigMode);
        }

        /// <summary>
        /// Gives the gate arm mode from the mux code by the same rule as the gate trigger.
        /// </summary>
        public override void SetGateArmMux(ushort value)
        {
            base.SetGateArmMux(value);
            ushort trigMode;

            // Some of the trigger sources need a different mode when the path would otherwise be gating.
            if (value == 0x00)			// Off
                trigMode = (int)T2DifTrigMode.Off;
            else if (value == 0x08)			// Internal sweep trigger
                trigMode = (int)T2DifTrigMode.QualifiedSettled;
            else
                trigMode = (int)T2DifTrigMode.Polarized;

            SetGateArmMode(trigMode);
        }

        /// <summary>
        /// Reads the latch first and writes only on change, so repeated setups do not rewrite the
        /// same mode.
        /// </summary>
        public virtual void SetSweepArmMode(ushort value)
        {
            ushort readValue = 0;

            ml_ExtSweepArmMode.Get(ref readValue);
            if (readValue != value)
                ml_ExtSweepArmMode.Set(value);
        }


        public virtual void SetSweepTrigMode(ushort value)
        {
            ushort readValue = 0;

            ml_ExtSweepTrigMode.Get(ref readValue);
            if (readValue != value)
                ml_ExtSweepTrigMode.Set(value);
        }

        public virtual void SetGateArmMode(ushort value)
        {
            ushort readValue = 0;

            ml_ExtGateArmMode.Get(ref readValue);
            if (readValue != value)
                ml_ExtGateArmMode.Set(value);
        }

        public virtual void SetGateTrigMode(ushort value)
        {
            ushort readValue = 0;

            ml_ExtGateTrigMode.Get(ref readValue);
            if (readValue != value)
                ml_ExtGateTrigMode.Set(value);
        }

        /// <summary>
        /// Written on every call with no read-back check; values other than card cage lines 1 and 2
        /// (CCTRIGn, or TRIG_n as the shared trigger manager hands them out) are ignored.
        /// </summary>
        public virtual void SetCardCageTrigEnable(SharedCardCageTrigger scct, bool enable)
        {
            ushort en = (ushort)(enable ? 1 : 0);

            switch (scct)
            {
                case SharedCardCageTrigger.TRIG_1:
                case SharedCardCageTrigger.CCTRIG1:
                    ml_CardCageTrig1Enable.Set(en);
                    break;
                case SharedCardCageTrigger.TRIG_2:
                case SharedCardCageTrigger.CCTRIG2:
                    ml_CardCageTrig2Enable.Set(en);
                    break;
            }
        }

        /// <summary>
        /// Writes only when the value changes; trigger ids other than the two listed are ignored.
        /// </summary>
        public virtual void SetCardCageTrigMux(SharedCardCageTrigger scct, ushort value)
        {
            ushort readValue = 0;

            switch (scct)
            {
                case SharedCardCageTrigger.TRIG_1:
                case SharedCardCageTrigger.CCTRIG1:
                    ml_CardCageTrig1Mux.Get(ref readValue);
                    if (readValue != value)
                        ml_CardCageTrig1Mux.Set(value);
                    break;
                case SharedCardCageTrigger.TRIG_2:
                case SharedCardCageTrigger.CCTRIG2:
                    ml_CardCageTrig2Mux.Get(ref readValue);
                    if (readValue != value)
                        ml_CardCageTrig2Mux.Set(value);
                    break;
            }
        }
        /// <summary>
        /// The latch is read and written as a byte, unlike the ushort mode latches.
        /// </summary>
        public virtual void SetRearPanelTrig2Mux(byte value)
        {
            byte readValue = 0;

            ml_RearPanelTriggerOutput2.Get(ref readValue);
            if (readValue != value)
                ml_RearPanelTriggerOutput2.Set(value);
        }

        /// <summary>
        /// Sets the int swp mux source.
        /// </summary>
        /// <param name="intSweepSource">The int sweep source.</param>
        public override void SetIntSwpMuxSource(SacqTriggerConfig.IntSweepSourceSelect intSweepSource)
        {

            // Does nothing when the latch is missing or unbound, so hardware without this field
            // can skip it.
            if ((ml_IntSweepSourceSelect != null) && (ml_IntSweepSourceSelect.Bound))
            {
                switch (intSweepSource)
                {
                    case SacqTriggerConfig.IntSweepSourceSelect.T2IntSweep:
                        ml_IntSweepSourceSelect.Set(0);
                        break;
                    case SacqTriggerConfig.IntSweepSourceSelect.ExtSync:
                        ml_IntSweepSourceSelect.Set(1);
                        break;
                    case SacqTriggerConfig.IntSweepSourceSelect.IntSync:
                        ml_IntSweepSourceSelect.Set(2);
                        break;
                    // An unlisted source falls back to 0, the same code as T2IntSweep.
                    default:
                        ml_IntSweepSourceSelect.Set(0);
                        break;
                }

            }
        }

        /// <summary>
        /// Set the sync control register
        /// </summary>
        /// <param name="syncRoute">Sync control route enum specifies one or three syncs</param>
        private void SetSyncControl(SyncConfig syncRoute)
        {
            // Set the sync clock source, and sync source
            // The values for both of these registers are copied from the dio
            // code. The fields are probably undocumented.

            // Always supply an external sync signal
            if ((ml_SyncClockSource != null) && (ml_SyncClockSource.Bound))
                if ((ml_SyncSource != null) && (ml_SyncSource.Bound))
                    if ((ml_SyncExtDriveEnable != null) && (ml_SyncExtDriveEnable.Bound))
                        if ((ml_IntSweepOutputMux != null) && (ml_IntSweepOutputMux.Bound))
                            switch (syncRoute)
                            {
                                // LenientSync, OneSync and TwoSyncs all write the same values. Any
                                // other route, or any of the four latches being unbound, leaves
                                // the sync registers unchanged.
                                case SyncConfig.LenientSync:								// T2,ss,ss
                                case SyncConfig.OneSync:		// T2,ss,ss
                                    {
                                        ml_SyncClockSource.Set(1);
                                        ml_SyncSource.Set(1);
                                        ml_SyncExtDriveEnable.Set(1);
                                        ml_IntSweepOutputMux.Set(2);
                                        break;
                                    }
                                case SyncConfig.TwoSyncs:
                                    {
                                        ml_SyncClockSource.Set(1);
                                        ml_SyncSource.Set(1);
                                        ml_SyncExtDriveEnable.Set(1);
                                        ml_IntSweepOutputMux.Set(2);
                                        break;
                                    }
                            }
        }

    }
}
