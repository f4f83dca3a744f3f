// Stand-in for the capture/playback library's choice of where read data comes from (outside HADS).
namespace Agilent.SAPhysics.CapturePlayback
{
    public enum CapturePlaybackDataSourceEnum
    {
        LinearMemory
    }
}
