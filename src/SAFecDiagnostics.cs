namespace HADS
{
    /// <summary>
    /// Base of the front-end controller diagnostics: the log video voltage read back for the aux IF
    /// alignment, and the relay cycle counts of the aux IF output. A board without the detector or
    /// the statistics reads 0 V and counts nothing.
    /// </summary>
    public abstract class SAFecDiagnostics : LogicalMeasHW
    {
        /// <summary>Log video detector voltage (V).</summary>
        public virtual double FecLogVideoVolts
        {
            get { return 0.0; }
        }

        /// <summary>Counts one cycle of the aux IF output relay to the IF; returns a status (0 = ok).</summary>
        public virtual int IncrementAuxIFOutRelayIF()
        {
            return 0;
        }

        /// <summary>Counts one cycle of the aux IF output relay to log video; returns a status (0 = ok).</summary>
        public virtual int IncrementAuxIFOutRelayLogVideo()
        {
            return 0;
        }
    }
}
