/*
 * Describes one acquisition of up to two channels: how many are active, the per-channel capture
 * sizes, the IF type, gain compensation and the generator. A channel counts as enabled when its
 * number is below ActiveChannels. Derived classes override the virtual members to present several
 * acquisitions as one.
 */
using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class DeepCaptureInfo
    {
        protected int[] m_CaptureSize;
        private int m_ActiveChannels;
        private IFTypes m_IFType;
        private double m_ReceiverGainCompensation;
        private bool m_InternalCapture;
        private SacqGenerator m_Generator;
        private bool m_IsDualAcquisition;

        public DeepCaptureInfo()
        {
            m_ActiveChannels = 0;
            // One size slot per channel. CaptureSize hands out this same array, so a caller that
            // writes into it changes this object.
            m_CaptureSize = new int[2];
            m_InternalCapture = true;
            m_IsDualAcquisition = false;
        }

        public virtual int ActiveChannels
        {
            get { return m_ActiveChannels; }
            set { m_ActiveChannels = value; }
        }

        public virtual IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        public double ReceiverGainCompensation
        {
            get { return m_ReceiverGainCompensation; }
            set { m_ReceiverGainCompensation = value; }
        }

        public bool InternalCapture
        {
            get { return m_InternalCapture; }
            set { m_InternalCapture = value; }
        }

        public SacqGenerator Generator
        {
            get { return m_Generator; }
            set { m_Generator = value; }
        }

        public bool IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }

        public virtual int[] CaptureSize
        {
            get { return m_CaptureSize; }
        }

        public virtual int MaxChannels
        {
            get { return 2; }
        }

        /// <summary>
        /// Checks if channel is enabled for capture, invalid channel number returns enabled = false
        /// </summary>
        /// <param name="num">Channel Number</param>
        /// <returns>True if channel is enabled for capture else false</returns>
        public virtual bool IsChannelEnabled(UInt32 num)
        {
            // Both operands widen to long. With ActiveChannels of 1 only channel 0 is enabled, and
            // with 0 or a negative count no channel is.
            if ((num) < m_ActiveChannels)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
