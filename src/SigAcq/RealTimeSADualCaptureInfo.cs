using System;
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class RealTimeSADualCaptureInfo : RealTimeSACaptureInfo
    {
        private List<RealTimeSACaptureInfo> m_RealTimeSACaptureInfos;
        private int m_SingleDifFrequencyBins;
        private int m_DisplayFrequencyBins;
        private int m_EdgeFrequencyBinsOffset;
        private int m_CenterFrequencyBinsOffset;
        public RealTimeSADualCaptureInfo()
        {
            m_RealTimeSACaptureInfos = new List<RealTimeSACaptureInfo>();
        }

        public override IFTypes IFType
        {
            get
            {
                // Needs more than one sub-capture or it throws; the setter updates each
                // sub-capture.
                if (m_RealTimeSACaptureInfos.Count > 1)
                {
                    return m_RealTimeSACaptureInfos[0].IFType;
                }
                else
                {
                    throw new Exception("No subcaptures available");
                }
            }
            set
            {
                foreach (RealTimeSACaptureInfo info in m_RealTimeSACaptureInfos)
                {
                    info.IFType = value;
                }
            }
        }

        public override int[] CaptureSize
        {
            get
            {
                // Uses the two-slot array allocated by the base constructor. Both slots are zeroed
                // and then summed over enabled sub-captures, so 1000 and 1200 samples on channel 0
                // give 2200.
                for (int i = 0; i < m_CaptureSize.Length; i++)
                    m_CaptureSize[i] = 0;

                // total the size of each raw channel
                for (int i = 0; i < this.m_RealTimeSACaptureInfos.Count; i++)
                {
                    if (m_RealTimeSACaptureInfos[i].IsChannelEnabled(0))
                    {
                        // Each enabled sub-capture contributes its full size, with no 256-sample
                        // reduction.
                        m_CaptureSize[0] += m_RealTimeSACaptureInfos[i].CaptureSize[0];
                    }
                    if (m_RealTimeSACaptureInfos[i].IsChannelEnabled(1))
                    {
                        m_CaptureSize[1] += m_RealTimeSACaptureInfos[i].CaptureSize[1];
                    }
                }

                // Returns the shared array itself, so the next read overwrites values a caller
                // still holds.
                return base.CaptureSize;
            }
        }

        public override int ActiveChannels
        {
            get
            {
                // A plain sum of the sub-captures' counts, for example 2 + 2 = 4, which equals
                // MaxChannels.
                int chans = 0;
                foreach (RealTimeSACaptureInfo capInfo in this.m_RealTimeSACaptureInfos)
                {
                    chans += capInfo.ActiveChannels;
                }

                // Do not account for the raw channels, since our external attenuator style single
                // measurement will not be changing any display params.
                return chans;
            }
            set
            {
                // Always throws; the count only follows the sub-captures.
                throw new Exception("Can not change number of active channels");
            }
        }

        public override int MaxChannels
        {
            get
            {
                return (2 * 2);
            }
        }

        public List<RealTimeSACaptureInfo> RealTimeSACaptureInfos
        {
            get { return this.m_RealTimeSACaptureInfos; }
        }

        public int SingleDifFrequencyBins
        {
            get { return m_SingleDifFrequencyBins; }
            set { m_SingleDifFrequencyBins = value; }
        }

        public int DisplayFrequencyBins
        {
            get { return m_DisplayFrequencyBins; }
            set { m_DisplayFrequencyBins = value; }
        }

        public int EdgeFrequencyBinsOffset
        {
            get { return m_EdgeFrequencyBinsOffset; }
            set { m_EdgeFrequencyBinsOffset = value; }
        }

        public int CenterFrequencyBinsOffset
        {
            get { return m_CenterFrequencyBinsOffset; }
            set { m_CenterFrequencyBinsOffset = value; }
        }

        public override bool IsChannelEnabled(UInt32 num)
        {
            bool enabled = false;

            // With any list size other than two, every channel reads as disabled, and numbers
            // above 3 are always disabled.
            if (m_RealTimeSACaptureInfos.Count == 2)
            {
                switch (num)
                {
                    case 0: // 0, I
                        // Channel 0 depends only on the first sub-capture, so it can be enabled
                        // while the second sub-capture has that channel off.
                        enabled = (m_RealTimeSACaptureInfos[0].IsChannelEnabled(0));
                        break;
                    case 1: // 1, Q
                        enabled = (m_RealTimeSACaptureInfos[0].IsChannelEnabled(1));
                        break;
                    case 2: // 0, raw I
                        enabled = (m_RealTimeSACaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 3: // 1, raw Q
                        enabled = (this.m_RealTimeSACaptureInfos[1].IsChannelEnabled(1));
                        break;
                    default:
                        enabled = false;
                        break;
                }
            }

            return enabled;
        }
    }
}
