// Stand-in for the alignment-data library's flatness table (outside framework, not part of HADS).
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class FlatnessCalFile : BaseCalFile
    {
    }
}
