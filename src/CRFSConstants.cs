namespace HADS
{
    /// <summary>
    /// This class defines receiver constants consistent with the 
    /// Baseband AMB64 and FGA64.
    /// </summary>

    public class CRFSConstants
    {
        // All frequencies are in Hz
        public const double CRFS_PRESTO_REF_CLOCK = 50e6;
        public const double CRFS_PRESTO_BOOT_FREQ = 3.0e6;

        // The following constants indicate the hard-coded breakpoint between
        // low and high ranges of the CRFS Muon source and the offset between
        // the Synthetic Instrument's nominal frequency and the actual frequency
        public const double CRFS_SOURCE_LOW_BAND_BREAK = 375e6;
        /// <summary>
        /// Both values are in Hz: the break is 375 MHz and the offset is 1.5 GHz.
        /// </summary>
        public const double CRFS_SOURCE_LOW_BAND_OFFSET = 1500e6;
    }
}
