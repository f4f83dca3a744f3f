using System;

namespace HADS
{
    /// <summary>
    /// Conducted filter bank of the EMI RF preselector: fixed band-pass filters, one per conducted
    /// band, chosen through the conducted path select latch. Nothing on this path is tuned.
    /// </summary>
    public class ConductedFilterControl : LogicalMeasHW
    {
        public ManagedLatch CondPathSelectLatch;

        /// <summary>
        /// Starts as Bogus so that the first real band always differs from the cache and reaches
        /// the latch.
        /// </summary>
        protected RFPresel_BandLockEnum m_FilterBandSelected = RFPresel_BandLockEnum.Bogus;

        private static readonly RFPresel_BandLockEnum[] sm_ConductedBands =
        {
            RFPresel_BandLockEnum.Conducted150KHz1MHz,
            RFPresel_BandLockEnum.Conducted1MHz3MHz,
            RFPresel_BandLockEnum.Conducted2MHz5MHz,
            RFPresel_BandLockEnum.Conducted5MHz8MHz,
            RFPresel_BandLockEnum.Conducted8MHz11MHz,
            RFPresel_BandLockEnum.Conducted11MHz14MHz,
            RFPresel_BandLockEnum.Conducted14MHz17MHz,
            RFPresel_BandLockEnum.Conducted17MHz20MHz,
            RFPresel_BandLockEnum.Conducted20MHz24MHz,
            RFPresel_BandLockEnum.Conducted24MHz28MHz,
            RFPresel_BandLockEnum.Conducted28MHz31MHz
        };

        /// <summary>The conducted bands in filter order; a band's path code is its position + 1.</summary>
        protected virtual RFPresel_BandLockEnum[] ConductedBands
        {
            get { return sm_ConductedBands; }
        }

        /// <summary>
        /// Selects the filter of a conducted band. Any other band is cached but leaves the latch as
        /// it was.
        /// </summary>
        public virtual RFPresel_BandLockEnum BandSelect
        {
            get { return m_FilterBandSelected; }
            set
            {
                if (m_FilterBandSelected != value || m_sync)
                {
                    m_FilterBandSelected = value;
                    int filter = Array.IndexOf(ConductedBands, value);
                    if (filter >= 0)
                    {
                        CondPathSelectLatch.Set((uint)(filter + 1));
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            CondPathSelectLatch.Bind(hwMgr);
        }

        /// <summary>Selects the filter of each active conducted RF preselector segment of the sweep segment.</summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            foreach (RFPreselectorSegment rfSegment in segment.RFPreselectorSegments)
            {
                if (rfSegment.RFPreselectorActive && rfSegment.Band.ToString().Contains("Conducted"))
                {
                    BandSelect = rfSegment.Band;
                }
            }
        }
    }
}
