namespace HADS
{
    /// <summary>
    /// The Aif255DualVoltmeterMux enumeration contains all the possible outputs from the 
    /// ALC Voltmeter mux (Multiplexer) that serves as the input to the ALC voltmeter.  
    /// The naming mimics the gray box signal names closely except in cases where there 
    /// is no longer any signal.  This occurs when the there is no usage of the signal 
    /// that was muxed out.
    /// </summary>
    public enum Aif255DualVoltmeterMux
    {
        /// <summary>
        /// atest_in mux input
        /// </summary>
        aTestIn = 0,
        /// <summary>
        /// vTestX3 input
        /// </summary>
        vTestX3 = 1,
        /// <summary>
        /// vTestX2 input
        /// </summary>
        vTestX2 = 2,
        /// <summary>
        /// vTestX1 input
        /// </summary>
        vTestX1 = 3,
        /// <summary>
        /// vTestA3 input
        /// </summary>
        vTestA3 = 4,
        /// <summary>
        /// vTestA2 input
        /// </summary>
        vTestA2 = 5,
        /// <summary>
        /// vTestA1 input
        /// </summary>
        vTestA1 = 6,
        /// <summary>
        /// ainDCbias input
        /// </summary>
        ainDCbias = 7,
        /// <summary>
        /// ainDCbias_sense input
        /// </summary>
        ainDCbias_sense = 8,
        /// <summary>
        /// adcRef input
        /// </summary>
        adcRef_sense = 9,
        /// <summary>
        /// vRefA_sense input
        /// </summary>
        vRefA_sense = 10,
        /// <summary>
        /// vRefX_sense input
        /// </summary>
        vRefX_sense = 11,
        /// <summary>
        /// ACOM0 input
        /// </summary>
        ACOM0 = 12,
        /// <summary>
        /// ACOM1 input
        /// </summary>
        ACOM1 = 13,
        /// <summary>
        /// P2R5vref input
        /// </summary>
        P2R5vref_mux = 14,
        /// <summary>
        /// ACOM2 takes the last value, 15. Members fill 0 to 15 with no gaps, so every value fits
        /// in four bits. Some member names differ from the signal names in their summaries.
        /// </summary>
        ACOM2 = 15,

    }
}
