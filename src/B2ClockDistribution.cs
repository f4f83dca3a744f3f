/*
 * Brings up a clock distribution part by writing ManagedLatch registers and checking a DCM lock
 * bit. Bind binds every latch and collects the eight output power latches and the eight
 * divider-bypass latches into lists ordered by output number. Two bool arrays hold the wanted
 * power and bypass state of each output; callers edit them through the properties and then call
 * UpdateClockOutputState, which writes them out and strobes the register-update latch. Initialize
 * powers the 100 MHz reference, programs outputs and inputs, then retries a DCM reset until the
 * lock status reads 1. Bind must run before either of these, and Disable100MHzClock clears the
 * initialized flag so the next Initialize runs the full sequence again.
 */
using System;
using System.Collections;
using Agilent.Physics.Hardware;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using HADS;

namespace HADS 
{
    public class B2ClockDistribution : LogicalMeasHW
    {
        /// <summary>
        /// UpdateClockOutputState uses the LVPECL patterns for outputs 0 to 3 and the LVDS patterns
        /// for outputs 4 to 7. Within each pair, the power-up and power-down values differ only in
        /// their low bits.
        /// </summary>
        private const int PWR_UP_PATTERN_LVPECL = 0x08;              //singled-ended, enable
        private const int PWR_DOWN_PATTERN_LVPECL = 0x0B;            //singled-ended, disable
        private const int PWR_UP_PATTERN_LVDS = 0x02;                //singled-ended, enable
        private const int PWR_DOWN_PATTERN_LVDS = 0x03;              //singled-ended, disable

        /// <summary>
        /// Bind binds these and adds them to m_OutputPowerLatches in this order, so list position i
        /// is output i.
        /// </summary>
        public ManagedLatch ClockOutput0PowerControlLatch;
        public ManagedLatch ClockOutput1PowerControlLatch;
        public ManagedLatch ClockOutput2PowerControlLatch;
        public ManagedLatch ClockOutput3PowerControlLatch;
        public ManagedLatch ClockOutput4PowerControlLatch;
        public ManagedLatch ClockOutput5PowerControlLatch;
        public ManagedLatch ClockOutput6PowerControlLatch;
        public ManagedLatch ClockOutput7PowerControlLatch;

        /// <summary>
        /// Bind binds these and adds them to m_OutputDividerLatches in this order.
        /// UpdateClockOutputState writes 1 to one of them when that output's bypass flag is true,
        /// and 0 when it is false.
        /// </summary>
        public ManagedLatch ClockOutput0DividerBypassLatch;
        public ManagedLatch ClockOutput1DividerBypassLatch;
        public ManagedLatch ClockOutput2DividerBypassLatch;
        public ManagedLatch ClockOutput3DividerBypassLatch;
        public ManagedLatch ClockOutput4DividerBypassLatch;
        public ManagedLatch ClockOutput5DividerBypassLatch;
        public ManagedLatch ClockOutput6DividerBypassLatch;
        public ManagedLatch ClockOutput7DividerBypassLatch;

        /// <summary>
        /// These input-side latches are written only by Initialize, except
        /// ClocksRegisterUpdateLatch, which UpdateClockOutputState also sets to 1 after writing the
        /// outputs.
        /// </summary>
        public ManagedLatch ClockInputSelectLatch;
        public ManagedLatch ClockInput1PowerControlLatch;
        public ManagedLatch ClockInput2PowerControlLatch;
        public ManagedLatch ClockPllPrescalePowerControlLatch;
        public ManagedLatch ClockRefinPowerControlLatch;
        public ManagedLatch ClocksRegisterUpdateLatch;

        /// <summary>
        /// Initialize pulses the reset latch 1 then 0 and then reads the status latch.
        /// Disable100MHzClock sets the reset latch to 1 and does not release it.
        /// </summary>
        public ManagedLatch ClockDcmResetLatch;
        public ManagedLatch ClockLockStatusLatch;

        /// <summary>
        /// Looked up by name in Bind. The as cast gives null when the name is not registered or the
        /// object is of another type.
        /// </summary>
        private SignalConnection m_Ref100MHzClock;
        private GenovaFrequencyReference m_FreqReference; 

        /// <summary>
        /// Bind fills both lists. UpdateClockOutputState reads them by index 0 to 7, so calling it
        /// before Bind indexes an empty ArrayList and throws ArgumentOutOfRangeException.
        /// </summary>
        private ArrayList m_OutputPowerLatches;
        private ArrayList m_OutputDividerLatches;
        /// <summary>
        /// Wanted state per output, indexed like the latch lists. A true power entry means powered
        /// up, and a true bypass entry means the divider is bypassed.
        /// </summary>
        private bool[] m_ClockOutputPowerState;
        private bool[] m_ClockOutputDividerBypass;

        private int m_NumberOfOutputs;
        private bool m_Initialized;

        /// <summary>
        /// Fixes the output count at 8 and allocates both state arrays, which start all false
        /// (every output powered down, no divider bypassed).
        /// </summary>
        public B2ClockDistribution()
        {
            m_Initialized = false;
            m_NumberOfOutputs = 8;
            m_ClockOutputPowerState = new bool[m_NumberOfOutputs];
            m_ClockOutputDividerBypass = new bool[m_NumberOfOutputs];
            m_OutputPowerLatches = new ArrayList();
            m_OutputDividerLatches = new ArrayList();
        }

          /// <summary>
          /// Returns the live array, not a copy. Element writes by a caller change what the next
          /// UpdateClockOutputState sends to hardware.
          /// </summary>
          public bool[] ClockOutputPowerState
        {
            get{return m_ClockOutputPowerState;}
        }

          public bool[] ClockOutputDividerBypass
        {
            get{return m_ClockOutputDividerBypass;}
        }

        /// <summary>
        /// Every latch field is bound here without a null check. The two reference objects are
        /// looked up after the latches.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            this.ClockOutput0PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput1PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput2PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput3PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput4PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput5PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput6PowerControlLatch.Bind(hardwareManager);
            this.ClockOutput7PowerControlLatch.Bind(hardwareManager);

            m_OutputPowerLatches.Add(ClockOutput0PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput1PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput2PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput3PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput4PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput5PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput6PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput7PowerControlLatch);

            this.ClockOutput0DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput1DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput2DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput3DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput4DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput5DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput6DividerBypassLatch.Bind(hardwareManager);
            this.ClockOutput7DividerBypassLatch.Bind(hardwareManager);

            m_OutputDividerLatches.Add(ClockOutput0DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput1DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput2DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput3DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput4DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput5DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput6DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput7DividerBypassLatch);

            this.ClockInputSelectLatch.Bind(hardwareManager);
            this.ClockInput1PowerControlLatch.Bind(hardwareManager);
            this.ClockInput2PowerControlLatch.Bind(hardwareManager);
            this.ClockPllPrescalePowerControlLatch.Bind(hardwareManager);
            this.ClockRefinPowerControlLatch.Bind(hardwareManager);
            this.ClocksRegisterUpdateLatch.Bind(hardwareManager);

            this.ClockDcmResetLatch.Bind(hardwareManager);
            this.ClockLockStatusLatch.Bind(hardwareManager);

            m_Ref100MHzClock = hardwareManager.GetHardware("Ref100MHzBBIQ") as SignalConnection;
            m_FreqReference = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReference;
        }

        public void Initialize()
        {
            if (!m_Initialized)
            {
                // Sync is held true for the whole hardware sequence and set back to false only
                // once lock has been confirmed.
                this.Sync = true;

                // Enable the 100 MHz source signal.
                m_Ref100MHzClock.SignalOn = true;

                // Wait 10 msec for the 100 MHz source signal to stabilize.
                SystemTimer.Tarry(0.010);

                // Enable use of the 100 MHz source signal by the DCM PLL.
                m_ClockOutputPowerState[0] = true;       // CLOCK_OUTPUT_TO_BBIF_APP
                // Outputs 2 and 3 are not touched here, so they keep their current array value,
                // which is false after construction.
                m_ClockOutputPowerState[1] = true;       // CLOCK_OUTPUT_TO_BBIF_RUNTIME

                // Indices 4 to 7 are LVDS outputs, so UpdateClockOutputState will write
                // PWR_UP_PATTERN_LVDS to each of them.
                m_ClockOutputPowerState[4] = true;       // CLOCK_OUTPUT_TO_ADC_2_2GHZ
                m_ClockOutputPowerState[5] = true;       // CLOCK_OUTPUT_TO_ADC_200MHZ
                m_ClockOutputPowerState[6] = true;       // CLOCK_OUTPUT_TO_ADC_250MHZ
                m_ClockOutputPowerState[7] = true;       // CLOCK_OUTPUT_TO_ADC_20MHZ

                // Every output, including the powered-down ones, gets its divider bypassed.
                for (int i = 0; i < m_NumberOfOutputs; i++)
                {
                    m_ClockOutputDividerBypass[i] = true;
                }

                // The outputs are written and strobed, with a 10 ms settle, before the input
                // latches below are programmed.
                UpdateClockOutputState();

                // Hardware State Initialization for Agilent Clock Distribution 849251219
                ClockInput1PowerControlLatch.Set(1);
                // The PLL prescale and reference input paths are powered, reference input 0 is
                // selected, input 2 is left unpowered, and the update latch is then set.
                ClockPllPrescalePowerControlLatch.Set(1);
                ClockRefinPowerControlLatch.Set(1);
                ClockInputSelectLatch.Set(0x0);//select reference 
                ClockInput2PowerControlLatch.Set(0);
                ClocksRegisterUpdateLatch.Set(1);

                // We are using a LMK03000 (legacy LMK01000), which samples the 100 MHz on the falling edge.
                // There is a known timing bug in this device where it glitches on the rising edge.  This
                // results in the lock can fluctuate a bit and attempts to lock several times.
                SystemTimer.Tarry(0.010);

                // Toggle the DCM reset latch to force the external frequency error detector to run 
                // so that it can try to lock when the DCM reference is applied
                bool status = false;
                // There are at most 50 reset-and-check attempts, each with a 5 ms wait plus latch
                // time, so about 250 ms passes before the method gives up.
                for (int i = 0; i < 50; i++)
                {
                    int lockStatus = 0;
                    ClockDcmResetLatch.Set(1);
                    ClockDcmResetLatch.Set(0);

                    // Wait 5msec for the DCM lock to be established, 
                    // (DCM lock typically takes 360 msec, but we seem to lock in 3msec).
                    SystemTimer.Tarry(0.005);

                    // Read back the clock lock status word and test the DCM lock bit.
                    ClockLockStatusLatch.Get(ref lockStatus);
                    // Only a status value of exactly 1 counts as locked. Any other value,
                    // including other nonzero values, leads to another attempt.
                    if (lockStatus == 1)
                    {
                        status = true; break;
                    }
                }
                // Verify DCM lock
                if (status == false)
                {
                    // m_Initialized is still false when the exception is thrown, so a later call
                    // repeats the whole bring-up sequence.
                    bh.SetBBIQ100MHzDcmPllUnlock();
                    throw new Exception("BBIQClockDistribution.Initialize() - BBIQ 100MHz DCM PLL failed to lock");
                }

                // Back off from the HW 
                Sync = false;
                // Once this flag is set, later calls to Initialize do nothing until
                // Disable100MHzClock clears it.
                m_Initialized = true;
            }
        }
    

        /// <summary>
        /// The DCM reset is asserted first, with a 1 ms wait, before the reference signal is turned
        /// off. The reset is left asserted, and Initialize releases it again when it pulses the
        /// latch.
        /// </summary>
        public void Disable100MHzClock()
        {
            // Reset the DCM PLL, to disable the 100 MHz DCM output.
            ClockDcmResetLatch.Set(1);
            // One millisecond wait between asserting the DCM reset and turning off the reference.
            SystemTimer.Tarry(0.001);

            // Disable the 100 MHz source signal.
            m_Ref100MHzClock.SignalOn = false;

            // Wait 10 msec for the 100 MHz source signal to finish.
            SystemTimer.Tarry(0.010);

            // Clearing the flag lets the next Initialize run the full sequence again.
            m_Initialized = false;
        }

        /// <summary>
        /// For each output, the divider latch is written from the bypass flag and the power latch
        /// from the power flag and the output's index. For example, output 5 with power true gets
        /// 0x02, and output 2 with power false gets 0x0B. A null or unbound latch is skipped, and
        /// the loop goes on to the next one.
        /// </summary>
        public void UpdateClockOutputState()
        {
            for (int i=0; i<m_NumberOfOutputs; i++)
            {
                ManagedLatch managedLatch = m_OutputDividerLatches[i] as ManagedLatch;
                if ((managedLatch != null) && managedLatch.Bound)
                {
                    if (m_ClockOutputDividerBypass[i])
                    {
                       managedLatch.Set((int)1);
                    }
                    else
                    {
                       managedLatch.Set((int)0);
                    }
                }

                managedLatch = m_OutputPowerLatches[i] as ManagedLatch;
                if ((managedLatch != null) && managedLatch.Bound)
                {
                    if (m_ClockOutputPowerState[i])
                    {
                        // Enable the Output - LVPECL vs LVDS
                        if (i<4) // LVPECL
                        {
                            managedLatch.Set((int)PWR_UP_PATTERN_LVPECL);
                        }
                        else // LVDS
                        {
                            managedLatch.Set((int)PWR_UP_PATTERN_LVDS);
                        }
                    }
                    else
                    {
                         // Disable the Output - LVPECL vs LVDS
                        if (i<4) // LVPECL
                        {
                            managedLatch.Set((int)PWR_DOWN_PATTERN_LVPECL);
                        }
                        else // LVDS
                        {
                            managedLatch.Set((int)PWR_DOWN_PATTERN_LVDS);
                        }
                    }
                }
            }

		    // Set once after all sixteen latch writes, with no release to 0 here.
		    ClocksRegisterUpdateLatch.Set((int)1);

            // Wait 10 msec for outputs to stabilize.
            SystemTimer.Tarry(0.010);
        }
    }
}
