using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// The report type under which the Manzanita classes (image API, float latch helper) file their
    /// errors.
    /// </summary>
    public static class ManzanitaErrorEnums
    {
        public const ReportEnumType ErrorType = ReportEnumType.ERROR;
    }
}
