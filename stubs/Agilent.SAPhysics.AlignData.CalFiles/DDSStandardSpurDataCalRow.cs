// Stand-in for the alignment-data library's row of the DDS spur table (outside framework, not part
// of HADS): a DDS frequency range (Hz) where the DDS harmonic SpurDdsHarm meets the clock harmonic
// SpurClkHarm, and whether the X-only path must avoid it.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DDSStandardSpurDataCalRow
    {
        public double SpurLoLimitDdsFreq;
        public double SpurHiLimitDdsFreq;
        public int SpurDdsHarm;
        public int SpurClkHarm;
        public int AvoidXOnly;

        public DDSStandardSpurDataCalRow()
        {
        }

        public DDSStandardSpurDataCalRow(double spurLoLimitDdsFreq, double spurHiLimitDdsFreq, int spurDdsHarm, int spurClkHarm, int avoidXOnly)
        {
            SpurLoLimitDdsFreq = spurLoLimitDdsFreq;
            SpurHiLimitDdsFreq = spurHiLimitDdsFreq;
            SpurDdsHarm = spurDdsHarm;
            SpurClkHarm = spurClkHarm;
            AvoidXOnly = avoidXOnly;
        }
    }
}
