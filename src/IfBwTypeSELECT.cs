/*
 * Names IF bandwidth filter types, with ifbwUNKNOWN as a fallback.
 */
namespace HADS
{
    public enum IfBwTypeSELECT
    {
        ifbwGAUSSIAN,
        ifbwFLATTOP,
        ifbwCUSTOM,
        ifbwUNKNOWN
    }
}
