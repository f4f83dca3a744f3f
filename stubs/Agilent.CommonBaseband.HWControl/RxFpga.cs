// Stand-in for the receiver API's receiver FPGA control block (outside HADS), as a plain simulated
// device: its ADC settings keep what is written; Apply commits them, which on the simulated device
// has nothing further to push. Its version register is read through the receiver's driver port as
// the first receiver register (receiver device, byte address 0).
namespace Agilent.CommonBaseband.HWControl
{
    public class RxFpga
    {
        public class AdcSettings
        {
            /// <summary>1 inverts the ADC data, 0 passes it as is.</summary>
            public int Invert { get; set; }
        }

        /// <summary>A read-only register of the FPGA, read through the driver port.</summary>
        public class Register
        {
            private readonly Port m_Port;
            private readonly uint m_Target;

            public Register(Port port, uint target)
            {
                m_Port = port;
                m_Target = target;
            }

            public uint Read()
            {
                return (uint)m_Port.ReadRegister(m_Target);
            }
        }

        private readonly AdcSettings m_Adc = new AdcSettings();
        private readonly Register m_Version;

        public RxFpga(Port port)
        {
            m_Version = new Register(port, Port.BuildTarget(1, 0, 0));
        }

        /// <summary>The FPGA's revision register.</summary>
        public Register Version
        {
            get { return m_Version; }
        }

        public AdcSettings Adc
        {
            get { return m_Adc; }
        }

        public void Apply(bool force)
        {
        }
    }
}
