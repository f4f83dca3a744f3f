namespace HADS.SigAcq
{
    /// <summary>
    /// Settings of an acquisition trigger.
    /// </summary>
    public class SacqTriggerConfig
    {
        /// <summary>
        /// Copies the trigger settings of source; derived trigger configs add their own.
        /// </summary>
        public virtual void copyFrom(SacqTriggerConfig source)
        {
        }
    }
}
