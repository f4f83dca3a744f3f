/*
 * Carries every parameter of one capture-playback request as a mutable bag: channel and sample
 * window, gain compensation, output targets, capture context, generator and abort handling. The
 * constructor fills it and the properties allow later changes. The raw sample buffer is the one
 * value the constructor does not take, so it stays null until RawBuffer is assigned.
 */
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.DataMarshalling;
using Agilent.SAPhysics.CapturePlayback;

namespace HADS.SigAcq
{
    public class CapturePlaybackSettings
    {        
        private int m_Channel;
        /// <summary>
        /// Offset and Length are 64-bit, so a sample window beyond the int range can be expressed.
        /// </summary>
        private long m_Offset;
        private long m_Length;
        private CapturePlaybackDataSourceEnum m_DataSource;
        private double m_GainCompensation;
        /// <summary>
        /// OutputBuffer and ReadInfo are typed as object, and nothing here checks their runtime
        /// types, so the producer and consumer of these settings must agree on them.
        /// </summary>
        private object m_OutputBuffer;
        private object m_ReadInfo;
        private ArraySegmentEx<int> m_RawBuffer;
        private CaptureSettings m_CaptureSettings;
        private AbortHandler m_AbortHandler;    
        private DataMarshallingObject m_DataMarshaller;
        private DeepCaptureInfo m_CaptureInfo;
        private SacqGenerator m_Generator;
        
        /// <summary>
        /// Stores each argument as given, with no null or range checks; a null abortHandler or
        /// captureSettings is kept as null.
        /// </summary>
        public CapturePlaybackSettings(int channel, long offset, long length,
            CapturePlaybackDataSourceEnum dataSource, double gainCompensation, object outputBuffer, object readInfo,
            CaptureSettings captureSettings, DataMarshallingObject marshaller, DeepCaptureInfo cap,
            SacqGenerator generator, AbortHandler abortHandler)
        {
            m_Channel = channel;
            m_Offset = offset;
            m_Length = length;
            m_DataSource = dataSource;
            m_GainCompensation = gainCompensation;
            m_OutputBuffer = outputBuffer;
            m_ReadInfo = readInfo;
            m_CaptureSettings = captureSettings;
            m_AbortHandler = abortHandler;
            m_DataMarshaller = marshaller;
            m_CaptureInfo = cap;
            m_Generator = generator;
        }

        public int Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        public long Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public long Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public CapturePlaybackDataSourceEnum DataSource
        {
            get { return m_DataSource; }
            set { m_DataSource = value; }
        }

        public double GainCompensation
        {
            get { return m_GainCompensation; }
            set { m_GainCompensation = value; }
        }

        public object OutputBuffer
        {
            get { return m_OutputBuffer; }
            set { m_OutputBuffer = value; }
        }

        public object ReadInfo
        {
            get { return m_ReadInfo; }
            set { m_ReadInfo = value; }
        }

        /// <summary>
        /// Not set by the constructor; reading it before assignment returns null.
        /// </summary>
        public ArraySegmentEx<int> RawBuffer
        {
            get { return m_RawBuffer; }
            set { m_RawBuffer = value; }
        }

        public CaptureSettings CaptureSettings
        {
            get { return m_CaptureSettings; }
            set { m_CaptureSettings = value; }
        }

        public SacqGenerator Generator
        {
            get { return m_Generator; }
            set { m_Generator = value; }
        }

        public DeepCaptureInfo CaptureInfo
        {
            get { return m_CaptureInfo; }
            set { m_CaptureInfo = value; }
        }

        public AbortHandler AbortHandler
        {
            get { return m_AbortHandler; }
            set { m_AbortHandler = value; }
        }
    }
}
