/*
 * Codes 1 to 4 are not byte counts: FourByte is 3 and EightByte is 4.
 */
namespace HADS
{
    public enum LoopbackRequestDataLength
    {
        OneByte = 1,
        TwoByte = 2,
        FourByte = 3,
        EightByte = 4,
    }
}
