namespace HADS
{
    /// <summary>
    /// This enumeration represents all the roles possible for a Frac-N synthesizer.
    /// The custom FracNInit(void) uses an Init file set up in the calling function manually,
    /// the normal FracNInit(void) determines which role to execute through an 
    /// int InstrModel sent from Executor.cs.  Look at the mem_modes.vhd file to see the 
    /// value associated with the role
    /// </summary>
    public enum FracNrole
    {
        /// <summary>
        /// Have to call FracNInit with one of the synthesizer LO or 
        /// </summary>
        Uninitialized = 0,

        /// <summary>
        /// Set up PLL Prescaler to divide by 64 and make PLL drive 
        /// StrobeVCO Divider be off.
        /// swept 11 MHz to 2.51 GHz upconverted by PLL LO for 24 or 18 GHz units
        /// </summary>
        SynthesizerLO,

        /// <summary>
        /// Set up PLL Prescaler to bypass divider and make PLL drive 
        /// StrobeVCO Divider
        ///  fixed at 321 MHz downconverted by PLL LO which is also fixed
        /// </summary>
        ReferenceLO,
    }
}
