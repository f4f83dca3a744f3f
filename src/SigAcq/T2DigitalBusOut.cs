using HADS.Hardware.HwUtils;
using Agilent.Physics;
using TelesIntf.SignalSystemUtils;

namespace HADS.SigAcq
{
    public class T2DigitalBusOut : DigitalBusOut
    {

       public T2DigitalBusOut() : base()
        {
            // Null until configured; while it is unbound the Enabled setter only clears the flag.
            DigitalBusOutSelect = null;
        }
        /// <summary>
        /// enabled
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Cleared first, so Enabled reads true only after the output select has been
                // written for the stream.
                base.Enabled = false;
                if ((DigitalBusOutSelect != null) && (DigitalBusOutSelect.Bound))
                {
                    if (value)
                    {
                        // message FIFO has to be reset for digital bus data valid
                        if ((DigitalBusMessengerFifoReset != null) && (DigitalBusMessengerFifoReset.Bound))
                        {
                            // Pulses reset high then low, clearing the FIFO before the stream is
                            // selected so old messages are not sent as valid data.
                            DigitalBusMessengerFifoReset.Set((byte)0x01);
                            DigitalBusMessengerFifoReset.Set((byte)0x00);
                        }
                        DigitalBusOutSelect.Set((byte)MessengerSource.RxModuleExtStream0);
                        base.Enabled= true;
                    }
                    else //!value
                    {
                        DigitalBusOutSelect.Set((byte)MessengerSource.Off);
                    }
                }
            }
        } // Enabled

        // Messenger FIFO flow control signals
        public ManagedLatch DigitalBusOutSelect, DigitalBusMessengerFifoReset, DigitalBusMessengerFifoFull;

        /// <summary>
        /// binds
        /// </summary>
        /// <param name="hwMgr">the hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Unlike the trigger class, this does not call base.Bind, and it assumes all three
            // latches are non-null.
            DigitalBusOutSelect.Bind(hwMgr);
            DigitalBusMessengerFifoReset.Bind(hwMgr);
            DigitalBusMessengerFifoFull.Bind(hwMgr);
        }

        /// <summary>
        /// Methods which are specific to module instance. 
        /// </summary>
        public override void Init()
        {
            // Goes through the setter, so the output select is written Off when it is bound.
            Enabled = false;
        }

        /// <summary>
        /// resets messenger to FIFO
        /// </summary>
        public override void ResetMessengerFIFO()
        {

            // resets message FIFO only if the messenger is enabled and if
            // messenger FIFO is full

            if (Enabled && ((DigitalBusMessengerFifoReset != null) && (DigitalBusMessengerFifoReset.Bound))
                && ((DigitalBusMessengerFifoFull != null) && (DigitalBusMessengerFifoFull.Bound)))
            {
                int value = 0;
                // Reset only when the full flag reads 1; any other value leaves the FIFO alone.
                DigitalBusMessengerFifoFull.Get(ref value);
                if (value == 0x01)
                {
                    DigitalBusMessengerFifoReset.Set((byte)0x01);
                    DigitalBusMessengerFifoReset.Set((byte)0x00);
                }
            }

        }

        /// <summary>
        /// Values are the select codes written to DigitalBusOutSelect; only Off and
        /// RxModuleExtStream0 are ever written here.
        /// </summary>
        private enum MessengerSource
        {
            Off = 0x0,
            RxModuleExtStream0 = 0x1,   // messenger will get stream 0
            RxModuleExtStream1 = 0x2,   // messenger gets stream 1, not acceptable from the GUI
            DifModuleReconStream = 0x3  // messenger gets recon stream
        };
    }


}
