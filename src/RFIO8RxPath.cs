using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Receive path of the RFIO8 unit: which port feeds the receiver (through the rx enable bits of
    /// the port switches) and whether the unit's preamp is in that path.
    /// </summary>
    public class RFIO8RxPath : LogicalMeasHW
    {
        /// <summary>Preamp of the receive path: 1 in, 0 bypassed.</summary>
        public ManagedLatch m_Rfio8RxPreamp;

        /// <summary>Rx hop RAM of the external switch box sequence (address, then the data words).</summary>
        public ManagedLatch m_Rfio8RxHopRamAddress;
        public ManagedLatch m_Rfio8RxHopRamData;

        private RFIO8AnalogIOControl m_RFIO8AnalogIOControl;

        public override void Bind(HardwareManager hwMgr)
        {
            m_Rfio8RxPreamp.Bind(hwMgr);
            // The rx hop RAM exists only on units driving an external switch box.
            if (null != m_Rfio8RxHopRamAddress)
            {
                m_Rfio8RxHopRamAddress.Bind(hwMgr);
                m_Rfio8RxHopRamData.Bind(hwMgr);
            }
            m_RFIO8AnalogIOControl = hwMgr.GetHardware("RFIO8AnalogIOControl") as RFIO8AnalogIOControl;
        }

        /// <summary>No port to the receiver and the preamp bypassed.</summary>
        public void DoOrderedInit()
        {
            m_RFIO8AnalogIOControl.EnableRxPort(-1);
            m_Rfio8RxPreamp.Set(0);
        }

        /// <summary>Routes the port to the receiver (INVALID routes none) with the preamp in or out.</summary>
        public void SetUpRxPath(ExternalSignalInput port, bool preampOn)
        {
            m_RFIO8AnalogIOControl.EnableRxPort((int)port);
            m_Rfio8RxPreamp.Set(preampOn ? 1 : 0);
        }

        /// <summary>
        /// Loads one hop per step from address 0: a word with the rx enable bit of the step's
        /// port (bit 3 of the port's nibble, ports 0-7; INVALID enables none), then a word with the
        /// preamp state. The shorter list sets the number of steps.
        /// </summary>
        public void LoadRxHopRam(ExternalSignalInput[] inputs, bool[] preampsOn)
        {
            int steps = System.Math.Min(inputs.Length, preampsOn.Length);
            uint[] hops = new uint[2 * steps];
            for (int i = 0; i < steps; i++)
            {
                int port = (int)inputs[i];
                hops[2 * i] = (port >= 0 && port < 8) ? (0x8u << (port << 2)) : 0u;
                hops[2 * i + 1] = preampsOn[i] ? 1u : 0u;
            }
            m_Rfio8RxHopRamAddress.Set(0);
            m_Rfio8RxHopRamData.Set(hops.Length, hops, 0);
        }
    }
}
