using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
    public class ToronadoTrigger : LogicalMeasHW
    {
        public class TimingConfig
        {
            public ulong SweepLength;
            public uint BucketLength;
            public UInt32 CompLagDelay;
            public UInt32 CompLeadDelay;
            public UInt32 PostSweepCapture;
            public UInt32 FirstBucketOdd;
            public UInt32 PreTriggerDelay;
            public UInt32 PostTriggerDelay;
            public UInt32 VariableFirstBucketLength;

            public TimingConfig()
            {
                SweepLength = 0;
                BucketLength = 0;
                CompLagDelay = 0;
                CompLeadDelay = 0;
                PostSweepCapture = 0;
                FirstBucketOdd = 0;
                PreTriggerDelay = 0;
                VariableFirstBucketLength = 0;
                PostTriggerDelay = 0;
            }

            public void Reset()
            {
                SweepLength = 0;
                BucketLength = 0;
                CompLagDelay = 0;
                CompLeadDelay = 0;
                PostSweepCapture = 0;
                FirstBucketOdd = 0;
                PreTriggerDelay = 0;
                PostTriggerDelay = 0;
                VariableFirstBucketLength = 0;
            }
        }

        // Results of IOSession.EndIO: the request completed, the first extra wait handle (the
        // abort event) was set, or the wait timed out; an abandoned wait as in Win32.
        private const int WAIT_OBJECT_0 = NativeDefinitions.Win32ApiConstants.WaitObject_0;
        private const int WAIT_FAILED = NativeDefinitions.Win32ApiConstants.WaitObject_0 + 1;
        private const int WAIT_ABANDONED = 0x80;
        private const int WAITIOCOMPLETE_TIMEOUT = NativeDefinitions.Win32ApiConstants.WaitTimeout;

        private const int sm_startTriggerDelayIndex = 1;
        private const int sm_stopTriggerDelayIndex = 5;

        public string DriverName;

        // Device registers
        #region
        public ManagedLatch ml_PreVbwTrigMode;
        public ManagedLatch ml_SweepTrigMux;
        public ManagedLatch ml_SweepTrigMode;
        public ManagedLatch ml_SweepLevelTrig;
        public ManagedLatch ml_SweepTrigInvert;
        public ManagedLatch ml_SweepCpuStart;
        public ManagedLatch ml_FreeRunPeriod;
        public ManagedLatch ml_SweepArmMux;
        public ManagedLatch ml_SweepArmInvert;
        public ManagedLatch ml_SweepControl;
        public ManagedLatch ml_StartNewSweep;
        public ManagedLatch ml_TriggerHoldoff;
        public ManagedLatch ml_FrameSyncSource;
        public ManagedLatch ml_FrameSyncInvert;
        public ManagedLatch ml_FrameAdjustEnable;
        public ManagedLatch ml_FrameAdjust;
        public ManagedLatch ml_FrameLength;
        public ManagedLatch ml_FrameFraction;
        public ManagedLatch ml_FrameSyncEnable;
        public ManagedLatch ml_FrameSyncGlitchHiCounter;
        public ManagedLatch ml_FrameSyncGlitchHiCounterEnable;
        public ManagedLatch ml_FrameSyncGlitchLoCounter;
        public ManagedLatch ml_FrameSyncGlitchLoCounterEnable;
        public ManagedLatch ml_MagTrgHiLvl;
        public ManagedLatch ml_MagTrgLoLvl;
        public ManagedLatch ml_AuxTrgHiLvl;
        public ManagedLatch ml_AuxTrgLoLvl;
        public ManagedLatch ml_SweepLength;
        public ManagedLatch ml_SweepCount;
        public ManagedLatch ml_BucketLength;
        public ManagedLatch ml_TrigBucketCount;
        public ManagedLatch ml_CompLagDelay;
        public ManagedLatch ml_CompLeadDelay;
        public ManagedLatch ml_PostSweepCapture;
        public ManagedLatch ml_PostSweepCaptureEnable;
        public ManagedLatch ml_DetectorEnable;
        public ManagedLatch ml_PreTriggerDelay;
        public ManagedLatch ml_PostTriggerDelay;
        public ManagedLatch ml_BucketLsbIn;
        public ManagedLatch ml_BucketLsbLast;
        public ManagedLatch ml_TriggerEnableQualified;
        public ManagedLatch ml_TriggerQualifyMux;
        public ManagedLatch ml_TriggerEnableDelay;
        public ManagedLatch ml_TriggerEnableDelayEnable;
        public ManagedLatch ml_TriggerEnableWideDelay;
        public ManagedLatch ml_TriggerEnableWideDelayEnable;
        public ManagedLatch ml_TriggerGlitchHiCounter;
        public ManagedLatch ml_TriggerGlitchHiCounterEnable;
        public ManagedLatch ml_TriggerGlitchLoCounter;
        public ManagedLatch ml_TriggerGlitchLoCounterEnable;
        public ManagedLatch ml_DifBusyStatus;
        public ManagedLatch ml_IntSwpStatus;
        public ManagedLatch ml_FrameAdjustStatus;
        public ManagedLatch ml_SweepArmStatus;
        public ManagedLatch ml_ListUnsettledTimeEnable;
        public ManagedLatch ml_ListUnsettledTime;
        public ManagedLatch ml_ListSegmentTimeEnable;
        public ManagedLatch ml_ListSegmentTime;
        public ManagedLatch ml_TriggerIntClrSweepEnd;
        public ManagedLatch ml_TrigOutSync;
        public ManagedLatch ml_SweepTrigToIntSwp;
        public ManagedLatch ml_BbiqPartialSampleMux;
        public ManagedLatch ml_BbiqPartialSampleEnable;
        public ManagedLatch ml_ContinuousCapture;
        public ManagedLatch ml_Cb0Trigger;
        public ManagedLatch ml_Dma0BufferAddress;
        public ManagedLatch ml_Cb0End;
        public ManagedLatch ml_IntClearTrigValid;
        public ManagedLatch ml_TvLine;
        public ManagedLatch ml_TvStandard;
        public ManagedLatch ml_TvPeriodicTrigEn;
        #endregion
        // Other Hardware
        public string DifTriggerName;
        protected DifTrigger m_DifTrigger;
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        private ToronadoDmaDriver m_ToronadoDmaDriver;

        private bool m_UseWideDelay;
        private bool m_FrameSyncEnabled;

        private double m_AutoTriggerTime;

        #region TriggerTiming
        private double m_FrameTriggerOffset; 

        private uint m_MagnitudeTriggerHysteresis;
        private uint m_sBktLsbIn;
        private uint m_PreTriggerCount;
        private uint m_PostTriggerCount;

        private uint m_Swp_Holdoff;

        private uint m_TriggerMode;
        private uint m_LastTriggerMode;
        #endregion

        private double m_ExtTrigger1Delay;
        private double m_ExtTrigger2Delay;
        private double m_RfBurstTriggerDelay;
        private double m_VideoTriggerDelay;
        private double m_WBBurstTriggerDelay;
        private double m_MasterSlaveTriggerDelayExt;
        private double m_MasterSlaveTriggerDelayFree;
        private double m_MasterSlaveTriggerDelayVideo;
        private double m_MasterSlavePostTriggerDelayExt;
        private double m_MasterSlavePostTriggerDelayFree;
        private double m_MasterSlavePostTriggerDelayVideo;
        private double m_MasterSlaveTriggerDelayExtNarrow;
        private double m_MasterSlaveTriggerDelayFreeNarrow;
        private double m_MasterSlaveTriggerDelayVideoNarrow;

        // Device handles
        private NativeWrapper.IOSession m_ToronadoIOSession = null;
        private NativeWrapper.IOSession m_TriggerIOSession = null;

        // information needed for continuous capture and strip chart mode
        private bool m_IsFirstAcquisition;
        private UInt32 m_StripChartStartAddress;
        private bool m_StripChartMode;
        private bool m_ClickMode;
        private double m_StripChartUISweepTime;        

        static double m_lastTvLine = 0;

        protected enum TriggerConsts : uint
        {
            Disarmed = 0,
            EdgeTrigger = 1,
            StateTrigger = 2,
            DelayedTrigger = 3,
            AdcToMag = 0,
            LogMagToMag_PhaseToAux = 1,
            LogMagToMag_FreqToAux = 2,
            LogMagToMag_VideoToAux = 3,
            MagTrig = 0,
            AuxTrig = 1,
            FrameTrig = 2,
            ExtTrig = 3,
            ExtTrig0 = 3,
            ASG = 4,
            ExtTrig1 = 5,
            FreeRun = 6,
            TVTrigger = 7,
            LxiAlarmTrigger = 8,
            Disabled = 15,
            ExtGateTrig = 0,
            ExtGateArm = 1,
            ExtSweepTrig = 2,
            ExtSweepArm = 3,

            FreeRunCount = 2,

            MaxTrigHoldoff = 0xFFFFFF,  //Note - per eval
            MaxTrigDelay1 = 0xFFFFFFF,
            MaxTrigDelay2 = 0x7FFFFFFF,
            MaxPreTrigCount = 0xFFFFFFFF,
            MinTrigDelay = 20,      // Takes into account var length BBIQ measurement (at 50 MHZ BW)
            LineTrigGlitchCount = 8,
            SweepTrigMaxGlitchCount = 0xFFFFFF,
            FrameSyncMaxGlitchCount = 0xFFFFFF,

            // Required events for automatic triggering
            RequiredToronadoRev = 13352, //NOTE: Ensure this matches the fpga_rev.h
            WideDelayToronadoRev = 13353,

            // flags for various triggering interrupts
            IntSweepBegin = 1,
            IntSweepPause = 2,
            IntSweepStop = 4,
            IntSweepTrig = 32,
            IntSweepArmBegin = 4096,
        }

        #region Device control structs
        /// <summary>
        /// This is a view of the 32-bit sweep control latch. Each property masks its field into
        /// place without disturbing the other bits.
        /// </summary>
        private class SweepControl
        {
            private UInt32 m_LatchValue;        // the actual latch contents for reading and writing
            
            public SweepControl()
            {
                m_LatchValue = 0;
            }

            public SweepControl(UInt32 latchValue)
            {
                m_LatchValue = latchValue;
            }

            public byte TriggerMux
            {
                get { return (byte)((m_LatchValue >> 0) & 0x03); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFFFC) | ((UInt32)(value & 0x03) << 0); }
            }

            public byte TriggerInvert
            {
                get { return (byte)((m_LatchValue >> 2) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFFFB) | ((UInt32)(value & 0x01) << 2); }
            }

            public byte TriggerMode
            {
                get { return (byte)((m_LatchValue >> 4) & 0x03); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFFCF) | ((UInt32)(value & 0x03) << 4); }
            }

            public byte HoldoffType
            {
                get { return (byte)((m_LatchValue >> 6) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFFBF) | ((UInt32)(value & 0x01) << 6); }
            }

            public byte LevelTrigger
            {
                get { return (byte)((m_LatchValue >> 7) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFF7F) | ((UInt32)(value & 0x01) << 7); }
            }

            public byte TrigWithGate
            {
                get { return (byte)((m_LatchValue >> 8) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFEFF) | ((UInt32)(value & 0x01) << 8); }
            }

            public byte TriggerEnable
            {
                get { return (byte)((m_LatchValue >> 9) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFDFF) | ((UInt32)(value & 0x01) << 9); }
            }

            public byte CpuStop
            {
                get { return (byte)((m_LatchValue >> 10) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFFBFF) | ((UInt32)(value & 0x01) << 10); }
            }

            public byte CpuStart
            {
                get { return (byte)((m_LatchValue >> 11) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFF7FF) | ((UInt32)(value & 0x01) << 11); }
            }

            public byte GateSweep
            {
                get { return (byte)((m_LatchValue >> 12) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFEFFF) | ((UInt32)(value & 0x01) << 12); }
            }

            public byte StartPreDelay
            {
                get { return (byte)((m_LatchValue >> 13) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFFDFFF) | ((UInt32)(value & 0x01) << 13); }
            }

            public byte CpuPartSampEnable
            {
                get { return (byte)((m_LatchValue >> 15) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFF7FFF) | ((UInt32)(value & 0x01) << 15); }
            }

            public byte ArmMux
            {
                get { return (byte)((m_LatchValue >> 16) & 0x03); }
                set { m_LatchValue = (m_LatchValue & 0xFFFCFFFF) | ((UInt32)(value & 0x03) << 16); }
            }

            public byte ArmInvert
            {
                get { return (byte)((m_LatchValue >> 18) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFFFBFFFF) | ((UInt32)(value & 0x01) << 18); }
            }

            public byte LoadSweepCount
            {
                get { return (byte)((m_LatchValue >> 24) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFEFFFFFF) | ((UInt32)(value & 0x01) << 24); }
            }

            public byte StartNewSweep
            {
                get { return (byte)((m_LatchValue >> 25) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFDFFFFFF) | ((UInt32)(value & 0x01) << 25); }
            }

            public byte LoadBucketCount
            {
                get { return (byte)((m_LatchValue >> 26) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xFBFFFFFF) | ((UInt32)(value & 0x01) << 26); }
            }

            public byte LoadBucketLsb
            {
                get { return (byte)((m_LatchValue >> 27) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xF7FFFFFF) | ((UInt32)(value & 0x01) << 27); }
            }

            public byte BucketLsbIn
            {
                get { return (byte)((m_LatchValue >> 28) & 0x01); }
                set { m_LatchValue = (m_LatchValue & 0xEFFFFFFF) | ((UInt32)(value & 0x01) << 28); }
            }

            public static implicit operator UInt32(SweepControl m)
            {
                return m.m_LatchValue;
            }
        }
        #endregion

        #region Properties
        #region TriggerControlProp

        public bool IsTriggerExternalToToronado
        {
            get
            {
                bool IsExternalTrigger = false;

                if (ml_SweepTrigMux != null)
                {
                    int sweepTrigMuxValue = 0;
                    ml_SweepTrigMux.Get(ref sweepTrigMuxValue);

                    if (sweepTrigMuxValue == (int)TriggerConsts.ExtTrig || sweepTrigMuxValue == (int)TriggerConsts.ExtTrig1)
                    {
                        IsExternalTrigger = true;
                    }

                }
                return (IsExternalTrigger);
            }
        }

        public bool ValidHardware
        {
            get { return (null != m_TriggerIOSession); }
        }

        public UInt32 BucketLength
        {
            get { UInt32 retVal = 0; ml_BucketLength.Get(ref retVal); return retVal; }
            set { ml_BucketLength.Set(value); }
        }

        public UInt32 CompLagDelay
        {
            get { UInt32 retVal = 0; ml_CompLagDelay.Get(ref retVal); return retVal; }
            set { ml_CompLagDelay.Set(value); }
        }
        
        public UInt64 SweepLength
        {
	        get	{ UInt64 ret = 0; ml_SweepLength.Get(ref ret); return ret; }
	        set	{ ml_SweepLength.Set(value); }
        }

        public uint MagnitudeTriggerHysteresis
        {
            get { return m_MagnitudeTriggerHysteresis; }
            set { m_MagnitudeTriggerHysteresis = value; }
        }

        #endregion

        #region TriggerLimits
        public double DelayMin
        {
            get { return -128; }
        }
        public double DelayMax
        {
            get { return 128; }
        }

        public double LevelMin	//mag
        {
            get { return -100; }
        }

        public double LevelMax //mag
        {
            get { return 100; }
        }

        public double RFBurstLevelMin
        {
            get { return -50; }
        }

        public double RFBurstLevelMax
        {
            get { return -10; }
        }

        public double ExtLevelMin //TTL
        {
            get { return -5; }
        }

        public double ExtLevelMax //TTL
        {
            get { return 5; }
        }

	    public double PeriodMax//sec 
        {
            get { return 0.559240533333; }
        }

        public double PeriodMin
        {
            get { return 0; }
        }

        public double HoldoffMax
        {
            get { return 0.559235; }
        }

        public double HoldoffMin
        {
            get { return 0; }
        }

        public double OffsetMax
        {
            get { return 0.559240533333; }
        }

        public double OffsetMin
        {
            get { return 0; }
        }

        public double GlitchMaskMax
        {
            get { return 0.5592406; }
        }

        public double GlitchMaskMin
        {
            get { return 0; }
        }

        #endregion //TriggerLimits
        #endregion //Properties

        #region Constructor/Destructor
        public ToronadoTrigger() : base()
        {
            m_DifTrigger = null;
            m_ToronadoDigitalIf = null;
            m_FrameTriggerOffset = 0;
            m_MagnitudeTriggerHysteresis = 170;
            m_Swp_Holdoff = 0;
            m_TriggerMode = 0;
            m_LastTriggerMode = 0;
        }

        ~ToronadoTrigger()
        {
            if (null != m_ToronadoIOSession)
            {
                m_ToronadoIOSession.Dispose();
            }

            if (null != m_TriggerIOSession)
            {
                m_TriggerIOSession.Dispose();
            }
        }
        #endregion Constructor/Destructor

        #region LogicalMeasHW Overrides
        public override void Bind(HardwareManager hwMgr)
        {
            m_DifTrigger = hwMgr.GetHardware(DifTriggerName) as DifTrigger;
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_ToronadoDmaDriver = (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");

            // Bind latches
            #region
            ml_PreVbwTrigMode.Bind(hwMgr);
            ml_SweepTrigMux.Bind(hwMgr);
            ml_SweepTrigMode.Bind(hwMgr);
            ml_SweepLevelTrig.Bind(hwMgr);
            ml_SweepTrigInvert.Bind(hwMgr);
            ml_SweepCpuStart.Bind(hwMgr);
            ml_FreeRunPeriod.Bind(hwMgr);
            ml_SweepArmMux.Bind(hwMgr);
            ml_SweepArmInvert.Bind(hwMgr);
            ml_SweepControl.Bind(hwMgr);
            ml_StartNewSweep.Bind(hwMgr);
            ml_TriggerHoldoff.Bind(hwMgr);
            ml_FrameSyncSource.Bind(hwMgr);
            ml_FrameSyncInvert.Bind(hwMgr);
            ml_FrameAdjustEnable.Bind(hwMgr);
            ml_FrameAdjust.Bind(hwMgr);
            ml_FrameLength.Bind(hwMgr);
            ml_FrameFraction.Bind(hwMgr);
            ml_FrameSyncEnable.Bind(hwMgr);
            ml_FrameSyncGlitchHiCounter.Bind(hwMgr);
            ml_FrameSyncGlitchHiCounterEnable.Bind(hwMgr);
            ml_FrameSyncGlitchLoCounter.Bind(hwMgr);
            ml_FrameSyncGlitchLoCounterEnable.Bind(hwMgr);
            ml_MagTrgHiLvl.Bind(hwMgr);
            ml_MagTrgLoLvl.Bind(hwMgr);
            ml_AuxTrgHiLvl.Bind(hwMgr);
            ml_AuxTrgLoLvl.Bind(hwMgr);
            ml_SweepLength.Bind(hwMgr);
            ml_SweepCount.Bind(hwMgr);
            ml_BucketLength.Bind(hwMgr);
            ml_TrigBucketCount.Bind(hwMgr);
            ml_CompLagDelay.Bind(hwMgr);
            ml_CompLeadDelay.Bind(hwMgr);
            ml_DetectorEnable.Bind(hwMgr);
            ml_PostSweepCapture.Bind(hwMgr);
            ml_PostSweepCaptureEnable.Bind(hwMgr);
            ml_PreTriggerDelay.Bind(hwMgr);
            ml_PostTriggerDelay.Bind(hwMgr);
            ml_BucketLsbIn.Bind(hwMgr);
            ml_BucketLsbLast.Bind(hwMgr);
            ml_TriggerEnableDelay.Bind(hwMgr);
            ml_TriggerEnableDelayEnable.Bind(hwMgr);
            ml_TriggerEnableWideDelay.Bind(hwMgr);
            ml_TriggerEnableWideDelayEnable.Bind(hwMgr);
            ml_TriggerEnableQualified.Bind(hwMgr);
            ml_TriggerQualifyMux.Bind(hwMgr);
            ml_TriggerGlitchHiCounter.Bind(hwMgr);
            ml_TriggerGlitchHiCounterEnable.Bind(hwMgr);
            ml_TriggerGlitchLoCounter.Bind(hwMgr);
            ml_TriggerGlitchLoCounterEnable.Bind(hwMgr);
            ml_DifBusyStatus.Bind(hwMgr);
            ml_IntSwpStatus.Bind(hwMgr);
            ml_FrameAdjustStatus.Bind(hwMgr);
            ml_SweepArmStatus.Bind(hwMgr);
            ml_ListUnsettledTimeEnable.Bind(hwMgr);
            ml_ListUnsettledTime.Bind(hwMgr);
            ml_ListSegmentTimeEnable.Bind(hwMgr);
            ml_ListSegmentTime.Bind(hwMgr);
            ml_TriggerIntClrSweepEnd.Bind(hwMgr);
            ml_ContinuousCapture.Bind(hwMgr);
            ml_Cb0Trigger.Bind(hwMgr);
            ml_Dma0BufferAddress.Bind(hwMgr);
            ml_Cb0End.Bind(hwMgr);
            ml_IntClearTrigValid.Bind(hwMgr);

            if (ml_TrigOutSync != null)
            {
                ml_TrigOutSync.Bind(hwMgr);
            }

            if (ml_SweepTrigToIntSwp != null)
            {
                ml_SweepTrigToIntSwp.Bind(hwMgr);
            }

            if (ml_BbiqPartialSampleMux != null)
            {
                ml_BbiqPartialSampleMux.Bind(hwMgr);
            }

            if (ml_BbiqPartialSampleEnable != null)
            {
                ml_BbiqPartialSampleEnable.Bind(hwMgr);
            }

            if (ml_TvLine != null)
            {
                ml_TvLine.Bind(hwMgr);
            }

            if (ml_TvStandard != null)
            {
                ml_TvStandard.Bind(hwMgr);
            }

            if (ml_TvPeriodicTrigEn != null)
            {
                ml_TvPeriodicTrigEn.Bind(hwMgr);
            }
            #endregion

            m_ToronadoIOSession = null;
            m_TriggerIOSession = null;

            // The suffix is appended on every Bind, so calling Bind twice lengthens the name
            // twice.
            DriverName += HardwareSuffix;

            if (!SimulatedHardware)
            {
                // Toronado's IOSession
                try
                {
                    m_ToronadoIOSession = new NativeWrapper.IOSession(m_ToronadoDmaDriver.DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_ToronadoIOSession = null;
                }

                // Trigger's IOSession
                try
                {
                    m_TriggerIOSession = new NativeWrapper.IOSession(DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_TriggerIOSession = null;
                }

                // A failed open is held as null and reported after both attempts. Simulated
                // hardware skips this, leaving both sessions null.
                if (null == m_ToronadoIOSession)
                {
                    throw new Exception("Unable to open digital IF device driver with path:" + DriverName);
                }
                if (null == m_TriggerIOSession)
                {
                    throw new Exception("Unable to open trigger device driver with path:" + DriverName);
                }

                if (null == m_DifTrigger)
                {
                    throw new Exception("Unable to access associated LogicalMeasHW objects");
                }
            }

            // Route changes to the TriggerDelays cal file to handler
            BasicCalFile cf = AlignDataFactory.Instance.GetCalFile("TriggerDelays")
                as BasicCalFile;

            if (cf != null)
            {
                cf.ItemChanged += TriggerDelaysRowChanged;
            }

            // Route changes to the MasterSlaveDelays cal file to handler
            cf = AlignDataFactory.Instance.GetCalFile("MasterSlaveDelays")
                as BasicCalFile;

            if (cf != null)
            {
                cf.ItemChanged += MasterSlaveDelaysRowChanged;
            }

            // Route changes to the MasterSlavePostTriggerDelays cal file to handler
            cf = AlignDataFactory.Instance.GetCalFile("MasterSlavePostTriggerDelays")
                as BasicCalFile;

            if (cf != null)
            {
                cf.ItemChanged += MasterSlavePostTriggerDelaysRowChanged;
            }

            // Route changes to the MasterSlaveExtraTriggerDelaysNarrowBand cal file to handler
            cf = AlignDataFactory.Instance.GetCalFile("MasterSlaveExtraTriggerDelaysNarrowBand")
                as BasicCalFile;

            if (cf != null)
            {
                cf.ItemChanged += MasterSlaveExtraTriggerDelaysNarrowBandRowChanged;
            }

        }

        /// <summary>
        /// Initializes the hardware to a default state that is safe for the other Toronado
        /// sub-systems to use
        /// </summary>
        /// <exception cref="System.Exception">
        /// If hardware operation fails, or if this logical object does not support a parameter
        /// or is not bound to the required hardware object(s)
        /// </exception>
        public override void Init()
        {
            uint value = 0;
            // Force re-swap of event count on next arm
            m_FrameSyncEnabled = false;

            // Disable trigger for now - no need to check completion status
            // Holdoff is to remove the edge trigger glitches that we frequently see when the edge is
            //  tri-stated and gets a switch
            ml_TriggerHoldoff.Set(0);        
            // These bits, when zero, cancel the previous values and
            // ensure that user-requested bbiq behavior isn't modified by
            // by state changes that don't require a change
            ml_SweepControl.Get(ref value);
            // The current latch is read and only selected fields are changed, so bits set by other
            // paths, such as BBIQ partial sampling, are kept.
            HADS.SigAcq.ToronadoTrigger.SweepControl sweepLatch = new ToronadoTrigger.SweepControl(value);

            sweepLatch.TriggerEnable = 0;
            sweepLatch.CpuStop = 1;
            sweepLatch.CpuStart = 0;
            sweepLatch.GateSweep = 0;
            sweepLatch.TrigWithGate = 0;
            sweepLatch.HoldoffType = 0;
            sweepLatch.LevelTrigger = 0;
            sweepLatch.TriggerMode = 0;

            ml_SweepControl.Set((UInt32)sweepLatch);
            ml_SweepArmInvert.Set(0);
            ml_FreeRunPeriod.Set((UInt16)TriggerConsts.FreeRunCount);

            // Determine whether to use wide delay register
            if (null != m_ToronadoDigitalIf)
            {
                UInt32 revTemp = m_ToronadoDigitalIf.ControlCodeVersion;
                // The wide delay register is used only when the control code revision is at least
                // WideDelayToronadoRev. Without a digital IF object, the narrow register is used.
                m_UseWideDelay = (UInt32)TriggerConsts.WideDelayToronadoRev <= revTemp;
            }
            else
            {
                m_UseWideDelay = false;
            }

            EnableBBIQTriggerInterpolator(false);

            m_lastTvTrigField = 0;
            m_lastTvLine = 0;
        }


        /// <summary>
        /// Configures the trigger circuit to use the given trigger source as the trigger for an
        /// analysis operation (e.g. Vvm or spectrum measurement).  If a triggering source other than
        /// toronado is selected, this method assumes that the trigger control route selected is the
        /// one that will be used.  If toronado data trigger or frame trigger is selected, these methods
        /// assume route number two.   This function configures the trigger source and conditioning
        /// circuit to respond to transitions of the selected source.  It also configures the
        /// timge engine to timestamp the receipt of the trigger.  This timestamp is
        /// used by downstream analysis routines to determine the temporal offset of the trigger
        /// relative to the start of the digitized data.
        /// </summary>
        /// <param name="trigger">Trigger being configured</param>
        /// <param name="abortHandler">Abort handler</param>
        /// <returns>Success status</returns>
        /// <exception cref="System.Exception">
        /// If hardware operation fails, or if this logical object does not support a parameter
        /// or is not bound to the required hardware object(s)
        /// </exception>
        public virtual bool SetupTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            #region TriggerSetup

            ml_FrameSyncEnable.Set(0);

            uint value = 0;

            if (ml_SweepTrigToIntSwp != null)
            {
                if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
                {
                    ml_SweepTrigToIntSwp.Set(1);
                }
                else
                {
                    ml_SweepTrigToIntSwp.Set(0);
                }
            }

            // Turn off forcing of Line Trigger config, so just do a set
            ml_SweepControl.Get(ref value);
            HADS.SigAcq.ToronadoTrigger.SweepControl sweepLatch = new ToronadoTrigger.SweepControl(value);

            sweepLatch.TriggerEnable = 0;
            sweepLatch.CpuStop = 0;
            sweepLatch.LevelTrigger = 0;

            ml_SweepControl.Set((UInt32)sweepLatch);

            // Keep track of glitch masks
            int glitchMaskHigh = (int)System.Math.Ceiling(
                (double)((trigger.GlitchMaskHigh - 0.0000001) * ToronadoDigitalIf.SampleClockRate));

            if (glitchMaskHigh > 0xFFFFFF)
            {
                glitchMaskHigh = 0xFFFFFF;
            }

            int glitchMaskLow = (int)System.Math.Ceiling(
                (double)((trigger.GlitchMaskLow - 0.0000001) * ToronadoDigitalIf.SampleClockRate));
            
            if (glitchMaskLow > 0xFFFFFF)
            {
                glitchMaskLow = 0xFFFFFF;
            }
            
            // Holdoff is truncated to sample clocks and later clamped to 24 bits. Line trigger
            // forces it to 0.
            uint holdoff = (uint)(trigger.TriggerHoldoff * ToronadoDigitalIf.SampleClockRate);

            // Make sure segment timing/unsettled time does not affect trigger output
            ml_ListUnsettledTimeEnable.Set(0);
            ml_ListSegmentTimeEnable.Set(0);

            switch (trigger.TriggerType)
            {
                case TriggerSource.Disarmed:
                {
                    break;
                }
                case TriggerSource.LineTrigger0:
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    holdoff = 0;        // use TIC
                    ml_SweepTrigMux.Set((UInt32)TriggerConsts.ASG);

                    SetTriggerPolarity(false);
                    break;
                }
                case TriggerSource.EXTERNAL_TRIGGER:	
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    #region ExtTrigConfig
                    switch (trigger.TrigData)
                    {
                        case SacqTriggerConfig.TrigDataType.ADC:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.AdcToMag);
                            ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.LogMag:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                            ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Phase:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_PhaseToAux);
                            ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Freq:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_FreqToAux);
                            ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Video:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                            ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                            break;
                        }
                    }
                    #endregion

                    SetTriggerPolarity(trigger.TriggerSlopeInvert);
                    break;
                }
                case TriggerSource.RF_BURST_TRIGGER:
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    #region ExtTrigConfig
                    switch (trigger.TrigData)
                    {
                        case SacqTriggerConfig.TrigDataType.ADC:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.AdcToMag);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.LogMag:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Phase:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_PhaseToAux);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Freq:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_FreqToAux);
                            break;
                        }
                        case SacqTriggerConfig.TrigDataType.Video:
                        {
                            ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                            break;
                        }
                    }
                    // A glitch mask or receiver-driven sweep needs the magnitude path; otherwise
                    // the aux comparator is used.
                    if ((0 < glitchMaskHigh) || (0 < glitchMaskLow) || trigger.RxDrivesIntSwp)
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                    }
                    else
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                    }
                    #endregion

                    SetTriggerPolarity(false);
                    break;
                }
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    if ((0 < glitchMaskHigh) || (0 < glitchMaskLow) || trigger.RxDrivesIntSwp)
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                    }
                    else
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                    }

                    SetTriggerPolarity(false);                    
                    break;
                }
                case TriggerSource.WIDEBAND_BURST_TRIGGER:
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    if ((0 < glitchMaskHigh) || (0 < glitchMaskLow))
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                    }
                    else
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                    }

                    SetTriggerPolarity(false);
                    break;
                }
                case TriggerSource.TdmaBurstTrigger:
                {
                    if (trigger.UseSettled)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    if ((0 < glitchMaskHigh) || (0 < glitchMaskLow))
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.MagTrig);
                    }
                    else
                    {
                        ml_SweepTrigMux.Set((UInt32)TriggerConsts.AuxTrig);
                    }

                    SetTriggerPolarity(false);
                    break;
                }
                case TriggerSource.FrameTrigger:
                {   // Don't configure glitch, slope, holdoff
                    ml_FrameSyncSource.Set(0);

                    if (trigger.UseSettled && m_DifTrigger != null)
                    {
                        SetupExtSweepArmMux();
                    }
                    else
                    {
                        // Make sure sweep arm is disabled.  Prevents false triggering of
                        // AUTO trigger mode in ARMED state.
                        ShutoffExtSweepArmMux();
                    }

                    ml_SweepTrigMux.Set((UInt32)TriggerConsts.FrameTrig);
                    SetTriggerPolarity(false);
                    break;
                }
                case TriggerSource.LineTriggerPhase:
                {
                    // Configure various registers for TV/line triggering
                    int tvLine = (int)trigger.TvTrigLine;
                    TVTriggerField tvField = trigger.TvTrigField;
                    TVTriggerStandard tvStandard = trigger.TvTrigStandard;

                    ml_SweepTrigMux.Set((UInt32)TriggerConsts.TVTrigger);
                    ml_TvStandard.Set((UInt16)tvStandard);

                    // Set max. number of lines per frame based on standard
                    int numLines = 0;
                    if (TVTriggerStandard.NTSC == tvStandard ||
                        TVTriggerStandard.PAL_M == tvStandard || 
                        TVTriggerStandard.ARIB_525 == tvStandard || 
                        TVTriggerStandard.NTSC_J == tvStandard || 
                        TVTriggerStandard.NTSC_4_43 == tvStandard)
                    {
                        numLines = 525;
                    }
                    else
                    {
                        numLines = 625;
                    }

                    if (tvLine < 1)
                    {
                        tvLine = 1;
                    }
                    else if (tvLine > numLines)
                    {
                        tvLine = numLines;
                    }

                    // Adjust tvLine for odd/even field sync pulse
                    if (tvField != m_lastTvTrigField || tvLine != m_lastTvLine)
                    {
                        if (TVTriggerField.ODD == tvField || TVTriggerField.PROGRESSIVE == tvField)
                        {
                            ml_TvLine.Set((UInt32)tvLine);
                        }
                        else
                        {
                            int halfFrame = (int)System.Math.Floor(numLines / 2.0) + 1;
                            if (tvLine < halfFrame)
                            {
                                ml_TvLine.Set((UInt32)(tvLine + halfFrame));
                            }
                            else if (tvLine >= halfFrame)
                            {
                                ml_TvLine.Set((UInt32)tvLine);
                            }
                        }
                    }
                    m_lastTvTrigField = tvField;
                    m_lastTvLine = tvLine;

                    // Don't configure glitch, slope, holdoff, etc.
                    break;
                }
                default:
                {
                    // Don't support the trigger source
                    throw new Exception("Attempt to arm unsupported trigger type");
                }
            }
            #endregion

            #region FrameSync
            if ((TriggerSource.RF_BURST_TRIGGER == trigger.TriggerType) || 
                (TriggerSource.LEVEL_VIDEO_TRIGGER == trigger.TriggerType) ||
                trigger.ForceFrameTrigSync)
            {
                // The frame period is held in 16.16 fixed point of sample clocks. The integer part
                // goes to the length register minus one, and the low 16 bits go to the fraction
                // register.
                double frameTrigger = System.Math.Round(trigger.FramePeriod * ToronadoDigitalIf.SampleClockRate * 65536.0);
                int iFrameTrigger = (int)(frameTrigger / 65536.0);
                UInt16 sFrameFrations = (UInt16)(frameTrigger - (iFrameTrigger * 65536.0));
                if (frameTrigger < 0)
                {
                    iFrameTrigger = 0;
                    sFrameFrations = 0;
                }
                else if (0xFFFFFF <= iFrameTrigger)
                {
                    iFrameTrigger = 0xFFFFFF;
                    sFrameFrations = (UInt16)0xFFFF;
                }

                ml_FrameLength.Set((0 < iFrameTrigger) ? (UInt32)(iFrameTrigger - 1) : (UInt32)0);
                ml_FrameFraction.Set(sFrameFrations);

                // Every sync mode except the default enables frame sync, which ArmTrigger then
                // turns on. The default instead applies the frame offset through
                // SetFrameTriggerOffset.
                switch (trigger.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.SweepTrig:        // Sweep Trigger
                    {
                        ml_FrameSyncSource.Set((UInt16)FrameSyncMux.SweepTrig);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;
                    }
                    case PeriodTrigSyncSource.GateTrig:        // Gate Trigger
                    {
                        ml_FrameSyncSource.Set((UInt16)FrameSyncMux.GateTrig);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;
                    }
                    case PeriodTrigSyncSource.GateArm:       // Gate Arm
                    {
                        ml_FrameSyncSource.Set((UInt16)FrameSyncMux.GateArm);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;
                    }
                    case PeriodTrigSyncSource.WBBurstTrig:      // Wideband burst trigger
                    {
                        ml_FrameSyncSource.Set((UInt16)FrameSyncMux.SweepTrig);
                        SetupWBBurstSyncSource(trigger);

                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;

                        break;
                    }
                    case PeriodTrigSyncSource.MagTrig:        // Video
                    {
                        switch (trigger.TrigData)
                        {
                            case SacqTriggerConfig.TrigDataType.ADC:
                            {
                                ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.AdcToMag);
                                ml_FrameSyncSource.Set((UInt16)FrameSyncMux.MagTrig);
                                break;
                            }
                            case SacqTriggerConfig.TrigDataType.LogMag:
                            {
                                ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                                ml_FrameSyncSource.Set((UInt16)FrameSyncMux.MagTrig);
                                break;
                            }
                            case SacqTriggerConfig.TrigDataType.Phase:
                            {
                                ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_PhaseToAux);
                                ml_FrameSyncSource.Set((UInt16)FrameSyncMux.AuxTrig);
                                break;
                            }
                            case SacqTriggerConfig.TrigDataType.Freq:
                            {
                                ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_FreqToAux);
                                ml_FrameSyncSource.Set((UInt16)FrameSyncMux.AuxTrig);
                                break;
                            }
                            case SacqTriggerConfig.TrigDataType.Video:
                            {
                                ml_PreVbwTrigMode.Set((UInt32)TriggerConsts.LogMagToMag_VideoToAux);
                                ml_FrameSyncSource.Set((UInt16)FrameSyncMux.AuxTrig);
                                break;
                            }
                        }

                        if (trigger.TriggerSlopeInvert)
                        {
                            ml_FrameSyncInvert.Set(1);
                        }
                        else
                        {
                            ml_FrameSyncInvert.Set(0);
                        }

                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;
                    }
                    default:
                    {
                        ml_FrameSyncSource.Set(0);
                        SetFrameSyncGlitchMasks(0d, 0d);
                        m_FrameSyncEnabled = false;
                        ml_FrameSyncInvert.Set(0);
                        double triggerOffsetTemp = trigger.FrameTrigOffset;
                        double periodTemp = trigger.FramePeriod;
                        // The fraction is a 0..65535 count, so half a clock is 0x8000.
                        int clocksTemp = iFrameTrigger + ((0x8000 <= sFrameFrations) ? 1 : 0);//Round off the fractional part
                        SetFrameTriggerOffset(triggerOffsetTemp, periodTemp, clocksTemp);

                        break;
                    }
                }
            }
            #endregion //FrameSync
           
            #region Prop

            // Route to DifTrigger
            if (null != m_DifTrigger)
            {
                m_DifTrigger.SetupTrigger(trigger);
            }

            //  If using an internal trigger
            if (TriggerSource.Disarmed == trigger.TriggerType)
            {
                SetTriggerGlitchMasks(0, 0, trigger.TriggerSlopeInvert);
            }
            else
            {
                SetTriggerGlitchMasks(glitchMaskLow, glitchMaskHigh, trigger.TriggerSlopeInvert);
            }

            if (0xFFFFFF < holdoff)
            {
                holdoff = 0xFFFFFF;
            }

            //  If the holdoff has changed
            if (holdoff != m_Swp_Holdoff)
            {
                m_LastTriggerMode = 0;
                ml_TriggerHoldoff.Set(holdoff);
                m_Swp_Holdoff = holdoff;
            }

            // Any positive auto time under 1 ms is raised to 1 ms. Zero stays zero, which means
            // wait forever.
            if (0.001 > trigger.AutoTrigger && 0 < trigger.AutoTrigger)
            {
                m_AutoTriggerTime = 0.001;
            }
            else
            {
                m_AutoTriggerTime = trigger.AutoTrigger;
            }
            #endregion
            
            #region ClearIntBlock
            ClearInterrupts(abortHandler);
            #endregion
            return true;
        }

        /// <summary>
        /// <para>Arms the trigger.  This method waits until release of a software latch then releases the sweep
        /// resource programs circuit to respond to the selected trigger.</para>
        /// <remarks>
        /// <para>IMPORTANT!  Callers MUST call SignalWaitForTriggerState so clients can determine when the
        /// trigger circuit is awaiting a trigger event.</para></remarks>
        /// </summary>
        /// <param name="trigger">Trigger being configured</param>
        /// <param name="abortHandler">Abort handler</param>
        /// <returns>Success status</returns>
        /// <exception cref="System.Exception">
        /// If hardware operation fails, or if this logical object does not support a parameter
        /// or is not bound to the required hardware object(s)
        /// </exception>
        public virtual bool ArmTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            #region ArmTrig

            // Perform explicit threshold programming on external trigger inputs
            if ((TriggerSource.LEVEL_VIDEO_TRIGGER == trigger.TriggerType) || 
                ((TriggerSource.FrameTrigger == trigger.TriggerType || TriggerSource.PeriodicTrigger == trigger.TriggerType) &&
                 (PeriodTrigSyncSource.MagTrig == trigger.FrameSyncMode)))
            {
                // The level is converted to raw video units and rounded. The shift by 16 then
                // keeps the rounded upper 16 bits; the +0x8000 rounds to the nearest value instead
                // of truncating.
                UInt32 trigThresh = (UInt32)(((trigger.TriggerLevel - trigger.VideoOffset) / trigger.VideoScale) + 0.5);
                trigThresh = (trigThresh + 0x8000) >> 16;
                UInt32 backOffThresh = trigThresh;
                // Hysteresis is placed above the threshold for an inverted slope and below it
                // otherwise, so the re-arm level always sits on the far side of the trigger edge.
                // The subtraction is unsigned, so a threshold smaller than the hysteresis wraps
                // around.
                if (trigger.TriggerSlopeInvert)
                {
                    trigThresh += m_MagnitudeTriggerHysteresis;
                }
                else
                {
                    backOffThresh -= m_MagnitudeTriggerHysteresis;
                }

                // LogMag and ADC data are routed to the magnitude comparator and the other kinds
                // to the aux comparator. This matches the routing chosen in SetupTrigger.
                if ((SacqTriggerConfig.TrigDataType.LogMag == trigger.TrigData) || 
                    (SacqTriggerConfig.TrigDataType.ADC == trigger.TrigData))
                {
                    ml_MagTrgHiLvl.Set(trigThresh);
                    ml_MagTrgLoLvl.Set(backOffThresh);
                }
                else
                {
                    ml_AuxTrgHiLvl.Set(trigThresh);
                    ml_AuxTrgLoLvl.Set(backOffThresh);
                }
            }

            if (m_FrameSyncEnabled)
            {
                ml_FrameSyncEnable.Set(1);
            }
            #endregion

            #region SettlingTime
            //
            // Reconfigure the Toronado to use the latest settling time, if required
            //
            double settleTimens = ((HadsHardwareSettling.Instance.CurrentSettlingTimeSec(trigger.VbwActive) - 0.0000001) 
                * ToronadoDigitalIf.SampleClockRate) + 0.5;
            // The delay is raised to at least MinTrigDelay samples, per the note on that constant
            // about the variable-length BBIQ measurement.
            if (settleTimens < (uint)TriggerConsts.MinTrigDelay) //Corrective action to hardware delay requirements
            {
                settleTimens = (uint)TriggerConsts.MinTrigDelay;
            }

            uint value = m_PreTriggerCount;

            // Determine pre-trigger time
            if (0 < m_PreTriggerCount)
            {
                // When a pre-trigger count exists, the delay holds the settling time plus
                // pre-trigger samples and is written to the pre-trigger register. Afterwards it is
                // zeroed, so the enable-delay register is turned off in that case.
                settleTimens += (0.0000001 * ToronadoDigitalIf.SampleClockRate);

                if (trigger.ContinuousCapture && trigger.IsFirstAcquisition)
                {
                    // determined empirically
                    settleTimens += (0.080 * ToronadoDigitalIf.SampleClockRate);
                }
                else if (0 < (int)settleTimens)
                {
                    settleTimens += m_PreTriggerCount;
                }
                else
                {
                    settleTimens = m_PreTriggerCount;
                }
                m_IsFirstAcquisition = trigger.IsFirstAcquisition;
                m_StripChartMode = trigger.StripChartMode;
                m_ClickMode = trigger.ClickMode;
                m_StripChartUISweepTime = trigger.StripChartUISweepTime;

                // Values outside of pre-set range, or 0 need no adjusting
                if (trigger.ContinuousCapture && !trigger.IsFirstAcquisition)
                {
                    value = 0;
                }
                else if (settleTimens > uint.MaxValue)
                {
                    value = uint.MaxValue;
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                        "ToronadoTrigger::ArmTrigger: PreTrigger count too large for counter");
                }
                else
                {
                    value = (uint)settleTimens;
                }

                settleTimens = 0;
            }

            ml_PreTriggerDelay.Set(value);
            ml_PostTriggerDelay.Set(m_PostTriggerCount);

            //  Select the latch appropriated for the Toronado device control version
            if (m_UseWideDelay)
            {
                //  Need to set the event counter 
                if ((int)settleTimens > int.MaxValue)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, String.Format(
                        "ToronadoTrigger::ArmTrigger: Settling count of 0x{0:X} too large for counter", (int)settleTimens));
                    settleTimens = int.MaxValue;
                }

                if (0 < (int)settleTimens)
                {
                    ml_TriggerEnableWideDelay.Set((int)settleTimens);
                    ml_TriggerEnableWideDelayEnable.Set(1);
                }
                else
                {
                    ml_TriggerEnableWideDelayEnable.Set(0);
                }
            }
            else //  Use narrow delay register
            {
                //  Need to set the event counter as it is clocked off the sample clock
                if ((int)settleTimens > 0x0FFFFFFF)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, String.Format(
                        "ToronadoTrigger::ArmTrigger: Settling count of 0x{0:X} too large for counter", (int)settleTimens));
                    settleTimens = 0x0FFFFFFF;
                }

                if (0 < (int)settleTimens)
                {
                    ml_TriggerEnableDelay.Set((int)settleTimens);
                    ml_TriggerEnableDelayEnable.Set(1);
                }
                else
                {
                    ml_TriggerEnableDelayEnable.Set(0);
                }
            }
            #endregion

            #region EnableTrig
            //
            // Ensure the sweep control latch values are appropriate for trigger to move to the armed state
            //
            value = 0;
            ml_SweepControl.Get(ref value);
            HADS.SigAcq.ToronadoTrigger.SweepControl sweepLatch = new ToronadoTrigger.SweepControl(value);

            // The one-shot command bits are cleared and written first, so the following write with
            // them set produces a fresh 0-to-1 transition.
            sweepLatch.StartPreDelay = 0;
            sweepLatch.LoadSweepCount = 0;
            sweepLatch.LoadBucketCount = 0;
            sweepLatch.LoadBucketLsb = 0;
            sweepLatch.StartNewSweep = 0;

            // Reconfigure the trigger mode only if necessary
            if (m_LastTriggerMode != m_TriggerMode)
            {
                sweepLatch.TriggerMode = 0;
                m_LastTriggerMode = m_TriggerMode;
            }

            ml_SweepControl.Set((UInt32)sweepLatch);

            // Start the pre-delay counter if required
            if (0 < m_PreTriggerCount)
            {
                sweepLatch.StartPreDelay = 1;
            }

            // Set up for the new sweep
            sweepLatch.TriggerMode = (byte)m_TriggerMode;
            sweepLatch.LoadSweepCount = 1;
            sweepLatch.LoadBucketCount = 1;
            sweepLatch.LoadBucketLsb = 1;
            ml_SweepControl.Set((UInt32)sweepLatch);

            if (trigger.BucketLength != 0)
            {
                // The bucket length register holds the length minus one, so a length of 1 writes
                // 0.
                UInt32 tempBktLen = (uint)((0 < trigger.BucketLength) ? (int)trigger.BucketLength - 1 : 0);
                ml_BucketLength.Set(tempBktLen);
            }

            // Ensure the settling time is programmed before enabling the trigger
            FlushIoBuffers();

            // Now that trigger timing is ready, program the timing engine
            sweepLatch.StartNewSweep = 1;
            sweepLatch.TriggerEnable = 1;
            ml_SweepControl.Set((UInt32)sweepLatch);
            #endregion

            #region IntVerif
            // Ensure the timing engine has acknowledged the trigger state change command
            VerifySweepArmBegin(abortHandler);
            #endregion
            
            // Signal that the trigger circuit has been loaded and is ready to receive a trigger event
            trigger.SignalWaitForTriggerState(true);
            return true;
        }

        /// <summary>
        /// This function verifies that the trigger circuit has the following behavior:
        /// 1) Detect a trigger as soon as it is request
        /// 2) Detect a trigger within the window specified by the trigger's auto time within a few iterations
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// The result of the trigger operation, one of the following results:
        /// <para>AUTOTRIGGERED: the trigger event could only be detected after the
        /// trigger's auto time has expired</para>
        /// <para>SUCCESS: the hardware detected the event within the time specified</para>
        /// <para>ABORTED: the operation was aborted via an abort event</para>
        /// <para>See the SacqReturnCODE enumeration for more details about these and other
        /// error codes</para>
        /// </returns>
        public virtual SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;
            //  Ensure triggering occurs and that values are set immediately
            if (null != m_TriggerIOSession)
            {
                bool abortTriggered = false;
                try
                {
                    // Hardware interrupt returns when a hardware trigger is detected
                    List<System.Threading.WaitHandle> handleArray = new List<System.Threading.WaitHandle>();
                    if (null != abortHandler)
                    {
                        handleArray.Add((System.Threading.WaitHandle)abortHandler.getAbortEvent(ref abortTriggered));
                        if (abortTriggered)
                        {
                            return SacqReturnCODE.sacqReturnABORTED;
                        }
                    };

                    uint flags = (uint)TriggerConsts.IntSweepTrig;

                    NativeWrapper.IOResult result = m_TriggerIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal,
                        new NativeWrapper.SafePinnedObject(flags, 0, 0), new NativeWrapper.SafePinnedObject(null, 0, 0), null);
                    if (result.IOPending)
                    {
                        // The auto time is converted from seconds to milliseconds. Zero or
                        // negative waits forever. SetupTrigger raises any positive value under 1
                        // ms to 1 ms.
                        int autoWaitTime = (int)(m_AutoTriggerTime * 1000);
                        // if auto time is 0, wait forever
                        autoWaitTime = (0 < autoWaitTime) ? autoWaitTime : NativeDefinitions.Win32ApiConstants.Infinite;

                        int iResult = m_TriggerIOSession.EndIO(result, handleArray, autoWaitTime);
                        // signal that the trigger has been received
                        trigger.SignalWaitForTriggerState(false);

                        bool retCancel;
                        int cancelErr;
                        switch (iResult)
                        {
                            // Success includes the case where no session is open. Then nothing is
                            // waited on and OK is returned.
                            case WAIT_OBJECT_0:         // interrupt signaled means the trigger occured
                            {
                                trigger.SignalTriggeredState(true);
                                break;
                            }
                            case WAIT_FAILED:           // abort triggered means the trigger has aborted the current activity
                            {
                                // Disable the triggering mechanism
                                retCancel = m_TriggerIOSession.CancelIO();
                                if (!retCancel)
                                {
                                    cancelErr = m_TriggerIOSession.GetLastError();
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                                        "CancelIo failed with error: " + cancelErr.ToString());
                                }
                                return SacqReturnCODE.sacqReturnABORTED;
                            }
                            // For the abandoned and auto-timeout results, a trigger is forced by
                            // disabling the source mux and pulsing CPU start 0-1-0. Setting
                            // m_LastTriggerMode to 0 forces the next arm to rewrite the mode.
                            case WAIT_ABANDONED:    // allow triggering to continue with automatic trigger
                            {   // Generate internal trigger
                                ml_SweepTrigMux.Set((UInt32)TriggerConsts.Disabled);
                                m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
                                ml_SweepTrigMode.Set(m_TriggerMode);
                                m_LastTriggerMode = 0;
                                ml_SweepLevelTrig.Set(0);
                                ml_SweepCpuStart.Set(0);
                                ml_SweepCpuStart.Set(1);
                                ml_SweepCpuStart.Set(0);
                                trigger.SignalTriggeredState(true);
                                break;
                            }
                            // The combined timeout-plus-abandoned code is the only path that
                            // reports AUTOTRIGGERED. A plain abandoned result forces a trigger but
                            // still reports OK.
                            case (WAITIOCOMPLETE_TIMEOUT | WAIT_ABANDONED)://special case - trigger timeout with auto
                            {
                                // Generate internal trigger
                                ml_SweepTrigMux.Set((UInt32)TriggerConsts.Disabled);
                                m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
                                ml_SweepTrigMode.Set(m_TriggerMode);
                                m_LastTriggerMode = 0;
                                ml_SweepLevelTrig.Set(0);
                                ml_SweepCpuStart.Set(0);
                                ml_SweepCpuStart.Set(1);
                                ml_SweepCpuStart.Set(0);
                                retVal = SacqReturnCODE.sacqReturnAUTOTRIGGERED;
                                trigger.SignalTriggeredState(true);
                                break;
                            }
                            default:                    //  (unexpected result)
                            {
                                m_TriggerIOSession.CancelIO();
                                return SacqReturnCODE.sacqReturnACQ_FAILURE;
                            }
                        }
                    }
                    else
                    {
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                            "INTERRUPT_SIGNAL error: " + m_TriggerIOSession.GetLastError());
                        return SacqReturnCODE.sacqReturnACQ_FAILURE;
                    }
                }
                finally
                {
                    if (null != abortHandler)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// This function looks for the "valid" flag to be set in the sweep status sent from the
        /// FPGA. Valid would indicate that the hardware has processed all required triggers events
        /// to implement a sweep of required settings.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// The result of the trigger operation, one of the following results:
        /// <para>Success: the timing engine has completed a "sweep" of data and is ready
        /// to perform VVM and/or spectrum operations</para>
        /// <para>ABORTED: the operation was aborted via an abort event</para>
        /// <para>ACQ_FAILURE: Acquisition failure</para>
        /// <para>See the SacqReturnCODE enumeration for more details about these and other
        /// error codes</para>
        /// </returns>
        public SacqReturnCODE VerifyTrigValid(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;
            if (null == m_ToronadoIOSession)
            {
                return retVal;
            }
            bool abortTriggered = false;
            try
            {
                // Hardware interrupt returns when a hardware trigger is detected
                List<System.Threading.WaitHandle> handleArray = new List<System.Threading.WaitHandle>();
                if (null != abortHandler)
                {
                    handleArray.Add((System.Threading.WaitHandle)abortHandler.getAbortEvent(ref abortTriggered));
                    if (abortTriggered)
                    {
                        return SacqReturnCODE.sacqReturnABORTED;
                    }
                };

                UInt32 flags = (uint)ToronadoDIFConsts.IntTrigValid;

                NativeWrapper.IOResult result = m_ToronadoIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal,
                    new NativeWrapper.SafePinnedObject(flags, 0, 0), new NativeWrapper.SafePinnedObject(null, 0, 0), null);
                if (result.IOPending)
                {
                    // According to specification, timeout is handled by a separate interrupt
                    int iResult = m_ToronadoIOSession.EndIO(result, handleArray, NativeDefinitions.Win32ApiConstants.Infinite);
                    bool retCancel;
                    int cancelErr;
                    // wait completes when either
                    // 1. the hardware signalled an error; 2. app is aborted; 3. timeout occurs
                    switch (iResult)
                    {
                        case WAIT_OBJECT_0:         // interrupt signaled means the trigger occured
                        {   // So that continuous capture functions correctly, we need to
                            // determine the start address of the next data capture.
                            // This needs to be computed after the last data completes and
                            // before arming a new trigger.
                            SetContinuousCaptureStartAddress();
                            break;
                        }
                        case WAIT_FAILED:           // abort triggered means the trigger has aborted the current activity
                        {
                            // Disable the triggering mechanism
                            retCancel = m_ToronadoIOSession.CancelIO();
                            if (!retCancel)
                            {
                                cancelErr = m_ToronadoIOSession.GetLastError();
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CancelIo failed with error: " + cancelErr.ToString());
                            }
                            return SacqReturnCODE.sacqReturnABORTED;
                        }
                        // The wait is infinite, so a timeout result can only come from the driver.
                        case WAITIOCOMPLETE_TIMEOUT:    // triggering did not occur within allowed time
                        {
                            retVal = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Trigger timeout");
                            break;
                        }
                        default:                    //  (unexpected result)
                        {
                            m_ToronadoIOSession.CancelIO();
                            return SacqReturnCODE.sacqReturnACQ_FAILURE;
                        }
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                        "INTERRUPT_SIGNAL error: " + result.ErrorCode);
                    return SacqReturnCODE.sacqReturnACQ_FAILURE;
                }
            }
            finally
            {
                if (null != abortHandler)
                {
                    abortHandler.releaseAbortEvent();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Ensures the first SWEEP BEGIN interrupt has been detected
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// the success status, if the status fails, it returns false
        /// </returns>
        public bool VerifySweepBegin(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepBegin, abortHandler);
        }

        /// <summary>
        /// Ensures the first SWEEP PAUSE interrupt has been detected
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// the success status, if the status fails, it returns false
        /// </returns>
        public bool VerifySweepPause(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepPause, abortHandler);
        }

        /// <summary>
        /// Ensures the first SWEEP END interrupt has been detected
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// the success status, if the status fails, it returns false
        /// </returns>
        public bool VerifySweepEnd(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepStop, abortHandler);
        }

        /// <summary>
        /// Ensures the first SWEEP ARM BEGIN interrupt has been detected
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns>
        /// the success status, if the status fails, it returns false
        /// </returns>
        public bool VerifySweepArmBegin(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepArmBegin, abortHandler);
        }

        /// <summary>
        /// This routine resets the sweep resources into a state where it submits no further trigger events and the act of changing
        /// trigger types will not cause a false trigger.
        /// </summary>
        /// <param name="trigger"></param>
        /// <returns>
        /// the success status, if the status fails, it returns false
        /// </returns>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigger)
        {
            uint value = 0;
            ml_SweepControl.Get(ref value);
            HADS.SigAcq.ToronadoTrigger.SweepControl sweepLatch = new ToronadoTrigger.SweepControl(value);
            sweepLatch.TriggerEnable = 0;
            sweepLatch.CpuStop = 1;
            ml_SweepControl.Set((UInt32)sweepLatch);

            // Disable frame request overwrite
            if (ml_SweepTrigToIntSwp != null)
            {
                ml_SweepTrigToIntSwp.Set(0);
            }

            trigger.SignalWaitForTriggerState(false);
            trigger.SignalTriggeredState(false);
            return true;
        }      

        // Explicitly disables frame sync
        public void DisableFrameSync()
        {
            ml_FrameSyncEnable.Set(0);
        }

        public void SetFrameTriggerOffset(double fOfst, double fPeriod, int fClocks)
        {
            // The work is skipped when the offset has not changed. Because of this,
            // m_FrameTriggerOffset must always match what the hardware was last told.
            if (m_FrameTriggerOffset != fOfst)
            {
                double deltaOffset;
                DelayTimer settleTimer = new DelayTimer();
                UInt32 adjBusy = 0;

                if (fPeriod != 0.0)
                {
                    // IEEERemainder wraps the offset change into about plus or minus half a
                    // period, so the adjustment takes the shorter way around the frame. A zero
                    // period skips this and uses no delta, which also avoids the division.
                    deltaOffset = Math.IEEERemainder(fOfst - m_FrameTriggerOffset, fPeriod);
                }
                else
                {
                    deltaOffset = 0.0;
                }
                // The adjustment in clocks is the frame length plus the offset change converted to
                // samples, rounded half away from zero. It is clamped to 0..16777216, and the
                // register gets one less than that. For example, a 10-clock frame with a +2-clock
                // delta gives 12, so 11 is written.
                int adjClocks = fClocks + (int)((ToronadoDigitalIf.SampleClockRate * deltaOffset) + (0.0 <= deltaOffset ? 0.5 : -0.5));
                if (0 > adjClocks) adjClocks = 0;
                else if (16777216 < adjClocks) adjClocks = 16777216;
                ml_FrameAdjust.Set((1 < adjClocks) ? (UInt32)(adjClocks - 1) : (UInt32)0);

                // The enable is pulsed 0 then 1 so the hardware sees a fresh edge and applies the
                // new adjustment value. Writing 1 twice would not start another adjustment.
                ml_FrameAdjustEnable.Set(0);
                ml_FrameAdjustEnable.Set(1);

                m_FrameTriggerOffset = fOfst;

                // Let the hardware finish adjusting the timing
                settleTimer.SetDelay(fPeriod);

                //  Block on BUSY bit clear or until time expires
                do
                {
                    // This polls the busy flag until it clears or one frame period has passed,
                    // whichever comes first. A zero period lets the loop end after the first read.
                    ml_FrameAdjustStatus.Get(ref adjBusy);
                } while (0 != adjBusy && !settleTimer.DelayDone());
            }
        }

        public void SetFrameSyncGlitchMasks(double loTime, double hiTime)
        {
            int glitchMaskHigh = (int)System.Math.Ceiling((double)((hiTime - 0.0000001) * ToronadoDigitalIf.SampleClockRate));
            if (glitchMaskHigh > 0xFFFFFF)
            {
                glitchMaskHigh = 0xFFFFFF;
            }
            int glitchMaskLow = (int)System.Math.Ceiling((double)((loTime - 0.0000001) * ToronadoDigitalIf.SampleClockRate));
            if (glitchMaskLow > 0xFFFFFF)
            {
                glitchMaskLow = 0xFFFFFF;
            }

            if (0 < glitchMaskHigh)
            {
                ml_FrameSyncGlitchHiCounter.Set((UInt32)glitchMaskHigh);
                ml_FrameSyncGlitchHiCounterEnable.Set(1);
            }
            else
            {
                ml_FrameSyncGlitchHiCounterEnable.Set(0);
            }

            if (0 < glitchMaskLow)
            {
                ml_FrameSyncGlitchLoCounter.Set((UInt32)glitchMaskLow);
                ml_FrameSyncGlitchLoCounterEnable.Set(1);
            }
            else
            {
                ml_FrameSyncGlitchLoCounterEnable.Set(0);
            }
        }

        /// <summary>
        /// Determines the first sample of the accumulated data. 
        /// </summary>
        /// <param name="config">
        /// The capture request</param>
        /// <param name="trigOfst">
        /// The offset between the first sample and the trigger event</param>
        /// <param name="roseNFell">
        /// Flag used to simulate ADC sample of the same polarity of the trigger edge</param>
        /// <returns>
        /// The index of the first sample</returns>
        public uint FirstSampleIndex(ToronadoDmaDriver.CaptureConfig config, uint trigOfst, bool roseNFell)
        {
            if (0 < config.PreTriggerCount)
            {
                // With a bucket length of 2 or less, the offset moves on by one extra sample.
                if (2 >= config.BucketLength)
                {
                    trigOfst++;
                }
                // Rising-edge captures correct by the bucket LSB parity; other captures correct by
                // the trigger's position within its bucket.
                if (roseNFell)
                {
                    trigOfst += AdjustForLsb((0 == (config.PreTriggerCount & 0x01)));
                }
                else
                {
                    trigOfst += AdjustTriggerIndex(config.BucketLength);
                }
            }
            // The index wraps in a ring of TotalCount samples. Adding TotalCount keeps the
            // unsigned subtraction from going negative when the pre-trigger count exceeds the
            // offset plus the discarded count. For example, with offset 3, pre 10, discarded 0 and
            // total 100, the result is 93.
            return (trigOfst - config.PreTriggerCount + config.DiscardedCount + config.TotalCount) % config.TotalCount;
        }

        /// <summary>
        /// Configures sweep timing for sweep and measurement data collection
        /// </summary>
        /// <param name="config">
        /// structure containing hardware timing configuration
        /// </param>
        /// <returns>
        /// result of programming timing settings
        /// </returns>
        public bool SetupTiming(TimingConfig config)
        {
            ml_SweepLength.Set(config.SweepLength);
            uint bktTemp; // If variable first-bucket, use this for bucket length
            if (config.VariableFirstBucketLength != 0)
            {
                bktTemp = (uint)((0 < config.VariableFirstBucketLength) ? (int)config.VariableFirstBucketLength - 1 : 0);
            }
            else
            {
                bktTemp = (uint)((0 < config.BucketLength) ? (int)config.BucketLength - 1 : 0);
            }
            ml_BucketLength.Set(bktTemp);

            ml_CompLagDelay.Set(config.CompLagDelay);
            ml_CompLeadDelay.Set(config.CompLeadDelay);
            ml_PostSweepCapture.Set(config.PostSweepCapture);
            ml_PostSweepCaptureEnable.Set(0);
            // The detector enable is the sum of the lead and lag delays.
            ml_DetectorEnable.Set(config.CompLeadDelay + config.CompLagDelay);
            // The pre- and post-trigger counts are only stored here; ArmTrigger writes them to the
            // hardware.
            m_PreTriggerCount = config.PreTriggerDelay;
            m_PostTriggerCount = config.PostTriggerDelay;
            m_sBktLsbIn = config.FirstBucketOdd;
            ml_BucketLsbIn.Set(m_sBktLsbIn);
            ml_IntClearTrigValid.Set(1);
            return true;
        }

        /// <summary>
        /// Determines the system path delay for the given trigger source
        /// </summary>
        /// <param name="trigger">The trigger type identifier</param>
        /// <returns>The delay, in seconds</returns>
        public double GetSystemDelay(TriggerSource trigger)
        {
            double retVal = 0.0f;
            switch (trigger)
            {
                case TriggerSource.LineTrigger0:
                {
                    retVal += m_ExtTrigger1Delay;
                    break;
                }
                case TriggerSource.EXTERNAL_TRIGGER:	
                {
                    retVal += m_ExtTrigger2Delay;
                    break;
                }
                case TriggerSource.RF_BURST_TRIGGER:
                {
                    retVal += m_RfBurstTriggerDelay;
                    break;
                }
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                {
                    retVal += m_VideoTriggerDelay;
                    break;
                }
                case TriggerSource.WIDEBAND_BURST_TRIGGER:
                {
                    retVal += m_WBBurstTriggerDelay;
                    break;
                }
                case TriggerSource.Disarmed:
                {
                    break;
                }
                default:
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// <para>When the trigger is in master-slave mode, we need to compensate for the
        /// group delay of the group de-lay group filter. This method
        /// determines the compensation factor to use.</para>
        /// <para>This method assumes narrow bandwidth filtering</para>
        /// </summary>
        /// <param name="trigger">The trigger type identifier</param>
        /// <returns>The delay, in seconds</returns>
        public double GetMasterSlaveTriggerDelayNarrow(TriggerSource trigger)
        {
            double retVal = 0.0;

            switch (trigger)
            {
                case TriggerSource.LineTrigger0:
                case TriggerSource.EXTERNAL_TRIGGER:	
                {
                    retVal += m_MasterSlaveTriggerDelayExt;
                    retVal += m_MasterSlaveTriggerDelayExtNarrow;
                    break;
                }
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                {
                    retVal += m_MasterSlaveTriggerDelayVideo;
                    retVal += m_MasterSlaveTriggerDelayVideoNarrow;
                    break;
                }
                case TriggerSource.FreeRun:
                {
                    retVal += m_MasterSlaveTriggerDelayFree;
                    retVal += m_MasterSlaveTriggerDelayFreeNarrow;
                    break;
                }
                default:        //  RF Burst, Wideband Burst, Frame Trigger
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// <para>When the trigger is in master-slave mode, we need to compensate for the
        /// group delay of the group de-lay group filter. This method
        /// determines the compensation factor to use.</para>
        /// <para>This method assumes wide bandwidth filtering</para>
        /// </summary>
        /// <param name="trigger">The trigger type identifier</param>
        /// <returns>The delay, in seconds</returns>
        public double GetMasterSlaveTriggerDelayWide(TriggerSource trigger)
        {
            double retVal = 0.0;

            switch (trigger)
            {
                case TriggerSource.LineTrigger0:
                case TriggerSource.EXTERNAL_TRIGGER:	
                {
                    retVal += m_MasterSlaveTriggerDelayExt;
                    break;
                }
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                {
                    retVal += m_MasterSlaveTriggerDelayVideo;
                    break;
                }
                case TriggerSource.FreeRun:
                {
                    retVal += m_MasterSlaveTriggerDelayFree;
                    break;
                }
                default:        //  RF Burst, Wideband Burst, Frame Trigger
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// When the trigger is in master-slave mode, we need to compensate for the
        /// group delay of the group de-lay group filter. This method
        /// determines the compensation factor to use.
        /// </summary>
        /// <param name="trigger">The trigger type identifier</param>
        /// <returns>The delay, in seconds</returns>
        public double GetMasterSlavePostTriggerDelay(TriggerSource trigger)
        {
            double retVal = 0.0;

            switch (trigger)
            {
                case TriggerSource.LineTrigger0:
                case TriggerSource.EXTERNAL_TRIGGER:	
                {
                    retVal += m_MasterSlavePostTriggerDelayExt;
                    break;
                }
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                {
                    retVal += m_MasterSlavePostTriggerDelayVideo;
                    break;
                }
                case TriggerSource.FreeRun:
                {
                    retVal += m_MasterSlavePostTriggerDelayFree;
                    break;
                }
                default:        //  RF Burst, Wideband Burst, Frame Trigger
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// <para>Sets the hardware glitch mask to the specified duration.</para>
        /// <para>If a device supports an high and low masks and both masks are are zero, it is assumed
        /// that the high glitch mask should be used for slope-invert modifications</para>
        /// </summary>
        /// <param name="loCount">The low count between 1 and 0xFFFFFF</param>
        /// <param name="hiCount">The high count between 1 and 0xFFFFFF</param>
        /// <param name="slopeInvert">Indicated slope invert modification</param>
        public void SetTriggerGlitchMasks(int loCount, int hiCount, bool slopeInvert)
        {
            // if the period polarity is inverted in hw, we have to swap
            // the hi and lo counters in order for the value to be applied
            // to the correct led
            // leave this before the change in slopes
            if (slopeInvert && IsTriggerExternalToToronado)
            {
                int indexTemp = hiCount;
                hiCount = loCount;
                loCount = indexTemp;
            }

            if (0 < hiCount)
            {
                ml_TriggerGlitchHiCounter.Set(hiCount);
                ml_TriggerGlitchHiCounterEnable.Set(1);
            }
            else
            {
                ml_TriggerGlitchHiCounterEnable.Set(0);
            }

            if (0 < loCount)
            {
                ml_TriggerGlitchLoCounter.Set(loCount);
                ml_TriggerGlitchLoCounterEnable.Set(1);
            }
            else
            {
                ml_TriggerGlitchLoCounterEnable.Set(0);
            }
        }

        /// <summary>
        /// Returns the latency between the trigger event and the start of the swept acquisition
        /// </summary>
        /// <param name="trig">The trigger type identifier</param>
        /// <param name="syncSrc">The frame sync source</param>
        /// <returns>The latency, in seconds</returns>
        public virtual double GetSweptTriggerLatency(TriggerSource trig, PeriodTrigSyncSource syncSrc)
        {
            // The latency is a fixed 1/600000 s, regardless of source.
            return 1.6666666666666667e-06;
        }

        /// <summary>
        /// Programs the hardware trigger holdoff to a new value without
        /// disrupting any states changes made.
        /// </summary>
        /// <param name="holdoff">Trigger holdoff in seconds</param>
        public void ReloadTriggerHoldoff(double holdoff)
        {
            uint value = (uint)(holdoff * ToronadoDigitalIf.SampleClockRate);
            if (value > 0xFFFFFF)
            {
                value = 0xFFFFFF;
            }

            // Ensure the reload keeps swp_hldoff from 0 -> 1
            ml_TriggerHoldoff.Set(value);
            m_Swp_Holdoff = value;

            ml_TriggerEnableQualified.Set(0);
            ml_SweepTrigMux.Set((UInt32)TriggerConsts.FreeRun);

            uint latchValue = 0;
            ml_SweepControl.Get(ref latchValue);
            HADS.SigAcq.ToronadoTrigger.SweepControl sweepLatch = new ToronadoTrigger.SweepControl(latchValue);

            sweepLatch.TriggerMode = 0;
            ml_SweepControl.Set((UInt32)sweepLatch);

            sweepLatch.TriggerMode = 1;
            ml_SweepControl.Set((UInt32)sweepLatch);
        }


        /// <summary>
        /// Determines whether the system path delay should be used when measuring
        /// for this trigger type
        /// </summary>
        /// <param name="trig">Trigger seelction</param>
        /// <returns>true = yes, or false = no</returns>
        public static bool SystemPathDelayCompRequired(TriggerSource trig)
        {
            bool retVal;
            switch (trig)
            {
                case TriggerSource.LineTrigger:
                case TriggerSource.EXTERNAL_TRIGGER:	
                case TriggerSource.LineTrigger0:
                case TriggerSource.LEVEL_VIDEO_TRIGGER:
                case TriggerSource.RF_BURST_TRIGGER:
                {
                    retVal = true;
                    break;
                }
                case TriggerSource.Disarmed:
                default:
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        public static uint PreviewBucketLength(double desiredBucketTime, ref double actualBucketTime)
        {
            // Round up, use up to 1/2 resolution as ceiling
            uint retValue = (uint)((desiredBucketTime * ToronadoDigitalIf.SampleClockRate / 2) + 0.5);
            if (0 == retValue)
            {
                retValue = 1;
            }

            uint logicalLen = 2 * retValue;
            actualBucketTime = logicalLen / ToronadoDigitalIf.SampleClockRate;

            return logicalLen;
        }

        public void EnableBBIQTriggerInterpolator(bool enable)
        {
            EnableReceiverTriggerInterpolator(enable, 0);
        }

        public void EnableReceiverTriggerInterpolator(bool enable, uint muxSelect)
        {
            if (enable)
            {
                if (ml_BbiqPartialSampleMux != null && (ml_BbiqPartialSampleMux.Bound))
                {
                    ml_BbiqPartialSampleMux.Set(muxSelect);
                }
                if (ml_BbiqPartialSampleEnable != null && (ml_BbiqPartialSampleEnable.Bound))
                {
                    ml_BbiqPartialSampleEnable.Set(1);
                }
            }
            else
            {
                if (ml_BbiqPartialSampleMux != null && (ml_BbiqPartialSampleMux.Bound))
                {
                    ml_BbiqPartialSampleMux.Set(0);
                }
                if (ml_BbiqPartialSampleEnable != null && (ml_BbiqPartialSampleEnable.Bound))
                {
                    ml_BbiqPartialSampleEnable.Set(0);
                }
            }

        }
        #endregion // Other public methods

        #region Protected methods

        /// <summary>
        /// Configures the trigger circuit to use the given trigger source as the trigger for an
        /// analysis operation (e.g. Vvm or spectrum measurement).  If a triggering source other than
        /// toronado is selected, this method assumes that the trigger control route selected is the
        /// one that will be used.  If toronado data trigger or frame trigger is selected, these methods
        /// assume route number two.   This function configures the trigger source and conditioning
        /// circuit to respond to transitions of the selected source.  It also configures the
        /// timge engine to timestamp the receipt of the trigger.  This timestamp is
        /// used by downstream analysis routines to determine the temporal offset of the trigger
        /// relative to the start of the digitized data.
        /// </summary>
        /// <param name="trigger">Trigger being configured</param>
        /// <param name="abortHandler">Abort handler</param>
        /// <returns>Success status</returns>
        /// <exception cref="System.Exception">
        /// If hardware operation fails, or if this logical object does not support a parameter
        /// or is not bound to the required hardware object(s)
        /// </exception>
        protected virtual bool SetupTriggerToronadoNoSync(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            trigger.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;

            return (SetupTrigger(trigger, abortHandler));
        }

        protected virtual void SetupWBBurstSyncSource(SacqTriggerConfig trigger)
        {
        }

        #endregion // Protected methods

        #region Private methods
        /// <summary>
        /// Resets acquisition, trigger, CRS resource notification event states
        /// </summary>
        /// <returns>
        /// success status, if the status fails, it returns false
        /// </returns>
        private bool ClearInterrupts(AbortHandler abortHandler)
        {
            bool retVal = false;
            bool abortTriggered = false;
            // Simulated hardware opens no trigger session (see Bind), so there is nothing to clear.
            if (null == m_TriggerIOSession)
            {
                return true;
            }
            try
            {
                // Hardware interrupt returns when a hardware trigger is detected
                List<System.Threading.WaitHandle> handleArray = new List<System.Threading.WaitHandle>();
                if (null != abortHandler)
                {
                    // Make sure there is nothing to clear if we are about to abort
                    handleArray.Add((System.Threading.WaitHandle)abortHandler.getAbortEvent(ref abortTriggered));
                    if (abortTriggered)
                    {
                        return false;
                    }
                };

                NativeWrapper.IOResult result = m_TriggerIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Clear_Interrupts, 
                    new NativeWrapper.SafePinnedObject(null, 0, 0), new NativeWrapper.SafePinnedObject(null, 0, 0), null);
                if (result.IOPending)
                {
                    int iResult = m_TriggerIOSession.EndIO(result, handleArray, NativeDefinitions.Win32ApiConstants.Infinite);
                    switch (iResult)
                    {
                        case WAIT_OBJECT_0:
                        {
                            retVal = true;
                            break;
                        }
                        case WAIT_FAILED:
                        {
                            retVal = false;
                            bool cancel =  m_TriggerIOSession.CancelIO();
                            if (!cancel)
                            {
                                int err = m_TriggerIOSession.GetLastError();
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                                    "CancelIo failed with error: " + err.ToString());
                            }
                            break;
                        }
                        default:
                        {
                            m_TriggerIOSession.CancelIO();
                            break;
                        }
                    }
                }
                else
                {   //  Couldn't set an event to wait for.
                    retVal = false;
                }
            }
            finally
            {
                if (null != abortHandler)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return retVal;
        }

        private UInt32 AdjustForLsb(bool preTrigEven)
        {
            //Test bucket count LSB oddness:
            // 0 is an even bucket, 1 an odd bucket
            UInt32 value = 0;
            ml_BucketLsbLast.Get(ref value);
            // This returns 1 when the last bucket LSB differs from the one loaded and the
            // pre-trigger count is even, or when they match and the count is odd. Otherwise it
            // returns 0.
            if (m_sBktLsbIn != value)
            {
                if (!preTrigEven)
                {
                    return 0;
                }
                return 1;
            }
            else
            {
                if (!preTrigEven)
                {
                    return 1;
                }
                return 0;
            }
        }

        private UInt32 AdjustTriggerIndex(UInt32 bktLen)
        {
            UInt32 value = 0;
            ml_TrigBucketCount.Get(ref value);
            // This returns 1 only when the trigger fell in the first half of its bucket. For
            // example, with a length of 8, a count of 2 gives 1 and a count of 3 gives 0.
            if ((value + 1) > (bktLen/2))
            {
                return 0;
            }
            return 1;
        }

        private bool VerifyInterruptBit(uint whichBit, AbortHandler abortHandler)
        {
            if (null != m_TriggerIOSession)
            {
                bool abortTriggered = false;
                try
                {
                    // Hardware interrupt returns when a hardware trigger is detected
                    List<System.Threading.WaitHandle> handleArray = new List<System.Threading.WaitHandle>();
                    if (null != abortHandler)
                    {
                        handleArray.Add((System.Threading.WaitHandle)abortHandler.getAbortEvent(ref abortTriggered));
                        if (abortTriggered)
                        {
                            return false;
                        }
                    };

                    uint flags = whichBit;

                    NativeWrapper.IOResult result = m_TriggerIOSession.BeginControl(NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal,
                        new NativeWrapper.SafePinnedObject(flags, 0, 0), new NativeWrapper.SafePinnedObject(null, 0, 0), null);
                    if (result.IOPending)
                    {
                        // Interrupt checks wait at most 10 seconds. When no trigger session is
                        // open, true is returned without waiting.
                        int autoWaitTime = 10000;

                        int iResult = m_TriggerIOSession.EndIO(result, handleArray, autoWaitTime);

                        switch (iResult)
                        {
                            case WAIT_OBJECT_0:
                            {
                                break;
                            }
                            case WAIT_FAILED :           // abort or cancel triggered some error
                            case WAITIOCOMPLETE_TIMEOUT:    // timeout
                            {
                                if (WAITIOCOMPLETE_TIMEOUT == iResult)
                                {
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                                        "ToronadoTrigger: VerifyInterruptBit timed out!!");
                                }

                                // attempt to Disable the triggering interrrupt mechanism
                                bool retCancel = m_TriggerIOSession.CancelIO();
                                if (!retCancel)
                                {
                                    int cancelErr = m_TriggerIOSession.GetLastError();
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                                        "CancelIo failed with error: " + cancelErr.ToString());
                                }
                                return false;
                            }
                            default:                    //  (unexpected result)
                            {
                                m_TriggerIOSession.CancelIO();
                                return false;

                            }
                        }
                    }
                    else
                    {
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, 
                            "INTERRUPT_SIGNAL error: " + result.ErrorCode);
                        return false;
                    }
                }
                finally
                {
                    if (null != abortHandler)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }

            return true;
        }

        //
        // Extended triggering prototypes
        //
        private void SetupExtSweepArmMux()
        {
            ml_SweepArmMux.Set((uint)TriggerConsts.ExtSweepArm);
            m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
            ml_TriggerQualifyMux.Set((uint)TriggerConsts.ExtSweepArm);
            ml_TriggerEnableQualified.Set(1);
        }
        private void ShutoffExtSweepArmMux()
        {
            ml_TriggerEnableQualified.Set(0);
            m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
        }

        private void SetTriggerPolarity(bool invert)
        {
            if (invert)
            {
                ml_SweepTrigInvert.Set(1);
            }
            else
            {
                ml_SweepTrigInvert.Set(0);
            }
        }

        private void SetContinuousCaptureStartAddress()
        {
            UInt32 cb0TriggerValue = 0;
            UInt32 bucketLengthValue = 0;
            ml_Cb0Trigger.Get(ref cb0TriggerValue);
            ml_BucketLength.Get(ref bucketLengthValue);
            
            long val;
            // account for the number of pre-trigger samples
            UInt32 addr = (UInt32)((Int64)(m_PreTriggerCount / (bucketLengthValue + 1)) * m_ToronadoDigitalIf.ChannelsUsed * 4);
 
            UInt32 endValue = 0;
            ml_Cb0End.Get(ref endValue);

            // if we are not on first acquisition and we are in strip chart mode we need to
            // calculate the new starting address based on the number of samples we
            // acquired during the last sweep time
            if (!m_IsFirstAcquisition && m_StripChartMode)
            { 
                // update the number of samples expected every sweep time changes, this is based off the UI sweep
                // time since the front panel will sometimes override this value and cut the acquisition off early
                // note that this is actually the number of ADC samples and not the number of IQ samples
                double adcRate = 1000.0;
                if (m_ClickMode)
                {
                    adcRate = 2000.0;
                }

                // this should be called anytime we change the acquisition sweep time
                // adc rate is sampled at 2X, and we are acquiring I/Q samples
                m_StripChartStartAddress += (uint)System.Math.Ceiling(m_StripChartUISweepTime 
                    * adcRate 
                    * m_ToronadoDigitalIf.ChannelsUsed * 4.0);

                // wrap around if the length of the final address minus the starting address goes past the end
                if(m_StripChartStartAddress > endValue)
                {
                    m_StripChartStartAddress -= (UInt32)(endValue);
                }

                // assign the counter to the starting address
                val = m_StripChartStartAddress;
            }
            else
            {
                // otherwise use the existing formula for subsequent acquisitions
                val = (long)cb0TriggerValue - (long)addr;
            }

            // check for an underflow
            if (val < 0)
            {
                val = endValue + val;
            }

            // set start address of first data for strip chart mode
            if (m_IsFirstAcquisition)
            {
                // for BBIQ we might need a fixed address here given strip chart mode doesn't do the buffering
                // that happens in software for spectrum/FFT mode
                // 160 samples/memory address; data per is doubled due to I and Q per data sample
                // the minimum buffer size needed to queue up a request is likely 2K samples,
                // which is 16K address entries
                val = 160 * m_ToronadoDigitalIf.ChannelsUsed;

                // only worrying about the first acquisition
                if (m_StripChartMode)
                {
                    m_StripChartStartAddress = (UInt32)(val);
                }
            }

            // make sure the value is at least 64 so we don't have a negative number and it's on a boundary address
            // Also, start address must be 64 byte aligned, and not less than 64.
            if (val < 64)
            {
                val = 0;
            }
            else
            {
                UInt32 rem = (UInt32)(val % 64);
                if (rem > 0)
                {
                    val -= rem;
                }
            }

            ml_Dma0BufferAddress.Set((UInt64)val);
        }
        #endregion // Private methods

        private static TVTriggerField m_lastTvTrigField = 0;

        #region CalChanged event handlers
        /// <summary>
        /// Event handler for calibration data changes to the trigger delays
        /// </summary>
        /// <param name="sender">Data sender</param>
        /// <param name="e">Event information</param>
        private void TriggerDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            // Only rows 1 to 5 are read, in order: external 1, external 2, RF burst, video and
            // wideband burst.
            if (row >= sm_startTriggerDelayIndex && 
                row <= sm_stopTriggerDelayIndex)
            {
                double value = e.Value;

                if (row == 1)
                {
                    m_ExtTrigger1Delay = value;
                }
                else if (row == 2)
                {
                    m_ExtTrigger2Delay = value;
                }
                else if (row == 3)
                {
                    m_RfBurstTriggerDelay = value;
                }
                else if (row == 4)
                {
                    m_VideoTriggerDelay = value;
                }
                else if (row == 5)
                {
                    m_WBBurstTriggerDelay = value;
                }
            }
        }

        /// <summary>
        /// Event handler for calibration data changes to the trigger delays
        /// </summary>
        /// <param name="sender">Data sender</param>
        /// <param name="e">Event information</param>
        private void MasterSlaveDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            // Rows 2 to 4 map to the ext, free-run and video delays; other rows are ignored.
            if (row >= 2)
            {
                double value = e.Value;

                switch (row)
                {
                    case 2:
                    {
                        m_MasterSlaveTriggerDelayExt = value;
                        break;
                    }
                    case 3:
                    {
                        m_MasterSlaveTriggerDelayFree = value;
                        break;
                    }
                    case 4:
                    {
                        m_MasterSlaveTriggerDelayVideo = value;
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for calibration data changes to the trigger delays
        /// </summary>
        /// <param name="sender">Data sender</param>
        /// <param name="e">Event information</param>
        private void MasterSlavePostTriggerDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            if (row >= 2)
            {
                double value = e.Value;

                switch (row)
                {
                    case 2:
                    {
                        m_MasterSlavePostTriggerDelayExt = value;
                        break;
                    }
                    case 3:
                    {
                        m_MasterSlavePostTriggerDelayFree = value;
                        break;
                    }
                    case 4:
                    {
                        m_MasterSlavePostTriggerDelayVideo = value;
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Event handler for calibration data changes to the trigger delays
        /// </summary>
        /// <param name="sender">Data sender</param>
        /// <param name="e">Event information</param>
        private void MasterSlaveExtraTriggerDelaysNarrowBandRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            if (row >= 2)
            {
                double value = e.Value;

                switch (row)
                {
                    case 2:
                    {
                        m_MasterSlaveTriggerDelayExtNarrow = value;
                        break;
                    }
                    case 3:
                    {
                        m_MasterSlaveTriggerDelayFreeNarrow = value;
                        break;
                    }
                    case 4:
                    {
                        m_MasterSlaveTriggerDelayVideoNarrow = value;
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        public enum FrameSyncMux : int
        {
            SweepTrig,
            SweepArm,
            GateTrig,
            GateArm,
            MagTrig,
            AuxTrig
        };

        /// <summary>
        /// Frame sync sources the gate names by their input: an external input reaches the frame
        /// sync through the DIF's gate trigger line, so it is the gate trigger code of FrameSyncMux.
        /// </summary>
        public enum FrameSyncSource : int
        {
            FRAME_SYNC_EXT1 = (int)FrameSyncMux.GateTrig
        };

        protected enum ToronadoDIFConsts : int
        {
            IntTrigValid = 0x80
        }

}
}
