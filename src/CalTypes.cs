/*
 * Two enumerations: the frequency stages of a step calibration and the outcomes its validation can
 * report.
 */
using Agilent.SAPhysics;

namespace HADS
{
    public enum StepCalFrequency
    {
        setupFrequency,
        firstModelFrequency,
        secondModelFrequency,
        validationFrequency,
    }

    public enum StepCalValidationResult
    {
        stepCalTooLow,
        stepCalJitter,
        stepCalMeasurementError,
        stepCalOverload,
        stepCalBadHardware,
        stepCalOkay,
        stepCalAbort,
    }
}
