using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class DualDeepCaptureInfo : DeepCaptureInfo
    {
        private List<DeepCaptureInfo> m_DeepCaptureInfos;
        private long[] m_SampleOffsets;
        private double[] m_DeltaFreqs;
        private double[] m_FeldsparDelays;
        private CalibrationFilterType m_FilterType;
        private double m_SampleRate;
        private double m_PhaseDeltaFactor;
        private bool m_SpectralInversion;
        private int m_ReferenceBin;
        
        public DualDeepCaptureInfo()
        {
            m_DeepCaptureInfos = new List<DeepCaptureInfo>();
            this.m_CaptureSize = new int[2 * 3];
        }

        public List<DeepCaptureInfo> CaptureInfos
        {
            get { return this.m_DeepCaptureInfos; }
        }

        public override IFTypes IFType
        {
            get
            {
                // Needs more than one sub-capture, otherwise it throws. The setter writes to every
                // sub-capture and does nothing when the list is empty.
                if (m_DeepCaptureInfos.Count > 1)
                {
                    return m_DeepCaptureInfos[0].IFType;
                }
                else
                {
                    throw new Exception("No subcaptures available");
                }
            }
            set
            {
                foreach (DeepCaptureInfo info in m_DeepCaptureInfos)
                {
                    info.IFType = value;
                }
            }
        }

        public override int[] CaptureSize
        {
            get
            {
                // Rebuilt from zero on every read, so totals never accumulate across calls.
                for (int i = 0; i < m_CaptureSize.Length; i++)
                    m_CaptureSize[i] = 0;

                // total the size of each raw channel
                for (int i = 0; i < this.m_DeepCaptureInfos.Count; i++)
                {
                    if (m_DeepCaptureInfos[i].IsChannelEnabled(0))
                    {
                        // Each enabled sub-capture adds its size less 256. With two sub-captures
                        // of 1000 samples on channel 0, slot 0 becomes 744 + 744 = 1488, while
                        // slots 2 and 4 keep 1000.
                        m_CaptureSize[0] += m_DeepCaptureInfos[i].CaptureSize[0] - 256;
                    }
                    if (m_DeepCaptureInfos[i].IsChannelEnabled(1))
                    {
                        m_CaptureSize[1] += m_DeepCaptureInfos[i].CaptureSize[1] - 256;
                    }
                    // Raw slots are filled whether or not the channel is enabled. A third
                    // sub-capture would index slot 6 and throw IndexOutOfRangeException.
                    m_CaptureSize[2 + (i * 2)] = m_DeepCaptureInfos[i].CaptureSize[0];
                    m_CaptureSize[2 + (i * 2) + 1] = m_DeepCaptureInfos[i].CaptureSize[1];                    
                }

                // Returns the same shared array that was just filled, so a later read overwrites
                // what an earlier caller holds.
                return base.CaptureSize;
            }
        }

        public override int ActiveChannels
        {
            get
            {
                // Sums the sub-captures' counts, then adds the raw channels: a total of 2 becomes
                // 3 and 4 becomes 6, the MaxChannels value. Any other total is returned unchanged.
                int chans = 0;
                foreach (DeepCaptureInfo capInfo in this.m_DeepCaptureInfos)
                {
                    chans += capInfo.ActiveChannels;
                }

                // account for the raw channels
                if (chans == 2)
                    chans++;
                else if (chans == 4)
                    chans += 2;

                return chans;
            }
            set
            {
                // Always throws, because the count is derived from the sub-captures.
                throw new Exception("Can not change number of active channels");
            }
        }

        public override int MaxChannels
        {
            get
            {
                return 2 * 3;
            }
        }

        public long[] SampleOffsets
        {
            get { return m_SampleOffsets; }
            set { m_SampleOffsets = value; }
        }

        public double[] DeltaFreqs
        {
            get { return m_DeltaFreqs; }
            set { m_DeltaFreqs = value; }
        }

        public double[] FeldsparDelays
        {
            get { return m_FeldsparDelays; }
            set { m_FeldsparDelays = value; }
        }

        public CalibrationFilterType FilterType
        {
            get { return m_FilterType; }
            set { m_FilterType = value; }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public double PhaseDeltaFactor
        {
            get { return m_PhaseDeltaFactor; }
            set {m_PhaseDeltaFactor = value; }
        }

        public bool SpectralInversion
        {
            get { return m_SpectralInversion; }
            set {m_SpectralInversion = value; }
        }

        public int ReferenceBin
        {
            get { return m_ReferenceBin; }
            set { m_ReferenceBin = value; }
        }

        public override bool IsChannelEnabled(UInt32 num)
        {
            bool enabled = false;

            // With any list size other than exactly two, every channel reports as disabled.
            if (m_DeepCaptureInfos.Count == 2)
            {
                switch (num)
                {
                    case 0: // 0, I
                        enabled = (m_DeepCaptureInfos[0].IsChannelEnabled(0) && m_DeepCaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 1: // 1, Q
                        enabled = (m_DeepCaptureInfos[0].IsChannelEnabled(1) && m_DeepCaptureInfos[1].IsChannelEnabled(1));
                        break;
                    case 2: // 0, raw I
                        enabled = (m_DeepCaptureInfos[0].IsChannelEnabled(0));
                        break;
                    case 3: // 1, raw Q
                        enabled = (m_DeepCaptureInfos[0].IsChannelEnabled(1));
                        break;
                    case 4: // 2, raw I
                        enabled = (m_DeepCaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 5: // 3, raw Q
                        enabled = (m_DeepCaptureInfos[1].IsChannelEnabled(1));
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
