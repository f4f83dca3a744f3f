using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// What the hardware actually set up for an acquisition: IF path and bandwidth, sample period,
    /// decimation and data packing. Derived results add the acquired data.
    /// </summary>
    public class SacqBaseResult
    {
        private double m_ActualIFBW;
        private IFTypes m_ActualIFType;
        private double m_ActualSamplePeriod;
        private int m_ActualVideoDecimation = 1;
        private int m_DecimationRatio = 1;
        private bool m_BitPacking32Bits;
        private int m_MinNumberOfFFTs;
        private int m_IfBwDelay;

        /// <summary>IF bandwidth set up, in Hz.</summary>
        public double ActualIFBW
        {
            get { return m_ActualIFBW; }
            set { m_ActualIFBW = value; }
        }

        public IFTypes ActualIFType
        {
            get { return m_ActualIFType; }
            set { m_ActualIFType = value; }
        }

        /// <summary>Time between output samples, in seconds.</summary>
        public double ActualSamplePeriod
        {
            get { return m_ActualSamplePeriod; }
            set { m_ActualSamplePeriod = value; }
        }

        public int ActualVideoDecimation
        {
            get { return m_ActualVideoDecimation; }
            set { m_ActualVideoDecimation = value; }
        }

        /// <summary>Total decimation from the ADC rate to the output rate.</summary>
        public int DecimationRatio
        {
            get { return m_DecimationRatio; }
            set { m_DecimationRatio = value; }
        }

        /// <summary>True when each output sample is packed into 32 bits.</summary>
        public bool BitPacking32Bits
        {
            get { return m_BitPacking32Bits; }
            set { m_BitPacking32Bits = value; }
        }

        public int MinNumberOfFFTs
        {
            get { return m_MinNumberOfFFTs; }
            set { m_MinNumberOfFFTs = value; }
        }

        /// <summary>Delay of the IF bandwidth filter, in samples.</summary>
        public int IfBwDelay
        {
            get { return m_IfBwDelay; }
            set { m_IfBwDelay = value; }
        }

        /// <summary>
        /// Copies the base fields of source. The base holds no data, so the copy depth only matters
        /// to derived results that carry a signal.
        /// </summary>
        public virtual void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            m_ActualIFBW = source.m_ActualIFBW;
            m_ActualIFType = source.m_ActualIFType;
            m_ActualSamplePeriod = source.m_ActualSamplePeriod;
            m_ActualVideoDecimation = source.m_ActualVideoDecimation;
            m_DecimationRatio = source.m_DecimationRatio;
            m_BitPacking32Bits = source.m_BitPacking32Bits;
            m_MinNumberOfFFTs = source.m_MinNumberOfFFTs;
            m_IfBwDelay = source.m_IfBwDelay;
        }
    }
}
