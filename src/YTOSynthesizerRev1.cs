/*
 * Drives a two-loop swept local oscillator board: a main loop whose pretune DAC follows a
 * slope/offset calibration, and an offset loop with its own VCO, PLL counters and an SRD bias DAC.
 * Tuning to one frequency and programming a full sweep share one path: build or flatten LO
 * segments, insert transition segments between them, adjust per-segment dependencies, then pack
 * each segment into loop/segment control words, write those words to segment RAM and wait for
 * lock. Calibration-file change handlers fill private fields that later programming reads, so
 * calibration must arrive before sweeps rely on it. Alignment helpers step the SRD bias DAC and
 * read offset-loop IF power through a mutex-guarded analog mux, and EEPROM helpers pack
 * calibration rows into checksummed byte records.
 */
using System;
using System.Net;
using System.Data;
using System.Text;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics.Devices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Implements the base synthesizer overrides against this board's latch set; private fields set
    /// by calibration handlers persist between calls and feed every later segment programming pass.
    /// </summary>
    public class YTOSynthesizerRev1 : YTOSynthesizer
    {


    #region Enums & Latches

        /// <summary>
        /// Bit masks shared by the interrupt status, enable and clear registers; bit 0 (SRQEnable)
        /// is handled separately, because InterruptEnableMask and InterruptClear strip it from
        /// whatever mask a caller passes.
        /// </summary>
        public class LOInterrupts
        {
            public const int SRQEnable = 0x01;
            public const int OffsetPDStatusOK = 0x02;
            public const int LockErrorTrue = 0x04;
            public const int MLCycleSlipTrue = 0x08;
            public const int LOReadyTrue = 0x10;
            public const int MainPDStatusOK = 0x20;
            public const int FailToLockErrorTrue = 0x40;
            public const int OLCycleSlipTrue = 0x80;
            public const int DCM50MHzPSError = 0x100;
            public const int DCM10MHzX5Error = 0x200;
            public const int RelockTrue = 0x400;
            public const int Error100MHz = 0x800;
            public const int FailToLockRelockTrue = 0x1000;
        };

        /// <summary>
        /// Mixed bag of named integers used only through explicit casts to int, uint, ushort or
        /// byte; many names share a numeric value (SSM_Enabled, MainPretuneDacCtrlFracN and
        /// NonGateMode are all 0), so never map an integer back to a member name, and
        /// VCOAutoTuneEnabled (1) doubles as a generic "set this bit" value throughout.
        /// </summary>
        protected enum LOControlValues
        {
            SSM_Enabled = 0,
            SSM_Reset = 1,
            SuccessfulLockCount = 2,
            MainPretuneDacCtrlFracN = 0,
            MainPretuneDacCtrlOffset = 1,

            SSM_State_Delay = 10,

            LOGateMode = 1,
            NonGateMode = 0,

            PrestoRst = 1,
            PrestoRun = 0,

            MaxDCMWaitSec = 1,

            /// <summary>
            /// PretuneDACTableCount sizes the two settling arrays indexed by the four loop modes
            /// plus the alignment entry (index 4); LoadTimerTableCount sizes m_LoadTimerArray, and
            /// LoadTimerIndex divides it by 6 and by 2 to get its offsets of 4 and 12.
            /// </summary>
            PretuneDACTableCount = 5,
            LoadTimerTableCount = 24,


            PretuneDACTableSLNIndex = 0,
            PretuneDACTableSLWIndex = 1,
            PretuneDACTableDLNIndex = 2,
            PretuneDACTableDLWIndex = 3,
            PretuneDACTableAlignIndex = 4,

            GatedLODelayCompDacLimitIndex = 0,
            DelayCompScaleIndex = 1,

            SrdBiasDacCenterIndex = 1,
            DumpLoUnlockStateIndex = 2,
            Switch4800MHzRefIndex = 4,
            EnableNoiseFilterIndex = 5,
            EnableIntSwpDcIndex = 6,
            EngageIntSwpDcEnableIndex=7,
            EnablePhaseAccumulatorPresetIndex = 8,

            /// <summary>
            /// Init spins until these status bits read zero after pulsing the DCM and
            /// reference-divider resets.
            /// </summary>
            DCMLockBitsMask = 0x300,

            MaxOLIFPwrStableWait = 5,

            /// <summary>
            /// WaitForLock ORs LOLocked (bit 17) with this mask and, in dual loop,
            /// OffsetLoopLockMask, then demands that the masked status equal exactly LOLocked: bit
            /// 17 must be set and bit 3 (plus bits 1, 4 and 5 in dual loop) must be clear.
            /// </summary>
            MainLoopLockMask = 0x20008,

            /// <summary>
            /// OffsetLoopLockStatus masks status with this; a result of zero (OffsetLoopLocked)
            /// means none of the offset-loop error bits are set.
            /// </summary>
            OffsetLoopLockMask = 0x32,
            OffsetLoopLocked = 0,

            LOLocked = 0x20000,

            /// <summary>
            /// InitializeFullSweep checks this status bit and, while it reads zero, retunes near
            /// the top of band 0 to get it set before programming.
            /// </summary>
            NFDividerStatus = 0x10000, // Bit 16 


            /// <summary>
            /// Held in MHz and multiplied by 1e6 where used, so the pretune point in
            /// InitializeFullSweep is 200 MHz below band 0's stop frequency.
            /// </summary>
            BandEdgeOffset = 200,

            SegmentModeSwept = 0,
            SegmentModeStepped = 1,
            SegmentModeZeroSpan = 3,

            SyncModeAuto = 0,
            SyncModeSync = 1,
            SyncModeDitherReset = 2,
            SyncModeIntSwp = 3,

            Dac8BitDefault = 128,

            MainLoopGainSLN = 57,
            MainLoopGainSLW = 51,
            MainLoopGainDLN = 187,
            MainLoopGainDLW = 253,


            OffsetLoopGain4500 = 8,
            OffsetLoopGain5000 = 14,
            OffsetLoopGain7000 = 13,
            OffsetLoopGainAbove = 12,
            OffsetLoopGainInit = 11,

            OLGainPLLIntShort = 0,

            MLIFFilterOff = 0,
            MLIFFilterMask = 3,

            /// <summary>
            /// The segment word's 3-bit RefSelect field is written as this base minus the segment's
            /// RefSelect; for example a segment RefSelect of 2 writes 7.
            /// </summary>
            RefSelectDivideBase = 9,

            LoopCtrlSingle =0,
            LoopCtrlDouble = 1,

            /// <summary>
            /// Reference phase shift counts run 0..159; Init writes 255 to turn the phase shifter
            /// off.
            /// </summary>
            MinRefPhaseShiftCtrl = 0,
            MaxRefPhaseShiftCtrl = 159,
            DisableRefPhaseShiftCtrl = 255,

            SrdBiasDacMid = 128,
            SrdBiasDacMax = 255,
            SrdBiasDacMin = 0,

            UnlockTimerIndex = 1,

            SLNCycleSlipTimerIndex = 2,
            SLWCycleSlipTimerIndex = 3,
            DLNCycleSlipTimerIndex = 4,
            DLWCycleSlipTimerIndex = 5,

            /// <summary>
            /// Ceiling for the unlock and cycle-slip timer counts computed in
            /// YTOLOUnlockTimersRowChanged; equals 2^24 - 1.
            /// </summary>
            Max24BitValue = (int)0xffffff,

            /// <summary>
            /// MLPreTuneSlopeDiv divides bus-frequency times slope in ZeroMLIntegratorVoltage;
            /// MLPreTuneDACMax and MLPreTuneDACMid bound the 14-bit main-loop pretune word, and any
            /// computed word outside 0..16383 falls back to mid scale 8192.
            /// </summary>
            MLPreTuneSlopeDiv = 4096,
            MLPreTuneDACMax = 16383,
            MLPreTuneDACMid = 8192,
            /// <summary>
            /// DeltaOffset multiplies integrator error volts by the jump factor (50) when the error
            /// exceeds 10 V and by the step factor (10) otherwise; MLPreTuneLoopMax caps
            /// ZeroMLIntegratorVoltage at 200 adjustments.
            /// </summary>
            MLPreTuneVoltJumpFactr = 50,
            MLPreTuneVoltStepFactr = 10,
            MLPreTuneJumpStepThrehold = 10,
            MLPreTuneLoopMax = 200,

            /// <summary>
            /// Divisor applied in ComputeMLPretuneDACVal after scaling LO frequency by the
            /// single-loop reference frequency and the pretune slope.
            /// </summary>
            DLMLPreTuneSlopeScale = 64,

            PretuneLPFNarrow = 1,
            PretuneLPFWide = 2,

            /// <summary>
            /// 12-bit range shared by the delay-compensation DAC and the VCO pretune word: results
            /// are clamped to 0..4095, and 2048 is the zero-volt mid point.
            /// </summary>
            DelayCompDacRes = 4096,
            DelayCompDacMid = 2048,

            OffsetLoopAttenInit = 15,
            OffsetLoopFilterBandInit = 7,

            VCOAutoDuneDisabled = 0,
            VCOAutoTuneEnabled = 1,

            OL_IF1_LPF_1_4GHz = 1,
            OL_IF1_LPF_3_8GHz = 0,

            /// <summary>
            /// 16-bit load-timer ceiling; VCOwait in accuracy mode divides it by the load-timer
            /// clock, giving about 65.5 ms at 1 MHz or 1.31 ms at 50 MHz.
            /// </summary>
            MaxLoadTimerValue = 65535,
            PLLACountInit = 8,
            PLLBCountInit = 22,
            PLLRefCountInit = 96,
            PLLFunctionInit = 4194338,

            /// <summary>
            /// Firmware revision thresholds compared with FPGAVersion: AutoLockStatusVersion and
            /// StopFreqHoldWorksP1Version gate Init, the P1/P2 pairs split revisions into ranges
            /// below and at or above FirstP2Version with separate cutoffs, and the rest gate the
            /// load-timer clock, INT_SWP_DC and the phase-accumulator preset.
            /// </summary>
            AutoLockStatusVersion = 23,
            LockTimerOldClockVersion = 30,
            LockTimerNewClockVersion = 576,
            FirstP2Version = 293,
            RemappedPrestoResetP1Version = 40,
            RemappedPrestoResetP2Version = 296,
            StopFreqHoldWorksP1Version = 45,
            StopFreqHoldWorksP2Version = 301,
            IntSwpDcIsolatesFracN = 308,
            PrestoPhasePresetVersion = 568,
            /// <summary>
            /// Bit masks over the LOControl layout: InitMask keeps bits 7-8 and 12-14; SetupMask
            /// covers bits 3, 4, 5, 11 and 16 that ProgramLOController clears before reprogramming;
            /// EnableSSM tests bits 0-3, 9, 11, 15 and 17 and wants only 9 and 17 set.
            /// </summary>
            LOControlInitMask = 0x00007180,   // NoiseEnable, AnalogMUX
            LOControlSetupMask = 0x00010838,  // INT_SWP_DCEnable, INT_SWP_DC, VCOAutoPretuneEnable, DelayDACControlSelect, ML_AutoLockEnable
            LOControlSSMEnableTestMask = 0x0002860F, // SSMMode, MLPLLShort, MainCoilPrechargeDC, INT_SWP_DCEnable, RefDividerSyncReset, DelayDACControlSelect, PrestoReset, DCM_Enable
            LOControlSSMEnableSetMask = 0x00020200,  // RefDividerSyncReset, DCM_Enable

            /// <summary>
            /// VCOx2Atten starts from 30 and subtracts a frequency-proportional amount, clamping
            /// the result to 0..15 before inverting it.
            /// </summary>
            VCOx2AttenPoint = 30,
            VCOx2AttenMax = 15,
            VCOx2AttenMin = 0,


        };

        /// <summary>
        /// One-hot strobe codes written to StrobeLatch; ProgramLOController writes
        /// Strobe_SCL_SCD_Latch and then Strobe_SCL_RAM_Write for each segment, and
        /// Strobe_Start_Counter always follows a zero written to StartCountLatch.
        /// </summary>
        public enum StrobeValues
        {
            Strobe_SCL_RAM_Write = 0x01,
            Strobe_SCL_RAM_Read = 0x02,
            Strobe_SCL_SCD_Latch = 0x04,
            Strobe_Start_Counter = 0x08,
                        
        };

        /// <summary>
        /// Calibration-file row indices for each EEPROM record; the numbers repeat across groups
        /// because each group indexes a different file, while the four file numbers select the
        /// record in ReadCalFile and WriteCalFile.
        /// </summary>
        protected class EepromCalDataEnum
        {
            public const int MLPTDacSlopeIndex = 1;
            public const int MLPTDacOffsetIndex = 2;
            public const int MLPTDacSenseIndex = 3;
            public const int MLPTDacCoeffaIndex = 4;
            public const int MLPTDacCoeffbIndex = 5;
            public const int MLPTDacCoeffcIndex = 6;

            public const int OLPTDacCoeffaIndex = 1;
            public const int OLPTDacCoeffbIndex = 2;
            public const int OLPTDacCoeffcIndex = 3;
            public const int OLPTDacVCOfreq1Index = 4;
            public const int OLPTDacVCOfreq2Index = 5;
            public const int OLPTDacVCOfreq3Index = 6;

            public const int SRDBiasDacCoeffaIndex = 1;
            public const int SRDBiasDacCoeffbIndex = 2;
            public const int SRDBiasDacCoeffcIndex = 3;
            public const int SRDBiasDacPitIndex = 4;
            public const int SRDBiasDacCenterIndex = 5;
            public const int SRDBiasDacTempIndex = 6;
            public const int SRDBiasDacFreqCenterIndex = 7;
            public const int SRDBiasDacFreq1Index = 8;
            public const int SRDBiasDacFreq2Index = 9;
            public const int SRDBiasDacFreq3Index = 10;
            public const int SRDBiasDacFreqPitIndex = 11;

            public const int SRDBiasDacAdjTempIndex = 1;
            public const int SRDBiasDacAdjDacValIndex = 2;
            public const int SRDBiasDacAdjDacIncIndex = 3;
            public const int SRDBiasDacAdjTuneFreqIndex = 4;

            public const int FaultDetectiveFileNum = 741;
            public const int PretuneDACDefaults = 747;
            public const int VCOPretuneDACDefaults = 749;
            public const int SRDBiasDACDefaults = 755;
        }

        /// <summary>
        /// The ADC full scale is 4096 counts over ADCRefVoltage; ErrRtrn is the reading
        /// AnalogMuxAdcReading returns when its latch access throws.
        /// </summary>
        enum ADCValues
        {
            ADCCountRange = 4096,
            ErrRtrn = 32767
        }

        /// <summary>
        /// Channel numbers written to ControlAnalogMUXChannel before AnalogMUXInputToAdc is read;
        /// all eight share that one ADC latch.
        /// </summary>
        enum AnalogMUXChannel
        {
            OffsetLoopIFPower = 0,
            OffsetLoopIntVoltage = 1,
            OffsetLoopPretuneVoltage = 2,
            OffsetLoopPFDVoltage = 3,
            Sampler2NegativeDetector = 4,
            Sampler2PositiveDetector = 5,
            Sampler1NegativeDetector = 6,
            Sampler1PositiveDetector = 7
        }

        /// <summary>
        /// Field-by-field mirror of ControlLatch; callers read the latch into LatchValue, change
        /// single fields and write LatchValue back, so bits they do not touch keep their hardware
        /// state.
        /// </summary>
        private class LOControl
        {
            public byte SSMMode;
            public byte MLPLLShort;
            public byte MainCoilPrechargeDC;
            public byte INT_SWP_DCEnable;
            public byte INT_SWP_DC;
            public byte VCOAutoPretuneEnable;
            public byte ForcedLORdy;
            public byte NoiseEnable;
            public byte RefDividerSyncReset;
            public byte SyncAssertDC;
            public byte DelayDACControlSelect;
            public byte AnalogMUX;
            public byte PrestoReset;
            public byte ML_AutoLockEnable;
            public byte DCM_Enable;
            public byte SCLBypassEnable;

            public UInt32 LatchValue
            {
                get
                {
                    // Packs each field into its bit position after masking it to width:
                    // NoiseEnable takes bits 7-8, AnalogMUX bits 12-14 and every other field one
                    // bit, up to SCLBypassEnable at bit 18; oversized field values silently lose
                    // their high bits.
                    return (UInt32)((SSMMode & 0x01) |
                        ((MLPLLShort & 0x01) << 1) |
                        ((MainCoilPrechargeDC & 0x01) << 2) |
                        ((INT_SWP_DCEnable & 0x01) << 3) |
                        ((INT_SWP_DC & 0x01) << 4) |
                        ((VCOAutoPretuneEnable & 0x01) << 5) |
                        ((ForcedLORdy & 0x01) << 6) |
                        ((NoiseEnable & 0x03) << 7) |
                        ((RefDividerSyncReset & 0x01) << 9) |
                        ((SyncAssertDC & 0x01) << 10) |
                        ((DelayDACControlSelect & 0x01) << 11) |
                        ((AnalogMUX & 0x7) << 12) |
                        ((PrestoReset & 0x01) << 15) |
                         ((ML_AutoLockEnable & 0x01) << 16) |
                        ((DCM_Enable & 0x01) << 17) |
                        ((SCLBypassEnable & 0x01) << 18));
                }
                // Exact inverse of the getter; bits above 18 are dropped, so for example 0x20200
                // unpacks to RefDividerSyncReset = 1 and DCM_Enable = 1 with every other field 0.
                set
                {
                    SSMMode = (byte)(value & 0x01);
                    MLPLLShort = (byte)(value >> 1 & 0x01);
                    MainCoilPrechargeDC = (byte)(value >> 2 & 0x01);
                    INT_SWP_DCEnable = (byte)(value >> 3 & 0x01);
                    INT_SWP_DC = (byte)(value >> 4 & 0x01);
                    VCOAutoPretuneEnable = (byte)(value >> 5 & 0x01);
                    ForcedLORdy = (byte)(value >> 6 & 0x01);
                    NoiseEnable = (byte)(value >> 7 & 0x03);
                    RefDividerSyncReset = (byte)(value >> 9 & 0x01);
                    SyncAssertDC = (byte)(value >> 10 & 0x01);
                    DelayDACControlSelect = (byte)(value >> 11 & 0x01);
                    AnalogMUX = (byte)(value >> 12 & 0x07);
                    PrestoReset = (byte)(value >> 15 & 0x01);
                    ML_AutoLockEnable = (byte)(value >> 16 & 0x01);
                    DCM_Enable = (byte)(value >> 17 & 0x01);
                    SCLBypassEnable = (byte)(value >> 18 & 0x01);
                }
            }
        }

        /// <summary>
        /// Write-only mirror of the loop control word; ProgramLOController builds a fresh instance
        /// per segment, so every field it does not set is written as 0.
        /// </summary>
        private class LoopControl
        {
            public byte OffsetFilterBand;
            public byte PretuneLPFctrl;
            public byte VCOon;
            public byte NoiseFilterOn;
            public byte ML_PD_GainCtrl;
            public byte ML_IF_Filter;
            public byte DualSingle;
            public byte ML_LoopPolarity;
            public byte OL_LoopPolarity;
            public byte OL_IF_Filter;
            public byte OL_Atten;
            public byte OL_IF1_LPF_Select;

            public UInt32 LatchValue
            {
                get
                {
                    // Layout: OffsetFilterBand bits 0-2, PretuneLPFctrl 3-4, VCOon 5,
                    // NoiseFilterOn 6, ML_PD_GainCtrl 7, ML_IF_Filter 8-9, DualSingle 10, the two
                    // loop polarities 11 and 12, OL_IF_Filter 13-14, OL_Atten 15-18 and
                    // OL_IF1_LPF_Select 19.
                    return (UInt32)((OffsetFilterBand & 0x7) |
                        ((PretuneLPFctrl & 0x03) << 3) |
                        ((VCOon & 0x01) << 5) |
                        ((NoiseFilterOn & 0x01) << 6) |
                        ((ML_PD_GainCtrl & 0x01) << 7) |
                        ((ML_IF_Filter & 0x03) << 8) |
                        ((DualSingle & 0x01) << 10) |
                        ((ML_LoopPolarity & 0x01) << 11) |
                        ((OL_LoopPolarity & 0x01) << 12) |
                        ((OL_IF_Filter & 0x03) << 13) |
                        ((OL_Atten & 0x0f) << 15) |
                        ((OL_IF1_LPF_Select & 0x01) << 19));
                }
            }
        }

        /// <summary>
        /// Write-only mirror of the per-segment control word; like LoopControl it starts all-zero,
        /// so only fields set by ProgramSegmentControlDevices or ProgramLOController reach hardware
        /// as 1.
        /// </summary>
        private class SegmentControl
        {
            public byte LastSegment;
            public byte LOGateEnable;
            public byte ZeroSpan;
            public byte SyncMode;
            public byte PrestoPhasePresetEnable;
            public byte ErrorMode;
            public byte GatedSwpstatusEnable;
            public byte LOReadyEnable;
            public byte RefSelect;
            public byte PretuneDACSampHold;
            public byte IntSwpSkipEnable;
            public byte DitherResetEnable;
            public byte ExtendLOReady;
            public byte PLLShortEnable;
            public byte StopFreqHold;
            public byte ZeroSpanStepEnable;
            public byte RobustAutoLock;

            public UInt32 LatchValue
            {
                get
                {
                    // SyncMode occupies bits 3-4 and RefSelect bits 9-11, all other fields one
                    // bit; for example Init's RefSelect = 7 alone packs to 7 << 9 = 0xE00.
                    return (UInt32)((LastSegment & 0x01) |
                            ((LOGateEnable & 0x01) << 1) |
                            ((ZeroSpan & 0x01) << 2) |
                            ((SyncMode & 0x03) << 3) |
                            ((PrestoPhasePresetEnable & 0x01) << 5) |
                            ((ErrorMode & 0x01) << 6) |
                            ((GatedSwpstatusEnable & 0x01) << 7) |
                            ((LOReadyEnable & 0x01) << 8) |
                            ((RefSelect & 0x07) << 9) |
                            ((PretuneDACSampHold & 0x01) << 12) |
                            ((IntSwpSkipEnable & 0x01) << 13) |
                            ((DitherResetEnable & 0x01) << 14) |
                            ((ExtendLOReady & 0x01) << 15) |
                            ((PLLShortEnable & 0x01) << 16) |
                            ((StopFreqHold & 0x01) << 17) |
                            ((ZeroSpanStepEnable & 0x01) << 18) |
                            ((RobustAutoLock & 0x01) << 19));
                }
            }
        }

        /// <summary>
        /// 58-byte EEPROM record: DateTime sits at byte offset 2 and the six 8-byte values at
        /// offsets 10 through 50, ending exactly at byte 58; bytes 0-1 are not touched by
        /// Synchronize.
        /// </summary>
        private class MlptDacData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt64 DacSlope;
            public UInt64 DacOffset;
            public UInt64 DacSensitivity;
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;

            public MlptDacData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch,
                MLPTDACBYTELEN)
            { }

            /// <summary>
            /// Copies between the byte image m_EepromData and the fields in the requested
            /// direction; BitConverter uses host byte order, so only the checksum is swapped to
            /// network order, by the callers.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    this.DacSlope = BitConverter.ToUInt64(m_EepromData, MLPTDACSLOPEINDEX);
                    this.DacOffset = BitConverter.ToUInt64(m_EepromData, MLPTDACOFFSETINDEX);
                    this.DacSensitivity = BitConverter.ToUInt64(m_EepromData, MLPTDACSENSEINDEX);
                    this.CoeffA = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFAINDEX);
                    this.CoeffB = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFBINDEX);
                    this.CoeffC = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFCINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DacSlope), 0, m_EepromData, MLPTDACSLOPEINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DacOffset), 0, m_EepromData, MLPTDACOFFSETINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DacSensitivity), 0, m_EepromData, MLPTDACSENSEINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffA), 0, m_EepromData, MLPTDACCOEFFAINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffB), 0, m_EepromData, MLPTDACCOEFFBINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffC), 0, m_EepromData, MLPTDACCOEFFCINDEX, 8);
                }
            }
        }

        /// <summary>
        /// Same 58-byte layout as MlptDacData but holding three offset-loop pretune coefficients
        /// and three VCO frequencies at offsets 10..50.
        /// </summary>
        private class OlptDacData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;
            public UInt64 Freq1;
            public UInt64 Freq2;
            public UInt64 Freq3;

            public OlptDacData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch,
                OLPTDACBYTELEN)
            { }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    this.CoeffA = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFAINDEX);
                    this.CoeffB = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFBINDEX);
                    this.CoeffC = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFCINDEX);
                    this.Freq1 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ1INDEX);
                    this.Freq2 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ2INDEX);
                    this.Freq3 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ3INDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffA), 0, m_EepromData, OLPTDACCOEFFAINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffB), 0, m_EepromData, OLPTDACCOEFFBINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffC), 0, m_EepromData, OLPTDACCOEFFCINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq1), 0, m_EepromData, OLPTDACFREQ1INDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq2), 0, m_EepromData, OLPTDACFREQ2INDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq3), 0, m_EepromData, OLPTDACFREQ3INDEX, 8);
                }
            }
        }

        /// <summary>
        /// 78-byte record: 8-byte DateTime and coefficients at 2..33, single bytes DacPit at 34 and
        /// DacCenter at 35, a 2-byte temperature at 36, then four 8-byte frequencies and the pit
        /// frequency at 38..77.
        /// </summary>
        private class SrdDefaultData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;
            public byte DacPit;
            public byte DacCenter;
            public UInt16 ExecTemp;
            public UInt64 FreqCenter;
            public UInt64 Freq1;
            public UInt64 Freq2;
            public UInt64 Freq3;
            public UInt64 FreqPit;

            public SrdDefaultData(ManagedEepromLatch eepromLatch)
                : base(eepromLatch,
                SRDBIASDEFBYTELEN)
            { }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    this.CoeffA = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFAINDEX);
                    this.CoeffB = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFBINDEX);
                    this.CoeffC = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFCINDEX);
                    this.DacPit = m_EepromData[SRDBIASDACPITINDEX];
                    this.DacCenter = m_EepromData[SRDBIASDACCENTERINDEX];
                    this.ExecTemp = BitConverter.ToUInt16(m_EepromData, SRDBIASTEMPINDEX);
                    this.FreqCenter = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQCENTINDEX);
                    this.Freq1 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ1INDEX);
                    this.Freq2 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ2INDEX);
                    this.Freq3 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ3INDEX);
                    this.FreqPit = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQPITINDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffA), 0, m_EepromData, SRDBIASCOEFFAINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffB), 0, m_EepromData, SRDBIASCOEFFBINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.CoeffC), 0, m_EepromData, SRDBIASCOEFFCINDEX, 8);
                    m_EepromData[SRDBIASDACPITINDEX] = this.DacPit;
                    m_EepromData[SRDBIASDACCENTERINDEX] = this.DacCenter;
                    // ExecTemp arrives already byte-swapped by WriteSRDBiasDacDefaults, and
                    // BitConverter then stores it in host order, so the read path must swap it
                    // back.
                    Buffer.BlockCopy(BitConverter.GetBytes(this.ExecTemp), 0, m_EepromData, SRDBIASTEMPINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.FreqCenter), 0, m_EepromData, SRDBIASFREQCENTINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq1), 0, m_EepromData, SRDBIASFREQ1INDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq2), 0, m_EepromData, SRDBIASFREQ2INDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.Freq3), 0, m_EepromData, SRDBIASFREQ3INDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(this.FreqPit), 0, m_EepromData, SRDBIASFREQPITINDEX, 8);
                }
            }
        }
        #endregion

        //Protected variables
        protected const double LargeResistance = 1e6;


        #region Private Declarations

        // for passing array data
        private uint[] OffsetBPFControl = new uint[] { 3, 6, 5, 7 }; // 4.0, 1.4GHz, 600MHz, 380MHz
        
        /// <summary>
        /// Per-hertz slope used by VCOx2Atten; 30 minus this slope times frequency reaches 0 at
        /// 2.25 GHz (30 × 3 / 40e-9) and 15 at 1.125 GHz.
        /// </summary>
        private const double VCOx2AttenSlope = 40e-9/3;

        private const double ADCMinVoltage = 0;
        private const double ADCRefVoltage = 2.5;

        /// <summary>
        /// Start frequency handed to the fractional-N synthesizer when Init calls InitForRole.
        /// </summary>
        private const double InitialStartFreq = 4.0e9;

        /// <summary>
        /// Minimum dwell in seconds: applied as the load timer whenever a segment needs a dither
        /// reset or a fixed-frequency hop, and as the floor for the settle wait after
        /// ProgramLOController flushes its writes.
        /// </summary>
        private const double YTOwait = 1.5e-3;

        private const double Ref4800MHzOnSettle = 3e-3;
        private const double Ref4800MHzOffSettle = 1e-3;
        private const double VCOwaitValue = 50e-3;
        /// <summary>
        /// Used in Init as the timeout for the DCM lock bits to clear after reset.
        /// </summary>
        private const double ProgramLOControllerLockWait = 1.0;
        private const double ProgramLOControllerDebugWait = 60.0;
        /// <summary>
        /// Poll interval for lock checks; WaitForLock's 10000 polls at this spacing make roughly a
        /// one-second timeout, and OffsetLoopLockStatus waits this long before confirming a lock
        /// reading.
        /// </summary>
        private const double LockWaitPeriod = 100e-6;
        private const double InitFullSweepDelay = 500e-6;
        /// <summary>
        /// PretuneDacWait gives up after MLPtDacTimeout and, when its delay argument is shorter,
        /// sleeps MLPtDacReadWait before its second read.
        /// </summary>
        private const double MLPtDacTimeout = 500e-3;
        private const double MLPtDacReadWait = 5e-3;
        /// <summary>
        /// ProgramSegmentControlDevices converts PreSweepTime to counts at this 1 MHz rate, capping
        /// the result at 100 once PreSweepTime exceeds 100 µs.
        /// </summary>
        private const double MaxSweepStartUnlockDelay = 100e-6;
        private const double SweepStartUnlockMaskCountClockRate = 1e6;
        private const double SRDBiasDacWait = 25e-3;
        /// <summary>
        /// SRDBiasDACPeakNext stops searching once a refined peak comes within 0.1 V of the first
        /// peak's voltage.
        /// </summary>
        private const double NextPeakThreshold = 0.1;
        /// <summary>
        /// OLIFVoltage declares the IF power stable when two reads taken about 10 µs apart differ
        /// by less than 5 mV.
        /// </summary>
        private const double OLIFADCWait = 10e-6;
        private const double OLIFPwrThrehold = 5e-3;

        /// <summary>
        /// Linear map from reference phase delay to the 0..159 count range: slope is 159 counts per
        /// 100 ns and the offset is the slope times 5 ns, so -5 ns maps to 0 and 95 ns to 159.
        /// </summary>
        private const double RefPhaseShiftMin = -5e-9;
        private const double RefPhaseShiftMax = 95e-9;
        private const double RefPhaseShiftTimeToCountSlope = 159.0 / (RefPhaseShiftMax - RefPhaseShiftMin);
        private static readonly double RefPhaseShiftTimeToCountOfst = RefPhaseShiftTimeToCountSlope * Math.Abs(RefPhaseShiftMin);

        private const double MainLoopDeltaVoltageThreshold = 2.5;
        private const double MainLoopIntegratorDeltaVoltageThreshold = 0.100;

        /// <summary>
        /// Main-coil circuit constants used only by ComputeDelayCompensation to turn an LO sweep
        /// rate into a summing-node voltage.
        /// </summary>
        private const double MainCoilResistance = 0.541;
        private const double MainCoilConversion = 60.0;
        private const double MainCoilInductance = 47e-3;
        private const double MainCoilDampingResistance = 250.0;
        private const double SummingNodeVoltageGain = 308.51851851851853;

        /// <summary>
        /// Each delegate is stored so Shutdown and SetupAlignmentEventHandler can remove the exact
        /// instance they subscribed; a null field means that subscription is not active.
        /// </summary>
        private BasicCalFile.ItemChangedEventHandler m_LockAngleDACs;
        private BasicCalFile.ItemChangedEventHandler m_PhaseDetGainDAC;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDAC;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDACDef;
        private BasicCalFile.ItemChangedEventHandler m_YTOPrestoSigmaDeltaOrder;
        private BasicCalFile.ItemChangedEventHandler m_VCOPretuneDAC;
        private BasicCalFile.ItemChangedEventHandler m_VCOPretuneDACDef;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasDACAlign;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasDACDef;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasCenter;
        private BasicCalFile.ItemChangedEventHandler m_UnlockTimers;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDACSettle;
        private BasicCalFile.ItemChangedEventHandler m_DelayCompScale;
        private BasicCalFile.ItemChangedEventHandler m_LoadTimerTimes;

        /// <summary>
        /// Looked up by name in Bind; every use null-checks it, so programming proceeds without a
        /// fractional-N device.
        /// </summary>
        private IFracN m_FracN;
        /// <summary>
        /// ILB bus controller for this board; when present it buffers writes, flushes them with
        /// SyncIo, delivers SRQ events and performs I/O waits.
        /// </summary>
        private ILBControl m_BusCtrl;
        private EventHandler m_EventHandler;
        private HWCapabilitiesContainer m_hwCapability;

        /// <summary>
        /// Software copy of the enabled interrupt bits, always without SRQEnable; StatusInterrupt
        /// does nothing while it is zero.
        /// </summary>
        private ushort m_SRQnMask = 0;
        /// <summary>
        /// Counts away from the delay-compensation DAC mid point; a gated data-acquisition segment
        /// only gets a delay-compensation write when its DAC departs from mid by more than this.
        /// </summary>
        private short m_GatedLODelayCompDacLimit = 0;
        /// <summary>
        /// Set whenever a single-loop segment is programmed; the next dual-loop programming waits
        /// VCOwait for the offset VCO and then clears it.
        /// </summary>
        private bool m_VCOpowerUpWait = true;
        /// <summary>
        /// Set by AdjustLOSegmentDependencies when any segment uses dual loop; RefSigSetupDelay
        /// turns the 4.8 GHz reference on or off to match.
        /// </summary>
        private bool m_4800MHzRefRequired = false;
        /// <summary>
        /// A non-negative value forces that SRD bias DAC setting; a negative one
        /// (SrdBiasDacFreqSetting, -1) makes SRDBiasDACValue compute it, so the starting value of
        /// 128 stays forced until OffsetLoopRestore or a failed OffsetLoopTuneAndLock.
        /// </summary>
        private int m_SrdBiasDacSetVal = (int)LOControlValues.SrdBiasDacMid;
        private int m_SrdBiasDacMidVal = (int)LOControlValues.SrdBiasDacMid;
        /// <summary>
        /// Main-loop pretune slope and offset from rows 1 and 2 of whichever pretune calibration
        /// file is subscribed; both stay 0 until those rows arrive.
        /// </summary>
        private double m_PretuneDacSlope = 0;
        private double m_PretuneDacOffset = 0;
        /// <summary>
        /// Working main-loop pretune word that ZeroMLIntegratorVoltage adjusts and
        /// DirectSetMLPretuneDAC writes.
        /// </summary>
        private int m_iPretuneOffset = 0;
        /// <summary>
        /// Cache for FPGAVersion; 0 means not yet read, so hardware reporting 0 is re-read on every
        /// access.
        /// </summary>
        private ushort m_FpgaVersion = 0;
        /// <summary>
        /// Sigma-delta order from calibration row 1; ProgramLOController writes it to the
        /// fractional-N DitherRun on every programming pass.
        /// </summary>
        private int m_YTOSigmaDeltaOrder = 0;
        private int m_YTOSigmaDeltaOrderDegrade = 0;

        // Delay compensation estimates are based on the following DAC characterization:
        // DAC 0x0000 ->  880 mA (-6.65V)
        // DAC 0x0800 -> 1000 Ma (0.0V)
        // DAC 0x0FFF -> 1120 mA ( 6.65V)
        private double m_PretuneDacSensitivity = 0;

        /// <summary>
        /// The delay-compensation DAC spans -6.65..+6.65 V, 13.3 V in all, so adding the offset and
        /// dividing by the range maps 0 V to half of 4096 counts.
        /// </summary>
        private const double DelayCompDACVoltRange = 13.3;
        private const double DelayCompDACVoltOffset = 6.65;


        /// <summary>
        /// Calibration scale for delay compensation, clamped to 0.80..1.20 by its handler; it
        /// starts at 0, and ComputeDelayCompensation then returns 0 for every swept segment until
        /// row 1 arrives.
        /// </summary>
        private double m_DelayCompScaleFactor = 0;
        private const double MaxDelayCompScaleValue = 1.20;
        private const double MinDelayCompScaleValue = 0.80;

        /// <summary>
        /// Quadratic in offset-loop VCO frequency giving the VCO pretune voltage used by
        /// ComputeVCOPretuneDAC.
        /// </summary>
        private double m_VcoPtDacCoeffA = 0;
        private double m_VcoPtDacCoeffB = 0;
        private double m_VcoPtDacCoeffC = 0;

        /// <summary>
        /// Quadratic in offset frequency giving the SRD bias DAC; all three zero makes
        /// SRDBiasDACValue use the mid-range value instead.
        /// </summary>
        private double m_SrdBiasDacCoeffA = 0;
        private double m_SrdBiasDacCoeffB = 0;
        private double m_SrdBiasDacCoeffC = 0;

        private const double VCOPretuneDACVoltRange = 10.0;

        private double VCOPretuneDACScale { get { return 2.3348837209302324; } }

        /// <summary>
        /// Sentinel for an unlocked offset loop or no reading yet: peak searches treat -99.99 as
        /// the lowest possible reading, and pit searches use its absolute value 99.99 as the
        /// highest.
        /// </summary>
        private const double OLIFVoltInit = -99.99;
        /// <summary>
        /// The ratio Scale1/Scale2 (about 0.9806) converts from VCO pretune DAC volts to the
        /// measured pretune voltage in CalculateTuneVoltage; ComputeVCOPretuneDAC applies the
        /// inverse.
        /// </summary>
        private double VCOPretuneVoltScale1 { get { return 10004.7; } }
        private double VCOPretuneVoltScale2 { get { return 10202.80; } }


        /// <summary>
        /// LoadTimerClockRate returns one of these two counting rates depending on firmware
        /// revision and sync mode.
        /// </summary>
        private const double SlowLoadTimerClockRate = 1e6;
        private const double FastLoadTimerClockRate = 50E6;
        /// <summary>
        /// Unlock timer count from row 1 of the unlock timers file; Init writes it, and
        /// ProgramLOController rewrites it only when the latch holds a different value.
        /// </summary>
        private uint m_UnlockTimerCount = 0;

        private const double VCOMinFreq = 1.14e9; //Minimum oscillator frequency is 1.14 GHz (from data sheet)
        private const double VCOMaxFreq = 2.3e9; //Maximum oscillator frequency (from manual)

        /// <summary>
        /// Load timer used when a segment is programmed directly rather than into segment RAM: 50
        /// counts at 1 MHz or 2500 at 50 MHz.
        /// </summary>
        private const double ManualLoadTimerValue = 50e-6;

        private const double MLIFSpurFreq = 33.33333333e6;
        private const double MLIFSpurSpan = 2e6;

        /// <summary>
        /// One cycle-slip timer count per loop mode, converted from seconds by
        /// YTOLOUnlockTimersRowChanged and chosen per segment in ProgramSegmentControlDevices.
        /// </summary>
        private uint m_SLNCycleSlipTimerCount = 0;
        private uint m_SLWCycleSlipTimerCount = 0;
        private uint m_DLNCycleSlipTimerCount = 0;
        private uint m_DLWCycleSlipTimerCount = 0;

        /// <summary>
        /// Byte offsets inside the 58-byte main-loop pretune record; the offset-loop and SRD
        /// records below follow the same 8-byte spacing from offset 10.
        /// </summary>
        private const int MLPTDACBYTELEN = 58;
        private const int MLPTDACSLOPEINDEX = 10;
        private const int MLPTDACOFFSETINDEX = 18;
        private const int MLPTDACSENSEINDEX = 26;
        private const int MLPTDACCOEFFAINDEX = 34;
        private const int MLPTDACCOEFFBINDEX = 42;
        private const int MLPTDACCOEFFCINDEX = 50;

        /// <summary>
        /// Settling delay and allowed voltage step for each PretuneDACTable index;
        /// PretuneDACSettlingRowChanged fills them from even and odd calibration rows.
        /// </summary>
        private double[] m_MainLoopPtDacDelay;
        private double[] m_MainLoopPtDacVoltDiff;
        /// <summary>
        /// Minimum load-timer seconds for each LoadTimerIndex result; SetLoadTimer only ever raises
        /// a segment's LoadTimer to these.
        /// </summary>
        private double[] m_LoadTimerArray;

        private const int OLPTDACBYTELEN = 58;
        private const int OLPTDACCOEFFAINDEX = 10;
        private const int OLPTDACCOEFFBINDEX = 18;
        private const int OLPTDACCOEFFCINDEX = 26;
        private const int OLPTDACFREQ1INDEX = 34;
        private const int OLPTDACFREQ2INDEX = 42;
        private const int OLPTDACFREQ3INDEX = 50;

        /// <summary>
        /// Fallback SRD bias DAC value when the quadratic result leaves 0..255, from SRD
        /// calibration row 4.
        /// </summary>
        private int m_SrdBiasDacPit = 0;
        /// <summary>
        /// Live center-mode flag read by SRDBiasDACValue; OffsetLoopTuneAndLock clears it
        /// temporarily and restores it from m_UseSrdBiasCenterSave.
        /// </summary>
        private bool m_UseSrdBiasCenter = false;
        private bool m_UseSrdBiasCenterSave = false;

        private const int SRDBIASDEFBYTELEN = 78;
        private const int SRDBIASCOEFFAINDEX = 10;
        private const int SRDBIASCOEFFBINDEX = 18;
        private const int SRDBIASCOEFFCINDEX = 26;
        private const int SRDBIASDACPITINDEX = 34;
        private const int SRDBIASDACCENTERINDEX = 35;
        private const int SRDBIASTEMPINDEX = 36;
        private const int SRDBIASFREQCENTINDEX = 38;
        private const int SRDBIASFREQ1INDEX = 46;
        private const int SRDBIASFREQ2INDEX = 54;
        private const int SRDBIASFREQ3INDEX = 62;
        private const int SRDBIASFREQPITINDEX = 70;

        /// <summary>
        /// Configuration flags from the YTOLODualLoopEnable file, set by
        /// YTOLOConfigOptionsRowChanged and read during segment programming.
        /// </summary>
        private bool m_Switch4800MHzReference = true;
        private bool m_DumpStateOnLoUnlock = false;
        private bool m_EnableNoiseFilter = true;
        private bool m_EnableIntSwpDc = true;
 
        /// <summary>
        /// Reference, LO drive and frequency-reference connections found by name in Bind; Init
        /// throws when the 100 MHz clock or the LO drive is missing but tolerates a missing 4.8 GHz
        /// reference.
        /// </summary>
        private SignalConnection m_Ref100MHzClock = null;
        private SignalConnection m_Ref4800MHzClock = null;
        private SignalConnection m_SynthLODrive = null;
        private GenovaFrequencyReference m_FreqRef = null;

        /// <summary>
        /// Lock-angle and phase-detector gain DAC values start at 128 and are replaced by
        /// calibration rows; spur data on a segment can override them per segment.
        /// </summary>
        private byte m_MainLoopLockAngle = (byte)LOControlValues.SrdBiasDacMid;
        private byte m_OfstLoopLockAngle = (byte)LOControlValues.SrdBiasDacMid;
        private byte m_MainLoopPhaseDetGain_DLW = (byte)LOControlValues.SrdBiasDacMid;
        private byte m_MainLoopPhaseDetGain_DLN = (byte)LOControlValues.SrdBiasDacMid;

        /// <summary>
        /// Configuration flag that, together with firmware revision and segment properties, allows
        /// the phase-accumulator preset bit on zero-span tune segments.
        /// </summary>
        private bool m_EnablePhaseAccumPreset = true;
        /// <summary>
        /// Serializes selecting a mux channel and reading the shared ADC latch, so two readers
        /// cannot interleave and read each other's channel.
        /// </summary>
        private System.Threading.Mutex m_MUXlock = new System.Threading.Mutex();
        #endregion

        #region LO Hardware Connectors

        //
        //EEPROM
        //
          
        public ManagedLatch SafeStateLatch;

        /// <summary>
        /// EEPROM-backed latches holding the fault-detective data and the three calibration records
        /// that ReadCalFile and WriteCalFile move to and from calibration files.
        /// </summary>
        public ManagedEepromLatch   LoFaultDetLatch;
        public ManagedEepromLatch   MLPTDacCalLatch;
        public ManagedEepromLatch   OLPTDacCalLatch;
        public ManagedEepromLatch   SRDBiasDacDefLatch;

        //
        // Interrupts
        //
        public ManagedLatch InterruptsStatusLatch;
        /// <summary>
        /// SRQ status and enable plus the interrupt enable and clear registers are driven by the
        /// InterruptEnableMask, InterruptClear and StatusInterrupt members.
        /// </summary>
        public ManagedLatch SRQ_StatusLatch;
        public ManagedLatch InterruptsEnableLatch;
        public ManagedLatch SRQ_EnableLatch;
        public ManagedLatch InterruptsClearLatch;

        //
        //Synthesizer Status
        //
        public ManagedLatch StatusLatch;

        //
        //ADC Status
        //
        public ManagedLatch AdcTemperature;
        /// <summary>
        /// ADC channels read as 16-bit counts through AdcReading and turned into volts by the
        /// display properties' ConvertAdc parameters.
        /// </summary>
        public ManagedLatch AdcMainLoopPreTuneVoltage;
        /// <summary>
        /// Shared ADC input behind the analog mux; read only inside AnalogMuxAdcReading after the
        /// channel is selected.
        /// </summary>
        public ManagedLatch AnalogMUXInputToAdc;
        public ManagedLatch AdcMainLoopIntegratorVoltage;
        public ManagedLatch AdcVcoPowerDetector;
        public ManagedLatch AdcVcoX2PowerDetector;
        public ManagedLatch AdcMainCoilSenseVoltage;
        public ManagedLatch AdcMainLoopIFPowerDetector;

        //
        //StrobeLatch
        //
        public ManagedLatch StrobeLatch;
        /// <summary>
        /// Always written with 0 immediately before a Strobe_Start_Counter strobe.
        /// </summary>
        public ManagedLatch StartCountLatch;

        //
        //ControlLatch
        //
        public ManagedLatch ControlLatch;
        /// <summary>
        /// DisableSSM reads this field and writes SSM_Reset (1) to it; ControlAnalogMUXChannel
        /// selects the mux input.
        /// </summary>
        public ManagedLatch ControlSSM;
        public ManagedLatch ControlAnalogMUXChannel;



        //
        //Programming-related Latches
        //
        public ManagedLatch StepRateCountLatch;
        /// <summary>
        /// StepRateCountLatch receives the segment's StepRateCount minus one, StepCountLatch its
        /// step count and StepStrobeCountLatch its strobe count.
        /// </summary>
        public ManagedLatch StepCountLatch;
        public ManagedLatch StepStrobeCountLatch;

        //
        // Main Loop Related Latches
        //
        public ManagedLatch PretuneOffsetLatch;
        /// <summary>
        /// Main-loop pretune slope and offset words; dual-loop and directly programmed segments
        /// write slope 0 so the DAC follows the offset alone.
        /// </summary>
        public ManagedLatch PretuneSlopeLatch;
        /// <summary>
        /// Shared between two uses: single-loop swept segments write a delay-compensation value
        /// here, dual-loop segments write the VCO pretune word.
        /// </summary>
        public ManagedLatch DelayCompensationLatch;
        public ManagedLatch MainLoopGainControl;

        // 
        // Offset Loop
        //
        public ManagedLatch OffsetLoopGainControl;
        /// <summary>
        /// Written with 0 (OLGainPLLIntShort) whenever a single-loop segment is programmed.
        /// </summary>
        public ManagedLatch OffsetLoopPllIntShort;

        //
        // Loop Control 
        // 
        public ManagedLatch LoopControlLatch;
        /// <summary>
        /// ZeroMLIntegratorVoltage writes PretuneLPFWide here before servoing.
        /// </summary>
        public ManagedLatch LoopCtrlPretuneLPF;


        //
        //Segment Control
        //
        public ManagedLatch SegmentControlLatch;
        /// <summary>
        /// SweepDelayCounterLatch takes the segment's SweepDelay and LoadTimerCountLatch its load
        /// timer in clock counts.
        /// </summary>
        public ManagedLatch SweepDelayCounterLatch;
        public ManagedLatch LoadTimerCountLatch;
        /// <summary>
        /// Per-mode cycle-slip count and the unlock timer count, both from the unlock timers
        /// calibration file.
        /// </summary>
        public ManagedLatch CycleSlipTimerCountLatch;
        public ManagedLatch UnlockTimerLatch;

        //
        // Synthesizer control latches
        //
        public ManagedLatch PLL_DirectControl;
        /// <summary>
        /// The A and B counters of the offset-loop PLL; SetADF4113NCount writes N/16 to B and N%16
        /// to A.
        /// </summary>
        public ManagedLatch PLL_ACounter;
        public ManagedLatch PLL_BCounter;
        /// <summary>
        /// Init writes 255 here to disable the reference phase shifter.
        /// </summary>
        public ManagedLatch RefPhaseShiftCtrl;
        public ManagedLatch Debug;

        //
        // Post sweep delay devices
        //
        public ManagedLatch PostSweepDelayCounterLatch;

        //
        // Lock angle DACs
        //
        public ManagedLatch MainLoopLockAngleDAC;
        /// <summary>
        /// Offset-loop lock angle, SRD bias and main-loop phase detector gain DACs, each byte-wide;
        /// the SRD bias DAC is stepped through 0..255 by the alignment searches.
        /// </summary>
        public ManagedLatch OffsetLoopLockAngleDAC;
        public ManagedLatch SRDBiasDAC;
        public ManagedLatch MainLoopPhaseDetGainDAC;

        /// <summary>
        /// Loaded with a segment's SkipIntSwpCount when positive, and zeroed at the start of each
        /// ProgramLOController.
        /// </summary>
        public ManagedLatch SkipIntSwpCountLatch;

        // 
        // Readback   
        //
        public ManagedLatch PretuneDACRead;
        /// <summary>
        /// PretuneDACRead returns the main-loop pretune word as read back from hardware;
        /// SweepStartUnlockMaskCounter receives PreSweepTime in microseconds.
        /// </summary>
        public ManagedLatch SweepStartUnlockMaskCounter;

        //
        // Diagnotics
        //
        public ManagedLatch ScntrValue;
        /// <summary>
        /// ScntrValue reports the sequencer's segment count; ResetStartCounter reads it before
        /// firing SegmentAdvanceStrobe.
        /// </summary>
        public ManagedLatch SSMState;
        public ManagedLatch SegmentAdvanceStrobe;
        /// <summary>
        /// Receives the gated backup time converted to 40 ns counts for pulsed-gate segments.
        /// </summary>
        public ManagedLatch GateRetraceDelayCount;


        // JTAG load
        public ManagedEepromLatch LoJTAGioPort;

        // Gate starvation
        public ManagedLatch SynthesizerFpgaCodeRev;



        #endregion

        #region Constructors

        /// <summary>
        /// Creates the settling and load-timer tables sized from their enum counts; calibration
        /// handlers are subscribed later in Bind, so those tables stay zero until calibration rows
        /// arrive.
        /// </summary>
        public YTOSynthesizerRev1()
        {
            m_PretuneDAC = null;
            m_VCOPretuneDAC = null;
            m_SRDBiasDACAlign = null;
            m_StatusReporter = global::StatusReporter.Instance;

            m_MainLoopPtDacDelay = new double[(int)LOControlValues.PretuneDACTableCount];
            m_MainLoopPtDacVoltDiff = new double[(int)LOControlValues.PretuneDACTableCount];

            m_LoadTimerArray = new double[(int)LOControlValues.LoadTimerTableCount];
        }
        #endregion

        #region Display Parameters

        // The LO Displays always use ON/OFF and FAIL to display LO Control Loop Status
        [AnalogDebugTestpointAttribute("YTOLOTemperature")]
        public double Temperature
        {
            // With inputR 1 Ω and the other two at 1 MΩ, ConvertAdc returns very nearly the ADC
            // volts, so dividing by 0.01 gives 100 units per volt; for example 1228 counts →
            // 0.7495 V → about 74.95.
            get { return ConvertAdc(AdcReading(AdcTemperature), 1, 1e6, 1e6, 0) / 0.01; }
        }

        [AnalogDebugTestpointAttribute("YTOLOMainLoopPretuneVoltage")]
        public double MLPreTuneVoltage
        {
            // Parallel of 10, 3.16 and 10e6 Ω is about 2.401 Ω, so the result is about 4.165 times
            // the ADC volts, or roughly 10.41 at full scale.
            get { return ConvertAdc(AdcReading(AdcMainLoopPreTuneVoltage), VCOPretuneDACVoltRange, 3.16, 10e6, 0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOOffsetLoopIntegratorVoltage")]
        public double OLIntegratorVoltage
        {
            // With a 5 V offset through 5.11 Ω the reading is bipolar: about -15.9 at 0 counts, 0
            // near 1.275 ADC volts and about +15.2 at full scale.
            get { return ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopIntVoltage), 16.2, 1.96, 5.11, 5.0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOMainLoopIntegratorVoltage")]
        public double MLIntegratorVoltage
        {
            // Bipolar like the offset-loop integrator: (0.7089 × ADC volts - 0.9091) × 17.8, which
            // is zero near 1.282 ADC volts; ZeroMLIntegratorVoltage servos this value toward zero.
            get { return ConvertAdc(AdcReading(AdcMainLoopIntegratorVoltage), 17.8, 1.78, 11, VCOPretuneDACVoltRange); }
        }

        [AnalogDebugTestpointAttribute("YTOLOVCOPower")]
        public double VCOPower
        {
            get { return ConvertAdc(AdcReading(AdcVcoPowerDetector), 1, 1e6, 1e6, 0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOVCOX2Power")]
        public double VCOX2Power
        {
            get { return ConvertAdc(AdcReading(AdcVcoX2PowerDetector), 1, 1e6, 1e6, 0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOOffsetLoopPretuneVoltage")]
        public double OLPreTuneVoltage
        {
            get { return ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopPretuneVoltage), 9.09, 1, 1E6, 0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOMainCoilSenseVoltage")]
        public double MainCoilSenseVoltage
        {
            get { return ConvertAdc(AdcReading(AdcMainCoilSenseVoltage), 11, 7.5, 12.1, 15); }
        }

        [AnalogDebugTestpointAttribute("YTOLOMainLoopIFPower")]
        public double MLIFPower
        {
            get { return ConvertAdc(AdcReading(AdcMainLoopIFPowerDetector), 1, 1E6, 1E6, 0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOOffsetLoopIFPower")]
        public double OLIFPower
        {
            get { return ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopIFPower), 1, 1E6, 1E6, 0); }
        }
        
        [AnalogDebugTestpointAttribute("YTOLOOffsetLoopPFDVoltage")]
        public double OLPFDVoltage
        {
            get { return ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopPFDVoltage), 16.2, 1.96, 5.11, 5.0); }
        }

        [AnalogDebugTestpointAttribute("YTOLOSampler2Positive")]
        public double Sampler2Positive
        {
            get
            {
                double PosDetector = SamplerPositiveRaw((uint)AnalogMUXChannel.Sampler2PositiveDetector);
                // Quadratic correction applied to the raw positive detector voltage from
                // SamplerPositiveRaw.
                return -0.01352 * PosDetector * PosDetector + 1.043952 * PosDetector + 0.074495;
            }
        }

        [AnalogDebugTestpointAttribute("YTOLOSampler2Negative")]
        public double Sampler2Negative
        {
            // This raw voltage needs additional attenuation, order somewhere between 50 and 100 times
            get {
                // Three equal 100 Ω resistors and a 5 V offset reduce ConvertAdc to 3 × ADC volts
                // - 5, a range of -5..+2.5; for example 2048 counts → 1.25 V → -1.25 before the
                // quadratic correction.
                double NegDetector = ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.Sampler2NegativeDetector), 100, 100, 100, 5.0 );
                return 0.01366 * NegDetector * NegDetector + 1.048833 * NegDetector + 0.166553;
            }
        }

        [AnalogDebugTestpointAttribute("YTOLOSampler1Positive")]
        public double Sampler1Positive
        {
            get
            {
                double PosDetector = SamplerPositiveRaw((uint)AnalogMUXChannel.Sampler1PositiveDetector);
                return -0.01352 * PosDetector * PosDetector + 1.043952 * PosDetector + 0.074495;
            }
        }

        [AnalogDebugTestpointAttribute("YTOLOSampler1Negative")]
        public double Sampler1Negative
        {
            // This raw voltage needs additional attenuation, order somewhere between 50 and 100 times
            get
            {
                double NegDetector = ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.Sampler1NegativeDetector), 100, 100, 100, 5.0);
                return 0.01366 * NegDetector * NegDetector + 1.048833 * NegDetector + 0.166553;
            }
        }


        /* Keep following SCPI write command functions not process-dependent and allow replacement of subclass       */
        public override int SrdBiasDacMidRange
        {
            // Mid-range SRD bias value, 128 until SRD calibration row 5 supplies another.
            get { return m_SrdBiasDacMidVal; }
        }

        public override uint SrdBiasDacMinCount
        {
            get { return (uint)LOControlValues.SrdBiasDacMin; }
        }

        public override uint SrdBiasDacMaxCount
        {
            get { return (uint)LOControlValues.SrdBiasDacMax; }
        }

        public override int SrdBiasDacFreqSetting
        {
            // -1 is the sentinel that makes SRDBiasDACValue compute the DAC from coefficients
            // rather than use a forced value.
            get { return -1; }
        }


        public override Int16 MLPretuneDAC
        {
            // Reinterprets the 16-bit readback as signed, so words above 32767 read as negative.
            get { ushort val = 0; PretuneDACRead.Get(ref val); return (Int16)val;}   
        }

        public override int MLPretuneSlopeDivisor
        {
            get { return (int)LOControlValues.MLPreTuneSlopeDiv; }
        }


        public override UInt16 ControlCodeVersion
        {
            get
            {
                UInt16 version = 0;
                // Returns 0 when the revision latch is unbound, which FPGAVersion then treats as
                // "not yet read".
                if (this.SynthesizerFpgaCodeRev.Bound)
                {
                    this.SynthesizerFpgaCodeRev.Get(ref version);
                }
                return version;
            }
        }


        protected ushort InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            // Ordering matters to the hardware view: SRQ is disabled first, the stored mask drops
            // SRQEnable, and SRQEnable is added back to the hardware enable only when some other
            // bit is enabled; for example 0x44 writes 0x45, while 0x01 alone writes 0.
            set
            {
                SRQ_EnableLatch.Set((ushort)0);
                m_SRQnMask = (ushort)(value & ~LOInterrupts.SRQEnable);
                UInt16 misc = m_SRQnMask;
                if (0 != misc)
                {
                    misc |= LOInterrupts.SRQEnable;
                }
                InterruptsEnableLatch.Set(misc);
            }
        }

        protected ushort InterruptRegister
        {
            get
            {
                ushort intRegister = 0;
                InterruptsStatusLatch.Get(ref intRegister);
                return intRegister;
            }
        }

        protected ushort SRQStatus
        {
            get
            {
                ushort srqStatus = 0;
                SRQ_StatusLatch.Get(ref srqStatus);
                return srqStatus;
            }
        }

        protected ushort InterruptClear
        {
            set
            {
                // Zero means "clear everything currently pending": the status register is read and
                // its set bits, minus SRQEnable, are written to the clear latch; a nonzero value
                // clears just those bits, e.g. 0 with status 0x05 writes 0x04.
                value = (ushort)(value & ~LOInterrupts.SRQEnable);
                if (0 == value)
                {
                    value = (ushort)(InterruptRegister & ~LOInterrupts.SRQEnable);
                    if (0 != value)
                    {
                        InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    InterruptsClearLatch.Set(value);
                }
            }
        }

        protected ushort FPGAVersion
        {
            get
            {
                // Reads the revision once and caches it; a zero result is read again on the next
                // access.
                if (0 == m_FpgaVersion)
                {
                    m_FpgaVersion = ControlCodeVersion;
                }
                return m_FpgaVersion;
            }
        }
        #endregion

        #region Override Properties

        private int SrdBiasDac
        {
            get { return m_SrdBiasDacSetVal; }
            set { m_SrdBiasDacSetVal = value; }
        }

        private uint LOStatus
        {
            get
            {
                uint loStatus = 0;
                StatusLatch.Get(ref loStatus);
                return loStatus;
            }
        }

        /// <summary>
        /// Polls OLIFPower until two consecutive readings differ by less than 5 mV; the first pass
        /// compares against the -99.99 sentinel, so at least two reads are always taken, and after
        /// 5 seconds of instability it throws.
        /// </summary>
        private double OLIFVoltage
        {
            get
            {
                double olifpwrmin = OLIFVoltInit;
                double olifpwr;
                DelayTimer dt = new DelayTimer(5.0);

                do
                {
                    olifpwr = olifpwrmin;
                    olifpwrmin = this.OLIFPower;

                    if (Math.Abs(olifpwrmin - olifpwr) < OLIFPwrThrehold)
                    {
                        return olifpwrmin;  // OL IF Pwr is stable
                    }
                    SystemTimer.Tarry(OLIFADCWait);
                }
                while (!dt.DelayDone());

                throw new Exception("YTOSynthesizerRev1::OLIFVoltage() ADC readings unstable");
            }
        }

        private LODataAcqSegment FirstDataAcqLoSegment
        {
            get
            {
                LODataAcqSegment loSegment = null;
                // Scans LOSegments in order and returns the first data-acquisition segment;
                // resetting loSegment to null on every miss makes the result null when none
                // exists.
                for (int i = 0; i < LOSegments.Length; i++)
                {
                    loSegment = LOSegments[i];
                    if (loSegment.SegmentType == SegmentType.DataAcquisition)
                    {
                        break;  // This will be the first segment for a possible detection sweep
                    }
                    loSegment = null;
                }
                return loSegment;
            }
        }


        private uint OffsetLoopLockStatus
        {
            get
            {
                uint loStatus;

                // A zero first read (locked) is trusted only after a 100 µs wait and a second
                // read; a nonzero first read is returned at once, and callers treat any nonzero
                // result as unlocked.
                if (0 == (loStatus = (uint)(LOStatus & (uint)LOControlValues.OffsetLoopLockMask)))
                {
                    SystemTimer.Tarry(LockWaitPeriod);
                    loStatus = (uint)(LOStatus & (uint)LOControlValues.OffsetLoopLockMask);
                }
                return loStatus;
            }
        }

        /// <summary>
        /// Getter with a side effect: it switches the 4.8 GHz reference to match
        /// m_4800MHzRefRequired and returns the settle time for that switch, or 0 when nothing
        /// changed; with switching disabled by configuration it only turns the reference on if it
        /// is off.
        /// </summary>
        private double RefSigSetupDelay
        {
            get
            {
                double delay = 0;

                if (m_Switch4800MHzReference)
                {
                    if ((null != m_Ref4800MHzClock) && (m_Ref4800MHzClock.SignalOn != m_4800MHzRefRequired))
                    {
                        if (m_4800MHzRefRequired)
                        {
                            delay = Ref4800MHzOnSettle;
                            m_Ref4800MHzClock.SignalOn = true;
                        }
                        else
                        {
                            delay = Ref4800MHzOffSettle;
                            m_Ref4800MHzClock.SignalOn = false;
                        }
                    }
                }
                else
                {
                    if ((null != m_Ref4800MHzClock) && (!m_Ref4800MHzClock.SignalOn))
                    {
                        delay = Ref4800MHzOnSettle;
                        m_Ref4800MHzClock.SignalOn = true;
                    }
                }
                return delay;
            }
        }

        #endregion

        #region Overridden Member Functions

        /// <summary>
        /// Binds every latch to the hardware manager, subscribes the calibration-file handlers and
        /// resolves the fractional-N device, bus controller and signal connections by name; Init,
        /// Shutdown and all programming depend on this having run first.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // thisLO is set before base.Bind runs so status information generated during binding
            // refers to this instance.
            thisLO = this; // required to generate status information

            base.Bind(hwMgr);        

            this.SynthesizerFpgaCodeRev.Bind(hwMgr);
            this.LoJTAGioPort.Bind(hwMgr);

            this.SafeStateLatch.Bind(hwMgr);

            this.LoFaultDetLatch.Bind(hwMgr);
            this.MLPTDacCalLatch.Bind(hwMgr);
            this.OLPTDacCalLatch.Bind(hwMgr);
            this.SRDBiasDacDefLatch.Bind(hwMgr);
            
            this.InterruptsStatusLatch.Bind(hwMgr);
            this.SRQ_StatusLatch.Bind(hwMgr);
            this.InterruptsEnableLatch.Bind(hwMgr);
            this.SRQ_EnableLatch.Bind(hwMgr);
            this.InterruptsClearLatch.Bind(hwMgr);

            this.StatusLatch.Bind(hwMgr);

            this.AdcTemperature.Bind(hwMgr);
            this.AdcMainLoopPreTuneVoltage.Bind(hwMgr);
            this.AnalogMUXInputToAdc.Bind(hwMgr);
            this.AdcMainLoopIntegratorVoltage.Bind(hwMgr);
            this.AdcVcoPowerDetector.Bind(hwMgr);
            this.AdcVcoX2PowerDetector.Bind(hwMgr);
            this.AdcMainCoilSenseVoltage.Bind(hwMgr);
            this.AdcMainLoopIFPowerDetector.Bind(hwMgr);

            this.PretuneOffsetLatch.Bind(hwMgr);
            this.PretuneSlopeLatch.Bind(hwMgr);
            this.StrobeLatch.Bind(hwMgr);
            this.StartCountLatch.Bind(hwMgr);
            this.MainLoopGainControl.Bind(hwMgr);

            this.ControlLatch.Bind(hwMgr);
            this.ControlSSM.Bind(hwMgr);
            this.ControlAnalogMUXChannel.Bind(hwMgr);

            this.OffsetLoopGainControl.Bind(hwMgr);
            this.OffsetLoopPllIntShort.Bind(hwMgr);

            this.StepRateCountLatch.Bind(hwMgr);
            this.StepCountLatch.Bind(hwMgr);
            this.StepStrobeCountLatch.Bind(hwMgr);

            this.DelayCompensationLatch.Bind(hwMgr);
            this.LoadTimerCountLatch.Bind(hwMgr);

            this.LoopControlLatch.Bind(hwMgr);
            this.LoopCtrlPretuneLPF.Bind(hwMgr);

            this.SegmentControlLatch.Bind(hwMgr);

            this.SweepDelayCounterLatch.Bind(hwMgr);
            this.CycleSlipTimerCountLatch.Bind(hwMgr);
            this.UnlockTimerLatch.Bind(hwMgr);

            this.PLL_DirectControl.Bind(hwMgr);
            this.PLL_ACounter.Bind(hwMgr);
            this.PLL_BCounter.Bind(hwMgr);

            this.RefPhaseShiftCtrl.Bind(hwMgr);
            this.Debug.Bind(hwMgr);
            this.PostSweepDelayCounterLatch.Bind(hwMgr);
            this.MainLoopLockAngleDAC.Bind(hwMgr);
            this.OffsetLoopLockAngleDAC.Bind(hwMgr);
            this.SRDBiasDAC.Bind(hwMgr);
            this.MainLoopPhaseDetGainDAC.Bind(hwMgr);
            this.SkipIntSwpCountLatch.Bind(hwMgr);
            this.PretuneDACRead.Bind(hwMgr);
            this.SweepStartUnlockMaskCounter.Bind(hwMgr);
            
            this.ScntrValue.Bind(hwMgr);
            this.SSMState.Bind(hwMgr);
            this.SegmentAdvanceStrobe.Bind(hwMgr);

            this.GateRetraceDelayCount.Bind(hwMgr);

            // Limited Local bindings
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("YTOLOLockAngleDACs") as BasicCalFile;
            // Each calibration file is optional: when the factory returns null no handler is
            // subscribed, and the delegate field stays null so Shutdown skips it.
            if (null != calFile)
            {
                calFile.ItemChanged += m_LockAngleDACs = new BasicCalFile.ItemChangedEventHandler(this.LockAngleDACsRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_PhaseDetGainDAC = new BasicCalFile.ItemChangedEventHandler(this.PhaseDetGainDACRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOPrestoSigmaDeltaOrder") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_YTOPrestoSigmaDeltaOrder = new BasicCalFile.ItemChangedEventHandler(this.YTOPrestoSigmaDeltaOrderRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_PretuneDACDef = new BasicCalFile.ItemChangedEventHandler(this.PretuneDACRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_VCOPretuneDACDef = new BasicCalFile.ItemChangedEventHandler(this.VCOPretuneDACRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACDefaults") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_SRDBiasDACDef = new BasicCalFile.ItemChangedEventHandler(this.SRDBiasDACRowChanged);
            }

            // The YTOLODualLoopEnable file feeds the configuration-options handler; its delegate
            // is stored in m_SRDBiasCenter.
            calFile = AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_SRDBiasCenter = new BasicCalFile.ItemChangedEventHandler(this.YTOLOConfigOptionsRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOUnlockTimers") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_UnlockTimers = new BasicCalFile.ItemChangedEventHandler(this.YTOLOUnlockTimersRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACSettling") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_PretuneDACSettle = new BasicCalFile.ItemChangedEventHandler(this.PretuneDACSettlingRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLODelayCompScaleFactor") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_DelayCompScale = new BasicCalFile.ItemChangedEventHandler(this.DelayCompScaleRowChanged);
            }

            calFile = AlignDataFactory.Instance.GetCalFile("YTOLOLoadTimerTimes") as BasicCalFile;
            if (null != calFile)
            {
                calFile.ItemChanged += m_LoadTimerTimes = new BasicCalFile.ItemChangedEventHandler(this.LoadTimerTimesRowChanged);
            }

            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            StringBuilder hwName = new StringBuilder();
            hwName.Append("LOFracN_");
            hwName.Append(Suffix);
            // The fractional-N device name is the prefix plus this board's Suffix; GetHardware's
            // result is cast directly, so a non-null object of another type would throw here.
            m_FracN = (IFracN)hwMgr.GetHardware(hwName.ToString());
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (null != m_BusCtrl)
            {
                // SRQ events from the bus controller are routed to StatusInterrupt; the handler is
                // kept so Shutdown can detach it.
                m_BusCtrl.SRQnInterrupt += this.m_EventHandler = new EventHandler(this.StatusInterrupt);
            }

            m_Ref100MHzClock = hwMgr.GetHardware("Ref100MHzYTOSynth") as SignalConnection;
            m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
            m_SynthLODrive = hwMgr.GetHardware("SynthLODrive") as SignalConnection;
            m_FreqRef = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReference;
        }
        
        /// <summary>
        /// Brings the board to a known state in a fixed order: suppress unlock reporting, clear the
        /// safe-state latch, run base Init, turn clocks on, check firmware, reset and release the
        /// DCM and Presto reset, write default DAC/loop/segment/PLL values, initialize
        /// fractional-N, then re-enable unlock reporting.
        /// </summary>
        public override void Init()
        {
            this.SuppressUnlockReporting = true;

            // Clear safe state latch
            SafeStateLatch.Set((byte)0);

            // Base initialization runs after the safe-state latch is cleared and before any clock
            // or control latch is touched.
            base.Init();

            if (null != m_hwCapability)
            {
                this.m_hwCapability.AddLOCapabilities(Name, LOCapabilityContainer);
            }

            SRQ_EnableLatch.Set((ushort)0);

            if (null != m_Ref100MHzClock)
            {
                m_Ref100MHzClock.SignalOn = true;
            }
            else
            {
                throw new Exception("YTOSynthesizerRev1::Init() Missing 100 MHz clock");
            }

            if (null != m_Ref4800MHzClock)
            {
                m_Ref4800MHzClock.SignalOn = true;
            }

            if (null != m_SynthLODrive)
            {
                m_SynthLODrive.SignalOn = true;
            }
            else
            {
                throw new Exception("YTOSynthesizerRev1::Init() Missing LO Drive from SAFE");
            }

            UInt16 rev = this.FPGAVersion;

 
            // Firmware older than AutoLockStatusVersion is refused on real hardware; simulated
            // hardware skips this check.
            if ((int)LOControlValues.AutoLockStatusVersion > rev && !SimulatedHardware)
            {
                throw new Exception("YTOSynthesizerRev1::Init() LO FPGA must be updated to 00.00.01.07 or later");

            }

            // Read-modify-write: only the NoiseEnable and AnalogMUX bits survive from the current
            // latch, then the DCM is enabled while the SSM and the reference divider are held in
            // reset.
            LOControl loControl = new LOControl();
            loControl.LatchValue = (uint)ControlLatch.Value;
            loControl.LatchValue &= (uint)LOControlValues.LOControlInitMask;
            loControl.DCM_Enable = 1;
            loControl.SSMMode = (byte)LOControlValues.SSM_Reset;
            loControl.RefDividerSyncReset = (byte)LOControlValues.SSM_Reset;

            // Which bit acts as the Presto reset depends on revision: below
            // RemappedPrestoResetP1Version, or from FirstP2Version up to
            // RemappedPrestoResetP2Version - 1, it is NoiseEnable; for example revision 294 uses
            // NoiseEnable and revision 300 uses PrestoReset.
            if ((rev < (int)LOControlValues.RemappedPrestoResetP1Version) || (((int)LOControlValues.FirstP2Version <= rev) && (rev < (int)LOControlValues.RemappedPrestoResetP2Version)))
            {
                // Presto Reset is controlled by NoiseFilterEnable on early P1 and P2 FPGA's
                loControl.NoiseEnable = 1;  
            }
            else
            {
                loControl.PrestoReset = (byte)LOControlValues.PrestoRst;
            }

            ControlLatch.Set(loControl.LatchValue);
            DelayTimer maxDCMWait = new DelayTimer(ProgramLOControllerLockWait);
            // Busy-waits with no sleep until the DCM lock bits clear, throwing after
            // ProgramLOControllerLockWait (1 s).
            while (0 != (LOStatus & (uint)LOControlValues.DCMLockBitsMask))
            {
                if (maxDCMWait.DelayDone())
                {
                    throw new Exception("YTOSynthesizerRev1::Init() DCM Unlock Error");
                }
            }

            // Releases whichever reset bit was asserted above; the SSM and divider resets stay set
            // in the value written next.
            if ((rev < (int)LOControlValues.RemappedPrestoResetP1Version) || (((int)LOControlValues.FirstP2Version <= rev) && (rev < (int)LOControlValues.RemappedPrestoResetP2Version)))
            {
                loControl.NoiseEnable = 0;
            }
            else
            {
                loControl.PrestoReset = (byte)LOControlValues.PrestoRun;
            }

            ControlLatch.Set(loControl.LatchValue);
            // The unlock timer count is 0 here unless the unlock timers calibration row has
            // already fired.
            UnlockTimerLatch.Set(m_UnlockTimerCount);
            RefPhaseShiftCtrl.Set((byte)LOControlValues.DisableRefPhaseShiftCtrl);
            StepCountLatch.Set((ushort)0);

            MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
            OffsetLoopLockAngleDAC.Set(m_OfstLoopLockAngle);
            MainLoopPhaseDetGainDAC.Set(m_MainLoopPhaseDetGain_DLW);
            // SRD bias starts at mid-range; the lock-angle and phase gain DACs take their
            // calibration values or the 128 defaults.
            SRDBiasDAC.Set((byte)SrdBiasDacMidRange);

            // Every segment-control field is zero except the reference select of 7.
            SegmentControl mainSegmentControl = new SegmentControl();
            mainSegmentControl.RefSelect = 7;
            SegmentControlLatch.Set(mainSegmentControl.LatchValue);

            // Default loop control for the first lock; VCOAutoTuneEnabled is used purely as the
            // value 1 for both polarity bits.
            LoopControl mainLoopControl = new LoopControl();
            mainLoopControl.OffsetFilterBand = (byte)LOControlValues.OffsetLoopFilterBandInit;
            mainLoopControl.PretuneLPFctrl = (byte)LOControlValues.PretuneLPFNarrow;
            mainLoopControl.ML_LoopPolarity = (byte)LOControlValues.VCOAutoTuneEnabled;
            mainLoopControl.OL_LoopPolarity = (byte)LOControlValues.VCOAutoTuneEnabled;
            mainLoopControl.OL_IF_Filter = 1;
            mainLoopControl.OL_Atten = (byte)LOControlValues.OffsetLoopAttenInit;
            mainLoopControl.OL_IF1_LPF_Select = (byte)LOControlValues.OL_IF1_LPF_3_8GHz;

            LoopControlLatch.Set(mainLoopControl.LatchValue);

            PostSweepDelayCounterLatch.Set(0u);
            PLL_ACounter.Set((ushort)LOControlValues.PLLACountInit);
            PLL_BCounter.Set((ushort)LOControlValues.PLLBCountInit);
            // Two successive writes go to the same PLL_DirectControl latch, PLLRefCountInit then
            // PLLFunctionInit; the A and B counts of 8 and 22 correspond to N = 22 × 16 + 8 = 360
            // under SetADF4113NCount's split.
            PLL_DirectControl.Set((uint)LOControlValues.PLLRefCountInit);
            PLL_DirectControl.Set((uint)LOControlValues.PLLFunctionInit);
            // Strobes the loop and segment control words written above into the controller.
            StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
            Debug.Set((byte)0);

            if (null != m_FracN)
            {
                m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, YTOSynthLODataAcqSegment.SingleLoopRefFreq);
            }

            // Unlock reporting comes back on before the final firmware check, so a throw below
            // leaves a fully initialized board with reporting enabled.
            this.SuppressUnlockReporting = false;

            // This second revision check runs after all hardware setup and, like the first, is
            // skipped on simulated hardware.
            if (((int)LOControlValues.StopFreqHoldWorksP1Version > rev) && (!SimulatedHardware))
            {
                throw new Exception("YTO LO FPGA should be updated to 00.00.02.13 or later");
            }
        }

        /// <summary>
        /// Undoes Bind's subscriptions: SRQ is disabled first so no interrupt arrives mid-teardown,
        /// then the bus event and each non-null calibration handler are removed by looking the file
        /// up again by name, and base Shutdown runs last.
        /// </summary>
        public override void Shutdown()
        {
            SRQ_EnableLatch.Set((ushort)0);
            if (null != m_BusCtrl && null != m_EventHandler)
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }
            m_EventHandler = null;

            if (null != m_LockAngleDACs)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOLockAngleDACs") as BasicCalFile).ItemChanged -= m_LockAngleDACs;
                m_LockAngleDACs = null;
            }

            if (null != m_PhaseDetGainDAC)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC") as BasicCalFile).ItemChanged -= m_PhaseDetGainDAC;
                m_PhaseDetGainDAC = null;
            }

            // m_PretuneDAC, m_VCOPretuneDAC and m_SRDBiasDACAlign are set only by
            // SetupAlignmentEventHandler, so they are usually null here.
            if (null != m_PretuneDAC)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOPretuneCal") as BasicCalFile).ItemChanged -= m_PretuneDAC;
                m_PretuneDAC = null;
            }

            if (null != m_PretuneDACDef)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults") as BasicCalFile).ItemChanged -= m_PretuneDACDef;
                m_PretuneDACDef = null;
            }

            if (null != m_YTOPrestoSigmaDeltaOrder)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOPrestoSigmaDeltaOrder") as BasicCalFile).ItemChanged -= m_YTOPrestoSigmaDeltaOrder;
                m_YTOPrestoSigmaDeltaOrder = null;
            }

            if (null != m_VCOPretuneDAC)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACAlign") as BasicCalFile).ItemChanged -= m_VCOPretuneDAC;
                m_VCOPretuneDAC = null;
            }

            if (null != m_VCOPretuneDACDef)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults") as BasicCalFile).ItemChanged -= m_VCOPretuneDACDef;
                m_VCOPretuneDACDef = null;
            }

            if (null != m_SRDBiasDACAlign)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACAlign") as BasicCalFile).ItemChanged -= m_SRDBiasDACAlign;
                m_SRDBiasDACAlign = null;
            }

            if (null != m_SRDBiasDACDef)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACDefaults") as BasicCalFile).ItemChanged -= m_SRDBiasDACDef;
                m_SRDBiasDACDef = null;
            }

            if (null != m_SRDBiasCenter)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile).ItemChanged -= m_SRDBiasCenter;
                m_SRDBiasCenter = null;
            }

            if (null != m_UnlockTimers)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOUnlockTimers") as BasicCalFile).ItemChanged -= m_UnlockTimers;
                m_UnlockTimers = null;
            }

            if (null != m_PretuneDACSettle)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACSettling") as BasicCalFile).ItemChanged -= m_PretuneDACSettle;
                m_PretuneDACSettle = null;
            }

            if (null != m_DelayCompScale)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLODelayCompScaleFactor") as BasicCalFile).ItemChanged -= m_DelayCompScale;
                m_DelayCompScale = null;
            }

            if (null != m_LoadTimerTimes)
            {
                (AlignDataFactory.Instance.GetCalFile("YTOLOLoadTimerTimes") as BasicCalFile).ItemChanged -= m_LoadTimerTimes;
                m_LoadTimerTimes = null;
            }

            base.Shutdown();

        }

        public override bool IsProgramable()
        {
            bool programable = false;

            if (null != m_BusCtrl)
            {
                // Field programming needs both a JTAG-capable bus controller and a bound JTAG port
                // latch; without a bus controller the answer is false.
                programable = m_BusCtrl.JTAGcapable() && LoJTAGioPort.Bound;
            }

            return programable;
        }

        /// <summary>
        /// Uses the board's own JTAG path when available and otherwise defers to the base
        /// implementation.
        /// </summary>
        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                m_BusCtrl.AssemblyUpdate(srcFile, LoJTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }


        /// <summary>
        /// Runs on an SRQ event and handles only the first matching event in priority order
        /// LockError, Relock, FailToLock, FailToLockRelock, toggling the enable mask between each
        /// error and its recovery interrupt; for example mask 0x44 with LockError pending becomes
        /// 0x440.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // Ignores the event unless some interrupt is enabled in software and the hardware SRQ
            // status is nonzero.
            if ((0 != m_SRQnMask) && (0 != SRQStatus))
            {
                SRQ_EnableLatch.Set((ushort)0);
                int misc4 = InterruptRegister;
                // Only status bits that are currently enabled are considered, so pending but
                // disabled bits are neither reported nor cleared here.
                ushort misc16 = (ushort)(misc4 & InterruptEnableMask);
                if (0 != (misc16 & LOInterrupts.LockErrorTrue))
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer: LockError interrupt");

                    ReportUnlock();

                    InterruptClear = LOInterrupts.LockErrorTrue;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~LOInterrupts.LockErrorTrue) | LOInterrupts.RelockTrue);
                }
                else if (0 != (misc16 & LOInterrupts.RelockTrue))
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: Relock interrupt");

                    ReportClearUnlock();

                    InterruptClear = LOInterrupts.RelockTrue;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~LOInterrupts.RelockTrue) | LOInterrupts.LockErrorTrue);
                }
                else if (0 != (misc16 & LOInterrupts.FailToLockErrorTrue))
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer: FailToLock interrupt");

                    ReportUnlock();

                    InterruptClear = LOInterrupts.FailToLockErrorTrue;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~LOInterrupts.FailToLockErrorTrue) | LOInterrupts.FailToLockRelockTrue);
                }
                else if (0 != (misc16 & LOInterrupts.FailToLockRelockTrue))
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: FailToLock Relock interrupt");

                    ReportClearUnlock();

                    InterruptClear = LOInterrupts.FailToLockRelockTrue;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~LOInterrupts.FailToLockRelockTrue) | LOInterrupts.FailToLockErrorTrue);
                }
                else
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: Unanticipated interrupt");

                    // For anything else, every enabled pending bit except LockError, FailToLock
                    // and Relock is cleared, and the enable mask is reduced to the four
                    // lock-related bits.
                    InterruptClear = (ushort)(misc16 & ~(LOInterrupts.LockErrorTrue + LOInterrupts.FailToLockErrorTrue + LOInterrupts.RelockTrue));
                    InterruptEnableMask = (ushort)(InterruptEnableMask & (LOInterrupts.LockErrorTrue + LOInterrupts.FailToLockErrorTrue + LOInterrupts.RelockTrue + LOInterrupts.FailToLockRelockTrue));
                }
            }
        }


        /// <summary>
        /// Walks every LO segment and, after each data-acquisition segment, inserts transition
        /// segments leading to the following LO segment, which is the next one in the same entry or
        /// the first of the next entry; at the end it appends a wrap-around transition from the
        /// last target back to the very first segment.
        /// </summary>
        public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
            //if last segment is a Zero Span, then we need to have different first segment as last.
            LODataAcqSegment firstSegment = null;
            LODataAcqSegment lastSegment = null;
            LODataAcqSegment nextSegment;
            SweepSegmentInfo segment = null;
            for (int i = 0; i < segments.Length; i++)
            {
                segment = segments[i];
                int j = 0;
                while (j < segment.LOSegments.Count)
                {
                    LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[j];
                    if (firstSegment == null)
                        firstSegment = loSegment;
                    if (loSegment.SegmentType == SegmentType.DataAcquisition)
                    {
                        // The last LO segment of the last entry gets no forward transition; it
                        // becomes the source of the wrap-around transition added after the loop.
                        if ((segment.LOSegments.Count - 1) == j)
                        {
                            if (i == (segments.Length - 1))
                            {
                                lastSegment = loSegment;
                                j++;
                                continue;   // Done with the sweep
                            }
                            SweepSegmentInfo nextSegmentInfo = segments[i + 1];
                            nextSegment = (LODataAcqSegment)nextSegmentInfo.LOSegments[0]; // Bump up to the next sweep's first LO segment
                        }
                        else
                        {
                            nextSegment = (LODataAcqSegment)segment.LOSegments[j + 1]; // Bump up to this sweep's second LO segment
                        }
                        lastSegment = nextSegment;

                        foreach (LODataAcqSegment transitionSegment in CalcTransitionSegments(loSegment, nextSegment))
                        {
                            // Pre-incrementing j places each transition right after the current
                            // segment, and the j++ below then steps past the inserted ones so they
                            // are not visited as sources.
                            segment.LOSegments.Insert(++j, transitionSegment);
                        }
                    }
                    j++;
                }
            }

            if (firstSegment != null)
            {
                // The wrap-around is skipped only when the whole sweep is one LO segment that is
                // zero span or pulse-gated; it is appended to the last SweepSegmentInfo, the value
                // segment holds after the loop.
                if (firstSegment != lastSegment || ((firstSegment.SweepMode & LOSweepMode.ZeroSpan) == 0 && firstSegment.GateMethod != GateMethod.Pulsed))
                {
                    foreach (LODataAcqSegment TransitionSegment in CalcTransitionSegments(lastSegment, firstSegment))
                    {
                        segment.LOSegments.Insert(segment.LOSegments.Count, TransitionSegment);
                    }
                }
            }
        }

        /// <summary>
        /// When the NF divider status bit is clear, first tunes 200 MHz below band 0's stop up to
        /// four times (i runs 0..3) until the bit sets, with SpecifyLOFreqs forced true and
        /// restored afterwards even on failure; then the full sweep is programmed into segment RAM.
        /// </summary>
        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {

            if (0 == (LOStatus & (uint)LOControlValues.NFDividerStatus))
            {
                int i = 0;
                bool userSpecifiedLOFreqs = SpecifyLOFreqs;

                try
                {
                    SpecifyLOFreqs = true;

                    BandBreakInfo bandInfo = (BandBreakInfo)BandBreaks["0"];
                    double preTuneStart = bandInfo.Stop - (int)LOControlValues.BandEdgeOffset * 1e6;

                    do
                    {
                        Tune(preTuneStart);
                        if (0 != (LOStatus & (uint)LOControlValues.NFDividerStatus))
                        {
                            break;
                        }
                    }
                    while (i++ < 3);

                    SpecifyLOFreqs = userSpecifiedLOFreqs;

                }
                catch
                {
                    // Failures of the pre-tune are swallowed; the flag is restored and the full
                    // sweep setup below still runs.
                    SpecifyLOFreqs = userSpecifiedLOFreqs;
                }

            }

            SetupFullSweep(segments, true); 
        }
        /// <summary>
        /// This board only accepts segment-based sweeps, so the simple start/stop interface always
        /// throws.
        /// </summary>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
            throw new Exception("YTOSynthesizerRev1::SetupSweep() Not implemented for this object");
        }

        /// <summary>
        /// A plain tune uses single-loop wide mode.
        /// </summary>
        public override void Tune(double centerFrequency)
        {
            Tune(centerFrequency, LOMode.SingleLoopWide);
        }

        /// <summary>
        /// Acts only when ControlSSM does not already read 1 (reset); it then puts the SSM in
        /// reset, disables every interrupt and clears all pending ones before flushing queued bus
        /// writes or, without a bus controller, sleeping 10 ms.
        /// </summary>
        public override void DisableSSM()
        {
            if (1 != ControlSSM.Value)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");

                ControlSSM.Set((uint)LOControlValues.SSM_Reset);
                InterruptEnableMask = 0;
                InterruptClear = 0;
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.SyncIo();
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Reads the control latch and, unless the tested bits already equal exactly
        /// RefDividerSyncReset plus DCM_Enable, clears all tested bits (including SSMMode, so the
        /// SSM runs) and sets those two; pending interrupts are cleared and LockError plus
        /// FailToLock enabled before the latch write.
        /// </summary>
        public override void EnableSSM()
        {
            UInt32 latchValue = 0;

            ControlLatch.Get(ref latchValue);
            if (((uint)LOControlValues.LOControlSSMEnableSetMask) !=
                (((uint)LOControlValues.LOControlSSMEnableTestMask) & latchValue))
            {
                PhysicsTrace.Trace(TraceEventType.Resume, "Enable SSM");

                latchValue &= ~(uint)LOControlValues.LOControlSSMEnableTestMask;
                latchValue |= (uint)LOControlValues.LOControlSSMEnableSetMask;

                InterruptClear = 0;
                InterruptEnableMask = LOInterrupts.FailToLockErrorTrue | LOInterrupts.LockErrorTrue;
                ControlLatch.Set(latchValue);

                if (null != m_BusCtrl)
                {
                    m_BusCtrl.SyncIo();
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// When the base reports the start counter needs a reset, the SSM is stopped, the
        /// fractional-N device returns to segment 1 and the start counter is zeroed and strobed;
        /// the else branch handles a two-segment block with exactly one swept or stepped
        /// data-acquisition segment by advancing the sequencer once if its counter is nonzero.
        /// </summary>
        public override void ResetStartCounter()
        {
            if (StartCounterNeedsReset)
            {
                DisableSSM();

                if (null != m_FracN)
                {
                    m_FracN.SetSegment(1);
                }
                StartCountLatch.Set((ushort)0);
                StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);


                if (null != m_BusCtrl)
                {
                    m_BusCtrl.SyncIo();
                }
            }
            else
            {
                // One final condition to detect -
                // Means only 1 detection segment in the LO Control Block and first segment is not a detection segment
                uint noDetSeg = 0;
                if (2 == LOSegments.Length)
                {
                    for (int i = 0; i < LOSegments.Length; i++)
                    {
                        LODataAcqSegment loSegment = LOSegments[i];
                        if (SegmentType.DataAcquisition == loSegment.SegmentType)
                        {
                            // Counts only data-acquisition segments that are neither tune nor zero
                            // span.
                            if (0 == (loSegment.SweepMode & LOSweepMode.Tune))
                            {
                                if (0 == ((uint)loSegment.SweepMode & (uint)LOSweepMode.ZeroSpan))
                                {
                                    noDetSeg++;
                                }
                            }
                        }
                    }
                    ulong noDetSegCount = ScntrValue.Value;
                    if ((1 == noDetSeg) && (0 != noDetSegCount))
                    {
                        SegmentAdvanceStrobe.Set(1);
                    }
                }
            }
        }


        /// <summary>
        /// Forces the SRD bias DAC to the caller's value, turns center mode off, tunes in dual-loop
        /// wide mode and returns the first data-acquisition segment; an offset-loop lock error, or
        /// any other failure, restores the computed SRD mode before rethrowing, while on success
        /// the forced value stays until OffsetLoopRestore.
        /// </summary>
        public override YTOSynthLODataAcqSegment OffsetLoopTuneAndLock(double LOTuneFreq, int SRDBiasDACval)
        {
            YTOSynthLODataAcqSegment loSegment = null;
            try
            {
                m_UseSrdBiasCenter = false;
                SrdBiasDac = SRDBiasDACval;
                Tune(LOTuneFreq, LOMode.DualLoopWide);
                loSegment = (YTOSynthLODataAcqSegment)FirstDataAcqLoSegment;
                uint lockStatus;
                if (0 != (lockStatus = OffsetLoopLockStatus))
                {
                    throw new Exception(String.Format("YTOSynthesizerRev1::OffsetLoopTuneAndLock(): Offset loop lock error.  LOStatus = 0x{0:x}", lockStatus));
                }
            }
            catch (Exception e)
            {
                SrdBiasDac = SrdBiasDacFreqSetting;
                m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
                throw e;
            }
            return loSegment;
        }

        /// <summary>
        /// Returns the SRD bias DAC to coefficient mode (-1) and center mode to its configured
        /// value.
        /// </summary>
        public override void OffsetLoopRestore()
        {
            SrdBiasDac = SrdBiasDacFreqSetting;
            m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
        }

        /// <summary>
        /// Servos the main-loop pretune DAC until the main-loop integrator voltage rounds to zero;
        /// the starting word comes from the start bus frequency, e.g. FreqBus 40960, slope 100,
        /// offset 1000 gives 40960 × 100 / 4096 + 1000 + 0.5 = 2000.5 → 2000, and the method
        /// returns the bus frequency, not the DAC word.
        /// </summary>
        public override int ZeroMLIntegratorVoltage()
        {
            int returnVal;
            int deltaDAC;
            double ML_IntVolt;
            int iDAC;
            ushort dacvalue = 0;

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                PretuneDACRead.Get(ref dacvalue);
                String.Format("YTOSynthesizerRev1::ZeroMLIntegratorVoltage(): Start, DAC Read = {0:D}", dacvalue);
            }
            // The previous pretune word is saved so a failed search can restore it.
            returnVal = this.m_iPretuneOffset;

            LODataAcqSegment firstMeasurementSegment = FirstDataAcqLoSegment;

            // Calculate the based virtual register number to start the re-tuning with
            // This is done by scaling the start frequency of the LO sweep
            // to the specified virtual register scale

            FracNSweepInfo PreSweepInfo = ProgramFracNSweepInfo(firstMeasurementSegment);

            // Force Presto to use a wider lockup bandwidth to reduce overload
            LoopCtrlPretuneLPF.Set((uint)LOControlValues.PretuneLPFWide);

            int loStartBusFreq = PreSweepInfo.Start.FreqBus;
            // Integer division is avoided because loStartBusFreq times the double slope is already
            // a double before dividing by 4096.
            this.m_iPretuneOffset = (int)((loStartBusFreq * m_PretuneDacSlope) / (int)LOControlValues.MLPreTuneSlopeDiv + m_PretuneDacOffset + 0.5);
            // A starting word outside 0..16383 falls back to mid scale 8192 rather than failing.
            if ((0 > this.m_iPretuneOffset) || ((int)LOControlValues.MLPreTuneDACMax < this.m_iPretuneOffset))
            {
                this.m_iPretuneOffset = (int)LOControlValues.MLPreTuneDACMid;
            }
            iDAC = this.m_iPretuneOffset;

            DirectSetMLPretuneDAC();

            ML_IntVolt = this.MLIntegratorVoltage;

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                PretuneDACRead.Get(ref dacvalue);
                String.Format("DAC = {0:D}, DAC Read = {0:D}, ", m_iPretuneOffset, dacvalue);
                String.Format("Vint = {0:F}, Vtune = {1:F}", ML_IntVolt, this.MLPreTuneVoltage);
            }
            int loopCount = (int)LOControlValues.MLPreTuneLoopMax;
            deltaDAC = DeltaOffset(ML_IntVolt);
            // The loop ends when DeltaOffset rounds to zero, which with the step factor of 10
            // happens once |error| is below 0.05 V; for example 0.04 V gives 0.4 + 0.5 → 0.
            while ((Math.Abs(ML_IntVolt) > 0.0) && (Math.Abs(deltaDAC) > 0))
            {
                this.m_iPretuneOffset += deltaDAC;
                // Aborts if the word drifts more than 10000 from its start, leaves 0..16383, or
                // more than 200 adjustments have been made; the DAC is then driven to 0 and
                // m_iPretuneOffset is restored before throwing.
                if ((Math.Abs(this.m_iPretuneOffset - iDAC) > 10000) ||
                    (0 > this.m_iPretuneOffset) || ((int)LOControlValues.MLPreTuneDACMax < this.m_iPretuneOffset) || (0 > --loopCount))
                {
                    this.m_iPretuneOffset = 0;
                    DirectSetMLPretuneDAC();
                    this.m_iPretuneOffset = returnVal;
                    throw new Exception("YTOSynthesizerRev1::ZeroMLIntegratorVoltage ML Pretune Offset out of range");
                }

                DirectSetMLPretuneDAC();
                ML_IntVolt = this.MLIntegratorVoltage;
                deltaDAC = DeltaOffset(ML_IntVolt);

                if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                {
                    PretuneDACRead.Get(ref dacvalue);
                    String.Format("DAC = {0:D}, DAC Read = {0:D}, ", this.m_iPretuneOffset, dacvalue);
                    String.Format("Vint = {0:F}, Vtune = {1:F}", ML_IntVolt, this.MLPreTuneVoltage);
                }
            }

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {

                PretuneDACRead.Get(ref dacvalue);
                String.Format("Final DAC = {0:D}, DAC Read = {0:D}, ", this.m_iPretuneOffset, dacvalue);
                String.Format("Vint = {0:F}, Vtune = {1:F}", ML_IntVolt, this.MLPreTuneVoltage);
            }

            // The settled word remains in m_iPretuneOffset and in hardware; only the bus frequency
            // is returned.
            return loStartBusFreq;
        }   

        /// <summary>
        /// Steps the SRD bias DAC across dacVal ± dacExcursion (clipped to 0..255), waiting 25 ms
        /// per step, and tracks the highest offset-loop IF voltage; sameCount counts readings equal
        /// to that maximum, so a flat top is centered, e.g. 1.0, 1.2, 1.2, 1.2, 1.1 at DAC 10..14
        /// gives best 11, sameCount 3 → 11 + 3/2 = 12.
        /// </summary>
        public override ushort PeakSRDBiasDAC(int dacVal, int dacExcursion, ref double maxOlIfVolts)
        {
            int returnDacVal = dacVal;
            int sameCount = 0;

            double minOlIfVolts = OLIFVoltInit;
            double max2olifpwr = OLIFVoltInit;
            double max3olifpwr = OLIFVoltInit;

            // maxOlIfVolts starts at the sentinel so the first valid reading always replaces it.
            maxOlIfVolts = OLIFVoltInit;

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("PeakSRDBiasDAC: DAC {0:d}, Excursion {1:d}", dacVal, dacExcursion));
            }

            for (int DAC = (dacVal - dacExcursion); DAC <= (dacVal + dacExcursion); DAC++)
            {
                if ((0 <= DAC) && (255 >= DAC))
                {
                    SRDBiasDAC.Set((byte)DAC);
                    StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                    // Each step must settle before the offset loop and IF power are read.
                    this.IoWait(SRDBiasDacWait);

                    // Shifts the history: max3olifpwr becomes the reading two steps back and
                    // max2olifpwr the previous reading.
                    max3olifpwr = max2olifpwr;
                    max2olifpwr = minOlIfVolts;

                    // An unlocked offset loop scores as the -99.99 sentinel, so unlocked DAC
                    // values can never win the search.
                    if (0 == (OffsetLoopLockStatus))
                    {
                        minOlIfVolts = OLIFVoltage;
                    }
                    else
                    {
                        minOlIfVolts = OLIFVoltInit;
                    }

                    // sameCount of 0 marks the first in-range sample, which is accepted
                    // unconditionally.
                    if ((minOlIfVolts > maxOlIfVolts) || (0 == sameCount))  //Electron peaks ...
                    {
                        returnDacVal = DAC;
                        maxOlIfVolts = minOlIfVolts;
                        sameCount = 1;
                    }
                    else if (minOlIfVolts < maxOlIfVolts) //Electron peaks ...
                    {
                        // A drop below the maximum flips sameCount negative but keeps its
                        // magnitude, so the plateau width is remembered.
                        sameCount = -1 * Math.Abs(sameCount);
                    }
                    else  // same OLIFV 
                    {
                        if (sameCount > 0)
                        {
                            sameCount++;
                        }
                        else if (sameCount < 0) // Bracketing a Peak
                        {
                            // After a drop, returning to the maximum when the reading two back
                            // also equaled it (and the previous reading was valid) counts the dip
                            // and this sample into the plateau: sameCount becomes positive and
                            // grows by 2.
                            if ((max3olifpwr == maxOlIfVolts) && (max2olifpwr > OLIFVoltInit))
                            {
                                sameCount *= -1;
                                sameCount++;
                                sameCount++;
                            }
                            else if ((max3olifpwr < maxOlIfVolts) && (1 == Math.Abs(sameCount)) && (max3olifpwr < max2olifpwr)) // Start of a plateau
                            {
                                // After a single-sample maximum followed by a drop, a reading
                                // equal to the maximum whose two-back reading was lower both than
                                // the maximum and than the previous reading starts a new plateau
                                // at this DAC.
                                returnDacVal = DAC;
                                maxOlIfVolts = minOlIfVolts;
                                sameCount = 1;
                            }
                        }
                        else
                        {
                            throw new Exception("YTOSynthesizerRev1::PeakSRDBiasDAC() Logic error");
                        }
                    }

                    if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                    {
                        StringBuilder strbld = new StringBuilder();
                        strbld.Append(String.Format("This DAC {0:d}, Volts: {1:F6}", DAC, minOlIfVolts));
                        strbld.Length = 0;
                        strbld.Capacity = 0;
                        strbld.Append(String.Format("Best DAC: {0:d}, Max Volts: {1:F6}, Same Count: {2:d}", returnDacVal, maxOlIfVolts, sameCount));
                    }
                }
            }

            // Integer half of the plateau length, sign ignored: sameCount 3 or -3 both add 1, and
            // 1 adds 0.
            returnDacVal += Math.Abs(sameCount) / 2;

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("PeakSRDBiasDAC Returned DAC Value: {0:d}", returnDacVal));
            }

            return (ushort)returnDacVal;
        }

        /// <summary>
        /// Mirror of PeakSRDBiasDAC that seeks the lowest offset-loop IF voltage; unlocked readings
        /// score 99.99 so they never win, and the result is also moved to the center of a flat
        /// bottom.
        /// </summary>
        public override ushort PitSRDBiasDAC(int dacVal, int dacExcursion, ref double minOlIfVolts)
        {
            int returnDacVal = dacVal;
            int sameCount = 0;
            // Starting the running values at 99.99 makes any valid reading lower than them.
            double olifpwr = Math.Abs(OLIFVoltInit);

            minOlIfVolts = Math.Abs(OLIFVoltInit);
            double max2olifpwr = Math.Abs(OLIFVoltInit);
            double max3olifpwr = Math.Abs(OLIFVoltInit);

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("PitSRDBiasDAC: DAC {0:d}, Excursion {1:d}", dacVal, dacExcursion));
            }

            for (int DAC = (dacVal - dacExcursion); DAC <= (dacVal + dacExcursion); DAC++)
            {
                if ((0 <= DAC) && (255 >= DAC))
                {
                    SRDBiasDAC.Set((byte)DAC);
                    StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                    this.IoWait(SRDBiasDacWait);

                    max3olifpwr = max2olifpwr;
                    max2olifpwr = olifpwr;

                    if (0 == (OffsetLoopLockStatus))
                    {
                        olifpwr = OLIFVoltage;
                    }
                    else
                    {
                        olifpwr = Math.Abs(OLIFVoltInit);
                    }

                    // The first in-range sample is always accepted, as in the peak search.
                    if ((olifpwr < minOlIfVolts) || (0 == sameCount))
                    {
                        returnDacVal = DAC;
                        minOlIfVolts = olifpwr;
                        sameCount = 1;
                    }
                    else if (olifpwr > minOlIfVolts)
                    {
                        sameCount = -1 * Math.Abs(sameCount);
                    }
                    else  // same OLIFV 
                    {
                        if (sameCount > 0)
                        {
                            sameCount++;
                        }
                        else if (sameCount < 0) // on plateau now
                        {
                            // Mirror of the peak case: a return to the minimum two samples after
                            // it extends the plateau by the dip and this sample.
                            if (((max3olifpwr == minOlIfVolts) && (max2olifpwr < Math.Abs(OLIFVoltInit))))
                            {
                                sameCount *= -1;
                                sameCount++;
                                sameCount++;
                            }
                            else if ((max3olifpwr > minOlIfVolts) && (1 == Math.Abs(sameCount)) && (max3olifpwr > max2olifpwr)) // Back down in plateau
                            {
                                returnDacVal = DAC;
                                minOlIfVolts = olifpwr;
                                sameCount = 1;
                            }
                        }
                        else
                        {
                            throw new Exception("YTOSynthesizerRev1::PitSRDBiasDAC() Logic error");
                        }
                    }

                    if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                    {
                        StringBuilder strbld = new StringBuilder();
                        strbld.Append(String.Format("This DAC {0:d}, Volts: {1:F6}", DAC, olifpwr));
                        strbld.Length = 0;
                        strbld.Capacity = 0;
                        strbld.Append(String.Format("Best DAC: {0:d}, Min Volts: {1:F6}, Same Count: {2:d}", returnDacVal, minOlIfVolts, sameCount));
                    }
                }
            }

            // Same centering rule as the peak search: add half of |sameCount|.
            returnDacVal += Math.Abs(sameCount) / 2;

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("PitSRDBiasDAC Returned DAC Value: {0:d}", returnDacVal));
            }

            return (ushort)returnDacVal;
        }

        /// <summary>
        /// Refines the peak around dacCenter, then steps by |dacInc| from there in the direction of
        /// vector's sign until the DAC leaves 0..255, watching rises and falls; each fall after a
        /// rise is refined with PeakSRDBiasDAC, and the search stops at a refined peak within 0.1 V
        /// of the first peak's voltage.
        /// </summary>
        public override ushort SRDBiasDACPeakNext(int vector, int dacCenter, int dacInc, ref double volts)
        {
            double peakVolts = 0;
            double last_Peak_Volts;
            double deltaOLIFVolts;
            double max_OLIFV = OLIFVoltInit;
            int searchDirection;
            int startSign;
            int sameCount = 0;
            int loopEnd;
            int DAC;
            int returnDAC = dacCenter;

            volts = OLIFVoltInit;

            // dacCenter is replaced by the refined peak, and peakVolts holds its voltage as the
            // reference for later peaks.
            dacCenter = (int)this.PeakSRDBiasDAC(dacCenter, dacInc, ref peakVolts);
            last_Peak_Volts = peakVolts;

            // A positive vector searches upward; zero or negative searches downward.
            if (0 < vector)
            {
                loopEnd = dacCenter + Math.Abs(dacInc);
                startSign = 1;
            }
            else
            {
                loopEnd = dacCenter - Math.Abs(dacInc);
                startSign = -1;
            }
            searchDirection = startSign * Math.Abs(dacInc);

            for (DAC = loopEnd; ((0 <= DAC) && (255 >= DAC)); DAC += searchDirection)
            {
                SRDBiasDAC.Set((byte)DAC);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                this.IoWait(SRDBiasDacWait);

                if (0 == (OffsetLoopLockStatus))
                {
                    deltaOLIFVolts = OLIFVoltage;
                }
                else
                {
                    deltaOLIFVolts = OLIFVoltInit;
                }

                if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                {
                    StringBuilder strbld = new StringBuilder();
                    strbld.Append(String.Format("SRDBiasDACPeakNext This DAC {0:d}, Volts: {1:F6}", DAC, deltaOLIFVolts));
                }

                // A lower reading while climbing means the previous step was a peak; it is refined
                // around DAC minus one step, and its voltage lands in volts.
                if ((0 < sameCount) && (last_Peak_Volts > deltaOLIFVolts))  // found peak
                {
                    returnDAC = (int)this.PeakSRDBiasDAC((DAC - searchDirection), (int)dacInc, ref volts);

                    // A peak within NextPeakThreshold of the first one ends the search with that
                    // peak's DAC.
                    if ((peakVolts - volts) < NextPeakThreshold)
                    {
                        break;  // the increment is too small to climb one or two hills
                    }
                    sameCount = -1;
                }
                else if ((0 > sameCount) && (last_Peak_Volts < deltaOLIFVolts))  // found pit
                {
                    sameCount = 1;
                }
                else if (0 == sameCount) // so that it can get started
                {
                    // The first step only establishes direction; an equal reading leaves sameCount
                    // at 0 and the next step tries again.
                    if (last_Peak_Volts > deltaOLIFVolts)
                    {
                        sameCount = -1;
                    }
                    else if (last_Peak_Volts < deltaOLIFVolts)
                    {
                        sameCount = 1;
                    }
                }

                // Independently tracks the highest stepped reading, which overwrites returnDAC on
                // later steps and becomes the seed for the final refinement.
                if (deltaOLIFVolts > max_OLIFV)
                {
                    returnDAC = DAC;
                    max_OLIFV = deltaOLIFVolts;
                }
                last_Peak_Volts = deltaOLIFVolts;
            }

            // volts is still the sentinel only if no fall after a rise was ever refined.
            if (OLIFVoltInit == volts) // Huston, we have a problem ...
            {
                throw new Exception("YTOSynthesizerRev1::SRDBiasDACPeakNext() No Peaks Found");
            }

            // Reached when no refined peak came close enough; the final refinement is centered on
            // returnDAC, which is either the last refined peak or a later step that read higher.
            if ((peakVolts - volts) >= NextPeakThreshold)
            {
                returnDAC = (int)this.PeakSRDBiasDAC(returnDAC, dacInc, ref volts);
            }

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("SRDBiasDACPeakNext Peak DAC {0:d}, Volts: {1:F6}", returnDAC, volts));
            }

            return (ushort)returnDAC;
        }

        /// <summary>
        /// Coarse scan from 0 to 255 in steps of dacInc returning the DAC with the lowest
        /// offset-loop IF voltage; ties keep the earlier DAC, unlocked steps read 99.99, and if
        /// every step is unlocked the result is 0.
        /// </summary>
        public override ushort SRDBiasDACRoughPit(int dacInc)
        {
            double last_OLIFV = Math.Abs(OLIFVoltInit);
            double deltaOLIFVolts;
            int returnDAC = 0;

            for (int dac = 0; dac <= 255; dac += dacInc)
            {
                SRDBiasDAC.Set((byte)dac);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                this.IoWait(SRDBiasDacWait);

                if (0 == (OffsetLoopLockStatus))
                {
                    deltaOLIFVolts = OLIFVoltage;
                }
                else
                {
                    deltaOLIFVolts = Math.Abs(OLIFVoltInit);
                }

                if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                {
                    StringBuilder strbld = new StringBuilder();
                    strbld.Append(String.Format("SRDBiasDACRoughPit This DAC {0:d}, Volts: {1:F6}", dac, deltaOLIFVolts));
                }

                if (deltaOLIFVolts < last_OLIFV)
                {
                    returnDAC = dac;
                    last_OLIFV = deltaOLIFVolts;
                }
            }

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("SRDBiasDACRoughPit Pit DAC {0:d}, Volts: {1:F6}", returnDAC, last_OLIFV));
            }

            return (ushort)returnDAC;
        }

        /// <summary>
        /// First pass steps 0..255 in dacIncrement steps, storing each IF voltage and counting
        /// local maxima; second pass refines each maximum with PeakSRDBiasDAC; finally the chosen
        /// peak is the one whose voltage is lower than both neighboring peaks, with special
        /// handling for the last peak.
        /// </summary>
        public override ushort CenterSRDBiasDAC(int dacIncrement, ref ushort dacMid, ref double centerOlIfVolts)
        {
            int bestPeakIndex;
            int searchVector = 0;
            int numberPeaks = 0;

            // Number of scan points, e.g. an increment of 8 gives 255/8 + 1 = 32 points covering
            // DAC 0..248.
            int sizeArrays = (int)(255 / dacIncrement) + 1;
            double[] deltaOLIFVolts = new double[sizeArrays];
            ushort[] dacArr = new ushort[sizeArrays];

            PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizerRev1::CenterSRDBiasDAC");

            // dacMid is always reported as 128; it is not measured here.
            dacMid = (ushort)LOControlValues.SrdBiasDacMid;

            // Sweep the SRD Bias DAC with high ressolution to establish the lumps and pits
            for (int ArrayIndex = 0; ArrayIndex < sizeArrays; ArrayIndex++)
            {
                dacArr[ArrayIndex] = (ushort)(ArrayIndex * dacIncrement);
                SRDBiasDAC.Set((byte)dacArr[ArrayIndex]);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                this.IoWait(SRDBiasDacWait);
                if (0 == (OffsetLoopLockStatus))
                {
                    deltaOLIFVolts[ArrayIndex] = OLIFVoltage;
                }
                else
                {
                    deltaOLIFVolts[ArrayIndex] = OLIFVoltInit;
                }

                // A peak is counted when readings fall after rising; equal neighbors change
                // nothing, so a flat run keeps the current direction.
                if ((0 < searchVector) && (deltaOLIFVolts[ArrayIndex - 1] > deltaOLIFVolts[ArrayIndex])) // previous point is a peak
                {
                    numberPeaks++;
                    searchVector = -1;
                }
                else if ((0 > searchVector) && (deltaOLIFVolts[ArrayIndex - 1] < deltaOLIFVolts[ArrayIndex])) // previous point is a pit
                {
                    searchVector = 1;
                }
                else if ((0 == searchVector) && (ArrayIndex > 0))
                {
                    if (deltaOLIFVolts[ArrayIndex - 1] > deltaOLIFVolts[ArrayIndex])
                    {
                        searchVector = -1;
                    }
                    else if (deltaOLIFVolts[ArrayIndex - 1] < deltaOLIFVolts[ArrayIndex])
                    {
                        searchVector = 1;
                    }
                }

                if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                {
                    StringBuilder strbld = new StringBuilder();
                    strbld.Append(String.Format("DAC: {0:d}, Volts: {1:F6}, ", dacArr[ArrayIndex], deltaOLIFVolts[ArrayIndex]));
                    strbld.Append(String.Format("direction: {0:d}, numPeaks: {1:d}", searchVector, numberPeaks));
                }

            }

            // No peak means there is nothing to center on, and the search fails.
            if ((0 >= numberPeaks) || (numberPeaks > sizeArrays))
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::CenterSRDBiasDAC() Irrational peak count {0}", numberPeaks));
            }

            // Allocate the peak storage arrays

            double[] peakOLIFVolts = new double[numberPeaks];
            ushort[] peakDacVal = new ushort[numberPeaks];

            // Locate the initial peaks
            int consumer = 0;
            // The second pass replays the same direction logic over the stored readings, so it
            // finds the same peaks the first pass counted.
            searchVector = 0;

            double actualVolts = 0;
            for (int ArrayIndex = 0; ArrayIndex < sizeArrays; ArrayIndex++)
            {
                if ((0 < searchVector) && (deltaOLIFVolts[ArrayIndex - 1] > deltaOLIFVolts[ArrayIndex])) // previous point is a peak
                {
                    // Each coarse peak is refined around its scan DAC with an excursion of one
                    // scan step.
                    peakDacVal[consumer] = this.PeakSRDBiasDAC(dacArr[ArrayIndex - 1], dacIncrement, ref actualVolts);
                    peakOLIFVolts[consumer] = actualVolts;
                    if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
                    {
                        StringBuilder strbld = new StringBuilder();
                        strbld.Append(String.Format("CenterSRDBiasDAC Peak DAC {0:d}: {1:d}, Volts: {2:F6}", consumer, peakDacVal[consumer], peakOLIFVolts[consumer]));
                    }
                    consumer++;
                    searchVector = -1;
                }
                else if ((0 > searchVector) && (deltaOLIFVolts[ArrayIndex - 1] < deltaOLIFVolts[ArrayIndex])) // previous point is a pit
                {
                    searchVector = 1;
                }
                else if ((0 == searchVector) && (ArrayIndex > 0))
                {
                    if (deltaOLIFVolts[ArrayIndex - 1] > deltaOLIFVolts[ArrayIndex])
                    {
                        searchVector = -1;
                    }
                    else if (deltaOLIFVolts[ArrayIndex - 1] < deltaOLIFVolts[ArrayIndex])
                    {
                        searchVector = 1;
                    }
                }
            }

            bestPeakIndex = 0;
            // Among interior peaks the last one lower than both neighbors wins; the final peak
            // wins only if it is lower than its predecessor, nothing has won yet, and the first
            // peak's DAC is no farther from 0 than the final peak's DAC is from 255.
            for (int i = 1; i < consumer; i++)
            {
                if (peakOLIFVolts[i] < peakOLIFVolts[i - 1])
                {
                    if (i < (consumer - 1))
                    {
                        if (peakOLIFVolts[i] < peakOLIFVolts[i + 1])
                        {
                            bestPeakIndex = i;
                        }
                    }
                    else if ((bestPeakIndex == 0) && (peakDacVal[bestPeakIndex] <= (255 - peakDacVal[i])))
                    {
                        bestPeakIndex = i;
                    }
                }
            }

            if (2 < PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel))
            {
                StringBuilder strbld = new StringBuilder();
                strbld.Append(String.Format("CenterSRDBiasDAC Center Peak = {0:d} DAC: {1:d}, Volts: {2:F6}", bestPeakIndex, peakDacVal[bestPeakIndex], peakOLIFVolts[bestPeakIndex]));
            }

            // With a single peak, or no peak meeting the rules, index 0 is returned.
            centerOlIfVolts = peakOLIFVolts[bestPeakIndex];

            return peakDacVal[bestPeakIndex];
        }

        /// <summary>
        /// Chooses the SRD bias DAC for an offset frequency: a forced non-negative value (capped at
        /// 255); mid-range in center mode or with all coefficients zero; otherwise A·f² + B·f + C
        /// rounded, with the pit value used when that leaves 0..255, e.g. A = 0, B = 1e-8, C = 20
        /// at 5 GHz gives 70.
        /// </summary>
        public override byte SRDBiasDACValue(double offsetFreq)
        {

            int DAC;
            if (0 <= m_SrdBiasDacSetVal)
            {
                DAC = m_SrdBiasDacSetVal;
                if ((int)LOControlValues.SrdBiasDacMax < DAC)
                {
                    DAC = (int)LOControlValues.SrdBiasDacMax;
                }
            }
            else
            {
                if (m_UseSrdBiasCenter || (0 == m_SrdBiasDacCoeffA && 0 == m_SrdBiasDacCoeffB && 0 == m_SrdBiasDacCoeffC))
                {
                    DAC = (ushort)SrdBiasDacMidRange;
                }
                else
                {
                    DAC = (int)((m_SrdBiasDacCoeffA * offsetFreq * offsetFreq + m_SrdBiasDacCoeffB * offsetFreq + m_SrdBiasDacCoeffC) + 0.5);
                    if ((0 > DAC) || ((int)LOControlValues.SrdBiasDacMax < DAC))
                    {
                        DAC = m_SrdBiasDacPit;
                    }
                }
            }
            return (byte)DAC;
        }

        /// <summary>
        /// Checks the sign pattern of a fitted quadratic: +,-,+ when searching to the right and
        /// -,+,- otherwise; coeff must hold at least three values.
        /// </summary>
        public override bool SRDBiasDACCoefficientsValid(double[] coeff, bool searchRight)
        {
            bool returnVal = false;
            if (searchRight)
            {
                if ((coeff[0] > 0) && (coeff[1] < 0) && (coeff[2] > 0))
                {
                    returnVal = true;
                }
            }
            else
            {
                if ((coeff[0] < 0) && (coeff[1] > 0) && (coeff[2] < 0))
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }

        public override double CalculateTuneVoltage()
        {

            double offsetLoopDAVoltage = OLIntegratorVoltage;
            double offsetLoopPretuneDAVoltage = OLPreTuneVoltage;
            double mainLoopPretuneVoltage;

            // The difference between the offset-loop pretune and integrator voltages is scaled by
            // Scale1/Scale2 and the integrator voltage added back; for example 5 V and 1 V give 4
            // × 0.98058 + 1 ≈ 4.922.
            mainLoopPretuneVoltage = (offsetLoopPretuneDAVoltage - offsetLoopDAVoltage) * VCOPretuneVoltScale1 / VCOPretuneVoltScale2 + offsetLoopDAVoltage;

            return mainLoopPretuneVoltage;
        }
        
        /// <summary>
        /// Switches a pretune calibration stream from the defaults file to the alignment file, or
        /// adds the SRD alignment file alongside the defaults; the handlers are the same methods
        /// either way, so later rows simply overwrite the same fields.
        /// </summary>
        public override void SetupAlignmentEventHandler(YTOSynthAlignments alignment)
        {
            BasicCalFile calFile;
            switch (alignment)
            {
                // The defaults subscription is removed first so rows from the alignment file are
                // the only pretune source afterwards.
                case YTOSynthAlignments.MainLoopYTOPretuneDAC:
                {
                    if (null != m_PretuneDACDef)
                    {
                        (AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults") as BasicCalFile).ItemChanged -= m_PretuneDACDef;
                        m_PretuneDACDef = null;
                    }

                    calFile = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneCal") as BasicCalFile;
                    if (null != calFile)
                    {
                        calFile.ItemChanged += m_PretuneDAC = new BasicCalFile.ItemChangedEventHandler(this.PretuneDACRowChanged);
                    }
                    break;
                }

                case YTOSynthAlignments.OffsetLoopVCOPretuneDAC:
                {
                    if (null != m_VCOPretuneDACDef)
                    {
                        (AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults") as BasicCalFile).ItemChanged -= m_VCOPretuneDACDef;
                        m_VCOPretuneDACDef = null;
                    }

                    calFile = AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACAlign") as BasicCalFile;
                    if (null != calFile)
                    {
                        calFile.ItemChanged += m_VCOPretuneDAC = new BasicCalFile.ItemChangedEventHandler(this.VCOPretuneDACRowChanged);
                    }
                    break;
                }

                // Unlike the two cases above, the SRD defaults subscription is kept, so rows from
                // either file reach SRDBiasDACRowChanged.
                case YTOSynthAlignments.OffsetLoopSRDBiasDACAlign:
                {
                    calFile = AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACAlign") as BasicCalFile;
                    if (null != calFile)
                    {
                        calFile.ItemChanged += m_SRDBiasDACAlign = new BasicCalFile.ItemChangedEventHandler(this.SRDBiasDACRowChanged);
                    }
                    break;
                }
            }
        }

        #endregion

        #region Calibration Event Handlers
        /// <summary>
        /// Row 1 sets the main-loop lock angle and row 2 the offset-loop one; the byte cast
        /// truncates any fraction, and the new values reach hardware the next time a segment is
        /// programmed.
        /// </summary>
        private void LockAngleDACsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    case 1:
                        m_MainLoopLockAngle = (byte)(value);
                        break;

                    case 2:
                        m_OfstLoopLockAngle = (byte)(value);
                        break;

                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Row 1 is the dual-loop wide gain and row 2 the dual-loop narrow gain, read by
        /// getMainLoopPhaseDetGain.
        /// </summary>
        private void PhaseDetGainDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    case 1:
                        m_MainLoopPhaseDetGain_DLW = (byte)(value);
                        break;

                    case 2:
                        m_MainLoopPhaseDetGain_DLN = (byte)(value);
                        break;

                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// Serves both the defaults and the alignment pretune files; rows 1..3 feed slope, offset
        /// and sensitivity, and other rows are ignored.
        /// </summary>
        private void PretuneDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    case 1:
                        m_PretuneDacSlope = value;
                        break;

                    case 2:
                        m_PretuneDacOffset = value;
                        break;

                    case 3:
                        m_PretuneDacSensitivity = value;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The order from row 1 is written to the fractional-N dither setting on each programming
        /// pass.
        /// </summary>
        private void YTOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            switch (row)
            {
                case 1:
                    m_YTOSigmaDeltaOrder = (int)value;
                    break;
                    
                case 2:
                    m_YTOSigmaDeltaOrderDegrade = (int)value;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Rows 1..3 are the A, B and C coefficients used by ComputeVCOPretuneDAC.
        /// </summary>
        private void VCOPretuneDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    case 1:
                        m_VcoPtDacCoeffA = value;
                        break;

                    case 2:
                        m_VcoPtDacCoeffB = value;
                        break;

                    case 3:
                        m_VcoPtDacCoeffC = value;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rows 1..3 are the SRDBiasDACValue coefficients; rows 4 and 5, the pit and mid-range DAC
        /// values, are rounded to the nearest integer.
        /// </summary>
        private void SRDBiasDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    case 1:
                        m_SrdBiasDacCoeffA = value;
                        break;

                    case 2:
                        m_SrdBiasDacCoeffB = value;
                        break;

                    case 3:
                        m_SrdBiasDacCoeffC = value;
                        break;

                    case 4:
                        m_SrdBiasDacPit = (int)(value + 0.5);
                        break;

                    case 5:
                        m_SrdBiasDacMidVal = (int)(value + 0.5);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Turns nonzero/zero calibration values into configuration flags; each row index is a
        /// named LOControlValues member.
        /// </summary>
        private void YTOLOConfigOptionsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            {
                switch (row)
                {
                    // SRD Bias DAC Center Enable
                    case (int)LOControlValues.SrdBiasDacCenterIndex:

                        if (0.0 == value)
                        {
                            m_UseSrdBiasCenterSave = false;
                        }
                        else
                        {
                            m_UseSrdBiasCenterSave = true;
                        }
                        // Center mode is applied immediately as well as saved, so
                        // OffsetLoopRestore later returns to this value.
                        m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
                        break;

                    // Dump LO Unlock Hardware State Enable
                    case (int)LOControlValues.DumpLoUnlockStateIndex:

                        if (0.0 == value)
                        {
                            m_DumpStateOnLoUnlock = false;
                        }
                        else
                        {
                            m_DumpStateOnLoUnlock = true;
                        }
                        break;

                    // Switch from 100MHz reference to 4.8GHz reference during single/dual loop mode
                    case (int)LOControlValues.Switch4800MHzRefIndex:

                        if (0.0 == value)
                        {
                            m_Switch4800MHzReference = false;
                        }
                        else
                        {
                            m_Switch4800MHzReference = true;
                        }
                        break;


                    case (int)LOControlValues.EnableNoiseFilterIndex:

                        if (0.0 == value)
                        {
                            m_EnableNoiseFilter = false;
                        }
                        else
                        {
                            m_EnableNoiseFilter = true;
                        }
                        break;

                    case (int)LOControlValues.EnableIntSwpDcIndex:

                        if (0.0 == value)
                        {
                            m_EnableIntSwpDc = false;
                        }
                        else
                        {
                            m_EnableIntSwpDc = true;
                        }
                        break;

                    // One-shot command row: a nonzero value immediately sets INT_SWP_DCEnable and
                    // clears INT_SWP_DC in the control latch, then writes the row back to 0; if
                    // that write raises ItemChanged again, the zero value takes no action here.
                    case (int)LOControlValues.EngageIntSwpDcEnableIndex:

                        if (0.0 != value)
                        {
                            LOControl loControl = new LOControl();
                            loControl.LatchValue = (uint)ControlLatch.Value;
                            loControl.INT_SWP_DC = 0;
                            loControl.INT_SWP_DCEnable = 1;
                            ControlLatch.Set(loControl.LatchValue);

                            // The file is looked up again rather than taken from sender, and the
                            // cast result is used without a null check.
                            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile;
                            calFile.SetValue((int)LOControlValues.EngageIntSwpDcEnableIndex, 0.0, true);
                        }
                        break;

                    case (int)LOControlValues.EnablePhaseAccumulatorPresetIndex:

                        if (0.0 == value)
                        {
                            m_EnablePhaseAccumPreset = false;
                        }
                        else
                        {
                            m_EnablePhaseAccumPreset = true;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Converts seconds to timer counts at SsmClockFreq / 5, clamping negatives to 0 and
        /// anything over 0xFFFFFF counts to 0xFFFFFF; with a clock of F Hz, 1 ms becomes F / 5000
        /// counts.
        /// </summary>
        private void YTOLOUnlockTimersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            uint countValue;
            int row = e.Index;
            double time = e.Value;

            // 1.6777215e7 is 0xFFFFFF, so the comparison is against the time that fills the 24-bit
            // counter.
            if (0 > time) countValue = 0;
            else if (1.6777215e7 / (YTOSynthesizer.SsmClockFreq / 5.0) < time) countValue = (uint)LOControlValues.Max24BitValue;
            else countValue = (uint)(time * (YTOSynthesizer.SsmClockFreq / 5.0));

            {
                switch (row)
                {
                    // Unlock timer
                    case (int)LOControlValues.UnlockTimerIndex:

                        m_UnlockTimerCount = countValue;
                        break;

                    // SLN Cycle Slip
                    case (int)LOControlValues.SLNCycleSlipTimerIndex:

                        m_SLNCycleSlipTimerCount = countValue;
                        break;

                    // SLW Cycle Slip 
                    case (int)LOControlValues.SLWCycleSlipTimerIndex:

                        m_SLWCycleSlipTimerCount = countValue;
                        break;

                    // DLN Cycle Slip
                    case (int)LOControlValues.DLNCycleSlipTimerIndex:

                        m_DLNCycleSlipTimerCount = countValue;
                        break;

                    // DLW Cycle Slip
                    case (int)LOControlValues.DLWCycleSlipTimerIndex:

                        m_DLWCycleSlipTimerCount = countValue;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rows come in pairs per table index: even rows are the delay and odd rows the allowed
        /// voltage step, e.g. row 9 is index 4's voltage; rows 10 and up are ignored.
        /// </summary>
        private void PretuneDACSettlingRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            int Index;

            Index = row / 2;
            if ( Index < (int)LOControlValues.PretuneDACTableCount)
            {
                if (0 == (row % 2))
                {
                    m_MainLoopPtDacDelay[Index] = value;
                }
                else
                {
                    m_MainLoopPtDacVoltDiff[Index] = value;
                }
            }
        }

        /// <summary>
        /// Row 0 is a gated delay-compensation limit in volts clamped to 0..6.65 and converted to
        /// counts from mid scale (6.65 V → 2048, 3.325 V → 1024); row 1 is the scale factor clamped
        /// to 0.80..1.20.
        /// </summary>
        private void DelayCompScaleRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            if (0 == row)
            {
                if (DelayCompDACVoltOffset < value) // Set DAC to max reference (+6.65V above center)
                {
                    value = DelayCompDACVoltOffset;
                }
                else if (0 > value)
                {
                    value = 0.0;
                }
                m_GatedLODelayCompDacLimit = (short)((value / DelayCompDACVoltOffset) * ((int)LOControlValues.DelayCompDacRes / 2) );
            }
            else if ((int)LOControlValues.DelayCompScaleIndex == row)
            {
                if (MaxDelayCompScaleValue < value)
                {
                    value = MaxDelayCompScaleValue;
                }
                else if (MinDelayCompScaleValue > value)
                {
                    value = MinDelayCompScaleValue;
                }
                m_DelayCompScaleFactor = value;
            }
        }

        /// <summary>
        /// Rows 0..23 fill the load-timer minimum table in seconds; higher rows are ignored.
        /// </summary>
        private void LoadTimerTimesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            if (row < (int)LOControlValues.LoadTimerTableCount )
            {
                m_LoadTimerArray[row] = value;
            }
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// In accuracy mode the VCO settle time is the longest load timer the hardware can count at
        /// this sync mode's clock; otherwise it is the fixed 50 ms.
        /// </summary>
        private double VCOwait(HADS.Sync sync)
        {
            if (SweepAccuracyMode)
            {
                return ((int)LOControlValues.MaxLoadTimerValue / LoadTimerClockRate(sync));
            }
            return VCOwaitValue;
        }

        /// <summary>
        /// Raises the segment's load timer to the table minimum for its mode and sweep type, never
        /// lowering it.
        /// </summary>
        private void SetLoadTimer(LODataAcqSegment loSegment)
        {
            int i = LoadTimerIndex(loSegment.LOMode, loSegment.SweepMode);
            if ((i < (int)LOControlValues.LoadTimerTableCount) && (loSegment.LoadTimer < m_LoadTimerArray[i]))
            {
                loSegment.LoadTimer = m_LoadTimerArray[i];
            }
        }

        /// <summary>
        /// Table index = loop mode base (SLN 0, DLN 2, DLW 3, SLW and anything else 1) + 4 for zero
        /// span or stepped + 4 for tune + 12 in accuracy mode; e.g. DLW zero-span tune in accuracy
        /// mode gives 3 + 4 + 4 + 12 = 23, the last entry.
        /// </summary>
        private int LoadTimerIndex(LOMode loMode, LOSweepMode sweepMode)
        {
            int index;
            switch (loMode)
            {
                case LOMode.SingleLoopNarrow:
                    index = 0;
                    break;

                default:
                    index = 1;
                    break;

                case LOMode.DualLoopNarrow:
                    index = 2;
                    break;

                case LOMode.DualLoopWide:
                    index = 3;
                    break;
            }
            if ((0 != (sweepMode & LOSweepMode.ZeroSpan)) || (0 != (sweepMode & LOSweepMode.Stepped)))
            {
                index += (int)LOControlValues.LoadTimerTableCount / 6;
            }
            if (0 != (sweepMode & LOSweepMode.Tune))
            {
                index += (int)LOControlValues.LoadTimerTableCount / 6;
            }
            if (SweepAccuracyMode)
            {
                index += (int)LOControlValues.LoadTimerTableCount / 2;
            }

            return index;
        }

        /// <summary>
        /// Tunes by building a one-entry sweep with start = stop, then running the same preview,
        /// transition insertion and programming path as a full sweep but without writing segment
        /// RAM; dual loop is temporarily enabled and gating disabled, and both are restored
        /// afterwards even on failure.
        /// </summary>
        public override void Tune(double centerFrequency, LOMode loMode)
        {
            bool lastDualLoopEnbledState = YTOSynthesizer.sm_DualLoopEnabled;
            // Forced on only for the preview and setup calls below; the finally block restores the
            // caller's setting.
            YTOSynthesizer.sm_DualLoopEnabled = true;  // Need this set for the next two calls
            GateMethod oldGateMethod = GateMethod;
            GateType oldGateType = GateType;
            try
            {
                BandLock = -1;
                LOBandLock = -1;
                GateMethod = GateMethod.Ungated;
                GateType = GateType.Length;
                TGState = false;
                RFPreselStepMode = false;
                SweepSegmentInfo segment = new SweepSegmentInfo();
                segment.StartFreq = centerFrequency;
                segment.StopFreq = centerFrequency;
                segment.SweepTime = 1E-3;     // Nominal
                segment.LOMode = loMode;

                BandBreakInfo bandBreakInfo;
                int i;
                // Finds the band containing the frequency; it throws only after the last band
                // fails to match, and with an empty band table i stays 0.
                for (i = 0; i < BandBreaks.Count; i++)
                {
                    bandBreakInfo = (BandBreakInfo)BandBreaks[i.ToString()];
                    if (bandBreakInfo.Start <= centerFrequency && bandBreakInfo.Stop >= centerFrequency)
                    {
                        break;
                    }
                    if (BandBreaks.Count == i + 1)
                    {
                        throw new Exception("YTOSynthesizerRev1::Tune()");
                    }
                }
                segment.BandBreakIndex = i;

                ArrayList sweepSegments = new ArrayList();
                sweepSegments.Add(segment);

                // The preview is expected to fill the entry's LO segments, which
                // PostPreviewFullSweep then links with transitions.
                PreviewFullSweep(sweepSegments);

                SweepSegmentInfo[] fullSweep = new SweepSegmentInfo[1];
                fullSweep = (SweepSegmentInfo[])sweepSegments.ToArray(typeof(SweepSegmentInfo));
                PostPreviewFullSweep(fullSweep);

                // programSSM false programs only the first LO segment directly, leaving segment
                // RAM untouched.
                SetupFullSweep(fullSweep, false);
                InitNewSweep(fullSweep[0]);
            }
            finally
            {
                YTOSynthesizer.sm_DualLoopEnabled = lastDualLoopEnbledState; 
                GateType = oldGateType; 
                GateMethod = oldGateMethod;
            }
        }

        /// <summary>
        /// Flattens all LO segments into m_LOSegments, adjusts their mutual dependencies, silences
        /// interrupts and then calls ProgramLOController up to three times (once while unlock
        /// reporting is suppressed), swallowing each failure; the boolean receives
        /// ProgramLOController's lock result.
        /// </summary>
        private void SetupFullSweep(SweepSegmentInfo[] segments, bool programSSM)
        {
            bool FMRetuneNeeded = false;
            int tryCount = 0;

            PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizerRev1::InitializeFullSweep");

            //flatten out the information
            ArrayList list = new ArrayList();
            for (int i = 0; i < segments.Length; i++)
            {
                SweepSegmentInfo segment = segments[i];
                for (int j = 0; j < segment.LOSegments.Count; j++)
                {
                    LODataAcqSegment loSegment = (LODataAcqSegment)segment.LOSegments[j];
                    list.Add(loSegment);
                }
            }
            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder strbld = new StringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    LODataAcqSegment segment = (LODataAcqSegment)list[i];

                    strbld = new StringBuilder();

                    strbld.Append(string.Format("LO: {0:E15}", segment.Start.LOFreq));
                    strbld.Append(", ");
                    strbld.Append(string.Format("{0:E15}", (segment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? segment.Start.LOFreq : segment.Stop.LOFreq));
                    strbld.Append(", ");
                    strbld.Append(string.Format("{0:E15}", segment.SweepTime));
                    strbld.Append(", ");
                    strbld.Append(segment.LOHarmonic);
                }
            }
            // The flattened array becomes the board's current segment list, read later by
            // FirstDataAcqLoSegment and ResetStartCounter.
            LODataAcqSegment[] fullSweepArr = (LODataAcqSegment[])list.ToArray(typeof(LODataAcqSegment));
            m_LOSegments = fullSweepArr;
            this.AdjustLOSegmentDependencies(fullSweepArr);

            // iInitialize interrupts to minimize unlock overhead path
            InterruptEnableMask = 0;
            InterruptClear = 0;

            int numberRetries;
            if (SuppressUnlockReporting)
            {
                numberRetries = 1;
            }
            else
            {
                numberRetries = 3;
            }
            // Retries stop as soon as one attempt reports lock; exceptions from an attempt are
            // discarded and count as failures.
            while ((!FMRetuneNeeded) && (tryCount++ < numberRetries))
            {
                try
                {
                    FMRetuneNeeded = ProgramLOController(fullSweepArr, programSSM);
                }
                catch
                {
                }
            }

            // Unlock is reported either way, but the exception is raised only when unlock
            // reporting is not suppressed, so Init's setup path does not throw here.
            if (FMRetuneNeeded)
            {
                ReportClearUnlock();
            }
            else
            {
                ReportUnlock();
                if (!SuppressUnlockReporting)
                {
                    throw new Exception("LO Unlock");
                }
            }
        }

        /// <summary>
        /// Compares each segment with its predecessor, starting with the last segment as the first
        /// one's predecessor because the sweep wraps around, and sets fast-lock, dither-reset and
        /// load-timer needs for mode changes and offset-loop PLL changes; it also decides whether
        /// the 4.8 GHz reference is required.
        /// </summary>
        private void AdjustLOSegmentDependencies(LODataAcqSegment[] loSegments)
        {

            int i;
            int length;
            LOMode lastLOMode = LOMode.SingleLoopNarrow;
            LOMode loMode = LOMode.SingleLoopNarrow;

            // An empty or null list is rejected before any field is touched.
            if ((null == loSegments) || (0 >= (length = loSegments.Length)))
            {
                throw new Exception("YTOSynthesizerRev1::AdjustLOSegmentDependencies: Null LO Segment data");
            }

            YTOSynthLODataAcqSegment loSegment;

            if (1 < length)
            {
                m_4800MHzRefRequired = false;
                YTOSynthLODataAcqSegment lastLoSegment = (YTOSynthLODataAcqSegment)loSegments[(length - 1)];
                for (i = 0; i < length; i++)
                {
                    loSegment = (YTOSynthLODataAcqSegment)loSegments[i];

                    if (DualLoop(loSegment.LOMode))
                    {
                        m_4800MHzRefRequired = true;
                    }

                    // lastLOMode reads the predecessor tracked in lastLoSegment, which is
                    // reassigned at the bottom of each pass.
                    lastLOMode = lastLoSegment.LOMode;
                    if (lastLOMode != (loMode = loSegment.LOMode))
                    {
                        // Entering a dual-loop mode never allows fast lock; coming from single
                        // loop also needs a dither reset and the VCO settle time, while coming
                        // from another dual mode needs a dither reset only if the PLL N value
                        // changes.
                        if (DualLoop(loMode))
                        {
                            loSegment.FastLockEnable = false;

                            if (!DualLoop(lastLOMode))
                            {
                                loSegment.DitherResetEnable = true;
                                loSegment.LoadTimer = this.VCOwait(loSegment.Sync);
                            }
                            else
                            {
                                if (ComputeADF4113NValue(loSegment.OffsetLoopVCOFreq) != ComputeADF4113NValue(lastLoSegment.OffsetLoopVCOFreq))
                                {
                                    loSegment.DitherResetEnable = true;
                                }
                            }
                        }
                        else
                        {
                            // Leaving dual loop for single loop needs a dither reset and at least
                            // YTOwait of load time.
                            if (DualLoop(lastLOMode))
                            {
                                loSegment.DitherResetEnable = true;
                                if ((YTOwait) > loSegment.LoadTimer)
                                {
                                    loSegment.LoadTimer = YTOwait;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same dual-loop mode: a changed N forces dither reset and robust lock,
                        // and a changed offset-loop gain alone forces robust lock.
                        if (DualLoop(loMode))
                        {
                            if (ComputeADF4113NValue(loSegment.OffsetLoopVCOFreq) != ComputeADF4113NValue(lastLoSegment.OffsetLoopVCOFreq))
                            {
                                loSegment.FastLockEnable = false;
                                loSegment.DitherResetEnable = true;
                            }
                            else
                            {
                                if (OffsetLoopGain(loSegment) != OffsetLoopGain(lastLoSegment)) // Has the Offset Loop Gain Value Changed?
                                {
                                    loSegment.FastLockEnable = false;
                                }
                            }
                        }
                    }
                    lastLoSegment = loSegment;
                }
            }
            else
            {
                // With one segment there is no predecessor to compare, so only the reference
                // requirement is set.
                loSegment = (YTOSynthLODataAcqSegment)loSegments[0];
                m_4800MHzRefRequired = DualLoop(loSegment.LOMode);
            }
        }

        /// <summary>
        /// Programs in two buffered phases: first, with programSSM, every segment's fractional-N
        /// info and loop/segment words are written into segment RAM; then the reference is
        /// switched, the first segment is programmed directly and the control bits are set; after
        /// the flush and settle wait it waits for lock and rewinds the start counter, returning the
        /// lock result.
        /// </summary>
        private bool ProgramLOController(LODataAcqSegment[] loSegments, bool programSSM)
        {
            bool lockedStatus;
            bool dualLoopRefState;
            bool masterWaitNeeded = false;

            LODataAcqSegment loSegment;

            // The array element type is DualLoopLOFracNSweepInfo because ProgramFracNSweepInfo
            // always creates that type, for single-loop segments too.
            FracNSweepInfo[] fracNSweepInfo = new DualLoopLOFracNSweepInfo[loSegments.Length];
            LoopControl loopControl = new LoopControl();
            SegmentControl segmentControl = new SegmentControl();
            DelayTimer waitIfUnlockCsntrlRegChanged = new DelayTimer();

            if (((uint)UnlockTimerLatch.Value) != m_UnlockTimerCount)
            {
                UnlockTimerLatch.Set(m_UnlockTimerCount);
            }

            // Read-modify-write: the SSM is put in reset and the auto-pretune, INT_SWP_DC,
            // delay-select and auto-lock bits are cleared before any segment is written.
            LOControl loControl = new LOControl();
            loControl.LatchValue = (uint)ControlLatch.Value;
            loControl.SSMMode = (byte)LOControlValues.SSM_Reset;
            loControl.LatchValue &= ~(((uint)LOControlValues.LOControlSetupMask));
            ControlLatch.Set(loControl.LatchValue);

            // Writes between EnableBufferQueue and DisableBufferQueue are queued on the bus
            // controller rather than sent one at a time.
            if (null != m_BusCtrl)
            {
                m_BusCtrl.EnableBufferQueue();
            }

            try
            {
                SkipIntSwpCountLatch.Set((byte)0);
                StepRateCountLatch.Set(0);
                if (programSSM)
                {
                    // All fractional-N sweep info is computed before the device is initialized
                    // with the whole list.
                    for (int i = 0; i < loSegments.Length; i++)
                    {
                        loSegment = loSegments[i];
                        fracNSweepInfo[i] = ProgramFracNSweepInfo(loSegment);
                    }
                    if (null != m_FracN)
                    {
                        m_FracN.InitializeFullSweep(fracNSweepInfo);
                    }

                    // The segment counter is rewound before RAM writes so segment 0 lands in the
                    // first slot.
                    StartCountLatch.Set((ushort)0);
                    StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);

                    for (int i = 0; i < loSegments.Length; i++)
                    {
                        loopControl = new LoopControl();
                        segmentControl = new SegmentControl();
                        loSegment = loSegments[i];

                        // Direct latches written by this call (lock angles, pretune, PLL counts,
                        // timers) are set before the strobes below for this segment; the return
                        // value records whether any zero-span tune segment asked for a
                        // stop-frequency hold.
                        masterWaitNeeded |= ProgramSegmentControlDevices(loSegment, ref loopControl, ref segmentControl, true, true);

                        // Pulse-gated, non-list sweeps hold the stop frequency on data-acquisition
                        // segments and get a retrace delay in 40 ns counts, e.g. a 4 µs backup
                        // time gives 100.
                        if (GateMethod.Pulsed == GateMethod && !(loSegment.HwAccListSweep))
                        {
                            if (SegmentType.DataAcquisition == loSegment.SegmentType)
                            {
                                segmentControl.StopFreqHold = 1;
                            }
                            GateRetraceDelayCount.Set((int)(loSegment.GatedBackupTime / 40e-9));
                        }

                        // Marks the final segment so the sequencer knows where the list ends.
                        if (i >= loSegments.Length - 1)
                        {
                            segmentControl.LastSegment = 1;
                        }

                        // The two control words are latched first and then written to segment RAM,
                        // in that order for every segment.
                        LoopControlLatch.Set(loopControl.LatchValue);
                        SegmentControlLatch.Set(segmentControl.LatchValue);
                        StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);

                        StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_RAM_Write);

                    }
                }
                else
                {
                    // Without SSM programming only the first segment's fractional-N info is
                    // needed.
                    loSegment = loSegments[0];
                    fracNSweepInfo[0] = ProgramFracNSweepInfo(loSegment);
                }

                if (m_FracN != null)
                {
                    m_FracN.DitherRun = m_YTOSigmaDeltaOrder;
                }
            }
            finally
            {
                // The queue is disabled even on failure, which flushes or drops what was queued
                // according to the bus controller.
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.DisableBufferQueue();
                }
            }
            // Reading RefSigSetupDelay switches the 4.8 GHz reference now; the timer then runs
            // while the second phase is queued and written.
            waitIfUnlockCsntrlRegChanged.SetDelay(this.RefSigSetupDelay);

            if (null != m_BusCtrl)
            {
                m_BusCtrl.EnableBufferQueue();
            }

            try
            {
                loopControl = new LoopControl();
                segmentControl = new SegmentControl();
                loSegment = loSegments[0];
                // targetSSM is false, so this programs segment 0 directly into the live registers;
                // noise filtering and SSM load timers apply only when programSSM is true.
                masterWaitNeeded |= ProgramSegmentControlDevices(loSegment, ref loopControl, ref segmentControl, false, programSSM);

                LoopControlLatch.Set(loopControl.LatchValue);
                SegmentControlLatch.Set(segmentControl.LatchValue);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);

                // Waits for the main-loop pretune voltage to settle for this segment's loop mode
                // before the fractional-N sweep is set up.
                PretuneDacSettle(loSegment.LOMode);
                if (null != m_FracN)
                {
                    m_FracN.SetupSweep(fracNSweepInfo[0]);
                }

                if (DualLoop(loSegment.LOMode))
                {
                    dualLoopRefState = true;
                     
                    // The offset VCO gets its settle time once after any single-loop programming;
                    // later dual-loop passes skip it.
                    if (m_VCOpowerUpWait)
                    {
                        this.IoWait(this.VCOwait(HADS.Sync.IntSweep));  // Set VCO stabilization
                        m_VCOpowerUpWait = false;
                    }
                    // Dual loop enables VCO auto-pretune and leaves the delay DAC to the VCO
                    // pretune use, while single loop selects the delay DAC for delay compensation.
                    loControl.VCOAutoPretuneEnable = (byte)LOControlValues.VCOAutoTuneEnabled;
                    loControl.DelayDACControlSelect = 0;
                }
                else
                {
                    dualLoopRefState = false;
                    loControl.VCOAutoPretuneEnable = (byte)LOControlValues.VCOAutoDuneDisabled;
                    loControl.DelayDACControlSelect = 1;
                }

                loControl.ML_AutoLockEnable = (byte)LOControlValues.VCOAutoTuneEnabled;
                // INT_SWP_DC is set only when a zero-span tune segment requested stop-frequency
                // hold, it is enabled by configuration, and the firmware is at least
                // IntSwpDcIsolatesFracN.
                if (masterWaitNeeded && m_EnableIntSwpDc && ((int)LOControlValues.IntSwpDcIsolatesFracN <= this.FPGAVersion))
                {
                    loControl.INT_SWP_DC = (byte)LOControlValues.VCOAutoTuneEnabled;
                }
                ControlLatch.Set(loControl.LatchValue);

            }
            finally
            {
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.DisableBufferQueue();
                    m_BusCtrl.SyncIo();
                }

                // Runs even when programming failed: it waits at least YTOwait or the remaining
                // reference settle time, whichever is longer.
                SystemTimer.Tarry(Math.Max(YTOwait, waitIfUnlockCsntrlRegChanged.TimeLeft()));
            }

            lockedStatus = WaitForLock(dualLoopRefState);
            // After lock, the fractional-N device and the sequencer are rewound so the sweep
            // starts at its first segment.
            if (programSSM)
            {
                if (null != m_FracN)
                {
                    m_FracN.SetSegment(1);
                }
                StartCountLatch.Set((ushort)0);
                StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);
            }

            // With reporting suppressed an unlocked result is returned instead of thrown.
            if ((!lockedStatus) && (!SuppressUnlockReporting))
            {
                uint misc4 = LOStatus;
                throw new Exception(String.Format("LO Unlock: LOStatus = 0x{0:x}", misc4));
            }

            return lockedStatus;

        }

        /// <summary>
        /// Fills the caller's loop and segment control objects for one segment and writes the
        /// per-segment direct latches (lock angles, gains, pretune, offset loop, SRD bias, PLL
        /// counters, timers); targetSSM selects segment-RAM behavior versus direct tuning, and the
        /// return value is true only when a zero-span tune segment gets stop-frequency hold.
        /// </summary>
        private bool ProgramSegmentControlDevices(LODataAcqSegment loSegment, ref LoopControl loopControl, ref SegmentControl segmentControl, bool targetSSM, bool enableNoiseFilter)
        {
            string s;
            bool retVal = false;
            YTOSynthLODataAcqSegment ltoSegment = (YTOSynthLODataAcqSegment)loSegment;

            if (targetSSM && (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2))
            {
                s = string.Format("Start: {0:E15}, Stop: {1:E15}", loSegment.Start.Freq, (loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.Freq : loSegment.Stop.Freq);
                System.Diagnostics.Trace.WriteLine(s);

                s = string.Format("SweepTime: {0:E15}, SweepRate: {1:E15}", loSegment.SweepTime, loSegment.SweepRate);
                System.Diagnostics.Trace.WriteLine(s);

                s = string.Format("LOStart: {0:E15}, LOStop: {1:E15}, LOMode: {2}", loSegment.Start.LOFreq, loSegment.Stop.LOFreq, loSegment.LOMode);
                System.Diagnostics.Trace.WriteLine(s);

                s = string.Format("Inc: {0:G}, Comp: {1:G}", ((YTOSynthLODataAcqSegment)loSegment).HiResNFIncrement, ((YTOSynthLODataAcqSegment)loSegment).HiResNFCompensation);
                System.Diagnostics.Trace.WriteLine(s);
            }

            LOMode loMode = loSegment.LOMode;
            uint loSweepRate = 1;
            // Hardware-accelerated list sweeps leave the LO gate bit at 0 regardless of gate
            // method.
            if (!loSegment.HwAccListSweep)
            {
                if (GateMethod.Pulsed == GateMethod)
                {
                    segmentControl.LOGateEnable = (byte)LOControlValues.LOGateMode;
                }
                else
                {
                    segmentControl.LOGateEnable =
                        (byte)LOControlValues.NonGateMode;
                }
            }

            if (DualLoop(loMode))
            {
                LOSpurCtrl spurControl = ltoSegment.SpurData;
                // Spur data overrides the lock angle when non-negative; otherwise the calibrated
                // angle is written only when the latch differs, saving a bus write.
                if ((spurControl != null) && (spurControl.MLLockAngle >= 0))
                {
                    MainLoopLockAngleDAC.Set((byte)(spurControl.MLLockAngle));
                }
                else if ((byte)MainLoopLockAngleDAC.Value != m_MainLoopLockAngle)
                {
                    MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
                }

                loopControl.DualSingle = (byte)LOControlValues.LoopCtrlDouble;
                loopControl.VCOon = (byte)LOControlValues.VCOAutoTuneEnabled;
                byte gain;
                // Phase detector gain priority: spur data for the matching dual-loop mode, then
                // the calibrated value for that mode.
                if ((spurControl != null) &&( LOMode.DualLoopWide == loMode) && (0 <= spurControl.MLPhaseDetGainDLW))
                {
                    gain = (byte) spurControl.MLPhaseDetGainDLW;
                }
                else if ((spurControl != null) && (LOMode.DualLoopNarrow == loMode) && (0 <= spurControl.MLPhaseDetGainDLN))
                {
                    gain = (byte) spurControl.MLPhaseDetGainDLN;
                }
                else
                {
                    gain = getMainLoopPhaseDetGain(loMode);    
                }
                if (gain != MainLoopPhaseDetGainDAC.Value)
                {
                    MainLoopPhaseDetGainDAC.Set(gain);
                }

                // LoopControlBandWidth indexes the four-entry offset band-pass table, so it must
                // be 0..3.
                loopControl.OffsetFilterBand = (byte)OffsetBPFControl[loSegment.LoopControlBandWidth];
                // Distance between the offset frequency and the second LO; below 1.4 GHz the 1.4
                // GHz IF low-pass is chosen.
                double deltaLOIFFFreq = Math.Abs(ltoSegment.OffsetFreq - SecondLOFreq);

                if (deltaLOIFFFreq < 1.4e9)
                {
                    loopControl.OL_IF1_LPF_Select = (byte)LOControlValues.OL_IF1_LPF_1_4GHz;
                }

                // Filter 1 when that distance is within DualLoopRefFreqBreakPoint of the comb
                // harmonic times 100 MHz, filter 2 otherwise.
                if (Math.Abs(deltaLOIFFFreq - ((double)ltoSegment.CombHarmonic * 1e8)) < YTOSynthLODataAcqSegment.DualLoopRefFreqBreakPoint)
                {
                    loopControl.OL_IF_Filter = 1;       
                }
                else
                {
                    loopControl.OL_IF_Filter = 2;  // Assume QP Low
                }

                // Center of the segment's LO span; a zero-span segment uses its start twice, so
                // the center equals the start.
                double mlCenterLoFreq = ((loSegment.Start.LOFreq + ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq)) / 2);
                // Slope 0 makes the dual-loop pretune DAC a fixed value for the whole segment,
                // computed from the span center.
                PretuneSlopeLatch.Set((ushort)0);
                short mainLoopPretuneWord = ComputeMLPretuneDACVal(mlCenterLoFreq);
                PretuneOffsetLatch.Set((ushort)mainLoopPretuneWord);
                // For segment RAM the pretune word is sampled and held for the segment.
                if (targetSSM)
                {
                    segmentControl.PretuneDACSampHold = 1;
                }

                if ((spurControl != null) && (spurControl.MLIFfilter >= 0))
                {
                    loopControl.ML_IF_Filter = (byte)(spurControl.MLIFfilter & (int)LOControlValues.MLIFFilterMask);
                }
                else
                {
                    loopControl.ML_IF_Filter = (byte)LOControlValues.MLIFFilterOff;
                }

                // The main-loop polarity bit is set when the offset frequency is above the LO
                // center.
                if (ltoSegment.OffsetFreq > mlCenterLoFreq)
                {
                    loopControl.ML_LoopPolarity = (byte)LOControlValues.VCOAutoTuneEnabled;
                }
                // The offset-loop polarity bit is set when both flags match (sum 0 or 2); for
                // example an offset below the second LO (0) with a distance at or above the comb
                // frequency (1) leaves it clear.
                int offsetPolarity = (ltoSegment.OffsetFreq < SecondLOFreq) ? 0 : 1;  // positive polarity indicated by 1
                int carrierPolarity = (deltaLOIFFFreq < (1e8 * ltoSegment.CombHarmonic)) ? 0 : 1;
                if ((offsetPolarity + carrierPolarity) != 1)
                {
                    loopControl.OL_LoopPolarity = (byte)LOControlValues.VCOAutoTuneEnabled;
                }
                // OL_Atten is a 4-bit field, and VCOx2Atten always returns 0..15.
                loopControl.OL_Atten = (byte)VCOx2Atten(ltoSegment.OffsetLoopVCOFreq);

                // In dual loop the noise filter turns on for every segment when both flags allow
                // it, but only data-acquisition segments bound for segment RAM get their load
                // timer raised.
                if (enableNoiseFilter && m_EnableNoiseFilter)
                {
                    loopControl.NoiseFilterOn = (byte)LOControlValues.VCOAutoTuneEnabled;
                    if (loSegment.SegmentType == SegmentType.DataAcquisition)
                    {
                        if (targetSSM)
                        {
                            SetLoadTimer(loSegment);
                        }
                    }
                }

                if ((spurControl != null) && (spurControl.OLLockAngle >= 0))
                {
                    OffsetLoopLockAngleDAC.Set((byte)(spurControl.OLLockAngle));
                }
                else if ((byte)OffsetLoopLockAngleDAC.Value != m_OfstLoopLockAngle)
                {
                    OffsetLoopLockAngleDAC.Set(m_OfstLoopLockAngle);
                }

                OffsetLoopGainControl.Set(OffsetLoopGain(ltoSegment));

                // The VCO pretune word shares the delay-compensation latch in dual loop.
                ushort VCO_PretuneDacReg = (ushort)ComputeVCOPretuneDAC(ltoSegment.OffsetLoopVCOFreq);
                DelayCompensationLatch.Set(VCO_PretuneDacReg);

                byte srdBiasDAC = this.SRDBiasDACValue(ltoSegment.OffsetFreq);
                // The SRD bias DAC is rewritten only when its value changes.
                if ((byte)SRDBiasDAC.Value != srdBiasDAC)
                {
                    SRDBiasDAC.Set(srdBiasDAC);
                }

                // The offset-loop PLL N follows the offset VCO frequency.
                SetADF4113NCount(ComputeADF4113NValue(ltoSegment.OffsetLoopVCOFreq));

                if (targetSSM && (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2))
                {
                    s = string.Format("LOCenter: {0:E15}, OffsetFreq: {1:E15}", mlCenterLoFreq, ltoSegment.OffsetFreq);
                    System.Diagnostics.Trace.WriteLine(s);
                    s = string.Format("Ref Divisor: {0:D}, ADF4113 N: {1:D}, OffsetGain: {2:D}", ltoSegment.RefSelect, ComputeADF4113NValue(ltoSegment.OffsetLoopVCOFreq), OffsetLoopGain(ltoSegment));
                    System.Diagnostics.Trace.WriteLine(s);
                    s = string.Format("MlPtDAC: {0:D}, SrdBiasDAC: {1:D}, VCOPtDAC: {2:D}", mainLoopPretuneWord, srdBiasDAC, VCO_PretuneDacReg);
                    System.Diagnostics.Trace.WriteLine(s);
                }
            }
            else
            {
                if ((byte)MainLoopLockAngleDAC.Value != m_MainLoopLockAngle)
                {
                    MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
                }

                loopControl.DualSingle = (byte)LOControlValues.LoopCtrlSingle;
                // Any single-loop segment marks the offset VCO as needing its settle time on the
                // next dual-loop programming.
                m_VCOpowerUpWait = true;
                loopControl.ML_PD_GainCtrl = (byte)LOControlValues.VCOAutoTuneEnabled;
                loopControl.ML_LoopPolarity = (byte)LOControlValues.VCOAutoTuneEnabled;
                OffsetLoopPllIntShort.Set((ushort)LOControlValues.OLGainPLLIntShort);

                // In segment RAM the hardware sweeps the pretune from the calibrated slope and
                // offset, the offset rounded half away from zero; directly programmed segments
                // instead get slope 0 and a fixed word at the start frequency.
                if (targetSSM)
                {
                    PretuneSlopeLatch.Set((ushort)(m_PretuneDacSlope + 0.5));
                    PretuneOffsetLatch.Set((ushort)(short)(m_PretuneDacOffset + ((m_PretuneDacOffset < 0) ? -0.5 : 0.5)));
                }
                else
                {
                    PretuneSlopeLatch.Set((ushort)0);
                    short mainLoopPretuneWord = ComputeMLPretuneDACVal(loSegment.Start.LOFreq);
                    PretuneOffsetLatch.Set((ushort)mainLoopPretuneWord);
                }

                if (LOSweepMode.Swept == loSegment.SweepMode)
                {
                    // Delay compensation applies only to swept segments bound for segment RAM that
                    // request it and whose rounded slope is nonzero; a pulse-gated
                    // data-acquisition segment is written only if its DAC departs from mid by more
                    // than the limit, e.g. limit 1024 and DAC 2600 (552 away) is skipped.
                    if (targetSSM && loSegment.ApplyDelayCompensation && ((ushort)(m_PretuneDacSlope + 0.5) != 0))
                    {
                        ushort DAC = ComputeDelayCompensation(loSegment);
                        if ((GateMethod.Pulsed != GateMethod) || (SegmentType.DataAcquisition != loSegment.SegmentType) ||
                            (m_GatedLODelayCompDacLimit < Math.Abs((short)DAC - (int)LOControlValues.DelayCompDacMid)))
                        {
                            DelayCompensationLatch.Set(DAC);
                            segmentControl.GatedSwpstatusEnable = 1;
                        }
                    }
                    // Sweeping faster than the single-loop narrow maximum selects the wide pretune
                    // filter; Auto sync below forces the wide filter anyway.
                    if (loSegment.SweepRate > YTOSynthesizer.sm_MaxFundamentalSweepRateSLN)
                    {
                        loSweepRate = 2;
                    }
                }
                else
                {
                    // For stepped or zero-span single-loop segments the noise filter is used only
                    // on tune data-acquisition segments.
                    if (enableNoiseFilter && m_EnableNoiseFilter)
                    {
                        if (0 != (loSegment.SweepMode & LOSweepMode.Tune) && SegmentType.DataAcquisition == loSegment.SegmentType)
                        {
                            loopControl.NoiseFilterOn = (byte)LOControlValues.VCOAutoTuneEnabled;
                            if (targetSSM)
                            {
                                SetLoadTimer(loSegment);
                            }
                        }
                    }
                }
            }

            byte mainGain = getMainLoopGain(loMode);
            if (mainGain != MainLoopGainControl.Value)
            {
                MainLoopGainControl.Set(mainGain);
            }

            // Both hooks do nothing here and exist for derived boards.
            this.Set100MHzLevelControl();
            this.SetFMCoilNoiseLevel();

            uint localTimerCount = 0;
            // The default label sits in the middle of the switch: SLN, SLW and DLW have explicit
            // cases, and DualLoopNarrow plus any other mode use the DLN count.
            switch (loMode)
            {
                case LOMode.SingleLoopNarrow:
                    localTimerCount = m_SLNCycleSlipTimerCount;
                    break;
                case LOMode.SingleLoopWide:
                    localTimerCount = m_SLWCycleSlipTimerCount;
                    break;
                default:
                    localTimerCount = m_DLNCycleSlipTimerCount;
                    break;
                case LOMode.DualLoopWide:
                    localTimerCount = m_DLWCycleSlipTimerCount;
                    break;

            }

            CycleSlipTimerCountLatch.Set(localTimerCount);
            // The post-sweep delay latch is written only when its value changes.
            if (PostSweepDelayCounterLatch.Value != loSegment.PostSweepDelay)
            {
                PostSweepDelayCounterLatch.Set(loSegment.PostSweepDelay);
            }

            StepStrobeCountLatch.Set((byte)loSegment.StepStrobeCount);
            if (0 < loSegment.SkipIntSwpCount)
            {
                segmentControl.IntSwpSkipEnable = 1;
                SkipIntSwpCountLatch.Set((byte)loSegment.SkipIntSwpCount);
            }

            // Hardware takes the step rate minus one; the step count is written only for tune,
            // zero-span, stepped or pulse-gated segments, and a pulse-gated data-acquisition
            // segment gets MaxStepCount only when it backs up or gates with Close, otherwise 0.
            if (1 < loSegment.StepRateCount)
            {
                StepRateCountLatch.Set(loSegment.StepRateCount - 1);
                if ((0 != (loSegment.SweepMode & LOSweepMode.Tune)) ||
                    (0 != (loSegment.SweepMode & LOSweepMode.ZeroSpan)) ||
                    (LOSweepMode.Stepped == loSegment.SweepMode) ||
                    (GateMethod.Pulsed == GateMethod))
                {
                    UInt32 stepCount = 0;
                    if ((GateMethod.Pulsed != GateMethod) || 
                        ((GateMethod.Pulsed == GateMethod) && ((SegmentType.Transition == loSegment.SegmentType) && loSegment.HwAccListSweep)))
                    {
                        stepCount = (UInt32)loSegment.StepCount;
                    }
                    else if (GateMethod.Pulsed == GateMethod)
                    {
                        if ((loSegment.GatedBackupTime >= 0.0) || (GateType.Close == loSegment.GateType))
                        {
                            stepCount = YTOSynthesizer.MaxStepCount;
                        }
                    }
                    StepCountLatch.Set(stepCount);
                }
            }

            if (0 != (loSegment.SweepMode & LOSweepMode.ZeroSpan))
            {
                segmentControl.ZeroSpan = 1;

                // Stop-frequency hold needs firmware at least StopFreqHoldWorksP2Version, or a
                // revision in RemappedPrestoResetP1Version..FirstP2Version - 1, plus a tune
                // segment bound for segment RAM.
                if (((FPGAVersion >= (int)LOControlValues.StopFreqHoldWorksP2Version) || ((FPGAVersion < (int)LOControlValues.FirstP2Version) && (FPGAVersion >= (int)LOControlValues.RemappedPrestoResetP1Version))) &&
                    (targetSSM && (0 != (loSegment.SweepMode & LOSweepMode.Tune))))
                {
                    retVal = true;
                    segmentControl.StopFreqHold = 1;
                    // Phase-accumulator preset additionally needs PrestoPhasePresetVersion
                    // firmware, the configuration flag and a segment whose ML IF is flagged
                    // MLIFeffectivelyCardinal.
                    if ((FPGAVersion >= (int)LOControlValues.PrestoPhasePresetVersion) && m_EnablePhaseAccumPreset && (ltoSegment.MLIFeffectivelyCardinal ))
                    {
                        segmentControl.PrestoPhasePresetEnable = 1;
                    }
                }
            }
            else if (LOSweepMode.Swept == loSegment.SweepMode)
            {
                // Pulse-gated, length-gated swept segments with trigger gating, preselector
                // stepping or a gate shorter than the switch point run as zero span with
                // stop-frequency hold.
                if ((GateMethod.Pulsed == GateMethod) && ((GateType.Length == loSegment.GateType) && (!loSegment.HwAccListSweep)) && 
                    (loSegment.TGState || loSegment.RFPreselStepMode || (loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint)))
                {
                    segmentControl.ZeroSpan = 1;
                    segmentControl.StopFreqHold = 1;
                }
            }
            else
            {
                // Modes that have neither the ZeroSpan bit nor exactly the Swept value stop
                // programming here.
                throw new Exception("YTOSynthesizerRev1::ProgramSegmentControlDevices: Invalid sweep mode");
            }

            // Auto sync uses the sequencer's auto mode and the wide pretune filter; all other sync
            // modes use internal-sweep sync.
            if (HADS.Sync.Auto == loSegment.Sync)
            {
                segmentControl.SyncMode = (byte)LOControlValues.SyncModeAuto;
                loSweepRate = (uint)LOControlValues.PretuneLPFWide;
            }
            else
            {
                segmentControl.SyncMode = (byte)LOControlValues.SyncModeIntSwp;
            }
            loopControl.PretuneLPFctrl = (byte)loSweepRate;

            if (loSegment.LOReadyEnable)
            {
                segmentControl.LOReadyEnable = (byte)LOControlValues.VCOAutoTuneEnabled;
            }
            // Only bit 0 of the segment's error mode reaches the segment word.
            if (0 != (1 & ((int)(loSegment.LOSegmentErrorMode))))
            {
                segmentControl.ErrorMode = (byte)LOControlValues.VCOAutoTuneEnabled;
            }
            segmentControl.RefSelect = (byte)((int)LOControlValues.RefSelectDivideBase - loSegment.RefSelect);

            // For segment RAM a dither reset guarantees at least YTOwait of load time before the
            // conversion below, and robust auto-lock is used whenever fast lock is off; direct
            // programming always uses robust auto-lock.
            if (targetSSM)
            {
                if (loSegment.DitherResetEnable)
                {
                    segmentControl.DitherResetEnable = (byte)LOControlValues.VCOAutoTuneEnabled;
                    if (YTOwait > loSegment.LoadTimer)
                    {
                        loSegment.LoadTimer = YTOwait;
                    }
                }

                if (!loSegment.FastLockEnable)
                {
                    segmentControl.RobustAutoLock = (byte)LOControlValues.VCOAutoTuneEnabled;
                }
            }
            else
            {
                segmentControl.RobustAutoLock = (byte)LOControlValues.VCOAutoTuneEnabled;
            }

            if (loSegment.ExtendLOReady)
            {
                segmentControl.ExtendLOReady = (byte)LOControlValues.VCOAutoTuneEnabled;
            }

            // Direct programming uses the fixed 50 µs; otherwise the load time is converted to
            // counts rounded up and capped at 65535, e.g. 1.5 ms gives 1500 counts at 1 MHz but
            // 75000 → 65535 at 50 MHz.
            if (!targetSSM)
            {
                LoadTimerCountLatch.Set(((ushort)(Math.Ceiling((double)(ManualLoadTimerValue * LoadTimerClockRate(loSegment.Sync))))));
            }
            else if ((uint)LOControlValues.MaxLoadTimerValue <= ((uint)(Math.Ceiling((double)(loSegment.LoadTimer * LoadTimerClockRate(loSegment.Sync))))))
            {
                LoadTimerCountLatch.Set((ushort)(LOControlValues.MaxLoadTimerValue));
            }
            else
            {
                LoadTimerCountLatch.Set(((ushort)(Math.Ceiling((double)(loSegment.LoadTimer * LoadTimerClockRate(loSegment.Sync))))));
            }

            SweepDelayCounterLatch.Set(loSegment.SweepDelay);

            // Zero span masks no unlocks at sweep start; otherwise PreSweepTime in microseconds
            // rounded, e.g. 37.4 µs → 37, capped at 100.
            if (0 != (loSegment.SweepMode & LOSweepMode.ZeroSpan))
            {
                SweepStartUnlockMaskCounter.Set((ushort)0);
            }
            else if ((double)MaxSweepStartUnlockDelay < loSegment.PreSweepTime)
            {
                SweepStartUnlockMaskCounter.Set((ushort)100);
            }
            else
            {
                SweepStartUnlockMaskCounter.Set((ushort)(loSegment.PreSweepTime * SweepStartUnlockMaskCountClockRate + 0.5));
            }

            return retVal;
        }   

        /// <summary>
        /// Returns no transition when the previous segment ends where the next starts; otherwise
        /// one transition that sweeps to the next start when the next segment is dual loop or the
        /// hop is within sm_SweepHopBreakPoint, and a fixed-frequency jump at the next start in
        /// other cases or when the sweeping form fails to apply.
        /// </summary>
        private LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            ArrayList list = new ArrayList();
            if (loSegment != null)
            {
                // A zero-span segment's end frequency is its start frequency; the same choice
                // appears in each comparison below.
                if (((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq) == nextLoSegment.Start.LOFreq)
                {
                    return (LODataAcqSegment[])list.ToArray(typeof(LODataAcqSegment));
                }
            }

            LODataAcqSegment transitionSegment;
            bool retryWithBreakPoint = false;
            do
            {
                // A null previous segment goes straight to the fixed-frequency form, and so does
                // every retry after a failed Apply.
                if (loSegment != null && !retryWithBreakPoint && (DualLoop(nextLoSegment.LOMode) || 
                    Math.Abs(((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq) - nextLoSegment.Start.LOFreq) <= YTOSynthesizer.sm_SweepHopBreakPoint))
                {
                    transitionSegment = this.FillTransitionSegment(((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq), nextLoSegment.Start.LOFreq, nextLoSegment);
                }
                else
                {
                    // The jump form dwells at the next start with a dither reset and YTOwait of
                    // load time; in dual loop it also disables fast lock.
                    transitionSegment = this.FillTransitionSegment(nextLoSegment.Start.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
                    transitionSegment.DitherResetEnable = true;
                    transitionSegment.LoadTimer = YTOwait;
                    if (DualLoop(transitionSegment.LOMode))
                    {
                        transitionSegment.FastLockEnable = false;
                    }
                    else
                    {
                        // Single-loop jumps round the fractional-N start down, and if that falls
                        // below the target band's start they reset the frequency and round up
                        // instead.
                        transitionSegment.Start.NFFloor();
                        BandBreakInfo bb = (BandBreakInfo)BandBreaks[nextLoSegment.LOBandIndex.ToString()];
                        if (bb.Start > transitionSegment.Start.Freq)
                        {
                            transitionSegment.Start.LOFreq = nextLoSegment.Start.LOFreq;
                            transitionSegment.Start.NFCeiling();
                        }
                    }
                }

                // One failure retries once with the jump form; a failure on the retry is traced
                // and rethrown.
                try
                {
                    transitionSegment.Apply();
                    retryWithBreakPoint = false;
                }
                catch (Exception e)
                {
                    if (retryWithBreakPoint)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        throw e;
                    }
                    retryWithBreakPoint = true;
                }

            }
            while (retryWithBreakPoint);
            // At most one transition is ever returned.
            list.Add(transitionSegment);

            return (LODataAcqSegment[])list.ToArray(typeof(LODataAcqSegment));
        }   

        /// <summary>
        /// Clones the target segment and turns it into a transition: Auto sync, no LO-ready, the
        /// given LO span, the wide mode of the same loop type at that mode's maximum fundamental
        /// sweep rate, a YTOwait dwell when start equals stop, and no error mode, delays or skips.
        /// </summary>
        private LODataAcqSegment FillTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
        {
            // Cloning keeps the target's other settings, such as band, harmonic and offset-loop
            // data, which the transition then shares.
            LODataAcqSegment segment = (LODataAcqSegment)fromLOSegment.Clone();
            segment.SegmentType = SegmentType.Transition;
            segment.Sync = HADS.Sync.Auto;
            segment.LOReadyEnable = false;
            segment.Start.LOFreq = startLOFreq;            
            segment.Stop.LOFreq = stopLOFreq;

            if (DualLoop(segment.LOMode))
            {
                segment.LOMode = LOMode.DualLoopWide;
                segment.SweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateDLW;
                segment.MaximumSweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateDLW;
                if (startLOFreq == stopLOFreq)
                {
                    segment.DataAcqSweepTime = YTOwait;
                }
            }
            else
            {
                segment.LOMode = LOMode.SingleLoopWide;
                segment.SweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateSLW;
                segment.MaximumSweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateSLW;
                if (startLOFreq == stopLOFreq)
                {
                    segment.DataAcqSweepTime = YTOwait;
                }
            }

            segment.LOSegmentErrorMode = LOSegmentErrorMode.None;
            segment.ConfigureRefSelect = ConfigureRefSelect.Manual;
            segment.PostSweepDelay = 0;
            segment.SweepDelay = 0;
            segment.SkipIntSwpCount = 0;
            return segment;
        }

        /// <summary>
        /// Builds the fractional-N sweep description: dual-loop segments use a reference of 1.0
        /// with high-resolution start/stop frequencies, while single-loop segments use the
        /// segment's reference frequency with stop and post-stop values chosen by sweep mode and
        /// gating.
        /// </summary>
        private FracNSweepInfo ProgramFracNSweepInfo(LODataAcqSegment loSegment)
        {
            YTOSynthLODataAcqSegment ltoSegment = (YTOSynthLODataAcqSegment)loSegment;
            DualLoopLOFracNSweepInfo fracNSweepInfo = null;

            if (DualLoop(loSegment.LOMode))
            {
                fracNSweepInfo = new DualLoopLOFracNSweepInfo(1.0);
                fracNSweepInfo.Start.HiResFreq = ltoSegment.DualLoopNFStartFreq;
                fracNSweepInfo.Stop.HiResFreq = ltoSegment.DualLoopNFStopFreq;
                fracNSweepInfo.PostStop.HiResFreq = ltoSegment.DualLoopNFStopFreq;
                fracNSweepInfo.PreStart.SetNF(ltoSegment.HiResNFCompensation);
                fracNSweepInfo.Increment.SetNF(ltoSegment.HiResNFIncrement);
            }
            else
            {
                fracNSweepInfo = new DualLoopLOFracNSweepInfo(loSegment.RefFreq);
                fracNSweepInfo.Start.Freq = loSegment.Start.FracNFreq;
                if (0 != (loSegment.SweepMode & LOSweepMode.ZeroSpan))
                {
                    fracNSweepInfo.Stop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweepInfo.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweepInfo.Increment.SetNF(ltoSegment.HiResNFIncrement);
                    fracNSweepInfo.Step.NF = loSegment.NFStep;
                    fracNSweepInfo.PreStart.SetNF(ltoSegment.HiResNFCompensation);
                }
                else if (LOSweepMode.Swept == loSegment.SweepMode)
                {
                    // Pulse-gated non-list sweeps stop at the full stop frequency; a length gate
                    // with trigger gating, preselector stepping or a short gate sets post-stop to
                    // the gate backup step times the reference frequency.
                    if (GateMethod.Pulsed == GateMethod && !(loSegment.HwAccListSweep))
                    {
                        fracNSweepInfo.Stop.Freq = loSegment.Stop.FracNFreq;
                        if (GateType.Length == loSegment.GateType)
                        {
                            if (loSegment.TGState || loSegment.RFPreselStepMode || loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint)
                            {
                                fracNSweepInfo.PostStop.Freq = loSegment.GateBackupNFStep * loSegment.RefFreq;
                            }
                            else
                            {
                                fracNSweepInfo.PostStop.Freq = loSegment.Stop.FracNFreq;
                            }
                        }
                        else
                        {
                            fracNSweepInfo.PostStop.Freq = loSegment.Stop.FracNFreq;
                        }
                    }
                    else
                    {
                        // Ungated or list sweeps stop counting at the data-acquisition stop and
                        // continue to the full stop as post-stop.
                        fracNSweepInfo.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
                        fracNSweepInfo.PostStop.Freq = loSegment.Stop.FracNFreq;
                    }
                    fracNSweepInfo.Increment.SetNF(ltoSegment.HiResNFIncrement);
                    fracNSweepInfo.PreStart.SetNF(ltoSegment.HiResNFCompensation);
                    fracNSweepInfo.Step.NF = loSegment.GateBackupNFStep;
                }
                else if (LOSweepMode.Stepped == loSegment.SweepMode)
                {
                    fracNSweepInfo.Start.Freq = loSegment.Start.FracNFreq;
                    fracNSweepInfo.Stop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweepInfo.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracNSweepInfo.Increment.SetNF(ltoSegment.HiResNFIncrement);
                    fracNSweepInfo.Step.NF = loSegment.NFStep;
                    fracNSweepInfo.GateBackupStep.NF = loSegment.GateBackupNFStep;
                    fracNSweepInfo.PreStart.SetNF(ltoSegment.HiResNFCompensation);
                }
                else
                {
                    // Any single-loop mode other than zero span, swept or stepped is rejected.
                    throw new Exception("Invalid sweep mode");
                }
            }

            return fracNSweepInfo;
        }

        /// <summary>
        /// Revisions below LockTimerOldClockVersion always count at 50 MHz; revisions at or above
        /// LockTimerNewClockVersion count at 50 MHz only for Auto sync; everything else counts at 1
        /// MHz.
        /// </summary>
        private double LoadTimerClockRate(HADS.Sync sync)
        {
            double clockRate = SlowLoadTimerClockRate;
            if (((int)LOControlValues.LockTimerOldClockVersion > FPGAVersion) || (((int)LOControlValues.LockTimerNewClockVersion <= FPGAVersion) && (HADS.Sync.Auto == sync)))
            {
                clockRate = FastLoadTimerClockRate;
            }
            return clockRate;
        }

        //helper method to read adc data
        private ushort AdcReading(ManagedLatch ADCChannel)
        {
            // Raw 16-bit count as returned by the latch, with no range check.
            ushort value = 0;
            ADCChannel.Get(ref value);
            return value;
        }

        /// <summary>
        /// Errors above 10 V jump by 50 counts per volt and smaller ones step by 10, rounded half
        /// away from zero; e.g. 12 V → 600, 0.3 V → 3, -0.26 V → -3.
        /// </summary>
        private int DeltaOffset(double errorVoltage)
        {
            double dac;
            if (Math.Abs(errorVoltage) > VCOPretuneDACVoltRange)
            {
                dac = errorVoltage * (int)LOControlValues.MLPreTuneVoltJumpFactr;
            }
            else
            {
                dac = errorVoltage * (int)LOControlValues.MLPreTuneVoltStepFactr;
            }
            return ((int)(dac + ((dac >= 0) ? .5 : -0.5)));
        }

        private void DirectSetMLPretuneDAC()
        {
            // Slope 0 makes the DAC output follow the offset word alone.
            PretuneSlopeLatch.Set((ushort)LOControlValues.MainPretuneDacCtrlFracN);
            // The cast through short keeps the low 16 bits of the int, so negative values wrap
            // into the ushort latch.
            PretuneOffsetLatch.Set((ushort)((short)m_iPretuneOffset));
            StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
            // Settling uses the alignment entry of the settling tables.
            this.PretuneDacSettle();
        }

        /// <summary>
        /// Converts an LO sweep rate into the delay-compensation DAC word; zero-span segments
        /// return 0 and all results are clamped to 0..4095.
        /// </summary>
        private ushort ComputeDelayCompensation(LODataAcqSegment loSegment)
        {
            int dac;

            if (0 != ((uint)loSegment.SweepMode & (uint)LOSweepMode.ZeroSpan))
            {
                dac = 0;
            }
            else
            {
                // Rate is the LO span divided by sweep time × 1e9; a downward sweep gives a
                // negative rate and thus a DAC below mid scale.
                double loSweepRate = (loSegment.Stop.LOFreq - loSegment.Start.LOFreq) / (loSegment.SweepTime * 1e9);
                double mainLoopCurrentSensitivity = m_PretuneDacSensitivity / (double)MainCoilResistance / (double)MainCoilConversion;
                double mainLoopVoltageDelta = loSweepRate / mainLoopCurrentSensitivity * (double)MainCoilInductance / (double)MainCoilDampingResistance * (double)SummingNodeVoltageGain;
                // Offsetting by 6.65 V and dividing by 13.3 V maps the compensation voltage into
                // the 4096-count range; e.g. 0 V with scale 1.0 gives 2048.5 → 2048.
                dac = (int)((m_DelayCompScaleFactor * (mainLoopVoltageDelta + (double)DelayCompDACVoltOffset) / (double)DelayCompDACVoltRange) * (double)LOControlValues.DelayCompDacRes + 0.5);
                if (dac >= (int)LOControlValues.DelayCompDacRes)
                {
                    dac = (int)LOControlValues.DelayCompDacRes - 1;
                }
                else if (dac < 0)
                {
                    dac = 0;
                }
            }

            return (ushort)dac;
        }

        private ushort ComputeVCOPretuneDAC(double VCOFreq)
        {
            // Quadratic pretune voltage for the offset VCO frequency, then scaled by
            // Scale2/Scale1, the inverse of CalculateTuneVoltage's ratio.
            double dac = m_VcoPtDacCoeffA * VCOFreq * VCOFreq + m_VcoPtDacCoeffB * VCOFreq + m_VcoPtDacCoeffC;
            dac = dac * VCOPretuneVoltScale2 / VCOPretuneVoltScale1;
            // Volts to counts: divide by the fixed scale and the 10 V range, multiply by 4096 and
            // round, e.g. 5.0 V → 877.
            int vcoPretuneWord = (int)((double)dac / (double)VCOPretuneDACScale / (double)VCOPretuneDACVoltRange * (double)LOControlValues.DelayCompDacRes + 0.5);

            if (vcoPretuneWord >= (int)LOControlValues.DelayCompDacRes)
            {
                vcoPretuneWord = (int)LOControlValues.DelayCompDacRes - 1;
            }
            else if (vcoPretuneWord < 0)
            {
                vcoPretuneWord = 0;
            }

            return (ushort)vcoPretuneWord;
        }


        private byte VCOx2Atten(double VCOFreq)
        {
            // Attenuation falls with frequency: at 1.5 GHz it is 30 - 20 + 0.5 → 10, clamped to
            // 0..15.
            int atten = (int)((int)LOControlValues.VCOx2AttenPoint - VCOx2AttenSlope * VCOFreq + 0.5);
            if ((int)LOControlValues.VCOx2AttenMax < atten)
            {
                atten = (int)LOControlValues.VCOx2AttenMax;
            }
            else if ((int)LOControlValues.VCOx2AttenMin > atten)
            {
                atten = (int)LOControlValues.VCOx2AttenMin;
            }
            // The field is written inverted, so 1.5 GHz returns 5, frequencies at or above 2.25
            // GHz return 15, and those at or below 1.125 GHz return 0.
            return (byte)((int)LOControlValues.VCOx2AttenMax - atten);
        }

        private int ComputeADF4113NValue(double VCOFreq)
        {
            // Rounds VCO frequency × 2.4e-7, e.g. 2 GHz → 480 and 1.5 GHz → 360.
            return ((int)(VCOFreq * 2.4e-7 + 0.5));
        }

        private void SetADF4113NCount(int N)
        {
            // Splits N into B = N / 16 and A = N % 16, e.g. 365 → B 22, A 13; A is always 0..15.
            PLL_BCounter.Set((ushort)(N / 16));
            PLL_ACounter.Set((ushort)(N % 16));
        }

        private short ComputeMLPretuneDACVal(double loFreq)
        {
            // Scales LO frequency by the single-loop reference, the pretune slope and 1/64, then
            // adds the offset and rounds; e.g. a frequency ratio of 1000 with slope 256 and offset
            // 100 gives 4100.
            int PtDAC = (int)(loFreq / YTOSynthLODataAcqSegment.SingleLoopRefFreq * m_PretuneDacSlope / (int)LOControlValues.DLMLPreTuneSlopeScale + m_PretuneDacOffset + 0.5);

            // Out-of-range words fall back to mid scale 8192 rather than failing.
            if ((0 > PtDAC) || ((int)LOControlValues.MLPreTuneDACMax < PtDAC))
            {
                PtDAC = (int)LOControlValues.MLPreTuneDACMid;
            }
            return (short)PtDAC;
        }

        /// <summary>
        /// Polls LO status up to 10000 times, 100 µs apart, and needs two consecutive locked reads
        /// to report lock; any unlocked read resets the count, and a firmware revision of 0 skips
        /// the check and reports locked.
        /// </summary>
        private bool WaitForLock(bool dualLoop)
        {
            if (0 < FPGAVersion)
            {
                uint arg, misc;
                bool retVal = false;
                int numTries = 0;
                int stableRead = 0;
                int maxTries = (int)Math.Ceiling(10000.0); // 1 Second Timeout

                // Dual loop also requires the offset-loop error bits to be clear.
                if (dualLoop)
                {
                    arg = (uint)LOControlValues.LOLocked | (uint)LOControlValues.MainLoopLockMask | (uint)LOControlValues.OffsetLoopLockMask;
                }
                else
                {
                    arg = (uint)LOControlValues.LOLocked | (uint)LOControlValues.MainLoopLockMask;
                }

                while (numTries++ < maxTries)
                {
                    misc = LOStatus;
                    // Any unlocked read is traced and restarts the two-read confirmation.
                    if ((misc & arg) != ((uint)LOControlValues.LOLocked))
                    {
                        PhysicsTrace.Trace(TraceEventType.Resume, String.Format("YTOSynthesizerRev1::WaitForLock() LOStatus = 0x{0:x}", misc));
                        stableRead = 0;
                    }
                    else if (2 <= ++stableRead)
                    {
                        retVal = true;
                        break;
                    }
                    SystemTimer.Tarry(LockWaitPeriod);
                }
                return retVal;
            }
            return true;
        }

        /// <summary>
        /// Waits on the bus controller when present so the delay is ordered with queued I/O,
        /// otherwise on the host timer; zero or negative times do nothing.
        /// </summary>
        private void IoWait(double sec)
        {
            if (sec > 0)
            {
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.IoWait(sec);
                }
                else
                {
                    SystemTimer.Tarry(sec);
                }
            }
        }

        /// <summary>
        /// Fixed main-loop gain per mode; any mode not listed, including SingleLoopWide, gets the
        /// SLW gain.
        /// </summary>
        protected virtual byte getMainLoopGain(LOMode loMode)
        {
            byte mainLoopGain;
            switch (loMode)
            {
                case LOMode.SingleLoopNarrow:
                    mainLoopGain = (byte)LOControlValues.MainLoopGainSLN;
                    break;
                default:
                    mainLoopGain = (byte)LOControlValues.MainLoopGainSLW;
                    break;
                case LOMode.DualLoopNarrow:
                    mainLoopGain = (byte)LOControlValues.MainLoopGainDLN;
                    break;
                case LOMode.DualLoopWide:
                    mainLoopGain = (byte)LOControlValues.MainLoopGainDLW;
                    break;
            }

            return mainLoopGain;
        }

        /// <summary>
        /// Single-loop modes get 0, meaning no phase detector gain setting applies.
        /// </summary>
        protected virtual byte getMainLoopPhaseDetGain(LOMode loMode)
        {
            byte gain = 0;
            if (LOMode.DualLoopNarrow == loMode)
            {
                gain = m_MainLoopPhaseDetGain_DLN;
            }
            else if (LOMode.DualLoopWide == loMode)
            {
                gain = m_MainLoopPhaseDetGain_DLW;
            }
            return gain;
        }

        /// <summary>
        /// Gain steps by offset frequency: below 4.5 GHz 8, below 5 GHz 14, below 7 GHz 13,
        /// otherwise 12; e.g. 6 GHz → 13.
        /// </summary>
        protected virtual ushort OffsetLoopGain(YTOSynthLODataAcqSegment loSegment)
        {
            double offsetFreq = loSegment.OffsetFreq;
            ushort retVal = (ushort)LOControlValues.OffsetLoopGainAbove;
            if (offsetFreq < 4.5e9)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain4500;
            }
            else if (offsetFreq < 5.0e9)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain5000;
            }
            else if (offsetFreq < 7e9)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain7000;
            }
            return retVal;
        }

        protected virtual void Set100MHzLevelControl()
        {
            return;
        }

        protected virtual void SetFMCoilNoiseLevel()
        {
            return; 
        }


        /// <summary>
        /// With inputR 0.1 Ω and 1 MΩ elsewhere the conversion returns very nearly the ADC voltage
        /// itself.
        /// </summary>
        protected virtual double SamplerPositiveRaw(uint MUXChannel)
        {
            return ConvertAdc(AnalogMuxAdcReading(MUXChannel), 0.1, 1e6, 1e6, 0);
        }

        protected ushort AnalogMuxAdcReading(uint channel)
        
        {
            // Stays 32767 when the latch access throws, a value above the 4096-count ADC range.
            ushort reading = (ushort)ADCValues.ErrRtrn;
            // The mux select and ADC read must happen as one unit; the catch swallows every
            // failure, so the release below always runs.
            m_MUXlock.WaitOne();
            try
            {
                ControlAnalogMUXChannel.Set(channel);
                reading = this.AdcReading(AnalogMUXInputToAdc);
            }
            catch
            {
            }
            m_MUXlock.ReleaseMutex();
            return reading;
        }

        /// <summary>
        /// Converts counts to ADC volts, then solves the three-resistor node for the source
        /// voltage: Vsource = Rin × (Vnode × (1/Rin + 1/Rg + 1/Roff) - Voff/Roff).
        /// </summary>
        protected double ConvertAdc(ushort reading, double inputR, double groundR, double offsetR, double offsetV)
        {
            double inputVoltage = ((double)reading / (double)ADCValues.ADCCountRange) * ADCRefVoltage;
            double resistance = 1.0 / (1.0 / inputR + 1.0 / groundR + 1.0 / offsetR);
            return ((inputVoltage / resistance) - (offsetV / offsetR)) * inputR;
        }


        /// <summary>
        /// Alignment-time settle using table index 4.
        /// </summary>
        private void PretuneDacSettle()
        {
            this.PretuneDacWait(m_MainLoopPtDacDelay[(int)LOControlValues.PretuneDACTableAlignIndex], m_MainLoopPtDacVoltDiff[(int)LOControlValues.PretuneDACTableAlignIndex]);
        }

        /// <summary>
        /// Picks the settling entry for the loop mode; DualLoopNarrow and any unlisted mode use the
        /// DLN entry.
        /// </summary>
        private void PretuneDacSettle(LOMode mode)
        {
            int index;
            switch (mode)
            {
                case LOMode.SingleLoopNarrow:
                    index = (int)LOControlValues.PretuneDACTableSLNIndex;
                    break;
                case LOMode.SingleLoopWide:
                    index = (int)LOControlValues.PretuneDACTableSLWIndex;
                    break;
                default:
                    index = (int)LOControlValues.PretuneDACTableDLNIndex;
                    break;
                case LOMode.DualLoopWide:
                    index = (int)LOControlValues.PretuneDACTableDLWIndex;
                    break;
            }
            this.PretuneDacWait(m_MainLoopPtDacDelay[index], m_MainLoopPtDacVoltDiff[index]);
        }

        /// <summary>
        /// Reads the main-loop pretune voltage until two consecutive readings differ by at most
        /// maxDif, sleeping delay between reads, but at least 5 ms before the second read; it stops
        /// silently after 500 ms and returns the elapsed time.
        /// </summary>
        private double PretuneDacWait(double delay, double maxDif)
        {
            double dif;
            int i = 0;
            // The 99.99 starting value ensures the first reading never counts as settled.
            double lastPretuneVolt = 99.99;
            DelayTimer dt = new DelayTimer(MLPtDacTimeout);
            do
            {
                dif = this.MLPreTuneVoltage;  
                if (Math.Abs(lastPretuneVolt - dif) <= maxDif)
                {
                    break;
                }
                lastPretuneVolt = dif;

                if (0 == i++ && delay < MLPtDacReadWait)
                {
                    SystemTimer.Tarry(MLPtDacReadWait);
                }
                else
                {
                    SystemTimer.Tarry(delay);
                }
            }
            while (!dt.DelayDone());
            return MLPtDacTimeout - dt.TimeLeft();
        }



        /// <summary>
        /// Routes a calibration file to the EEPROM writer for its file number; unknown numbers are
        /// only traced.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, LoFaultDetLatch);
                    break;

                case EepromCalDataEnum.PretuneDACDefaults:
                    WriteMLPretuneDacCal(file);
                    break;

                case EepromCalDataEnum.VCOPretuneDACDefaults:
                    WriteOLPretuneDacCal(file);
                    break;

                case EepromCalDataEnum.SRDBiasDACDefaults:
                    WriteSRDBiasDacDefaults(file);
                    break;

                default:
                    {
                        PhysicsTrace.Trace(
                            TraceEventType.Information,
                            string.Format(
                            "YTOSynthesizerRev1::WriteCalFile: File number {0} not supported",
                            fileN));

                        break;
                    }
            }
        }

        /// <summary>
        /// Routes a calibration file to the EEPROM reader for its file number; unknown numbers are
        /// only traced.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, LoFaultDetLatch);
                    break;

                case EepromCalDataEnum.PretuneDACDefaults:
                    ReadMLPretuneDacCal(file);
                    break;

                case EepromCalDataEnum.VCOPretuneDACDefaults:
                    ReadOLPretuneDacCal(file);
                    break;

                case EepromCalDataEnum.SRDBiasDACDefaults:
                    ReadSRDBiasDacDefaults(file);
                    break;

                default:
                    {
                        PhysicsTrace.Trace(
                            TraceEventType.Information,
                            string.Format(
                            "YTOSynthesizerRev1::ReadCalFile: File number {0} not supported",
                            fileN));

                        break;
                    }
            }
        }
        #region Pretune DAC Functions

        private void WriteMLPretuneDacCal(BasicCalFile file)
        {
            String s;

            // Exactly seven indices (0..6) are required; index 0 is the date/time row.
            if ((null == file.Indices) || (6 != (file.Indices.Count - 1)))
            {
                s = String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new Exception(s);
            }

            MlptDacData calData = new MlptDacData(MLPTDacCalLatch);

            // Any index outside 0..6 throws before the EEPROM is written.
            foreach (int index in file.Indices)
            {
                double value = file[index];
                switch (index)
                {
                    case 0:
                        calData.DateTime = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.MLPTDacSlopeIndex:
                        calData.DacSlope = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.MLPTDacOffsetIndex:
                        calData.DacOffset = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.MLPTDacSenseIndex:
                        calData.DacSensitivity = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;


                    case EepromCalDataEnum.MLPTDacCoeffaIndex:
                        // Old boards do not have Coefficients programmed into EEPROM
                        break;

                    case EepromCalDataEnum.MLPTDacCoeffbIndex:
                        break;

                    case EepromCalDataEnum.MLPTDacCoeffcIndex:
                        break;

                    default:
                        s = String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile overflow", file.FileName);
                        throw new Exception(s);
                }
            }

            // The checksum is computed over the filled record and stored in network byte order;
            // the read path swaps it back before comparing.
            calData.CheckSum = IPAddress.HostToNetworkOrder(calData.ComputeCheckSum());

            calData.Write();
        }

        /// <summary>
        /// Reads the record, checks its checksum and copies rows 0..3 into the file; coefficient
        /// rows 4..6 keep whatever the file already held.
        /// </summary>
        private void ReadMLPretuneDacCal(BasicCalFile file)
        {
            String s;

            if ((null == (file.Indices)) || (6 != (file.Indices.Count - 1)))
            {
                s = String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new Exception(s);
            }

            MlptDacData calData = new MlptDacData(MLPTDacCalLatch);
            calData.Read();

            if (calData.ComputeCheckSum() != IPAddress.NetworkToHostOrder(calData.CheckSum))
            {
                s = String.Format("YTOSynthesizerRev1::ReadMLPretuneDacCal: {0} Checksum failure", MLPTDacCalLatch.Name);
                throw new Exception(s);
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DateTime);
                        break;

                    case EepromCalDataEnum.MLPTDacSlopeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DacSlope);
                        break;

                    case EepromCalDataEnum.MLPTDacOffsetIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DacOffset);
                        break;

                    case EepromCalDataEnum.MLPTDacSenseIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DacSensitivity);
                        break;


                    case EepromCalDataEnum.MLPTDacCoeffaIndex:
                        // Old boards do not have Coefficients programmed into EEPROM
                        break;

                    case EepromCalDataEnum.MLPTDacCoeffbIndex:
                        break;

                    case EepromCalDataEnum.MLPTDacCoeffcIndex:
                        break;
                        
                    default:
                        s = String.Format("YTOSynthesizerRev1::ReadMLPretuneDacCal: {0}; CalFile overflow", file.FileName);
                        throw new Exception(s);
                }
            }
        }

        /// <summary>
        /// Same layout and rules as the main-loop writer, but all seven rows, coefficients and VCO
        /// frequencies included, are written.
        /// </summary>
        private void WriteOLPretuneDacCal(BasicCalFile file)
        {
            String s;

            if ((file.Indices == null) || (6 != ((file.Indices.Count - 1))))
            {
                s = String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new Exception(s);
            }

            OlptDacData calData = new OlptDacData(OLPTDacCalLatch);

            foreach (int index in file.Indices)
            {
                double value = file[index];
                switch (index)
                {
                    case 0:
                        calData.DateTime = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffaIndex:
                        calData.CoeffA = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffbIndex:
                        calData.CoeffB = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffcIndex:
                        calData.CoeffC = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq1Index:
                        calData.Freq1 = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq2Index:
                        calData.Freq2 = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq3Index:
                        calData.Freq3 = (UInt64)(EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64));
                        break;

                    default:
                        s = String.Format("YTOSynthesizerRev1::WriteOLPretuneDacCal: {0}; CalFile overflow", file.FileName);
                        throw new Exception(s);
                }
            }

            calData.CheckSum = IPAddress.HostToNetworkOrder(calData.ComputeCheckSum());

            calData.Write();
        }

        /// <summary>
        /// Reads and checksum-checks the offset-loop record, then fills all seven rows.
        /// </summary>
        private void ReadOLPretuneDacCal(BasicCalFile file)
        {
            String s;
            if ((null == file.Indices) || (6 != ((file.Indices.Count - 1))))
            {
                s = String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new Exception(s);
            }

            OlptDacData calData = new OlptDacData(OLPTDacCalLatch);
            calData.Read();

            if (IPAddress.NetworkToHostOrder(calData.CheckSum) != calData.ComputeCheckSum())
            {
                s = String.Format("YTOSynthesizerRev1::ReadOLPretuneDacCal: {0} Checksum failure", OLPTDacCalLatch.Name);
                throw new Exception(s);
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case 0:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.DateTime);
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffaIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.CoeffA);
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffbIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.CoeffB);
                        break;

                    case EepromCalDataEnum.OLPTDacCoeffcIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.CoeffC);
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq1Index:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.Freq1);
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq2Index:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.Freq2);
                        break;

                    case EepromCalDataEnum.OLPTDacVCOfreq3Index:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(calData.Freq3);
                        break;

                    default:
                        s = String.Format("YTOSynthesizerRev1::ReadOLPretuneDacCal: {0}; CalFile overflow", file.FileName);
                        throw new Exception(s);
                }
            }
        }

        private void WriteSRDBiasDacDefaults(BasicCalFile file)
        {
            // Twelve indices (0..11) are required for the SRD record.
            if (file.Indices == null || 11 != file.Indices.Count-1)
            {
                string s = string.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new System.Exception(s);
            }

            SrdDefaultData eepromData = new SrdDefaultData(this.SRDBiasDacDefLatch);

            LogicalMeasHW.Int16ToUInt16 i16ToUi16 = new LogicalMeasHW.Int16ToUInt16();

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        eepromData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffaIndex:
                        eepromData.CoeffA = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffbIndex:
                        eepromData.CoeffB = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffcIndex:
                        eepromData.CoeffC = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacPitIndex:
                        eepromData.DacPit = (byte)(file[i] + 0.5);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCenterIndex:
                        eepromData.DacCenter = (byte)(file[i] + 0.5);
                        break;

                    // Temperature is stored as hundredths in a signed 16-bit value, rounded half
                    // away from zero, e.g. 25.37 → 2537, then byte-swapped to network order
                    // through the Int16ToUInt16 helper's two fields.
                    case EepromCalDataEnum.SRDBiasDacTempIndex:
                    {
                        double value = file[i] * 100.0;
                        i16ToUi16.UInt16Field = (ushort)(Int16)(value + ((value < 0) ? -0.5 : 0.5));
                        i16ToUi16.Int16Field = IPAddress.HostToNetworkOrder(i16ToUi16.Int16Field);
                        eepromData.ExecTemp = i16ToUi16.UInt16Field;
                        break;
                    }
                    case EepromCalDataEnum.SRDBiasDacFreqCenterIndex:
                        eepromData.FreqCenter = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq1Index:
                        eepromData.Freq1 = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq2Index:
                        eepromData.Freq2 = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq3Index:
                        eepromData.Freq3 = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreqPitIndex:
                        eepromData.FreqPit = (ulong)EepromConverter.ConvertCalDataToEepromData(file[i], EepromConverter.EepromDataType.UInt64);
                        break;

                    default:
                        string s = string.Format("YTOSynthesizerRev1::WriteSRDBiasDacDefaults: {0}; CalFile overflow", file.FileName);
                        throw new System.Exception(s);
                }
            }

            // Checksum handling matches the other records: computed on the filled image, stored in
            // network order.
            eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());

            eepromData.Write();
        }

        private void ReadSRDBiasDacDefaults(BasicCalFile file)
        {

            if (null == file.Indices || 11 != file.Indices.Count - 1)
            {
                string s = string.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName);
                throw new System.Exception(s);
            }

            SrdDefaultData eepromData = new SrdDefaultData(this.SRDBiasDacDefLatch);

            eepromData.Read();

            // A checksum mismatch throws before any file row is changed.
            if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
            {
                string s = string.Format("YTOSynthesizerRev1::ReadSRDBiasDacDefaults: {0} Checksum failure", this.SRDBiasDacDefLatch.Name);
                throw new System.Exception(s);
            }

            LogicalMeasHW.Int16ToUInt16 i16ToUi16 = new LogicalMeasHW.Int16ToUInt16();

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffaIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoeffA);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffbIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoeffB);
                        break;

                    case EepromCalDataEnum.SRDBiasDacCoeffcIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.CoeffC);
                        break;

                    case EepromCalDataEnum.SRDBiasDacPitIndex:
                        file[i] = (double)eepromData.DacPit;
                        break;

                    case EepromCalDataEnum.SRDBiasDacCenterIndex:
                        file[i] = (double)eepromData.DacCenter;
                        break;

                    // Reverses the write-side temperature packing: swap back to host order as
                    // signed 16-bit and divide by 100, so 2537 reads as 25.37.
                    case EepromCalDataEnum.SRDBiasDacTempIndex:
                        i16ToUi16.UInt16Field = eepromData.ExecTemp;
                        i16ToUi16.Int16Field = IPAddress.NetworkToHostOrder(i16ToUi16.Int16Field);
                        file[i] = (double)(i16ToUi16.Int16Field) / 100.0;
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreqCenterIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.FreqCenter);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq1Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.Freq1);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq2Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.Freq2);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreq3Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.Freq3);
                        break;

                    case EepromCalDataEnum.SRDBiasDacFreqPitIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eepromData.FreqPit);
                        break;

                    default:
                        string s = string.Format("YTOSynthesizerRev1::ReadSRDBiasDacDefaults: {0}; CalFile overflow", file.FileName);
                        throw new System.Exception(s);
                }
            }
        }

        #endregion Adjustment Routine Helpers

        #endregion Private Functions
    }
}
