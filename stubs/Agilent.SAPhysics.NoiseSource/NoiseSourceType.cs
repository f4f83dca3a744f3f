// Stand-in for the noise-source definitions of the outside framework (not part of HADS): the kind
// of noise source connected, a smart noise source for the spectrum analyzer or a DNS.
namespace Agilent.SAPhysics.NoiseSource
{
    public enum NoiseSourceType
    {
        SpecAn,
        DNS
    }
}
