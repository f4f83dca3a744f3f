namespace HADS
{
    /// <summary>
    /// Off is 0 and so is the default routing. Values run from 0 to 2.
    /// </summary>
    public enum Dif40SignalPathRouting
    {
        /// <summary>
        /// This signal path gives no RF output with the input terminated in 50 Ohms
        /// </summary>
        Off = 0,

        /// <summary>
        ///	This signal path passes the signal from the intermediate frequency input
        ///	through the board and back out as an intermediate frequency output.  
        /// </summary>
        Passthrough = 1,

        /// <summary>
        ///	This signal path delivers a 40 MHz IF (Intermediate Frequency) to the 
        ///	output, as opposed to a 321 MHz IF .  
        /// </summary>
        FortyMHzPath = 2,

        
    }
}
