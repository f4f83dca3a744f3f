using System;
using Agilent.Physics;
using BaseAssemblies;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
    /// This class handles the interaction with the clock distribution on the Aif140
    /// module.  It handles setting the clocks and taking them down when
    /// not in use. 
	/// </summary>
	public class Aif140ClockDistribution : LogicalMeasHW
	{
		// ---------------------------------------------
		//                Instance Variables
		// ---------------------------------------------
        // Latch that controls the clock distribution for the module
		public ManagedLatch Aif140ClkGenCtrlLatch;
        // Latch that controls the DCM reset
		public ManagedLatch Aif140DCMResetLatch;

        // Used to determine the settling time required when turning the clock on.
        public double CalSigClkSettleTime;

        // We'll keep track of if the clock is on/off
        private bool m_ClockIsOn;

        // Keep track if we've been initialized once
        private bool m_Initialized;
		// ---------------------------------------------
		//                Class Methods
		// ---------------------------------------------
		public Aif140ClockDistribution()
		{
            // Initialize() sets this flag once it has run the full startup sequence, and the
            // Initialized property exposes it.
            m_Initialized = false;
		}

        /// <summary>
        /// True if we have been initialized once since startup.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

	    /// <summary>
		/// This bind method sets the the latch hardware needed for this hardware
		/// </summary>
		/// <param name="hardwareManager">
		/// The HardwareManager object
		/// </param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Bind all of our instance variables
			Aif140ClkGenCtrlLatch.Bind(hardwareManager);
            Aif140DCMResetLatch.Bind(hardwareManager);
        }
		/// <summary>
		/// This method programs the initial clock control settings.
		/// </summary>
		public override void Init()
		{  
            // Write the first clock control value
            uint clockCtrlVal = 0x0099;             // 1001 1001
            // Init writes only these two control words and does not touch the DCM reset or
            // m_ClockIsOn, so it leaves the clock state flag unchanged.
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            // Write the idle clock control value
            clockCtrlVal = 0x23201;                 // 10 0011 0010 0000 0001
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);
		}

        /// <summary>
        /// Initializes the clock distribution of the Aif140.
        /// </summary>
        public void Initialize()
        {
            // Assert DCM reset
            this.Aif140DCMResetLatch.Set(0x01);

            // Step the clock control through its startup sequence
            UInt32 clockCtrlVal = 0x1E004;             // 1 1110 0000 0000 0100
            // These control words are written in a fixed order while DCM reset is held asserted,
            // and the sequence ends with the idle value before reset is released.
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            clockCtrlVal = 0x19180;             // 1 1001 0001 1000 0000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            clockCtrlVal = 0xF008;             // 1111 0000 0000 1000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);  

            clockCtrlVal = 0xF10A;             // 1111 0001 0000 1010
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);  

            clockCtrlVal = 0x19300;             // 1 1001 0011 0000 0000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal); 

            clockCtrlVal = 0x19460;             // 1 1001 0100 0110 0000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);  

            clockCtrlVal = 0xF208;             // 1111 0010 0000 1000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);  

            clockCtrlVal = 0xF308;             // 1111 0011 0000 1000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            clockCtrlVal = 0x19400;             // 1 1001 0100 0000 0000
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            // Write the idle clock control value
            clockCtrlVal = 0x23201;              // 10 0011 0010 0000 0001
            // Every sequence here ends with this same idle control value.
            this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

            // Release DCM reset
            this.Aif140DCMResetLatch.Set(0x00);

            // Wait to settle after releasing reset.
            SystemTimer.Tarry(2.0);

            // Clock is on.
            m_ClockIsOn = true;

            // We have been initialized.
            m_Initialized = true;
        }
        

        /// <summary>
        /// Turn the cal signal clock on if it is off.
        /// </summary>
        public void TurnOnCalSigClk()
        {
            // The m_ClockIsOn guard makes repeated calls cheap, so callers such as
            // ProgramStepGenerator can call this on every use without paying the settling wait
            // again.
            if (!m_ClockIsOn)
            {

                // Assert DCM reset
                this.Aif140DCMResetLatch.Set(0x01);

                // Turn Cal sig gen clock ON
                UInt32 clockCtrlVal = 0xF208;             // 1111 0010 0000 1000
                // The clock is switched on while DCM reset is asserted, and the wait below only
                // starts after reset is released.
                this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

                // Write the idle clock control value
                clockCtrlVal = 0x23201;                    // 10 0011 0010 0000 0001
                this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

                // Release DCM reset
                this.Aif140DCMResetLatch.Set(0x00);

                // Wait until we are settled
                SystemTimer.Tarry(this.CalSigClkSettleTime);

                // We're on
                m_ClockIsOn = true;
            }
        }

        /// <summary>
        /// Turn the cal signal clock off if it is on.
        /// </summary>
        public void TurnOffCalSigClk()
        {
            // This is skipped when the flag already says off, so the flag must track the real
            // hardware state, and a direct latch write elsewhere would desynchronize it.
            if (m_ClockIsOn)
            {
                // Turn off the Cal Signal generator clock
                UInt32 clockCtrlVal = 0xF20A;       // 1111 0010 0000 1010
                // This differs from the turn-on word 0xF208 only in the low nibble (0xA instead of
                // 0x8).
                this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

                // Write the idle clock control value
                clockCtrlVal = 0x23201;              // 10 0011 0010 0000 0001
                this.Aif140ClkGenCtrlLatch.Set(clockCtrlVal);

                // Set flag to false
                m_ClockIsOn = false;
            }
        }
	}	// end - Aif140ClockDistribution class 	
}
