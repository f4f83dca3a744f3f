// Stand-in for the alignment-data library's probe correction filter coefficient (outside HADS): one
// value of a probe row's coefficient array, by index.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class ProbeCorrectionFilterCoeffsValue
    {
        public int Index { get; set; }

        public double Value { get; set; }
    }
}
