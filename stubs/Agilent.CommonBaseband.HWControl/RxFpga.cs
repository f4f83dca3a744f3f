// Stand-in for the receiver API's receiver FPGA control block (outside HADS), as a plain simulated
// device: its ADC settings keep what is written; Apply commits them, which on the simulated device
// has nothing further to push.
namespace Agilent.CommonBaseband.HWControl
{
    public class RxFpga
    {
        public class AdcSettings
        {
            /// <summary>1 inverts the ADC data, 0 passes it as is.</summary>
            public int Invert { get; set; }
        }

        private readonly AdcSettings m_Adc = new AdcSettings();

        public AdcSettings Adc
        {
            get { return m_Adc; }
        }

        public void Apply(bool force)
        {
        }
    }
}
