namespace HADS
{
    /// <summary>
    /// CalibrationMemory is 0 and so is the default value. The two counter modes differ only in
    /// which part of the 64-bit count is dropped.
    /// </summary>
    public enum Aif255StepGeneratorOutputModes
    {
        /// <summary>
        /// The calibration memory starts playback from the beginning and goes to the end 
        /// of its memory.  The step generator is looping back through the memory contents 
        /// to provide a waveform.
        /// </summary>
        CalibrationMemory = 0,

        /// <summary>
        /// The baseband calibration counter provide the same entire 64 bit count of the 
        /// Counter by shifting the count value to the right such that the LO portion 
        /// of the count is dropped.  The resulting output is a sine signal.  It should be 
        /// noted that to properly create the sine signal, secondary output filtering must provide 
        /// a lowpass to smooth out the output
        /// </summary>
        BasebandCalibrationCounter = 1,

        /// <summary>
        /// The upconverted calibration counter provide the same entire 64 bit count of the 
        /// Counter by shifting the count value to the right such that the BB portion of the 
        /// count is dropped.  The resulting output is a sine signal.  It should be noted that 
        /// to properly create the sine signal, secondary output filtering must provide 
        /// a lowpass to smooth out the output.
        /// </summary>
        UpconvertedCalibrationCounter = 2,
    }
}
