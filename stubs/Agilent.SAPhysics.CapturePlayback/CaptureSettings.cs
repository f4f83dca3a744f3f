// Stand-in for the capture/playback library's settings of one stored capture (outside HADS). The
// read settings of HADS only carry it to the receiver.
namespace Agilent.SAPhysics.CapturePlayback
{
    public class CaptureSettings
    {
    }
}
