// Stand-in for the receiver API's Feldspar block (outside HADS), the wideband IF board's receiver
// FPGA, as a plain simulated device: its status words are read through the receiver's driver port
// from the Feldspar control registers (receiver device, byte address 0x0200 on). The temperature
// word is the FPGA system monitor's 10-bit code, turned into degrees Celsius by its transfer
// function T = code * 503.975 / 1024 - 273.15. Its mode A, OFDM and second filter mode settings keep
// what is written; Apply sends them, which the simulated device needs no more for. So do the
// offsets its output A adds to the I and Q samples.
namespace Agilent.CommonBaseband.HWControl
{
    public class Feldspar
    {
        private const uint ReceiverDevice = 1;
        private const uint StatusAddress = 0x0200;

        private readonly Port m_Port;
        private readonly ModeASettings m_ModeA = new ModeASettings();
        private readonly OfdmSettings m_Ofdm = new OfdmSettings();
        private readonly FilterMode2Settings m_FilterMode2 = new FilterMode2Settings();

        public class ModeASettings
        {
            /// <summary>Output format of the block (0: time-domain samples).</summary>
            public int OutputType { get; set; }
        }

        public class OfdmSettings
        {
            /// <summary>Samples back from the block start the OFDM (FFT) window begins.</summary>
            public int Offset { get; set; }
        }

        public class FilterMode2Settings
        {
            /// <summary>Function code of the second filter stage.</summary>
            public int Function { get; set; }
        }

        public Feldspar(Port port)
        {
            m_Port = port;
        }

        public ModeASettings ModeA
        {
            get { return m_ModeA; }
        }

        public OfdmSettings Ofdm
        {
            get { return m_Ofdm; }
        }

        public FilterMode2Settings FilterMode2
        {
            get { return m_FilterMode2; }
        }

        public void Apply(bool force)
        {
        }

        public class OutputOffset
        {
            public int I { get; set; }

            public int Q { get; set; }
        }

        private readonly OutputOffset m_OffsetOutA = new OutputOffset();

        public OutputOffset OffsetOutA
        {
            get { return m_OffsetOutA; }
        }

        public void Apply()
        {
            Apply(false);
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
