// Stand-in for the receiver API's Feldspar block (outside HADS), the wideband IF board's receiver
// FPGA, as a plain simulated device: its status words are read through the receiver's driver port
// from the Feldspar control registers (receiver device, byte address 0x0200 on). The temperature
// word is the FPGA system monitor's 10-bit code, turned into degrees Celsius by its transfer
// function T = code * 503.975 / 1024 - 273.15.
namespace Agilent.CommonBaseband.HWControl
{
    public class Feldspar
    {
        private const uint ReceiverDevice = 1;
        private const uint StatusAddress = 0x0200;

        private readonly Port m_Port;

        public Feldspar(Port port)
        {
            m_Port = port;
        }

        /// <summary>Fills statusParams with that many status words, one register each.</summary>
        public void ReadStatus(int[] statusParams)
        {
            for (uint i = 0; i < statusParams.Length; i++)
                statusParams[i] = m_Port.ReadRegister(Port.BuildTarget(ReceiverDevice, 0, StatusAddress + 4 * i));
        }

        /// <summary>Degrees Celsius of the system monitor's temperature code.</summary>
        public static double ComputeTemperature(int adcValue)
        {
            return adcValue * 503.975 / 1024.0 - 273.15;
        }
    }
}
