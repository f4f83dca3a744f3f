using Agilent.SAPhysics.ReferenceCapabilities;
using Agilent.Physics;
using BaseAssemblies;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// This class controls the CalSignalGenerator hardware
	/// for the Aif140 block.
	/// </summary>
	public class Aif140CalSignalGenerator : CalSignalGenerator
	{

		// The number of memory locations in the step generator
        const int STEP_GENERATOR_MAX_SAMPLES = 0x100;


        // Latch for enabling programming of the step generator
		public ManagedLatch ml_CalProgramEnableLatch;

		// Latch for resetting the step generator address counter
		public ManagedLatch ml_CalAddressCounterResetLatch;

		// Latch for setting the max address of the step generator
		public ManagedLatch ml_CalMaxAddressLatch;

		// Latch for setting the step generator data value
		public ManagedLatch ml_CalDataLatch;

		// Latch for enabling the step generator signals
		public ManagedLatch ml_CalOutputEnableLatch;

        // Reference to Aif140ClockDistribution object
        Aif140ClockDistribution m_ClockDistribution;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Aif140CalSignalGenerator()
		{
			// Setting this to false until everything is set up
			m_ValidHardware = false;
		}
        /// <summary>
        /// Get the memory size of our step generator
        /// </summary>
        protected override int StepGeneratorMemorySize
        {
            // Reports 0x100 (256) locations, so at most 256 samples can be programmed on this
            // block.
            get
            {
                return STEP_GENERATOR_MAX_SAMPLES;
            }
        }

		/// <summary>
		/// Bind the hardware manager with all instance variables.
		/// </summary>
		/// <param name="hardwareManager">The HardwareManager object</param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Bind all of our instance variables
			ml_CalProgramEnableLatch.Bind(hardwareManager);
			// Every latch is bound here, and Init later checks that each one reports Bound before
			// the hardware is marked valid.
			ml_CalAddressCounterResetLatch.Bind(hardwareManager);
			ml_CalMaxAddressLatch.Bind(hardwareManager);
			ml_CalDataLatch.Bind(hardwareManager);
			ml_CalOutputEnableLatch.Bind(hardwareManager);

            // The clock that we need is in the Aif140ClockDistribution object
            // so lets go get it
             m_ClockDistribution = hardwareManager.GetHardware(
                    "Aif140ClockDistribution") as Aif140ClockDistribution;
		}

		/// <summary>
		/// Method to validate that all of our latch hardware has been set.
		/// </summary>
		public override void Init()
		{
			// All five latches must be bound for m_ValidHardware to become true, and one unbound
			// latch leaves the whole generator invalid.
			m_ValidHardware = ml_CalProgramEnableLatch.Bound
				&& ml_CalAddressCounterResetLatch.Bound
				&& ml_CalMaxAddressLatch.Bound
				&& ml_CalDataLatch.Bound
				&& ml_CalOutputEnableLatch.Bound;

			if (!m_ValidHardware)
			{
				// Init only reports the failure and does not throw, so callers see it through
				// m_ValidHardware and the error report.
				this.insertError(ReportEnumType.HAD_COM_REPORT,
					"Aif140CalSignalGenerator.Init() - Required hardware does not exist");
			}
		}

		/// <summary>
		/// Enables or disables the outputs of the CalSignalGenerator.
		/// </summary>
		/// <param name="enable">
		/// Enables the outputs when true, Disables ouputs when false.
		/// </param>
		public override void EnableStepGeneratorOutput(bool enable)
		{
            // Turn the clock on before turning on the output enable mask,
            // and turn it off after we turn off the output enable mask.
            if (enable)
            {
                // Turn on the clock
                m_ClockDistribution.TurnOnCalSigClk();

			    // Turn on the enable signals
			    ml_CalOutputEnableLatch.Set(1);
            }
            else
            {
                // Turn off the enable signals
                ml_CalOutputEnableLatch.Set(0);
                
                // Turn off the clock
                m_ClockDistribution.TurnOffCalSigClk();
            } 
		}

		/// <summary>
		/// Programs the CalSignalGenerator with <paramref name="count"/> values
		/// of ushort data.
		/// </summary>
		/// <param name="count">The number of sample data to send to the step generator.</param>
		/// <param name="data">The samples.</param>
		public override void ProgramStepGenerator(int count, ushort[] data)
		{
			// Turn on the clock
			m_ClockDistribution.TurnOnCalSigClk();

			// Turn off the enable signals
			ml_CalOutputEnableLatch.Set(0);

			// Set the max address used to program
			ml_CalMaxAddressLatch.Set(count - 1);

			// Set program enable bit to one.
			ml_CalProgramEnableLatch.Set(1);

			// Set the address counter reset bit to one.
			ml_CalAddressCounterResetLatch.Set(1);

			// Set the reset bit to zero.
			ml_CalAddressCounterResetLatch.Set(0);

			// Set data set point - the offset is always 0.
            ml_CalDataLatch.Set(count, data, 0);

			// Set program enable bit to zero.  Done programming.
			ml_CalProgramEnableLatch.Set(0);
		}
	}

	/// <summary>
	/// This class controls the CalSignalGenerator hardware
	/// on T2.
	/// </summary>
	public class T2CalSignalGenerator : CalSignalGenerator
	{
		// The number of memory locations in the step generator
		const int STEP_GENERATOR_MAX_SAMPLES = 0x400;

		// Latch for enabling programming of the step generator
		public ManagedLatch ml_CalProgramEnableLatch;

		// Latch for resetting the step generator address counter
		public ManagedLatch ml_CalAddressCounterResetLatch;

		// Latch for setting the max address of the step generator
		public ManagedLatch ml_CalMaxAddressLatch;

		// Latch for setting the step generator data value
		public ManagedLatch ml_CalDataLatch;

		// Latch for enabling the step generator signals
		public ManagedLatch ml_CalOutputEnableLatch;

		/// <summary>
		/// Constructor.
		/// </summary>
		public T2CalSignalGenerator()
		{
			// Setting this to false until everything is set up
			m_ValidHardware = false;
		}

        /// <summary>
        /// Get the memory size of our step generator
        /// </summary>
        protected override int StepGeneratorMemorySize
        {
            // Reports 0x400 (1024) locations, four times the Aif140 step generator memory.
            get 
            { 
                return STEP_GENERATOR_MAX_SAMPLES; 
            }
        }

		/// <summary>
		/// Bind the hardware manager with all instance variables.
		/// </summary>
		/// <param name="hardwareManager">The HardwareManager object</param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Bind all of our instance variables
			ml_CalProgramEnableLatch.Bind(hardwareManager);
			ml_CalAddressCounterResetLatch.Bind(hardwareManager);
			ml_CalMaxAddressLatch.Bind(hardwareManager);
			ml_CalDataLatch.Bind(hardwareManager);
			ml_CalOutputEnableLatch.Bind(hardwareManager);
		}

		/// <summary>
		/// Method to validate that all of our latch hardware has been set.
		/// </summary>
		public override void Init()
		{
			// Same check as the Aif140 variant: all five latches must be bound before the
			// generator counts as valid hardware.
			m_ValidHardware = ml_CalProgramEnableLatch.Bound
				&& ml_CalAddressCounterResetLatch.Bound
				&& ml_CalMaxAddressLatch.Bound
				&& ml_CalDataLatch.Bound
				&& ml_CalOutputEnableLatch.Bound;

			if (!m_ValidHardware)
			{
				this.insertError(ReportEnumType.HAD_COM_REPORT,
					"T2CalSignalGenerator.Init() - Required hardware does not exist");
			}
		}

		/// <summary>
		/// Enables or disables the outputs of the CalSignalGenerator.
		/// </summary>
		/// <param name="enable">
		/// Enables the outputs when true, Disables ouputs when false.
		/// </param>
		public override void EnableStepGeneratorOutput(bool enable)
		{
			// T2 has no clock distribution object to manage, so only the output enable latch is
			// switched here.
			if (enable)
			{
				ml_CalOutputEnableLatch.Set(1);
			}
			else
			{
				ml_CalOutputEnableLatch.Set(0);
			}
		}

		/// <summary>
		/// Programs the CalSignalGenerator with <paramref name="count"/> values
		/// of ushort data.
		/// </summary>
		/// <param name="count">The number of sample data to send to the step generator.</param>
		/// <param name="data">The samples.</param>
		public override void ProgramStepGenerator(int count, ushort[] data)
		{
			// Turn off the enable signals
			ml_CalOutputEnableLatch.Set(0);

			// Set the max address used to program
			ml_CalMaxAddressLatch.Set(count - 1);

			// Set program enable bit to one.
			ml_CalProgramEnableLatch.Set(1);

			// Set the address counter reset bit to one.
			ml_CalAddressCounterResetLatch.Set(1);

			// Set the reset bit to zero.
			ml_CalAddressCounterResetLatch.Set(0);

			// Set data set point - the offset is always 0.
			ml_CalDataLatch.Set(count, data, 0);

			// Set program enable bit to zero.  Done programming.
			ml_CalProgramEnableLatch.Set(0);
		}
	}
}
