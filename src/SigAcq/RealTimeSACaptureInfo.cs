/*
 * Single-acquisition capture info that also carries an array of slice descriptors, which is null
 * until assigned.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class RealTimeSACaptureInfo : DeepCaptureInfo
    {
        private SliceInfo[] m_SliceInfo;

        public RealTimeSACaptureInfo()
        {
        }
        public SliceInfo[] SliceInfo
        {
            get { return m_SliceInfo; }
            set { m_SliceInfo = value; }
        }
    }
}
