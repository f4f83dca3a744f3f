using Agilent.Common.MemoryManager;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base of the swept (bucket) acquisition generators. Besides the generator steps it offers the
    /// analog-demodulation variant of LateConfigure, the incremental update of a running sweep and
    /// clearing the alignments the generator keeps; the defaults do nothing.
    /// </summary>
    public abstract class SacqBucketGenerator : SacqGenerator
    {
        /// <summary>The bus controller, bound by the derived generator, for syncing register writes.</summary>
        protected ILBControl m_BusCtrl;

        public SacqBucketGenerator()
        {
        }

        /// <summary>A bucket generator takes the swept (SA) requests.</summary>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            return config != null && config.SacqReqType == SacqReqTypes.SAAcq;
        }

        public virtual bool LateConfigureForAnalogDemod(AbortHandler abortHandler)
        {
            return true;
        }

        /// <summary>Called when new buckets of a running acquisition are in memory.</summary>
        public virtual void IncrementalUpdate(object sender, IncrementalUpdateEventArgs args)
        {
        }

        /// <summary>Drops the alignment results the generator keeps, so they are measured again.</summary>
        public virtual void ClearAlignments()
        {
        }

        /// <summary>
        /// The RF preselector route under which the generators watch the preselector's overload
        /// detector: the signal runs through the preselector filters on to the attenuator.
        /// </summary>
        protected static class RFPreselectorRoute
        {
            public const RFPreselector.RFPreselectorRouteSelectEnum ToAtten1dB = RFPreselector.RFPreselectorRouteSelectEnum.Preselected;
        }
    }
}
