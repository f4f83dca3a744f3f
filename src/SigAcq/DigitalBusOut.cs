/*
 * Abstract base for digital bus output hardware, with an enabled flag that starts false and a FIFO
 * reset hook that does nothing unless overridden.
 */
namespace HADS.SigAcq
{
    public abstract class DigitalBusOut : LogicalMeasHW
    {
        private bool m_Enabled;

        public DigitalBusOut() : base()
        {
            m_Enabled = false;
        }

        public virtual bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public virtual void ResetMessengerFIFO()
        {
        }
    }
}
