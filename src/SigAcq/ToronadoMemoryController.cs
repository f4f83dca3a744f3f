namespace HADS.SigAcq
{
    /// <summary>
    /// Memory controller of the Toronado capture memory: it sets itself up from the DIMM's SPD
    /// table like the other memory controllers, and tells the DMA driver how much SDRAM there is.
    /// </summary>
    public class ToronadoMemoryController : MemoryController
    {
        /// <summary>SDRAM size in megabytes, as the last SetupMemoryController found it.</summary>
        public uint SDRAMSize
        {
            get { return (uint)AvailableMemoryInMegaBytes; }
        }

        /// <summary>Samples the capture memory holds, as the last SetupMemoryController found it.</summary>
        public ulong MaxCaptureSamples
        {
            get { return (ulong)MaxSamplesAllowedByMemory; }
        }
    }
}
