/*
 * Controls a Manzanita ADC through six managed latches and a set of register objects fetched by
 * name from a HardwareManager, and computes per-slice dither and chop values from an LFSR. The
 * expected call order is Bind to look up the latches and registers, then Init to record whether
 * every one was found, then Initialize to reset the chip, resync its interface and check its
 * revision before pushing register groups with SynchronizeRegisters. Mode properties such as
 * LcBypass, ShfBypass, BackgroundCalibrationEnable and CorrelatorMode write fields across many
 * register items and then resynchronize. Latch writes retry up to ten times and only log on
 * failure, while chip ID reads and the V6 ID write throw.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using System.Diagnostics;
using Agilent.Physics.TransportLayer;
using Agilent.Physics.Timing;
using System.Runtime.InteropServices;
using HADS.Manzanita;

namespace HADS
{
    /// <summary>
    /// Manzanita ADC Logical HW
    /// </summary>
    public class ManzanitaAdc : LogicalMeasHW
    {

        #region Internal Parameters

        /// <summary>
        /// The two reset lines have opposite polarity: ResetN is asserted by writing 0, while
        /// XReset below is asserted by writing 1.
        /// </summary>
        private const byte RESETN_ASSERTED = 0;
        private const byte RESETN_DEASSERTED = 1;
        private const byte XRESET_ASSERTED = 1;
        private const byte XRESET_DEASSERTED = 0;
        private const byte TH_LEAKAGE_DISABLE_ASSERTED = 1;
        private const byte TH_LEAKAGE_DISABLE_DEASSERTED = 0;
        /// <summary>
        /// Byte values written to the FreezeDivider field by GlitchFreeMode; its getter compares
        /// the field against the freeze value.
        /// </summary>
        private const byte FREEZE_CLK_DIV_STATE_MACHINE = 1;
        private const byte UNFREEZE_CLK_DIV_STATE_MACHINE = 0;
        #endregion

        #region General

        /// <summary>
        /// These latches are public and are not created in this class, so they must be assigned
        /// before Bind, which calls Bind on each without a null check; Init then requires each one
        /// to be non-null and Bound.
        /// </summary>
        public ManagedLatch ml_ResetN;
        public ManagedLatch ml_THLeakageDisable;
        public ManagedLatch ml_SXResetDisable;
        public ManagedLatch ml_XReset;
        /// <summary>
        /// ml_ChipId is only read here, through ChipId, while ml_V6ManzanitaChipId is also written
        /// by VerifyRevision once the detected revision is accepted.
        /// </summary>
        public ManagedLatch ml_ChipId;
        public ManagedLatch ml_V6ManzanitaChipId;
        #endregion

        #region Hardware Attributes
        /// <summary>
        /// Used only by SynchronizeXsyncInterface, which toggles its phase sync signal around an
        /// XReset pulse.
        /// </summary>
        Aif255ClockDistribution m_Aif255ClockDistribution;

        private HADS.Manzanita.ManzanitaTestPoint m_TestPoint;

        /// <summary>
        /// Each register field is resolved by name in Bind with 'as', so a missing or differently
        /// typed entry leaves the field null; Init will not mark the hardware valid if any of them
        /// is null.
        /// </summary>
        private HADS.Manzanita.AnalogTimingRegister m_AnalogTimingRegister;
        private HADS.Manzanita.AnalogSpare0Register m_AnalogSpare0Register;
        private HADS.Manzanita.AnalogSpare2Register m_AnalogSpare2Register;
        private HADS.Manzanita.AnalogSpare4Register m_AnalogSpare4Register;
        private HADS.Manzanita.DisturbanceGenerationRegister m_DistGenRegister;

        /// <summary>
        /// The Items of these arrays are walked by the bypass and calibration properties; the
        /// element counts come from the register objects, not from this class.
        /// </summary>
        private HADS.Manzanita.BackgroundCalibrationARegisterArr m_BackgroundCalibrationARegisterArr;
        private HADS.Manzanita.BackgroundCalibrationBRegisterArr m_BackgroundCalibrationBRegisterArr;
        private HADS.Manzanita.RadixConverterControlRegisterArr m_RadixConverterControlRegisterArr;
        private HADS.Manzanita.LFSRControlRegister m_LFSRControlRegister;
        private HADS.Manzanita.FrontEndRegister m_FrontEndRegister;
        private HADS.Manzanita.AnalogDACControlRegister m_AnalogDACControlRegister;
        private HADS.Manzanita.FlashAdcStageCoefficientsArr m_FlashAdcStageCoefficientsArr;
        private HADS.Manzanita.CmosPipelineCoefficientsArr m_CmosPipelineCoefficientsArr;
        private HADS.Manzanita.RadixConverterStaticCoefficientsArr m_RadixConverterStaticCoefficientsArr;
        private HADS.Manzanita.LCAndSHFControlRegisterArr m_LCAndSHFControlRegisterArr;
        private HADS.Manzanita.CalibrationControllerRegister m_CalibrationControllerRegister;
        private HADS.Manzanita.OutputDecimateControlRegister m_OutputDecimateControlRegister;

        // V6 registers
        private HADS.Manzanita.RawDataModeRegister m_RawDataModeRegister;
        /// <summary>
        /// Only exposed through a property; nothing in this class writes it or includes it in
        /// SynchronizeRegisters.
        /// </summary>
        private HADS.Manzanita.DataScrambleRegister m_DataScrambleRegister;
        #endregion

        #region Private Attributes
        /// <summary>
        /// Supplied through the LFSR property; GenerateDitherChop dereferences it, so it must be
        /// set before that method is called.
        /// </summary>
        private Lfsr m_lfsr;
        /// <summary>
        /// Compared with the revision read from the chip in VerifyRevision; if never set, it keeps
        /// the enum's default value.
        /// </summary>
        private ManzanitaRevision m_ExpectedRevision;
        /// <summary>
        /// SampleRate and Bits are stored for callers; no logic in this class reads them.
        /// </summary>
        private double m_SampleRate;
        private int m_Bits;
        /// <summary>
        /// Set to true only by Init when every latch and register is present; nothing here sets it
        /// back to false.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// Cleared at the start of each Initialize and set only after the revision check and
        /// register sync complete.
        /// </summary>
        private bool m_Initialized;
        /// <summary>
        /// Last value given to CorrelatorMode; the getter returns this cached flag instead of
        /// reading the hardware.
        /// </summary>
        private bool m_CorrelatorMode;
        /// <summary>
        /// Masks for the dither bits, laid out as one block of 21 (s_NumDDACRawBits) entries per
        /// slice; its 168 entries give blocks for slices 0 through 7. Each mask is ANDed with the
        /// raw LFSR bits and folded to a single bit by XorReduce.
        /// </summary>
        private readonly static int[] s_DDACMasterXorTaps =
        {
            675842, 545793, 659536, 802945, 663570, 819464, 691200, 535072, 663682, 558145,
            525080, 541706, 541888, 557256, 552962, 559114, 786632, 704544, 527504, 542768,
            787552, 526088, 803200, 827408, 526992, 524696, 688448, 807040, 836096, 525347,
            663576, 921601, 667664, 535296, 525968, 558209, 548898, 262337, 917584, 541792,
            549890, 528906, 807424, 819584, 671778, 917768, 557097, 529952, 552968, 536612,
            688138, 543264, 534017, 655682, 557888, 525186, 791296, 720930, 656672, 529441,
            656408, 538752, 524968, 868864, 542016, 558352, 659586, 655472, 534593, 657488,
            794696, 796736, 559624, 524744, 540683, 12353, 690688, 722952, 919616, 921728,
            573536, 655522, 544960, 655640, 535568, 528426, 689408, 559121, 530435, 573449,
            659984, 545824, 529417, 562304, 918048, 811040, 787104, 525704, 788993, 868384,
            529665, 811009, 561282, 542849, 528536, 529488, 721416, 723072, 525216, 788744,
            753728, 549024, 262336, 557091, 786848, 819728, 135488, 599056, 671824, 528592,
            837632, 544000, 540865, 655536, 950400, 856128, 532770, 262209, 544778, 692288,
            796688, 541250, 536641, 789000, 575490, 690304, 541072, 559618, 525640, 540739,
            675872, 533249, 12420, 545408, 536672, 671754, 559680, 573443, 557384, 983552,
            524442, 20804, 561218, 790568, 655664, 535560, 546304, 525338, 527168, 753666,
            528899, 791041, 787592, 529728, 536579, 526865, 661512, 541224
        };

        /// <summary>
        /// One chop mask per slice, indexed directly by slice; its eight entries match the eight
        /// dither blocks above.
        /// </summary>
        private readonly static int[] s_ChopMasterXorTaps =
        {
            262276, 527432, 657680, 786656, 819840, 565251, 524435, 692256
        };

        /// <summary>
        /// LcBypass and ShfBypass as they were when CorrelatorMode was last set to true; they are
        /// written back when CorrelatorMode is set to false.
        /// </summary>
        private bool m_LcBypassSaveState;
        private bool m_ShfBypassSaveState;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ManzanitaAdc()
        {
            // Both flags start false, so Initialize refuses to touch the chip until Init has
            // validated the hardware.
            m_ValidHardware = false;
            m_Initialized   = false;
        }
        #endregion

        #region Virtual Properties
        /// <summary>
        /// Always false here; it is virtual so a subclass can report otherwise. Nothing in this
        /// class reads it.
        /// </summary>
        public virtual Boolean BypassAdcAlignments
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Member Properties
        public bool GlitchFreeMode
        {
            get
            {
                // True only when both the divider freeze and the glitch filter enable hold 1;
                // either one alone reads as false.
                return (AnalogSpare4Register.FreezeDivider.Value == FREEZE_CLK_DIV_STATE_MACHINE) &&
                    (AnalogSpare4Register.GlitchFilterEn.Value == 1);
            }
            // Unlike the bypass properties, this setter does not call SynchronizeRegisters.
            set
            {
                if (value == true)
                {
                    // Assert the freeze first before asserting the filter enable
                    AnalogSpare4Register.FreezeDivider.Value = FREEZE_CLK_DIV_STATE_MACHINE;
                    AnalogSpare4Register.GlitchFilterEn.Value = 1;
                }
                else
                {
                    // De-assert the filter enable first before de-asserting the
                    // freeze
                    AnalogSpare4Register.GlitchFilterEn.Value = 0;
                    AnalogSpare4Register.FreezeDivider.Value = UNFREEZE_CLK_DIV_STATE_MACHINE;
                }
            }
        }

        public bool LcBypass
        {
            get
            {
                // Starts true and ANDs in every LcBypass item of every LC/SHF register, stopping
                // at the first one that is off; an empty register array therefore reads as true.
                bool cond = true;
                for (int i = 0; i < LCAndSHFControlRegisterArr.Items.Length; i++)
                {
                    for (int j = 0; j < LCAndSHFControlRegisterArr.Items[i].LcBypass.Items.Length; j++)
                    {
                        cond &= (LCAndSHFControlRegisterArr.Items[i].LcBypass.Items[j].Assert == Enable.On);
                        if (!cond) break;
                    }
                    if (!cond) break;
                }
                return (cond);
            }
            set
            {
                // Writes the same state to every LcBypass item of every register, then pushes the
                // register groups once after the loop.
                Enable state = (value) ? Enable.On : Enable.Off;

                for (int i = 0; i < LCAndSHFControlRegisterArr.Items.Length; i++)
                {
                    for (int j = 0; j < LCAndSHFControlRegisterArr.Items[i].LcBypass.Items.Length; j++)
                    {
                        LCAndSHFControlRegisterArr.Items[i].LcBypass.Items[j].Assert = state;
                    }
                }
                SynchronizeRegisters();
            }
        }

        public bool ShfBypass
        {
            get
            {
                // True only if each register's single ShfBypass field is on; an empty array reads
                // as true.
                bool cond = true;
                for (int i = 0; i < LCAndSHFControlRegisterArr.Items.Length; i++)
                {
                    cond &= (LCAndSHFControlRegisterArr.Items[i].ShfBypass.Assert == Enable.On);
                    if (!cond) break;
                }
                return (cond);
            }
            set
            {
                // Writes the same state to every register's ShfBypass field, then resynchronizes
                // once.
                Enable state = (value) ? Enable.On : Enable.Off;

                for (int i = 0; i < LCAndSHFControlRegisterArr.Items.Length; i++)
                {
                    LCAndSHFControlRegisterArr.Items[i].ShfBypass.Assert = state;
                }
                SynchronizeRegisters();
            }
        }

        public bool CorrelatorMode
        {
            get
            {
                return m_CorrelatorMode;
            }
            set
            {
                // Entering correlator mode turns the leakage-disable latch off, enables the
                // leak-disable, force-hold and force-track fields of the track-and-hold stages,
                // turns dither and chop generation on with chop flipping off, and forces both FIR
                // bypasses on.
                if (true == value)
                {
                    THLeakageDisable = Enable.Off;
                    FrontEndRegister.Th2DisableLeak.Assert = Enable.On;
                    AnalogSpare0Register.Th1ForceHold.Assert = Enable.On;
                    // ForceTrack is written as 3 on entry and 0 on exit.
                    AnalogSpare0Register.Th1ForceTrack.Value = 3;
                    AnalogSpare0Register.Th1DisableLeak.Value = 1;

                    // Disable all bkg calibration
                    DisturbanceGenerationRegister.DitherEnable.Assert = Enable.On;
                    DisturbanceGenerationRegister.ChopEnable.Assert = Enable.On;
                    LFSRControlRegister.ChopFlipEn.Assert = Enable.Off;

                    // Bypass all internal FIRs
                    m_LcBypassSaveState = LcBypass;
                    m_ShfBypassSaveState = ShfBypass;
                    LcBypass = true;
                    ShfBypass = true;
                }
                else
                {
                    // Leaving the mode undoes the entry writes in reverse order. THLeakageDisable
                    // ends at On, the same state Initialize sets, whatever it was before entry.
                    LFSRControlRegister.ChopFlipEn.Assert = Enable.On;
                    DisturbanceGenerationRegister.ChopEnable.Assert = Enable.Off;
                    DisturbanceGenerationRegister.DitherEnable.Assert = Enable.Off;

                    AnalogSpare0Register.Th1DisableLeak.Value = 0;
                    AnalogSpare0Register.Th1ForceTrack.Value = 0;
                    AnalogSpare0Register.Th1ForceHold.Assert = Enable.Off;
                    FrontEndRegister.Th2DisableLeak.Assert = Enable.Off;
                    THLeakageDisable = Enable.On;

                    // Restores the values saved on entry; if the mode was set to true twice in a
                    // row, the second save captured the forced true values, so both bypasses stay
                    // on.
                    LcBypass = m_LcBypassSaveState;
                    ShfBypass = m_ShfBypassSaveState;
                }
                // Updated after all writes; since the latch setter logs instead of throwing, the
                // flag changes even when that latch write failed.
                m_CorrelatorMode = value;
            }
        }

        public bool BackgroundCalibrationEnable
        {
            get
            {
                // OffsetEn, FlashRadixEn, FlashMismatchEn and CmosRadixEn are indexed with
                // GainEn's counter, so each must hold at least as many items as GainEn. For each
                // index, every nested FlashMismatchEn and CmosRadixEn item must also be on. An
                // empty GainEn reads as true.
                bool cond = true;
                for (int i = 0; i < CalibrationControllerRegister.GainEn.Items.Length; i++)
                {
                    cond &= (CalibrationControllerRegister.GainEn.Items[i].Assert == Enable.On);
                    if (!cond) break;
                    cond &= (CalibrationControllerRegister.OffsetEn.Items[i].Assert == Enable.On);
                    if (!cond) break;
                    cond &= (CalibrationControllerRegister.FlashRadixEn.Items[i].Assert == Enable.On);
                    if (!cond) break;

                    for (int j = 0; j < CalibrationControllerRegister.FlashMismatchEn.Items[i].Items.Length; j++)
                    {
                        cond &= (CalibrationControllerRegister.FlashMismatchEn.Items[i].Items[j].Assert == Enable.On);
                        if (!cond) break;
                    }
                    if (!cond) break;

                    for (int j = 0; j < CalibrationControllerRegister.CmosRadixEn.Items[i].Items.Length; j++)
                    {
                        cond &= (CalibrationControllerRegister.CmosRadixEn.Items[i].Items[j].Assert == Enable.On);
                        if (!cond) break;
                    }
                    if (!cond) break;
                }
                return (cond);
            }
            set
            {
                // Applies one state to all five enable groups at every index, then synchronizes
                // once at the end.
                Enable state = (value) ? Enable.On : Enable.Off;

                for (int i = 0; i < CalibrationControllerRegister.GainEn.Items.Length; i++)
                {
                    CalibrationControllerRegister.GainEn.Items[i].Assert = state;
                    CalibrationControllerRegister.OffsetEn.Items[i].Assert = state;
                    CalibrationControllerRegister.FlashRadixEn.Items[i].Assert = state;

                    for (int j = 0; j < CalibrationControllerRegister.FlashMismatchEn.Items[i].Items.Length; j++)
                    {
                        CalibrationControllerRegister.FlashMismatchEn.Items[i].Items[j].Assert = state;
                    }

                    for (int j = 0; j < CalibrationControllerRegister.CmosRadixEn.Items[i].Items.Length; j++)
                    {
                        CalibrationControllerRegister.CmosRadixEn.Items[i].Items[j].Assert = state;
                    }
                }
                SynchronizeRegisters();
            }
        }

        public ManzanitaRevision ChipId
        {
            get
            {
                // A failed read throws ManzanitaRegisterException rather than retrying. The byte
                // is cast straight to ManzanitaRevision, so a value with no matching member still
                // yields an enum value, which VerifyRevision then rejects.
                Byte latchData = 0;
                if (false == ml_ChipId.Get(ref latchData))
                {
                    throw new HADS.Manzanita.ManzanitaRegisterException("ChipId (SR1) latch query failed");
                }

                return (ManzanitaRevision)latchData;
            }
        }

        public ManzanitaRevision V6ChipId
        {
            get
            {
                Byte latchData = 0;
                if (false == ml_V6ManzanitaChipId.Get(ref latchData))
                {
                    string strInfo = "V6 Manzanita chip ID latch query failed";
                    throw new ManzanitaAdcException(strInfo);
                }

                return (ManzanitaRevision) latchData;
            }
            set
            {
                // The revision is cast to a byte for the latch; a failed write throws
                // ManzanitaAdcException. VerifyRevision calls this after a revision is accepted.
                Byte latchData = (Byte) value;
                if (false == ml_V6ManzanitaChipId.Set(latchData))
                {
                    string strInfo = "V6 Manzanita chip ID latch write failed";
                    throw new ManzanitaAdcException(strInfo);
                }
            }
        }

        public ManzanitaRevision ExpectedRevision
        {
            get
            {
                return m_ExpectedRevision;
            }
            set
            {
                m_ExpectedRevision = value;
            }
        }

        public byte ResetN
        {
            set
            {
                // Up to ten write attempts, logging an error and pausing Tarry(0.25) after each
                // failure; after the tenth failure the setter simply returns, so callers get no
                // exception.
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_ResetN.Set(value))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.ResetN() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public byte XReset
        {
            set
            {
                // Same ten-attempt retry as ResetN, for the XReset latch.
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_XReset.Set(value))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.XReset() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public HADS.Manzanita.Enable THLeakageDisable
        {
            get
            {
                // Up to ten read attempts with a log and a pause after each failure. If all fail,
                // the result is whatever latchData holds after the last Get, starting from 0, cast
                // to Enable.
                Byte latchData = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_THLeakageDisable.Get(ref latchData))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.THLeakageDisable() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return (HADS.Manzanita.Enable)latchData;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_THLeakageDisable.Set((Byte)value))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.THLeakageDisable() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public HADS.Manzanita.Enable SXResetDisable
        {
            get
            {
                // Same retry pattern as THLeakageDisable, for the SXResetDisable latch.
                Byte latchData = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_SXResetDisable.Get(ref latchData))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.SXResetDisable() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return (HADS.Manzanita.Enable)latchData;
            }
            set
            {
                for (int i = 0; i < 10; i++)
                {
                    if (true == ml_SXResetDisable.Set((Byte)value))
                        break;

                    this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.SXResetDisable() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// This and the register accessors below return the objects found in Bind and are null
        /// until Bind has found them.
        /// </summary>
        public HADS.Manzanita.ManzanitaTestPoint TestPoint
        {
            get
            {
                return m_TestPoint;
            }
        }

        public HADS.Manzanita.DisturbanceGenerationRegister DisturbanceGenerationRegister
        {
            get
            {
                return m_DistGenRegister;
            }
        }

        public HADS.Manzanita.AnalogTimingRegister AnalogTimingRegister
        {
            get
            {
                return m_AnalogTimingRegister;
            }
        }

        public HADS.Manzanita.FlashAdcStageCoefficientsArr FlashAdcStageCoeffientsArr
        {
            get
            {
                return m_FlashAdcStageCoefficientsArr;
            }
        }

        public HADS.Manzanita.CmosPipelineCoefficientsArr CmosPipelineCoefficientsArr
        {
            get
            {
                return m_CmosPipelineCoefficientsArr;
            }
        }

        public HADS.Manzanita.RadixConverterControlRegisterArr RadixConverterControlRegisterArr
        {
            get
            {
                return m_RadixConverterControlRegisterArr;
            }
        }

        public HADS.Manzanita.RadixConverterStaticCoefficientsArr RadixConverterStaticCoefficientsArr
        {
            get
            {
                return m_RadixConverterStaticCoefficientsArr;
            }
        }

        public HADS.Manzanita.LCAndSHFControlRegisterArr LCAndSHFControlRegisterArr
        {
            get
            {
                return m_LCAndSHFControlRegisterArr;
            }
        }

        public HADS.Manzanita.BackgroundCalibrationARegisterArr BackgroundCalibrationARegisterArr
        {
            get
            {
                return m_BackgroundCalibrationARegisterArr;
            }
        }

        public HADS.Manzanita.BackgroundCalibrationBRegisterArr BackgroundCalibrationBRegisterArr
        {
            get
            {
                return m_BackgroundCalibrationBRegisterArr;
            }
        }

        public HADS.Manzanita.LFSRControlRegister LFSRControlRegister
        {
            get
            {
                return m_LFSRControlRegister;
            }
        }

        public HADS.Manzanita.CalibrationControllerRegister CalibrationControllerRegister
        {
            get
            {
                return m_CalibrationControllerRegister;
            }
        }

        public HADS.Manzanita.AnalogDACControlRegister AnalogDACControlRegister
        {
            get
            {
                return m_AnalogDACControlRegister;
            }
        }

        public HADS.Manzanita.FrontEndRegister FrontEndRegister
        {
            get
            {
                return m_FrontEndRegister;
            }
        }

        public HADS.Manzanita.AnalogSpare4Register AnalogSpare4Register
        {
            get
            {
                return m_AnalogSpare4Register;
            }
        }

        public HADS.Manzanita.AnalogSpare2Register AnalogSpare2Register
        {
            get
            {
                return m_AnalogSpare2Register;
            }
        }

        public HADS.Manzanita.AnalogSpare0Register AnalogSpare0Register
        {
            get
            {
                return m_AnalogSpare0Register;
            }
        }

        public HADS.Manzanita.OutputDecimateControlRegister OutputDecimateControlRegister
        {
            get
            {
                return m_OutputDecimateControlRegister;
            }
        }

        public HADS.Manzanita.RawDataModeRegister RawDataModeRegister
        {
            get
            {
                return m_RawDataModeRegister;
            }
        }

        public HADS.Manzanita.DataScrambleRegister DataScrambleRegister
        {
            get
            {
                return m_DataScrambleRegister;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// SampleRate and Bits are plain stored values with no range check.
        /// </summary>
        public double SampleRate
        {
            get
            {
                return m_SampleRate;
            }
            set
            {
                m_SampleRate = value;
            }
        }

        public int Bits
        {
            get
            {
                return m_Bits;
            }
            set
            {
                m_Bits = value;
            }
        }

        /// <summary>
        /// Fixed at s_NumDDACBits (11), the number of dither bits each slice's tap block yields in
        /// uniform mode.
        /// </summary>
        public int DDacBits
        {
            get
            {
                return s_NumDDACBits;
            }
        }

        public Boolean Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        /// <summary>
        /// Replaces the LFSR used by GenerateDitherChop; that method writes Current back after
        /// reading ahead, so each call leaves this object's state as it found it.
        /// </summary>
        public Lfsr LFSR
        {
            get
            {
                return m_lfsr;
            }
            set
            {
                m_lfsr = value;
            }
        }
        #endregion

        #region Specific Parameters
        /// <summary>
        /// The per-slice block stride s_NumDDACRawBits (21) is larger than 11 because triangle mode
        /// reads two sets of taps from the block: minus taps at offsets 0 to 9, plus taps at
        /// offsets 10 to 19, and the msb tap at offset 20.
        /// </summary>
        private const int s_NumDDACBits = 11;

        // LSB is untilized here, because requirement of external dither PDF is
        // symmetrical [-1 0 1]
        private const int s_NumDDACRawBits = 21; 
        #endregion        

        #region LogicalMeasHW
        public override void Bind(HardwareManager hardwareManager)
        {
            // Calls Bind on each latch with no null check, so an unassigned latch throws here
            // before Init can report it.
            ml_ResetN.Bind(hardwareManager);
            ml_XReset.Bind(hardwareManager);
            ml_THLeakageDisable.Bind(hardwareManager);
            ml_SXResetDisable.Bind(hardwareManager);
            ml_ChipId.Bind(hardwareManager);
            ml_V6ManzanitaChipId.Bind(hardwareManager);

            // Lookups use fixed names; 'as' yields null if a name is absent or maps to another
            // type, which Init then detects.
            m_Aif255ClockDistribution       = hardwareManager.GetHardware("Aif255ClockDistribution") as Aif255ClockDistribution;

            m_TestPoint = hardwareManager.GetHardware("ManzanitaTestPoint") as Manzanita.ManzanitaTestPoint;

            m_AnalogTimingRegister = hardwareManager.GetHardware("ManzanitaAnalogTimingRegister") as Manzanita.AnalogTimingRegister;
            m_AnalogSpare0Register = hardwareManager.GetHardware("ManzanitaAnalogSpare0Register") as Manzanita.AnalogSpare0Register;
            m_AnalogSpare2Register = hardwareManager.GetHardware("ManzanitaAnalogSpare2Register") as Manzanita.AnalogSpare2Register;
            m_AnalogSpare4Register = hardwareManager.GetHardware("ManzanitaAnalogSpare4Register") as Manzanita.AnalogSpare4Register;
            m_DistGenRegister = hardwareManager.GetHardware("ManzanitaDisturbanceGenerationRegister") as Manzanita.DisturbanceGenerationRegister;

            m_BackgroundCalibrationARegisterArr = hardwareManager.GetHardware("ManzanitaBackgroundCalibrationARegisterArr") as Manzanita.BackgroundCalibrationARegisterArr;
            m_BackgroundCalibrationBRegisterArr = hardwareManager.GetHardware("ManzanitaBackgroundCalibrationBRegisterArr") as Manzanita.BackgroundCalibrationBRegisterArr;
            m_RadixConverterControlRegisterArr = hardwareManager.GetHardware("ManzanitaRadixConverterControlRegisterArr") as Manzanita.RadixConverterControlRegisterArr;

            m_LCAndSHFControlRegisterArr        = hardwareManager.GetHardware("ManzanitaLCAndSHFControlRegisterArr") as Manzanita.LCAndSHFControlRegisterArr;

            m_FlashAdcStageCoefficientsArr = hardwareManager.GetHardware("ManzanitaFlashAdcStageCoefficientsArr") as Manzanita.FlashAdcStageCoefficientsArr;
            m_CmosPipelineCoefficientsArr = hardwareManager.GetHardware("ManzanitaCmosPipelineCoefficientsArr") as Manzanita.CmosPipelineCoefficientsArr;
            m_RadixConverterStaticCoefficientsArr = hardwareManager.GetHardware("ManzanitaRadixConverterStaticCoefficientsArr") as Manzanita.RadixConverterStaticCoefficientsArr;

            m_FrontEndRegister = hardwareManager.GetHardware("ManzanitaFrontEndRegister") as Manzanita.FrontEndRegister;

            m_LFSRControlRegister = hardwareManager.GetHardware("ManzanitaLFSRControlRegister") as HADS.Manzanita.LFSRControlRegister;
            m_AnalogDACControlRegister = hardwareManager.GetHardware("ManzanitaAnalogDACControlRegister") as HADS.Manzanita.AnalogDACControlRegister;
            m_CalibrationControllerRegister = hardwareManager.GetHardware("ManzanitaCalibrationControllerRegister") as HADS.Manzanita.CalibrationControllerRegister;
            m_OutputDecimateControlRegister = hardwareManager.GetHardware("ManzanitaOutputDecimateControlRegister") as HADS.Manzanita.OutputDecimateControlRegister;

            m_RawDataModeRegister = hardwareManager.GetHardware("ManzanitaRawDataModeRegister") as HADS.Manzanita.RawDataModeRegister;
            m_DataScrambleRegister = hardwareManager.GetHardware("ManzanitaDataScrambleRegister") as HADS.Manzanita.DataScrambleRegister;
        }

        public override void Init()
        {
            // Hardware counts as valid only when all six latches exist and are bound and every
            // register looked up in Bind is non-null; a single miss leaves m_ValidHardware false,
            // and Initialize then logs an error without touching the chip.
            if ((ml_ResetN != null) &&
                (ml_ResetN.Bound) &&
                (ml_XReset != null) &&
                (ml_XReset.Bound) &&
                (ml_THLeakageDisable != null) &&
                (ml_THLeakageDisable.Bound) &&
                (ml_SXResetDisable != null) &&
                (ml_SXResetDisable.Bound) &&
                (ml_ChipId != null) &&
                (ml_ChipId.Bound) &&
                (ml_V6ManzanitaChipId != null) &&
                (ml_V6ManzanitaChipId.Bound) &&
                (m_Aif255ClockDistribution != null) &&
                (m_TestPoint != null) &&
                (m_AnalogTimingRegister != null) &&
                (m_AnalogSpare0Register != null) &&
                (m_AnalogSpare2Register != null) &&
                (m_AnalogSpare4Register != null) &&
                (m_DistGenRegister != null) &&
                (m_FrontEndRegister != null) &&
                (m_LFSRControlRegister != null) &&
                (m_BackgroundCalibrationARegisterArr != null) &&
                (m_BackgroundCalibrationBRegisterArr != null) &&
                (m_RadixConverterControlRegisterArr != null) &&
                (m_AnalogDACControlRegister != null) &&
                (m_FlashAdcStageCoefficientsArr != null) &&
                (m_CmosPipelineCoefficientsArr != null) &&
                (m_RadixConverterStaticCoefficientsArr != null) &&
                (m_LCAndSHFControlRegisterArr != null) &&
                (m_CalibrationControllerRegister != null) &&
                (m_OutputDecimateControlRegister != null) &&
                (m_RawDataModeRegister != null) &&
                (m_DataScrambleRegister != null))
            {
                m_ValidHardware = true;
            }
        }

        /// <summary>
        /// Performs ADC device initialization
        /// </summary> 
        public void Initialize()
        {
            // Cleared first so a failed or repeated call leaves the device reported as not
            // initialized.
            m_Initialized = false;

            if (false == m_ValidHardware)
            {
                this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.Initialize() - Initialization failed. Required hardware does not exist");
            }
            else
            {
                // Reset the chip
                this.ResetN = RESETN_DEASSERTED;

                // Synchronize XsyncInterface
                SynchronizeXsyncInterface();

                //Switch back to TH amplifier
                THLeakageDisable = Enable.On;

                // initAttempt is never changed, so m_Initialized depends only on VerifyRevision
                // returning true.
                bool initAttempt = true;

                // Verify chip revision
                if (VerifyRevision())
                {
                    // Synchronize the register array with the chip. We are assuming 
                    // backup slots have been already written to the chip, because if this 
                    // is a cold powerup the test system won't have any idea
                    // of the intended setup.
                    SynchronizeRegisters();
                    // Reached only when VerifyRevision accepts the chip. An exception from the
                    // ChipId or V6ChipId latch inside VerifyRevision propagates out of Initialize
                    // and skips the error log below.
                    m_Initialized = initAttempt;
                }
            }

            // Generate an error here if appropriate
            if (m_Initialized == false)
            {
                // Logged both when the hardware check failed and when the revision was rejected,
                // in addition to the more specific error already logged.
                this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.Initialize() - Initialization failed. One or more components failed to initialize");
            }
        }

        /// <summary>
        /// Asserts ResetN by writing 0 and turns the leakage latch off; both use the retrying
        /// setters, so failures are only logged. m_Initialized is left unchanged.
        /// </summary>
        public void SafeState()
        {
            // Put ADC into low power mode
            this.ResetN = RESETN_ASSERTED;
            THLeakageDisable = Enable.Off;
        }

        /// <summary>
        /// Freeze/unfreeze clock divider state machine
        /// </summary>
        public void FreezeClockDividerStateMachine(Boolean freeze)
        {
            // Writes the Assert field with Enable rather than the byte Value that GlitchFreeMode
            // uses; GlitchFilterEn is not touched and no synchronization follows.
            if (freeze == true)
                m_AnalogSpare4Register.FreezeDivider.Assert = Enable.On;
            else
                m_AnalogSpare4Register.FreezeDivider.Assert = Enable.Off;
        }

        public void SynchronizeXsyncInterface()
        {
            // The phase sync signal is switched on and then off, XReset is held asserted for a
            // Tarry(0.100) pause and released, and phase sync is switched back on, so it is left
            // enabled on return. Requires Bind to have found the clock distribution.
            m_Aif255ClockDistribution.EnablePhaseSyncSignal(true);
             m_Aif255ClockDistribution.EnablePhaseSyncSignal(false);

            this.XReset = XRESET_ASSERTED;
            SystemTimer.Tarry(0.100);

            this.XReset = XRESET_DEASSERTED;
             m_Aif255ClockDistribution.EnablePhaseSyncSignal(true);
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// Assert sync in registers
        /// </summary>
        public virtual void SynchronizeRegisters()
        {
            // Only these six groups are pushed; other registers exposed by this class, such as the
            // analog spare, front end and LFSR control registers, are not synchronized here.
            m_DistGenRegister.Synchronize();
            m_FlashAdcStageCoefficientsArr.Synchronize();
            m_CmosPipelineCoefficientsArr.Synchronize();
            m_RadixConverterStaticCoefficientsArr.Synchronize();
            m_LCAndSHFControlRegisterArr.Synchronize();
            m_CalibrationControllerRegister.Synchronize();
        }

        /// <summary>
        /// Check the revision of the chip
        /// </summary>
        /// <returns>true if revision is expected else false</returns>
        private bool VerifyRevision()
        {
            bool initAttempt = true;
            // Reading ChipId throws if the latch query fails, so an exception here escapes
            // VerifyRevision and Initialize.
            ManzanitaRevision chipRevision = this.ChipId;

            // Only RevisionA and RevisionB pass the first test; for example, a chip reporting
            // RevisionB while ExpectedRevision is RevisionA fails the second test, which logs both
            // names.
            if ((chipRevision != ManzanitaRevision.RevisionA) && (chipRevision != ManzanitaRevision.RevisionB))
            {
                this.insertError(ReportEnumType.ERROR, "ManzanitaAdc.Initialize() - Initialization failed. Manzanita version not supported.");
                initAttempt = false;
            }
            else if (chipRevision != m_ExpectedRevision)
            {
                this.insertError(ReportEnumType.ERROR, String.Format("ManzanitaAdc.Initialize() - Initialization failed. {0} Manzanita version detected, but expected {1}. Ensure AIF255 assembly hardware ID is correct", chipRevision.ToString(), m_ExpectedRevision.ToString()));
                initAttempt = false;
            }
            else
            {
                // Copies the accepted revision into the V6 chip ID latch; a failed write throws
                // ManzanitaAdcException.
                this.V6ChipId = chipRevision;
            }
            return (initAttempt);
        }

        /// <summary>
        /// Two independent pn sequences generated by LFSR.  dither was always 25-bit random number, 
        /// chop is a random sign bit.  Sequences were calculated by parity (XOR) even
        /// bits from dither and chop LFSR selected by dither and chop masks.
        /// For each slice (4 in Manzanita) there can be two modes triangle or uniform noise PDF.
        /// for triangle PDF 4 list of tabnles are generated:
        /// 1. -1 taps for lsb,
        /// 2  -1 taps - (msb-1)
        /// 3. +1 taps msb, 
        /// 4. +1 taps - (msb-1)
        /// After this step dither is basically IQ complementry sequence with triangle PDF,
        /// when lsb was subtracted form every msb these numbers are added to dither.
        /// and only one msb parity calcluated and takendirectly into msb dither.
        /// In process random shaping with positive dither is achieved.
        /// </summary>
        /// <param name="trianglePDF">signals if triangle or uniform noise PDF will be used</param>
        /// <param name="slice">"Dither and chop values  for current ADC slice.
        /// returns: dither - (0 to 4095) 12 bits signed dither source.
        /// chop - (0 to 1) 1 bit unsigned chop value"</param>
        /// <param name="dither">"Dither and chop values  for current ADC slice.
        /// returns: dither - (0 to 4095) 12 bits signed dither source."</param>
        /// <param name="chop">"Dither and chop values  for current ADC slice.
        /// chop - (0 to 1) 1 bit unsigned chop value</param>
        public void GenerateDitherChop(bool trianglePDF, int slice, out int dither, out int chop)
        {
            // The LFSR is read ahead to build rawbits, so its state is saved first and written
            // back afterwards.
            int startState = m_lfsr.Current;

            int rawbits = 0;

            // Shifts in m_lfsr.Length bits, the first one ending up most significant; only the
            // last 32 bits fit in the int, so longer registers lose their earliest bits.
            for (int i = 0; i < m_lfsr.Length; i++)
            {
                rawbits <<= 1;
                if (m_lfsr.NextBit()) rawbits |= 1;
            }

            // Because the state is restored, repeated calls with the same LFSR state and slice
            // return the same dither and chop; this method never advances the sequence.
            m_lfsr.Current = startState; //restore LFSR original state

            // Bit 0 is fixed at 1 and every generated bit lands at position 1 or above, so the
            // value before the offset is always odd.
            dither = 1;

            int i1 = 1;
            // Start of this slice's tap block, e.g. slice 2 starts at index 42; slice must stay
            // within 0 to 7 for both tap tables.
            int dptap = slice * s_NumDDACRawBits;// This will mult by 21 bits(s_NumDDACRawBits) per slice

            if (trianglePDF)
            {
                int minusTaps = 0;
                int plusTaps = 0;
                // Nine passes for bits 1 to 9: minus taps use offsets 0 to 8 inverted, plus taps
                // use offsets 10 to 18. After the loop dptap is the block start plus 9 and i1 is
                // 10.
                for (; i1 < 10; i1++)
                {
                    minusTaps += (1 - XorReduce(rawbits & s_DDACMasterXorTaps[dptap])) << i1;
                    plusTaps += (XorReduce(rawbits & s_DDACMasterXorTaps[dptap + s_NumDDACBits - 1])) << i1;
                    dptap++;
                }
                // Bit 10 takes offset 9 un-inverted for the minus term and offset 19 inverted for
                // the plus term, the reverse of the loop's inversion. E.g. if every tap folds to
                // 0, minusTaps is 1022 and plusTaps is 1024.
                minusTaps += (XorReduce(rawbits & s_DDACMasterXorTaps[dptap])) << i1;
                plusTaps += (1 - XorReduce(rawbits & s_DDACMasterXorTaps[dptap + s_NumDDACBits - 1])) << i1;
                // The msb tap from offset 20 is added at bit 1, not at the top. With every tap
                // folding to 0, dither becomes 1 + 1022 + 1024 + 0 = 2047 before the offset.
                int msbTap = (XorReduce(rawbits & s_DDACMasterXorTaps[dptap + s_NumDDACBits])) << 1;
                dither += minusTaps + plusTaps + msbTap;
            }
            else
            {
                // Uniform mode: ten inverted taps from offsets 0 to 9 set bits 1 to 10, then
                // offset 10 sets bit 11 un-inverted.
                for (; i1 < s_NumDDACBits; i1++)
                {
                    dither += (1 - XorReduce(rawbits & s_DDACMasterXorTaps[dptap])) << i1;
                    dptap++;
                }
                // All taps 0 gives 1 + 2046 + 0 = 2047; all taps 1 gives 1 + 0 + 2048 = 2049; the
                // maximum is 1 + 2046 + 2048 = 4095.
                dither += (XorReduce(rawbits & s_DDACMasterXorTaps[dptap])) << i1;
            }

            // Centers the value: the uniform cases above become -1, 1 and 2047, and the full
            // uniform range is odd values from -2047 to 2047.
            dither -= 2048; //subtract 2048, as it was a test PDF +.

            // Chop is a single bit, 0 or 1, from this slice's chop mask folded by XorReduce.
            chop = XorReduce(rawbits & s_ChopMasterXorTaps[slice]);
        }

        private int XorReduce(int arg)
        {
            // The three XOR shifts fold all eight nibbles of arg into the low nibble, e.g. 0x12
            // gives 1 XOR 2 = 3; that nibble (0 to 15) then selects one bit of Zero as the 0 or 1
            // result.
            int Zero = 27030;

            arg ^= arg >> 16;
            arg ^= arg >> 8;
            arg ^= arg >> 4;
            arg &= 0xf;
            return (Zero >> arg) & 1;
        }
        #endregion
    }
}
