namespace HADS
{
    /// <summary>
    ///	The DataReceiverModules enumeration represents the possible sources of data 
    ///	for the DataReceiver.  
    /// </summary>
    public enum DataReceiverModules
    {
        /// <summary>
        /// Main is 0, and Port0 and Port1 are their index plus one.
        /// </summary>
        Main = 0,
        Port0 = 1,
        Port1 = 2,
    }
}
