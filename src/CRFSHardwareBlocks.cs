namespace HADS
{
    /// <summary>
    /// Blocking enum for the executor.  
    /// Add an item anytime you create a driver or base class that requires hardware measured values.
    /// They should be added in whatever order that is logical to make sense for the driver and this
    /// number should simple double from the last position, or simply use a left shift command
    /// </summary>
    public enum CRFSHardwareBlocks
    {
        /// <summary>
        /// OutputAttenuators is 0, so it cannot be tested as a bit. Every other member is a
        /// distinct power of two from 0x01 to 0x400.
        /// </summary>
        OutputAttenuators = 0x00,
	    OutputAttenRouting = 0x01,
	    PostModulationFilter = 0x02,
	    ALCBlock = 0x04,
	    PostModulationAttenuators = 0x08,
	    LORouting = 0x10,
	    HarmonicFilter = 0x20,
	    Modulator = 0x40,
	    PLL = 0x80,
	    Downconverter = 0x100,
        NFracF = 0x200,
        IQ = 0x400
    }
}
