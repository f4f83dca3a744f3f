/*
 * Wraps the T2 ADC board's control latches for dither, soft reset, sync clock source, interrupt
 * status, enable and clear, and real-time status. Bind binds every latch and hooks StatusInterrupt
 * to the bus controller's SRQn event, which Shutdown unhooks after disabling interrupts. Init
 * pulses soft reset, selects the sync clock source and leaves interrupts disabled. An interrupt
 * with status bit 0 set disables interrupts, then HandleSRQ waits for the SNS connection state to
 * settle. ArmInterrupts then clears the status, records the connection state and re-enables a
 * matching interrupt mask.
 */
namespace HADS.SigAcq
{
    using Agilent.CommonBaseband.HWControl;
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.Physics.Timing;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using System;
    using System.Diagnostics;

    public class T2AdcSystem : AdcSystem
    {
        public ManagedLatch ml_SyncClockSource;

        public ManagedLatch ml_ILBctrlVersion;

        public ManagedLatch InterruptsStatusLatch;

        public ManagedLatch InterruptsEnableLatch;

        public ManagedLatch InterruptsClearLatch;

        public ManagedLatch ml_DitherState;

        public ManagedLatch ml_SoftReset;

        public ManagedLatch RealTimeStatusLatch;

        public ManagedLatch ml_DitherGainDAC;

        public ManagedEepromLatch ml_FaultDetLatch;

        public ManagedEepromLatch ml_JTAGioPort;

        public ManagedLatch ml_Dif40Adc2Gain;

        /// <summary>
        /// The value 1e8, returned unchanged by UndecimatedSampleClockRate.
        /// </summary>
        private const double sm_SampleClockRate = 1e8;

        private ILBControl m_BusCtrl;

        private EventHandler m_EventHandler;

        public T2AdcSystem()
        {
            this.m_BusCtrl = null;
            this.m_EventHandler = null;
        }

        public override bool DitherOn
        {
            get
            {
                byte ditherState = 0;
                if (this.ml_DitherState != null && this.ml_DitherState.Bound)
                {
                    this.ml_DitherState.Get(ref ditherState);
                }
                // A missing or unbound latch reads as dither off.
                return ditherState != 0;
            }
            set
            {
                if (this.ml_DitherState != null && this.ml_DitherState.Bound)
                {
                    byte ditherState = 0;
                    byte newState = value ? (byte)1 : (byte)0;
                    this.ml_DitherState.Get(ref ditherState);
                    // The latch is written only when the state changes, skipping redundant
                    // hardware writes; DitherGainDAC and Dif40Adc2Gain do the same.
                    if (ditherState != newState)
                    {
                        this.ml_DitherState.Set(newState);
                    }
                }
            }
        }

        public override int DitherGainDAC
        {
            get
            {
                // int.MaxValue is returned when the latch is missing or unbound, which sets this
                // case apart from a real DAC reading.
                int gainDac = int.MaxValue;
                if (this.ml_DitherGainDAC != null && this.ml_DitherGainDAC.Bound)
                {
                    this.ml_DitherGainDAC.Get(ref gainDac);
                }
                return gainDac;
            }
            set
            {
                if (this.ml_DitherGainDAC != null && this.ml_DitherGainDAC.Bound)
                {
                    int gainDac = 0;
                    this.ml_DitherGainDAC.Get(ref gainDac);
                    if (gainDac != value)
                    {
                        this.ml_DitherGainDAC.Set(value);
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            this.InterruptsStatusLatch.Bind(hwMgr);
            this.InterruptsEnableLatch.Bind(hwMgr);
            this.InterruptsClearLatch.Bind(hwMgr);
            this.ml_ILBctrlVersion.Bind(hwMgr);
            this.RealTimeStatusLatch.Bind(hwMgr);
            this.ml_FaultDetLatch.Bind(hwMgr);
            this.ml_JTAGioPort.Bind(hwMgr);
            this.ml_SyncClockSource.Bind(hwMgr);
            this.ml_DitherState.Bind(hwMgr);
            this.ml_SoftReset.Bind(hwMgr);
            this.ml_DitherGainDAC.Bind(hwMgr);
            this.ml_Dif40Adc2Gain.Bind(hwMgr);
            // If the bus controller for this suffix is not an ILBControl, no handler is hooked,
            // and SRQn interrupts never reach StatusInterrupt.
            this.m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;
            if (this.m_BusCtrl != null)
            {
                this.m_EventHandler = new EventHandler(this.StatusInterrupt);
                this.m_BusCtrl.SRQnInterrupt += this.m_EventHandler;
            }
        }

        public override void Init()
        {
            if (this.ml_SoftReset != null && this.ml_SoftReset.Bound)
            {
                // Writing 1 then 0 pulses the soft reset.
                this.ml_SoftReset.Set(1);
                this.ml_SoftReset.Set(0);
            }
            if (this.ml_SyncClockSource != null && this.ml_SyncClockSource.Bound)
            {
                this.ml_SyncClockSource.Set(1);
            }
            // Bind must have bound this latch before Init runs; interrupts stay disabled until
            // ArmInterrupts enables them.
            this.InterruptsEnableLatch.Set((ushort)0);
        }

        public override void Shutdown()
        {
            // Interrupts are disabled before the handler is unhooked.
            this.InterruptsEnableLatch.Set((ushort)0);
            if ((this.m_BusCtrl != null) && (this.m_EventHandler != null))
            {
                this.m_BusCtrl.SRQnInterrupt -= this.m_EventHandler;
            }
            this.m_EventHandler = null;
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // File 501 is FaultDetectiveFileNum; it is accepted with no action, while any other
            // number is only traced as unsupported.
            if (501 == fileN)
            {
                return;
            }
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("T2AdcSystem::WriteCalFile: File number {0} not supported", fileN));
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if (501 == fileN)
            {
                return;
            }
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("T2AdcSystem::ReadCalFile: File number {0} not supported", fileN));
        }

        public override void StatusInterrupt(object obj, EventArgs ev)
        {
            // A zero mask means interrupts are not armed, and the event is ignored.
            if (this.m_SRQnMask != 0)
            {
                ushort status = 0;
                this.InterruptsStatusLatch.Get(ref status);
                if ((status & 1) != 0)
                {
                    // Interrupts stay disabled while HandleSRQ runs; ArmInterrupts re-enables them
                    // at its end.
                    this.InterruptsEnableLatch.Set((ushort)0);
                    this.HandleSRQ(status);
                }
            }
        }

        public virtual void HandleSRQ(ushort SRQstatus)
        {
            // Debounce: each change in connection state restarts the 0.5 s delay, so a change seen
            // at 0.2 s pushes the end to about 0.7 s. The loop polls the status latch the whole
            // time.
            DelayTimer timer = new DelayTimer(0.5);
            do
            {
                bool connected = this.SNSisConnected();
                if (this.m_PrevConnState != connected)
                {
                    this.m_PrevConnState = connected;
                    timer.SetDelay(0.5);
                }
            }
            while (!timer.DelayDone());
            this.ArmInterrupts(SRQstatus);
        }

        public bool SNSisConnected()
        {
            ushort realTimeStatus = 0;
            this.RealTimeStatusLatch.Get(ref realTimeStatus);
            // Bit 0 of the real-time status (RtSNSconnected) shows whether the SNS is connected.
            return ((realTimeStatus & 1) != 0);
        }

        public static double UndecimatedSampleClockRate
        {
            get
            {
                return sm_SampleClockRate;
            }
        }

        public override ushort ControlCodeVersion
        {
            get
            {
                ushort version = 0;
                // Reads as 0 when the version latch is unbound.
                if (this.ml_ILBctrlVersion.Bound)
                {
                    this.ml_ILBctrlVersion.Get(ref version);
                }
                return version;
            }
        }

        public int Dif40Adc2Gain
        {
            set
            {
                if (this.ml_Dif40Adc2Gain != null && this.ml_Dif40Adc2Gain.Bound)
                {
                    int gain = 0;
                    this.ml_Dif40Adc2Gain.Get(ref gain);
                    if (gain != value)
                    {
                        this.ml_Dif40Adc2Gain.Set(value);
                    }
                }
            }
        }

        protected void ArmInterrupts(ushort SRQstatus)
        {
            // The handled status bits are written to the clear latch before interrupts are
            // re-enabled.
            this.InterruptsClearLatch.Set(SRQstatus);
            if (this.SNSisConnected())
            {
                this.m_SNSConnected = true;
                // Mask 4 is used when connected and 2 when disconnected; the enable written below
                // is mask | 1, so 5 or 3, with bit 0 always included.
                this.m_SRQnMask = 4;
                base.bh.SetSNSConnected();
            }
            else
            {
                this.m_SNSConnected = false;
                this.m_SRQnMask = 2;
                base.bh.ClearSNSConnected();
            }
            if (this.m_SRQnMask != 0)
            {
                this.InterruptsEnableLatch.Set(this.m_SRQnMask | 1);
            }
        }

        private enum CalFileNumbers
        {
            FaultDetectiveFileNum = 501
        }

        protected enum ProgSupport
        {
            FirstProgramableVersion = 0x11
        }

        protected enum RtStatus
        {
            RtSNSconnected = 1
        }
    }
}
