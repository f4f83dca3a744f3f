// Stand-in for the native PSoC3 programmer (outside HADS; programming a device over JTAG is not
// rebuilt): like XsvfHandler it shifts the hex image out through the JTAG port latch; the chain
// position, counted from 1, must lie inside the chain. Returns 0 on success, 3 for a bad chain
// position.
using HADS;

namespace Agilent.Physics.RawHardware
{
    public class PSoC3HexJtagParser
    {
        private readonly ManagedEepromLatch m_JtagPort;

        public PSoC3HexJtagParser(ManagedEepromLatch jtagPort)
        {
            m_JtagPort = jtagPort;
        }

        public int PsocJtagProgram(string sourceFile, int numChainDevices, int deviceChainPosition)
        {
            if (deviceChainPosition < 1 || deviceChainPosition > numChainDevices)
                return 3;
            return XsvfHandler.ShiftOut(sourceFile, m_JtagPort);
        }
    }
}
