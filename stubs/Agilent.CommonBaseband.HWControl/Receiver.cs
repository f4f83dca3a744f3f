// Stand-in for the receiver API's FPGA receiver object (outside HADS), as a plain simulated device:
// two receiver channels and the FPGA control block keep the settings written to them; the FPGA's
// registers and the Feldspar status are read through the driver port. Receiver
// events come from the driver port: a subscription is a port subscription on the receiver device
// (1), and the port's event bits are handed on as the receiver event that was subscribed.
using Agilent.CommonBaseband.DspLib;

namespace Agilent.CommonBaseband.HWControl
{
    public class Receiver
    {
        private const uint ReceiverDevice = 1;

        private readonly Port m_Port;
        private readonly ReceiverChannel[] m_Channels;
        private readonly RxFpga m_RxFpga;
        private readonly Feldspar m_Feldspar;

        /// <summary>
        /// Each channel's input runs at the ADC clock rate; the ADC invert setting starts as given.
        /// </summary>
        public Receiver(Port port, IFeldsparAlignment calibrator, double adcClockRate, double sandboxClockRate, double feldsparClockRate,
            double memoryClockRate, int memorySizeMB, bool invertAdcData, HardwareType type)
        {
            m_Port = port;
            m_Channels = new ReceiverChannel[] { new ReceiverChannel(adcClockRate), new ReceiverChannel(adcClockRate) };
            m_RxFpga = new RxFpga(port);
            m_Feldspar = new Feldspar(port);
            m_RxFpga.Adc.Invert = invertAdcData ? 1 : 0;
        }

        public ReceiverChannel[] Channels
        {
            get { return m_Channels; }
        }

        public RxFpga RxFpga
        {
            get { return m_RxFpga; }
        }

        public Feldspar Feldspar
        {
            get { return m_Feldspar; }
        }

        public void EventSubscribe(ReceiverEventDelegate handler, ReceiverEvents receiverEvent, bool clear)
        {
            m_Port.EventSubscribe(delegate(object sender, PortEventArgs e) { handler(this, new ReceiverEventArgs(receiverEvent)); },
                ReceiverDevice, (int)receiverEvent, clear, handler);
        }
    }
}
