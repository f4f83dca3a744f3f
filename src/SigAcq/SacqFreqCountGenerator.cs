namespace HADS.SigAcq
{
    /// <summary>
    /// Base of the frequency count generators: they take frequency count requests and keep the
    /// bus controller that flushes their register writes.
    /// </summary>
    public abstract class SacqFreqCountGenerator : SacqGenerator
    {
        protected ILBControl m_BusCtrl;

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            return config != null && config.SacqReqType == SacqReqTypes.FreqCountAcq;
        }
    }
}
