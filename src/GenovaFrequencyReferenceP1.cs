/*
 * Wraps one frequency-reference board variant on top of GenovaFrequencyReference: it reads
 * lock-detect voltages through the diagnostic mux and maps the counter and gate clock-source
 * settings between the base-class enums and the hardware register codes. Init runs base.Init, then
 * SetupInterruptRegister, which reads the detected reference and the power-up lock bits, publishes
 * them through bh and arms the interrupt for the opposite edge of each signal. HandleSRQ then
 * keeps those published states current: on each service request it updates the reference source
 * and lock statuses and re-arms the opposite edge again. CurrentReference, InterruptEnableMask,
 * InterruptClear and InterruptRegister are the state these two methods share.
 */
using Agilent.Physics;
using Agilent.SAPhysics;


namespace HADS
{
    public class GenovaFrequencyReferenceP1 : GenovaFrequencyReference
    {
        #region Enums

        /// <summary>
        /// Bit flags of the interrupt and status registers, mostly in pairs such as
        /// detected/not-detected and locked/unlocked. The composites are ORs of them:
        /// ExtRefNotDetected is 0x04|0x10 = 0x14, ExtRefDetection is 0x1E, RefUnlockedStatus is
        /// 0x1000|0x40000 = 0x41000 and RefLockedStatus is 0x800|0x20000 = 0x20800.
        /// </summary>
        private enum StatusBits
        {
            ExtRFRefDetected            = 0x00000002,
            ExtRFRefNotDetected         = 0x00000004,
            ExtPPSRefDetected           = 0x00000008,
            ExtPPSRefNotDetected        = 0x00000010,
            ExtRefNotDetected = ExtRFRefNotDetected | ExtPPSRefNotDetected,
            ExtRefDetection = ExtRFRefDetected | ExtPPSRefDetected | ExtRFRefNotDetected | ExtPPSRefNotDetected,

            DROFrequencyHigh            = 0x00004000,
            DROFrequencyLow             = 0x00002000,

            InternalTimebaseUnlocked    = 0x00000100,
            InternalTimebaseLocked      = 0x00000080,

            VCXOUnlocked                = 0x00001000,
            VCXOLocked                  = 0x00000800,
            SecondLOUnlocked            = 0x00040000,
            SecondLOLocked              = 0x00020000,

            RefUnlockedStatus           = VCXOUnlocked | SecondLOUnlocked,
            RefLockedStatus             = VCXOLocked | SecondLOLocked,
            LockStatus                  = RefUnlockedStatus | RefLockedStatus,
            
        }
        /// <summary>
        /// AND masks that remove one pair of edge bits from InterruptEnableMask. For example
        /// ClearVCXOInterrupt is 0x00FFFFFF &amp; ~0x1800 = 0x00FFE7FF. Because the masks start
        /// from 0x00FFFFFF, AND-ing with one also clears bits 24 to 31 of the mask.
        /// </summary>
        private enum DisableInterruptEnums
        {
            ClearVCXOInterrupt = 0x00FFFFFF & ~((int)StatusBits.VCXOUnlocked | (int)StatusBits.VCXOLocked),
            ClearSecondLOInterrupt = 0x00FFFFFF & ~((int)StatusBits.SecondLOUnlocked | (int)StatusBits.SecondLOLocked),
            ClearExtRFDetectedInterrupt = 0x00FFFFFF & ~((int)StatusBits.ExtRFRefDetected | (int)StatusBits.ExtRFRefNotDetected),
        }
        /// <summary>
        /// Hardware codes written to and read from RefGeneralCounterClockSource. The property below
        /// translates them to and from GenovaFrequencyReference.CounterClockSource. There is no PPS
        /// code here, unlike the gate source enum.
        /// </summary>
        private enum CounterClockSourceControl
        {
            Default = 0x0000,
            System100MHzReferenceClock = 0x0001,
            Internal10MHzTimebase = 0x0010,
            ExternalReference = 0x0011,
            PhaseDet4800MHzOutput = 0x0100,
        }
        /// <summary>
        /// Hardware codes for RefGeneralCounterGateClockSource. This adds ExternalPPSReference
        /// (0x0101) to the counter clock codes and names the RF entry ExternalRFReference.
        /// </summary>
        private enum GateClockSourceControl
        {
            Default = 0x0000,
            System100MHzRefClock = 0x0001,
            Internal10MHzTimebase = 0x0010,
            ExternalRFReference = 0x0011,
            PhaseDet4800MHzOutput = 0x0100,
            ExternalPPSReference = 0x0101,
        }

        #endregion Enums
       
        #region Constants

        /// <summary>
        /// Passed as the scalingValue argument of ReadDiagADC by all three detector-voltage
        /// properties, so every lock-detect reading is scaled by 0.3175.
        /// </summary>
        public const double TimebaseDetectorVoltageScaling = 0.3175;
        /// <summary>
        /// Diagnostic mux selections passed to ReadDiagADC to choose which detector node the ADC
        /// reads: 4 for the 100 MHz detector, 1 for the internal timebase detector and 0 for the
        /// external one.
        /// </summary>
        public const int DiagMux100MHZVoltageLatchValue = 4;
        public const int DiagMuxInternalTimebaseVoltageLatchValue = 1;
        public const int DiagMuxExternalTimebaseVoltageLatchValue = 0;

        #endregion Constants

        #region Diagnostics / Voltages

        /// <summary>
        /// Returns the value (in volts) of the internal Timebase LOCK DETECT Voltage
        /// </summary>
        [AnalogDebugTestpoint("RefInternalTimebaseDetVolts")]
        public virtual double InternalTimebaseDetVoltage { get { return ReadDiagADC(DiagMuxInternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling); } }

        /// <summary>
        /// Returns the value (in volts) of the external Timebase LOCK DETECT Voltage
        /// </summary>
        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage { get { return ReadDiagADC(DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling); } }

        /// <summary>
        /// Returns the value (in volts) of the 100MHz LOCK DETECT Voltage
        /// </summary>
        [AnalogDebugTestpoint("Ref100MHZDetVolts")]
        public virtual double Ref100MHZDetVoltage { get { return ReadDiagADC(DiagMux100MHZVoltageLatchValue, TimebaseDetectorVoltageScaling); } }

        #endregion Diagnostics / Voltages

        #region Public Properties / Member Variables

        /// <summary>
        /// Converts by plain casts in both directions. The setter truncates the enum to a byte, so
        /// only gate-length values that fit in 0 to 255 round-trip unchanged.
        /// </summary>
        public override CounterGateLength RefGeneralPurposeCounterGateLength
        {
            get
            {
                return (GenovaFrequencyReference.CounterGateLength)RefGeneralCounterGateLength.Value;
            }
            set
            {
                RefGeneralCounterGateLength.Set((byte)value);
            }
        }
        /// <summary>
        /// Returns the value of the Reference Counter Clock Source
        /// </summary>
        public override GenovaFrequencyReference.CounterClockSource RefGeneralPurposeCounterClockSource
        {
            // Reads the raw hardware code and maps it to the base-class enum. Any code not listed
            // falls to Default. For example, a raw value of 0x0101, which is valid only for the
            // gate source, reads back here as Default.
            get
            {
                GenovaFrequencyReference.CounterClockSource currentVal = GenovaFrequencyReference.CounterClockSource.Default;
                CounterClockSourceControl TmpVal = (CounterClockSourceControl)RefGeneralCounterClockSource.Value;

                switch (TmpVal)
                {
                    case CounterClockSourceControl.Default:
                        currentVal = GenovaFrequencyReference.CounterClockSource.Default;
                        break;
                    case CounterClockSourceControl.ExternalReference:
                        currentVal = GenovaFrequencyReference.CounterClockSource.ExternalReference;
                        break;
                    case CounterClockSourceControl.Internal10MHzTimebase:
                        currentVal = GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase;
                        break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:
                        currentVal = GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput;
                        break;
                    case CounterClockSourceControl.System100MHzReferenceClock:
                        currentVal = GenovaFrequencyReference.CounterClockSource.System100MHzRefClock;
                        break;
                    default:
                        break;
                }
                return currentVal;
            }
            set
            {
                // A value with no matching case writes nothing to the hardware, and the previous
                // setting stays in place.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterClockSource.Default:
                        RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.Default);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.ExternalReference:
                        RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.ExternalReference);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase:
                        RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.Internal10MHzTimebase);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput:
                        RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case GenovaFrequencyReference.CounterClockSource.System100MHzRefClock:
                        RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.System100MHzReferenceClock);
                        break;
                }
            }
        }
        public override GenovaFrequencyReference.CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            // Mirrors the counter clock source getter. An unrecognized raw code returns Default.
            get
            {
                GenovaFrequencyReference.CounterGateClockSource ClockSource = GenovaFrequencyReference.CounterGateClockSource.Default;
                GateClockSourceControl hwControlVal = (GateClockSourceControl)RefGeneralCounterGateClockSource.Value;
                switch (hwControlVal)
                {
                    case GateClockSourceControl.Default:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.Default;
                        break;
                    case GateClockSourceControl.ExternalPPSReference:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference;
                        break;
                    case GateClockSourceControl.ExternalRFReference:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference;
                        break;
                    case GateClockSourceControl.Internal10MHzTimebase:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase;
                        break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput;
                        break;
                    case GateClockSourceControl.System100MHzRefClock:
                        ClockSource = GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock;
                        break;
                    default:
                        break;
                }
                return ClockSource;
            }
            set
            {
                // As with the counter clock source, a value outside the six listed cases leaves
                // the hardware setting unchanged.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterGateClockSource.Default:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.Default);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.ExternalPPSReference);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.ExternalRFReference);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.Internal10MHzTimebase);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock:
                        RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.System100MHzRefClock);
                        break;
                }
            }
        }

        /// <summary>
        /// The Bitness of the Internal Timebase DAC
        /// </summary>
        public override int RefTimebaseDACBitness
        {
            get
            {
                // Fixed at 14 bits for this board, so DAC codes span 0 to 16383. The backing field
                // is overwritten on every read.
                m_RefTimebaseDACBitness = 14;
                return (m_RefTimebaseDACBitness);
            }
        }

        /// <summary>
        /// Whether the Reference PLL loop filter bandwidth for the selected external reference is configurable.
        /// </summary>
        public override bool IsExtRefLockBWPathWideAvailable
        {
            get
            {
                // Always false for this board, and the field is reset on each read.
                m_IsExtRefLockBWPathWideAvailable = false;
                return (m_IsExtRefLockBWPathWideAvailable);
            }
        }
        /// <summary>
        /// Only stores and returns the field. Nothing is written to hardware here, so any effect of
        /// the setting depends on code that reads m_Ref100MHZPLLAmpMode.
        /// </summary>
        public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get { return (m_Ref100MHZPLLAmpMode); }
            set
            {
                m_Ref100MHZPLLAmpMode = value;
            }
        }

        #endregion Public Properties / Member Variables

        public GenovaFrequencyReferenceP1()
        {
            // Allocates eight tuning-curve coefficients, all starting at zero.
            m_TuningCurveCoefficients = new double[8];
        }

        public override void Init()
        {
            // The base initialization runs first. SetupInterruptRegister then reads the hardware
            // state that base.Init is expected to have prepared.
            base.Init();

            // Both external count limits are zeroed on every Init.
            ExtCountLowLimit = 0.0;
            ExtCountHighLimit = 0.0;

            SetupInterruptRegister();

            m_sync = false;
        }
        /// <summary>
        /// Arms each interrupt for the transition away from the current state. For example, if the
        /// VCXO reads unlocked at power-up, only VCXOLocked is enabled, so the next interrupt
        /// reports the lock. The same applies to external reference detection: with no reference,
        /// ExtRFRefDetected is enabled. When the detected source is ExternalPPS, neither reference
        /// branch runs, so the source is not published and no reference-detect interrupt is
        /// enabled.
        /// </summary>
        public override void SetupInterruptRegister()
        {
            uint InterruptRegisterLocal = 0;
            uint InterruptEnableLocal = 0;

            CurrentReference = DetectedReference;

            // Interrupts are cleared before the reference checks and again after them. The
            // InterruptRegister read that follows therefore reflects the power-up state after the
            // clear.
            InterruptClear = 0;

            if (CurrentReference == DetectedRefSource.None)
            {
                bh.SetFreqRefSource(Agilent.Physics.FrequencyReferenceType.INTERNAL);
                InterruptEnableLocal |= ((uint)StatusBits.ExtRFRefDetected);
            }
            else if (CurrentReference == DetectedRefSource.ExternalRF)
            {
                bh.SetFreqRefSource(Agilent.Physics.FrequencyReferenceType.EXTERNAL_RF);
                InterruptEnableLocal |= ((uint)StatusBits.ExtRFRefNotDetected);
            }

            // write a 0 to clear Interrupts
            InterruptClear = 0;

            // If power up state shows Unlock
            InterruptRegisterLocal = InterruptRegister;
            // Either unlocked bit makes the overall status Unlocked. If neither unlocked bit is
            // set, Locked is published even when no locked bit is set.
            if ((InterruptRegisterLocal & (uint)StatusBits.RefUnlockedStatus) != 0)
            {
                // update the global
                bh.SetFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.Unlocked);
            }
            else
            {
                // update the global
                bh.SetFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.Locked);
            }

            // Vcxo power up lock state
            if ((InterruptRegisterLocal & (uint)StatusBits.VCXOUnlocked) != 0)
            {
                // update the global
                bh.Set100MHzFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.VCXO100MHzUnlocked);
                // Opposite-edge arming: an unlocked VCXO waits for VCXOLocked. If neither VCXO bit
                // is set, no VCXO interrupt is enabled and no VCXO status is published.
                InterruptEnableLocal |= ((uint)StatusBits.VCXOLocked);
            }
            else
                if ((InterruptRegisterLocal & (uint)StatusBits.VCXOLocked) != 0)
                {
                    // update the global
                    bh.Set100MHzFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.VCXO100MHzLocked);
                    InterruptEnableLocal |= ((uint)StatusBits.VCXOUnlocked);
                }

            // SecondLO power up lock state
            if ((InterruptRegisterLocal & (uint)StatusBits.SecondLOUnlocked) != 0)
            {
                // update the global
                bh.Set4800MHzSecondLOLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.SecondLO4800MHzUnlocked);
                // The same pattern as the VCXO, applied to the 4800 MHz second LO lock bits.
                InterruptEnableLocal |= ((uint)StatusBits.SecondLOLocked);
            }
            else
                if ((InterruptRegisterLocal & (uint)StatusBits.SecondLOLocked) != 0)
                {
                    // update the global
                    bh.Set4800MHzSecondLOLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.SecondLO4800MHzLocked);
                    InterruptEnableLocal |= ((uint)StatusBits.SecondLOUnlocked);
                }

            // ORed into the existing mask, so bits enabled earlier stay enabled. Only HandleSRQ
            // removes them, using the DisableInterruptEnums masks.
            InterruptEnableMask |= InterruptEnableLocal;
        }

        /// <summary>
        /// Acts only when bit 0 (the frequency reference request) is set; otherwise the call does
        /// nothing. The SRQ enable latch is cleared first, and the status is then filtered by
        /// m_SRQnMask so that only enabled sources are processed.
        /// </summary>
        protected override void HandleSRQ(uint SRQstatus)
        {
            // Frequency reference SRQ bit
            if ((SRQstatus & 0x00000001) != 0)
            {
                SRQ_EnableLatch.Set(0);

                // Apply SRQ inner mask
                SRQstatus &= (uint)m_SRQnMask;

                // Any of the four detect and not-detect bits triggers a fresh read of
                // DetectedReference. Work is done only when that reading differs from
                // CurrentReference.
                if ((SRQstatus & (uint)StatusBits.ExtRefDetection) != 0)
                {
                    // Get SRQ Ref State
                    DetectedRefSource IncomingReference = DetectedReference;

                    // Compare to Previous Ref
                    if (IncomingReference != CurrentReference)
                    {
                        // Each case switches the source only if the status bit confirms the
                        // transition. It then swaps the armed interrupt: the detect pair is
                        // cleared and the opposite edge is enabled.
                        switch (IncomingReference)
                        {
                            case DetectedRefSource.None:
                                // Passes if either not-detected bit is present, the RF one or the
                                // PPS one.
                                if (((uint)StatusBits.ExtRefNotDetected & SRQstatus) != 0)
                                {
                                    // Disable previous state interrupts
                                    InterruptEnableMask &= (uint)DisableInterruptEnums.ClearExtRFDetectedInterrupt;

                                    bh.SetFreqRefSource(Agilent.Physics.FrequencyReferenceType.INTERNAL);

                                    // Enable new state interrupt
                                    InterruptEnableMask |= (uint)StatusBits.ExtRFRefDetected;
                                }
                                break;

                            case DetectedRefSource.ExternalRF:
                                // The check is true only when the ExtRFRefDetected bit is set in
                                // the status.
                                if ((uint)StatusBits.ExtRFRefDetected == ((uint)StatusBits.ExtRFRefDetected & SRQstatus))
                                {
                                    InterruptEnableMask &= (uint)DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                                    bh.SetFreqRefSource(Agilent.Physics.FrequencyReferenceType.EXTERNAL_RF);
                                    InterruptEnableMask |= (uint)StatusBits.ExtRFRefNotDetected;
                                }
                                break;
                        }

                        // CurrentReference is updated whenever the reading changed. This includes
                        // ExternalPPS, which has no case, and cases whose bit check failed, where
                        // no source was published.
                        CurrentReference = IncomingReference;
                    }
                }

                // Handle lock bits
                if ((SRQstatus & ((uint)StatusBits.VCXOLocked | (uint)StatusBits.SecondLOLocked | (uint)StatusBits.VCXOUnlocked | (uint)StatusBits.SecondLOUnlocked)) != 0)
                {
                    // states are changing
                    if ((SRQstatus & (uint)StatusBits.RefUnlockedStatus) != 0)
                    {
                        // This branch is taken when any unlocked bit is present. Locked bits that
                        // arrive in the same status are then ignored for this request.
                        if ((SRQstatus & (uint)StatusBits.VCXOUnlocked) != 0)
                        {
                            bh.Set100MHzFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.VCXO100MHzUnlocked);
                            InterruptEnableMask &= (uint)DisableInterruptEnums.ClearVCXOInterrupt;
                            InterruptEnableMask |= (uint)StatusBits.VCXOLocked;
                        }
                        if ((SRQstatus & (uint)StatusBits.SecondLOUnlocked) != 0)
                        {
                            bh.Set4800MHzSecondLOLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.SecondLO4800MHzUnlocked);
                            InterruptEnableMask &= (uint)DisableInterruptEnums.ClearSecondLOInterrupt;
                            InterruptEnableMask |= (uint)StatusBits.SecondLOLocked;
                        }
                        // The overall status becomes Unlocked as soon as either loop reports
                        // unlock.
                        bh.SetFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.Unlocked);
                    }
                    else
                    {
                        // Each reported lock is published, and the opposite, unlocked edge is
                        // armed for that loop.
                        if ((SRQstatus & (uint)StatusBits.VCXOLocked) != 0)
                        {
                            bh.Set100MHzFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.VCXO100MHzLocked);
                            InterruptEnableMask &= (uint)DisableInterruptEnums.ClearVCXOInterrupt;
                            InterruptEnableMask |= (uint)StatusBits.VCXOUnlocked;
                        }
                        if ((SRQstatus & (uint)StatusBits.SecondLOLocked) != 0)
                        {
                            bh.Set4800MHzSecondLOLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.SecondLO4800MHzLocked);
                            InterruptEnableMask &= (uint)DisableInterruptEnums.ClearSecondLOInterrupt;
                            InterruptEnableMask |= (uint)StatusBits.SecondLOUnlocked;
                        }

                        // write a 0 to clear Interrupts
                        InterruptClear = 0;

                        // The overall status is decided from the live register after the clear,
                        // not from the SRQ status. Locked is published only when both the SecondLO
                        // and VCXO locked bits are set. For example, if only VCXOLocked arrived
                        // while the second LO is still unlocked, the result is Unlocked.
                        if ((InterruptRegister & (uint)StatusBits.SecondLOLocked) != 0 && (InterruptRegister & (uint)StatusBits.VCXOLocked) != 0)
                        {
                            bh.SetFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.Locked);
                        }
                        else
                        {
                            bh.SetFreqRefLockStatus(Agilent.Physics.FrequencyReferenceLockStatus.Unlocked);
                        }
                    }
                }
            }
        }

        #region Detectors
        /// <summary>
        /// Reads the real-time status latch on every access. The RF bit takes priority over the PPS
        /// bit: a status of 0x0A, with both bits set, yields ExternalRF. With neither bit set, the
        /// result is None.
        /// </summary>
        private DetectedRefSource DetectedReference
        {
            get
            {
                DetectedRefSource ret;

                uint statusReg = 0;
                RealTimeStatusLatch.Get(ref statusReg);
                if ((statusReg & (uint)StatusBits.ExtRFRefDetected) != 0)
                {
                    ret = DetectedRefSource.ExternalRF;
                }
                else if ((statusReg & (uint)StatusBits.ExtPPSRefDetected) != 0)
                {
                    ret = DetectedRefSource.ExternalPPS;
                }
                else
                {
                    ret = DetectedRefSource.None;
                }

                return ret;
            }
        }
        #endregion  // Detectors
    }
}
