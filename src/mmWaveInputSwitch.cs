using System;

namespace HADS
{
    /// <summary>
    /// Input switch in front of the millimetre-wave path: it routes the input to the RF path, or
    /// to the high band through the preamp or straight through. The position code is written to
    /// SwitchLatch.
    /// </summary>
    public class mmWaveInputSwitch : LogicalMeasHW
    {
        public enum HiLowBandSwitchEnum
        {
            RF = 0,
            mmWavePreamp = 1,
            mmWaveThru = 2
        }

        public ManagedLatch SwitchLatch;

        /// <summary>
        /// Gain of the preamp route in dB, from the hardware description.
        /// </summary>
        public double PreampRouteGain;

        private HiLowBandSwitchEnum m_SwitchPosition = HiLowBandSwitchEnum.RF;

        /// <summary>
        /// A write is skipped when the switch already sits at the position, unless Sync is set.
        /// </summary>
        public HiLowBandSwitchEnum SwitchPosition
        {
            get { return m_SwitchPosition; }
            set
            {
                if ((value != m_SwitchPosition) || m_sync)
                {
                    if (!SwitchLatch.Set((UInt32)value))
                        throw new Exception("mmWaveInputSwitch.SwitchPosition - Failed to write latch: " + SwitchLatch.Name);
                    m_SwitchPosition = value;
                }
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            SwitchLatch.Bind(hardwareManager);
        }
    }
}
