namespace HADS
{
    /// <summary>
    /// The Aif255IfSignalRoutes enumeration represents all the possible signal paths entering 
    /// and exiting the ALC(Automatic level control) board as far as the IF (intermediate frequency) 
    /// signal path options are concerned.
    /// </summary>
    public enum Aif255IfSignalRoutes
    {
        /// <summary>
        /// This signal path simply takes a signal going into the ALC board and routes 
        /// it to the IfBypass output.  The ignal is conditioned with an IF (intermediate frequency) 
        ///amplifier and some switches are setup to that it avoids the automatic level control section and output levelling section.
        ///It also goes around the ADC.  It is used for calibrating the AIF stage.
        /// </summary>
        IfInputToIfBypassOutput = 4,

        /// <summary>
        /// This signal path diverts the signal right before the ADC (analog to 
        ///digital converter) to a test point so that it can be analyzed.
        /// </summary>
        MaxIsolationToAdc = 6,

        /// <summary>
        /// This signal path takes the signal from the IF (intermediate frequency) 
        /// input and enters it into the level control section.  This is the default 
        /// signal path for most operations
        /// </summary>
        IfInputToSignalPath = 9,

        /// <summary>
        /// This signal path takes the output from a calibrator (also known as a step generator) 
        /// and enters it into the level control section.  This is the default signal path for 
        /// most operations
        /// </summary>
        CalibratorToSignalPath = 11
    }
}
