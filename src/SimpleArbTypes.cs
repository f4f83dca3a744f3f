/*
 * Names the two SimpleArb source kinds, Rom and Prbs, and the Rom pattern choices, from sine tones
 * to all-zeros and all-ones.
 */
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.SAPhysics;


namespace HADS
{
    #region Signal Generator Enums

    public enum SimpleArbType
    {
        Rom,
        Prbs
    }

    public enum SimpleArbRomType
    {
        SineWave700MHz,
        SineWave600MHz,
        SineWave900MHz,
        ThreeTone,
        Ramp,
        Square,
        AllZeros,
        AllOnes
    }
    #endregion
}
