/*
 * Brings the board's IF subsystems to a chosen power state and reports whether full bring-up
 * finished. Bind looks up each collaborating hardware object by name and marks the hardware valid
 * only on real hardware with every object present and the run-state latch bound; both Initialize
 * overloads stop early without that flag. PreInit drops to medium power, and Init goes to high
 * power only when the frequency reference reports valid tuning curve coefficients. A failed step
 * logs a must-restart error and ends the sequence, and Initialized becomes true only at the end of
 * the high power path.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class Aif255Initialization : LogicalMeasHW
    {
        /// <summary>
        /// Bound with the looked-up hardware; a bound latch is one of the conditions Bind requires
        /// before it marks the hardware valid.
        /// </summary>
        public ManagedLatch ml_ConfigureRunStateChecks;

        private Aif255SignalRoute m_Aif255SignalRoute;
        private Aif255ClockDistribution m_Aif255ClockDistribution;
        private Aif255PSoCControl m_Aif255PSoCControl;
        private Aif255DataReceiver m_Aif255DataReceiver;
        private ManzanitaAdc m_ManzanitaAdc;
        private ManzanitaClockCompensator m_ManzanitaClockCompensator;
        private ManzanitaPowerupCompensator m_ManzanitaPowerupCompensator;
        private ManzanitaCoefficientsCompensator m_ManzanitaCoefficientsCompensator;
        private ManzanitaBackupStateCompensator m_ManzanitaBackupStateCompensator;
        private GenovaFrequencyReferencePerf m_FrequencyReference;
        private SecondLOPerf m_SecondLO;

        /// <summary>
        /// Set only by Bind and stays false under simulated hardware, so both Initialize overloads
        /// return before touching any collaborator.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// True only after GoToHighPowerState completes its last step; each Initialize call clears
        /// it first, and the medium and low power paths never set it.
        /// </summary>
        private bool m_Initialized;

        /////////////////////////////
        #region Properties
        /////////////////////////////

        public bool Initialized { get { return m_Initialized; } }

        #endregion


        //////////////////////////////////
        #region Public Methods
        //////////////////////////////////

        public Aif255Initialization()
        {
            m_ValidHardware = false;
            m_Initialized = false;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_ConfigureRunStateChecks.Bind(hwMgr);

            // Each lookup uses an as cast, so a missing name or an object of another type leaves
            // the field null rather than throwing; the validity check below catches both cases.
            m_Aif255SignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as Aif255SignalRoute;
            m_Aif255ClockDistribution = hwMgr.GetHardware("Aif255ClockDistribution") as Aif255ClockDistribution;
            m_Aif255PSoCControl = hwMgr.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            m_ManzanitaAdc = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_ManzanitaClockCompensator = hwMgr.GetHardware("ManzanitaClockCompensator") as ManzanitaClockCompensator;
            m_ManzanitaPowerupCompensator = hwMgr.GetHardware("ManzanitaPowerupCompensator") as ManzanitaPowerupCompensator;
            m_ManzanitaCoefficientsCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
            m_ManzanitaBackupStateCompensator = hwMgr.GetHardware("ManzanitaBackupStateCompensator") as ManzanitaBackupStateCompensator;
            m_FrequencyReference = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLOPerf;

            // Every condition must hold; if any one fails, m_ValidHardware stays false and a later
            // Initialize reports missing hardware instead of driving partial hardware.
            if (!SimulatedHardware
                && m_Aif255SignalRoute != null
                && m_Aif255ClockDistribution != null
                && m_Aif255PSoCControl != null
                && m_Aif255DataReceiver != null
                && m_ManzanitaAdc != null
                && m_ManzanitaClockCompensator != null
                && m_ManzanitaPowerupCompensator != null
                && m_ManzanitaCoefficientsCompensator != null
                && m_ManzanitaBackupStateCompensator != null
                && m_FrequencyReference != null
                && m_SecondLO != null
                && ml_ConfigureRunStateChecks != null
                && ml_ConfigureRunStateChecks.Bound)
            {
                m_ValidHardware = true;
            }
        }

        public override void Init()
        {
            Initialize();
        }

        /// <summary>
        /// Networks the PSoCs and disables the clock path without checking the valid-hardware flag,
        /// and leaves Initialized unchanged.
        /// </summary>
        public override void PreInit()
        {
            GoToMediumPowerState();
        }

        /// <summary>
        /// In simulation m_ValidHardware is never set, so this overload returns without logging
        /// anything and Initialized stays false.
        /// </summary>
        public void Initialize()
        {
            m_Initialized = false;

            if (false == m_ValidHardware)
            {
                if (false == SimulatedHardware)
                {
                    insertError(ReportEnumType.MustRestartAnalyzer,
                                "Aif255Initialization::Initialize() - Initialization failed. Required hardware does not exist");
                }
                return;
            }

            // Valid coefficients select high power clocked from the frequency reference; without
            // them the board only reaches medium power and Initialized stays false.
            if (m_FrequencyReference.TuningCurveCoefficientsValid)
            {
                GoToHighPowerState(Aif255ClockSources.FrequencyReference);
            }
            else
            {
                GoToMediumPowerState();
            }
        }

        /// <summary>
        /// Lets the caller pick both the state and the clock source, and unlike the parameterless
        /// overload it logs the missing-hardware error even under simulated hardware. The clock
        /// source matters only for high power, and a power state outside the three cases does
        /// nothing and leaves Initialized false.
        /// </summary>
        public void Initialize(Aif255PowerStates powerState,
                               Aif255ClockSources clockSource)
        {
            m_Initialized = false;

            if (false == m_ValidHardware)
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::Initialize() - Initialization failed. Required hardware does not exist");
                return;
            }

            switch (powerState)
            {
                case Aif255PowerStates.LowPower:
                    GoToLowPowerState();
                    break;

                case Aif255PowerStates.MediumPower:
                    GoToMediumPowerState();
                    break;

                case Aif255PowerStates.HighPower:
                    GoToHighPowerState(clockSource);
                    break;
            }
        }

        #endregion

        //////////////////////////////////
        #region Private Methods
        //////////////////////////////////

        private void GoToHighPowerState(Aif255ClockSources clockSource)
        {
            /////////////////////////////////////////////////////////////////
            // Start of power-up syncronization demand for PSoCs
            /////////////////////////////////////////////////////////////////
            // Note: PSoC run-state "ADC_Power_On" is required for tuning
            // curve coefficients to get to the DataReceiver
            /////////////////////////////////////////////////////////////////
            // Analog core requires all PSoCs to be networked correctly
            if (false == m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.FPGA_Networked))
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToHighPowerState() - PSoC run state machine failed to reach 'FPGA_Networked' run state");
                return;
            }

            // ISIM interface only supports sequential clock distribution then ADC initialization
            m_Aif255ClockDistribution.DisableClockPath();
            // The Initialized check that follows stops the sequence before the ADC is touched if
            // the clock path did not come up with the requested source.
            m_Aif255ClockDistribution.Initialize(clockSource);
            if (false == m_Aif255ClockDistribution.Initialized)
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToHighPowerState() - Clock path failed to initialize");
                return;
            }

            // The ADC is put into its safe state before the PSoCs are asked for ADC power, and it
            // is initialized only after they confirm the ADC_Power_On run state.
            m_ManzanitaAdc.SafeState();

            // Analog core requesting that all PSoCs can see analog power good
            if (false == m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.ADC_Power_On))
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToHighPowerState() - PSoC run state machine failed to reach 'ADC_Power_On' run state");
                return;
            }

            m_ManzanitaAdc.Initialize();
            if (false == m_ManzanitaAdc.Initialized)
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToHighPowerState() - Manzanita ADC failed to initialize");
                return;
            }

            // With alignments enabled, the power-up, clock and coefficient compensators
            // synchronize in that order; with them bypassed, no synchronization runs and the
            // backup state compensator is switched on instead.
            if (false == m_ManzanitaAdc.BypassAdcAlignments)
            {
                m_ManzanitaPowerupCompensator.Synchronize();
                m_ManzanitaClockCompensator.Synchronize();
                m_ManzanitaCoefficientsCompensator.Synchronize();
            }
            else
            {
                m_ManzanitaBackupStateCompensator.CompensationState = true;
            }

            /////////////////////////////////////////////////////////////////
            // End of power-up syncronization demand for PSoCs
            /////////////////////////////////////////////////////////////////

            m_Aif255DataReceiver.Initialize();
            // A failed data receiver leaves Initialized false and skips the signal route entirely.
            if (false == m_Aif255DataReceiver.Initialized)
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToHighPowerState() - Data receiver failed to initialize");
                return;
            }

            m_Aif255SignalRoute.Initialize();

            // Reached only after the PSoC, clock, ADC and data receiver checks have all passed.
            m_Initialized = true;
        }

        /// <summary>
        /// Moves the PSoCs to FPGA_Networked and then disables the clock path; a failed transition
        /// logs an error and leaves the clock path as it was.
        /// </summary>
        private void GoToMediumPowerState()
        {
            // Analog core requires all PSoCs to be networked correctly
            if (false == m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.FPGA_Networked))
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToMediumPowerState() - PSoC run state machine failed to reach 'FPGA_Networked' run state");
                return;
            }

            // Frequency Reference comms loss, and Clock path setup for Frequency Reference (cold clock)
            m_Aif255ClockDistribution.DisableClockPath();
        }

        /// <summary>
        /// Targets All_PSoCs_Networked instead of FPGA_Networked; otherwise it follows the medium
        /// path, including skipping the clock disable on failure.
        /// </summary>
        private void GoToLowPowerState()
        {
            if (false == m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked))
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                            "Aif255Initialization::GoToLowPowerState() - PSoC run state machine failed to reach 'All_PSoCs_Networked' run state");
                return;
            }

            // Frequency Reference comms loss, and Clock path setup for Frequency Reference (cold clock)
            m_Aif255ClockDistribution.DisableClockPath();
        }

        #endregion
    }
}
