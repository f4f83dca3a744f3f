// Stand-in for the external-mixing library's choice of mixer (outside framework, not part of HADS).
namespace Agilent.SAPhysics.ExternalMixing
{
    public enum MixerSelection
    {
        Undefined,
        USER,
        USER500,
        AgilentBaseLine_B,
        AgilentBaseLine_W,
        AgilentCustom_B,
        AgilentCustom_W,
        FirstWinmix,
        Waveguide,
        External1
    }
}
