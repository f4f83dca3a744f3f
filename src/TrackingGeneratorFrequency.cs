using HADS.TrackingGeneratorEnums;

namespace HADS
{
    /// <summary>
    /// The frequency-band switch of the tracking generator: the band (RF band 0, microwave bands
    /// 1 to 4) is written as its number to the band-select latch.
    /// </summary>
    public class TrackingGeneratorFrequency : LogicalMeasHW
    {
        public ManagedLatch BandSelectLatch;

        /// <summary>Starts invalid, so the first band set is always written.</summary>
        private FrequencyBandEnum m_FrequencyBand = FrequencyBandEnum.InvalidBand;

        public FrequencyBandEnum FrequencyBand
        {
            get { return m_FrequencyBand; }
            set
            {
                if (m_FrequencyBand != value)
                {
                    m_FrequencyBand = value;
                    if (value != FrequencyBandEnum.InvalidBand)
                        BandSelectLatch.Set((byte)value);
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            BandSelectLatch.Bind(hwMgr);
        }
    }
}
