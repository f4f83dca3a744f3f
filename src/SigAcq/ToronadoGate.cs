/*
 * Programs and runs the gated-sweep hardware of a signal-acquisition path. It writes named
 * register latches and hands trigger-routing details to sibling hardware objects that it looks up
 * by name. Bind resolves those objects and latches and, unless hardware is simulated, opens an
 * interrupt driver session; Init then parks the gate and sets the feature flags. For each
 * acquisition the calls run in this order: SetupGate (compute counts, choose the arming mode,
 * stage mux codes), then EnableGate (clear and arm the trigger-mode register, fire software
 * triggers), then VerifyGateEnd (block on the gate-stop interrupt). The state these calls share
 * lives in private fields: the chosen gate mode, cached holdoff and recovery counts, glitch mask
 * counts, the staged external mux code and the frame-sync flag.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.PhysicsServices;
using System;
using System.Collections.Generic;
using System.Threading;
using HardwareManagerWrapper;
using NativeWrapper;


namespace HADS.SigAcq
{
#region Gate Constants
    /// <summary>
    /// Logical hardware object for the gate: it holds one ManagedLatch per gate-related register
    /// field, plus references to the trigger, digital IF, demodulation and signal-routing objects
    /// it coordinates with.
    /// </summary>
    public class ToronadoGate : LogicalMeasHW
    {
        /// <summary>
        /// Device path of the interrupt driver; Bind appends HardwareSuffix to this field before
        /// opening the session, so after Bind it holds the full path.
        /// </summary>
        public string DriverName = "\\\\.\\Agilent.Pci.Interrupt";
        /// <summary>
        /// Name under which Bind looks up the DifTrigger object in the hardware manager.
        /// </summary>
        public string DifTriggerName = "DifTrigger";
        /// <summary>
        /// Each latch is constructed with a register name and 0, and Bind calls Bind on it with the
        /// hardware manager; the class writes them with Set and reads ml_GateLength and
        /// ml_GateArmStatus back through Value.
        /// </summary>
        public ManagedLatch ml_HoldSuppress = new ManagedLatch("HoldSuppress",0,"Hold Suppress");
        public ManagedLatch ml_GateNegInf = new ManagedLatch("GateNegInf", 0, "Gate Negative Infinity");
        public ManagedLatch ml_ClearDetBtwnGates = new ManagedLatch("Clear Detector Between Gates", 0, "Clear Det");
        public ManagedLatch ml_AvgLatchBypass = new ManagedLatch("ADC Average Latch Bypass", 0, "Avg Latch Mode");
        public ManagedLatch ml_PreVbwTrigMode = new ManagedLatch("Pre-VBW Trigger Mode",0,"Pre-VBW Trigger Mode");
        public ManagedLatch ml_bvwCtl_vbwGateEn0 = new ManagedLatch("VbwCtl vbwGateEn0",0,"VBW Gate0");
        public ManagedLatch ml_bvwCtl_vbwGateEn1 = new ManagedLatch("VbwCtl vbwGateEn1",0,"VBW Gate1");
        public ManagedLatch ml_bvwCtl_vbwGateEn0_2 = new ManagedLatch("VbwCtl vbwGateEn0_2",0,"VBW Gate0_2");
        public ManagedLatch ml_bvwCtl_vbwGateEn1_2 = new ManagedLatch("VbwCtl vbwGateEn1_2",0, "VBW Gate1_2");
        public ManagedLatch ml_GatedVidDetEn = new ManagedLatch("Gated Video Detector En",0,"Disable Gated Video Detector");
        public ManagedLatch ml_GatedVidDetEn_2 = new ManagedLatch("Gated Video Detector 2 En", 0, "Disable Gated Video Detector 2");
        public ManagedLatch ml_GateControl = new ManagedLatch("Gate Control",0,"Gate Control");
        public ManagedLatch ml_GateTrigMux = new ManagedLatch("Gate Trigger Mux Gate Trigger Mux",0,"Gate Trigger Mux");
        public ManagedLatch ml_GateTrigInvert = new ManagedLatch("Gate Trigger Invert Gate Trigger Invert",0,"Gate Trigger Invert");
        public ManagedLatch ml_GateTrigMode = new ManagedLatch("Gate Trigger Mode Gate Trigger Mode",0,"Gate Trigger Mode");
        public ManagedLatch ml_GateEventHoldoff = new ManagedLatch("Gate EventHoldoff Gate Event Holdoff Exp",0,"Holdoff");
        public ManagedLatch ml_GateLevel = new ManagedLatch("Gate Level Gate Level",0,"Gate Level");
        public ManagedLatch ml_GateTrigWithSweep = new ManagedLatch("Trigger with Sweep Gate Trigger Wth Sweep",0, "Trigger with Sweep");
        public ManagedLatch ml_GateTrigEnable = new ManagedLatch("Gate Trigger Enable Enable Gate Trig",0,"Trigger enable");
        public ManagedLatch ml_GateCpuStop = new ManagedLatch("Gate CPU Stop Gate CPU Stop",0,"Software Stop Gate");
        public ManagedLatch ml_GateSyncEn = new ManagedLatch("GATE_SYNC_EN #1",0,"Gate Sync Enable");
        public ManagedLatch ml_GateCpuTrig = new ManagedLatch("Gate CPU Trigger",0,"Software Gate Trigger");
        public ManagedLatch ml_GateArmMux = new ManagedLatch("Gate Arm Mux Gate Arm Mux",0,"Gate Arm Mux");
        public ManagedLatch ml_GateArmInvert = new ManagedLatch("Gate Arm Invert Gate Arm Invert",0,"Gate Arm Invert");
        public ManagedLatch ml_GateArmCpuEnable = new ManagedLatch("Gate Arm CPU Enable Gate Arm CPU Enable",0,"Software arm");
        public ManagedLatch ml_GateArmCpuRdy = new ManagedLatch("Gate Arm CPU Ready",0,"Software Arm Gate");
        public ManagedLatch ml_GateEnableQualified = new ManagedLatch("Gate Enable Qualified Gate Qua Enable",0,"Gate Qualification");
        public ManagedLatch ml_GateQualifyMux = new ManagedLatch("Gate Qualify Mux Gate Qual Mux",0,"Gate Qualification Source");
        public ManagedLatch ml_GateMaskHi = new ManagedLatch("Gate Mask High Gate Mask High Time",0,"High Glitch Mask");
        public ManagedLatch ml_GateMaskHiEnable = new ManagedLatch("Gate Mask High Enable Gate Mask High Enab",0,"High Glitch Enable");
        public ManagedLatch ml_GateMaskLo = new ManagedLatch("Gate Mask Low Gate Mask Low Time",0,"Low Glitch Mask");
        public ManagedLatch ml_GateMaskLoEnable = new ManagedLatch("Gate Mask Low Enable Gate Mask Low Enab",0,"Low Glitch Enable");
        public ManagedLatch ml_GateEventCount = new ManagedLatch("Gate Event Count Gate Event Count",0,"Gate Event Count");
        public ManagedLatch ml_GateHoldoff = new ManagedLatch("Gate Holdoff Gate Holdoff Exp",0,"Holdoff");
        public ManagedLatch ml_GateRecovery = new ManagedLatch("Gate Recovery Gate Recovery Time",0,"Recovery");
        /// <summary>
        /// Holds the second recovery count; SetupGate writes it only when the newly computed count
        /// differs from m_GateRecovery2, and updates ml_GateAltRecovery in the same step.
        /// </summary>
        public ManagedLatch ml_GateRecovery2 = new ManagedLatch("Gate Recovery2 Gate Recovery Time",0); // TGState edge trigger mode
        public ManagedLatch ml_GateAltRecovery = new ManagedLatch("Gate Alt Recovery Gate Alt Recovery",0);
        public ManagedLatch ml_GateTrigMux2 = new ManagedLatch("Gate Trigger Mux2 Gate Trigger Mux2",0,"Gate Trigger Mux 2");
        public ManagedLatch ml_GateAltTrigStretch = new ManagedLatch("Gate Alt Trigger Stretch",0);
        public ManagedLatch ml_GateRecoveryStretch = new ManagedLatch("Gate Recovery Stretch",0, "Gate Recovery Stretch");
        public ManagedLatch ml_GateAltTrig = new ManagedLatch("Gate Alt Trigger Gate Alt Trigger",0);
        public ManagedLatch ml_GateDelay = new ManagedLatch("Gate Delay Gate Delay Time",0);
        public ManagedLatch ml_GateLength = new ManagedLatch("Gate Length Gate Length Time",0);
        /// <summary>
        /// The gate list is loaded one entry at a time: ml_GateListAddress selects the entry index,
        /// then ml_GateListValue receives that entry's count (see the loop in SetupGate).
        /// </summary>
        public ManagedLatch ml_GateListAddress = new ManagedLatch("Gate List High Address Ptr Gate List High Ad",0);
        public ManagedLatch ml_GateListLength = new ManagedLatch("Gate List Length",0);
        public ManagedLatch ml_GateListValue = new ManagedLatch("Gate List Value High Gate List High",0);
        public ManagedLatch ml_GateListEndRepeat = new ManagedLatch("Gate List End Repeat",0);
        /// <summary>
        /// Read, not written: AssertGateArmSignal polls this value until it becomes nonzero.
        /// </summary>
        public ManagedLatch ml_GateArmStatus = new ManagedLatch("Gate Arm Status",0);
        public ManagedLatch ml_SweepGateSweep = new ManagedLatch("Sweep Gate Sweep",0);
        public ManagedLatch ml_SweepTrgWGate = new ManagedLatch("Sweep Trg W Gate",0);
        public ManagedLatch ml_FrameSyncEnable = new ManagedLatch("Frame Sync Enable",0);
        public ManagedLatch ml_FrameLength = new ManagedLatch("Frame Length Control", 0);
        public ManagedLatch ml_FrameFraction = new ManagedLatch("Frame Fraction Frame Fraction",0, "Frame Trigger Fractional Delay");
        /// <summary>
        /// These four level latches receive the rounded trigger levels in EnableGate; the Mag pair
        /// is used for LogMag and ADC trigger data, and the Aux pair for the other data types.
        /// </summary>
        public ManagedLatch ml_MagTrgHiLvl = new ManagedLatch("Prevideo Trigger made Trigger Lev Previde",0);
        public ManagedLatch ml_MagTrgLoLvl = new ManagedLatch("Prevideo Trigger alt Trigger Level",0);
        public ManagedLatch ml_AuxTrgHiLvl = new ManagedLatch("Prevideo Trigger tgg2 Pre-Video Trigger",0);
        public ManagedLatch ml_AuxTrgLoLvl = new ManagedLatch("Prevideo Trigger tgg2 Pre-Video Trigger",0);
        public ManagedLatch ml_IQGateEn = new ManagedLatch("IQ Gate En",0);
        public ManagedLatch ml_GateRecoveryEdgeEn = new ManagedLatch("Gate Arm and Recovery Edge Trigger Mode Enable", 0);
        public ManagedLatch ml_GateRecoveryEdgePol = new ManagedLatch("Gate Arm and Recovery Edge Trigger Mode Polarity", 0);
        public ManagedLatch ml_GateRecoveryEdgeSel = new ManagedLatch("Gate Arm and Recovery Edge Trigger Mode Select", 0);
        /// <summary>
        /// Cleared to 0 at the start of each SetupGate call and set to NBuckets - 1 in the
        /// state-trigger and preselector-step paths.
        /// </summary>
        public ManagedLatch ml_IntSwpTrigOutEnCntr = new ManagedLatch("Internal Sweep Trigger Out Mask", 0);

        /// <summary>
        /// Sibling objects resolved by name in Bind. The lookups use the as operator, so a field is
        /// null when the manager has no object of that name or the object is of another type.
        /// </summary>
        private DifTrigger m_DifTrigger;
        private ToronadoTrigger m_ToronadoTrigger;
        private SABurstCarrierTrigger m_BurstCarrierTrigger;
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemod;
        private RFBurstTrigger m_WBBurstTrigger;
        private IFMuxSignalRoute m_IFMuxSignalRoute;
        /// <summary>
        /// Process-wide manager from which the wideband RF burst source requests a shared card-cage
        /// trigger line and to which it releases the line.
        /// </summary>
        private SharedTriggerManager m_SharedTrigMgr;
        /// <summary>
        /// Line held for the wideband burst trigger, and whether this object counts it as held.
        /// Both are set in SetupWBBurstTrigger, the flag is cleared in ClearWBBurstTrigger, and
        /// ShutdownGate releases the line when the flag is set.
        /// </summary>
        private SharedCardCageTrigger m_WBBurstTrigLine;
        private bool m_IsWBBurstTrig;
        /// <summary>
        /// Driver session used to wait for gate interrupts. It stays null in simulated mode, which
        /// makes ValidHardware false and makes VerifyInterruptBit return true at once.
        /// </summary>
        private IOSession m_GateSession;
        /// <summary>
        /// Feature flags tested in SetupGate. Init sets both true when the digital IF object exists
        /// and throws if either is still false.
        /// </summary>
        private bool m_GateSyncSupported;
        private bool m_GateArmCpuSupported;
        /// <summary>
        /// Set by the frame-sync branches of SetGateSource and read by EnableGate, which writes 1
        /// to ml_FrameSyncEnable while it is true.
        /// </summary>
        private bool m_FrameSyncEnabled;
        /// <summary>
        /// Glitch mask widths in sample-clock counts. SetGateSource computes them and
        /// FinishGateSetup writes them; a zero width turns the corresponding mask enable off.
        /// </summary>
        private UInt32 m_GateMaskHi;
        private UInt32 m_GateMaskLo;
        /// <summary>
        /// Last holdoff and recovery counts written to hardware; SetupGate compares each new count
        /// against these and skips the latch write when they match.
        /// </summary>
        private UInt32 m_GateHoldoff;
        private UInt32 m_GateRecovery;
        private UInt32 m_GateRecovery2;
        /// <summary>
        /// Gate trigger mux code staged for the DifTrigger object. SetupGate resets it to 0,
        /// SetGateSource or the state-trigger path may set it, and SetupGate pushes it to
        /// DifTrigger near its end.
        /// </summary>
        private ushort m_ExtGateTrigMux;
        /// <summary>
        /// Arming mode as a GateConsts value: 0 disarmed, 1 edge, 2 state. m_LastGateMode is the
        /// mode last accepted by EnableGate; a mismatch makes EnableGate clear the trigger-mode
        /// register before writing the new mode.
        /// </summary>
        private UInt32 m_GateMode;
        private UInt32 m_LastGateMode;

        /// <summary>
        /// Starts with no sibling references and with every cached count and mode at zero; hardware
        /// is not touched until Bind and Init run.
        /// </summary>
        public ToronadoGate()
        {
            m_DifTrigger = null;
            m_ToronadoTrigger = null;
            m_BurstCarrierTrigger = null;
            m_ToronadoDigitalIf = null;
            m_WBBurstTrigger = null;
            m_IFMuxSignalRoute = null;
            m_SharedTrigMgr = null;

            // Init module mode
            m_GateSyncSupported = false;
            m_GateArmCpuSupported = false;
            m_GateMaskHi = 0;
            m_GateMaskLo = 0;
            m_GateHoldoff = 0;
            m_GateRecovery = 0;
            m_GateRecovery2 = 0;
            m_ExtGateTrigMux = 0;
            m_GateMode = 0;
            m_LastGateMode = 0;
        }

        /// <summary>
        /// Finalizer that disposes the driver session if Bind opened one.
        /// </summary>
        ~ToronadoGate()
        {
            if (m_GateSession != null)
            {
                m_GateSession.Dispose();
            }
        }

        /// <summary>
        /// True once Bind has opened a driver session; false before Bind runs and in simulated
        /// mode.
        /// </summary>
        public bool ValidHardware
        {
            get { return m_GateSession != null; }
        }

        /// <summary>
        /// Resolves the sibling objects, binds the latches and, on real hardware, opens the
        /// interrupt driver. In simulated mode m_GateSession stays null and the sibling references
        /// are not checked. On real hardware it throws if DifTrigger, ToronadoTrigger or the burst
        /// carrier trigger is missing; the other siblings may stay null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind to our drivers
            m_DifTrigger = hwMgr.GetHardware(DifTriggerName) as DifTrigger;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_BurstCarrierTrigger = hwMgr.GetHardware("BurstCarrierTrigger") as SABurstCarrierTrigger;
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_ToronadoAnalogDemod = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            m_SharedTrigMgr = SharedTriggerManager.Instance;

            // Bind to latch resources
            ml_PreVbwTrigMode.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn0.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn1.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn0_2.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn1_2.Bind(hwMgr);
            ml_GatedVidDetEn.Bind(hwMgr);
            ml_GatedVidDetEn_2.Bind(hwMgr);
            ml_GateControl.Bind(hwMgr);
            ml_GateTrigMux.Bind(hwMgr);
            ml_GateTrigMux2.Bind(hwMgr);
            ml_GateAltTrig.Bind(hwMgr);
            ml_GateTrigInvert.Bind(hwMgr);
            ml_GateTrigMode.Bind(hwMgr);
            ml_GateEventHoldoff.Bind(hwMgr);
            ml_GateLevel.Bind(hwMgr);
            ml_GateTrigWithSweep.Bind(hwMgr);
            ml_GateTrigEnable.Bind(hwMgr);
            ml_GateCpuStop.Bind(hwMgr);
            ml_GateCpuTrig.Bind(hwMgr);
            ml_GateSyncEn.Bind(hwMgr);
            ml_GateArmMux.Bind(hwMgr);
            ml_GateArmInvert.Bind(hwMgr);
            ml_GateArmCpuEnable.Bind(hwMgr);
            ml_GateArmCpuRdy.Bind(hwMgr);
            ml_GateEnableQualified.Bind(hwMgr);
            ml_GateQualifyMux.Bind(hwMgr);
            ml_GateMaskHi.Bind(hwMgr);
            ml_GateMaskHiEnable.Bind(hwMgr);
            ml_GateMaskLo.Bind(hwMgr);
            ml_GateMaskLoEnable.Bind(hwMgr);
            ml_GateEventCount.Bind(hwMgr);
            ml_GateHoldoff.Bind(hwMgr);
            ml_GateRecovery.Bind(hwMgr);
            ml_GateRecovery2.Bind(hwMgr);
            ml_GateAltRecovery.Bind(hwMgr);
            ml_GateRecoveryStretch.Bind(hwMgr);
            ml_GateAltTrigStretch.Bind(hwMgr);
            ml_GateDelay.Bind(hwMgr);
            ml_GateLength.Bind(hwMgr);
            ml_GateArmStatus.Bind(hwMgr);
            ml_SweepGateSweep.Bind(hwMgr);
            ml_SweepTrgWGate.Bind(hwMgr);
            ml_FrameSyncEnable.Bind(hwMgr);
            ml_FrameLength.Bind(hwMgr);
            ml_FrameFraction.Bind(hwMgr);
            ml_GateNegInf.Bind(hwMgr);
            ml_HoldSuppress.Bind(hwMgr);
            ml_ClearDetBtwnGates.Bind(hwMgr);
            // ml_AvgLatchBypass is tested for null here and at each place it is written, unlike
            // the other latches.
            if (ml_AvgLatchBypass != null)
            {
                ml_AvgLatchBypass.Bind(hwMgr);
            }
            ml_GateListAddress.Bind(hwMgr);
            ml_GateListLength.Bind(hwMgr);
            ml_GateListValue.Bind(hwMgr);
            ml_GateListEndRepeat.Bind(hwMgr);
            ml_IQGateEn.Bind(hwMgr);
            ml_GateRecoveryEdgeEn.Bind(hwMgr);
            ml_GateRecoveryEdgePol.Bind(hwMgr);
            ml_GateRecoveryEdgeSel.Bind(hwMgr);
            ml_IntSwpTrigOutEnCntr.Bind(hwMgr);

            // Open driver if hardware is available
            m_GateSession = null;
            // The suffix is appended to the field itself, so DriverName keeps the full device path
            // after this line.
            DriverName += HardwareSuffix;
            if (!SimulatedHardware) // if running in hardware mode
            {

                // Open the driver
                m_GateSession = new IOSession(DriverName, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, true);
                if (m_GateSession == null)
                {
                    throw new Exception("Unable to open trigger device driver with path:" + DriverName);
                }

                // Access Associated LogicalMeasHW ojbects?
                if (m_DifTrigger == null || m_ToronadoTrigger == null || m_BurstCarrierTrigger == null)
                {
                    throw new Exception("Unable to access associated LogicalMeasHW objects");
                }
            }
        }

        /// <summary>
        /// Parks the gate through ShutdownGate. It then zeroes holdoff, recovery and trigger mode
        /// both in hardware and in the cached fields, so the next SetupGate comparisons and
        /// EnableGate's mode check start from zero, and turns gate sync off. m_GateRecovery2 is not
        /// reset here, so its cached value survives Init.
        /// </summary>
        public override void Init()
        {

            // Shutdown Gate
            ShutdownGate();
            m_FrameSyncEnabled = false;
            m_GateRecovery = 0;
            ml_GateRecovery.Set(m_GateRecovery);
            m_GateHoldoff = 0;
            ml_GateHoldoff.Set(m_GateHoldoff);
            m_LastGateMode = m_GateMode = 0;
            ml_GateTrigMode.Set(m_GateMode);
            ml_GateSyncEn.Set(0);

            // Verify Control Code Version
            if (m_ToronadoDigitalIf != null)
            {
                // Both feature flags are set whenever the digital IF object exists, whatever
                // version it reports.
                ushort controlCodeVersion = m_ToronadoDigitalIf.ControlCodeVersion;
                m_GateSyncSupported = m_GateArmCpuSupported = true;

            }

            // The flags are still false only when Bind found no digital IF object. The message
            // prints versions in hexadecimal padded to width four, e.g. 0x3502.
            if (!m_GateSyncSupported)
            {
                ushort reqVer = (ushort)GateConsts.GateSyncToronadoRev;
                throw new Exception(string.Format("Gated LO Not Supported: Incorrect DIF FPGA. Required version = 0x{0,4:X}; Current version = 0x{1,4:X}",
                    reqVer, m_ToronadoDigitalIf.ControlCodeVersion));
            }

            if (!m_GateArmCpuSupported)
            {
                ushort reqVer = (ushort)GateConsts.GateArmCpuToronadoRev;
                throw new Exception(string.Format("Software Gated LO Not Supported: Incorrect DIF FPGA. Required version = 0x{0,4:X}; Current version = 0x{1,4:X}",
                    reqVer, m_ToronadoDigitalIf.ControlCodeVersion));
            }
        }

        /// <summary>
        /// Turns a gate configuration into register writes and staged state. It returns false, with
        /// the gate disabled, when the requested method or trigger type cannot be set up. It stops
        /// any running gate first, optionally loads a gate list, configures the chosen method, then
        /// pushes the DIF mux choices and writes length, holdoff and recovery. Arming is left to
        /// EnableGate, which relies on the m_GateMode chosen here.
        /// </summary>
        public bool SetupGate(SacqGateConfig gate)
        {
            bool retVal = true;
            // Recovery, holdoff and the DIF arm settings start at zero and keep that value on any
            // path that does not set them; all of them are written after the method switch, on
            // failure paths as well.
            UInt32 recovery = 0;
            UInt32 recovery2 = 0;
            UInt32 holdoff = 0;
            ushort extGateArmQualMux = 0;
            byte extGateArmQualInv = 0;
            ushort extGateArmMux = 0;
            // Reset on each call. Length is the duration rounded up to whole sample-clock counts:
            // at a 20 MHz clock, 1 µs gives Math.Ceiling(20.0) = 20 and 1.01 µs gives 21.
            m_ExtGateTrigMux = 0;

            // Calculate gate length in counts
            UInt32 length = (UInt32)Math.Ceiling(gate.GateDuration * ToronadoDigitalIf.SampleClockRate);

            // Shutdown Gate
            ml_GateRecoveryEdgeEn.Set(0);
            // Stops the gate before reprogramming it: edge rearm and trigger-out masking off, the
            // trigger disabled, then CPU stop pulsed high and back low.
            ml_IntSwpTrigOutEnCntr.Set(0);
            ml_GateTrigEnable.Set(0);
            ml_GateCpuStop.Set(1);
            ml_GateCpuStop.Set(0);
            // Bypass averaging latch if clearing detector betwwen gates  
            ml_ClearDetBtwnGates.Set(0);
            // Clear-detector and latch bypass start off. The state-trigger and preselector-step
            // paths turn clear-detector back on, and the preselector path also turns on the
            // bypass.
            if (ml_AvgLatchBypass != null)
            {
                ml_AvgLatchBypass.Set(0);
            }

            // Setup Gate List if present
            if ((gate.GateDurationsSec != null) && (gate.GateDurationsSec.Length > 0))
            {
                // The guard tests the seconds array, but the loop walks GateDurationsCount. After
                // the loop, length holds the last entry's count, and that is what ml_GateLength
                // receives later unless a pulse-gate branch resets it to 0.
                for (int entry = 0; entry < gate.GateDurationsCount.Length; entry++)
                {
                    length = gate.GateDurationsCount[entry];
                    // Set the holdoffs and length for the total number of LO step to the
                    // first entry of the list buffer.
                    if (entry == 0)
                    {
                        length += 1;      // It take one clock for the SA to respond to the ARM signal, so we add one count to the first entry length
                        // First-entry adjustment, with a first count of 100: TGState gives 100 + 1
                        // + 6 = 107, preselector step mode gives 100 + 1 + 1 = 102, and anything
                        // else gives 101. Later entries are written unchanged.
                        if (gate.TGState == true)
                        {
                            length += 6;
                        }
                        // EA_A, EMC_A and EMB_B: Using Gate1 as edge trigger, we need to add one to the first entry of the gate list 
                        // EA_B and EMC_B: Using Gate1 as edge trigger, and the SA will not move on to next step until the last IQ measurment is done, 
                        // which is the extra gate length. Therefore, there is no need to add an extra gate length.
                        else
                        {
                            if (gate.RFPreselStepMode == true)
                                length += 1;
                        }
                    }

                    ml_GateListAddress.Set((uint)(entry));
                    ml_GateListValue.Set(length);
                }
                // List length is the number of entries written, e.g. 2 for a two-entry list; the
                // repeat choice below applies at the end of the list.
                ml_GateListLength.Set((uint)(gate.GateDurationsCount.Length));

                // Configure end of list behavior
                if (gate.TGState == true || gate.RFPreselStepMode == true)
                {
                    ml_GateListEndRepeat.Set(1);    // Repeat the gate list
                }
                else
                    ml_GateListEndRepeat.Set(0);    // Release software gate
            }
            // EA_A, EA_B, EMB_A: Disable the gate list
            else
            {
                // Without a list, length 0 turns the gate list off, and length keeps the
                // single-duration count computed above.
                ml_GateListLength.Set(0);
            }

            // Each method either sets m_GateMode or leaves it at 0 through DisableGate; EnableGate
            // and VerifyGateEnd act on that value later.
            switch (gate.GateMethod)
            {
                case GateMethod.gateMethodEdge:

                    // Without gate-sync support the edge method falls through to a disabled gate
                    // and returns false.
                    if (m_GateSyncSupported == true)
                    {
                        // Config alternate gating first
                        if (gate.AlternatingGateSource == true)
                        {
                            // swap gate sources so we can define gate 1 as the alt gate
                            GateSource tempGate = gate.GateSource;
                            // The config object is changed for a moment so SetGateSource first
                            // programs the secondary source. After it is restored, the second call
                            // programs the primary source, so the mux code, masks and polarity
                            // left at the end are the primary source's.
                            gate.GateSource = gate.GateSource2;
                            SetGateSource(gate);
                            gate.GateSource = tempGate;
                        }

                        // Set the gate source for both gates if primary is defined
                        SetGateSource(gate);
                        // Recovery counts round up and then clamp at MaxGateRecovery (0xFFFFFF):
                        // 20,000,000.2 counts rounds to 20,000,001 and is clamped to 16,777,215.
                        recovery = (UInt32)Math.Ceiling(gate.GateRecovery * ToronadoDigitalIf.SampleClockRate);    // EA_A, EA_B, EMC_A and EMB_B: Disable the recovery and recovery2
                        if (recovery > GateConsts.MaxGateRecovery) { recovery = GateConsts.MaxGateRecovery; }
                        recovery2 = (UInt32)Math.Ceiling(gate.GateRecovery2 * ToronadoDigitalIf.SampleClockRate);    // EMC_B: The first LO's internal recovery programming
                        if (recovery2 > GateConsts.MaxGateRecovery) { recovery2 = GateConsts.MaxGateRecovery; }

                        // Set alt to use alternate gate source then setup alt source
                        ml_GateAltTrig.Set(gate.AlternatingGateSource == true ? 1U : 0U);           // EA_A, EA_B, EMC_A and EMB_B: Do not use alternate trigger

                        // The second trigger mux is set only for the free, frame and RF burst
                        // secondary sources; any other GateSource2 leaves it at its previous
                        // value.
                        if (gate.AlternatingGateSource == true)
                        {

                            ml_GateAltTrigStretch.Set(gate.GateAltTrigStretch);
                            switch (gate.GateSource2)
                            {
                                case GateSource.GateSourceFree:
                                    ml_GateTrigMux2.Set((uint)(GateConsts.FreeRun));
                                    break;
                                case GateSource.GateSourceFrame:
                                    ml_GateTrigMux2.Set((uint)(GateConsts.FrameTrig));
                                    break;
                                case GateSource.GateSourceRfBurst:
                                    ml_GateTrigMux2.Set((uint)(GateConsts.ExtTrig));
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Chip detune fix
                        // EA_A, EA_B, EMC_A and EMB_A: Set the trigger as state robe when the trigger holdoff is set up.
                        // EMC_B: 1. set up trigger as the edge mode for the point which is internally looked back 
                        //        2. set up the last point trigger as the edge mdoe
                        // This decides the behavior of internal gate robe when the SA is waiting for the holdoff
                        if (gate.TGState == true)
                        {
                            // Disable trig out on Gate in Recovery while in LO Step mode
                            ml_IntSwpTrigOutEnCntr.Set(gate.NBuckets - 1);

                            // Clear Detector between gates
                            if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
                            {
                                // Clear-detector is written only when the latch exists and is
                                // bound. In this branch the trigger-out counter above gets
                                // NBuckets - 1, e.g. 9 for 10 buckets.
                                ml_ClearDetBtwnGates.Set(1);
                            }

                            // Configure gate arming
                            if ((gate.TGTriggerType == SourceTriggerSource.ARM_PULSE) && (m_GateArmCpuSupported == true))
                            {
                                // Software arming, used when ARM_PULSE is requested and CPU arming
                                // is supported: CPU arm enabled, arm qualifier mux 0, edge rearm
                                // off, and no qualifier inversion.
                                ml_GateArmCpuEnable.Set(1);                 // Enable the SW arm signal
                                ml_GateArmMux.Set((uint)(GateConsts.ExtSweepArm));    // Select the CPU arm pulse
                                extGateArmQualMux = 0;                      // Select the unfilterd arm source.
                                ml_GateRecoveryEdgeEn.Set(0);
                            }
                            else
                            {
                                // select lxi mux signal before the gate select
                                ml_GateArmCpuEnable.Set(0);                 // Disable the SW arm signal
                                // External arming: rearm on a falling edge using the second
                                // holdoff, with the DIF gate trigger polarity set true; the
                                // trigger type then picks which external level input qualifies the
                                // arm.
                                ml_GateArmMux.Set((uint)(GateConsts.ExtSweepArm));    // Select the front panel gate signal pulse
                                ml_GateRecoveryEdgeEn.Set(1);               // Rearm enable for step gated sweep
                                ml_GateRecoveryEdgePol.Set(1);              // Rearm polarity falling edge
                                ml_GateRecoveryEdgeSel.Set(2);              // select second hold off
                                m_DifTrigger.SetGateTriggerPolarity(true);

                                // EXT1 and EXT2 each set the qualifier mux, the DIF external
                                // trigger level and the staged trigger mux to the same port
                                // number, 1 or 2.
                                if (gate.TGTriggerType == SourceTriggerSource.ARM_EXT1)
                                {

                                    extGateArmQualMux = 1;                                              // Select External Level 1 for the digital arm qualifier

                                    // Configure external trigger levels

                                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);
                                    m_ExtGateTrigMux = 1;
                                }
                                else if (gate.TGTriggerType == SourceTriggerSource.ARM_EXT2)
                                {
                                    extGateArmQualMux = 2;                                              // Select External Level 2 for the digital arm qualifier
                                    // Configure external trigger levels
                                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
                                    m_ExtGateTrigMux = 2;
                                }
                                else
                                {
                                    // Any other trigger type disables the gate, and this break
                                    // leaves the GateMethod switch, skipping FinishGateSetup. The
                                    // DIF mux and latch writes after the switch still run, and
                                    // false is returned.
                                    DisableGate();
                                    retVal = false;
                                    break;
                                }
                                extGateArmQualInv = 1;                                                      // Arm Qual inverted so we can polarity on arm muxes
                            }

                            // Setup gate parameters
                            extGateArmMux = (ushort)GateConsts.IntGateStop;           // Always use internal gate after gate arm.
                            // Holdoff is truncated, not rounded up like length and recovery, and
                            // then clamped at 0xFFFFFF, so 1.99 counts becomes 1.
                            holdoff = (UInt32)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);
                            if (holdoff > GateConsts.MaxGateHoldoff) { holdoff = GateConsts.MaxGateHoldoff; }   // EA_A, EA_B, EMB_A: Disable the gate  holdoff
                            ml_GateLevel.Set(0);
                            // State-trigger mode (2) is the value EnableGate later writes to the
                            // trigger-mode register.
                            m_GateMode = (UInt32)(GateConsts.StateTrigger);
                            /* On IQ triggers we need to enable the additional FIFO Writes */
                            ml_bvwCtl_vbwGateEn0.Set(0);
                            ml_bvwCtl_vbwGateEn1.Set(0);
                            ml_bvwCtl_vbwGateEn0_2.Set(0);
                            ml_bvwCtl_vbwGateEn1_2.Set(0);
                        }
                        else if (gate.RFPreselStepMode == true)  //STEP trigger for the preselector mode
                        {
                            // Clear Detector between gates and enable latch bypass on hardware that supports it 
                            // this hardware (SA-128 ES and later). Chang latch to 1 instead 0 on 8-7-09
                            if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
                            {
                                ml_ClearDetBtwnGates.Set(1);
                                // Latch bypass is set only when clear-detector was also available,
                                // so the two change together.
                                if (ml_AvgLatchBypass != null && ml_AvgLatchBypass.Bound)
                                {
                                    ml_AvgLatchBypass.Set(1);
                                }
                            }

                            // SA-128 ES: Choose to use the internal gate robe for start the holdoff and recovery time
                            // SA-128 and later: Disable trig out on Gate in Recovery while in LO Step mode 
                            ml_IntSwpTrigOutEnCntr.Set(gate.NBuckets - 1);

                            // Preselector step mode uses software arming without checking
                            // m_GateArmCpuSupported.
                            ml_GateArmCpuEnable.Set(1);                           // Enable the SW arm signal
                            ml_GateArmMux.Set((uint)(GateConsts.ExtSweepArm));    // Select the CPU arm pulse
                            extGateArmQualMux = 0;                                // Select the unfilterd arm source.
                            ml_GateRecoveryEdgeEn.Set(0);                         // Disable the external gate

                            // Setup gate parameters
                            extGateArmMux = (ushort)GateConsts.IntGateStop;     // Always use internal gate after gate arm.
                            holdoff = (UInt32)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);

                            if (holdoff > GateConsts.MaxGateHoldoff) { holdoff = GateConsts.MaxGateHoldoff; }
                            ml_GateLevel.Set(0);
                            m_GateMode = (UInt32)(GateConsts.StateTrigger);

                            // Software Trigger the Gate
                            ml_GateTrigEnable.Set(0);
                            // Trigger disabled, CPU stop pulsed, then the trigger enabled again
                            // right away, so in this mode the gate trigger is live before
                            // EnableGate runs.
                            ml_GateCpuStop.Set(1);
                            ml_GateCpuStop.Set(0);
                            ml_GateTrigEnable.Set(1);

                            /* On IQ triggers we need to enable the additional FIFO Writes */
                            ml_bvwCtl_vbwGateEn0.Set(0);
                            ml_bvwCtl_vbwGateEn1.Set(0);
                            ml_bvwCtl_vbwGateEn0_2.Set(0);
                            ml_bvwCtl_vbwGateEn1_2.Set(0);
                        }
                        else
                        {
                            /* On RF burst triggers, we only need 3 buckets, so don't enable the additional writes to allow headroom */
                            // Edge trigger path
                            if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
                            {
                                ml_ClearDetBtwnGates.Set(0);
                            }

                            // Configure arming
                            if (GateType.GateTypePulse == gate.GateType)
                            {
                                // Pulse gates use no length: length 0 and edge mode. Holdoff is
                                // not computed here, so it stays 0.
                                length = 0;
                                ml_GateLevel.Set(GateConsts.EdgeTrigger);	// Re-write param from the old driver, use it for signal generator as well
                                m_GateMode = (UInt32)(GateConsts.EdgeTrigger);
                                ml_GateArmCpuEnable.Set(0);
                            }
                            else
                            {
                                // Level gates compute a truncated holdoff. Software gate control
                                // then needs CPU-arm support; without it the gate is disabled and
                                // false is returned.
                                holdoff = (UInt32)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);
                                if (holdoff > GateConsts.MaxGateHoldoff) { holdoff = GateConsts.MaxGateHoldoff; }
                                ml_GateLevel.Set(0);
                                if (gate.SoftwareGateControl == true)
                                {
                                    if (m_GateArmCpuSupported == true)
                                    {
                                        m_GateMode = (UInt32)(GateConsts.StateTrigger);
                                        ml_GateArmCpuEnable.Set(1);
                                        // The always-armed arm mux code has the same value, 5, as
                                        // FreeRun in GateConsts.
                                        ml_GateArmMux.Set((uint)(GateConsts.AlwaysArmed));
                                    }
                                    else
                                    {
                                        DisableGate();
                                        retVal = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    m_GateMode = (UInt32)(GateConsts.EdgeTrigger);
                                    ml_GateArmCpuEnable.Set(0);
                                }

                                // AvgDetectorChannels selects the VBW gate enables: 0 clears all
                                // four, 1 sets all four, and 2 sets only the two En0 latches. Any
                                // other value leaves them as they were.
                                if (gate.AvgDetectorChannels == 0)
                                {
                                    ml_bvwCtl_vbwGateEn0.Set(0);
                                    ml_bvwCtl_vbwGateEn1.Set(0);
                                    ml_bvwCtl_vbwGateEn0_2.Set(0);
                                    ml_bvwCtl_vbwGateEn1_2.Set(0);
                                }
                                else if (gate.AvgDetectorChannels == 1)
                                {
                                    ml_bvwCtl_vbwGateEn0.Set(1);
                                    ml_bvwCtl_vbwGateEn1.Set(1);
                                    ml_bvwCtl_vbwGateEn0_2.Set(1);
                                    ml_bvwCtl_vbwGateEn1_2.Set(1);
                                }
                                else if (gate.AvgDetectorChannels == 2)
                                {
                                    ml_bvwCtl_vbwGateEn0.Set(1);
                                    ml_bvwCtl_vbwGateEn1.Set(0);
                                    ml_bvwCtl_vbwGateEn0_2.Set(1);
                                    ml_bvwCtl_vbwGateEn1_2.Set(0);
                                }
                            }
                        }

                        // Set up gate glitch qualification
                        SetupGateQualification(true);

                        // Sweep gating is switched on for every edge-method path that reaches this
                        // point.
                        ml_SweepGateSweep.Set(1);

                        // The gated video detector latches are written 1 in preselector step mode
                        // and 0 otherwise.
                        if (gate.RFPreselStepMode == true)
                        {
                            ml_GatedVidDetEn.Set(1);
                            ml_GatedVidDetEn_2.Set(1);
                        }
                        else
                        {
                            ml_GatedVidDetEn.Set(0);
                            ml_GatedVidDetEn_2.Set(0);
                        }

                        // Writes the delay and the glitch masks staged by SetGateSource, then
                        // releases CPU stop.
                        FinishGateSetup(gate);
                    }
                    else
                    {
                        DisableGate();
                        retVal = false;
                    }
                    break;  // End GateMethodEdge
                case GateMethod.GateMethodQualified:
                    // Qualified gating: edge mode without glitch qualification and without sweep
                    // gating, but with VBW and video gating on.
                    SetGateSource(gate);

                    // Configure arming
                    if (GateType.GateTypePulse == gate.GateType)
                    {
                        length = 0;
                        ml_GateLevel.Set(GateConsts.EdgeTrigger);
                    }
                    else
                    {
                        ml_GateLevel.Set(0);
                    }

                    // Setup measurement mode
                    m_GateMode = (UInt32)(GateConsts.EdgeTrigger);	//Changed from 2 to 1 to revert back to Edge Trigger to fix LO leakage issue
                    ml_GateArmCpuEnable.Set(0);

                    // Setup glitch qualification
                    SetupGateQualification(false);

                    ml_SweepGateSweep.Set(0);

                    // Enable VBW gates
                    ml_bvwCtl_vbwGateEn0.Set(1);
                    ml_bvwCtl_vbwGateEn1.Set(1);
                    ml_bvwCtl_vbwGateEn0_2.Set(1);
                    ml_bvwCtl_vbwGateEn1_2.Set(1);

                    // Enable video gating
                    ml_GatedVidDetEn.Set(1);
                    ml_GatedVidDetEn_2.Set(1);

                    // Finish off the gate
                    FinishGateSetup(gate);

                    // Hold suppress the gate
                    ml_GateNegInf.Set(1);
                    // After setup, GateNegInf and HoldSuppress are held high together for 100 µs
                    // and then released in reverse order.
                    ml_HoldSuppress.Set(1);
                    SystemTimer.Tarry(100E-6);
                    ml_HoldSuppress.Set(0);
                    ml_GateNegInf.Set(0);
                    break;	// End GateMethodQualifed

                case GateMethod.GateMethodFree:
                    // Free run first disarms the gate, which sets m_GateMode to 0 and disables the
                    // trigger mux and VBW gates.
                    DisableGate();

                    /* If we're not gated, check if the gate is driven by the software gate source */
                    if (GateSource.GateSourceGate == gate.GateSource)
                    {
                        // SA-128: don't gate the filter routing in free run
                        SetupGateQualification(false);
                        // For the software gate source the mode is set back to edge, so EnableGate
                        // will arm the gate and issue the CPU trigger pulse.
                        m_GateMode = (UInt32)(GateConsts.EdgeTrigger);
                        ml_GateArmCpuEnable.Set(0);
                        ml_GateDelay.Set(0);
                        SetTriggerPolarity(false);
                        ml_GateMaskHiEnable.Set(0);
                        ml_GateMaskLoEnable.Set(0);
                        ml_GateCpuStop.Set(0);
                        ml_GateLevel.Set(0);
                    }

                    // Always enable gated video detector
                    ml_GatedVidDetEn.Set(1);
                    ml_GatedVidDetEn_2.Set(1);

                    // Continuous capture turns hold suppress on. Otherwise it is cleared only when
                    // an analog demod object exists and reports false, and in any other case it is
                    // left untouched. Each write is followed by a 100 µs wait.
                    if (gate.ContinuousCapture)
                    {
                        ml_HoldSuppress.Set(1);
                        SystemTimer.Tarry(100e-6);
                    }
                    else if (m_ToronadoAnalogDemod != null && !m_ToronadoAnalogDemod.GetDemodStatus())
                    {
                        ml_HoldSuppress.Set(0);
                        SystemTimer.Tarry(100e-6);
                    }

                    break;  // End GateMethodFree

                default:
                    // Unrecognised methods disable the gate but keep video detection enabled, and
                    // report failure.
                    DisableGate();
                    ml_GatedVidDetEn.Set(1);
                    ml_GatedVidDetEn_2.Set(1);
                    retVal = false;
                    break;
            }

            // Go to our drivers and assign DIF hardware specific setup
            if (m_DifTrigger != null)
            {
                // The DIF arm qualifier, inversion and arm mux are written on every call, failed
                // ones included; values no path set stay at their zero defaults.
                m_DifTrigger.SetGateArmQualMux(extGateArmQualMux);
                m_DifTrigger.SetGateArmQualInv(extGateArmQualInv);
                m_DifTrigger.SetGateArmMux(extGateArmMux);
            }

            // Hard code the gated trigger mux based on switch 0 (front panel switch). 
            if (m_DifTrigger != null)
            {
                // Pushes the staged mux code, e.g. 1 for external trigger 1, or 6 (3 on two
                // product families) for RF burst.
                m_DifTrigger.SetGateTrigMux(m_ExtGateTrigMux);
            }

            // Write to latches
            ml_GateLength.Set(length);
            // A holdoff change also zeroes m_LastGateMode, so the next EnableGate clears the
            // trigger-mode register before writing the mode again.
            if (holdoff != m_GateHoldoff)
            {
                ml_GateHoldoff.Set(holdoff);
                m_LastGateMode = 0;
                m_GateHoldoff = holdoff;
            }
            if (recovery != m_GateRecovery)
            {
                ml_GateRecovery.Set(recovery);
                m_GateRecovery = recovery;
            }
            // The alternate-recovery enable follows GateRecovery2 but is only rewritten when the
            // recovery2 count changes.
            if (recovery2 != m_GateRecovery2)
            {
                ml_GateRecovery2.Set(recovery2);
                m_GateRecovery2 = recovery2;
                ml_GateAltRecovery.Set(gate.GateRecovery2 > 0 ? 1U : 0U);
            }

            ml_GateRecoveryStretch.Set(gate.GateRecoveryStretch);

            // Return status
            return retVal;
        }

        /// <summary>
        /// Arms the gate that SetupGate prepared. If the mode differs from the last one accepted
        /// here, or a holdoff change reset it, the trigger-mode register is cleared first. With a
        /// nonzero mode it then loads trigger levels for IF-derived sources, enables frame sync if
        /// staged, writes the mode and performs the method-specific enable. It returns true on
        /// every path.
        /// </summary>
        public bool EnableGate(SacqGateConfig gate, AbortHandler abortHandler)
        {
            // Clear trigger mode register if it has not been programmed since a state change
            if (m_LastGateMode != m_GateMode)
            {
                ml_GateTrigMode.Set(0);
                m_LastGateMode = m_GateMode;
            }

            // If the gate is active, setup the gated trigger 
            if (m_GateMode != 0)
            {

                // Setup glitch mask levels in case they weren't available during setup
                if ((gate.GateSource == GateSource.GateSourceIf) ||
                    ((gate.GateSource == GateSource.GateSourceFrame) && (gate.FrameSyncMode == PeriodTrigSyncSource.FRAME_SYNC_IF)))
                {
                    // The level in trigger-data units is (GateLevel - VideoOffset) / VideoScale
                    // rounded to nearest, then rounded to a multiple of 65536 and shifted down 16
                    // bits: 131072.3 gives 131072, plus 32768 is 163840, and >> 16 gives 2.
                    uint maskHi = ((uint)((gate.GateLevel - gate.VideoOffset) / gate.VideoScale + 0.5) + 32768) >> 16;
                    uint maskLo = maskHi;

                    // A rising slope raises the high level by the hysteresis and a falling slope
                    // lowers the low level: with level 2 and hysteresis 1, rising gives 3/2 and
                    // falling gives 2/1.
                    if (gate.GateSlope == GateSlope.GateRising)
                    {
                        maskHi += m_ToronadoTrigger.MagnitudeTriggerHysteresis;
                    }
                    else
                    {
                        maskLo -= m_ToronadoTrigger.MagnitudeTriggerHysteresis;
                    }

                    // Select appropriate trigger type
                    if ((gate.TrigData == SacqTriggerConfig.TrigDataType.LogMag) ||
                        (gate.TrigData == SacqTriggerConfig.TrigDataType.ADC))
                    {
                        // LogMag and ADC data use the magnitude trigger pair; phase, frequency and
                        // video data use the auxiliary pair, matching the GateTrigMux choice in
                        // SetGateSource.
                        ml_MagTrgHiLvl.Set(maskHi);
                        ml_MagTrgLoLvl.Set(maskLo);
                    }
                    else
                    {
                        ml_AuxTrgHiLvl.Set(maskHi);
                        ml_AuxTrgLoLvl.Set(maskLo);
                    }
                }

                if (m_FrameSyncEnabled)
                {
                    ml_FrameSyncEnable.Set(1);
                }

                // Arm the trigger
                ml_GateTrigMode.Set(m_GateMode);

                switch (gate.GateMethod)
                {
                    // Free run fires only when the software gate source is selected: trigger
                    // enabled, then a 0-1-0 pulse on the CPU trigger latch.
                    case GateMethod.GateMethodFree:
                        ml_IQGateEn.Set(0);
                        if (GateSource.GateSourceGate == gate.GateSource)
                        {
                            ml_GateTrigEnable.Set(1);
                            ml_GateCpuTrig.Set(0);
                            ml_GateCpuTrig.Set(1);
                            ml_GateCpuTrig.Set(0);
                        }
                        break;
                    // The edge method enables the trigger and IQ gating; under software gate
                    // control it then waits for the arm status before firing the CPU trigger.
                    case GateMethod.gateMethodEdge:
                        ml_GateTrigEnable.Set(1);
                        ml_IQGateEn.Set(1);
                        if (gate.SoftwareGateControl == true)
                        {
                            this.AssertGateArmSignal(abortHandler);
                        }
                        break;
                    case GateMethod.GateMethodQualified:
                        ml_IQGateEn.Set(0);
                        ml_GateTrigEnable.Set(1);
                        break;
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Blocks until the gate-stop interrupt arrives; when the gate is disarmed it returns true
        /// at once. Returns false on abort or when the wait fails.
        /// </summary>
        public bool VerifyGateEnd(AbortHandler abortHandler)
        {
            // Wait for gate end interupt
            if (m_GateMode != (UInt32)GateConsts.Disarmed)    //Reset value
            {
                return VerifyInterruptBit((UInt32)(GateConsts.IntGateStop), abortHandler);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Stops the gate and turns off triggering, sweep gating, VBW and IQ gating, and releases a
        /// held wideband burst line. m_GateMode and the cached counts are not changed.
        /// </summary>
        public bool ShutdownGate()
        {
            ml_GateCpuStop.Set(1);
            ml_GateTrigEnable.Set(0);
            ml_SweepGateSweep.Set(0);
            ml_bvwCtl_vbwGateEn0.Set(0);
            ml_bvwCtl_vbwGateEn1.Set(0);
            ml_bvwCtl_vbwGateEn0_2.Set(0);
            ml_bvwCtl_vbwGateEn1_2.Set(0);
            ml_IQGateEn.Set(0);
            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(this.Name, m_WBBurstTrigLine);
            }
            return true;
        }

        /// <summary>
        /// Writes CPU-ready and then polls the arm status every millisecond, rewriting ready each
        /// time, until the status is nonzero or an abort is requested. The CPU trigger pulse after
        /// the loop is issued in both cases.
        /// </summary>
        public void AssertGateArmSignal(AbortHandler abortHandler)
        {
            // Enable the cpu trigger arm and wait until it is ready before applying a trigger
            ml_GateArmCpuRdy.Set(1);
            while ((ml_GateArmStatus.Value == 0) && (!abortHandler.abortRequested()))
            {
                System.Threading.Thread.Sleep(1);
                ml_GateArmCpuRdy.Set(1);
            }

            ml_GateTrigEnable.Set(1);
            ml_GateCpuTrig.Set(0);
            ml_GateCpuTrig.Set(1);
            ml_GateCpuTrig.Set(0);
        }

        /// <summary>
        /// Sets only the IQ gate enable ahead of full setup, with the same mapping EnableGate uses:
        /// on for the edge method, off for free run and qualified.
        /// </summary>
        public bool EarlyConfigure(SacqGateConfig gateConfig)
        {
            switch (gateConfig.GateMethod)
            {
                case GateMethod.GateMethodFree:

                    ml_IQGateEn.Set(0);
                    break;
                case GateMethod.gateMethodEdge:
                    ml_IQGateEn.Set(1);
                    break;
                case GateMethod.GateMethodQualified:
                    ml_IQGateEn.Set(0);
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Routes the gate trigger from the configured source and leaves results for later calls:
        /// glitch mask counts for FinishGateSetup, the external mux code for SetupGate, and the
        /// frame-sync flag for EnableGate. Sources routed through the DIF are skipped without error
        /// when DifTrigger is null.
        /// </summary>
        public void SetGateSource(SacqGateConfig gate)
        {
            // Configure glitch mask parameters
            m_GateMaskHi = (UInt32)(gate.GateGlitchMaskHigh * ToronadoDigitalIf.SampleClockRate);
            // Mask widths are truncated to counts: 0.5 µs at a 20 MHz clock gives 10 counts.
            m_GateMaskLo = (UInt32)(gate.GateGlitchMaskLow * ToronadoDigitalIf.SampleClockRate);

            // Any source other than wideband burst, whether direct or as frame sync, first
            // releases a wideband trigger line this object holds.
            if ((gate.GateSource != GateSource.GateSourceWbRfBurst) &&
                !((gate.GateSource == GateSource.GateSourceFrame) && (gate.FrameSyncMode == PeriodTrigSyncSource.FRAME_SYNC_WBRFBURST)))
            {
                ClearWBBurstTrigger();
            }

            switch (gate.GateSource)
            {
                case GateSource.GateSourceIf:
                    // The trigger data type picks the PreVbwTrigMode code and whether the
                    // magnitude (0) or auxiliary (1) trigger feeds the gate; unlisted types fall
                    // back to the ADC setting.
                    switch (gate.TrigData)
                    {
                        case SacqTriggerConfig.TrigDataType.ADC:
                            ml_PreVbwTrigMode.Set(0);
                            ml_GateTrigMux.Set(0);	// Changed from 1
                            break;
                        case SacqTriggerConfig.TrigDataType.LogMag:
                            ml_PreVbwTrigMode.Set(3);
                            ml_GateTrigMux.Set(0);  // Changed from 1
                            break;
                        case SacqTriggerConfig.TrigDataType.Phase:
                            ml_PreVbwTrigMode.Set(1);
                            ml_GateTrigMux.Set(1);
                            break;
                        case SacqTriggerConfig.TrigDataType.Freq:
                            ml_PreVbwTrigMode.Set(2);
                            ml_GateTrigMux.Set(1);
                            break;
                        case SacqTriggerConfig.TrigDataType.Video:
                            ml_PreVbwTrigMode.Set(3);
                            ml_GateTrigMux.Set(1);
                            break;
                        default:
                            ml_PreVbwTrigMode.Set(0);
                            ml_GateTrigMux.Set(0);	// Changed from 1
                            break;
                    }

                    // IF sources invert the gate trigger for a rising slope; the external sources
                    // instead set polarity in the DIF and leave this invert off.
                    SetTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);
                    break;

                case GateSource.GateSourceAdVideo:
                    if (m_DifTrigger != null)
                    {
                        // This source replaces the configured glitch masks with a fixed count of 8
                        // for both edges.
                        m_GateMaskHi = m_GateMaskLo = (UInt32)GateConsts.LineTrigGlitchCount;
                        ml_GateTrigMux.Set((UInt32)(GateConsts.ExtTrig));
                        m_ExtGateTrigMux = 5;
                        m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);
                        SetTriggerPolarity(false);
                    }
                    break;
                case GateSource.GateSourceExt1:
                    if (m_DifTrigger != null)
                    {
                        ml_GateTrigMux.Set((UInt32)(GateConsts.ExtTrig));
                        m_ExtGateTrigMux = 1;
                        m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);
                        SetTriggerPolarity(false);
                        m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);
                    }
                    break;

                case GateSource.GateSourceExt2:
                    if (m_DifTrigger != null)
                    {
                        ml_GateTrigMux.Set((UInt32)(GateConsts.ExtTrig));
                        m_ExtGateTrigMux = 2;
                        m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);
                        SetTriggerPolarity(false);
                        m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
                    }
                    break;

                case GateSource.GateSourceRfBurst:
                    if (m_BurstCarrierTrigger != null && m_DifTrigger != null)
                    {
                        ml_GateTrigMux.Set((UInt32)(GateConsts.ExtTrig));    //Per ProdSpec Slide set Gate Trig Mux to front panel
                        m_ExtGateTrigMux = 6;
                        // Two product families named here use mux code 3 instead of 6 for the RF
                        // burst path.
                        string productModel = PathModelOptions.Instance.ProductFamily;  //for CXA platform, use external trig 3
                        if (productModel.CompareTo("CXA") == 0 || productModel.CompareTo("CXI") == 0)
                        {
                            m_ExtGateTrigMux = 3;
                        }

                        // RF burst polarity is passed inverted compared with the external inputs:
                        // a rising slope gives false.
                        m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == false);
                        SetTriggerPolarity(false);
                        m_BurstCarrierTrigger.SetBurstCarrierTriggerDac(gate.GateLevel);
                    }
                    break;
                case GateSource.GateSourceWbRfBurst:
                    SetupWBBurstTrigger(gate);
                    switch (m_WBBurstTrigLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.SCCT_1:
                            m_ExtGateTrigMux = 3;
                            break;
                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.SCCT_2:
                            m_ExtGateTrigMux = 4;
                            break;
                        case SharedCardCageTrigger.UNKNOWN:
                        case SharedCardCageTrigger.SCCT_NONE:
                            m_ExtGateTrigMux = 0;
                            break;
                    }
                    ml_GateTrigMux.Set((UInt32)(GateConsts.ExtTrig));
                    m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);
                    SetTriggerPolarity(false);
                    break;
                case GateSource.GateSourceFrame:
                    // Frame gating first selects external frame-sync source 1 and the
                    // sweep-trigger mux code. The FrameSyncMode branches below then set polarity,
                    // levels and masks, and the IF branch also replaces the sync source.
                    m_ToronadoTrigger.ml_FrameSyncSource.Set((byte)(ToronadoTrigger.FrameSyncSource.FRAME_SYNC_EXT1));
                    // EA_A, EA_B, EMC_B: Switch the mux to Ext 1
                    ml_GateTrigMux.Set((UInt32)(GateConsts.ExtSweepTrigger));
                    SetTriggerPolarity(false);

                    {
                        // frame timer period register is referenced to the sample clock (21.4MHz)
                        double periodCounter = gate.FramePeriod * ToronadoDigitalIf.SampleClockRate;
                        // The period splits into whole counts and a 16-bit fraction: 1000.25
                        // counts gives bitEnd 1000 and bitFrac 16384. A negative period clears
                        // both, and one at or above 2^24 counts clamps to 16777215 and 65535.
                        int bitEnd = (int)periodCounter;
                        UInt16 bitFrac = (UInt16)((periodCounter - bitEnd) * 65536.0);
                        if (periodCounter < 0)
                        {
                            bitEnd = 0;
                            bitFrac = 0;
                        }
                        else if (periodCounter >= 16777216.0)
                        {
                            bitEnd = 16777215;
                            bitFrac = 65535;
                        }
                        // The length register is written as counts minus one, floored at 0, so
                        // 1000 counts writes 999 and 0 or 1 count writes 0.
                        ml_FrameLength.Set((uint)(bitEnd > 1 ? bitEnd - 1 : 0));
                        ml_FrameFraction.Set(bitFrac);

                        if (m_DifTrigger != null)
                        {
                            // Each sync mode sets the staged mux code, polarity, sync inversion
                            // and glitch masks, and marks frame sync enabled for EnableGate. No
                            // sync turns it off and programs the frame trigger offset instead.
                            switch (gate.FrameSyncMode)
                            {
                                case PeriodTrigSyncSource.FRAME_SYNC_EXT1:
                                    /* update the FrameGateTrig Mux */
                                    m_ExtGateTrigMux = 1;

                                    /* Set Polarity to specified */
                                    m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) ? true : false);

                                    /* Don't invert */
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);	// Added to fix build 337, who neglected to update T2 

                                    /* it's enough to just set level, and selecting frame sync source will tell
                                        which ext trigger level to use */
                                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);

                                    /* set up the glitch mask filter */
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);

                                    m_FrameSyncEnabled = true;
                                    break;

                                case PeriodTrigSyncSource.FRAME_SYNC_EXT2:
                                    /* update the FrameGateTrig Mux */
                                    m_ExtGateTrigMux = 2;

                                    /* Set Polarity to specified */
                                    m_DifTrigger.SetGateTriggerPolarity(gate.GateSlope == GateSlope.GateRising ? true : false);

                                    /* Don't invert */
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);	// Added to fix build 337, who neglected to update T2 

                                    /* it's enough to just set level, and selecting frame sync source will tell
                                        which ext trigger level to use */
                                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);

                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);

                                    m_FrameSyncEnabled = true;
                                    break;

                                case PeriodTrigSyncSource.FRAME_SYNC_RFBURST:
                                    // Without the burst carrier object this mode changes nothing,
                                    // and the frame-sync flag keeps its previous value.
                                    if (m_BurstCarrierTrigger != null)
                                    {

                                        /* update the FrameGateTrig Mux */
                                        m_ExtGateTrigMux = 6;
                                        string productModel = PathModelOptions.Instance.ProductFamily;  // for CXA platform, use external trig 3
                                        if (productModel.CompareTo("CXA") == 0 || productModel.CompareTo("CXI") == 0)
                                        {
                                            m_ExtGateTrigMux = 3;
                                        }

                                        /* Set RF Burst Polarity */
                                        m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == false);

                                        /* RF Burst trigger selection does the inversion work.  Don't invert */
                                        m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);

                                        m_BurstCarrierTrigger.SetBurstCarrierTriggerDac(gate.GateLevel);	// setup burstcarrier dac

                                        m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);

                                        m_FrameSyncEnabled = true;

                                    }
                                    break;

                                case PeriodTrigSyncSource.FRAME_SYNC_WBRFBURST:
                                    SetupWBBurstTrigger(gate);
                                    switch (m_WBBurstTrigLine)
                                    {
                                        case SharedCardCageTrigger.TRIG_1:
                                        case SharedCardCageTrigger.SCCT_1:
                                            m_ExtGateTrigMux = 3;
                                            break;
                                        case SharedCardCageTrigger.TRIG_2:
                                        case SharedCardCageTrigger.SCCT_2:
                                            m_ExtGateTrigMux = 4;
                                            break;
                                        case SharedCardCageTrigger.UNKNOWN:
                                        case SharedCardCageTrigger.SCCT_NONE:
                                            m_ExtGateTrigMux = 0;
                                            break;
                                    }

                                    /* Set Polarity to specified */
                                    m_DifTrigger.SetGateTriggerPolarity((gate.GateSlope == GateSlope.GateRising) == true);

                                    /* Don't invert */
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);	// Added to fix build 337, who neglected to update T2 
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                    m_FrameSyncEnabled = true;
                                    break;

                                case PeriodTrigSyncSource.FRAME_SYNC_IF:
                                    // IF sync mirrors the IF gate source mapping: ADC and LogMag
                                    // select sync source 0, and the other data types select 1.
                                    switch (gate.TrigData)
                                    {
                                        case SacqTriggerConfig.TrigDataType.ADC:
                                        default:
                                            ml_PreVbwTrigMode.Set(0);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set(0);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.LogMag:
                                            ml_PreVbwTrigMode.Set(3);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set(0);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Phase:
                                            ml_PreVbwTrigMode.Set(1);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set(1);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Freq:
                                            ml_PreVbwTrigMode.Set(2);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set(1);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Video:
                                            ml_PreVbwTrigMode.Set(3);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set(1);
                                            break;
                                    }
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                    m_FrameSyncEnabled = true;		// Added to fix build 337, who neglected to update T2 
                                    // Inversion here is 1 for a rising slope, unlike the external
                                    // modes, which always write 0.
                                    if ((gate.GateSlope == GateSlope.GateRising) == true)
                                    {
                                        m_ToronadoTrigger.ml_FrameSyncInvert.Set(1);
                                    }
                                    else
                                    {
                                        m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                    }
                                    break;

                                case PeriodTrigSyncSource.FRAME_SYNC_NONE:
                                default:
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(0.0, 0.0);
                                    m_FrameSyncEnabled = false;
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);	// Added to fix build 337, who neglected to update T2 
                                    // The offset gets the period rounded to whole counts: a
                                    // bitFrac of 32768 or more adds one, so 1000.5 counts passes
                                    // 1001.
                                    m_ToronadoTrigger.SetFrameTriggerOffset(gate.FrameTrigOffset, gate.FramePeriod, bitEnd + (bitFrac >= 32768 ? 1 : 0));
                                    break;
                            }
                        }
                    }
                    break;
                case GateSource.GateSourceFree:
                    ml_GateTrigMux.Set((uint)GateConsts.FreeRun);	// Free run source keeps the gate always armed
                    SetTriggerPolarity(false);
                    break;
                default:
                    // Unrecognised sources set the trigger mux to the Disabled code, 15.
                    ml_GateTrigMux.Set((uint)GateConsts.Disabled);
                    SetTriggerPolarity(false);
                    break;
            }
        }
        /// <summary>
        /// Runs the discarded buckets from a software gate. It switches the source to the software
        /// gate and the length to DiscardBuckets × BucketLengthCount counts, arms and fires the CPU
        /// trigger, waits that many counts of sample-clock time, then restores the source and the
        /// previous length and rearms. With 4 buckets of 1000 counts at 20 MHz, the length is 4000
        /// counts and the wait 200 µs. Mux codes staged by SetGateSource are not pushed to the DIF
        /// here.
        /// </summary>
        public void FillUpDiscardedBucketsWithCPUGateTrigger(SacqBucketConfig config, AbortHandler abortHandler)
        {
            //Change the gate config to be CPU, go through the discarded buckets
            //Change it back to normal after we have the whole picture
            GateSource configGateSource = config.GateConfig.GateSource;
            ulong tmpLengthCount = (uint)(config.DiscardBuckets * (int)(config.BucketLengthCount));
            // The current length is read back from the latch so it can be restored after the
            // discard pass.
            ulong currentGateLengthCount = ml_GateLength.Value;

            //Now we have to do some setup for the gate
            config.GateConfig.GateSource = GateSource.GateSourceGate;
            ml_GateLength.Set(tmpLengthCount);
            SetGateSource(config.GateConfig);
            EnableGate(config.GateConfig, abortHandler);

            //Software ARM
            ml_GateArmCpuRdy.Set(1);
            ml_GateTrigEnable.Set(1);
            ml_GateCpuTrig.Set(0);
            ml_GateCpuTrig.Set(1);
            ml_GateCpuTrig.Set(0);
            // The trigger is disabled again straight after the pulse, before the wait.
            ml_GateTrigEnable.Set(0);

            //Added a 'bit' of delay for the CPU trigger to happen before we shot back into the original config
            double sleepInterval = config.DiscardBuckets * (long)(config.BucketLengthCount) / ToronadoDigitalIf.SampleClockRate;
            SystemTimer.Tarry(sleepInterval);

            //Restore previous Sweep Gate Config from ATime
            config.GateConfig.GateSource = configGateSource;
            ml_GateLength.Set(currentGateLengthCount);
            SetGateSource(config.GateConfig);
            EnableGate(config.GateConfig, abortHandler);
        }

        // Wait for specified interrupt bit to occur
        private bool VerifyInterruptBit(uint whichBit, AbortHandler abortHandler)
        {
            // With a driver session, it issues an asynchronous interrupt-signal control request
            // for the given bit and waits on it together with the abort event. Without a session
            // it returns true, so simulated hardware never blocks.
            if (m_GateSession != null)
            {
                // Setup wait status
                uint ioStatus = 0;
                bool abortWatch = false;
                var handleList = new List<WaitHandle>();
                IOResult ioResult = null;

                try
                {
                    // Add abort handle to wait list
                    if (abortHandler != null)
                    {
                        // getAbortEvent also reports, through abortWatch, whether an abort is
                        // already pending; in that case the method returns false without issuing
                        // the request, and the finally block still releases the event.
                        handleList.Add(abortHandler.getAbortEvent(ref abortWatch));
                    }

                    // Do nothing if abort is requested
                    if (abortWatch)
                    {
                        return false;
                    }

                    // Perform interrupt read operation
                    uint interruptValue = whichBit;
                    ioResult = m_GateSession.BeginControl(
                        NativeDefinitions.DeviceDriverControlCodes.Agilent_Pci_Ioctrl_Interrupt_Signal,
                        new SafePinnedObject(interruptValue, 0, 0),
                        new SafePinnedObject(ioStatus, 0, 0), null);
                    if (ioResult.IOPending)
                    {
                        // A wait result of 0 counts as success; 1 and any other value cancel the
                        // pending request and return false.
                        int waitResult = m_GateSession.EndIO(ioResult, handleList, NativeDefinitions.Win32ApiConstants.Infinite);
                        switch (waitResult)
                        {
                            case 0: break;
                            case 1:
                                bool result = m_GateSession.CancelIO();
                                if (!result)
                                {
                                    int lastError = m_GateSession.GetLastError();   // Useful for debugging
                                }
                                return false;
                            default:
                                m_GateSession.CancelIO();
                                return false;
                        }
                    }
                    else if (ioResult.CompletedSynchronously)
                    {
                        // Success
                    }
                    else
                    {
                        // A request that is neither pending nor completed synchronously counts as
                        // failure.
                        return false;
                    }
                }
                finally
                {
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }

            // Gracefully handle the case that this hardware is simulated
            return true;
        }

        /// <summary>
        /// Qualification on selects qualify-mux source 4 and enables it; off only clears the enable
        /// and leaves the mux as last set.
        /// </summary>
        private void SetupGateQualification(bool qualify)
        {
            if (qualify == true)
            {
                // setup gated vbw
                ml_GateQualifyMux.Set(4);
                ml_GateEnableQualified.Set(1);
            }
            else
            {
                // Setup ungated vbw
                ml_GateEnableQualified.Set(0);
            }
        }

        /// <summary>
        /// Turns off sweep gating, the trigger mux and the VBW gates, and zeroes m_GateMode, so
        /// EnableGate skips arming and VerifyGateEnd returns at once. Holdoff, recovery and IQ
        /// gating are not touched.
        /// </summary>
        private void DisableGate()
        {
            ml_SweepGateSweep.Set(0);
            ml_GateTrigMux.Set((UInt32)GateConsts.Disabled);
            ml_bvwCtl_vbwGateEn0.Set(0);
            ml_bvwCtl_vbwGateEn1.Set(0);
            ml_bvwCtl_vbwGateEn0_2.Set(0);
            ml_bvwCtl_vbwGateEn1_2.Set(0);
            m_GateMode = 0;
        }

        /// <summary>
        /// Writes the gate delay and the glitch masks staged by SetGateSource, then releases CPU
        /// stop as its last step.
        /// </summary>
        private void FinishGateSetup(SacqGateConfig gate)
        {
            // Setup gate delay
            UInt32 delay = (UInt32)Math.Ceiling(gate.GateDelay * ToronadoDigitalIf.SampleClockRate);
            // The delay is forced even: 21.4 counts rounds up to 22 and stays, 21 becomes 22, and
            // UInt32.MaxValue, being odd, steps down to 4294967294 rather than overflowing.
            if (delay % 2 != 0) // make sure that the delay is an even number
            {
                if (delay < UInt32.MaxValue)
                {
                    delay++;
                }
                else
                {
                    delay--;
                }
            }

            ml_GateDelay.Set(delay);

            // Activate glitch filter masks if they are non-zero
            if (m_GateMaskHi > 0)
            {
                // A mask value is written only when it is nonzero; a zero mask just clears its
                // enable and leaves the previous value in the register.
                ml_GateMaskHi.Set(m_GateMaskHi);
                ml_GateMaskHiEnable.Set(1);
            }
            else
            {
                ml_GateMaskHiEnable.Set(0);
            }

            if (m_GateMaskLo > 0)
            {
                ml_GateMaskLo.Set(m_GateMaskLo);
                ml_GateMaskLoEnable.Set(1);
            }
            else
            {
                ml_GateMaskLoEnable.Set(0);
            }

            ml_GateCpuStop.Set(0);
        }

        /// <summary>
        /// Writes the gate trigger invert latch: 1 when invert is true, 0 otherwise.
        /// </summary>
        private void SetTriggerPolarity(bool invert)
        {
            if (invert)
            {
                ml_GateTrigInvert.Set(1);
            }
            else
            {
                ml_GateTrigInvert.Set(0);
            }
        }

        /// <summary>
        /// If the T2 trigger already holds the wideband burst trigger, this object adopts its line
        /// and flag. Otherwise it sets the burst level, requests a shared card-cage line under its
        /// own Name and routes the IF mux output to the matching card-cage pin. Nothing happens
        /// when the burst trigger or IF mux object is missing.
        /// </summary>
        private void SetupWBBurstTrigger(SacqGateConfig gate)
        {
            if (m_WBBurstTrigger != null && m_IFMuxSignalRoute != null)
            {
                T2Trigger t2Trigger = m_ToronadoTrigger as T2Trigger;
                if (t2Trigger == null || (t2Trigger != null && !t2Trigger.IsWBBurstTrig))
                {
                    m_WBBurstTrigger.RelBctTriggerEnable = false;
                    m_WBBurstTrigger.SetRFBurstTriggerLevel(gate.GateLevel);
                    m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                    switch (m_WBBurstTrigLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.SCCT_1:
                            m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.CARDCAGE_PIN1_OUT;
                            m_IsWBBurstTrig = true;
                            break;
                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.SCCT_2:
                            m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.CARDCAGE_PIN5_OUT;
                            m_IsWBBurstTrig = true;
                            break;
                        case SharedCardCageTrigger.UNKNOWN:
                        case SharedCardCageTrigger.SCCT_NONE:
                        default:
                            // No line available: the route is disabled, the DAC is reset, and this
                            // object does not count itself as holding a line.
                            m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.DISABLED;
                            m_IsWBBurstTrig = false;
                            m_WBBurstTrigger.ResetRFBurstTriggerDac();
                            break;
                    }
                }
                else
                {
                    m_IsWBBurstTrig = t2Trigger.IsWBBurstTrig;
                    m_WBBurstTrigLine = t2Trigger.WBBurstTrigLine;
                }
            }
        }

        /// <summary>
        /// Releases the line only if this object requested it itself; when the T2 trigger holds it,
        /// only the local flag is cleared.
        /// </summary>
        private void ClearWBBurstTrigger()
        {
            if (m_IsWBBurstTrig && m_WBBurstTrigger != null)
            {
                T2Trigger t2Trigger = m_ToronadoTrigger as T2Trigger;
                if (t2Trigger == null || (t2Trigger != null && !t2Trigger.IsWBBurstTrig))
                {
                    m_WBBurstTrigger.ResetRFBurstTriggerDac();
                    m_WBBurstTrigger.RelBctTriggerEnable = false;
                    m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.DISABLED;
                    m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(this.Name, m_WBBurstTrigLine);
                }
                m_IsWBBurstTrig = false;
            }
        }

        /// <summary>
        /// Register codes used by the methods above. Some values coincide: FreeRun and AlwaysArmed
        /// are both 5, and LineTrigGlitchCount and IntGateStop are both 8. IntGateStop serves both
        /// as an arm mux code and as the interrupt bit VerifyGateEnd waits for.
        /// </summary>
        private class GateConsts
        {
            // Return codes
            public const uint Disarmed = 0;				// Configured for no gate
            /// <summary>
            /// These codes are the values of m_GateMode; VerifyGateEnd treats Disarmed as having no
            /// gate to wait for.
            /// </summary>
            public const uint EdgeTrigger = 1;			// Configured for edge trigger arming
            public const uint StateTrigger = 2;			// Configured for state trigger arming
            public const uint DelayedTrigger = 3;		// Configured for delayed arming restart on glitch

            // preVbwTrigMode codes
            public const uint AdcToMag = 0;				// Use ADC data as magnitude trigger data
            public const uint LogMagToMag_PhaseToAux = 1;	// Use log to mag, phase to aux trigger data
            public const uint LogMagToMag_FreqToAux = 2;	// Use log to mag, freq to aux trigger data
            public const uint LogMagToMag_VideoToAux = 3;	// Use log to mag, video to aux trigger data

            // gateMode and gateSource codes
            public const uint MagTrig = 0;				// Use the mag trig for a gate source
            public const uint AuxTrig = 1;				// Use the aux trig for a gate source
            public const uint FrameTrig = 2;			// Use the frame trig for a gate source
            public const uint ExtTrig = 3;				// Use the external trig for a gate source
            public const uint ASG = 4;					// Use the ASG free run trigger as a gate source
            public const uint FreeRun = 5;				// Use this setting to avoid gating the filter routing
            public const uint AlwaysArmed = 5;
            public const uint TVTrigger = 6;
            public const uint Disabled = 15;			// Use the arming logic not enabled
            // gateMux codes
            public const uint ExtGateTrigger = 0;		// Use external gate trigger
            public const uint ExtGateArm = 1;			// Use external -RFBurstTrig EMC_B: Sweep Trigger
            public const uint ExtSweepTrigger = 2;		// Use external trigger 2
            public const uint ExtSweepArm = 3;			// Use external arm
            public const uint SweepOn = 4;				// Use sweep on trigger

            // Miscelaneous Gate Constants
            public const uint LineTrigGlitchCount = 8;	// Use this number clocks for post line trigger glitch suppression count
            public const uint IntGateStop = 8;			// Use this to terminate the gate with the internal gate length logic

            // Minimum rev of DIF support for GateSync
            public const uint GateSyncToronadoRev = 0x3502;
            /// <summary>
            /// These revisions are quoted in the Init exception messages, formatted as hexadecimal.
            /// </summary>
            public const uint GateArmCpuToronadoRev = 0x350A;

            // Range Constants
            public const uint MaxGateLength = 0xffffff;	// 24 bits = 16777215
            /// <summary>
            /// Clamp limits: SetupGate applies MaxGateHoldoff and MaxGateRecovery to the computed
            /// counts, so neither exceeds 16777215.
            /// </summary>
            public const uint MaxGateHoldoff = 0xFFFFFF;	// 24 bits = 0xFFFFFF
            public const uint MaxGateDelay = 0xffffffff;	// 32 bits =                4294967295
            public const uint MaxGateRecovery = 0xffffff;	// 24 bits = 0xFFFFFF
        }
    }
    #endregion
}
