// Stand-in for the alignment-data library's key of a probe entry in the probe cal file (outside
// HADS). A probe description of HADS only carries it along.
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class ProbeParameters
    {
    }
}
