// Stand-in for the external-mixing library's mixer setup (outside framework, not part of HADS): the
// settings of the external mixer in use.
namespace Agilent.SAPhysics.ExternalMixing
{
    public class MixerSetup
    {
        /// <summary>Bias of the external mixer in volts (the IF mux DAC spans -10 V to +10 V).</summary>
        public double MixerBias { get; set; }
    }
}
