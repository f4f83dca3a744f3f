/*
 * IQ configuration tagged as a chirp-calibration alignment request that adds an aligned IF
 * bandwidth; copyFrom takes that value only from another such config, before the base copy.
 */
namespace HADS.SigAcq
{
    public class SacqChirpCalConfig : SacqIQConfig
    {
        public SacqChirpCalConfig()
        {
            m_SacqReqType = SacqReqTypes.ChirpCalAlignmentAcq;
        }
        public override void copyFrom(SacqBaseConfig source)
        {
            SacqChirpCalConfig s = source as SacqChirpCalConfig;
            if (s != null)
            {
                this.AlignedIFBW = s.AlignedIFBW;
            }
            base.copyFrom(source);
        }
        public double AlignedIFBW { get; set; }
    }
}
