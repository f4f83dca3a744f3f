/*
 * Names front-end capabilities such as preamp gain limits and steps, attenuator ranges and
 * presence flags. It also declares two callback shapes, each reporting one capability with either
 * a numeric value or an on/off value.
 */
namespace HADS
{
    public enum FrontEndCapabilityEnum
    {
        RFPreampMinGain,
        RFPreampMaxGain,
        RFPreampStepInDB,
        UWavePreampMinGain,
        UWavePreampMaxGain,
        UWavePreampStepInDB,
        MechAttenMinInDB,
        MechAttenMaxInDB,
        MechAttenStepInDB,
        Preselector,
        PreselectorBypass,
        LowBandSwitchBypass,
        AutoFeGainPresent,
        AutoFeGainStepInDB,
        AutoFeGainMin,
        AutoFeGainMax,
        AutoRfRangePresent,
        FeElectAttenuatorPresent,
        FeElectAttenuatorStepInDB,
        FeElectAttenuatorMin,
        FeElectAttenuatorMax,
    }

    public delegate void FrontEndCapabilityHandler(FrontEndCapabilityEnum capability, double value);

    public delegate void FrontEndComponentHandler(FrontEndCapabilityEnum capability, bool value);
}
