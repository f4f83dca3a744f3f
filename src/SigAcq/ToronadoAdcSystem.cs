using System;
using System.Diagnostics;
using Agilent.SAPhysics.Interfaces;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.PhysicsServicesV2;
using Agilent.Physics;
using Agilent.SAPhysics.Alignment;

using Agilent.SA.Common;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.Hardware;
using Agilent.SAPhysics.AlignData;

namespace HADS.SigAcq
{
    /// <summary>
    /// ADC system that tracks noise-source (SNS) connection through SRQ interrupts. It also handles
    /// fault-diagnosis cal data and JTAG programming of the assembly.
    /// </summary>
    public class ToronadoAdcSystem : AdcSystem
    {

        private enum CalFileNumbers : int
        {
            /// <summary>
            /// This is the only cal file number handled; reads and writes of any other file number
            /// are traced and ignored.
            /// </summary>
            FaultDetectiveFileNum = 501,    // 0x1F5
        }
        protected enum ProgSupport : int
        {
            FirstJTAGcapableCpld = 2,   // 0x2
            FirstProgramableVersion = 13075     // 0x3313
        }

        private const double m_CrossBw = 1e+6;

        public ManagedLatch InterruptsStatusLatch;
        public ManagedLatch InterruptsEnableLatch;
        public ManagedLatch InterruptsClearLatch;
        public ManagedLatch ml_ILBctrlVersion;
        public ManagedEepromLatch ml_FaultDetLatch;
        public ManagedEepromLatch ml_JTAGioPort;

        private ILBControl m_BusCtrl = null;
        private EventHandler m_EventHandler = null;
        private ToronadoDigitalIf m_ToronadoDigitalIf = null;
        
        public ToronadoAdcSystem()
        {
            m_BusCtrl = null;
            m_EventHandler = null;
            m_ToronadoDigitalIf = null;
        }

        /// <summary>
        /// Returns 0 when the latch is unbound, which also makes IsProgramable false.
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort version = 0;
                if (ml_ILBctrlVersion.Bound)
                {
                    ml_ILBctrlVersion.Get(ref version);
                }
                return version; 
            }
        }

        /// <summary>
        /// Returns 0 without the digital IF, which keeps IsProgramable false.
        /// </summary>
        public override ushort ProgramableControlCode
        {
            get
            {
                ushort xfromPgm = 0;
                if (m_ToronadoDigitalIf != null)
                {
                    xfromPgm = m_ToronadoDigitalIf.ControlCodeVersion;
                }
                return xfromPgm;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            InterruptsStatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);
            ml_ILBctrlVersion.Bind(hwMgr);
            ml_FaultDetLatch.Bind(hwMgr);
            ml_JTAGioPort.Bind(hwMgr);

            // When no ILB controller is found, interrupts are never hooked and IsProgramable is
            // false.
            m_BusCtrl = hwMgr.GetIlbController(this.Suffix) as ILBControl;

            if (m_BusCtrl != null)
            {
                // The delegate is kept so Shutdown can unsubscribe that same instance.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(this.StatusInterrupt);
            }

            m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
        }

        /// <summary>
        /// Repeatedly reads, disables and clears interrupts until exactly one of status bits 1
        /// (connected) and 2 (disconnected) is set. If 0.5 s pass first, status is forced to 0 and
        /// the method throws.
        /// </summary>
        public override void Init()
        {
            // Clear any pending interrupts
            UInt16 status = 0;

            const double idleTimeout = 0.5;
            DelayTimer timer = new DelayTimer(idleTimeout);

            // Loop while there are two interrupts keep clearing them...
            while (((status & 6) == 0) ||
                   ((status & 6) == 6))
            {
                // Timeout loop
                if (timer.DelayDone() == true)
                {
                    status = 0;
                    break;
                }

                InterruptsStatusLatch.Get(ref status);
                InterruptsEnableLatch.Set((UInt16)0);
                InterruptsClearLatch.Set(status);
                InterruptsStatusLatch.Get(ref status);
            }

            // Once connected, only the disconnect bit (bit 2) is armed, and the reverse after a
            // disconnect, so only the next state change raises an interrupt.
            if ((status & 2) != 0)  //SNS connected
            {
                m_SNSConnected = true;
                m_SRQnMask = 4;//bit2 mask
                                // call sa code to do conerter power warmup, etc..
                bh.SetSNSConnected();
            }
            else if ((status & 4) != 0) //SNS disconnected
            {
                m_SNSConnected = false;
                m_SRQnMask = 2;//bit1 mask
                bh.ClearSNSConnected();
            }
            else
            {
                //program error, icon lib must be obsolete
                m_SRQnMask = 0;
                throw new Exception("ToronadoAdcSystem::Init(), Digital IF assembly status error");
            }

            // Enable Interrupts...
            InterruptsEnableLatch.Set((UInt16)(m_SRQnMask | /* Enable Interrupt */ 0x01));
         }

        public override void Shutdown()
        {
            // Interrupts are disabled in hardware before the handler is detached, so no SRQ
            // arrives half way through.
            InterruptsEnableLatch.Set((UInt16)0);

            // Clear any pending interrupts
            if (m_BusCtrl != null && m_EventHandler != null)
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }

            m_EventHandler = null;
        }

        public override bool IsProgramable()
        {
            bool isProgable = false;
            if (m_BusCtrl != null)
            {
                // All four conditions are required: a JTAG-capable bus, a bound JTAG port, a
                // control code of 2 or more, and a programmable code of 13075 or more.
                isProgable = (m_BusCtrl.JTAGcapable() &&
                              (ml_JTAGioPort.Bound == true) &&
                              (ControlCodeVersion >= (UInt16)ProgSupport.FirstJTAGcapableCpld) &&   /* 2 or larger required to support JTAG */
                              (ProgramableControlCode >= (UInt16)ProgSupport.FirstProgramableVersion));  /* have bug fix to allow programming via LGFI */         
            }
            return isProgable;
        }

        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable() == true)
            {
                // Programs the assembly through the JTAG port when possible; otherwise the base
                // class handles the update.
                m_BusCtrl.AssemblyUpdate(srcFile, ml_JTAGioPort);
            }
            else
            {
                base.UpdateAssembly(srcFile);
            }
        }

        public bool IsSNSConnected()
        {
            return m_SNSConnected;
        }

        public override void StatusInterrupt(object obj, EventArgs ev)
        {
            // A zero mask follows a status error, and interrupts are then ignored until Init or
            // HandleSRQ succeeds.
            if (m_SRQnMask != 0)
            {
                UInt16 SRQstatus = 0;
                InterruptsStatusLatch.Get(ref SRQstatus);

                if ((SRQstatus & /* Interrupt */ 0x01) != 0)
                {
                    // disable further interrupts...
                    InterruptsEnableLatch.Set((UInt16)0);
                    // Interrupts stay disabled while HandleSRQ runs; they are re-enabled only when
                    // it finishes without throwing.
                    HandleSRQ(SRQstatus);
                }
            }
        }

        /// <summary>
        /// Debounces the connection state: the loop exits only after the state stays unchanged for
        /// 0.5 s, and every change restarts the wait. Here connState is true only when the status
        /// equals exactly 0x02.
        /// </summary>
        public virtual void HandleSRQ(UInt16 SRQstatus)
        {
            DelayTimer timer = new DelayTimer(0.5);                 //we need wait for a while to ensure the status is stable.

            do
            {
                //reading the interrupt status now, if the status changed, we need restart readback timer
                InterruptsClearLatch.Set(SRQstatus);
                InterruptsStatusLatch.Get(ref SRQstatus);

                bool connState = (SRQstatus == /* Connected, Bit 1*/ 0x02);
                if (m_PrevConnState != connState)
                {
                    m_PrevConnState = connState;
                    timer.SetDelay(0.5);                            //while status changing, restart the delay!
                }
            } while (timer.DelayDone() != true);                    //while status changing, do not leak out of here, 

            //reach a stable status, decide switch ON or OFF system
            if ((2 & SRQstatus) != 0)	//SNS connected
            {
                // SNS Present...
                m_SNSConnected = true;
                m_SRQnMask = 0x04;

                bh.SetSNSConnected();
            }
            else if ((4 & SRQstatus) != 0)	//SNS disconnected   
            {
                    // SNS not present
                m_SNSConnected = false;
                m_SRQnMask = 0x02;
                bh.ClearSNSConnected();
            }
            else
            {
                m_SRQnMask = 0;
                // When neither state bit is set, the mask is left at 0 and interrupts stay
                // disabled.
                throw new Exception("ToronadoAdcSystem::StatusInterrupt(), Digital IF assembly status error");
            }

            // re-enable SRQns interrupt...
            InterruptsEnableLatch.Set(m_SRQnMask | /* Enable Interrupt */ 0x01);
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            if ((int)CalFileNumbers.FaultDetectiveFileNum == fileN)
            {
                WriteFaultDetectiveData(file, ml_FaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, String.Format("ToronadoAdcSystem::WriteCalFile: File number {0} not supported", fileN));
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if ((int)CalFileNumbers.FaultDetectiveFileNum == fileN)
            {
                ReadFaultDetectiveData(file, ml_FaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, String.Format("ToronadoAdcSystem::ReadCalFile: File number {0} not supported", fileN));
            }
        }

    } // End of ToronadoAdcSystem class

    /// <summary>
    /// Variant that reads SNS presence from a real-time status latch instead of the SRQ bits, so it
    /// always settles to one of the two states.
    /// </summary>
    public class ToronadoAdcSystemRev1 : ToronadoAdcSystem
    {
        private const UInt16 RtSNSconnected = 0x0001;
        public ManagedLatch ml_SNScontrol;
        public ManagedLatch RealTimeStatusLatch;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            ml_SNScontrol.Bind(hwMgr);
            RealTimeStatusLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            UInt16 SNSstatus = (UInt16)0;


            // do not generate interrupt issues to clear status bits in future HRDs so don't want to rely on any of the ILB code
            m_SRQnMask = 0;
            // All interrupts are disabled before the status is read, so HandleSRQ starts without
            // an interrupt pending.
            InterruptsEnableLatch.Set(m_SRQnMask /* disable all interrupts*/);

            // Get SRQ status
            InterruptsStatusLatch.Get(ref SNSstatus);
            HandleSRQ(SNSstatus);
        }

        public override void HandleSRQ(UInt16 SRQstatus)
        {
            DelayTimer timer = new DelayTimer(0.5);                 //we need wait for a while to ensure the status is stable.

            do
            {
                // Detect SNS status changes, start da timer if SNS status changing...
                bool connState = SNSisConnected();

                if (m_PrevConnState != connState)
                {
                    m_PrevConnState = connState;
                    timer.SetDelay(0.5);                            //while status changing, restart the delay!
                }

            } while (timer.DelayDone() != true);                    //while status changing, do not leak out of here, 

            // The SRQ status is cleared only after the state has been stable for 0.5 s.
            InterruptsClearLatch.Set(SRQstatus);

            if (SNSisConnected() == true)
            {
                // SNS Present...
                m_SNSConnected = true;
                m_SRQnMask = 0x04;

                bh.SetSNSConnected();
            }
            else
            {
                // SNS not present
                m_SNSConnected = false;
                m_SRQnMask = 0x02;

                bh.ClearSNSConnected();
            }

            if (m_SRQnMask != 0)
            {
                // re-enable SRQns interrupt...
                InterruptsEnableLatch.Set(m_SRQnMask | /* Enable Interrupt */ 0x01);
            }
        }

        private bool SNSisConnected()
        {
            UInt16 ConnStat = 0;
            RealTimeStatusLatch.Get(ref ConnStat);
            // Bit 0 of the real-time status is the SNS-present flag.
            return ((ConnStat & RtSNSconnected) == (UInt32)0 ? false : true);
        }
    } // End of ToronadoAdcSystemRev1 class

} // End of HADS namespace
