// Stand-in for the baseband I/Q library's input mode (outside HADS): which signal a receiver
// channel takes (per-connector modes of the I/Q route and the receiver channel data inputs).
namespace Agilent.SAPhysics.BBIQ
{
    public enum InputModeEnum
    {
        Off,
        InMode_Off,
        InMode_I,
        InMode_Q,
        SingleEnded,
        Differential,
        Random,
        RfOrIq,
        Disabled,
        Separate_Channel_1,
        Separate_Channel_2,
        Combine,
        AdcIfData
    }
}
