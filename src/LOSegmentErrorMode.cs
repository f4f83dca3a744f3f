using System;

namespace HADS
{
    /// <summary>
    /// The LOSegmentErrorMode enumeration defines all the possible 
    /// modifications to the prescaler for this Frac N synthesizer.
    /// The definitions for this enum must match the synth_hea.vhd file exactly 
    /// or else you could get some very incorrect answers
    /// </summary>
    [Flags]
    public enum LOSegmentErrorMode
    {
        /// <summary>
        /// None is 0, and LockError and UnlockTimer are single bits, so both can be set together as
        /// 0x03.
        /// </summary>
        None = 0,

        /// <summary>
        /// report error if any LO fails to lock
        /// </summary> 
        LockError = 0x01,

        /// <summary>
        /// report error if any LO fails to lock
        /// </summary> 
        UnlockTimer = 0x02,
        /// <summary>
        /// The DDS LO's name for LockError: a segment that reports when the LO unlocks.
        /// </summary>
        UnLock = LockError,
    }
}
