/*
 * Controls an RF preselector input board through managed latches. It switches the preamp and
 * noise-source relays, tunes a DDS with a 32-bit word, sets the overload threshold DACs and reads
 * an interrupt status register. Bind must attach the latches to the hardware manager before Init
 * or any setter writes them. Setters skip unchanged values unless m_sync is raised, and Init
 * raises it to force every write. Overload handling is a poll in two steps:
 * QueryRFPreselOverloadStatus gathers status bits into pending flags, then
 * ReportRFPreselOverloadStatus turns flag changes into status-reporter calls and clears both the
 * hardware register and the flags.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class RFPreselInputControl : LogicalMeasHW
    {
        #region ManagedLatches
        /// <summary>
        /// Both preamp latches are always driven to the same value by RFPreselPreampState.
        /// </summary>
        public ManagedLatch CondPreampLatch;
        public ManagedLatch RadPreampLatch;
        public ManagedLatch NoiseSourceLatch;

        /// <summary>
        /// These DDS latches are written only through DDSPowerOn, ResetDDS, ConfigureDDS and
        /// DDSFrequency; the reset and IO-update latches are pulsed 1 then 0.
        /// </summary>
        public ManagedLatch DDSPowerUpLatch;
        public ManagedLatch DDSResetLatch;
        public ManagedLatch DDSControlFunction1;
        public ManagedLatch DDSControlFunction2;
        public ManagedLatch DDSFrequencyTuning;
        public ManagedLatch DDSIOUpdate;

        public ManagedLatch InterruptsStatusLatch;
        public ManagedLatch SRQ_StatusLatch;
        public ManagedLatch InterruptsEnableLatch;
        public ManagedLatch SRQ_EnableLatch;
        public ManagedLatch InterruptsClearLatch;
        public ManagedLatch Reset_OVLD_Conducted;
        public ManagedLatch Reset_OVLD_Radiated;
        /// <summary>
        /// The two threshold DAC latches are optional: Bind, the getters and the setters all skip
        /// them when null.
        /// </summary>
        public ManagedLatch ConductedOverloadDacLatch;
        public ManagedLatch RadiatedOverloadDacLatch;
        #endregion ManagedLatches

        #region Instance Members
        /// <summary>
        /// Cached hardware state; the property getters return these without reading the hardware,
        /// except the threshold getters when their latch exists.
        /// </summary>
        protected bool m_rfpreselPreampState;
        protected bool m_rfpreselNoiseSourceState;
        protected bool m_DDSPowerOn;
        protected double m_DDSFrequency;
        protected int m_CondOvdDac;
        protected int m_RadOvdDac;

        /// <summary>
        /// Pending flags, three entries each: index 0 is overload (conducted or radiated), 1 is
        /// bypass switch error, 2 is RF2 switch error. The previous array holds the state last
        /// reported, so a report fires only on a change.
        /// </summary>
        protected bool[] m_InterruptErrorRegister;
        protected bool[] m_PreviousInterruptErrorRegister;
        #endregion Instance members

        #region Exposed Register Bits
        #region reg 0xC0: Interrupt Status Register (0=No Interrupt, 1=Interrupt)
        /// <summary>
        /// Bit masks applied to the value read from InterruptStatusRegister; the conducted and
        /// radiated bits both map to the single overload flag at index 0.
        /// </summary>
        public enum OverloadStatusBitsRegister  
        {
            ConductedOverloadINT =  1,
            RadiatedOverloadINT  =  2, 
            BypassSWErrorINT     =  4,
            RF2SWErrorINT        =  8
        }
        #endregion reg 0xC0
        #endregion Exposed Register Bits

        #region State bits and members

        /// <summary>
        /// Rewritten on every query from the latest register read, unlike pending flag 0, which
        /// stays set until the next report.
        /// </summary>
        protected bool m_rfpreselectorOverloaded;
        
        #endregion State bits and members

        #region Constructors
        /// <summary>
        /// The arrays are allocated here so that Query and Report work before Init; Init allocates
        /// them again, dropping any pending or previously reported state.
        /// </summary>
        public RFPreselInputControl() : base()
        {
            m_DDSFrequency = 0.0;
            bh = StatusReporter.Instance;
            m_InterruptErrorRegister = new bool[3];
            m_PreviousInterruptErrorRegister = new bool[3];
        }
        #endregion Constructors

        #region Exposed property access functions
        /// <summary>
        /// When the latch exists, the getter reads the hardware and refreshes the cache; otherwise
        /// it returns the cached value. The setter writes only a changed value. With no latch it
        /// does nothing, not even update the cache.
        /// </summary>
        public virtual int RadiatedOverloadThreshold
        {
            get
            {
                if (RadiatedOverloadDacLatch != null)
                {
                    int RadOvdDac = 0;
                    RadiatedOverloadDacLatch.Get(ref RadOvdDac);
                    m_RadOvdDac = (int)RadOvdDac;
                }

                return (int)m_RadOvdDac;
            }
            set
            {
                if (m_RadOvdDac != value)
                {
                    if (RadiatedOverloadDacLatch != null)
                    {
                        // Status bits latched under the old threshold are cleared before the new
                        // threshold is written.
                        InterruptStatusClear();
                        RadiatedOverloadDacLatch.Set(value);
                        m_RadOvdDac = (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors RadiatedOverloadThreshold for the conducted path, with the same read-back,
        /// change check and status clear.
        /// </summary>
        public virtual int ConductedOverloadThreshold
        {
            get
            {
                if (ConductedOverloadDacLatch != null)
                {
                    int CondOvdDac = 0;
                    ConductedOverloadDacLatch.Get(ref CondOvdDac);
                    m_CondOvdDac = (int)CondOvdDac;
                }

                return (int)m_CondOvdDac;
            }
            set
            {
                if (m_CondOvdDac != value)
                {
                    if (ConductedOverloadDacLatch != null)
                    {
                        InterruptStatusClear();
                        ConductedOverloadDacLatch.Set(value);
                        m_CondOvdDac = (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// Writes 1 or 0 to both preamp latches, then waits 20 ms on every write, including forced
        /// writes during Init.
        /// </summary>
        public bool RFPreselPreampState
        {
            get
            {
                return m_rfpreselPreampState;
            }
            set
            {
                if (m_rfpreselPreampState != value || m_sync)
                {
                    m_rfpreselPreampState = value;

                    if (m_rfpreselPreampState)
                    {
                        CondPreampLatch.Set(1);
                        RadPreampLatch.Set(1);
                    }
                    else
                    {
                        CondPreampLatch.Set(0);
                        RadPreampLatch.Set(0);
                    }

                    // allow time to settle.
                    SystemTimer.Tarry(0.020); //20ms
                }
            }
        }

        /// <summary>
        /// Same pattern as the preamp but with a single latch and no settling delay.
        /// </summary>
        public bool RFPreselNoiseSourceState
        {
            get
            {
                return m_rfpreselNoiseSourceState;
            }
            set
            {
                if (m_rfpreselNoiseSourceState != value || m_sync)
                {
                    m_rfpreselNoiseSourceState = value;

                    if (m_rfpreselNoiseSourceState)
                    {
                        NoiseSourceLatch.Set(1);
                    }
                    else
                    {
                        NoiseSourceLatch.Set(0);
                    }
                }
            }
        }

        /// <summary>
        /// Power-on order: raise the power latch, wait 300 ms, then reset and configure the DDS,
        /// because its registers must be set up again after power is applied. Power-off lowers the
        /// latch and waits 300 ms.
        /// </summary>
        public bool DDSPowerOn
        {
            get
            {
                return m_DDSPowerOn;
            }
            set
            {
                if (m_DDSPowerOn != value || m_sync)
                {
                    m_DDSPowerOn = value;

                    if (m_DDSPowerOn)
                    {
                        DDSPowerUpLatch.Set(1);
                        SystemTimer.Tarry(0.3);
                        ResetDDS();
                        ConfigureDDS();
                    }
                    else
                    {
                        DDSPowerUpLatch.Set(0);
                        // allow time to spin down
                        SystemTimer.Tarry(0.3);
                    }
                }
            }
        }

        /// <summary>
        /// The setter has no change check, so it writes the tuning latch and waits 10 ms on every
        /// assignment. The value is first clamped to 0..60000000, and m_DDSFrequency stores the
        /// clamped value, not the quantized one.
        /// </summary>
        public double DDSFrequency
        {
            get
            {
                return m_DDSFrequency;
            }
            set
            {
                double targetFreq = value;
                if (targetFreq > 60000000)
                    targetFreq = 60000000;
                else if (targetFreq < 0)
                    targetFreq = 0;

                // The tuning word is the fraction targetFreq / 200000000 scaled by 2^32 and
                // truncated. For example, 10000000 gives 0.05 × 4294967296 = 214748364.8, so
                // 214748364. The 60000000 ceiling gives 1288490188, which still fits in an int.
                int ddsTuneHex = (int)(targetFreq / 200000000 * Math.Pow(2, 32));
                DDSFrequencyTuning.Set(ddsTuneHex);
                m_DDSFrequency = targetFreq;
                SystemTimer.Tarry(0.01);
            }
        }

        public bool RFPreselectorOverloaded
        {
            get
            {
                return m_rfpreselectorOverloaded;
            }
            set
            {
                m_rfpreselectorOverloaded = value;
            }
        }

        /// <summary>
        /// Returns 0 when the latch is missing or unbound, so a query then sees no faults.
        /// </summary>
        public uint InterruptStatusRegister
        {
            get
            {
                uint intstatus = 0;
                // 0xC0: Interrupt status register.
                if (InterruptsStatusLatch != null && InterruptsStatusLatch.Bound == true)
                {
                    InterruptsStatusLatch.Get(ref intstatus);
                }
                return intstatus;
            }
        }
        #endregion Exposed property access functions

        #region public functions
        #region Bind function
        /// <summary>
        /// Every latch except the two threshold DACs is bound without a null check, so any of those
        /// fields left null throws here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            CondPreampLatch.Bind(hwMgr);
            RadPreampLatch.Bind(hwMgr);

            Reset_OVLD_Conducted.Bind(hwMgr);
            Reset_OVLD_Radiated.Bind(hwMgr);

            // read the status of the overload
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);

            // enable interrupt status register;
            InterruptsEnableLatch.Bind(hwMgr);
            // set so that SRQ goes active when reg0xC0 
            // bits 0, 1 are set in reg0xC0
            SRQ_EnableLatch.Bind(hwMgr);

            // clear the interrupt status register.
            InterruptsClearLatch.Bind(hwMgr);

            NoiseSourceLatch.Bind(hwMgr);

            #region Bind DDS hardware
            DDSPowerUpLatch.Bind(hwMgr);
            DDSResetLatch.Bind(hwMgr);
            DDSControlFunction1.Bind(hwMgr);
            DDSControlFunction2.Bind(hwMgr);
            DDSFrequencyTuning.Bind(hwMgr);
            DDSIOUpdate.Bind(hwMgr);
            #endregion Bind DDS hardware

            if (ConductedOverloadDacLatch != null)
            {
                ConductedOverloadDacLatch.Bind(hwMgr);
            }

            if (RadiatedOverloadDacLatch != null)
            {
                RadiatedOverloadDacLatch.Bind(hwMgr);
            }
        }
        #endregion Bind function

        #region initialization function
        /// <summary>
        /// Runs with m_sync true so every setter writes the hardware even if the cache already
        /// matches. It leaves the preamp off, runs the DDS power-on reset and configuration before
        /// powering it down, and disables interrupts. It always ends with m_sync false.
        /// </summary>
        public override void Init()
        {
            m_InterruptErrorRegister = new bool[3];
            m_PreviousInterruptErrorRegister = new bool[3];

            m_sync = true;

            // Initialize: Turn preselector preamp off.
            RFPreselPreampState = false;

            // Set Initial DDS Power On/Off State:
            DDSPowerOn = true;
            // Powering on first runs ResetDDS and ConfigureDDS; this line then leaves the chip
            // powered down.
            DDSPowerOn = false;

            DisableInterrupts();

            m_sync = false;
        }
        #endregion initialization function

        #region Exposed Register Implementations

        #region reg InterruptsEnableLatch (0xB1)
        /// <summary>
        /// Writes 0 to the enable register; this is silently skipped when the latch is missing or
        /// unbound.
        /// </summary>
        public void DisableInterrupts()
        {
            // disable interrupt
            if (InterruptsEnableLatch != null && InterruptsEnableLatch.Bound == true)
                InterruptsEnableLatch.Set((uint)0);
        }
        #endregion (0xB1)

        #region reg DDSPowerUpLatch (0x40)
        /// <summary>
        /// Pulses the reset line high then low, then waits 10 ms before further DDS writes.
        /// </summary>
        public void ResetDDS()
        {
            DDSResetLatch.Set(1);
            DDSResetLatch.Set(0);
            SystemTimer.Tarry(0.01);
        }

        /// <summary>
        /// Both control words are written first, and the IO-update pulse follows them, with a 10 ms
        /// wait after each stage.
        /// </summary>
        public void ConfigureDDS()
        {
            // reg 0000 ControlFunction1 = 0x202
            DDSControlFunction1.Set((int)514);
            // reg 0100 ControlFunction2 = Bin(10100000)
            DDSControlFunction2.Set((int)160);
            SystemTimer.Tarry(0.01);

            // 1201 IO Update
            DDSIOUpdate.Set(1);
            DDSIOUpdate.Set(0);
            SystemTimer.Tarry(0.01);
        }
        #endregion reg (0x40)

        #region reg InterruptsClearLatch & OverloadReset (0xB0)
        public void ResetHardwareOverload()
        {
            if (Reset_OVLD_Conducted != null
                && Reset_OVLD_Conducted.Bound == true)
            {
                Reset_OVLD_Conducted.Set(1);
                Reset_OVLD_Conducted.Set(0);
            }

            if (Reset_OVLD_Radiated != null
                && Reset_OVLD_Radiated.Bound == true)
            {
                Reset_OVLD_Radiated.Set(1);
                Reset_OVLD_Radiated.Set(0);
            }
        }
        /// <summary>
        /// Writes 0xFF to the clear register, but only when it is bound.
        /// </summary>
        public void InterruptStatusClear()
        {
            //clear the interrupt status register:
            if (InterruptsClearLatch != null && InterruptsClearLatch.Bound == true)
                InterruptsClearLatch.Set(0xFF);
        }
        /// <summary>
        /// Edge-triggered: a Set call is made once when a flag goes from false to true, and a Clear
        /// call once when it goes back, with no call while the state holds. For example, a query
        /// sets flag 0, this calls SetRFPreselOverload; if the next query finds no overload bit,
        /// this calls ClearRFPreselOverload.
        /// </summary>
        public void ReportRFPreselOverloadStatus()
        {
            if (m_InterruptErrorRegister[0])
            {
                if (m_PreviousInterruptErrorRegister[0] == false)
                {
                    bh.SetRFPreselOverload();
                    m_PreviousInterruptErrorRegister[0] = true;
                }
            }
            else
            {
                if (m_PreviousInterruptErrorRegister[0])
                {
                    bh.ClearRFPreselOverload();
                    m_PreviousInterruptErrorRegister[0] = false;
                }
            }

            if (m_InterruptErrorRegister[1])
            {
                if (m_PreviousInterruptErrorRegister[1] == false)
                {
                    bh.SetRFPreselBypassSwitchError();
                    m_PreviousInterruptErrorRegister[1] = true;
                }
            }
            else
            {
                if (m_PreviousInterruptErrorRegister[1])
                {
                    bh.ClearRFPreselBypassSwitchError();
                    m_PreviousInterruptErrorRegister[1] = false;
                }
            }


            if (m_InterruptErrorRegister[2])
            {
                if (m_PreviousInterruptErrorRegister[2] == false)
                {
                    bh.SetRFPreselRF2SwitchError();
                    m_PreviousInterruptErrorRegister[2] = true;
                }
            }
            else
            {
                if (m_PreviousInterruptErrorRegister[2])
                {
                    bh.ClearRFPreselRF2SwitchError();
                    m_PreviousInterruptErrorRegister[2]= false;
                }
            }

            // Clearing the hardware status and the pending flags after reporting means a fault is
            // reported again only if the next query finds its bit set anew.
            InterruptStatusClear();

            
            for (int i = 0; i < 3; i++)
            {
                m_InterruptErrorRegister[i] = false;
            }
        }

        /// <summary>
        /// Only sets pending flags, never clears them, so several queries before one report
        /// accumulate faults. For example, a status of 0x5 sets flags 0 and 1.
        /// </summary>
        public void QueryRFPreselOverloadStatus()
        {
            uint reg_OverloadStatus;
            reg_OverloadStatus = InterruptStatusRegister;

            if (((reg_OverloadStatus & (uint)OverloadStatusBitsRegister.ConductedOverloadINT) != 0)|| ((reg_OverloadStatus & (uint)OverloadStatusBitsRegister.RadiatedOverloadINT) != 0))
            {
                m_InterruptErrorRegister[0] = true;
                RFPreselectorOverloaded = true;
            }
            else
            {
                RFPreselectorOverloaded = false;
            }
            if ((reg_OverloadStatus & (uint)OverloadStatusBitsRegister.BypassSWErrorINT) != 0)
            {
                m_InterruptErrorRegister[1] = true;
            }
            if ((reg_OverloadStatus & (uint)OverloadStatusBitsRegister.RF2SWErrorINT) != 0)
            {
                m_InterruptErrorRegister[2] = true;
            }


        }
        #endregion reg (0x40)
        #endregion Exposed Register Implementations

        #endregion public functions
    }
    /// <summary>
    /// Variant that drives the overload thresholds through Dac12Bit objects looked up by name
    /// instead of through the DAC latches.
    /// </summary>
    public class RFPreselInputControlRev1 : RFPreselInputControl
    {
        /// <summary>
        /// Assigned in Bind with "as", so each is null when the named hardware is absent or is not
        /// a Dac12Bit; the threshold setters then do nothing.
        /// </summary>
        private Dac12Bit m_conductedOverloadDacLatch;
        private Dac12Bit m_radiatedOverloadDacLatch;

        #region Constructors
        public RFPreselInputControlRev1()
        {
        }
        #endregion Constructors

        #region Exposed property access functions
        /// <summary>
        /// The getter returns only the cache, with no hardware read. The setter has no change
        /// check, so it clears the interrupt status and writes the DAC on every assignment when the
        /// DAC exists.
        /// </summary>
        public override int RadiatedOverloadThreshold
        {
            get
            {
                return (int)m_RadOvdDac;
            }
            set
            {
                if (m_radiatedOverloadDacLatch != null)
                {
                    InterruptStatusClear();
                    m_radiatedOverloadDacLatch.CurrentDacValue = value;
                    m_RadOvdDac = (int)value;
                }
            }
        }

        public override int ConductedOverloadThreshold
        {
            get
            {
                return (int)m_CondOvdDac;
            }
            set
            {
                if (m_conductedOverloadDacLatch != null)
                {
                    InterruptStatusClear();
                    m_conductedOverloadDacLatch.CurrentDacValue = value;
                    m_CondOvdDac = (int)value;
                }
            }
        }
        #endregion Exposed property access functions

        #region public functions
        #region Bind function
        /// <summary>
        /// The base binding runs first, so the base latches are bound before the DAC lookups.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_conductedOverloadDacLatch = hwMgr.GetHardware("ConductedOverloadDacLatch") as Dac12Bit;
            m_radiatedOverloadDacLatch = hwMgr.GetHardware("RadiatedOverloadDacLatch") as Dac12Bit;
        }
        #endregion Bind function

        #region initialization function
        /// <summary>
        /// Same sequence as the base Init except that the preamp state is not written.
        /// </summary>
        public override void Init()
        {
            m_InterruptErrorRegister = new bool[3];
            m_PreviousInterruptErrorRegister = new bool[3];

            m_sync = true;

            // Set Initial DDS Power On/Off State:
            // DDS chip needs to be re-initialized if there is power cycle.
            // Power it on to initialize ,and then turn off to save power.
            DDSPowerOn = true;
            DDSPowerOn = false;

            DisableInterrupts();

            m_sync = false;
        }
        #endregion initialization function

        #endregion default HW controller.
    }
}
