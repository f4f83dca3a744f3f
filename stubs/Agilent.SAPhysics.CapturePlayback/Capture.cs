// Stand-in for the capture/playback library's record of one stored capture (outside HADS). The
// capture managers of HADS only hand it on, so it carries nothing of its own here.
namespace Agilent.SAPhysics.CapturePlayback
{
    public class Capture
    {
    }
}
