namespace HADS
{
    /// <summary>
    /// There are two routes, 0 and 1. Both keep leveling hardware in control and differ only in the
    /// signal source feeding RF OUT.
    /// </summary>
    public enum Aif255RfOutputSignalRoutes
    {
        /// <summary>
        /// This signal path connects the external signal input (J30/J31) to the RF output 
        /// port (”RF OUT”).  The power level is still controlled by leveling hardware but 
        /// the power output approximately unity as far as the signal gain is concerned.
        /// </summary>
        ExternalInputToRfOutput = 0,

        /// <summary>
        /// This signal path connects the output from the calibrator (also known 
        /// as the step generator) to the RF output port (”RF OUT”).  The power level is still 
        /// controlled by leveling hardware but the power output approximately unity as far 
        /// as the signal gain is concerned.
        /// </summary>
        CalibratorToRfOutput = 1
    }
}
