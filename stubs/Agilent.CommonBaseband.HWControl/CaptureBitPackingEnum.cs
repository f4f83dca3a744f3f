// Stand-in for the receiver API's capture bit-packing choice (outside HADS): how captured I/Q
// samples are packed into memory.
namespace Agilent.CommonBaseband.HWControl
{
    public enum CaptureBitPackingEnum
    {
        Automatic,
        Enable,
        Bits32,
        FillWithHighQualityData,
        ToFS16,
        Use32BitIQ,
        Use16BitIQ
    }
}
