/*
 * Drives a clock distribution part through ManagedLatch registers. Bind binds the latches and
 * looks up the 100 MHz reference and the FEC diagnostics. PreInit enables the distribution
 * reference while holding the 10 MHz card-cage outputs off, and Init turns those outputs back on
 * and starts the diagnostics. Initialize turns on the 100 MHz reference, polls its lock latch,
 * sets the 10 MHz shape and the soft reset, and records the outcome in Initialized rather than
 * throwing. Most latch writes are guarded by null and Bound checks, and register changes are
 * committed by pulsing the update latch 1 then 0.
 */
using System;
using Agilent.Physics.Hardware;
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.Physics.Timing;
using HADS;

namespace HADS 
{
    public class T2ClockDistribution : LogicalMeasHW
    {

        public ManagedLatch TenMHzShapeLatch;
        public ManagedLatch Ref100Locked;
        public ManagedLatch Ref10Locked;
        public ManagedLatch SoftReset;

        public ManagedLatch ClocksDistributionRefPowerDown;
        public ManagedLatch ClocksRegisterUpdateLatch;
        public ManagedLatch ClocksDistribution10MHzCardCage;
        public ManagedLatch ClockDistributionPhaseStrobe;
        public ManagedLatch ClockDistribution10MHzOutPhaseOffset;
        public ManagedLatch TenMHzCardCageDistribution;
        public ManagedLatch TenMHzOutputDelayFineAdj;
        public ManagedLatch Output5RampCurrent;

        public ManagedLatch Output5RampCapacitor;
        public ManagedLatch Output5FineDelayAdjustEnable;

        private SignalConnection m_Ref100MHzClock;
        private SAFecDiagnosticsRev3 m_SAFecDiagnosticsRev3;
        private bool m_Initialized;

        public T2ClockDistribution()
        {
            // Hardware is uninitialized to reset
            m_Initialized = false;
        }

        public bool Initialized
        {
            get { return m_Initialized; }
        }

        /// <summary>
        /// The sense is inverted: true writes 0 and false writes 1. The update latch is pulsed
        /// either way, even when the distribution latch is unbound.
        /// </summary>
        private bool Enable10MHzCardCageDistribution
        {
            set
            {
                if (value)
                {
                    if ((TenMHzCardCageDistribution != null) && TenMHzCardCageDistribution.Bound)
                        TenMHzCardCageDistribution.Set(0);
                }
                else
                {
                    if ((TenMHzCardCageDistribution != null) && TenMHzCardCageDistribution.Bound)
                        TenMHzCardCageDistribution.Set(1);
                }
                if ((ClocksRegisterUpdateLatch != null) && ClocksRegisterUpdateLatch.Bound)
                {
                    ClocksRegisterUpdateLatch.Set(1);
                    ClocksRegisterUpdateLatch.Set(0);
                }
            }
        }

        /// <summary>
        /// true writes 0 to the power-down latch and false writes 1, followed by an update-latch
        /// pulse.
        /// </summary>
        private bool EnableClockDistribution
        {
            set
            {
                if (value)
                {
                    if ((ClocksDistributionRefPowerDown != null) && ClocksDistributionRefPowerDown.Bound)
                        ClocksDistributionRefPowerDown.Set(0);
                }
                else
                {
                    if ((ClocksDistributionRefPowerDown != null) && ClocksDistributionRefPowerDown.Bound)
                        ClocksDistributionRefPowerDown.Set(1);
                }
                if ((ClocksRegisterUpdateLatch != null) && ClocksRegisterUpdateLatch.Bound)
                {
                    ClocksRegisterUpdateLatch.Set(1);
                    ClocksRegisterUpdateLatch.Set(0);
                }
            }
        }

        /// <summary>
        /// These latches are bound without a null check. Ref100Locked is bound only if present, and
        /// any exception from its Bind is discarded, so it can stay unbound and Initialize then
        /// skips the lock poll.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            // needs to be initialized after these sort of things
            this.ClocksDistributionRefPowerDown.Bind(hardwareManager);
            this.ClocksRegisterUpdateLatch.Bind(hardwareManager);
            this.ClocksDistribution10MHzCardCage.Bind(hardwareManager);
            this.ClockDistributionPhaseStrobe.Bind(hardwareManager);
            this.ClockDistribution10MHzOutPhaseOffset.Bind(hardwareManager);
            this.TenMHzShapeLatch.Bind(hardwareManager);
            this.SoftReset.Bind(hardwareManager);
            this.TenMHzCardCageDistribution.Bind(hardwareManager);
            this.TenMHzOutputDelayFineAdj.Bind(hardwareManager);
            this.Output5RampCurrent.Bind(hardwareManager);
            this.Output5RampCapacitor.Bind(hardwareManager);
            this.Output5FineDelayAdjustEnable.Bind(hardwareManager);

            try
            {
                if (this.Ref100Locked != null)
                    this.Ref100Locked.Bind(hardwareManager);
            }
            catch (Exception)
            {
            }

            // null when the name is missing or of another type; Initialize then skips enabling the
            // reference and polling its lock.
            m_Ref100MHzClock = hardwareManager.GetHardware("Ref100MHzSweptDIF") as SignalConnection;

            // the FEC diagnostics are used when the 100MHz sweeps
            m_SAFecDiagnosticsRev3 = hardwareManager.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsRev3;
        }

        /// <summary>
        /// Each setter pulses the update latch on its own, so the chip receives two separate
        /// updates in this order.
        /// </summary>
        public override void PreInit()
        {
            EnableClockDistribution = true;     // Enable clock distribution outputs
            Enable10MHzCardCageDistribution = false; // Disable 10MHz CardCage outputs 
        }

        /// <summary>
        /// The diagnostics are started only when the lookup in Bind found an object of that type.
        /// </summary>
        public override void Init()
        {
            Enable10MHzCardCageDistribution = true;  // Re-Enable 10MHz CardCage outputs 

            // turn on the FEC diagnostics (used while the 100MHz sweeps)
            if (m_SAFecDiagnosticsRev3 != null)
                 m_SAFecDiagnosticsRev3.Initialize();
        }

        /// <summary>
        /// Failure does not throw; it is reported only by a critical trace and by Initialized
        /// staying false, so callers must check that property.
        /// </summary>
        public void Initialize()
        {
            bool fAOK = true;
            Sync = true; // eliminate see-sawing clk writes between mainapp and runtime for race-free HW initialization
            m_Initialized = false; // sentinel

            //
            // KEY CONSTRAINT: 100MHz must be enabled only AFTER the 100MHz DCM is locked in the FPGA!!
            //

            // enable the 100MHz reference sig
            if (m_Ref100MHzClock != null)
            {
                m_Ref100MHzClock.SignalOn = true;
                SystemTimer.Tarry(.0001);

                // verify 100MHz reference lock

                if ((Ref100Locked != null) && Ref100Locked.Bound)
                {
                    int Ref100Lock = 0;
                    int cnt = 0;
                    // The post-increment test cnt++ <= 100 lets the body run up to 102 times, each
                    // after a 0.1 ms wait, so polling lasts roughly 10 ms at most.
                    do
                    {
                        SystemTimer.Tarry(.0001);
                        this.Ref100Locked.Get(ref Ref100Lock);

                        if (Ref100Lock != 0)
                            break;
                    }
                    while (cnt++ <= 100);

                    // Any nonzero reading counts as locked, so only a final reading of 0 marks
                    // failure.
                    if (0 == Ref100Lock)
                    {
                        fAOK = false;
                    }
                }
            }

            // The shape latch is set only when lock succeeded or was not checked, but the soft
            // reset below is set in every case.
            if (fAOK)
            {
                if ((TenMHzShapeLatch != null) && TenMHzShapeLatch.Bound)
                {
                    TenMHzShapeLatch.Set(1);
                }
            }
            SystemTimer.Tarry(.0001);
            if ((SoftReset != null) && SoftReset.Bound)
            {
                SoftReset.Set(1);
            }

            // fAOK stays true when the reference is null or its lock latch is unbound, so
            // Initialized then becomes true without any lock check.
            if (fAOK)
            {
                m_Initialized = true;
            }
            else
            {
              m_Initialized = false;
              PhysicsTrace.Trace(TraceEventType.Critical, "T2ClockDistribution.Initialize() - Clock distribution initialization failed");
            }
            Sync = false; // enable reading of HW settings
        }

        /// <summary>
        /// The 1-then-0 pulse is what makes the chip take the latch values written before it.
        /// Nothing happens if the update latch is null or unbound.
        /// </summary>
        public void StrobeClockDistributionChip()
        {
            if ((ClocksRegisterUpdateLatch != null) && ClocksRegisterUpdateLatch.Bound)
            {
                ClocksRegisterUpdateLatch.Set(1);
                ClocksRegisterUpdateLatch.Set(0);
            }
        }

        /// <summary>
        /// Same 1-then-0 pulse on the phase strobe latch, used for phase-offset changes.
        /// </summary>
        public void StrobeClockDistributionPhaseOffset()
        {
            if ((ClockDistributionPhaseStrobe != null) && ClockDistributionPhaseStrobe.Bound)
            {
                ClockDistributionPhaseStrobe.Set(1);
                ClockDistributionPhaseStrobe.Set(0);
            }
        }

        /// <summary>
        /// Writes 0 and then strobes the chip so the routing takes effect. If the latch is null or
        /// unbound, nothing is written and no strobe is sent.
        /// </summary>
        public void Route10MHzToCardCage()
        {
            if ((ClocksDistribution10MHzCardCage != null) && ClocksDistribution10MHzCardCage.Bound)
            {
                ClocksDistribution10MHzCardCage.Set(0);
                StrobeClockDistributionChip();
            }
        }
    }
}
