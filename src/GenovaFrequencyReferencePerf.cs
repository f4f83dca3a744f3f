/*
 * Drives a frequency reference board and its second-LO daughter board through hardware latches. It
 * selects the 10 MHz timebase source, configures the 100 MHz VCXO loop, routes the counters and
 * outputs, and tracks lock and reference-detection status. Bind wires the latches, finds the
 * "SecondLO" daughter board, hooks its interrupt and subscribes to calibration file changes; Init
 * then programs defaults and arms interrupts from the live real-time status. Both boards handle
 * interrupts the same way: arm the edge opposite to the current state, and on each edge swap which
 * bit of the pair is armed and publish the new state to bh. SetTimebaseState performs every
 * timebase switch, recomputing the loop gain from the tuning-curve coefficients and waiting for
 * lock, while PotsData, ReadCalFile and WriteCalFile move calibration data between EEPROM and cal
 * files.
 */
namespace HADS
{
    #region Using declarations

    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Linq;

    using Agilent.Physics;
    using AlignDataTables;
    using AlignDef.Locators;
    using Agilent.Physics.DataAccess;
    using Agilent.Physics.API;
    using Agilent.SA.XA.RMP;
    using Agilent.SA.XA.BPF;
    using Agilent.SA.XA.HighBand;
    using Agilent.SA.Vision;
    using Agilent.SA.Vision.BB;
    using Agilent.SA.BackusDsp;
    using Agilent.CommonBBTest.HWControl;
    using Agilent.PhysicsTools.MIP.Util;
    using Agilent.Physics.Logging;
    using Agilent.Physics.Timing;
    using Agilent.Physics.Diagnostics.ConsoleTests;
    using Agilent.PhysicsTools.Common.Loggers.ControlStateLogging;
    using Agilent.PhysicsTools.Common.Waveforms;
    using Agilent.PhysicsTools.Common.Waveforms.Tsg3Gpp;
    using Agilent.PhysicsTools.Common.Waveforms.Tsg3Gpp.Cdma2000;
    using Agilent.PhysicsTools.Common.Waveforms.Tsg3Gpp.TDSCDMA;
    using Agilent.PhysicsTools.BBPowerSupply;
    using Agilent.PhysicsTools.Common.Env.Environment;
    using Agilent.PhysicsTools.Common;
	using Agilent.SAPhysics.Agai;
	using Agilent.SAPhysics.DataAccess;
	using Acq = Agilent.SAPhysics.Acquisition.Waveforms;
	using Agilent.SAPhysics.Common.Rpg.FrequencyReference;
    using AlignDef.Locators.Adapter;

	using Agilent.SAPhysics.Physics.SAAcquisitionService;
	using Agilent.SAPhysics.Physics.SAAcquisitionService.AcquisitionService;
	using Agilent.SAPhysics.Physics.SAAlignService;
	using Agilent.SAPhysics.Physics.SAMeasureService;
	using Agilent.SAPhysics.Physics.SARFSource;
	using Agilent.SAPhysics.Physics.SARFSource.SARFSourceService;
	using Physics.RFBBSourceService;
	using Agilent.SAPhysics.Physics.SAStreamingStorageService;
	using Services;

    using Agilent.SAPhysics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.SAPhysics.AlignData.CalFiles.LoPerf;
    using Agilent.SAPhysics.AlignData.CalFiles.LoMultiplier;
    using Agilent.SAPhysics.Interfaces13.PsaBase;

    using Agilent.SAPhysics.Interfaces13.ExtSource;
    using Agilent.SAPhysics.Interfaces12;
    using Agilent.SAPhysics.Interfaces11;

    #endregion
    /// <summary>
    /// Shared state: m_sync makes the setters that test it write even when the value is unchanged,
    /// m_NeedPllGainCalc makes SetTimebaseState rerun its sequence, and the two lock flags are
    /// combined by both interrupt handlers into the overall lock status.
    /// </summary>
    public class GenovaFrequencyReferencePerf : GenovaFrequencyReference
    {
        /// <summary>
        /// In-memory image of the pots-adjust EEPROM record. The base is given a length of 10 while
        /// the working buffer holds 12 bytes, and the two pot settings sit at offsets 10 and 11,
        /// past that length.
        /// </summary>
        private class PotsData : EepromCalData
        {
            #region Constructors

            public PotsData(ManagedEepromLatch eepromLatch) :
                base(eepromLatch, MAINPOTSEEPROMBYTELEN)
            {
                // Replaces the buffer with a 12-byte one so the pot bytes at offsets 10 and 11 fit
                // beyond the 10 bytes given to the base.
                m_EepromData = new byte[MAINPOTSDATABYTELEN];
            }
            #endregion

            #region Properties
            /// <summary>
            /// Timestamp of the last pots adjustment, kept as the raw 8 bytes at buffer offsets 2
            /// through 9.
            /// </summary>
            public UInt64 DateTime;
            public byte RefLoCenterPot;
            public byte LoMultAlcLevelPot;

            #endregion

            #region Abstract SubClass methods

            /// <summary>
            /// Moves values between the byte buffer and the three fields: offset 2 holds the 8-byte
            /// timestamp, offset 10 the reference LO center pot and offset 11 the LO multiplier ALC
            /// pot. Bytes 0 and 1 are left untouched in both directions.
            /// </summary>
            public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    RefLoCenterPot = m_EepromData[MAINVCXOTANK100MHZINDEX];
                    LoMultAlcLevelPot = m_EepromData[MAINALC300MHZINDEX];
                }
                else
                {
                    // BitConverter uses host byte order, the same order ToUInt64 uses in the other
                    // direction, so a round trip returns the same timestamp.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0,
                                    m_EepromData, 2, 8);
                    // The byte is widened to short and only the first of its two bytes is copied;
                    // on a little-endian host that first byte is the pot value itself.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)RefLoCenterPot), 0,
                                    m_EepromData, MAINVCXOTANK100MHZINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)LoMultAlcLevelPot), 0,
                                    m_EepromData, MAINALC300MHZINDEX, 1);
                }
            }

            /// <summary>
            /// Checksum over the whole 12-byte buffer including the pot offsets. m_ByteCount is
            /// raised to 12 only for the ComputeCheckSum call and then restored, so other base
            /// operations keep their configured length.
            /// </summary>
            public short ComputeFullChecksum()
            {
                int savedByteCount = m_ByteCount;
                m_ByteCount = MAINPOTSDATABYTELEN;
                short cksum = ComputeCheckSum();

                m_ByteCount = savedByteCount;

                return cksum;
            }
            #endregion
        }

        //-------------------
        // Constants
        //-------------------
        // To make sure the lines are pulled correctly  (based on C code)
        // when doing the diagmux on Xabis
        private const int DiagMux100MHZVoltageLatchValue = 4;
        /// <summary>
        /// Diagnostic mux selectors passed to ReadDiagADC by the three detector-voltage properties;
        /// all three readings share the scaling factor below.
        /// </summary>
        private const int DiagMuxInternalTimebaseVoltageLatchValue = 0x1;
        private const int DiagMuxExternalTimebaseVoltageLatchValue = 0x0;
        private const double TimebaseDetectorVoltageScaling = 0.1637;

        /// <summary>
        /// Buffer size of PotsData versus the length handed to its EepromCalData base; the pot
        /// offsets 10 and 11 lie past the 10-byte length but inside the 12-byte buffer.
        /// </summary>
        private const int MAINPOTSDATABYTELEN = 12;
        private const int MAINPOTSEEPROMBYTELEN = 10;
        private const int MAINVCXOTANK100MHZINDEX = 0xA;
        private const int MAINALC300MHZINDEX = 0xB;

        #region SubClass
        /// <summary>
        /// Hardware codes for the counter gate clock source latch. Codes 2 and 3 have no entry, so
        /// the property getter reports them as Default.
        /// </summary>
        private enum GateClockSourceControl
        {
            Default = 0,
            ExternalPPSReference = 1,      //PPS  
            System100MHzRefClock = 4,
            Internal10MHzTimebase = 5,
            ExternalRFReference = 6,       // RF input
            PhaseDet4800MHzOutput = 7,
        }

        /// <summary>
        /// Hardware codes for the counter clock source latch. There is no PPS entry here, and codes
        /// 1 to 3 read back as Default.
        /// </summary>
        private enum CounterClockSourceControl
        {
            Default = 0,
            System100MHzReferenceClock = 4,
            Internal10MHzTimebase = 5,
            ExternalReference = 6,        // RF input
            PhaseDet4800MHzOutput = 7,
        }
        #endregion

        //-------------------
        // Latches
        //-------------------

        public ManagedEepromLatch RefJTAGioPort;
        /// <summary>
        /// Latches declared for this board; Bind binds each of them, so none may be used before
        /// Bind has run.
        /// </summary>
        public ManagedLatch DisableExtRefPath;
        public ManagedLatch MaskUnlocks;

        //100MHzLoOutput
        public ManagedLatch Ref100MHZAAMPSWLatch;
        /// <summary>
        /// Amplifier switches for 100 MHz outputs A, B and C, driven by Ref100MHZOutputA/B/C; the B
        /// switch is also driven by Ref100MHZOutput.
        /// </summary>
        public ManagedLatch Ref100MHZBAMPSWLatch;
        public ManagedLatch Ref100MHZCAMPSWLatch;

        //100MHzPLL
        public ManagedLatch Ref100MHZPllMode0Latch;
        /// <summary>
        /// Together with the tune select latch, the three mode latches and the pole latch encode
        /// the loop mode; Ref100MHZPLLAmpMode lists the combinations.
        /// </summary>
        public ManagedLatch Ref100MHZPllMode1Latch;
        public ManagedLatch Ref100MHZPllMode2Latch;
        public ManagedLatch Ref100MHZPLLPoleLatch;
        public ManagedLatch RefVcxo100MHzPLLUnlockLatch;
        public ManagedLatch RefPLL100MHzSteeringDisableLatch;
        public ManagedLatch RefSyncPDInvertClkLatch;
        public ManagedLatch RefSyncMetaFFEnableLatch;
        public ManagedLatch RefSyncClkSelectLatch;
        public ManagedLatch RefVcxo100MHzPLLLoopGainAlignLatch;

        /// <summary>
        /// Bit 0 of the daughter board interrupt enable register is its SRQ enable; the mask
        /// properties strip it from incoming values and add it back when enabling.
        /// </summary>
        protected enum DaughterBoardStatusBitsEnable
        {
            REFDB_SRQEnable = 0x1
        }
        #region Priavte Enums and Structs

        /// <summary>
        /// Bit layout shared by the main board interrupt status, enable and clear registers. Most
        /// conditions have one bit per state, for example VCXOLocked 0x800 and VCXOUnlocked 0x1000,
        /// so the driver can arm just the edge it expects next. ExtRefDetection (0x1E) groups the
        /// four RF/PPS detect bits, ExtFreqRefValidStatus (0x18000000) the two validity bits, and
        /// LockStatus (0x61800) covers the VCXO pair plus 0x60000.
        /// </summary>
        private enum StatusBits : uint
        {
            SRQEnable               = 0x00000001,
            ExtRFRefDetected        = 0x00000002,
            ExtRFRefNotDetected     = 0x00000004,
            ExtPPSRefDetected       = 0x00000008,
            ExtPPSRefNotDetected    = 0x00000010,
            ExtRefDetection         = 0x0000001E,

            Internal10MHzTimebaseAlive  = 0x00000020,
            Internal10MHzTimebaseDead   = 0x00000040,

            InternalTimebaseUnlocked    = 0x00000100,
            InternalTimebaseLocked      = 0x00000080,

            VCXOUnlocked                = 0x00001000,
            VCXOLocked                  = 0x00000800,

            VCXO100MHzSignal    = 0x00000200,
            VCXO100MHzNoSignal  = 0x00000400,

            REF300MHzUnleveled = 0x00002000,
            REF300MHzLeveled   = 0x00004000,

            REF50MHzCalLeveled      =   0x00080000,
            REF50MHzCalUnLeveled    =   0x00100000,
            
            REF4800MHzCalLeveled    =   0x00200000,
            REF4800MHzCalUnLeveled  =   0x00400000,
            TimebaseDACUpdatedStatus= 0x00800000,

            ExtFreqRefValid         =   0x08000000,
            ExtFreqRefNotValid      =   0x10000000,
            ExtFreqRefValidStatus   =   0x18000000,

            /// <summary>
            /// RefUnlockedStatus and RefLockedStatus have the same values as VCXOUnlocked and
            /// VCXOLocked.
            /// </summary>
            RefUnlockedStatus = 0x00001000,
            RefLockedStatus = 0x00000800,
            LockStatus       = 0x00061800,

            TimebaseDACUpdatedInterrupt = 0x80000000, 
        }

        /// <summary>
        /// AND masks that remove one status pair from an enable mask. Each one is the complement of
        /// its pair: ClearVCXOInterrupt 0xFFFFE7FF clears 0x800 | 0x1000, and
        /// ClearSecondLOInterrupt 0xFFF9FFFF clears the daughter board's 0x20000 | 0x40000.
        /// </summary>
        private enum DisableInterruptEnums : uint
        {
            ClearVCXOInterrupt          =   0xFFFFE7FF,
            ClearSecondLOInterrupt      =   0xFFF9FFFF,
            ClearExtRFDetectedInterrupt =   0xFFFFFFF9,
            ClearExtPPSDetectedInterrupt =   0xFFFFFFE7,
            ClearExtFreqRefValidStatus  =   0xE7FFFFFF,
            Clear10MHzInternalTimebase  =   0xFFFFFF9F,

            Clear2400MHzVCOUsable       =   0xFCFFFFFF

        }

        /// <summary>
        /// Row indices and file numbers for the calibration routines. Timebase10MHzFreqDACIndex,
        /// RefLOCenteringPotIndex and LoPhaseDetSenseIndex all equal 1, so they are interchangeable
        /// at run time: a row index of 1 cast to this enum matches any case label written with any
        /// of the three.
        /// </summary>
        private enum EepromCalDataEnum
        {
            Timebase10MHzFreqDACIndex   = 1,
            RefLOCenteringPotIndex      = 1, //Index 0 is the file version
            LOMultALCLevelPotIndex      = 2,
            /// <summary>
            /// File numbers dispatched by ReadCalFile and WriteCalFile.
            /// </summary>
            PotsAdjustFileNum = 618,
            FaultDetectiveFileNum = 610,
            TimebaseFreqFileNum = 617,
            LoPhaseDetSenseIndex = 1  

       }

        /// <summary>
        /// Bit layout of the daughter board status registers. This class arms and handles only the
        /// second LO lock pair (0x20000/0x40000), and LockStatus (0x60000) is exactly that pair.
        /// </summary>
        private enum StatusBits_DaughterBoard
        {
            RF300MHzMultiLeveled = 0x00000800,
            RF300MHzMultiUnLeveled = 0x00001000,
            REF2400MHzLeveled = 0x00002000,
            REF2400MHzUnLeveled = 0x00004000,
            SecondLOLeveled = 0x00008000,
            SecondLOUnLeveled = 0x00010000,
            SecondLOUnlocked = 0x00040000,
            SecondLOLocked = 0x00020000,
            VCO2400MHzFrequencyHigh = 0x00200000,
            VCO2400MHzFrequencyLow = 0x00100000,
            VCO2400MHzLeveled = 0x20000000,
            VCO2400MHzUnLeveled = 0x40000000,
            VCO2400MHzUseable = 0x01000000,
            VCO2400MHzNotUseable = 0x02000000,
            VCO2400MHzCountReady = 0x10000000,
            RefUnlockedStatus = 0x00040000,
            RefLockedStatus = 0x00020000,
            LockStatus = 0x00060000
        }

        /// <summary>
        /// Bits of the main board real-time status latch. The setup routines and wait loops read
        /// these bits directly to learn the current condition, not a latched edge.
        /// </summary>
        private enum RealTimeStatus
        {
            RealTimeExtRFRefDetectedStatus = 0x2,
            RealTimeExtPPSRefDetectedStatus = 0x4,
            RealTimeInternal10MHzNoSignalStatus = 0x8,
            RealTimeVCXOUnlockStatus = 0x40,
            RealTimeExtRefFreqValidStatus = 0x100000
        }

        /// <summary>
        /// Daughter board real-time bit; the code treats it as set while the second LO is unlocked.
        /// </summary>
        private enum RealTimeStatus_DaughterBoard
        {
            RealTimeSecondLOUnlockStatus = 0x800
        }
        #endregion

        //-------------------
        // Member Variables
        //-------------------
        protected uint m_REFDB_SRQnMask = 0;
        /// <summary>
        /// Last known lock state of the second LO and of the VCXO. Every handler that updates
        /// either flag reports Locked to bh only when both are true.
        /// </summary>
        protected bool m_SecondLOLockStatus = true;
        protected bool m_VCXOLockStatus = true;

        //100MHz Loopbandwidth stuff
        private int  m_RefVcxo100MHzPLLLoopGainAlign = 0;
        /// <summary>
        /// Target bandwidth chosen by Calculate100MHZPllGainSetting: 60 for WideLoopBW and 15 for
        /// every other mode.
        /// </summary>
        private double m_Target100MHzLoopBW = 0;

        /// <summary>
        /// Set in Bind once the SecondLOPerf daughter board has been found.
        /// </summary>
        private bool m_ValidHardware = false;
        
        /// <summary>
        /// Cached states for the latch-backed properties below. Each property compares against its
        /// cache to skip redundant latch writes, and some also write whenever m_sync is set.
        /// </summary>
        private bool   m_ExtRefPathDisabled = false;
        
        private bool   m_Ref100MHZOutputA = false;
        private bool   m_Ref100MHZOutputB = false;
        private bool   m_Ref100MHZOutputC = false;
        private bool   m_Ref100MHZOutput = false;
        
        private bool   m_Ref100MHZPLLAmpMode0 = false;
        private bool   m_Ref100MHZPLLAmpMode1 = false;
        private bool   m_Ref100MHZPLLAmpMode2 = false;
        private bool   m_Ref100MHZPLLUnlockSrc = false;
        private bool   m_RefPLL100MHzSteeringDisable = false;
        private bool   m_Ref100MHZPLLPole = false;
        private bool   m_RefSyncPDInvertClk = false;
        private bool   m_RefSyncMetaFFEnable = false;
        private bool   m_RefSyncClkSelect = false;
        /// <summary>
        /// Daughter board found in Bind; every daughter board interrupt access and the 2400 MHz
        /// output go through it, and it stays null until Bind has run.
        /// </summary>
        SecondLOPerf m_SecondLOPerf = null;
        private Ref100MHZTuneSource m_Ref100MHZTuneSelect = Ref100MHZTuneSource.InternalPLL;
        /// <summary>
        /// Keeps the delegate that Bind attached to the bus controller's SRQnInterrupt event.
        /// </summary>
        private System.EventHandler m_EventHandler;

        //-----------------
        // Construct
        //-----------------
        public GenovaFrequencyReferencePerf()
        {
            // Eight tuning-curve coefficients, filled by VCXOTuningCurveRowChanged and
            // differentiated by DetermineSlopeAtTuneVoltage. Until a cal row arrives they are all
            // zero, which makes the slope fall back to 170.
            m_TuningCurveCoefficients = new double[8];
            // Both loops count as locked until SetupInterruptRegister reads the real status.
            m_SecondLOLockStatus = true;
            m_VCXOLockStatus = true;
			m_ExtRefPulseCapable = true;
        }
            
        /// <summary>
        /// Lower count limit for the external reference counter, written to RefExtCountLowLimit
        /// truncated to UInt32. It is written when the value changes or while m_sync is set;
        /// UpdateExternalReferenceState derives it from the external reference frequency.
        /// </summary>
        public override double ExtCountLowLimit
        {
            get
            {
                return m_ExtCountLowLimit;
            }
            set
            {
                if ((m_ExtCountLowLimit != value) || m_sync)
                {
                    m_ExtCountLowLimit = value;
                    RefExtCountLowLimit.Set((UInt32)value);
                }
            }
        }

        /// <summary>
        /// Upper count limit, with the same write rule and UInt32 truncation as ExtCountLowLimit.
        /// </summary>
        public override double ExtCountHighLimit
        {
            get
            {
                return m_ExtCountHighLimit;
            }

            set
            {
                if ((m_ExtCountHighLimit != value) || m_sync)
                {
                   m_ExtCountHighLimit = value;
                   RefExtCountHighLimit.Set((UInt32)value);
                }
            }
        }

        /// <summary>
        /// The gate length enum is written as its integer code and read back by casting the latch
        /// value.
        /// </summary>
        public override CounterGateLength RefGeneralPurposeCounterGateLength
        {
            set
            {
                RefGeneralCounterGateLength.Set((UInt32)value);
            }
            get
            {
                return (CounterGateLength)RefGeneralCounterGateLength.Value;
            }
        }

        /// <summary>
        /// Maps the public clock source onto the codes in CounterClockSourceControl. A value with
        /// no case writes nothing, and the getter maps any unknown hardware code back to Default.
        /// </summary>
        public override CounterClockSource RefGeneralPurposeCounterClockSource
        {
            set
            {
                switch (value)
                {
                    case CounterClockSource.Default:
                            RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.Default);
                            break;
                    case CounterClockSource.System100MHzRefClock:
                            RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.System100MHzReferenceClock);
                            break;
                    case CounterClockSource.Internal10MHzTimebase:
                            RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.Internal10MHzTimebase);
                            break;
                    case CounterClockSource.ExternalReference:
                            RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.ExternalReference);
                            break;
                    case CounterClockSource.PhaseDet4800MHzOutput:
                            RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.PhaseDet4800MHzOutput);
                            break;
                    default:
                            break;
                }
            }

            get
            {
                CounterClockSource retVal = CounterClockSource.Default;
                CounterClockSourceControl source = (CounterClockSourceControl)RefGeneralCounterClockSource.Value;

                switch (source)
                {
                    case CounterClockSourceControl.Default:
                        retVal = CounterClockSource.Default;
                        break;
                    case CounterClockSourceControl.System100MHzReferenceClock:
                        retVal = CounterClockSource.System100MHzRefClock;
                        break;
                    case CounterClockSourceControl.Internal10MHzTimebase:
                        retVal = CounterClockSource.Internal10MHzTimebase;
                        break;
                    case CounterClockSourceControl.ExternalReference:
                        retVal = CounterClockSource.ExternalReference;
                        break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:
                        retVal = CounterClockSource.PhaseDet4800MHzOutput;
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Same mapping for the gate clock, which adds ExternalPPSReference (code 1) and writes a
        /// byte.
        /// </summary>
        public override CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            set
            {
                switch (value)
                {
                    case CounterGateClockSource.Default:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.Default);
                            break;
                    case CounterGateClockSource.ExternalPPSReference:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.ExternalPPSReference);
                            break;
                    case CounterGateClockSource.System100MHzRefClock:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.System100MHzRefClock);
                            break;
                    case CounterGateClockSource.Internal10MHzTimebase:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.Internal10MHzTimebase);
                            break;
                    case CounterGateClockSource.ExternalRFReference:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.ExternalRFReference);
                            break;
                    case CounterGateClockSource.PhaseDet4800MHzOutput:
                            RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.PhaseDet4800MHzOutput);
                            break;
                    default:
                            break;
                }
            }

            get
            {
                CounterGateClockSource retVal = CounterGateClockSource.Default;
                GateClockSourceControl source = (GateClockSourceControl)RefGeneralCounterGateClockSource.Value;

                switch (source)
                {
                    case GateClockSourceControl.Default:
                        retVal = CounterGateClockSource.Default;
                        break;
                    case GateClockSourceControl.ExternalPPSReference:
                        retVal = CounterGateClockSource.ExternalPPSReference;
                        break;
                    case GateClockSourceControl.System100MHzRefClock:
                        retVal = CounterGateClockSource.System100MHzRefClock;
                        break;
                    case GateClockSourceControl.Internal10MHzTimebase:
                        retVal = CounterGateClockSource.Internal10MHzTimebase;
                        break;
                    case GateClockSourceControl.ExternalRFReference:
                        retVal = CounterGateClockSource.ExternalRFReference;
                        break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:
                        retVal = CounterGateClockSource.PhaseDet4800MHzOutput;
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Write-only; 1 disables the external reference path. It writes only on a change or while
        /// m_sync is set, so m_ExtRefPathDisabled must stay in step with the hardware.
        /// </summary>
        public override bool DisableExternalReferencePath
        {
            set
            {
                if ((m_ExtRefPathDisabled != value) || m_sync)
                {
                    m_ExtRefPathDisabled = value;
                    if (m_ExtRefPathDisabled)
                        DisableExtRefPath.Set(1);
                    else
                        DisableExtRefPath.Set(0);
                }
            }
        }

        /// <summary>
        /// Write-only and uncached: every assignment writes MaskUnlocks.
        /// </summary>
        public override bool MaskOscillatorUnlocks
        {
            set
            {
                if (value)
                    MaskUnlocks.Set(1);
                else
                    MaskUnlocks.Set(0);
            }
        }

        /// <summary>
        /// Switches the 100 MHz synthesizer output amplifier power and applies the same value to
        /// output B's amplifier switch, so Ref100MHZOutputB reflects this setting afterwards.
        /// </summary>
        public override bool Ref100MHZOutput
        {
            get
            {
                return (m_Ref100MHZOutput);
            }
            set
            {
                m_Ref100MHZOutput = value;
                Ref100MHZSynOutAmpPwrLatch.Set(value ? 1 : 0);
                Ref100MHZOutputB = value;
            }
        }

        /// <summary>
        /// Writes the latch only on a change or while m_sync is set.
        /// </summary>
        public bool Ref100MHZOutputA
        {
            get
            {
                return (m_Ref100MHZOutputA);
            }
            set
            {
                if ((m_Ref100MHZOutputA != value) || m_sync)
                {
                    m_Ref100MHZOutputA = value;
                    Ref100MHZAAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }


        /// <summary>
        /// Also set by Ref100MHZOutput; same change-or-m_sync write rule.
        /// </summary>
        public bool Ref100MHZOutputB
        {
            get
            {
                return (m_Ref100MHZOutputB);
            }
            set
            {
                if ((m_Ref100MHZOutputB != value) || m_sync)
                {
                    m_Ref100MHZOutputB = value;
                    Ref100MHZBAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }


        /// <summary>
        /// Same change-or-m_sync write rule as outputs A and B.
        /// </summary>
        public bool Ref100MHZOutputC
        {
            get
            {
                return (m_Ref100MHZOutputC);
            }
            set
            {
                if ((m_Ref100MHZOutputC != value) || m_sync)
                {
                    m_Ref100MHZOutputC = value;
                    Ref100MHZCAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }


        /// <summary>
        /// Applies a loop mode as a set of latches (mode bits 2,1,0, tune select, pole).
        /// ManualTuning is 0,0,1 with tune select 1 and pole 1; MiddleLoopBW is 0,1,0 with both 0;
        /// WideLoopBW and XWideLoopBW are 1,1,0 with tune select 0 and pole 1. NarrowLoopBW and any
        /// other mode have no case, so they only update the cached mode and leave the latches
        /// unchanged.
        /// </summary>
        public override Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            set
            {
                // Does not test m_sync, so the cached mode is never rewritten. The Mode0/1/2 and
                // pole properties keep separate caches that this setter does not update.
                if (m_Ref100MHZPLLAmpMode != value) 
                {
                    m_Ref100MHZPLLAmpMode = value; 
                    switch (value)
                    {
                        case Vcxo100MHzPLLMode.ManualTuning:
                            Ref100MHZPllMode2Latch.Set(0);
                            Ref100MHZPllMode1Latch.Set(0);
                            Ref100MHZPllMode0Latch.Set(1);
                            Ref100MHZTuneSelLatch.Set(1);
                            Ref100MHZPLLPoleLatch.Set(1);
                            break;
                        case Vcxo100MHzPLLMode.MiddleLoopBW:
                            Ref100MHZPllMode2Latch.Set(0);
                            Ref100MHZPllMode1Latch.Set(1);
                            Ref100MHZPllMode0Latch.Set(0);
                            Ref100MHZTuneSelLatch.Set(0);
                            Ref100MHZPLLPoleLatch.Set(0);
                            break;
                        case Vcxo100MHzPLLMode.WideLoopBW:
                        case Vcxo100MHzPLLMode.XWideLoopBW:
                            Ref100MHZPllMode2Latch.Set(1);
                            Ref100MHZPllMode1Latch.Set(1);
                            Ref100MHZPllMode0Latch.Set(0);
                            Ref100MHZTuneSelLatch.Set(0);
                            Ref100MHZPLLPoleLatch.Set(1);
                            break;
                    }
                }
            }

            get
            {
                return (m_Ref100MHZPLLAmpMode);
            }
        }

        /// <summary>
        /// Sets mode bit 0 directly; true also forces tune select to 1, which the mode table pairs
        /// with manual tuning, while false clears only bit 0.
        /// </summary>
        public bool Ref100MHZPLLAmpMode0
        {
            get
            {
                return (m_Ref100MHZPLLAmpMode0);
            }
            set
            {
                if (m_Ref100MHZPLLAmpMode0 != value)
                {
                    m_Ref100MHZPLLAmpMode0 = value;
                    if (value)
                    {
                        Ref100MHZPllMode0Latch.Set(1);
                        Ref100MHZTuneSelLatch.Set(1);
                    }
                    else
                    {
                        Ref100MHZPllMode0Latch.Set(0);
                    }
                }
            }
        }

        /// <summary>
        /// True sets bit 1 and clears bit 0, the MiddleLoopBW bit pattern; false clears only bit 1.
        /// </summary>
        public bool Ref100MHZPLLAmpMode1
        {
            get
            {
                return (m_Ref100MHZPLLAmpMode1);
            }
            set
            {
                if (m_Ref100MHZPLLAmpMode1 != value)
                {
                    m_Ref100MHZPLLAmpMode1 = value;
                    if (value)
                    {
                        Ref100MHZPllMode1Latch.Set(1);
                        Ref100MHZPllMode0Latch.Set(0);
                    }
                    else
                    {
                        Ref100MHZPllMode1Latch.Set(0);
                    }
                }
            }
        }

        /// <summary>
        /// True sets bits 2 and 1 and clears bit 0, the wide-loop bit pattern; false clears only
        /// bit 2.
        /// </summary>
        public bool Ref100MHZPLLAmpMode2
        {
            get
            {
                return (m_Ref100MHZPLLAmpMode2);
            }
            set
            {
                if (m_Ref100MHZPLLAmpMode2 != value)
                {
                    m_Ref100MHZPLLAmpMode2 = value;
                    if (value)
                    {
                        Ref100MHZPllMode2Latch.Set(1);
                        Ref100MHZPllMode1Latch.Set(1);
                        Ref100MHZPllMode0Latch.Set(0);
                    }
                    else
                    {
                        Ref100MHZPllMode2Latch.Set(0);
                    }
                }
            }
        }

        public bool Ref100MHZPLLPole
        {
            get
            {
                return (m_Ref100MHZPLLPole);
            }
            set
            {
                if (m_Ref100MHZPLLPole != value)
                {
                    m_Ref100MHZPLLPole = value;
                    Ref100MHZPLLPoleLatch.Set(value ? 1 : 0);
                }
            }
        }
        
        /// <summary>
        /// Drives RefVcxo100MHzPLLUnlockLatch. SetTimebaseState forces it true during a switch and
        /// restores the previous value afterwards.
        /// </summary>
        public bool Ref100MHZPLLUnlockSrc
        {
            get
            {
                return (m_Ref100MHZPLLUnlockSrc);
            }
            set
            {
                if (m_Ref100MHZPLLUnlockSrc != value)
                {
                    m_Ref100MHZPLLUnlockSrc = value;
                    RefVcxo100MHzPLLUnlockLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool RefPLL100MHzSteeringDisable
        {
            get
            {
                return (m_RefPLL100MHzSteeringDisable);
            }
            set
            {
                if (m_RefPLL100MHzSteeringDisable != value)
                {
                    m_RefPLL100MHzSteeringDisable = value;
                    RefPLL100MHzSteeringDisableLatch.Set(value ? 1 : 0);
                }
            }
        }
        public bool RefSyncPDInvertClk
        {
            get
            {
                return (m_RefSyncPDInvertClk);
            }
            set
            {
                if (m_RefSyncPDInvertClk != value)
                {
                    m_RefSyncPDInvertClk = value;
                    RefSyncPDInvertClkLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool RefSyncMetaFFEnable
        {
            get
            {
                return (m_RefSyncMetaFFEnable);
            }
            set
            {
                if (m_RefSyncMetaFFEnable != value)
                {
                    m_RefSyncMetaFFEnable = value;
                    RefSyncMetaFFEnableLatch.Set(value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Loop gain code written by Calculate100MHZPllGainSetting; Init starts it at 128.
        /// </summary>
        public int RefVcxo100MHzPLLLoopGainAlign
        {
            get
            {
                return (m_RefVcxo100MHzPLLLoopGainAlign);
            }

            set
            {
                if (m_RefVcxo100MHzPLLLoopGainAlign != value)
                {
                    m_RefVcxo100MHzPLLLoopGainAlign = value;
                    RefVcxo100MHzPLLLoopGainAlignLatch.Set(value);
                }
            }
        }

		/// <summary>
		/// Always 16. The getter also stores that value in the base field, so code reading the
		/// field directly sees the same value.
		/// </summary>
		public override int RefTimebaseDACBitness
		{
			 get
            {
                m_RefTimebaseDACBitness = 16;   // Single DAC  
                return m_RefTimebaseDACBitness;
            }
		}

		/// <summary>
		/// Always true, and the getter stores it in the base field as well.
		/// </summary>
		public override bool IsExtRefLockBWPathWideAvailable
		{
			get
			{
				m_IsExtRefLockBWPathWideAvailable = true;
				return m_IsExtRefLockBWPathWideAvailable;
			}
		}

		public bool RefSyncClkSelect
        {
            get
            {
                return (m_RefSyncClkSelect);
            }
            set
            {
                if (m_RefSyncClkSelect != value)
                {
                    m_RefSyncClkSelect = value;
                    RefSyncClkSelectLatch.Set(value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Selects how the 100 MHz VCXO is tuned. InternalPLL clears tune select and picks
        /// NarrowLoopBW; StaticTune sets tune select and picks ManualTuning, which also rewrites
        /// tune select, pole and mode bits. It writes on a change or while m_sync is set.
        /// </summary>
        public override Ref100MHZTuneSource Ref100MHZTuneSelect
        {
            set
            {
                if ((m_Ref100MHZTuneSelect != value) || m_sync)
                {
                    m_Ref100MHZTuneSelect = value;
                    switch (m_Ref100MHZTuneSelect)
                    {
                        case Ref100MHZTuneSource.InternalPLL:
                            Ref100MHZTuneSelLatch.Set(0);
							// After this assignment the cached mode is NarrowLoopBW, so the
							// WideLoopBW check that follows does not match and the mode stays
							// narrow.
							Ref100MHZPLLAmpMode = Vcxo100MHzPLLMode.NarrowLoopBW;

							if (m_Ref100MHZPLLAmpMode == Vcxo100MHzPLLMode.WideLoopBW)
							{
								Ref100MHZPLLAmpMode = Vcxo100MHzPLLMode.WideLoopBW;
							}
                            break;
                        case Ref100MHZTuneSource.StaticTune:
                            Ref100MHZTuneSelLatch.Set(1);
                            Ref100MHZPLLAmpMode = Vcxo100MHzPLLMode.ManualTuning;
                            break;
                        default:
                            break;
                    }
                }
            }
            get
            {
                return (m_Ref100MHZTuneSelect);
            }
        }

        /// <summary>
        /// Write-only; drives both the 2400 MHz LO output amplifier and its RF path on the daughter
        /// board found by Bind.
        /// </summary>
        public bool Ref2400MHzOutput
        {
            set
            {
                m_SecondLOPerf.DCTo2400MHzLoOutputAmp = value;
                m_SecondLOPerf.RF2400MHzLoOutputPath = value;
            }
        }

        /// <summary>
        /// AutoSense only records auto-detect and opens the external path;
        /// UpdateExternalReferenceState later picks the actual source. Any other value turns
        /// auto-detect off and applies that source at once through SetTimebaseState.
        /// </summary>
        public override TimebaseSource TimebaseSelection
        {
            get
            {
                return (m_TimebaseSource);
            }
            set
            {
                if (value == TimebaseSource.AutoSenseExternalReference)
                {
                    m_AutoDetect = true;
                    DisableExternalReferencePath = false;
                }
                else
                {
                    m_AutoDetect = false;
                    SetTimebaseState(value);
                }
            }
        }

        /// <summary>
        /// Internal timebase detector voltage from the diagnostic ADC at mux selector 1, scaled by
        /// TimebaseDetectorVoltageScaling.
        /// </summary>
        [AnalogDebugTestpoint("RefInternalTimebaseDetVolts")]
        public virtual  double InternalTimebaseDetVoltage
        {
            get
            {
                return ReadDiagADC((byte)DiagMuxInternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        /// <summary>
        /// External timebase detector voltage, read the same way at mux selector 0.
        /// </summary>
        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage
        {
            get
            {
                return ReadDiagADC((byte)DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        /// <summary>
        /// 100 MHz detector voltage at mux selector 4, with the same scaling.
        /// </summary>
        [AnalogDebugTestpoint("Ref100MHZDetVolts")]
        public virtual double Ref100MHZDetVoltage
        {
            get
            {
                return ReadDiagADC((byte)DiagMux100MHZVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        /// <summary>
        /// True while the real-time status shows the PPS reference detected (bit 0x4).
        /// </summary>
        protected override bool ExternalPulseValid
        {
            get
            {
                UInt32 statusReg = (UInt32)RealTimeStatusLatch.Value;
                if (0 != (statusReg & (UInt32)RealTimeStatus.RealTimeExtPPSRefDetectedStatus))
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }

        /// <summary>
        /// Write-only here. The SRQ enable latch is cleared first, then the mask without bit 0 is
        /// cached in m_SRQnMask and, only if non-zero, written with bit 0 added back. A zero mask
        /// therefore leaves SRQ disabled and the enable register as it was.
        /// </summary>
        protected override UInt32 InterruptEnableMask
        {
            set
            {
                SRQ_EnableLatch.Set(0);
                m_SRQnMask = (value & (UInt32)(~StatusBits.SRQEnable));
                if (0 != m_SRQnMask)
                {
                    InterruptsEnableLatch.Set(m_SRQnMask | (UInt32)StatusBits.SRQEnable);
                }
            }
        }

        /// <summary>
        /// Daughter board version of the same rule. The getter returns the cached mask without bit
        /// 0, so the compound assignments in HandleDaughterBoardSRQ work on the cached value, not
        /// on a hardware readback.
        /// </summary>
        protected UInt32 DaughterBoardInterruptEnableMask
        {
            set
            {
                m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
                m_REFDB_SRQnMask = (value & ~(UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);
                if (0 != m_REFDB_SRQnMask)
                {
                    m_SecondLOPerf.REFDB_InterruptsEnableLatch.Set(m_REFDB_SRQnMask | (UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);
                }
            }

            get
            {
                return (m_REFDB_SRQnMask);
            }
        }

        /// <summary>
        /// Live read of the daughter board interrupt status, SRQ bit 0 included.
        /// </summary>
        protected UInt32 DaughterBoardInterruptRegister
        {
            get
            {
                UInt32 retVal = (UInt32)m_SecondLOPerf.REFDB_InterruptsStatusLatch.Value;
                return retVal;
            }
        }

        /// <summary>
        /// Bit 0 is always stripped first. If the result is zero, every bit now pending in the
        /// status register (except bit 0) is cleared, and nothing is written when none is pending.
        /// Any other value is written as given. For example, 0x1 behaves exactly like 0.
        /// </summary>
        protected UInt32 DaughterBoardInterruptClear
        {
            set
            {
                value = value & ~(UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable;
                if (0 == value)
                {
                    value = DaughterBoardInterruptRegister & ~(UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable;
                    if (0 != value)
                        m_SecondLOPerf.REFDB_InterruptsClearLatch.Set(value);
                }
                else
                {
                    m_SecondLOPerf.REFDB_InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// Returns ExternalRF when the real-time RF-detected bit is set and None otherwise; it
        /// never reports a PPS reference.
        /// </summary>
        private DetectedRefSource DetectedReference
        {
            get
            {
                UInt32 rtStatus;
                DetectedRefSource retVal = DetectedRefSource.None;

                rtStatus = (UInt32)RealTimeStatusLatch.Value;
                if ((rtStatus & (UInt32)RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0)
                {
                    retVal = DetectedRefSource.ExternalRF;
                }

                return (retVal);
            }
        }
        

        //----------------
        // Bind/Init
        //----------------
        public override void Bind(HardwareManager hwMgr)
        {
            // Base latches are bound first; the calls below bind the latches declared in this
            // class.
            base.Bind(hwMgr);

            // Latches specific to the maingenova card
            RefExtCountLowLimit.Bind(hwMgr);
            RefExtCountHighLimit.Bind(hwMgr);
            DisableExtRefPath.Bind(hwMgr);

            MaskUnlocks.Bind(hwMgr);

            RefJTAGioPort.Bind(hwMgr);
            
            Ref100MHZAAMPSWLatch.Bind(hwMgr);
            Ref100MHZBAMPSWLatch.Bind(hwMgr);	
            Ref100MHZCAMPSWLatch.Bind(hwMgr);

            Ref100MHZPllMode0Latch.Bind(hwMgr);
            Ref100MHZPllMode1Latch.Bind(hwMgr);
            Ref100MHZPllMode2Latch.Bind(hwMgr);
            Ref100MHZPLLPoleLatch.Bind(hwMgr);

            RefVcxo100MHzPLLUnlockLatch.Bind(hwMgr);
            RefSyncPDInvertClkLatch.Bind(hwMgr);
            RefSyncMetaFFEnableLatch.Bind(hwMgr);
            RefSyncClkSelectLatch.Bind(hwMgr);
            RefPLL100MHzSteeringDisableLatch.Bind(hwMgr);
            RefVcxo100MHzPLLLoopGainAlignLatch.Bind(hwMgr); 
            
            // Validate Hardware. 
            m_SecondLOPerf    = hwMgr.GetHardware("SecondLO") as SecondLOPerf;
            m_ValidHardware = (m_SecondLOPerf != null);
            
            if (!m_ValidHardware)
            {
                throw new System.Exception("Hardware validation error: No Reference Daughter Board Found!");
            }

            // Daughter board SRQ events arrive through the bus controller for this board's Suffix.
            // If no controller is found, DaughterBoardStatusInterrupt is never called, and
            // daughter board interrupts are armed but never serviced.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

            if (m_BusCtrl != null)
            {
                // The delegate is kept in m_EventHandler and attached to the event in the same
                // step.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(DaughterBoardStatusInterrupt);
            }

// AlignData update
            BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile("ReferenceMainTimebase10MHz") as BasicCalFile;
            if (calfile != null)
            {
                calfile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ReferenceMainTimebase10MHzRowChanged);
            }

            calfile = AlignDataFactory.Instance.GetCalFile("VCXOTuningCurve") as BasicCalFile;
            if (calfile != null)
            {
                calfile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.VCXOTuningCurveRowChanged);
            }

            calfile = AlignDataFactory.Instance.GetCalFile("VCXOLoopBandwidth") as BasicCalFile;
            if (calfile != null)
            {
                calfile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.VCXOLoopBandwidthRowChanged);
            }
        }

        /// <summary>
        /// Before Init, turns off the three output switches and powers the main 100 MHz output,
        /// which turns output B back on through Ref100MHZOutput.
        /// </summary>
        public override void PreInit()
        {
            Ref100MHZOutputA = false;
            Ref100MHZOutputB = false;
            Ref100MHZOutputC = false;
            Ref100MHZOutput = true;
        }

        public override void Init()
        {
            base.Init();
            // The sync, mode-bit, pole, unlock-source and steering setters skip the write when the
            // cache already matches, and they do not test m_sync. While their caches still hold
            // the constructor's false, the false assignments here write nothing. In this group
            // only Mode1 = true (bit 1 set, bit 0 cleared) and the loop gain of 128 are sure to
            // reach the latches.
            RefSyncPDInvertClk          = false;
            RefSyncClkSelect            = false;
            RefSyncMetaFFEnable         = false;
            
            Ref100MHZPLLAmpMode0        = false;
            Ref100MHZPLLAmpMode1        = true;
            Ref100MHZPLLAmpMode2        = false;
            Ref100MHZPLLPole            = false;

            RefVcxo100MHzPLLLoopGainAlign = 128;
            ExtCountLowLimit            = 0;
            ExtCountHighLimit           = 0;
            Ref100MHZPLLUnlockSrc       = false;
            RefPLL100MHzSteeringDisable = false;
            
            // Sets the cached loop mode to narrow. This mode has no latch case, so the mode bits
            // stay as Ref100MHZPLLAmpMode1 set them above.
            Ref100MHZPLLAmpMode         = Vcxo100MHzPLLMode.NarrowLoopBW;
			// Read pots value.
			Ref100MHZLoCenterPotValue = ReadDigitalPotEEPROM((int) EepromCalDataEnum.RefLOCenteringPotIndex);
			Ref300MHZALCPotValue = ReadDigitalPotEEPROM((int) EepromCalDataEnum.LOMultALCLevelPotIndex);

			m_RefTimebaseDACBitness = 16;   // Single DAC  
			m_IsExtRefLockBWPathWideAvailable = true;

            // Arms interrupts on both boards from their live status. m_sync is cleared after this,
            // so from then on the setters that test it write only changed values.
            SetupInterruptRegister();
            m_sync = false;
        }

        /// <summary>
        /// Recomputes the external counter window, then switches the timebase if needed. For a 10
        /// MHz reference: low = 1e14 / (1e7 × 0.99999468) ≈ 10,000,053.2 and high = 1e14 / (1e7 ×
        /// 1.00000532) ≈ 9,999,946.8, written as 10000053 and 9999946.
        /// </summary>
        public override void UpdateExternalReferenceState()
        {
            ExtCountLowLimit = ((1.0E14) / (m_ExternalReferenceFrequency * 0.99999468));
            ExtCountHighLimit = (Math.Pow(10, 14) / (m_ExternalReferenceFrequency * 1.00000532));

            // In auto-detect, a valid external RF reference wins, then a detected PPS, otherwise
            // internal. A changed external frequency sets m_NeedPllGainCalc, so SetTimebaseState
            // reruns even when the source is already external.
            if (m_AutoDetect)
            {
                if (ExternalFrequencyValid && (CurrentReference == DetectedRefSource.ExternalRF))
                {
                    if (m_ExtRefFreqChanged)
                    {
                        m_NeedPllGainCalc = true;
                        m_ExtRefFreqChanged = false;
                    }
                    SetTimebaseState(TimebaseSource.ExternalReference);
                }
                else if (CurrentReference == DetectedRefSource.ExternalPPS)
                {
                    SetTimebaseState(TimebaseSource.ExternalPulseReference);
                }
                else
                {
                    SetTimebaseState(TimebaseSource.InternalReference);
                }
            }
            else // Manual Settings in effect
            {
                // A manually selected external reference is reapplied only when its frequency
                // changed; TimebaseSelection applies the other manual sources directly.
                if ((TimebaseSelection == TimebaseSource.ExternalReference) && m_ExtRefFreqChanged)
                {
                    m_NeedPllGainCalc = true;
                    SetTimebaseState(TimebaseSource.ExternalReference);
                    m_ExtRefFreqChanged = false;
                }
            }

            // Always retunes the loop gain for the present tune voltage and loop mode, whether or
            // not the timebase changed.
            Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
        }
        //----------------------------
        // DisableInterrupts
        //
        // Description :
        //      Disable interrupts on the Frequency Reference card
        // Arguments   :
        //      None
        // Returns     :
        //      None
        //----------------------------

        public override void DisableInterrupts()
        {
			// Clears the SRQ enable of both boards without touching their enable masks, so
			// EnableInterrupts restores the same armed set.
			SRQ_EnableLatch.Set(0 /*Not-Set*/);      //disable serial poll for now.
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0 /*Not-Set*/);      //disable serial poll for now.
        }

        //----------------------------
        // EnableInterrupts
        //
        // Description :
        //      Enable interrupts on the Frequency Reference card
        // Arguments   :
        //      None
        // Returns     :
        //      None
        //----------------------------
        public override void EnableInterrupts()
        {
            // Sets bit 0 of both SRQ enable latches; the interrupts that can fire are those
            // already in the enable masks.
            SRQ_EnableLatch.Set((UInt32)StatusBits.SRQEnable);
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set((UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);
        }

        //----------------------------
        // ClearInterrupts
        //
        // Description :
        //      Clear all interrupt bits in the InterruptClear register
        // Arguments   :
        //      None
        // Returns     :
        //      None
        //----------------------------
        public override void ClearInterrupts()
        {
			// For the daughter board, zero clears every pending bit (see
			// DaughterBoardInterruptClear).
			InterruptClear = 0;
            DaughterBoardInterruptClear = 0;
        }
        //----------------------------
        // SetupInterruptRegister
        //----------------------------
        public override void SetupInterruptRegister()
        {
            // Arms each main board interrupt for the opposite of its current real-time state,
            // publishes that state to bh and the local flags, and finishes with the daughter
            // board. SRQ is switched off and pending bits are cleared before the status is read,
            // so no stale edge is serviced.
            UInt32 localEnableMask = 0;
            UInt32 statusMask;

            SRQ_EnableLatch.Set(0 /*Not-Set*/);      //disable serial poll for now.

            InterruptClear = 0;
            statusMask = (UInt32)RealTimeStatusLatch.Value;

            /*
            Check VCXO and set bits accordingly.
            */
            if (0 != (statusMask & (UInt32)RealTimeStatus.RealTimeVCXOUnlockStatus))
            {
                // Currently unlocked, so only the relock edge is armed; the else branch arms the
                // unlock edge instead.
                localEnableMask |= (UInt32)StatusBits.VCXOLocked;
                bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                m_VCXOLockStatus = false;
            }
            else
            {
                localEnableMask |= (UInt32)StatusBits.VCXOUnlocked;
                bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                m_VCXOLockStatus = true;
            }

            /*
            Check ext ref and set bits accordingly.
            */
            if (0 != (statusMask & (UInt32)RealTimeStatus.RealTimeExtRFRefDetectedStatus))
            {
                // RF detection takes priority over PPS. While either is present only its loss is
                // armed; when neither is present, both detections are armed. A PPS reference also
                // arms the DAC-update interrupt that HandleSRQ uses to track the timebase DAC.
                localEnableMask |= (UInt32)StatusBits.ExtRFRefNotDetected;
                bh.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                CurrentReference = DetectedRefSource.ExternalRF;
            }
            else if (0 != (statusMask & (UInt32)RealTimeStatus.RealTimeExtPPSRefDetectedStatus))
            {
                localEnableMask |= (UInt32)StatusBits.ExtPPSRefNotDetected | (UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                bh.SetFreqRefSource(FrequencyReferenceType.ExternalPPS);
                CurrentReference = DetectedRefSource.ExternalPPS;
            }
            else
            {
                localEnableMask |= (UInt32)StatusBits.ExtRFRefDetected |
                                   (UInt32)StatusBits.ExtPPSRefDetected;
                bh.SetFreqRefSource(FrequencyReferenceType.Internal);
                CurrentReference = DetectedRefSource.None;
            }

            // External frequency validity uses the same opposite-edge arming.
            if (0 != (statusMask & (UInt32)RealTimeStatus.RealTimeExtRefFreqValidStatus))
            {
                localEnableMask |= (UInt32)StatusBits.ExtFreqRefNotValid;
                bh.SetExtFreqRefValid(true);
                ExternalFrequencyValid = true;
            }
            else
            {
                localEnableMask |= (UInt32)StatusBits.ExtFreqRefValid;
                bh.SetExtFreqRefValid(false);
                ExternalFrequencyValid = false;
            }

            // Written through the property, which adds the SRQ bit only when at least one bit is
            // armed.
            InterruptEnableMask = localEnableMask;

            // Runs last so the daughter board setup can combine its second LO state with the
            // m_VCXOLockStatus just set above.
            SetupDaughterBoardInterruptRegister();
        }
        //----------------------------
        // StatusInterrupt
        //----------------------------
        public override void StatusInterrupt(Object obj, EventArgs ev)
        {
            // Main board SRQ callback. It is ignored while no main board interrupt is armed, and
            // it reaches HandleSRQ only when bit 0 of the status register is set.
            UInt32 SRQstatus = 0;

            if (m_SRQnMask != 0)
            {
                SRQstatus = InterruptRegister;
                /*
                 *  Check if the SRQ bit is set, indicating a pending interrupt
                 */
                if ((SRQstatus & (UInt32)StatusBits.SRQEnable) != 0)
                {
                        HandleSRQ(SRQstatus);
                }
            }
        }
    //-------------------------------------------------
            
            // Daughterboard interrupt specific

            public virtual void DaughterBoardDisableInterrupts()
        {
            // Clears only the daughter board SRQ enable; its enable mask is kept.
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
        }
        
        //----------------------------
        // DaughterBoardEnableInterrupts
        //
        // Description :
        //      Enable interrupts on the reference daughter board
        // Arguments   :
        //      None
        // Returns     :
        //      None
        //----------------------------
        public virtual void DaughterBoardEnableInterrupts()
        {
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set((uint)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);
        }
        
       
        
        //----------------------------
        // DaughterBoardStatusInterrupt
        //----------------------------
        public virtual void DaughterBoardStatusInterrupt(Object obj, EventArgs ev)
        {
            // Called through the bus controller event hooked in Bind; gated like StatusInterrupt,
            // using the daughter board mask and bit 0.
            if (m_REFDB_SRQnMask != 0)
            {
                UInt32 SRQstatus = DaughterBoardInterruptRegister;

                if ((SRQstatus & (UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable) != 0)
                {
                    HandleDaughterBoardSRQ(SRQstatus);
                }
            }
        }
        
        //----------------------------
        // SetupDaughterBoardInterruptRegister
        //----------------------------
        public virtual void SetupDaughterBoardInterruptRegister()
        {
            // Daughter board counterpart of SetupInterruptRegister for the second LO lock pair. It
            // then publishes the combined lock status, which is Locked only if the VCXO flag is
            // also true.
            UInt32 localEnableMask = 0;
            UInt32 statusMask;

            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0 /*Not-Set*/);      //disable serial poll for now.
            DaughterBoardInterruptClear = 0;
            statusMask = (UInt32)m_SecondLOPerf.REFDB_RealTimeStatusLatch.Value;

            if (0 != (statusMask & (UInt32)RealTimeStatus_DaughterBoard.RealTimeSecondLOUnlockStatus))
            {
                localEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOLocked;
                bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Unlocked);
                m_SecondLOLockStatus = false;
            }
            else
            {
                localEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked;
                bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Locked);
                m_SecondLOLockStatus = true;
            }

            if (m_SecondLOLockStatus && m_VCXOLockStatus)
            {
                bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
            }
            else
            {
                bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            }

            DaughterBoardInterruptEnableMask = localEnableMask;
        }
        //-------------------------------------------------
        public virtual void WaitFor100MHzPLLUnlockStatus()
        {
            // Waits for the VCXO loop to settle by polling the real-time unlock bit every 5 ms. It
            // returns once 20 consecutive reads show the bit clear (roughly 100 ms at least) or
            // after 2 s; any unlocked read resets the count. A timeout is not reported, and both
            // exits simply return.
            int validCount = 0;
            UInt32 rtStatus;

            DelayTimer t = new DelayTimer();
            t.SetDelay(2.0);
            while (true)
            {
                rtStatus = (UInt32)RealTimeStatusLatch.Value;
                if (0 == (rtStatus & (UInt32)RealTimeStatus.RealTimeVCXOUnlockStatus))
                {
                    validCount++;
                }
                else
                {
                    validCount = 0;
                }

                bool timeUp = t.DelayDone();
                if ((validCount == 20) || timeUp)
                {
                    if (timeUp == true)
                        break;
                    else
                        return;
                }
                else
                {
                    SystemTimer.Tarry(0.005);
                }
            }
        }


        //----------------------------
        // SetTimebaseState
        //
        // Description :
        //      Input arg:
        //          TimebaseSourceType
        //----------------------------
        protected override void SetTimebaseState(GenovaFrequencyReference.TimebaseSource arg)
        {
            // This is to recalculate the PLL gain settings assuming that the external reference frequency has changed
            if ((m_TimebaseSource != arg) || m_sync || m_NeedPllGainCalc)
            {
                // Runs on a source change, while m_sync is set, or when m_NeedPllGainCalc was
                // raised by a frequency or cal change; the flag is cleared at once.
                m_TimebaseSource = arg;

                m_NeedPllGainCalc = false;

                // 1ST. Turn off all interrupts and restore to loop BW wide
                Vcxo100MHzPLLMode saveAmpMode = m_Ref100MHZPLLAmpMode;
                bool saveRef100MHZPLLUnlockSrc = Ref100MHZPLLUnlockSrc;
                DisableInterrupts();
                Ref100MHZPLLAmpMode = Vcxo100MHzPLLMode.WideLoopBW;
                Ref100MHZPLLUnlockSrc = true;
                // 2ND. configure Timebase. 
                switch (m_TimebaseSource)
                {
                    // Internal and PPS both run from the internal timebase: bias amp off, wait up
                    // to 0.5 s for the internal 10 MHz signal, then path code 0. Only a manual
                    // internal selection also disables the external path; auto-detect and PPS
                    // leave it as it is.
                    case TimebaseSource.InternalReference:
                    case TimebaseSource.ExternalPulseReference:
                        // Turn Ref generic port LO bias amp OFF
                        ReferenceLOBiasPwrLatch.Set(0);
                        // Wait until Internl 10 Mhz timebase valid
                        WaitForInternal10MHzPower();

                        //Set timebase to internal source
                        TimebaseRfPathLatch.Set(0x00);
                        if ((!m_AutoDetect) && (m_TimebaseSource != TimebaseSource.ExternalPulseReference))
                        {
                            DisableExternalReferencePath = true; 
                        }
                        break;
                    // External RF: enable the external path, turn the bias amp on, path code 2.
                    case TimebaseSource.ExternalReference:
                        DisableExternalReferencePath = false;

                        // Turn Ref generic port LO bias amp ON
                        ReferenceLOBiasPwrLatch.Set(1);

                        //set timebase for external
                        TimebaseRfPathLatch.Set(0x02);
                        break;
                    default:
                        break;
                }

                // 3RD: Program divider and required presto.
                ProgramDividerAndPresto();

                // The first gain uses the nominal 12 V tune voltage. After lock and a 1 s wait the
                // gain is recomputed from Ref100MHZTuneVoltage, and again once the saved mode is
                // back, because the target bandwidth and divisor depend on the mode.
                Calculate100MHZPllGainSetting(m_PhaseDetFreq, true);
                // 3RD. Wait for lock. 
                WaitFor100MHzPLLUnlockStatus();

                // 4TH: Turn on the interrupts so we know of any unlocks
                // and Enable any interrupts that are set.
                SystemTimer.Tarry(1.0);

                Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);

                Ref100MHZPLLAmpMode = saveAmpMode;
                Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
                Ref100MHZPLLUnlockSrc = saveRef100MHZPLLUnlockSrc;

                // Second lock wait, after the saved mode and unlock source have been restored.
                WaitFor100MHzPLLUnlockStatus();

                // The pulse-reference state machine runs only for a PPS timebase.
                if (m_TimebaseSource == TimebaseSource.ExternalPulseReference)
                {
                    SetPulseRefStateMachine(true);
                }
                else
                {
                    SetPulseRefStateMachine(false);
                }
                // Pending bits collected during the switch are cleared before interrupts are
                // re-enabled; the new timebase is then published to bh.
                ClearInterrupts();
                EnableInterrupts();

                if (m_TimebaseSource == TimebaseSource.InternalReference)
                {
                    bh.SetTimebaseState(FrequencyReferenceType.Internal);
                }
                else if (m_TimebaseSource == TimebaseSource.ExternalReference)
                {
                    bh.SetTimebaseState(FrequencyReferenceType.ExternalRF);
                }
                else if (m_TimebaseSource == TimebaseSource.ExternalPulseReference)
                {
                    bh.SetTimebaseState(FrequencyReferenceType.ExternalPPS);
                }
            }
        }

        /// <summary>
        /// Waits 5 ms, then polls the real-time no-signal bit with no delay until it clears or 0.5
        /// s pass; a timeout is not reported.
        /// </summary>
        protected override void WaitForInternal10MHzPower()
        {
            UInt32 realTimStatus;
            DelayTimer dTimer = new DelayTimer();
            // Give it a little time to first start
            SystemTimer.Tarry(0.005);

            dTimer.SetDelay(0.5);

            // got to wait for internal 10 MHz to power up
            do
            {
                realTimStatus = (UInt32)RealTimeStatusLatch.Value;
            } while (((realTimStatus & ((UInt32)RealTimeStatus.RealTimeInternal10MHzNoSignalStatus)) != 0) && (dTimer.DelayDone() == false));
        }


        //----------------------------
        // HandleSRQ
        //----------------------------
        protected override void HandleSRQ(UInt32 SRQstatus)
        {
            // Services one group of main board interrupts per call, in this order: reference
            // detection, VCXO lock, external frequency validity, DAC update. Each edge drops its
            // pair from the enable mask, clears both bits, arms the opposite edge and publishes
            // the new state. The status is reduced to the armed bits, so a pending bit that is not
            // armed is ignored.
            SRQ_EnableLatch.Set(0);

            SRQstatus = SRQstatus & m_SRQnMask; // mask off disabled SRQ bits
            // In each pair, loss is tested before detection, and only one of the four branches
            // runs even when several bits are set; RF loss drops the source back to Internal.
            if ((SRQstatus & (UInt32)StatusBits.ExtRefDetection) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits.ExtRFRefNotDetected) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    InterruptClear = (UInt32)(StatusBits.ExtRFRefDetected | StatusBits.ExtRFRefNotDetected);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtRFRefDetected;
                    bh.SetFreqRefSource(FrequencyReferenceType.Internal);
                    CurrentReference = DetectedRefSource.None;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtRFRefDetected) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    InterruptClear = (UInt32)(StatusBits.ExtRFRefDetected | StatusBits.ExtRFRefNotDetected);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtRFRefNotDetected;
                    bh.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                    CurrentReference = DetectedRefSource.ExternalRF;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtPPSRefNotDetected) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    InterruptClear = (UInt32)(StatusBits.ExtPPSRefDetected | StatusBits.ExtPPSRefNotDetected);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtPPSRefDetected;
                    bh.SetFreqRefSource(FrequencyReferenceType.Internal);
                    CurrentReference = DetectedRefSource.None;
                    // PPS loss also notifies the pulse-reference logic through PulseRefLost.
                    PulseRefLost();
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtPPSRefDetected) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    InterruptClear = (UInt32)(StatusBits.ExtPPSRefDetected | StatusBits.ExtPPSRefNotDetected);
                    // A detected PPS also arms the DAC-update interrupt and sets the pulse state
                    // machine from m_PulseRefRequested.
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtPPSRefNotDetected | (UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                    bh.SetFreqRefSource(FrequencyReferenceType.ExternalPPS);
                    CurrentReference = DetectedRefSource.ExternalPPS;
                    SetPulseRefStateMachine(m_PulseRefRequested);
                }
            }
            else if ((SRQstatus & (UInt32)StatusBits.LockStatus) != 0)
            {
                // VCXO lock edges; after either edge the overall lock state is republished from
                // both lock flags.
                if ((SRQstatus & (UInt32)StatusBits.VCXOUnlocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)(DisableInterruptEnums.ClearVCXOInterrupt);
                    InterruptClear = (UInt32)(StatusBits.VCXOUnlocked | StatusBits.VCXOLocked);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.VCXOLocked;
                    bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                    m_VCXOLockStatus = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits.VCXOLocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)(DisableInterruptEnums.ClearVCXOInterrupt);
                    InterruptClear = (UInt32)(StatusBits.VCXOUnlocked | StatusBits.VCXOLocked);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.VCXOUnlocked;
                    bh.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                    m_VCXOLockStatus = true;
                }

                if(m_SecondLOLockStatus && m_VCXOLockStatus)
                {
                    bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                }
                else
                {
                    bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                }
            }

            else if ((SRQstatus & (UInt32)StatusBits.ExtFreqRefValidStatus) != 0)
            {
                // Each validity edge clears both validity bits (0x18000000) and arms the opposite
                // one.
                if ((SRQstatus & (UInt32)StatusBits.ExtFreqRefNotValid) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)(DisableInterruptEnums.ClearExtFreqRefValidStatus);
                    InterruptClear = (UInt32)(StatusBits.ExtFreqRefValidStatus);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtFreqRefValid;
                    bh.SetExtFreqRefValid(false);
                    ExternalFrequencyValid = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtFreqRefValid) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & (UInt32)(DisableInterruptEnums.ClearExtFreqRefValidStatus);
                    InterruptClear = (UInt32)(StatusBits.ExtFreqRefValidStatus);
                    InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.ExtFreqRefNotValid;
                    bh.SetExtFreqRefValid(true);
                    ExternalFrequencyValid = true;
                }
            }
            else if ((SRQstatus & (UInt32)StatusBits.TimebaseDACUpdatedInterrupt) != 0)
            {
                // DAC update: the interrupt is removed from the mask, and the shadow latch value
                // is taken. If the update status latch is non-zero, the shadow latch is read again
                // with Get. The value is then cached in m_InternalTimebaseDacValue and published,
                // and the interrupt is armed again.
                InterruptEnableMask = InterruptEnableMask & ~(UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                UInt32 DacVal = (UInt32)Ref10MHZTuneDacShadowLatch.Value;
                UInt32 updateSrcStatus = (UInt32)TimebaseDACUpdateStatusLatch.Value;
                // First Latch external time base DAC
                if (updateSrcStatus != 0)
                {
                    Ref10MHZTuneDacShadowLatch.Get(ref DacVal);
                }
                InterruptClear = (UInt32)(StatusBits.TimebaseDACUpdatedInterrupt);
                InterruptEnableMask = InterruptEnableMask | (UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                m_InternalTimebaseDacValue = DacVal;
                bh.SetTimebaseDacValue(DacVal);
            }
            else
            {
                // ILB error, clear all interrupts
                InterruptClear = InterruptEnableMask;
                // Rewriting the same mask goes back through the setter, which switches SRQ off and
                // writes the mask with the SRQ bit added again when the mask is non-zero.
                InterruptEnableMask = InterruptEnableMask;
            }
        }
        //----------------------------
        // HandleDaughterBoardSRQ
        //----------------------------
        protected virtual void HandleDaughterBoardSRQ(UInt32 SRQstatus)
        {
            // Same scheme for the daughter board's second LO lock pair. Each compound assignment
            // reads the cached mask, applies the change and writes it back through the setter; any
            // other armed bit clears every armed bit and rewrites the mask.
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);

            SRQstatus = SRQstatus & m_REFDB_SRQnMask; // mask off disabled SRQ bits
            if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.LockStatus) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked) != 0)
                {
                    DaughterBoardInterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearSecondLOInterrupt;
                    DaughterBoardInterruptClear = (UInt32)(StatusBits_DaughterBoard.SecondLOLocked | StatusBits_DaughterBoard.SecondLOUnlocked);
                    DaughterBoardInterruptEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOLocked;
                    bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Unlocked);
                    m_SecondLOLockStatus = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.SecondLOLocked) != 0)
                {
                    DaughterBoardInterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearSecondLOInterrupt;
                    DaughterBoardInterruptClear = (UInt32)(StatusBits_DaughterBoard.SecondLOLocked | StatusBits_DaughterBoard.SecondLOUnlocked);
                    DaughterBoardInterruptEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked;
                    bh.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.Locked);
                    m_SecondLOLockStatus = true;
                }

                // The overall lock state is republished from both lock flags after either second
                // LO edge.
                if (m_SecondLOLockStatus && m_VCXOLockStatus)
                {
                    bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                }
                else
                {
                    bh.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                }
            }
            else
            {
                // ILB error, clear all interrupts
                DaughterBoardInterruptClear = DaughterBoardInterruptEnableMask;
                DaughterBoardInterruptEnableMask = DaughterBoardInterruptEnableMask;
            }
        }


        //-------------------------
        // Calculate100MHZPllGainSetting
        //
        // Compute the loop gain for the target 100 MHz loop bandwidth
        //-------------------------
        protected virtual void Calculate100MHZPllGainSetting(double phaseDetectorFreq, bool setToNominalValue)
        {
            // divN is 100 MHz divided by the phase detector frequency. The multiplier is target ×
            // divN / (1.321 × slope), halved, then divided by 4.715 in WideLoopBW or 1.237 in any
            // other mode. It is mapped to 256·m/(m+1), which stays below 256 for a positive m, and
            // truncated to int.
            double divN = (double)1E8 / phaseDetectorFreq;

            m_Target100MHzLoopBW = 15.0;

            if (m_Ref100MHZPLLAmpMode == Vcxo100MHzPLLMode.WideLoopBW)
            {
                m_Target100MHzLoopBW = 60.0; 
            }

            double vcxoSensitivity = DetermineSlopeAtTuneVoltage(setToNominalValue);
            double actualPllMult = ( m_Target100MHzLoopBW * divN) / (1.321 * vcxoSensitivity); // need to divide by 2

            actualPllMult /= 2;

            if (m_Ref100MHZPLLAmpMode == Vcxo100MHzPLLMode.WideLoopBW)
            {
                actualPllMult /= 4.715;
            }
            else
            {
                actualPllMult /= 1.237;
            }

            // Example with a 10 MHz detector (divN 10), slope 170, narrow: 150 / 224.57 = 0.668,
            // halved 0.334, /1.237 = 0.270, gain 256 × 0.270 / 1.270 ≈ 54.4, written as 54. Wide
            // with the same inputs gives about 56.5, written as 56.
            double loopGain = (256 * actualPllMult) / (actualPllMult + 1);
 
            RefVcxo100MHzPLLLoopGainAlign = (int)loopGain;
        }   
        
        /// <summary>
        /// Slope of the tuning-curve polynomial at the tune voltage: the sum of k·c[k]·V^(k−1) for
        /// k = 1 to 7, with c[0] unused. V is 12 when setToNominalValue is true and
        /// Ref100MHZTuneVoltage otherwise. Example: c[1] = 100, c[2] = 2, others 0, V = 12 gives
        /// 100 + 2·2·12 = 148. A zero slope or zero voltage returns 170 instead.
        /// </summary>
        protected virtual double DetermineSlopeAtTuneVoltage(bool setToNominalValue)
        {
            int powertVar = 1;              //initialize to X^1
            double sensitivity;                          
            double tuneVoltage = (setToNominalValue == true) ? 12.0 : Ref100MHZTuneVoltage;
        
            sensitivity = 0.0;
            for (int coeffIndex = 1; coeffIndex < m_TuningCurveCoefficients.Length; coeffIndex++)
            {
                sensitivity += (double)(m_TuningCurveCoefficients[coeffIndex] * powertVar * Math.Pow(tuneVoltage, (powertVar - 1)));           
                powertVar++;
            }

            if( sensitivity == 0.0 || tuneVoltage == 0.0)
            {
                return( 170.0 );
            }

            return( sensitivity );
        }   
   
        /// <summary>
        /// Cal rows are 1-based: row k stores coefficient k−1, so rows 1 to 8 fill the
        /// eight-element array and row 0 is ignored. Each change sets m_NeedPllGainCalc, so the
        /// next SetTimebaseState call reruns its full sequence.
        /// </summary>
        protected virtual void VCXOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if (index > 0)
            {
                 m_NeedPllGainCalc = true;
                 m_TuningCurveCoefficients[index - 1] = value;
            }
        }

        /// <summary>
        /// Any row above 0 sets the base VCXO tune voltage and flags a gain recalculation; the row
        /// number itself is not used.
        /// </summary>
        protected void VCXOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if (index > 0)
            {
                 m_NeedPllGainCalc = true;
                 RefVCXOTuneVoltage = value;
            }
        }

		/// <summary>
		/// Left empty, so row changes routed to this handler are ignored here; Bind subscribes
		/// ReferenceMainTimebase10MHzRowChanged for the timebase DAC.
		/// </summary>
		protected override void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{

		}
		
		/// <summary>
		/// Only row 1 matters; its value is truncated to UInt32 and applied as the internal
		/// timebase DAC value.
		/// </summary>
		protected virtual void ReferenceMainTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            if (index == (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex)
            {
                UInt32 value = (UInt32)e.Value;
                    InternalTimebaseDacValue = value;
            }
        }
        
        /// <summary>
        /// Fills a three-row cal file (0 timestamp, 1 center pot, 2 ALC pot) from EEPROM. The
        /// record is read through RefPotsAdjustLatch and the pot bytes from byte 1 of their own
        /// EEPROMs. The stored checksum is in network byte order and must equal
        /// ComputeFullChecksum, or an exception is thrown before the file is touched. Any other row
        /// index also throws, but only after the rows before it were filled.
        /// </summary>
        protected void ReadPotsAdjust(BasicCalFile file)
        {
            string exMsg;
            if ((file.Indices == null) || (file.Indices.Count != 3))      // Same Number as CalenderData Structure
            {
                exMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(exMsg);
            }

            // Read PotsAdjust first 
            PotsData potsData = new PotsData(RefPotsAdjustLatch);
            potsData.Read();
            // Get Initial values for the pots from EEPROM.. The first byte is version number so start
            // with index one, get one byte at a time.
            byte[] data = new byte[1];
            Ref100MHZVCXOTankEeprom.Get(1, data);
            potsData.RefLoCenterPot = data[0];
            
            Ref300MHZALCEeprom.Get(1, data);
            potsData.LoMultAlcLevelPot = data[0];

            // Verify Pots data integrity with checksum
            if (IPAddress.NetworkToHostOrder(potsData.CheckSum) != potsData.ComputeFullChecksum())
            {
                exMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", RefPotsAdjustLatch.Name);
                throw new Exception(exMsg);
            }

            // Extract data one item at a time.
            foreach (int i in file.Indices)
            {
                switch ((EepromCalDataEnum)i)
                {
                    case 0:          // Date/Time of last successful POTS adjustment
                        file[i] = EepromConverter.ConvertEepromDataToCalData(potsData.DateTime);
                        break;
                    case EepromCalDataEnum.RefLOCenteringPotIndex:
                        file[i] = (double)potsData.RefLoCenterPot;
                        break;
                    case EepromCalDataEnum.LOMultALCLevelPotIndex:       //LO Multiplier ALC Level pot
                        file[i] = (double)potsData.LoMultAlcLevelPot;
                        break;
                    default:
                        exMsg = string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName);
                        throw new Exception(exMsg);
                }
            }
        }

        /// <summary>
        /// Reverse of ReadPotsAdjust. The fields are built from the three rows, the checksum from
        /// ComputeFullChecksum is stored in network byte order, and the pot bytes go to byte 1 of
        /// their EEPROMs before the record is written. An unexpected row throws before anything is
        /// written, and pot values lose any fraction when cast to byte.
        /// </summary>
        protected void WritePotsAdjust(BasicCalFile file)
        {
            string exMsg;
            
            if ((file.Indices == null) || (file.Indices.Count != 3))      // Same Number as CalenderData Structure
            {
                exMsg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName);
                throw new Exception(exMsg);
            }

            PotsData potsData = new PotsData(RefPotsAdjustLatch);

            foreach(int i in file.Indices)
            {
                double val;
                val = file[i];
                switch ((EepromCalDataEnum)i)
                {
                    case 0:          // Date/Time of last successful POTS adjustment
                        potsData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.RefLOCenteringPotIndex:
                        potsData.RefLoCenterPot = (byte)val;
                        break;
                    case EepromCalDataEnum.LOMultALCLevelPotIndex:       //LO Multiplier ALC Level pot
                        potsData.LoMultAlcLevelPot = (byte)val;
                        break;
                    default:
                        exMsg = string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName);
                        throw new Exception(exMsg);
                }
            }

            // update the checksum
            potsData.CheckSum = IPAddress.HostToNetworkOrder(potsData.ComputeFullChecksum());

            // Write the pots data
            Ref100MHZVCXOTankEeprom.Set(1, new byte[1] { potsData.RefLoCenterPot });
            Ref300MHZALCEeprom.Set(1, new byte[1] { potsData.LoMultAlcLevelPot });
            potsData.Write();
        }

        /// <summary>
        /// Returns byte 1 of the selected pot EEPROM; a selection other than 1 or 2 reads nothing
        /// and returns 0.
        /// </summary>
        private int ReadDigitalPotEEPROM(int digPotSelection)
        {
            byte[] buffer = new byte[1];

            switch (digPotSelection)
            {
                case (int)EepromCalDataEnum.RefLOCenteringPotIndex:
                    Ref100MHZVCXOTankEeprom.Get(1, buffer);
                    break;
                case (int)EepromCalDataEnum.LOMultALCLevelPotIndex:
                    Ref300MHZALCEeprom.Get(1, buffer);
                    break;
            }

            return (buffer[0]);
        }

        //-------------------------
        // ReadCalFile
        //-------------------------
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Dispatches by file number: 617 is the timebase DAC adjust, 618 the pots, 610 the
            // fault-detective data. Any other number is only traced.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Read10MHzFreqDACAdjust(file);
                    break;
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    ReadPotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, RefFaultDetLatch);
                    break;
                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
        //-------------------------
        // WriteCalFile
        //-------------------------
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Write-side dispatch with the same file numbers; unsupported numbers are traced and
            // nothing is written.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Write10MHzFreqDACAdjust(file);
                    break;
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    WritePotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, RefFaultDetLatch);
                    break;
                default:
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
    }
}
