using Agilent.Physics;

namespace HADS
{
    public class RFIO8Leds : LogicalMeasHW
    {
        public ManagedLatch m_Rfio8XmtLeds;
        public ManagedLatch m_Rfio8RcvLedsAll;
        public ManagedLatch m_Rfio8FpLedsAll;
        public ManagedLatch m_Rfio8ConnectionStatusWatchDogKick;
        public ManagedLatch m_Rfio8ConnectionStatusWatchDogDisable;
        /// <summary>
        /// Get the latch addresses 
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_Rfio8XmtLeds.Bind(hwMgr);
            m_Rfio8RcvLedsAll.Bind(hwMgr);
            m_Rfio8FpLedsAll.Bind(hwMgr);
            m_Rfio8ConnectionStatusWatchDogKick.Bind(hwMgr);
            m_Rfio8ConnectionStatusWatchDogDisable.Bind(hwMgr);
        }

        /// <summary>
        /// Start the led's with kick code, and turn them all off
        /// </summary>
        public void DoOrderedInit()
        {
            UsbConnectionStatusForceOn();
            SetAllLeds(0);
        }

        /// <summary>
        /// Turn all the rfio led's on or off - they are either 
        ///   on or off, but we keep the xmt/rcv and fp leds seperate
        ///   to ensure their exclusivity.
        /// </summary>
        /// <param name="val"></param>
        public void SetAllLeds(int val)
        {
            m_Rfio8FpLedsAll.Set(val);
        }

        /// <summary>
        /// Turn the fp Transmit led on.
        /// </summary>
        /// <param name="val"></param>
        public void SetXmtLeds(int val)
        {
            m_Rfio8XmtLeds.Set(val);
        }

        public void SetRcvLeds(ExternalSignalInput sigInput)
        {
            if (sigInput == ExternalSignalInput.INVALID)
            {
                m_Rfio8RcvLedsAll.Set(0);
            }
            else
            {
                int val = (int)sigInput;
                // Each input sets one bit at its enum value, so only one receive LED is lit at a
                // time.
                m_Rfio8RcvLedsAll.Set(1 << val);
            }
        }

        /// <summary>
        /// Kick the watch dog to enable the status leds.
        /// </summary>
        public void UsbConnectionStatusForceOn()
        {
            // Make sure the watchdog is disabled, so we can kick it on...
            m_Rfio8ConnectionStatusWatchDogDisable.Set(0x0);
            // Kick it on.
            m_Rfio8ConnectionStatusWatchDogKick.Set(0x1);
            // tests may show if we need to hold the kick even a bit.
            m_Rfio8ConnectionStatusWatchDogKick.Set(0x0);
            // The watchdog is disabled again after the kick, leaving the status LEDs forced on.
            m_Rfio8ConnectionStatusWatchDogDisable.Set(0x1);
        }
    }
}
