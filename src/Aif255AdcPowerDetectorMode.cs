namespace HADS
{
    /// <summary>
    /// Enumeration type of the supported ADC power detector modes on the Aif255 ALC Board
    /// This enumeration contains all those modes that apply to the detector immediately 
    /// at the output of the ADC.
    /// There is another set of enumerations: Aif255DetectorPostSliceSelect that represent 
    /// modes that could be applied post slice selection.  Refer to that enumeration type 
    /// for all the mode specifications
    /// </summary>
    public enum Aif255AdcPowerDetectorMode
    {
        /// <summary>
        /// RMS Mode
        /// </summary>
        Rms,
        /// <summary>
        /// Mean Absolute Value Mode
        /// </summary>
        MeanAbs,
        /// <summary>
        /// Mean Mode
        /// </summary>
        Mean
    }


}
