/*
 * Drives a calibration source and tracking-generator board through hardware latches. Bind attaches
 * every latch and switch and subscribes to the bus controller's SRQn interrupt, and Init must run
 * after it to put the board into a known state. Setting OutputFrequency picks doubler or
 * fundamental mode and a divider, derives the VCO frequency and charge-pump setting, packs PLL
 * words through GetPllRegisterData and GetPFDFrequency, and writes them to the R0–R4 divider
 * latches. CALSourceRFOn and TrackingGeneratorRFOn are mutually exclusive paths that switch the
 * signal routing and re-send the cached frequency and DAC level. Interrupt handling arms either
 * the PLL lock or the unlock SRQ and swaps between them on each event, and CALSourceInformation
 * holds the snapshot used by SaveCurrentState and RecallCurrentState.
 */
using System;
using System.Collections;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Every setter writes through to a latch and also keeps a cached copy, and every getter except
    /// VTuneVoltage, the status reads and the Eeprom-backed properties returns the cache instead of
    /// reading hardware. Bind must run before any setter, because the latches and switches are only
    /// usable once bound or fetched.
    /// </summary>
    public class CALSourceRev1 : SweptLogicalMeasHW
    {
        /// <summary>
        /// Init writes 0 here before it touches anything else.
        /// </summary>
        public ManagedLatch SafeStateLatch;
        /// <summary>
        /// The five Eeprom latches back the calibration properties, and each read or write uses the
        /// latch's NumberOfBytes as its buffer size.
        /// </summary>
        public ManagedEepromLatch CSPAACalDataLengthLatch;
        public ManagedEepromLatch CSPAACalDataCheckSumLatch;
        public ManagedEepromLatch CSFlashWriteDataFlagLatch;
        public ManagedEepromLatch CSCalibratorLevel50MHzLatch;
        public ManagedEepromLatch CSPAACalDataLatch;
        /// <summary>
        /// The interrupt status, enable and clear latches all take the bit layout defined in
        /// CALSourceInterrupts.
        /// </summary>
        public ManagedLatch InterruptsStatusLatch;
        public ManagedLatch SRQ_StatusLatch;
        public ManagedLatch InterruptsEnableLatch;
        public ManagedLatch SRQ_EnableLatch;
        public ManagedLatch PLLUnlock_EnableLatch;
        public ManagedLatch PLLLock_EnableLatch;
        public ManagedLatch InterruptsClearLatch;
        public ManagedLatch Status1Latch;
        public ManagedLatch Status2Latch;
        /// <summary>
        /// VTuneVoltage reads this latch and scales the raw count to volts.
        /// </summary>
        public ManagedLatch PLLADCLatch;
        public ManagedLatch AttenuatorValueLatch;
        /// <summary>
        /// The DividerMode setter writes the divider enum here, cast to a byte.
        /// </summary>
        public ManagedLatch SuperFreqLatch;
        /// <summary>
        /// Init writes 0 to this latch, and no other member shown here writes it.
        /// </summary>
        public ManagedLatch SuperFreqPDNLatch;
        /// <summary>
        /// The R0–R4 setters write PLL words into these five latches, in the order that
        /// OutputFrequency sets them.
        /// </summary>
        public ManagedLatch PLLDivider0Latch;
        public ManagedLatch PLLDivider1Latch;
        public ManagedLatch PLLDivider2Latch;
        public ManagedLatch PLLDivider3Latch;
        public ManagedLatch PLLDivider4Latch;

        public BasicMux m_SWPMuxLatch;
        public Dac16Bit m_CALSourceDACLatch;
        /// <summary>
        /// Bind fetches each of these by name with "as", so a field is null when the lookup fails
        /// or returns another type. Init and the RF-on setters dereference them without checking.
        /// </summary>
        public BasicSwitch m_TC291VDDCalLoopSwitchLatch;
        public BasicSwitch m_TC283VDDSwitchLatch;
        public BasicSwitch m_TC285PowerSwitchLatch;
        public BasicSwitch m_TC285ModeSwitchLatch;
        public BasicSwitch m_TC284CurrentSourceSwitchLatch;
        public BasicSwitch m_TC284VEESwitchLatch;
        public BasicSwitch m_TC291VDDTgLoopSwitchLatch;
        public BasicSwitch m_TC281DisableOut2Latch;
        public BasicSwitch m_TC281DisableOut1Latch;
        public BasicSwitch m_TC281DisableInLatch;

        /// <summary>
        /// This field holds the bus controller for this board's Suffix. When it is non-null, Bind
        /// hooks StatusInterrupt to its SRQnInterrupt event.
        /// </summary>
        private ILBControl m_BusCtrl = null;
        /// <summary>
        /// This mask holds the PLL interrupt bits that are currently armed, with the SRQEnable bit
        /// stripped. StatusInterrupt ignores events while the mask is zero.
        /// </summary>
        private ushort m_SRQnMask = 0;
        /// <summary>
        /// This field keeps the delegate that Bind subscribed, so the same handler instance is
        /// available later.
        /// </summary>
        private EventHandler m_EventHandler = null;
        /// <summary>
        /// This field holds the clamped DAC level. Turning RF off writes 0 to the DAC latch but
        /// leaves this value alone, so turning RF on again restores the level.
        /// </summary>
        private int m_DACValue = 0;
        private bool m_CALSourceRFOn = false;
        private bool m_TrackingGeneratorRFOn = false;
        /// <summary>
        /// This field stays true after RF is switched off, even though the mode switch is opened at
        /// that point.
        /// </summary>
        private bool m_DoublerMode = false;
        /// <summary>
        /// OutputFrequency writes this field directly, so the VCOFrequency setter and its latch
        /// writes are bypassed on that path.
        /// </summary>
        private double m_VCOFrequency = 0;
        private double m_OutputFrequency = 0;
        private uint m_R0 = 0;
        private uint m_R1 = 0;
        private uint m_R2 = 0;
        private uint m_R3 = 0;
        private uint m_R4 = 0;
        /// <summary>
        /// This object is the snapshot buffer that SaveCurrentState fills and RecallCurrentState
        /// replays.
        /// </summary>
        private CALSourceInformation m_CALSourceInformation = null;
        private CALSourceEnums.DividerModeEnum m_DividerMode;
        private CALSourceEnums.AttenuatorEnum m_AttenuatorValue;
        /// <summary>
        /// Only OutputFrequency sets this field, and it is exposed read-only through
        /// CurrentSettingICP.
        /// </summary>
        private CALSourceEnums.CurrentSettingEnum m_CurrentSettingICP;

        /// <summary>
        /// Both RF flags start false, so the first assignment of true to either flag runs its full
        /// switch-on sequence. No latch is touched here, because nothing is bound yet.
        /// </summary>
        public CALSourceRev1()
        {
            m_CALSourceRFOn = false;
            m_TrackingGeneratorRFOn = false;
            m_CALSourceInformation = new CALSourceInformation();
        }

        /// <summary>
        /// R0 to R4 share one pattern: the setter caches the word and then writes it to the
        /// matching PLL divider latch, and the getter returns only the cache.
        /// </summary>
        public uint R0
        {
            get
            {
                return m_R0;
            }
            set
            {
                m_R0 = value;
                PLLDivider0Latch.Set(value);
            }
        }

        public uint R1
        {
            get
            {
                return m_R1;
            }
            set
            {
                m_R1 = value;
                PLLDivider1Latch.Set(value);
            }
        }

        public uint R2
        {
            get
            {
                return m_R2;
            }
            set
            {
                m_R2 = value;
                PLLDivider2Latch.Set(value);
            }
        }

        public uint R3
        {
            get
            {
                return m_R3;
            }
            set
            {
                m_R3 = value;
                PLLDivider3Latch.Set(value);
            }
        }

        public uint R4
        {
            get
            {
                return m_R4;
            }
            set
            {
                m_R4 = value;
                PLLDivider4Latch.Set(value);
            }
        }

        /// <summary>
        /// Turning this flag on forces the tracking generator off, because the two RF paths share
        /// the TC281 and TC285 switches.
        /// </summary>
        public bool CALSourceRFOn
        {
            get
            {
                return m_CALSourceRFOn;
            }
            set
            {
                // Assigning the current value does nothing, so no switches are re-sent.
                // RecallCurrentState therefore forces the flag to false first.
                if (m_CALSourceRFOn != value)
                {
                    m_CALSourceRFOn = value;
                    if (m_CALSourceRFOn == true)
                    {
                        // Only the switches owned by the tracking generator are opened here. The
                        // shared switches are set just below.
                        if (m_TrackingGeneratorRFOn == true)
                        {
                            m_TrackingGeneratorRFOn = false;
                            m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            // The attenuator latch is written with 0, but m_AttenuatorValue keeps
                            // its value, so the tracking generator can reapply it later.
                            AttenuatorValueLatch.Set((byte)0);
                        }
                        m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        // These self-assignments re-run both setters, so the cached frequency, PLL
                        // words and DAC level are sent to hardware again after the switches
                        // change.
                        OutputFrequency = OutputFrequency;
                        DACValue = DACValue;
                    }
                    else
                    {
                        m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        // The mode switch is opened only when doubler mode was active.
                        // m_DoublerMode stays true, so the next OutputFrequency or DoublerMode
                        // write closes the switch again.
                        if (m_DoublerMode == true)
                            m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        // The DAC latch is zeroed directly, leaving m_DACValue intact for the next
                        // switch-on.
                        m_CALSourceDACLatch.CurrentDacValue = 0;
                    }
                }
            }
        }

        /// <summary>
        /// This flag mirrors CALSourceRFOn and uses its own VDD switches. It also owns the
        /// attenuator, which is reapplied on switch-on and zeroed on switch-off.
        /// </summary>
        public bool TrackingGeneratorRFOn
        {
            get
            {
                return m_TrackingGeneratorRFOn;
            }
            set
            {
                if (m_TrackingGeneratorRFOn != value)
                {
                    m_TrackingGeneratorRFOn = value;
                    if (m_TrackingGeneratorRFOn == true)
                    {
                        if (m_CALSourceRFOn == true) // If CALSource: on, turn off
                        {
                            // Only the three switches owned by the calibration source are opened
                            // here. The shared TC281 and TC285 switches are set just below for
                            // tracking-generator use.
                            m_CALSourceRFOn = false;
                            m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                        m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        OutputFrequency = OutputFrequency;
                        DACValue = DACValue;
                        // The self-assignment re-sends the cached attenuator value, which the
                        // latch may hold as 0 from a calibration-source switch-on or an earlier
                        // switch-off.
                        AttenuatorValue = AttenuatorValue;
                    }
                    else
                    {
                        m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        if (m_DoublerMode == true)
                            m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;

                        // The DAC and attenuator latches are zeroed directly, so the cached values
                        // survive for the next switch-on.
                        m_CALSourceDACLatch.CurrentDacValue = 0;
                        AttenuatorValueLatch.Set((byte)0);
                    }
                }
            }
        }

        public int DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                // Values above 65535 are clamped, so 70000 is stored and written as 65535. Values
                // of 65535 or less, negatives included, pass through unchanged.
                if (value > 65535)
                {
                    value = 65535;
                }
                m_DACValue = value;
                m_CALSourceDACLatch.CurrentDacValue = m_DACValue;
            }
        }

        public double VCOFrequency
        {
            get
            {
                return m_VCOFrequency;
            }
            set
            {
                uint N, F, F0, F1;
                double VRef = 100000000;
                const uint MODULUS = 33554432;
                double PFdFrequency;

                // The unscaled frequency is cached, but the PLL math below works on one quarter of
                // it.
                m_VCOFrequency = value;
                value = value / 4.0;
                // The PFD frequency comes from the cached R2 word, so it reflects whatever R2 was
                // last written by OutputFrequency.
                PFdFrequency = GetPFDFrequency(VRef);
                // N is the integer part of the divide ratio, and F is the fraction scaled by 2^25
                // (33554432). For example, 10.1 GHz / 4 = 2.525 GHz, and at a 100 MHz PFD the
                // ratio is 25.25, giving N = 25 and F = 8388608 (0x800000).
                N = (uint)(value / PFdFrequency);
                F = (uint)((double)MODULUS * ((value / PFdFrequency) - (double)N));
                // F0 keeps the low 13 bits of the 25-bit fraction, and F1 keeps bits 13–24.
                F0 = F & 0x1FFF;
                F1 = F & 0x1FFE000;
                // This packing gives the same R0 and R1 as GetPllRegisterData followed by the
                // 3-bit right shift in OutputFrequency. For the example above, R0 is 0x06019400.
                // R2 to R4 are not rewritten here.
                R1 = F0 << 12;
                R0 = 0x06000000u | ((F1 >> 13) | (N << 12));
            }
        }

        public double OutputFrequency
        {
            get
            {
                return m_OutputFrequency;
            }
            set
            {
                CALSourceEnums.DividerModeEnum eSuperFreqMode;
                CALSourceEnums.CurrentSettingEnum eCurrentSetting;
                PllRegister pllRegister = null;
                bool bIsDoublerMode;

                m_OutputFrequency = value;

                // The doubler band runs from 20 to 26.5 GHz, both ends inclusive. In this band the
                // VCO runs at half the output, so 24 GHz gives a 12 GHz VCO.
                if (value >= 20.0E+9 && value <= 26.5E+9) // doubler
                {
                    bIsDoublerMode = true;
                    m_VCOFrequency = value / 2.0;
                }
                else
                {
                    bIsDoublerMode = false;  // fundamental
                    eSuperFreqMode = GetDividerMode(value);
                    // The divider enum's numeric value is used as a power-of-two exponent to scale
                    // the output frequency up to the VCO frequency.
                    m_VCOFrequency = value * Math.Pow(2, (int)eSuperFreqMode);
                }

                // The charge-pump setting is chosen from the VCO frequency, not the output
                // frequency. A 12 GHz VCO gives ICP_1pt25mA.
                eCurrentSetting = GetCurrentSetting(m_VCOFrequency);
                m_CurrentSettingICP = eCurrentSetting;
                // This call builds fresh default words with N, the fraction and Icp ORed in. It
                // reads the cached R2 for the PFD before the new R2 is written below.
                pllRegister = GetPllRegisterData((uint)eCurrentSetting, m_VCOFrequency);

                // The right shift by 3 drops each word's low three bits, which hold 0 to 4 in the
                // PllRegister defaults. The words are then written R4 first and R0 last.
                R4 = pllRegister.R4 >> 3;
                R3 = pllRegister.R3 >> 3;
                R2 = pllRegister.R2 >> 3;
                R1 = pllRegister.R1 >> 3;
                R0 = pllRegister.R0 >> 3;

                // The divider is computed from the output frequency even in doubler mode. For
                // 20–26.5 GHz it is Divide_1, as in the 24 GHz example.
                DividerMode = GetDividerMode(value);
                // DoublerMode closes the TC285 mode switch for the doubler band and opens it
                // otherwise.
                DoublerMode = bIsDoublerMode;
            }
        }

        public bool DoublerMode
        {
            get
            {
                return m_DoublerMode;
            }
            set
            {
                m_DoublerMode = value;
                if (value == true)
                {
                    m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
                else
                {
                    m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        public CALSourceEnums.DividerModeEnum DividerMode
        {
            get
            {
                return m_DividerMode;
            }
            set
            {
                m_DividerMode = value;
                // The enum's numeric value goes straight to the latch as a byte.
                SuperFreqLatch.Set((byte)value);
            }
        }

        public CALSourceEnums.AttenuatorEnum AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
                // The enum's numeric value is written as a byte. The RF-on setters may zero the
                // latch without touching this cache.
                AttenuatorValueLatch.Set((byte)value);
            }
        }

        public CALSourceEnums.CurrentSettingEnum CurrentSettingICP
        {
            get
            {
                return m_CurrentSettingICP;
            }
        }

        /// <summary>
        /// This value is read from hardware on every access and is not cached.
        /// </summary>
        public double VTuneVoltage
        {
            get
            {
                double VTuneFS = 36.3;
                double ADCVoltage = 0;
                ushort rawData = 0;

                PLLADCLatch.Get(ref rawData);
                // A 12-bit count is scaled to a 36.3 V full scale, so a raw count of 2048 gives
                // 0.5 × 36.3 = 18.15 V.
                ADCVoltage = (double)rawData / 4096.0;
                ADCVoltage = VTuneFS * ADCVoltage;
                return ADCVoltage;
            }
        }

        protected ushort InterruptEnableMask
        {
            get
            {
                return m_SRQnMask;
            }
            set
            {
                // SRQn is disabled while the enable latches change and is re-enabled at the end in
                // every case.
                SRQ_EnableLatch.Set((ushort)0); // SRQn Interrupt: off
                // The SRQEnable bit is stripped from the mask and only the PLL bits are kept. This
                // assignment replaces the whole mask rather than merging into it.
                m_SRQnMask = (ushort)(value & (~CALSourceInterrupts.SRQEnable));
                // Both pending PLL flags are cleared before arming, so a stale flag cannot fire as
                // soon as SRQ is enabled again.
                InterruptClear = CALSourceInterrupts.PLLStatus;

                if (m_SRQnMask != 0)
                {
                    // Only one of lock or unlock is armed at a time. If both bits are requested,
                    // the unlock branch runs second and wins. A zero mask leaves both enable
                    // latches unchanged.
                    if ((m_SRQnMask & CALSourceInterrupts.PLLLock) != 0)
                    {
                        PLLLock_EnableLatch.Set(1u);
                        PLLUnlock_EnableLatch.Set(0u);
                    }
                    if ((m_SRQnMask & CALSourceInterrupts.PLLUnlock) != 0)
                    {
                        PLLLock_EnableLatch.Set(0u);
                        PLLUnlock_EnableLatch.Set(1u);
                    }
                }
                SRQ_EnableLatch.Set((ushort)1); // SRQn Interrupt: on
            }
        }

        /// <summary>
        /// A non-zero read means SRQn is asserted. StatusInterrupt uses this read to ignore
        /// spurious pulses.
        /// </summary>
        protected ushort SRQStatus
        {
            get
            {
                ushort retStatus = 0;
                SRQ_StatusLatch.Get(ref retStatus);
                return retStatus;
            }
        }

        protected ushort InterruptRegister
        {
            get
            {
                ushort retStatus = 0;
                InterruptsStatusLatch.Get(ref retStatus);
                return retStatus;
            }
        }

        protected ushort InterruptClear
        {
            set
            {
                // The SRQEnable bit is never written to the clear latch.
                value &= unchecked((ushort)(~CALSourceInterrupts.SRQEnable));

                // A zero request, including a request for SRQEnable alone (1 becomes 0 after
                // masking), clears every PLL flag currently pending in the status register.
                // Nothing is written if no flag is pending.
                if (value == 0)
                {
                    value = (ushort)(InterruptRegister & (~CALSourceInterrupts.SRQEnable));
                    if (value != 0)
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

        /// <summary>
        /// A latch that reads back as all 0xFF counts as unset and reports length 0.
        /// BitConverter.ToInt32 needs at least four bytes from the latch.
        /// </summary>
        public int PAACalDataLength
        {
            get
            {
                byte[] data = new byte[CSPAACalDataLengthLatch.NumberOfBytes];
                CSPAACalDataLengthLatch.Get(data.Length, data);
                bool dataResult = CheckData(data);
                if (dataResult)
                {
                    int dataLength = BitConverter.ToInt32(data, 0);
                    return dataLength;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // A length larger than the data latch is ignored silently, and the stored length
                // stays as it was.
                if (value <= CSPAACalDataLatch.NumberOfBytes)
                {
                    byte[] data = BitConverter.GetBytes(value);
                    CSPAACalDataLengthLatch.Set(CSPAACalDataLengthLatch.NumberOfBytes, data);
                }
            }
        }

        public byte[] PAACalData
        {
            get
            {
                // Each reference to PAACalDataLength reads the length latch again. When the length
                // is 0, the whole data latch is returned.
                if (PAACalDataLength != 0)
                {
                    byte[] data = new byte[PAACalDataLength];
                    CSPAACalDataLatch.Get(data.Length, data);
                    return data;
                }
                else
                {
                    byte[] data = new byte[CSPAACalDataLatch.NumberOfBytes];
                    CSPAACalDataLatch.Get(data.Length, data);
                    return data;
                }
            }
            set
            {
                // The write count comes from the stored length, so PAACalDataLength must be set
                // before the data.
                CSPAACalDataLatch.Set((int)PAACalDataLength, value);
            }
        }

        public byte[] CALSourceCalibratorLevel50MHz
        {
            get
            {
                byte[] data = new byte[CSCalibratorLevel50MHzLatch.NumberOfBytes];
                CSCalibratorLevel50MHzLatch.Get(data.Length, data);
                return data;
            }
            set
            {
                // The calibrator level is stored and returned as raw bytes, sized by the latch,
                // with no check for blank contents.
                CSCalibratorLevel50MHzLatch.Set(CSCalibratorLevel50MHzLatch.NumberOfBytes, value);
            }
        }

        public string PAACheckSum
        {
            get
            {
                byte[] data = new byte[CSPAACalDataCheckSumLatch.NumberOfBytes];
                CSPAACalDataCheckSumLatch.Get(data.Length, data);
                // A blank latch, read back as all 0xFF, gives an empty string. Otherwise the whole
                // buffer is decoded with the system default encoding.
                bool dataResult = CheckData(data);
                if (dataResult)
                {
                    string checkSum = System.Text.Encoding.Default.GetString(data);
                    return checkSum;
                }
                else
                {
                    string checkSum = "";
                    return checkSum;
                }
            }
            set
            {
                byte[] data = System.Text.Encoding.Default.GetBytes(value);
                CSPAACalDataCheckSumLatch.Set(CSPAACalDataCheckSumLatch.NumberOfBytes, data);
            }
        }

        public string CALSourceHeader
        {
            get
            {
                string hardwareIdString = "";
                string retVal = "";
                // This scans every Eeprom header and takes the first whose hardware ID starts with
                // "0149". It returns an empty string when none matches.
                ArrayList headerList = HardwareManagerWrapper.GetEepromHeaders();
                for (int i = 0; i < headerList.Count; i++)
                {
                    ManagedEepromHeader tmpHeader = (ManagedEepromHeader)headerList[i];
                    hardwareIdString = tmpHeader.HardwareIdString;
                    if (hardwareIdString.StartsWith("0149"))  // CALSource board header
                    {
                        retVal = tmpHeader.HeaderString;
                        break;
                    }
                }
                return retVal;
            }
        }

        public bool FlashWriteDataFlag
        {
            get
            {
                byte[] data = new byte[CSFlashWriteDataFlagLatch.NumberOfBytes];
                CSFlashWriteDataFlagLatch.Get(data.Length, data);
                string retString = System.Text.Encoding.Default.GetString(data);
                // The result is true only when the entire decoded buffer equals "OK".
                if (retString.Equals("OK"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value == true)
                {
                    // Exactly two bytes are written, either "OK" or "NO".
                    byte[] data = System.Text.Encoding.Default.GetBytes("OK");
                    CSFlashWriteDataFlagLatch.Set(data.Length, data);
                }
                else
                {
                    byte[] data = System.Text.Encoding.Default.GetBytes("NO");
                    CSFlashWriteDataFlagLatch.Set(data.Length, data);
                }
            }
        }

        /// <summary>
        /// Bind must run once before Init or any setter. It binds the managed latches, looks up the
        /// switches and the DAC by name, and attaches the interrupt handler.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            SafeStateLatch.Bind(hwMgr);
            CSPAACalDataLengthLatch.Bind(hwMgr);
            CSPAACalDataCheckSumLatch.Bind(hwMgr);
            CSFlashWriteDataFlagLatch.Bind(hwMgr);
            CSCalibratorLevel50MHzLatch.Bind(hwMgr);
            CSPAACalDataLatch.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            PLLUnlock_EnableLatch.Bind(hwMgr);
            PLLLock_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);
            Status1Latch.Bind(hwMgr);
            Status2Latch.Bind(hwMgr);
            PLLADCLatch.Bind(hwMgr);
            AttenuatorValueLatch.Bind(hwMgr);
            SuperFreqLatch.Bind(hwMgr);
            SuperFreqPDNLatch.Bind(hwMgr);
            PLLDivider0Latch.Bind(hwMgr);
            PLLDivider1Latch.Bind(hwMgr);
            PLLDivider2Latch.Bind(hwMgr);
            PLLDivider3Latch.Bind(hwMgr);
            PLLDivider4Latch.Bind(hwMgr);
            m_SWPMuxLatch = hwMgr.GetHardware("SWPMuxLatch") as BasicMux;
            m_CALSourceDACLatch = hwMgr.GetHardware("CALSourceDACLatch") as Dac16Bit;
            m_TC283VDDSwitchLatch = hwMgr.GetHardware("TC283VDDSwitchLatch") as BasicSwitch;
            m_TC281DisableInLatch = hwMgr.GetHardware("TC281DisableInLatch") as BasicSwitch;
            m_TC284VEESwitchLatch = hwMgr.GetHardware("TC284VEESwitchLatch") as BasicSwitch;
            m_TC285ModeSwitchLatch = hwMgr.GetHardware("TC285ModeSwitchLatch") as BasicSwitch;
            m_TC285PowerSwitchLatch = hwMgr.GetHardware("TC285PowerSwitchLatch") as BasicSwitch;
            m_TC281DisableOut2Latch = hwMgr.GetHardware("TC281DisableOut2Latch") as BasicSwitch;
            m_TC281DisableOut1Latch = hwMgr.GetHardware("TC281DisableOut1Latch") as BasicSwitch;
            m_TC291VDDTgLoopSwitchLatch = hwMgr.GetHardware("TC291VDDTgLoopSwitchLatch") as BasicSwitch;
            m_TC291VDDCalLoopSwitchLatch = hwMgr.GetHardware("TC291VDDCalLoopSwitchLatch") as BasicSwitch;
            m_TC284CurrentSourceSwitchLatch = hwMgr.GetHardware("TC284CurrentSourceSwitchLatch") as BasicSwitch;

            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                // The handler is stored in m_EventHandler and subscribed in the same expression.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(this.StatusInterrupt);
            }
        }

        /// <summary>
        /// Init leaves both RF paths off: the DAC is at 0, the disable switches are closed and the
        /// power switch is closed. The frequency is 4 GHz, the attenuator is at 35 dB, and the PLL
        /// interrupt is armed.
        /// </summary>
        public override void Init()
        {
            SafeStateLatch.Set((byte)0);
            // Interrupt arming runs before the frequency is set, so the lock or unlock arming
            // follows the PLL state present before Init retunes it.
            SetupInterruptRegister();
            m_TC284VEESwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_TC284CurrentSourceSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_TC291VDDCalLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_TC283VDDSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_TC291VDDTgLoopSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_TC281DisableInLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_TC281DisableOut1Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_TC281DisableOut2Latch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            // 4 GHz is outside the doubler band, so this also sets DoublerMode to false, and
            // Divide_4 is chosen.
            OutputFrequency = 4.0E9;
            DACValue = 0;
            AttenuatorValue = CALSourceEnums.AttenuatorEnum.Attenuator35dB;
            m_TC285ModeSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
            m_TC285PowerSwitchLatch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            SuperFreqPDNLatch.Set((byte)0);
        }

        /// <summary>
        /// After pending flags are cleared, the current PLL status decides what to arm. If unlock
        /// is flagged, lock is armed, and if lock is flagged, unlock is armed, so the next
        /// interrupt reports a change of state.
        /// </summary>
        public virtual void SetupInterruptRegister()
        {
            ushort status = 0;
            ushort newMask = 0;
            InterruptClear = CALSourceInterrupts.PLLStatus;
            status = InterruptRegister;
            if ((status & CALSourceInterrupts.PLLUnlock) != 0)
            {
                newMask = (ushort)(newMask | CALSourceInterrupts.PLLLock);
            }
            if ((status & CALSourceInterrupts.PLLLock) != 0)
            {
                newMask = (ushort)(newMask | CALSourceInterrupts.PLLUnlock);
            }
            // The new bits are ORed into the existing mask, but the InterruptEnableMask setter
            // still arms only one enable latch.
            InterruptEnableMask = (ushort)(InterruptEnableMask | newMask);
        }

        /// <summary>
        /// This handler runs on SRQn events from the bus controller. Each lock event is cleared and
        /// re-arms for unlock, and each unlock event re-arms for lock, so the interrupt alternates
        /// with PLL state.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            if (m_SRQnMask != 0)
            {
                if (SRQStatus != 0) // Testing whether SRQn is LOW; this stops an infinite loop of SRQn pulses.
                {
                    ushort status = InterruptRegister;
                    // Work is done only when the status register reports SRQEnable set.
                    if ((status & CALSourceInterrupts.SRQEnable) != 0)
                    {
                        SRQ_EnableLatch.Set((ushort)0);

                        // Flags that are not in the armed mask are ignored.
                        status = (ushort)(status & m_SRQnMask);
                        if ((status & CALSourceInterrupts.PLLLock) != 0)
                        {
                            InterruptClear = CALSourceInterrupts.PLLLock;
                            InterruptEnableMask = CALSourceInterrupts.PLLUnlock;
                        }
                        // If both flags are set, this branch runs last, so lock is left armed.
                        if ((status & CALSourceInterrupts.PLLUnlock) != 0)
                        {
                            InterruptClear = CALSourceInterrupts.PLLUnlock;
                            InterruptEnableMask = CALSourceInterrupts.PLLLock;
                        }
                        // The InterruptEnableMask setter has already re-enabled SRQ, so this write
                        // repeats that enable.
                        SRQ_EnableLatch.Set((ushort)1);
                    }
                }
            }
        }

        /// <summary>
        /// These sweep and tune overrides have empty bodies, so sweep setup and tuning leave the
        /// board unchanged.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
        }

        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public virtual void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
        }

        public override void Tune(double centerFrequency)
        {
        }

        /// <summary>
        /// Only the RF flags, output frequency, DAC level and attenuator are captured. The divider
        /// words follow from the frequency when it is replayed.
        /// </summary>
        public void SaveCurrentState()
        {
            m_CALSourceInformation.CSRFOn = CALSourceRFOn;
            m_CALSourceInformation.TGRFOn = TrackingGeneratorRFOn;
            m_CALSourceInformation.OutputFreq = OutputFrequency;
            m_CALSourceInformation.CALSourceDACValue = DACValue;
            m_CALSourceInformation.AttenuatorValue = AttenuatorValue;
        }

        public void RecallCurrentState()
        {
            // The path that ends on is forced off first and switched back on last. Because the RF
            // setters act only on a change of value, this ordering makes the final switch-on run
            // its full switch sequence.
            if (m_CALSourceInformation.CSRFOn)
            {
                CALSourceRFOn = false;
                TrackingGeneratorRFOn = m_CALSourceInformation.TGRFOn;
                OutputFrequency = m_CALSourceInformation.OutputFreq;
                DACValue = m_CALSourceInformation.CALSourceDACValue;
                AttenuatorValue = m_CALSourceInformation.AttenuatorValue;
                // Switching the calibration source on last also turns the tracking generator off
                // if it was restored as on.
                CALSourceRFOn = m_CALSourceInformation.CSRFOn;
            }
            else
            {
                // If Recall runs before any Save, the defaults are replayed: both paths off, 0 Hz
                // and InvalidValue for the attenuator.
                TrackingGeneratorRFOn = false;
                CALSourceRFOn = m_CALSourceInformation.CSRFOn;
                OutputFrequency = m_CALSourceInformation.OutputFreq;
                DACValue = m_CALSourceInformation.CALSourceDACValue;
                AttenuatorValue = m_CALSourceInformation.AttenuatorValue;
                TrackingGeneratorRFOn = m_CALSourceInformation.TGRFOn;
            }
        }

        /// <summary>
        /// The PFD frequency is computed as ref × (1 + D) / (R × (1 + T)), using fields of the
        /// cached R2: D is bit 17, R is bits 12–16 and T is bit 18. For example, an R2 of
        /// 0x00086000 gives R = 6 and D = T = 0, so a 100 MHz reference yields about 16.67 MHz.
        /// </summary>
        public double GetPFDFrequency(double refFrequency)
        {
            uint D,R,T;
            double fPFDout;

            D = (R2 & 0x00020000) >> 17;
            R = (R2 & 0x0001F000) >> 12;
            T = (R2 & 0x00040000) >> 18;
            fPFDout = (1 + D) / (double)(R * (1 + T));
            fPFDout = refFrequency * fPFDout;
            return fPFDout;
        }

        /// <summary>
        /// This method starts from fresh PllRegister defaults and ORs in the fractional-N fields.
        /// The caller shifts each word right by 3 before writing it.
        /// </summary>
        public PllRegister GetPllRegisterData(uint Icp, double vcoFrequency)
        {
            uint N, F, F0, F1;
            const uint MODULUS = 33554432;
            double PFdFrequency;
            double VRef = 100000000;
            PllRegister pllRegister = new PllRegister();

            // The PFD is taken from this class's cached R2, not from the new register's R2.
            PFdFrequency = GetPFDFrequency(VRef);
            vcoFrequency = vcoFrequency / 4.0;
            N = (uint)(vcoFrequency / PFdFrequency);
            F = (uint)((double)MODULUS * ((vcoFrequency / PFdFrequency) - (double)N));
            F0 = F & 0x1FFF;
            F1 = F & 0x1FFE000;
            // The words are packed with R0 holding the high fraction (F1 shifted down by 10) and N
            // at bit 15, and R1 holding the low fraction at bit 15. In the 10.1 GHz example, R0
            // becomes 0x30000000 | 0x2000 | 0xC8000 = 0x300CA000.
            pllRegister.R0 = pllRegister.R0 | (F1 >> 10);
            pllRegister.R0 = pllRegister.R0 | (N << 15);
            pllRegister.R1 = pllRegister.R1 | (F0 << 15);
            // Icp replaces bits 24–27 of R2 and must fit in four bits, because larger values would
            // OR into bit 28 and above.
            pllRegister.R2 = (pllRegister.R2 & 0xF0FFFFFF) | (Icp << 24);

            return pllRegister;
        }

        /// <summary>
        /// Each band is one octave and maps to a divider twice as large as the band above it, from
        /// Divide_8192 at 1.221 MHz up to Divide_1 at 10–26.5 GHz. For example, 4 GHz gives
        /// Divide_4. Frequencies outside every band fall back to Divide_1.
        /// </summary>
        public CALSourceEnums.DividerModeEnum GetDividerMode(double outFrequency)
        {
            double outFreq;
            CALSourceEnums.DividerModeEnum retValue = CALSourceEnums.DividerModeEnum.Divide_1;

            outFreq = outFrequency;
            if (outFreq >= 1.221E+6 && outFreq < 2.425E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_8192;
            }
            else if (outFreq >= 2.425E+6 && outFreq < 4.85E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_4096;
            }
            else if (outFreq >= 4.85E+6 && outFreq < 9.7E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_2048;
            }
            else if (outFreq >= 9.7E+6 && outFreq < 19.5E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_1024;
            }
            else if (outFreq >= 19.5E+6 && outFreq < 38.8E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_512;
            }
            else if (outFreq >= 38.8E+6 && outFreq < 78.0E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_256;
            }
            else if (outFreq >= 78.0E+6 && outFreq < 156.25E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_128;
            }
            else if (outFreq >= 156.25E+6 && outFreq < 312.5E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_64;
            }
            else if (outFreq >= 312.5E+6 && outFreq < 625.0E+6)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_32;
            }
            else if (outFreq >= 625.0E+6 && outFreq < 1.25E+9)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_16;
            }
            else if (outFreq >= 1.25E+9 && outFreq < 2.5E+9)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_8;
            }

            else if (outFreq >= 2.5E+9 && outFreq < 5.0E+9)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_4;
            }
            else if (outFreq >= 5.0E+9 && outFreq < 10.0E+9)
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_2;
            }
            else if ((outFreq >= 10.0E+9) && (outFreq < 26.5E+9))
            {
                retValue = CALSourceEnums.DividerModeEnum.Divide_1;
            }

            return retValue;
        }

        /// <summary>
        /// This method maps the VCO frequency to a charge-pump current. 10.0–10.4 GHz and 12.4–14.5
        /// GHz both use 1.57 mA, the top band includes 20 GHz itself, and anything outside 10–20
        /// GHz gets the 0.31 mA default.
        /// </summary>
        public CALSourceEnums.CurrentSettingEnum GetCurrentSetting(double vcoFrequency)
        {
            CALSourceEnums.CurrentSettingEnum retValue = CALSourceEnums.CurrentSettingEnum.ICP_0pt31mA;

            if (vcoFrequency >= (10.00E+9) && vcoFrequency < (10.40E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_1pt57mA;
            }
            else if (vcoFrequency >= (10.40E+9) && vcoFrequency < (12.40E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_1pt25mA;
            }
            else if (vcoFrequency >= (12.40E+9) && vcoFrequency < (14.50E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_1pt57mA;
            }
            else if (vcoFrequency >= (14.50E+9) && vcoFrequency < (16.10E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_1pt88mA;
            }
            else if (vcoFrequency >= (16.10E+9) && vcoFrequency < (17.10E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_2pt19mA;
            }
            else if (vcoFrequency >= (17.10E+9) && vcoFrequency < (17.90E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_2pt50mA;
            }
            else if (vcoFrequency >= (17.90E+9) && vcoFrequency < (18.60E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_2pt81mA;
            }
            else if (vcoFrequency >= (18.60E+9) && vcoFrequency < (19.20E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_3pt13mA;
            }
            else if (vcoFrequency >= (19.20E+9) && vcoFrequency < (19.60E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_3pt44mA;
            }
            else if (vcoFrequency >= (19.60E+9) && vcoFrequency < (19.90E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_3pt75mA;
            }
            else if (vcoFrequency >= (19.90E+9) && vcoFrequency <= (20.00E+9))
            {
                retValue = CALSourceEnums.CurrentSettingEnum.ICP_4pt06mA;
            }

            return retValue;
        }

        /// <summary>
        /// The method returns false for an empty array or a buffer of only 0xFF bytes, and true as
        /// soon as any other byte is found.
        /// </summary>
        private bool CheckData(byte[] data)
        {
            bool retVal = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0xFF)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// These are the bits used in the status, enable and clear registers: SRQEnable is bit 0,
        /// PLLUnlock is bit 1 and PLLLock is bit 2. PLLStatus (6) covers both PLL flags.
        /// </summary>
        private class CALSourceInterrupts
        {
            public const ushort SRQEnable = 1;
            public const ushort PLLUnlock = 2;
            public const ushort PLLLock = 4;
            public const ushort PLLStatus = (ushort)(PLLLock | PLLUnlock);
        }
    }

    /// <summary>
    /// This class holds a plain snapshot of the user-facing settings, with no hardware access.
    /// </summary>
    public class CALSourceInformation
    {
        private bool m_CSRFOn = false;
        private bool m_TGRFOn = false;
        private double m_OutputFreq = 0.00;
        private int m_CALSourceDACValue = 0;
        /// <summary>
        /// The attenuator reads InvalidValue until SaveCurrentState fills it.
        /// </summary>
        private CALSourceEnums.AttenuatorEnum m_AttenuatorValue = CALSourceEnums.AttenuatorEnum.InvalidValue;

        public CALSourceInformation()
        {
            m_CSRFOn = false;
            m_TGRFOn = false;
            m_OutputFreq = 0;
            m_CALSourceDACValue = 0;
            m_AttenuatorValue = CALSourceEnums.AttenuatorEnum.InvalidValue;
        }

        public bool CSRFOn
        {
            get
            {
                return m_CSRFOn;
            }
            set
            {
                m_CSRFOn = value;
            }
        }

        public bool TGRFOn
        {
            get
            {
                return m_TGRFOn;
            }
            set
            {
                m_TGRFOn = value;
            }
        }

        public double OutputFreq
        {
            get
            {
                return m_OutputFreq;
            }
            set
            {
                m_OutputFreq = value;
            }
        }

        public int CALSourceDACValue
        {
            get
            {
                return m_CALSourceDACValue;
            }
            set
            {
                m_CALSourceDACValue = value;
            }
        }
        public CALSourceEnums.AttenuatorEnum AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }
    }

    /// <summary>
    /// This class holds the five default PLL words that GetPllRegisterData modifies. Each call gets
    /// a new instance, so fields ORed into one result never carry over to the next.
    /// </summary>
    public class PllRegister
    {
        private uint m_R0 = 0x30000000;  // MODE = VCO Mode
        private uint m_R1 = 0x00000001;  // MODE = Integer 
        private uint m_R2 = 0x0F430002;  // MODE = Reg2
        private uint m_R3 = 0x00000003;  // MODE = Reg3 
        private uint m_R4 = 0x00080004;  // MODE = PFD

        /// <summary>
        /// The constructor repeats the field initializers, so a new instance always starts from the
        /// same default words.
        /// </summary>
        public PllRegister()
        {
            m_R0 = 0x30000000;  // MODE = VCO Mode 
            m_R1 = 0x00000001;  // MODE = Integer
            m_R2 = 0x0F430002;  // MODE = Reg2
            m_R3 = 0x00000003;  // MODE = Reg3 
            m_R4 = 0x00080004;  // MODE = PFD
        }

        public uint R0
        {
            get
            {
                return m_R0;
            }
            set
            {
                m_R0 = value;
            }
        }

        public uint R1
        {
            get
            {
                return m_R1;
            }
            set
            {
                m_R1 = value;
            }
        }

        public uint R2
        {
            get
            {
                return m_R2;
            }
            set
            {
                m_R2 = value;
            }
        }

        public uint R3
        {
            get
            {
                return m_R3;
            }
            set
            {
                m_R3 = value;
            }
        }

        public uint R4
        {
            get
            {
                return m_R4;
            }
            set
            {
                m_R4 = value;
            }
        }
    }
}
