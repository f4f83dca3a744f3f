/*
 * Names two attenuation plans: Safe is 0 and Full is 1.
 */
namespace HADS
{
    public enum Aif255AttenuationPlans
    {
        Safe = 0,
        Full = 1,
    }
}
