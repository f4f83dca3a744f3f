// Stand-in for the receiver driver API's EMC FFT window (outside HADS): the integer taps the
// receiver's FFT engine weights the samples with. Gain, area and response are worked out from the
// taps by IEmcFftWindowExtension in src.
namespace Agilent.CommonBaseband.HWControl
{
    public interface IEmcFftWindow
    {
        int[] Taps { get; }
    }
}
