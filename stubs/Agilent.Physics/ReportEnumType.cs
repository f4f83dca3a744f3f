// Stand-in for the measurement framework's report codes (outside framework, not part of HADS).
namespace Agilent.Physics
{
    public enum ReportEnumType
    {
        GenericReport,
        APPLICATION,
        CALIFAIL,
        Datum,
        EENVLD,
        EEPROMFAIL,
        ERROR,
        ERR_DEVICEFAIL,
        Error,
        Failure,
        HADS_10043,
        HADS_2008,
        HAD_COM_REPORT,
        MustRestartAnalyzer,
        ParameterOutOfRange,
        RF,
        RFIO8_HW_ERROR_TASK,
        RFIO8_SW_ERROR_TASK,
        RUNTIME_CALPATH,
        ReportError,
        SRCC_SYSPLL_FAIL,
        SecondLOTuningCurveInvalid,
        UnableToWriteSrcHWFile,
        WARNING,
        W_16,
        e_vr_HardwareConstruction
    }
}
