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

        private RFIO8AnalogIOControl m_RFIO8AnalogIOControl;

        public override void Bind(HardwareManager hwMgr)
        {
            m_Rfio8RxPreamp.Bind(hwMgr);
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
    }
}
