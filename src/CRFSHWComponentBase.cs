/*
 * Lets a hardware component prepare itself for a new sweep segment.
 */
namespace HADS
{
    public interface CRFSHWComponentBase
    {
        void InitNewSweep(CWSourceSegmentInfo segment, CRFSCalibrationResult calResult, CRFSPrestoLatchSet latchSet);
    }
}
