/*
 * Selects the calibrator source: StepGenerator (0) or CwGenerator (1).
 */
namespace HADS
{
    public enum Aif255CalibratorSources
    {
        StepGenerator = 0,
        CwGenerator = 1,
    }
}
