namespace HADS
{
    /// <summary>
    /// Base of the front-end diagnostics boards; each board binds and reads its own diagnostic ADC
    /// ports.
    /// </summary>
    public abstract class SAFecDiagnostics : LogicalMeasHW
    {
        /// <summary>
        /// Log video detector voltage (V) read back for the aux IF alignment; a board without the
        /// detector reads 0 V.
        /// </summary>
        public virtual double FecLogVideoVolts
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Counts a cycle of the aux IF output relay to the IF, or to log video; a board without
        /// the statistics counts nothing. Returns a status (0 = ok).
        /// </summary>
        public virtual int IncrementAuxIFOutRelayIF()
        {
            return 0;
        }

        public virtual int IncrementAuxIFOutRelayLogVideo()
        {
            return 0;
        }
    }
}
