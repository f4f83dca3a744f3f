namespace HADS.SigAcq
{
    /// <summary>
    /// An I/Q acquisition request: the base settings (trigger included) with the request type of
    /// an I/Q capture. Derived configs (streaming, hardware FFT, ...) set their own request type.
    /// </summary>
    public class SacqIQConfig : SacqBaseConfig
    {
        public SacqIQConfig()
        {
            m_SacqReqType = SacqReqTypes.IQAcq;
        }
    }
}
