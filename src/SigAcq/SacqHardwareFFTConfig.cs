/*
 * IQ configuration tagged as a hardware FFT request; copying adds nothing beyond the base.
 */
namespace HADS.SigAcq
{
    public class SacqHardwareFFTConfig : SacqIQConfig
    {
        public SacqHardwareFFTConfig()
        {
            m_SacqReqType = SacqReqTypes.HardwareFFTAcq;
        }
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
        }
    }
}
