// Stand-in for the receiver API's amplitude probability distribution (APD) settings of a receiver
// (outside HADS), as a plain simulated device: whether the APD histogram runs, the offset the
// Feldspar output A adds to the samples and the shift that scales them keep what is written.
namespace Agilent.CommonBaseband.HWControl
{
    public class ApdSettings
    {
        public bool ApdRunning { get; set; }

        public int FeldsparOffsetOutA { get; set; }

        public int IShift { get; set; }
    }
}
