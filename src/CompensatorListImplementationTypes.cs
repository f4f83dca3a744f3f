/*
 * Says whether compensation runs in hardware (0) or software (1).
 */
namespace HADS
{
    public enum CompensatorListImplementationTypes
    {
        HardwareCompensation = 0,
        SoftwareCompensation = 1,
    }
}
