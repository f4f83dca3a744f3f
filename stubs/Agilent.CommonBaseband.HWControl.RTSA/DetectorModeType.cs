// Stand-in for the receiver API's real-time spectrum detector modes (outside HADS): how the FFTs of
// one spectrogram slice (or the samples of one PvT bin) are reduced to one value.
namespace Agilent.CommonBaseband.HWControl.RTSA
{
    public enum DetectorModeType
    {
        Positive,
        Negative,
        Average,
        Rms
    }
}
