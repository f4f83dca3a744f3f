namespace HADS
{
    /// <summary>
    /// Base of the IF cal step generators: a memory of samples that is programmed and played out
    /// as the cal signal. The hardware is valid only once a derived Init has found its latches.
    /// </summary>
    public abstract class CalSignalGenerator : LogicalMeasHW
    {
        protected bool m_ValidHardware;

        protected CalSignalGenerator()
            : base()
        {
            m_ValidHardware = false;
        }

        /// <summary>Number of sample locations in the step generator memory.</summary>
        protected abstract int StepGeneratorMemorySize { get; }

        /// <summary>Turns the generator outputs on or off.</summary>
        public abstract void EnableStepGeneratorOutput(bool enable);

        /// <summary>Loads count samples of data into the step generator memory.</summary>
        public abstract void ProgramStepGenerator(int count, ushort[] data);
    }
}
