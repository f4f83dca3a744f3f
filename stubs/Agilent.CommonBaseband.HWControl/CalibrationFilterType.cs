// Stand-in for the receiver calibration's kind of correction filter (outside HADS). HADS only
// stores the receiver's current kind with a dual capture and hands it on, so no kind is named here.
namespace Agilent.CommonBaseband.HWControl
{
    public enum CalibrationFilterType
    {
    }
}
