using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// One acquisition of a list sequence: its trigger, its I/Q capture (points, sample rate, IF
    /// bandwidth, channel filter, centre frequency and the capture memory segment it goes to), the
    /// time it lasts and the recovery the next acquisition waits, the front-end gain it runs at,
    /// the trigger output it drives, the tail-compensation polynomial and the power accumulations
    /// made during it. copyFrom takes over every setting of another acquisition, so the receiver
    /// can keep the previous one while it sets up the next.
    /// </summary>
    public class SacqListSeqAcqConfig
    {
        private SacqTriggerConfig m_TriggerConfig = new SacqTriggerConfig();
        private SacqListSeqPowerAccConfig[] m_PowerAccumulations = new SacqListSeqPowerAccConfig[0];

        public SacqTriggerConfig TriggerConfig
        {
            get { return m_TriggerConfig; }
            set { m_TriggerConfig = value; }
        }

        public SacqListSeqPowerAccConfig[] PowerAccumulations
        {
            get { return m_PowerAccumulations; }
            set { m_PowerAccumulations = value; }
        }

        /// <summary>Power accumulations in use (at most PowerAccumulations.Length).</summary>
        public int NumPowerAccumulations { get; set; }

        /// <summary>I/Q points to capture.</summary>
        public int AcquisitionPoints { get; set; }

        /// <summary>I/Q sample rate in samples per second.</summary>
        public double SampleRate { get; set; }

        public double IFBW { get; set; }

        /// <summary>Frequency the acquisition is tuned to, in Hz.</summary>
        public double CenterFrequency { get; set; }

        /// <summary>Length of the acquisition from its trigger, in seconds.</summary>
        public double AcquisitionTime { get; set; }

        /// <summary>Time after the acquisition before the next one may trigger, in seconds.</summary>
        public double AcquisitionRecovery { get; set; }

        /// <summary>Gain of the front end at this acquisition, in dB.</summary>
        public double FeGainPoint { get; set; }

        /// <summary>True when the front end is set as for the acquisition before.</summary>
        public bool SameAsPrevFrontEnd { get; set; }

        public CaptureType CaptureType { get; set; }

        /// <summary>Capture memory the I/Q data is written to.</summary>
        public CaptureSegment CaptureSegment { get; set; }

        /// <summary>What the receiver's first trigger output shows during the acquisition.</summary>
        public TriggerOutType Trigger1Output { get; set; }

        /// <summary>True drives the internal sync trigger onto the receiver's third trigger output.</summary>
        public bool InternalTriggerOutput { get; set; }

        /// <summary>Cubic tail-compensation polynomial in dB, lowest order first (null: none).</summary>
        public double[] TailData { get; set; }

        public ChannelFilterShapeEnum ChannelFilterShape { get; set; }

        public double ChannelFilterAlpha { get; set; }

        public double ChannelFilterBandwidth { get; set; }

        public int ChannelFilterTapCount { get; set; }

        /// <summary>Delay of a user filter, in taps.</summary>
        public double ChannelFilterDelay { get; set; }

        public double[] ChannelFilterTaps { get; set; }

        /// <summary>Takes over every setting of source; the trigger settings are copied into this acquisition's own trigger config.</summary>
        public void copyFrom(SacqListSeqAcqConfig source)
        {
            if (source.m_TriggerConfig != null && m_TriggerConfig != null)
                m_TriggerConfig.copyFrom(source.m_TriggerConfig);
            m_PowerAccumulations = (SacqListSeqPowerAccConfig[])source.m_PowerAccumulations.Clone();
            NumPowerAccumulations = source.NumPowerAccumulations;
            AcquisitionPoints = source.AcquisitionPoints;
            SampleRate = source.SampleRate;
            IFBW = source.IFBW;
            CenterFrequency = source.CenterFrequency;
            AcquisitionTime = source.AcquisitionTime;
            AcquisitionRecovery = source.AcquisitionRecovery;
            FeGainPoint = source.FeGainPoint;
            SameAsPrevFrontEnd = source.SameAsPrevFrontEnd;
            CaptureType = source.CaptureType;
            CaptureSegment = source.CaptureSegment;
            Trigger1Output = source.Trigger1Output;
            InternalTriggerOutput = source.InternalTriggerOutput;
            TailData = source.TailData;
            ChannelFilterShape = source.ChannelFilterShape;
            ChannelFilterAlpha = source.ChannelFilterAlpha;
            ChannelFilterBandwidth = source.ChannelFilterBandwidth;
            ChannelFilterTapCount = source.ChannelFilterTapCount;
            ChannelFilterDelay = source.ChannelFilterDelay;
            ChannelFilterTaps = source.ChannelFilterTaps;
        }
    }
}
