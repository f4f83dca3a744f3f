/*
 * Rev1 variant that adds nothing to the base synergy VCO synthesizer.
 */
namespace HADS
{
    public class SynergyVCOSynthesizerRev1 : SynergyVCOSynthesizer
    { 
    }
}
