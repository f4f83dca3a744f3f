namespace HADS.SigAcq
{
    using System;

    /// <summary>Model 3051CX_A05p40 Memory Controller Configuration</summary>
    public class B2MemoryController : MemoryController
    {
        private SacqB2BBIQCapabilitiesContainer m_B2Capabilities;

        ///<summary>Binds to the HardwareManager's hardware services that are needed by the B2MemoryController</summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // The lookup is by name, and the "as" cast gives null if the object is absent or of
            // another type. Setup then skips updating the capabilities.
            m_B2Capabilities = hwMgr.GetHardware("SacqBBIQCapabilitiesContainer") as SacqB2BBIQCapabilitiesContainer;
        }

        #region Public overridden definitions from MemoryController class

        ///<summary>Setup the B2's memory controller</summary>
        public override void SetupMemoryController()
        {
            // Base setup runs first so AvailableMemoryInMegaBytes is current, including the 256 MB
            // used for a blank SPD table.
            base.SetupMemoryController();

            if (m_B2Capabilities != null)
            {
                // Same round-down as the base: 1024 MB gives 64 * 1048576 = 67108864, which fits
                // in a uint.
                m_B2Capabilities.MaxCaptureSamples = (uint)((AvailableMemoryInMegaBytes / 16) * OneMegaByte);
                m_B2Capabilities.MinCaptureSamples = 1;
            }
        }

        #endregion

    } // End of B2MemoryController class
}
