namespace HADS
{
    /// <summary>
    /// Hop RAM of the front-end controller: one front-end route word per sweep segment, stepped
    /// through by the controller at each segment of the sweep. The word of a segment is the front
    /// end's route latch setting for the segment's mixer band with the ECal, preamp and electronic
    /// attenuator routes in effect.
    /// </summary>
    public class SAFecHopRam : LogicalMeasHW
    {
        public ManagedLatch HopRamAddressLatch;
        public ManagedLatch HopRamDataLatch;
        public ManagedLatch HopRamStopLatch;
        public ManagedLatch HopRamResetLatch;

        private SAFrontEnd m_FrontEnd;

        public override void Bind(HardwareManager hwMgr)
        {
            HopRamAddressLatch.Bind(hwMgr);
            HopRamDataLatch.Bind(hwMgr);
            HopRamStopLatch.Bind(hwMgr);
            HopRamResetLatch.Bind(hwMgr);
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as SAFrontEnd;
        }

        /// <summary>
        /// Writes the route word of the segment at its index and moves the stop address one past
        /// it. Without a front end nothing is written.
        /// </summary>
        public void SetupSweep(SweepSegmentInfo segment)
        {
            if (null == m_FrontEnd)
            {
                return;
            }
            uint word = m_FrontEnd.GetFERouteLatchSetting(m_FrontEnd.ECalRoute, m_FrontEnd.PreampRoute,
                                                          m_FrontEnd.ElecAttenRoute, segment.MixFreqBandRoute);
            HopRamAddressLatch.Set((uint)segment.Index);
            HopRamDataLatch.Set(word);
            HopRamStopLatch.Set((uint)(segment.Index + 1));
        }

        /// <summary>Strobes the hop pointer back to the first segment.</summary>
        public void ResetSweep()
        {
            HopRamResetLatch.Set(1);
        }
    }
}
