using System;

namespace HADS
{
    /// <summary>
    /// The LOSweepMode enumeration sets up the synthesizer for continuous step or single sampling.
    /// Continuous steps are swept, stepped and zero span.
    /// The definitions for this enum must match the synth_hed.vhd file exactly 
    /// or else you're gonna get some very bad results...
    /// </summary>
    [Flags]
    public enum LOSweepMode
    {
        /// <summary>
        /// Turn on the continuous steps thru the sweep
        /// </summary>
        Swept = 0x01,

        /// <summary>
        /// Turn on the continuous steps on the frequency specified
        /// </summary>
        Stepped = 0x02,

        /// <summary>
        /// This is the same as the Swept command in that it continuously samples, but doesn't 
        /// step after an analysis time is done.
        /// </summary>
        ZeroSpan = 0x04,

        /// <summary>
        /// This is for single sample after taking in one step at a time
        /// </summary>
        Tune = 0x10
    }
}
