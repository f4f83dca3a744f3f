namespace HADS
{
	/// <summary>
	/// Base of the step generators that play a programmed sample memory out as a calibration
	/// signal. A derived class says how many samples its memory holds, loads the samples and
	/// switches the output; m_ValidHardware says whether its latches were all found.
	/// </summary>
	public abstract class CalSignalGenerator : LogicalMeasHW
	{
		protected bool m_ValidHardware;

		/// <summary>
		/// Number of memory locations of the step generator.
		/// </summary>
		protected abstract int StepGeneratorMemorySize
		{
			get;
		}

		/// <summary>
		/// Enables the outputs when true, disables them when false.
		/// </summary>
		public abstract void EnableStepGeneratorOutput(bool enable);

		/// <summary>
		/// Loads <paramref name="count"/> samples of <paramref name="data"/> into the step
		/// generator memory.
		/// </summary>
		public abstract void ProgramStepGenerator(int count, ushort[] data);
	}
}
