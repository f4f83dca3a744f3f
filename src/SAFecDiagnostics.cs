namespace HADS
{
    /// <summary>
    /// Base of the front-end diagnostics boards; each board binds and reads its own diagnostic ADC
    /// ports.
    /// </summary>
    public abstract class SAFecDiagnostics : LogicalMeasHW
    {
    }
}
