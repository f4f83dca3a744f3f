using System;

namespace HADS
{
    public static class ManzanitaConstants
    {
        public const byte NumberOfSlices = 8;   // 8 fir signals plus the composite error signal (Signal cancellation slice)
        /// <summary>
        /// Equals 8, one past the highest slice index, 7.
        /// </summary>
        public const byte NoSliceSelection = NumberOfSlices;    // Index of the "No Slices Selected" item
    }
}
