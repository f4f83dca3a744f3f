/*
 * Drives a radiated-path RF preselector filter through hardware latches, and moves its alignment
 * data between calibration files and EEPROM. Bind attaches every latch and the ILB bus controller
 * to a HardwareManager. Init then pushes calibration values and sweep defaults into the hardware
 * with m_sync set, so the cached-value checks in the setters are bypassed. SetupSweep hands each
 * active radiated segment to ProgramRFPreselector, which writes band, frequency registers and
 * sweep mode and then pulses the reset strobe. ReadCalFile and WriteCalFile route six file numbers
 * to converters that pack temperature, timestamp and coefficients into checksummed EEPROM images.
 */
using System;
using System.Diagnostics;
using System.Net;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
	/// <summary>
	/// Most properties keep a cached copy of the last value written and skip the latch write when
	/// the new value matches, unless the inherited m_sync flag is true. The cache is updated only
	/// when the target latch is non-null. A set against a missing latch therefore keeps the old
	/// cached value and writes again on the next set.
	/// </summary>
	public class RadiatedFilterControl : SweptLogicalMeasHW
	{
        //max filters
        private const int MAX_FILTERS = 6;
        
        #region const
        /// <summary>
        /// Byte offsets inside a tuning EEPROM image. Temperature takes bytes 2–3, the 8-byte
        /// timestamp takes bytes 4–11, and coefficients start at byte 12. Synchronize never reads
        /// or writes bytes 0–1.
        /// </summary>
        protected const int VTUNINGTEMPINDEX = 2;
        protected const int VTUNINGDATETIMEINDEX = 4;
        protected const int VTUNINGCOEFFINDEX = 12;
        /// <summary>
        /// VTUNINGCOEFFLEN is a byte count, so callers divide by sizeof(ushort): 12 / 2 = 6
        /// coefficients, one per filter. VTUNINGBYTELEN is 12 + 12 = 24, exactly where the
        /// coefficient block ends.
        /// </summary>
        private const int VTUNINGCOEFFLEN = 12;
        private const int VTUNINGBYTELEN = 24;

        /// <summary>
        /// A class of int constants rather than an enum, so the values serve directly as case
        /// labels against int file numbers and int indices without casts. The index constants are
        /// positions in a BasicCalFile, not byte offsets in EEPROM; those are the V* constants
        /// above and below.
        /// </summary>
        private class EepromCalDataEnum
        {
            /// <summary>
            /// Cal-file positions 0 and 1 hold temperature and timestamp in both the tuning files
            /// and the RAM offset files, so the write and read helpers of both kinds share these
            /// case labels.
            /// </summary>
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;
            /// <summary>
            /// These six file numbers are the ones WriteCalFile and ReadCalFile act on: two slope,
            /// two offset and two RAM offset files, one of each for tune voltage 1 and tune voltage
            /// 2. Any other number is only traced.
            /// </summary>
            public const int V1TuningSlopeFileNum = 4870;
            public const int V2TuningSlopeFileNum = 4871;
            public const int V1TuningOffsetFileNum = 4880;
            public const int V2TuningOffsetFileNum = 4881;
            public const int V1RamOffsetFileNum = 4890;
            public const int V2RamOffsetFileNum = 4891;
            /// <summary>
            /// A tuning cal file must hold indices 0 through 8, nine entries in all. Positions 2–7
            /// are the six coefficients, the same positions InitializeFilterLatches reads as
            /// filters F1–F6. Position 8 is accepted but neither stored nor read back.
            /// </summary>
            public const int FirstTuningIndex = 2;
            public const int LastTuningIndex = 7;
            public const int CalFileLastTuningIndex = 8;
            /// <summary>
            /// A RAM offset cal file must hold indices 0 through 141, 142 entries in all. Positions
            /// 2–121 are 120 coefficients, 20 per filter for six filters, matching the ramOff
            /// arrays in InitializeFilterLatches. Positions 122–141 are accepted but ignored.
            /// </summary>
            public const int FirstRamOffsetIndex = 2;
            public const int LastRamOffsetIndex = 121;
            public const int CalFileLastRamOffsetIndex = 141;
        }
        /// <summary>
        /// The RAM offset image uses the same header offsets as the tuning image: temperature at
        /// byte 2, timestamp at byte 4, coefficients from byte 12.
        /// </summary>
        protected const int VRAMOFFSETTEMPINDEX = 2;
        protected const int VRAMOFFSETDATETIMEINDEX = 4;
        protected const int VRAMOFFSETCOEFFINDEX = 12;
        /// <summary>
        /// 240 bytes hold 240 / 2 = 120 ushort coefficients, and 12 + 240 = 252 is the full image
        /// length.
        /// </summary>
        private const int VRAMOFFSETCOEFFLEN = 240;
        private const int VRAMOFFSETBYTELEN = 252;

        /// <summary>
        /// IsProgramable compares ProgramableControlCode against FirstProgramableVersion. Only
        /// versions at or above it take the JTAG update path in UpdateAssembly.
        /// </summary>
        protected enum ProgSupport
        {
            FirstProgramableVersion = 45508,
        }

        /// <summary>
        /// In-memory image of one tuning EEPROM latch. The base class owns the raw byte array
        /// m_EepromData, and Synchronize copies between that array and the typed fields. Fields
        /// hold values exactly as stored, so temperature is already byte-swapped by the caller when
        /// it arrives here.
        /// </summary>
        protected class VTuningAlignEepromData : EepromCalData
        {
            public short VTuningTemp;
            public ulong VTuningDateTime;
            public ushort[] VTuningCoefficients;
            /// <summary>
            /// The coefficient count comes from the caller, 6 for tuning latches. It must fit
            /// between byte 12 and latchByteLen, otherwise the Buffer.BlockCopy calls in
            /// Synchronize throw an ArgumentException.
            /// </summary>
            public VTuningAlignEepromData(ManagedEepromLatch latch, int tuningCoefficientCount, int latchByteLen) 
                : base(latch, latchByteLen)
            {
                VTuningCoefficients = new ushort[tuningCoefficientCount];
            }
            /// <summary>
            /// BitConverter and Buffer.BlockCopy use host byte order. Any big-endian layout in
            /// EEPROM therefore has to be applied to field values before they reach this method,
            /// and undone after reading, as the helpers below do for temperature and checksum.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    VTuningTemp = BitConverter.ToInt16(m_EepromData, VTUNINGTEMPINDEX);
                    VTuningDateTime = BitConverter.ToUInt64(m_EepromData, VTUNINGDATETIMEINDEX);
                    // Copies Length × 2 bytes; with 6 coefficients that is bytes 12–23, the last
                    // bytes of the 24-byte image. The coefficients get no byte swap, so they are
                    // stored in host order.
                    Buffer.BlockCopy(m_EepromData, VTUNINGCOEFFINDEX, VTuningCoefficients, 0, (VTuningCoefficients.Length * sizeof(ushort)));
                }
                else
                {
                    // GetBytes of a short yields 2 bytes and of a ulong yields 8, matching the
                    // sizeof counts passed here, so no neighbouring field is overwritten.
                    Buffer.BlockCopy(BitConverter.GetBytes(VTuningTemp), 0, m_EepromData, VTUNINGTEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(VTuningDateTime), 0, m_EepromData, VTUNINGDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(VTuningCoefficients, 0, m_EepromData, VTUNINGCOEFFINDEX, VTuningCoefficients.Length * sizeof(ushort));
                }
            }
        }

        /// <summary>
        /// Same layout and sync rules as VTuningAlignEepromData, but with a 120-entry coefficient
        /// block filling bytes 12–251 of a 252-byte latch.
        /// </summary>
        protected class VRamOffsetAlignEepromData : EepromCalData
        {
            public short VRamOffsetTemp;
            public ulong VRamOffsetDateTime;
            public ushort[] VRamOffsetCoefficients;
            public VRamOffsetAlignEepromData(ManagedEepromLatch latch, int coefficientCount, int latchByteLen) 
                : base(latch, latchByteLen)
            {
                VRamOffsetCoefficients = new ushort[coefficientCount];
            }
            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    this.VRamOffsetTemp = BitConverter.ToInt16(this.m_EepromData, VRAMOFFSETTEMPINDEX);
                    this.VRamOffsetDateTime = BitConverter.ToUInt64(this.m_EepromData, VRAMOFFSETDATETIMEINDEX);
                    // 120 coefficients × 2 bytes = 240 bytes copied from offset 12.
                    Buffer.BlockCopy(this.m_EepromData, VRAMOFFSETCOEFFINDEX, this.VRamOffsetCoefficients, 0, this.VRamOffsetCoefficients.Length * sizeof(ushort));
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.VRamOffsetTemp), 0, this.m_EepromData, VRAMOFFSETTEMPINDEX, sizeof(short));
                    Buffer.BlockCopy(BitConverter.GetBytes(this.VRamOffsetDateTime), 0, this.m_EepromData, VRAMOFFSETDATETIMEINDEX, sizeof(ulong));
                    Buffer.BlockCopy(this.VRamOffsetCoefficients, 0, this.m_EepromData, VRAMOFFSETCOEFFINDEX, this.VRamOffsetCoefficients.Length * sizeof(ushort));
                }
            }
        }
        #endregion const

        /// <summary>
        /// Target for JTAG assembly updates. IsProgramable requires it to be bound before
        /// UpdateAssembly will route through it.
        /// </summary>
        public ManagedEepromLatch RadJTAGioPort;
        /// <summary>
        /// Read by ControlCodeVersion, which falls back to 0 when this latch is null or unbound.
        /// </summary>
        public ManagedLatch RadFpgaCodeRev;

        #region Set Logic Latches
        /// <summary>
        /// Every latch is a public field assigned from outside this class. Bind calls Bind on each
        /// of them without checking for null, while the property setters check their own latch
        /// before writing.
        /// </summary>
        public ManagedLatch RadDiagCtrlLatch;
        public ManagedLatch RadDiagSwitchCtrlLatch;
        public ManagedLatch RadDiagADCChan1Latch;
        public ManagedLatch RadDiagADCChan2Latch;
        public ManagedLatch RadPathSelectLatch;
        public ManagedLatch RadStepModeSelectLatch;
        public ManagedLatch RadSweepEnableLatch;
        public ManagedLatch RadUseRampDACLatch;
        public ManagedLatch RadFastSweepEnableLatch;
        public ManagedLatch RadResetSweepLatch;
        public ManagedLatch RadStartFrequencyLatch;
        public ManagedLatch RadStopFrequencyLatch;
        public ManagedLatch RadSweepRateLatch;
        public ManagedLatch RadINTSweepDelayLatch;
        public ManagedLatch RadCenterFrequencyLatch;
        public ManagedLatch RadRampDacTune1Latch;
        public ManagedLatch RadRampDacTune1ReadbackLatch;
        public ManagedLatch RadRampDacTune2Latch;
        public ManagedLatch RadRampDacTune2ReadbackLatch;
        public ManagedLatch RadTuningSlopeTune1F1Latch;
        public ManagedLatch RadTuningSlopeTune1F2Latch;
        public ManagedLatch RadTuningSlopeTune1F3Latch;
        public ManagedLatch RadTuningSlopeTune1F4Latch;
        public ManagedLatch RadTuningSlopeTune1F5Latch;
        public ManagedLatch RadTuningSlopeTune1F6Latch;
        public ManagedLatch RadTuningSlopeTune2F1Latch;
        public ManagedLatch RadTuningSlopeTune2F2Latch;
        public ManagedLatch RadTuningSlopeTune2F3Latch;
        public ManagedLatch RadTuningSlopeTune2F4Latch;
        public ManagedLatch RadTuningSlopeTune2F5Latch;
        public ManagedLatch RadTuningSlopeTune2F6Latch;
        public ManagedLatch RadTuningOffsetTune1F1Latch;
        public ManagedLatch RadTuningOffsetTune1F2Latch;
        public ManagedLatch RadTuningOffsetTune1F3Latch;
        public ManagedLatch RadTuningOffsetTune1F4Latch;
        public ManagedLatch RadTuningOffsetTune1F5Latch;
        public ManagedLatch RadTuningOffsetTune1F6Latch;
        public ManagedLatch RadTuningOffsetTune2F1Latch;
        public ManagedLatch RadTuningOffsetTune2F2Latch;
        public ManagedLatch RadTuningOffsetTune2F3Latch;
        public ManagedLatch RadTuningOffsetTune2F4Latch;
        public ManagedLatch RadTuningOffsetTune2F5Latch;
        public ManagedLatch RadTuningOffsetTune2F6Latch;
        /// <summary>
        /// InitializeFilterLatches writes the lookup-table address here before each pair of
        /// write-data latches. Each filter has one write latch and one read latch per tune voltage
        /// (T1, T2), twelve pairs in all.
        /// </summary>
        public ManagedLatch RadOffsetLookupTableAddressLatch;
        public ManagedLatch RadF1T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF1T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF2T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF2T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF3T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF3T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF4T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF4T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF5T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF5T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF6T1OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF6T1OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF1T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF1T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF2T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF2T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF3T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF3T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF4T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF4T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF5T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF5T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadF6T2OffsetLookupTableWriteDataLatch;
        public ManagedLatch RadF6T2OffsetLookupTableReadDataLatch;
        public ManagedLatch RadStartStepFractionFrequencyLatch;
        public ManagedLatch RadStepCountLatch;
        public ManagedLatch RadStepRateHighLatch;
        public ManagedLatch RadStepRateLowLatch;
        public ManagedLatch RadCurrentAmbientTemperatureLatch;
        public ManagedLatch RadStepControlLatch;
        public ManagedLatch RadStartStepExtendedFrequencyLatch;
        /// <summary>
        /// The six EEPROM latches hold the slope, offset and RAM offset images for tune voltages 1
        /// and 2. Each is chosen by one file number in EepromCalDataEnum.
        /// </summary>
        public ManagedEepromLatch RadV1TuningSlopeEEProm;
        public ManagedEepromLatch RadV2TuningSlopeEEProm;
        public ManagedEepromLatch RadV1TuningOffsetEEProm;
        public ManagedEepromLatch RadV2TuningOffsetEEProm;
        public ManagedEepromLatch RadV1RamOffsetEEProm;
        public ManagedEepromLatch RadV2RamOffsetEEProm;
        
        /// <summary>
        /// Set in Bind from the HardwareManager for this object's Suffix. The `as` cast leaves it
        /// null when the controller is not an ILBControl, and IsProgramable then returns false.
        /// </summary>
        protected ILBControl m_BusCtrl;
        /// <summary>
        /// Starts at Bogus, so the first real BandSelect differs from the cache and writes the path
        /// latch even when m_sync is false.
        /// </summary>
        protected RFPresel_BandLockEnum m_FilterBandSelected = RFPresel_BandLockEnum.Bogus;

        /// <summary>
        /// Last values written through the tuning properties. The property getters ignore these and
        /// read the latches. InitializeFilterLatches writes the latches directly, so these caches
        /// do not follow calibration loads.
        /// </summary>
        protected int m_RadTuningOffsetTune1F1;
        protected int m_RadTuningOffsetTune1F2;
        protected int m_RadTuningOffsetTune1F3;
        protected int m_RadTuningOffsetTune1F4;
        protected int m_RadTuningOffsetTune1F5;
        protected int m_RadTuningOffsetTune1F6;
        protected int m_RadTuningSlopeTune1F1;
        protected int m_RadTuningSlopeTune1F2;
        protected int m_RadTuningSlopeTune1F3;
        protected int m_RadTuningSlopeTune1F4;
        protected int m_RadTuningSlopeTune1F5;
        protected int m_RadTuningSlopeTune1F6;
        protected int m_RadTuningOffsetTune2F1;
        protected int m_RadTuningOffsetTune2F2;
        protected int m_RadTuningOffsetTune2F3;
        protected int m_RadTuningOffsetTune2F4;
        protected int m_RadTuningOffsetTune2F5;
        protected int m_RadTuningOffsetTune2F6;
        protected int m_RadTuningSlopeTune2F1;
        protected int m_RadTuningSlopeTune2F2;
        protected int m_RadTuningSlopeTune2F3;
        protected int m_RadTuningSlopeTune2F4;
        protected int m_RadTuningSlopeTune2F5;
        protected int m_RadTuningSlopeTune2F6;
        /// <summary>
        /// Cached lookup address and write data. InitializeFilterLatches bypasses the properties,
        /// so these keep their prior values after a table load.
        /// </summary>
        protected int m_OffsetLookupTableAddress;
        protected int m_RadF1T1OffsetLookupTableWriteData;
        protected int m_RadF2T1OffsetLookupTableWriteData;
        protected int m_RadF3T1OffsetLookupTableWriteData;
        protected int m_RadF4T1OffsetLookupTableWriteData;
        protected int m_RadF5T1OffsetLookupTableWriteData;
        protected int m_RadF6T1OffsetLookupTableWriteData;
        protected int m_RadF1T2OffsetLookupTableWriteData;
        protected int m_RadF2T2OffsetLookupTableWriteData;
        protected int m_RadF3T2OffsetLookupTableWriteData;
        protected int m_RadF4T2OffsetLookupTableWriteData;
        protected int m_RadF5T2OffsetLookupTableWriteData;
        protected int m_RadF6T2OffsetLookupTableWriteData;
        /// <summary>
        /// Cached sweep state and register values, compared by the setters to skip redundant latch
        /// writes.
        /// </summary>
        protected bool m_SweepEnable;
        protected uint m_StartFreqReg;
        protected uint m_StopFreqReg;
        protected uint m_CenterFreqReg;
        protected uint m_SweepRateReg;
        protected uint m_DelayReg;
        protected uint m_RadRampDacTune1;
        protected uint m_RadRampDacTune2;
        protected bool m_StepModeSelect;
        protected bool m_UseRampDac;
        protected bool m_FastSweepEnable;

        /// <summary>
        /// Static, so one slot is shared by every instance. Bind stores the first instance bound
        /// and leaves the slot unchanged for later ones.
        /// </summary>
        protected static RadiatedFilterControl sm_DataTableEventsConnecter;
        #endregion

        #region ctor
        /// <summary>
        /// Only traces. The latch fields are filled in from outside and must be in place before
        /// Bind.
        /// </summary>
        public RadiatedFilterControl()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RadiatedFilterControl object");
        }
        #endregion

        #region Set Filter Band, Path Select, and Sweep properties.
        /// <summary>
        /// Maps each supported band to a path-select code from 1 to 8; for example
        /// Preselector_Radiated_30_1500 writes 0x07. Any other value, Bogus included, updates the
        /// cache but writes nothing. Unlike the other setters, this one does not check
        /// RadPathSelectLatch for null.
        /// </summary>
        public virtual RFPresel_BandLockEnum BandSelect
        {
            get { return m_FilterBandSelected; }
            set
            {
                // The cache is assigned before the switch, so a band with no case still counts as
                // selected and a repeat of it is skipped.
                if (m_FilterBandSelected != value || m_sync)
                {
                    m_FilterBandSelected = value;
                    switch (value)
                    {
                        default:
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_0_18:
                            RadPathSelectLatch.Set(0x01);
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_18_7300:
                            RadPathSelectLatch.Set(0x02);
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_10_26:
                            RadPathSelectLatch.Set(0x03);
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_26_34:
                            RadPathSelectLatch.Set(0x04);
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_34_50:
                            RadPathSelectLatch.Set(0x05);
                            break;
                        case RFPresel_BandLockEnum.Preselector_CF_50_85:
                            RadPathSelectLatch.Set(0x06);
                            break;
                        case RFPresel_BandLockEnum.Preselector_Radiated_30_1500:
                            RadPathSelectLatch.Set(0x07);
                            break;
                        case RFPresel_BandLockEnum.Preselector_Radiated_1000_10000:
                            RadPathSelectLatch.Set(0x08);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Written to the latch as 1 or 0. ProgramRFPreselector clears it for zero span and sets it
        /// for swept or stepped segments; Init forces it to false.
        /// </summary>
        public bool SweepEnable
        {
            get { return m_SweepEnable; }
            set
            {
                if (m_SweepEnable != value || m_sync)
                {
                    // If the latch is null, neither cache nor hardware changes, and the getter
                    // keeps returning the earlier value.
                    if (RadSweepEnableLatch != null)
                    {
                        m_SweepEnable = value;
                        RadSweepEnableLatch.Set(value ? 1u : 0u);
                    }
                }
            }
        }

        /// <summary>
        /// Raw register value, passed through unchanged. ProgramRFPreselector takes it from the
        /// segment in both the stepped and the swept path.
        /// </summary>
        public uint StartFreqRegister
        {
            get { return m_StartFreqReg; }
            set
            {
                if (m_StartFreqReg != value || m_sync)
                {
                    if (RadStartFrequencyLatch != null)
                    {
                        m_StartFreqReg = value;
                        RadStartFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Written only in the swept (non-step) path. Step mode leaves the previous stop value in
        /// the latch.
        /// </summary>
        public uint StopFreqRegister
        {
            get { return m_StopFreqReg; }
            set
            {
                if (m_StopFreqReg != value || m_sync)
                {
                    if (RadStopFrequencyLatch != null)
                    {
                        m_StopFreqReg = value;
                        RadStopFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Set after the start and stop registers and before the band and SweepEnable in
        /// ProgramRFPreselector.
        /// </summary>
        public uint SweepRateRegister
        {
            get { return m_SweepRateReg; }
            set
            {
                if (m_SweepRateReg != value || m_sync)
                {
                    if (RadSweepRateLatch != null)
                    {
                        m_SweepRateReg = value;
                        RadSweepRateLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Written last in the non-zero-span path, after SweepEnable has been set true.
        /// </summary>
        public uint INTSweepDelayRegister
        {
            get { return m_DelayReg; }
            set
            {
                if (m_DelayReg != value || m_sync)
                {
                    if (RadINTSweepDelayLatch != null)
                    {
                        m_DelayReg = value;
                        RadINTSweepDelayLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Written only in the zero-span case, where start and stop frequencies are equal.
        /// </summary>
        public uint CenterFreqRegister
        {
            get { return m_CenterFreqReg; }
            set
            {
                if (m_CenterFreqReg != value || m_sync)
                {
                    if (RadCenterFrequencyLatch != null)
                    {
                        m_CenterFreqReg = value;
                        RadCenterFrequencyLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Write path for the tune-1 ramp DAC. The separate readback latch is bound in Bind, but
        /// this getter returns the cache instead.
        /// </summary>
        public uint RadRampDacTune1
        {
            get { return m_RadRampDacTune1; }
            set
            {
                if (m_RadRampDacTune1 != value || m_sync)
                {
                    if (RadRampDacTune1Latch != null)
                    {
                        m_RadRampDacTune1 = value;
                        RadRampDacTune1Latch.Set(value);
                    }
                }
            }
        }

        public uint RadRampDacTune2
        {
            get { return m_RadRampDacTune2; }
            set
            {
                if (m_RadRampDacTune2 != value || m_sync)
                {
                    if (RadRampDacTune2Latch != null)
                    {
                        m_RadRampDacTune2 = value;
                        RadRampDacTune2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the live latch into an int seeded with 0 rather than returning
        /// m_RadTuningOffsetTune1F1, so it also shows values loaded by InitializeFilterLatches. The
        /// getter does not check the latch for null; the setter does.
        /// </summary>
        public int RadTuningOffsetTune1F1
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F1Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F1 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F1Latch != null)
                    {
                        m_RadTuningOffsetTune1F1 = value;
                        RadTuningOffsetTune1F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune1F2
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F2Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F2 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F2Latch != null)
                    {
                        m_RadTuningOffsetTune1F2 = value;
                        RadTuningOffsetTune1F2Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Same read-live, write-through-cache pattern as F1; F1–F6 correspond to cal-file
        /// positions 2–7 of the tune-1 offset file.
        /// </summary>
        public int RadTuningOffsetTune1F3
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F3Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F3 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F3Latch != null)
                    {
                        m_RadTuningOffsetTune1F3 = value;
                        RadTuningOffsetTune1F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune1F4
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F4Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F4 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F4Latch != null)
                    {
                        m_RadTuningOffsetTune1F4 = value;
                        RadTuningOffsetTune1F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune1F5
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F5Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F5 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F5Latch != null)
                    {
                        m_RadTuningOffsetTune1F5 = value;
                        RadTuningOffsetTune1F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune1F6
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune1F6Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune1F6 != value || m_sync)
                {
                    if (RadTuningOffsetTune1F6Latch != null)
                    {
                        m_RadTuningOffsetTune1F6 = value;
                        RadTuningOffsetTune1F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Slope properties for tune 1 follow the same pattern. Their latches receive positions 2–7
        /// of RFPreselFilterTuneSlopeVTune1 during Init.
        /// </summary>
        public int RadTuningSlopeTune1F1
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune1F1Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F1 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F1Latch != null)
                    {
                        m_RadTuningSlopeTune1F1 = value;
                        RadTuningSlopeTune1F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F2
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune1F2Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F2 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F2Latch != null)
                    {
                        m_RadTuningSlopeTune1F2 = value;
                        RadTuningSlopeTune1F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F3
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune1F3Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F3 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F3Latch != null)
                    {
                        m_RadTuningSlopeTune1F3 = value;
                        RadTuningSlopeTune1F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F4
        {
             get
            {
                int data = 0;
                RadTuningSlopeTune1F4Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F4 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F4Latch != null)
                    {
                        m_RadTuningSlopeTune1F4 = value;
                        RadTuningSlopeTune1F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F5
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune1F5Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F5 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F5Latch != null)
                    {
                        m_RadTuningSlopeTune1F5 = value;
                        RadTuningSlopeTune1F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune1F6
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune1F6Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune1F6 != value || m_sync)
                {
                    if (RadTuningSlopeTune1F6Latch != null)
                    {
                        m_RadTuningSlopeTune1F6 = value;
                        RadTuningSlopeTune1F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Tune-2 offset properties. Their latches are loaded from RFPreselFilterTuneOffsetVTune2
        /// during Init.
        /// </summary>
        public int RadTuningOffsetTune2F1
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F1Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F1 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F1Latch != null)
                    {
                        m_RadTuningOffsetTune2F1 = value;
                        RadTuningOffsetTune2F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F2
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F2Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F2 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F2Latch != null)
                    {
                        m_RadTuningOffsetTune2F2 = value;
                        RadTuningOffsetTune2F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F3
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F3Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F3 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F3Latch != null)
                    {
                        m_RadTuningOffsetTune2F3 = value;
                        RadTuningOffsetTune2F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F4
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F4Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F4 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F4Latch != null)
                    {
                        m_RadTuningOffsetTune2F4 = value;
                        RadTuningOffsetTune2F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F5
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F5Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F5 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F5Latch != null)
                    {
                        m_RadTuningOffsetTune2F5 = value;
                        RadTuningOffsetTune2F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningOffsetTune2F6
        {
            get
            {
                int data = 0;
                RadTuningOffsetTune2F6Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningOffsetTune2F6 != value || m_sync)
                {
                    if (RadTuningOffsetTune2F6Latch != null)
                    {
                        m_RadTuningOffsetTune2F6 = value;
                        RadTuningOffsetTune2F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Tune-2 slope properties. Their latches are loaded from RFPreselFilterTuneSlopeVTune2
        /// during Init.
        /// </summary>
        public int RadTuningSlopeTune2F1
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F1Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F1 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F1Latch != null)
                    {
                        m_RadTuningSlopeTune2F1 = value;
                        RadTuningSlopeTune2F1Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F2
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F2Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F2 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F2Latch != null)
                    {
                        m_RadTuningSlopeTune2F2 = value;
                        RadTuningSlopeTune2F2Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F3
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F3Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F3 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F3Latch != null)
                    {
                        m_RadTuningSlopeTune2F3 = value;
                        RadTuningSlopeTune2F3Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F4
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F4Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F4 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F4Latch != null)
                    {
                        m_RadTuningSlopeTune2F4 = value;
                        RadTuningSlopeTune2F4Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F5
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F5Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F5 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F5Latch != null)
                    {
                        m_RadTuningSlopeTune2F5 = value;
                        RadTuningSlopeTune2F5Latch.Set(value);
                    }
                }
            }
        }

        public int RadTuningSlopeTune2F6
        {
            get
            {
                int data = 0;
                RadTuningSlopeTune2F6Latch.Get(ref data);
                return data;
            }
            set
            {
                if (m_RadTuningSlopeTune2F6 != value || m_sync)
                {
                    if (RadTuningSlopeTune2F6Latch != null)
                    {
                        m_RadTuningSlopeTune2F6 = value;
                        RadTuningSlopeTune2F6Latch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the tuning properties, the getter returns the cached value, not a latch read.
        /// After InitializeFilterLatches it does not show the last address written.
        /// </summary>
        public int OffsetLookupTableAddress
        {
            get { return m_OffsetLookupTableAddress; }
            set
            {
                if (m_OffsetLookupTableAddress != value || m_sync)
                {
                    if (RadOffsetLookupTableAddressLatch != null)
                    {
                        m_OffsetLookupTableAddress = value;
                        RadOffsetLookupTableAddressLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. Because of the cache check, writing the same data word to consecutive table
        /// addresses through this property skips every write after the first unless m_sync is true.
        /// </summary>
        public int F1T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF1T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF1T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF1T1OffsetLookupTableWriteData = value;
                        RadF1T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F2T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF2T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF2T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF2T1OffsetLookupTableWriteData = value;
                        RadF2T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F3T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF3T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF3T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF3T1OffsetLookupTableWriteData = value;
                        RadF3T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F4T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF4T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF4T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF4T1OffsetLookupTableWriteData = value;
                        RadF4T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F5T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF5T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF5T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF5T1OffsetLookupTableWriteData = value;
                        RadF5T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F6T1OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF6T1OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF6T1OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF6T1OffsetLookupTableWriteData = value;
                        RadF6T1OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// T2 variants feed the tune-2 lookup table at the same address as the T1 latches of the
        /// same filter.
        /// </summary>
        public int F1T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF1T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF1T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF1T2OffsetLookupTableWriteData = value;
                        RadF1T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F2T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF2T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF2T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF2T2OffsetLookupTableWriteData = value;
                        RadF2T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F3T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF3T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF3T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF3T2OffsetLookupTableWriteData = value;
                        RadF3T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F4T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF4T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF4T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF4T2OffsetLookupTableWriteData = value;
                        RadF4T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F5T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF5T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF5T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF5T2OffsetLookupTableWriteData = value;
                        RadF5T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }

        public int F6T2OffsetLookupTableWriteData
        {
            set
            {
                if (m_RadF6T2OffsetLookupTableWriteData != value || m_sync)
                {
                    if (RadF6T2OffsetLookupTableWriteDataLatch != null)
                    {
                        m_RadF6T2OffsetLookupTableWriteData = value;
                        RadF6T2OffsetLookupTableWriteDataLatch.Set(value);
                    }
                }
            }
        }


        /// <summary>
        /// ProgramRFPreselector sets this true for step mode, where it also writes step control,
        /// extended start and step size, and false for ordinary sweeps.
        /// </summary>
        public bool StepModeSelect
        {
            get { return m_StepModeSelect; }
            set
            {
                if (m_StepModeSelect != value || m_sync)
                {
                    if (RadStepModeSelectLatch != null)
                    {
                        m_StepModeSelect = value;
                        RadStepModeSelectLatch.Set(value ? 1u : 0u);
                    }
                }
            }
        }

        /// <summary>
        /// Init forces this to false.
        /// </summary>
        public bool FastSweepEnable
        {
            get { return m_FastSweepEnable; }
            set
            {
                if (m_FastSweepEnable != value || m_sync)
                {
                    if (RadFastSweepEnableLatch != null)
                    {
                        m_FastSweepEnable = value;
                        RadFastSweepEnableLatch.Set(value ? 1u : 0u);
                    }
                }
            }
        }

        /// <summary>
        /// Init forces this to false.
        /// </summary>
        public bool UseRampDac
        {
            get { return m_UseRampDac; }
            set
            {
                if (m_UseRampDac != value || m_sync)
                {
                    if (RadUseRampDACLatch != null)
                    {
                        m_UseRampDac = value;
                        RadUseRampDACLatch.Set(value ? 1u : 0u);
                    }
                }
            }
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// returns FPGA control code version
        /// </summary>
        public override ushort ControlCodeVersion
        {
            // Returns 0 when the revision latch is missing or unbound, so a zero result means no
            // version was read.
            get
            {
                ushort ccRev = 0;
                if ((RadFpgaCodeRev != null) && RadFpgaCodeRev.Bound)
                {
                    RadFpgaCodeRev.Get(ref ccRev);
                }
                return ccRev;
            }
        }

        /// <summary>
        /// Binds every latch, then fetches the ILB controller. Must run before Init or any property
        /// use, since the latch operations rely on the binding.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            #region Set logic latches
            RadDiagCtrlLatch.Bind(hwMgr);
            RadDiagSwitchCtrlLatch.Bind(hwMgr);
            RadDiagADCChan1Latch.Bind(hwMgr);
            RadDiagADCChan2Latch.Bind(hwMgr);
            RadPathSelectLatch.Bind(hwMgr);
            RadStepModeSelectLatch.Bind(hwMgr);
            RadSweepEnableLatch.Bind(hwMgr);
            RadUseRampDACLatch.Bind(hwMgr);
            RadFastSweepEnableLatch.Bind(hwMgr);
            RadResetSweepLatch.Bind(hwMgr);
            RadStartFrequencyLatch.Bind(hwMgr);
            RadStopFrequencyLatch.Bind(hwMgr);
            RadSweepRateLatch.Bind(hwMgr);
            RadINTSweepDelayLatch.Bind(hwMgr);
            RadCenterFrequencyLatch.Bind(hwMgr);
            RadRampDacTune1Latch.Bind(hwMgr);
            RadRampDacTune1ReadbackLatch.Bind(hwMgr);
            RadRampDacTune2Latch.Bind(hwMgr);
            RadRampDacTune2ReadbackLatch.Bind(hwMgr);
            RadTuningSlopeTune1F1Latch.Bind(hwMgr);
            RadTuningSlopeTune1F2Latch.Bind(hwMgr);
            RadTuningSlopeTune1F3Latch.Bind(hwMgr);
            RadTuningSlopeTune1F4Latch.Bind(hwMgr);
            RadTuningSlopeTune1F5Latch.Bind(hwMgr);
            RadTuningSlopeTune1F6Latch.Bind(hwMgr);
            RadTuningSlopeTune2F1Latch.Bind(hwMgr);
            RadTuningSlopeTune2F2Latch.Bind(hwMgr);
            RadTuningSlopeTune2F3Latch.Bind(hwMgr);
            RadTuningSlopeTune2F4Latch.Bind(hwMgr);
            RadTuningSlopeTune2F5Latch.Bind(hwMgr);
            RadTuningSlopeTune2F6Latch.Bind(hwMgr);
            RadTuningOffsetTune1F1Latch.Bind(hwMgr);
            RadTuningOffsetTune1F2Latch.Bind(hwMgr);
            RadTuningOffsetTune1F3Latch.Bind(hwMgr);
            RadTuningOffsetTune1F4Latch.Bind(hwMgr);
            RadTuningOffsetTune1F5Latch.Bind(hwMgr);
            RadTuningOffsetTune1F6Latch.Bind(hwMgr);
            RadTuningOffsetTune2F1Latch.Bind(hwMgr);
            RadTuningOffsetTune2F2Latch.Bind(hwMgr);
            RadTuningOffsetTune2F3Latch.Bind(hwMgr);
            RadTuningOffsetTune2F4Latch.Bind(hwMgr);
            RadTuningOffsetTune2F5Latch.Bind(hwMgr);
            RadTuningOffsetTune2F6Latch.Bind(hwMgr);
            RadOffsetLookupTableAddressLatch.Bind(hwMgr);
            RadF1T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T1OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T1OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF1T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF1T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF2T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF2T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF3T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF3T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF4T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF4T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF5T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF5T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadF6T2OffsetLookupTableWriteDataLatch.Bind(hwMgr);
            RadF6T2OffsetLookupTableReadDataLatch.Bind(hwMgr);
            RadStartStepExtendedFrequencyLatch.Bind(hwMgr);
            RadStepCountLatch.Bind(hwMgr);
            RadStepRateHighLatch.Bind(hwMgr);
            RadStepRateLowLatch.Bind(hwMgr);
            RadCurrentAmbientTemperatureLatch.Bind(hwMgr);
            RadStepControlLatch.Bind(hwMgr);
            RadFpgaCodeRev.Bind(hwMgr);
            RadV1TuningSlopeEEProm.Bind(hwMgr);
            RadV2TuningSlopeEEProm.Bind(hwMgr);
            RadV1TuningOffsetEEProm.Bind(hwMgr);
            RadV2TuningOffsetEEProm.Bind(hwMgr);
            RadV1RamOffsetEEProm.Bind(hwMgr);
            RadV2RamOffsetEEProm.Bind(hwMgr);
            RadJTAGioPort.Bind(hwMgr);
            // Looked up after the latch bindings. A null result disables the JTAG path in
            // IsProgramable rather than failing here.
            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;

            #endregion
            // Only the first instance bound fills the static slot; later Bind calls, from this or
            // other instances, leave it as is.
            if (sm_DataTableEventsConnecter == null)
            {
                sm_DataTableEventsConnecter = this;
            }
        }

        /// <summary>
        /// m_sync is set first so that every setter writes even when its value equals the default
        /// cache. Without it, SweepEnable = false would be skipped because m_SweepEnable already
        /// starts false, and the hardware would keep whatever state it had.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            InitializeFilterLatches();
            SweepEnable = false;
            UseRampDac = false;
            FastSweepEnable = false;
            // Called while m_sync is still true, after the enables are cleared, so the strobe
            // follows the disabled state.
            ResetSweepStrobe();
            // Cleared at the end so later property sets go back to skipping unchanged values.
            m_sync = false;
        }

        #endregion

        #region IHardwareTuner-specific interface
        /// <summary>
        /// Empty; callers get no preview work from this class.
        /// </summary>
        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {

        }

        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {

        }

        /// <summary>
        /// Every active segment whose band name contains "Radiated" is programmed in list order.
        /// When several match, each overwrites the latches of the one before, so the last one
        /// decides the final hardware state.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            for (int i = 0; i < segment.RFPreselectorSegments.Count; i++)
            {
                RFPreselectorSegment rfSeg = (RFPreselectorSegment)segment.RFPreselectorSegments[i];
                // Of the bands handled in BandSelect, only Preselector_Radiated_30_1500 and
                // Preselector_Radiated_1000_10000 contain "Radiated" in their names.
                if ((rfSeg.RFPreselectorActive) && (rfSeg.Band.ToString().Contains("Radiated")))
                {
                    // Set before programming because the zero-span path of ProgramRFPreselector
                    // never sets the band. The second set inside the swept path matches the cache
                    // and is skipped.
                    BandSelect = rfSeg.Band;
                    ProgramRFPreselector(rfSeg);
                }
            }
        }
        #endregion

        #region ILogicalMeasHW-specific interface
        /// <summary>
        /// Empty overrides; tuning through this interface does not touch this hardware.
        /// </summary>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
        }

        public override void Tune(double centerFrequency)
        {
        }
        #endregion

        #region public methods

        /// <summary>
        /// No cache check, so every call writes 1 to the reset latch, including repeated calls.
        /// Does nothing if the latch is null.
        /// </summary>
        public void ResetSweepStrobe()
        {
            if (RadResetSweepLatch != null)
            {
                RadResetSweepLatch.Set(1u);
            }
        }

        /// <summary>
        /// Goes straight to the latches, bypassing the property caches. Requires all cal files
        /// named here to exist as BasicCalFile, because Data is dereferenced without a null check.
        /// </summary>
        public virtual void InitializeFilterLatches()
        {
            // This sets the hardware calibrated values that are stored in the instrument only.  This 
            // is NOT the filter cal.  The calibrated data are loaded into the register file and look up table.
            BasicCalFile Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune1") as BasicCalFile;
            // The cal file stores doubles; casting to int drops the fraction toward zero, so 12.7
            // becomes 12 and -3.9 becomes -3. Positions 2–7 map to filters F1–F6.
            RadTuningSlopeTune1F1Latch.Set((int)Data[2]);
            RadTuningSlopeTune1F2Latch.Set((int)Data[3]);
            RadTuningSlopeTune1F3Latch.Set((int)Data[4]);
            RadTuningSlopeTune1F4Latch.Set((int)Data[5]);
            RadTuningSlopeTune1F5Latch.Set((int)Data[6]);
            RadTuningSlopeTune1F6Latch.Set((int)Data[7]);

            Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneSlopeVTune2") as BasicCalFile;
            RadTuningSlopeTune2F1Latch.Set((int)Data[2]);
            RadTuningSlopeTune2F2Latch.Set((int)Data[3]);
            RadTuningSlopeTune2F3Latch.Set((int)Data[4]);
            RadTuningSlopeTune2F4Latch.Set((int)Data[5]);
            RadTuningSlopeTune2F5Latch.Set((int)Data[6]);
            RadTuningSlopeTune2F6Latch.Set((int)Data[7]);

            Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune1") as BasicCalFile;
            RadTuningOffsetTune1F1Latch.Set((int)Data[2]);
            RadTuningOffsetTune1F2Latch.Set((int)Data[3]);
            RadTuningOffsetTune1F3Latch.Set((int)Data[4]);
            RadTuningOffsetTune1F4Latch.Set((int)Data[5]);
            RadTuningOffsetTune1F5Latch.Set((int)Data[6]);
            RadTuningOffsetTune1F6Latch.Set((int)Data[7]);

            Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterTuneOffsetVTune2") as BasicCalFile;
            RadTuningOffsetTune2F1Latch.Set((int)Data[2]);
            RadTuningOffsetTune2F2Latch.Set((int)Data[3]);
            RadTuningOffsetTune2F3Latch.Set((int)Data[4]);
            RadTuningOffsetTune2F4Latch.Set((int)Data[5]);
            RadTuningOffsetTune2F5Latch.Set((int)Data[6]);
            RadTuningOffsetTune2F6Latch.Set((int)Data[7]);

            // Positions 2 and up hold six pairs of (point count, start address), one pair per
            // filter.
            Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetAddress") as BasicCalFile;
            double[] stop = new double[MAX_FILTERS];
            double[] addr = new double[MAX_FILTERS];
            for (int i = 1; i < MAX_FILTERS+1; i++)
            {
                // Pair i reads Data[2i] and Data[2i+1]: filter 1 uses positions 2 and 3, filter 6
                // uses positions 12 and 13.
                stop[i-1] = Data[2 * i];
                addr[i-1] = Data[2 * i + 1];
            }

            Data = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune1") as BasicCalFile;
            BasicCalFile Data2 = AlignDataFactory.Instance.GetCalFile("RFPreselFilterRamOffsetVTune2") as BasicCalFile;
            // 20 × 6 = 120 entries, read from positions 2–121 of each RAM offset file, the same
            // range the EEPROM helpers store as coefficients.
            double[] ramOff1 = new double[20*MAX_FILTERS];
            double[] ramOff2 = new double[20*MAX_FILTERS];
            for (int i = 0; i < 20*MAX_FILTERS; i++)
            {
                ramOff1[i] = Data[i + 2];
                ramOff2[i] = Data2[i + 2];
            }

            // For each filter i, the loops write stop[i] points. At each point the address latch
            // is set first, then the T1 and T2 data latches for that filter, and then the address
            // is incremented. The loop bound is compared as a double, so a stop of 3.5 writes
            // points 0 to 3.
            int currIndex = 0;
            // for each filter
            for (int i = 0; i < MAX_FILTERS; i++)
            {
                // for each frequency point
                for (int j = 0; j < stop[i]; j++)
                {
                    // send VOFF1 and VOFF2 LUT address to HW.
                    RadOffsetLookupTableAddressLatch.Set((int)addr[i]);

                    // send data to hardware
                    switch (i)
                    {
                        // Case i selects filter i + 1, so case 0 drives the F1 latches and case 5
                        // the F6 latches. T1 data comes from ramOff1 and T2 data from ramOff2 at
                        // the same index.
                        case 0:
                            RadF1T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF1T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                        case 1:
                            RadF2T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF2T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                        case 2:
                            RadF3T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF3T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                        case 3:
                            RadF4T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF4T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                        case 4:
                            RadF5T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF5T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                        case 5:
                            RadF6T1OffsetLookupTableWriteDataLatch.Set((int)ramOff1[currIndex]);
                            RadF6T2OffsetLookupTableWriteDataLatch.Set((int)ramOff2[currIndex]);
                            break;
                    }
                    // After each filter, currIndex jumps to (i + 1) × 20, so each filter reads its
                    // own 20-entry block. Filter 3 (i = 2) with stop 5 reads entries 40–44. A stop
                    // above 20 reads into the next filter's block, and an index past 119 throws
                    // IndexOutOfRangeException.
                    currIndex++;

                    // increment lut address
                    addr[i]++;
                }
                // set current index to start of next filter in cal file
                currIndex = (i + 1) * 20;
            }
        }

        /// <summary>
        /// Program the Filter with the values in the RFPresel_F1_F3_Segment.
        /// </summary>
        /// 
        public void ProgramRFPreselector(RFPreselectorSegment rfpreselectorSegment)
        {
            //if Filter is enabled
            if (rfpreselectorSegment.RFPreselectorActive)
            {
                // Exact double equality chooses zero span. Only the center register is set and
                // sweeping is turned off; start, stop and rate latches keep their previous values.
                if (rfpreselectorSegment.StartFreq == rfpreselectorSegment.StopFreq)
                {
                    SweepEnable = false;
                    CenterFreqRegister = rfpreselectorSegment.StartFreqRegister;
                }
                else //if not zero-span
                {
                    if (rfpreselectorSegment.IsStepModeEnable)
                    {
                        StepModeSelect = true;
                        // Written directly on every call, with no cache, before the step start and
                        // step-size registers.
                        RadStepControlLatch.Set(0x0);
                        StartFreqRegister = rfpreselectorSegment.StartFreqRegister;
                        // These step latches are written straight from the segment's register
                        // values, so they are rewritten even when unchanged.
                        RadStartStepExtendedFrequencyLatch.Set(rfpreselectorSegment.ExtendedStartStepFreqRegister);
                        RadStepRateHighLatch.Set(rfpreselectorSegment.StepSizeMSBRegister);
                        RadStepRateLowLatch.Set(rfpreselectorSegment.StepSizeLSBRegister);
                    }
                    else
                    {
                        // Swept mode writes both start and stop registers through the cached
                        // properties.
                        StepModeSelect = false;
                        StartFreqRegister = rfpreselectorSegment.StartFreqRegister;
                        StopFreqRegister = rfpreselectorSegment.StopFreqRegister;
                    }
                    // The shared tail runs for both step and sweep modes: rate, band, enable, then
                    // delay, in that order.
                    SweepRateRegister = rfpreselectorSegment.SweepRateRegister;
                    BandSelect = rfpreselectorSegment.Band;
                    SweepEnable = true;
                    INTSweepDelayRegister = rfpreselectorSegment.DelayAfterINT_SWPRegister;
                }
                // The strobe is pulsed for zero span and sweeps alike, after all registers for the
                // segment are written. Inactive segments get no strobe.
                ResetSweepStrobe();
            }
        }
        #endregion

        #region Programmable Control versions

        /// <remarks>
        /// Checks if the HW is capable of Programmable Control
        /// </remarks>
        public override bool IsProgramable()
        {
            // Returns false when no ILB controller was found in Bind.
            bool pgmble = false;
            if (m_BusCtrl != null)
            {
                // Three conditions must hold: the controller reports JTAG capability, the JTAG
                // port latch is bound, and the control code version is at least
                // FirstProgramableVersion. The && chain stops at the first false.
                pgmble = m_BusCtrl.JTAGcapable() && RadJTAGioPort.Bound &&
                         ProgramableControlCode >= (ushort)ProgSupport.FirstProgramableVersion;
            }
            return pgmble;
        }

        /// <summary>
        /// The JTAG path hands the source file and the JTAG port latch to the bus controller;
        /// otherwise the base class handles the update.
        /// </summary>
        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                m_BusCtrl.AssemblyUpdate(srcFile, RadJTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }
        #endregion

        /// <summary>
        /// Sorts file numbers into tuning images (slope and offset, both tune voltages) and RAM
        /// offset images. Each helper then picks the matching EEPROM latch.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case (EepromCalDataEnum.V1TuningSlopeFileNum):
                case (EepromCalDataEnum.V2TuningSlopeFileNum):
                case (EepromCalDataEnum.V1TuningOffsetFileNum):
                case (EepromCalDataEnum.V2TuningOffsetFileNum):
                    WriteTuningAlignEepromData(fileN, file);
                    break;
                case (EepromCalDataEnum.V1RamOffsetFileNum):
                case (EepromCalDataEnum.V2RamOffsetFileNum):
                    WriteRamAlignEepromData(fileN, file);
                    break;
                // Unsupported file numbers are traced at Information level and otherwise ignored;
                // no exception reaches the caller.
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        String.Format("RadiatedFilterControl::WriteCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }
        
        /// <summary>
        /// Same routing as WriteCalFile, toward the read helpers.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case (EepromCalDataEnum.V1TuningSlopeFileNum):
                case (EepromCalDataEnum.V2TuningSlopeFileNum):
                case (EepromCalDataEnum.V1TuningOffsetFileNum):
                case (EepromCalDataEnum.V2TuningOffsetFileNum):
                    ReadTuningAlignEepromData(fileN, file);
                    break;
                case (EepromCalDataEnum.V1RamOffsetFileNum):
                case (EepromCalDataEnum.V2RamOffsetFileNum):
                    ReadRamAlignEepromData(fileN, file);
                    break;
                // An unsupported number leaves the passed file untouched.
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        String.Format("RadiatedFilterControl::ReadCalFile(): File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh 24-byte image, fills it from the cal file, stamps a checksum and writes
        /// it. Throws when the file does not have exactly nine indices or contains an index outside
        /// 0–8.
        /// </summary>
        protected virtual void WriteTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            VTuningAlignEepromData wBuffer;
            switch (fileN)
            {
                case (EepromCalDataEnum.V1TuningSlopeFileNum):
                    // VTUNINGCOEFFLEN / sizeof(ushort) = 12 / 2 = 6 coefficients in a 24-byte
                    // latch.
                    wBuffer = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V2TuningSlopeFileNum):
                    wBuffer = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V1TuningOffsetFileNum):
                    wBuffer = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V2TuningOffsetFileNum):
                    wBuffer = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                // Not reached through WriteCalFile, which only forwards tuning numbers; a direct
                // call with another number returns without writing.
                default:
                    return;
            }

            // Checks the count, not the values. Nine indices pass this check even with gaps or
            // repeats, but any value outside 0–8 still throws in the loop below.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastTuningIndex + 1)
            {
                string strDataTableCount = String.Format("RadiatedFilterControl::WriteTuningAlignEepromData({0}): DataTable count error", file.FileName);
                throw (new System.Exception(strDataTableCount));
            }

            // Order does not matter; each index writes its own field, and a repeated index simply
            // overwrites it.
            foreach (int idx in file.Indices)
            {
                double data = file[idx];
                switch (idx)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Temperature is stored in hundredths, rounded by adding 0.5 before the
                        // cast, then byte-swapped to network order: 23.456 gives 2345.6 + 0.5 =
                        // 2346.1, stored as 2346.
                        wBuffer.VTuningTemp = IPAddress.HostToNetworkOrder((short)((data * 100.0) + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        // EepromConverter packs the cal value into a UInt64 for the 8-byte
                        // timestamp field.
                        wBuffer.VTuningDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(data, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        // Positions 2–7 fill coefficients 0–5; the cast to ushort drops the
                        // fraction, so 1234.9 is stored as 1234.
                        if (idx >= EepromCalDataEnum.FirstTuningIndex && idx <= EepromCalDataEnum.LastTuningIndex)
                        {
                            wBuffer.VTuningCoefficients[idx - EepromCalDataEnum.FirstTuningIndex] = (ushort)data;
                        }
                        else if (idx < EepromCalDataEnum.FirstTuningIndex || idx > EepromCalDataEnum.CalFileLastTuningIndex)
                        {
                            // Any index below 2 that was not 0 or 1, or above 8, aborts before
                            // anything is written to EEPROM.
                            string strDataTableOverflow = String.Format("RadiatedFilterControl::WriteTuningAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw (new System.Exception(strDataTableOverflow));
                        }
                        // Position 8 reaches this break without effect.
                        break;
                }
            }
            // The checksum is computed only after every field is filled, then byte-swapped like
            // the temperature so it lands in network order.
            wBuffer.CheckSum = IPAddress.HostToNetworkOrder(wBuffer.ComputeCheckSum());
            wBuffer.Write();
        }
        
        /// <summary>
        /// Reads the EEPROM image, checks its checksum and copies its fields into the cal file.
        /// Requires the same nine-index file shape as the write side.
        /// </summary>
        protected virtual void ReadTuningAlignEepromData(int fileN, BasicCalFile file)
        {
            VTuningAlignEepromData rBuffer;
            switch (fileN)
            {
                case (EepromCalDataEnum.V1TuningSlopeFileNum):
                    rBuffer = new VTuningAlignEepromData(RadV1TuningSlopeEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V2TuningSlopeFileNum):
                    rBuffer = new VTuningAlignEepromData(RadV2TuningSlopeEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V1TuningOffsetFileNum):
                    rBuffer = new VTuningAlignEepromData(RadV1TuningOffsetEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                case (EepromCalDataEnum.V2TuningOffsetFileNum):
                    rBuffer = new VTuningAlignEepromData(RadV2TuningOffsetEEProm, VTUNINGCOEFFLEN / sizeof(ushort), VTUNINGBYTELEN);
                    break;
                default:
                    return;
            }

            // The shape is checked before touching hardware, so a bad file throws without an
            // EEPROM read.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastTuningIndex + 1)
            {
                string strDataTableCount = String.Format("RadiatedFilterControl::ReadTuningAlignEepromData({0}): DataTable count error", file.FileName);
                throw (new System.Exception(strDataTableCount));
            }

            // The stored checksum is swapped back to host order before it is compared with a fresh
            // computation. A mismatch throws with the latch name and leaves the file unchanged.
            rBuffer.Read();
            if (IPAddress.NetworkToHostOrder(rBuffer.CheckSum) != rBuffer.ComputeCheckSum())
            {
                string strChkSum = String.Format("RadiatedFilterControl::ReadTuningAlignEepromData(): {0} Checksum failure",
                    rBuffer.EepromLatch.Name);
                throw new Exception(strChkSum);
            }
            foreach (int idx in file.Indices)
            {
                switch (idx)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Undoes the write-side scaling: a stored 2346 reads back as 23.46.
                        file[idx] = ((double)(IPAddress.NetworkToHostOrder(rBuffer.VTuningTemp)) / 100.0);
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        // EepromConverter turns the stored UInt64 back into the cal-file double.
                        file[idx] = EepromConverter.ConvertEepromDataToCalData(rBuffer.VTuningDateTime);
                        break;
                    default:
                        if (idx >= EepromCalDataEnum.FirstTuningIndex && idx <= EepromCalDataEnum.LastTuningIndex)
                        {
                            // Coefficients come back as whole numbers, because the fraction was
                            // dropped when they were written.
                            file[idx] = ((double)rBuffer.VTuningCoefficients[idx - EepromCalDataEnum.FirstTuningIndex]);
                        }
                        else if (idx < EepromCalDataEnum.FirstTuningIndex || idx > EepromCalDataEnum.CalFileLastTuningIndex)
                        {
                            // Position 8 is left as it was in the file; indices outside 0–8 throw
                            // even though the image was already read.
                            string strDataTableOverflow = String.Format("RadiatedFilterControl::ReadTuningAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw (new System.Exception(strDataTableOverflow));
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// RAM offset counterpart of WriteTuningAlignEepromData. It needs exactly 142 indices and
        /// stores positions 2–121 as 120 coefficients.
        /// </summary>
        protected virtual void WriteRamAlignEepromData(int fileN, BasicCalFile file)
        {
            VRamOffsetAlignEepromData wBuffer;
            switch (fileN)
            {
                case (EepromCalDataEnum.V1RamOffsetFileNum):
                    // 240 / 2 = 120 coefficients in a 252-byte latch.
                    wBuffer = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, VRAMOFFSETCOEFFLEN / sizeof(ushort), VRAMOFFSETBYTELEN);
                    break;
                case (EepromCalDataEnum.V2RamOffsetFileNum):
                    wBuffer = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, VRAMOFFSETCOEFFLEN / sizeof(ushort), VRAMOFFSETBYTELEN);
                    break;
                default:
                    return;
            }

            // 141 + 1 = 142 entries are required.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastRamOffsetIndex + 1)
            {
                string strDataTableCount = String.Format("RadiatedFilterControl::WriteRamAlignEepromData({0}): DataTable count error", file.FileName);
                throw (new System.Exception(strDataTableCount));
            }

            foreach (int idx in file.Indices)
            {
                double data = file[idx];
                switch (idx)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Same hundredths scaling and byte swap as the tuning temperature.
                        wBuffer.VRamOffsetTemp = IPAddress.HostToNetworkOrder((short)((data * 100.0) + 0.5));
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        wBuffer.VRamOffsetDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(data, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        if (idx >= EepromCalDataEnum.FirstRamOffsetIndex && idx <= EepromCalDataEnum.LastRamOffsetIndex)
                        {
                            // Position idx maps to coefficient idx − 2, so position 121 fills the
                            // last slot, 119.
                            wBuffer.VRamOffsetCoefficients[idx - EepromCalDataEnum.FirstRamOffsetIndex] = (ushort)data;
                        }
                        // A separate if, but its range cannot overlap the branch above, so
                        // positions 122–141 fall through unused and only indices outside 0–141
                        // throw.
                        if (idx < EepromCalDataEnum.FirstRamOffsetIndex || idx > EepromCalDataEnum.CalFileLastRamOffsetIndex)
                        {
                            string strDataTableOverflow = String.Format("RadiatedFilterControl::WriteRamAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw (new System.Exception(strDataTableOverflow));
                        }
                        break;
                }
            }
            // Computed after the loop, so the checksum covers the final field values.
            wBuffer.CheckSum = IPAddress.HostToNetworkOrder(wBuffer.ComputeCheckSum());
            wBuffer.Write();
        }
        
        /// <summary>
        /// RAM offset counterpart of ReadTuningAlignEepromData, with the 142-index shape check and
        /// the same checksum rule.
        /// </summary>
        protected virtual void ReadRamAlignEepromData(int fileN, BasicCalFile file)
        {
            VRamOffsetAlignEepromData rBuffer;
            switch (fileN)
            {
                case (EepromCalDataEnum.V1RamOffsetFileNum):
                    rBuffer = new VRamOffsetAlignEepromData(RadV1RamOffsetEEProm, VRAMOFFSETCOEFFLEN / sizeof(ushort), VRAMOFFSETBYTELEN);
                    break;
                case (EepromCalDataEnum.V2RamOffsetFileNum):
                    rBuffer = new VRamOffsetAlignEepromData(RadV2RamOffsetEEProm, VRAMOFFSETCOEFFLEN / sizeof(ushort), VRAMOFFSETBYTELEN);
                    break;
                default:
                    return;
            }

            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.CalFileLastRamOffsetIndex + 1)
            {
                string strDataTableCount = String.Format("RadiatedFilterControl::ReadRamAlignEepromData({0}): DataTable count error", file.FileName);
                throw (new System.Exception(strDataTableCount));
            }

            // The checksum is verified before any field is copied into the file.
            rBuffer.Read();
            if (IPAddress.NetworkToHostOrder(rBuffer.CheckSum) != rBuffer.ComputeCheckSum())
            {
                string strChkSum = String.Format("RadiatedFilterControl::ReadRamAlignEepromData(): {0} Checksum failure",
                    rBuffer.EepromLatch.Name);
                throw new Exception(strChkSum);
            }
            foreach (int idx in file.Indices)
            {
                switch (idx)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // A stored value of 2346 reads back as 23.46.
                        file[idx] = ((double)(IPAddress.NetworkToHostOrder(rBuffer.VRamOffsetTemp)) / 100.0);
                        break;
                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[idx] = EepromConverter.ConvertEepromDataToCalData(rBuffer.VRamOffsetDateTime);
                        break;
                    default:
                        if (idx >= EepromCalDataEnum.FirstRamOffsetIndex && idx <= EepromCalDataEnum.LastRamOffsetIndex)
                        {
                            // Coefficients 0–119 return to positions 2–121; positions 122–141 keep
                            // their prior file values.
                            file[idx] = ((double)rBuffer.VRamOffsetCoefficients[idx - EepromCalDataEnum.FirstRamOffsetIndex]);
                        }
                        // Positions outside 0–141 throw after earlier positions may already have
                        // been written into the file.
                        if (idx < EepromCalDataEnum.FirstRamOffsetIndex || idx > EepromCalDataEnum.CalFileLastRamOffsetIndex)
                        {
                            string strDataTableOverflow = String.Format("RadiatedFilterControl::ReadRamAlignEepromData({0}): DataTable overflow", file.FileName);
                            throw (new System.Exception(strDataTableOverflow));
                        }
                        break;
                }
            }
        }
    }
}
