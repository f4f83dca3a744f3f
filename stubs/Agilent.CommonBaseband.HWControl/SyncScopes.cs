// Stand-in for the receiver API's sync scopes (outside HADS): how far a sync reaches, from one
// channel up to the whole instrument.
namespace Agilent.CommonBaseband.HWControl
{
    public enum SyncScopes
    {
        Local,
        LocalMultiChannel,
        Receiver,
        ADC,
        Measurement,
        Global,
        Full,
        Instrument
    }
}
