/*
 * A T2 ADC system revision that inherits all behavior unchanged.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;

    public class T2AdcSystemRev1 : T2AdcSystem
    {
    }
}
